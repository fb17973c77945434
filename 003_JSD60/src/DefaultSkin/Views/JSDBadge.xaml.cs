using System.Windows;
using System.Windows.Controls;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for JSDBadge.xaml
    /// </summary>
    public partial class JSDBadge
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="JSDBadge"/> class.
        /// </summary>
        public JSDBadge()
        {
            // Builds the badge view from its XAML.
            InitializeComponent();
        }

        #endregion Constructor 
    }
}
