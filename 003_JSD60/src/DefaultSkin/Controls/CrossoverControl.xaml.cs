/*
 * User control whose code-behind only loads its XAML and exposes one Brush dependency property,
 * TitleColor, that callers can set or bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using JSD60Lib;
using JSD60Lib.Model;
using Size = System.Windows.Size;
using JSD60.Properties;

namespace JSD60.DefaultSkin.Controls
{
    /// <summary>
    /// Interaction logic for CrossoverControl.xaml
    /// </summary>
    public partial class CrossoverControl : UserControl
    {
        /// <summary>
        /// The field is called HeaderProperty but registers the name TitleColor; XAML bindings and
        /// styles use TitleColor, and the CLR wrapper must keep using this field.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("TitleColor", typeof(Brush), typeof(CrossoverControl));

        public CrossoverControl()
        {
            InitializeComponent();
        }

        public Brush TitleColor
        {
            get { return (Brush)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
