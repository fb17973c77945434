/*
 * Declares the summary view as a user control whose constructor only builds its content from
 * markup through InitializeComponent.
 */
#pragma warning disable 1591

namespace JSD60.DefaultSkin.Views {
    
    
    /// <summary>
    /// DefaultSummaryView
    /// </summary>
    public partial class Summary : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Constructor
        /// </summary>
        public Summary() {
            InitializeComponent();
        }
    }
}

#pragma warning restore 1591
