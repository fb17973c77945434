using System.Windows;
using System.Windows.Controls;

namespace JSD60.DefaultSkin.Views
{
	/// <summary>
    /// Interaction logic for Outputs.xaml
	/// </summary>
	public partial class Outputs : UserControl
	{
		/// <summary>
		/// Layout and behaviour come entirely from the XAML.
		/// </summary>
		public Outputs()
		{
			this.InitializeComponent();
		}
   }
}
