/*
 * A toolbar view exposing two bindable strings, ChnlConfigBtnText and HeadroomBtnText, that the
 * host can set or bind as button text; their values live in the WPF property system.
 */
using System.Windows;
using System.Windows.Controls;
using JSD60.DefaultSkin;
using JSD60.DefaultSkin.Views;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for Toolbar.xaml
    /// </summary>
    public partial class Toolbar : UserControl
    {
        public Toolbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the CLR property name, not the field name, so XAML bindings use
        /// ChnlConfigBtnText; the same holds for HeadroomBtnText below.
        /// </summary>
        public static readonly DependencyProperty BtnConfigTextProperty =
            DependencyProperty.Register("ChnlConfigBtnText", typeof(string), typeof(Toolbar));

        public string ChnlConfigBtnText
        {
            get { return (string)GetValue(BtnConfigTextProperty); }
            set { SetValue(BtnConfigTextProperty, value); }
        }

        public static readonly DependencyProperty BtnHeadroomTextProperty =
            DependencyProperty.Register("HeadroomBtnText", typeof(string), typeof(Toolbar));

        public string HeadroomBtnText
        {
            get { return (string)GetValue(BtnHeadroomTextProperty); }
            set { SetValue(BtnHeadroomTextProperty, value); }
        }

    }
}
