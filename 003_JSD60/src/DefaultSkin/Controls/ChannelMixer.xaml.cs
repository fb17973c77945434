/*
 * A user control with one bindable property, ChannelMixes, which holds an InputMixCollection that
 * the markup can bind to; the value lives in the WPF property system rather than in a field.
 */
using System.Windows;
using System.Windows.Controls;
using JSD60.DefaultSkin.Controls;
using JSD60Lib.Model;



namespace JSD60.DefaultSkin.Controls
{
	/// <summary>
	/// Interaction logic for ChannelMixer.xaml
	/// </summary>
	public partial class ChannelMixer : UserControl
	{
        public ChannelMixer()
		{
			this.InitializeComponent();
		}

        public static readonly DependencyProperty ChannelMixesBindingProperty =
            DependencyProperty.Register("ChannelMixes", typeof(InputMixCollection), typeof(ChannelMixer));

        public InputMixCollection ChannelMixes
        {
            get { return (InputMixCollection)GetValue(ChannelMixesBindingProperty); }
            set { SetValue(ChannelMixesBindingProperty, value); }
        }

	}
}
