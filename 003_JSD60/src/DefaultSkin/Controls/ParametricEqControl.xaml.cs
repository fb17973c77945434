using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace JSD60.DefaultSkin.Controls
{
	/// <summary>
	/// Interaction logic for ParametricEqControl.xaml
	/// </summary>
	public partial class ParametricEqControl 
	{
		/// <summary>
		/// Holds the match between FindChild's recursive calls; FindFrameworkChildWithName resets
		/// it, so FindChild must only be entered through that wrapper.
		/// </summary>
		private static FrameworkElement childFound;

		public ParametricEqControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Depth-first search returning the first descendant whose exact runtime type equals type;
		/// subclasses do not match. Returns null when nothing matches.
		/// </summary>
		private static FrameworkElement FindFrameworkChild(FrameworkElement element, Type type)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
			{
				var child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
				if (child.GetType() == type)
					return child;
				var match = FindFrameworkChild(child, type);
				if (match != null)
					return match;
			}
			return null;
		}

		private static FrameworkElement FindFrameworkChildWithName(FrameworkElement reference, String childName, Type childType)
		{
			childFound = null;
			return FindChild(reference, childName, childType);
		}

		/// <summary>
		/// Recursion results are ignored; a match deep in the tree is reported only through
		/// childFound, which is also the return value.
		/// </summary>
		private static FrameworkElement FindChild(FrameworkElement reference, String childName, Type childType)
		{
			if (reference != null)
			{
				Int32 childrenCount = VisualTreeHelper.GetChildrenCount(reference);
				for (Int32 childIndex = 0; childIndex < childrenCount; childIndex++)
				{
					var child = VisualTreeHelper.GetChild(reference, childIndex) as FrameworkElement;
					// Only elements of a different type are searched into, so a matching-type
					// element that is not the named one is not descended.
					if (child.GetType() != childType)
					{
						FindChild(child, childName, childType);
					}
					else if (string.IsNullOrEmpty(childName) == true)
					{
						break;
					}
					else
						if (((child is FrameworkElement) && (child.Name == childName)) && (childFound == null))
					{
						childFound = child;
						break;
					}
				}
			}
			return childFound;
		}
		/// <summary>
		/// Left moves focus to the previous band, Right and Tab go to the Q slider if shown,
		/// otherwise to the next band; the key is always marked handled.
		/// </summary>
		private void GainSlider_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.FocusedElement != null)
			{
				var fe = Keyboard.FocusedElement as FrameworkElement;
				if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab)
				{
					var moveOn = false;
					if (e.Key == Key.Left)
					{
						moveOn = fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
					}
					if (e.Key == Key.Right || e.Key == Key.Tab)
					{
						if (QSlider.IsVisible)
						{
							QSlider.Focus();
						}
						else
						{
						//Move focus may leave the slider as focused element, but the thumb is not focused yet
						//Focus won't work on Slider, so find the thumb and focus on that.
						fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
						var fle = Keyboard.FocusedElement as ListBoxItem;
						if (fle != null)
						{
							var s = FindFrameworkChild(fle, typeof(Slider)) as Slider;
							if (s != null)
								s.Focus();
						}
					}
				}
					// Only the Left path sets moveOn, so this block runs after moving back to the
					// previous band item.
					if (moveOn)
					{
						//Move focus may leave the slider as focused element, but the thumb is not focused yet
						//Focus won't work on Slider, so find the thumb and focus on that.
						var fle = Keyboard.FocusedElement as ListBoxItem;
						if (fle != null)
						{
							var sp = FindFrameworkChildWithName(fle, "FreqPanel", typeof(StackPanel)) as StackPanel;
							var s = FindFrameworkChild(sp, typeof(Slider)) as Slider;
							// Falls back to the first slider in the item when the FreqPanel slider
							// is hidden.
							if (!s.IsVisible) s = FindFrameworkChild(fle, typeof(Slider)) as Slider;
							if (s != null)
								s.Focus();
						}
					}

					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Q sits between gain and frequency: Left goes to gain, Right or Tab to frequency.
		/// </summary>
		private void QSlider_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.FocusedElement != null)
			{
				if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab)
				{
					if (e.Key == Key.Left)
					{
						GainSlider.Focus();
					}
					if (e.Key == Key.Right || e.Key == Key.Tab)
					{
						FreqSlider.Focus();
					}

					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Left returns to the Q slider; Right or Tab leaves this band and focuses the first slider
		/// of the next list item.
		/// </summary>
		private void FreqSlider_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.FocusedElement != null)
			{
				var fe = Keyboard.FocusedElement as FrameworkElement;
				if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab)
				{
					var moveOn = false;
					if (e.Key == Key.Left)
					{
						QSlider.Focus();
					}
					if (e.Key == Key.Right || e.Key == Key.Tab)
					{
						moveOn = fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
					}

					if (moveOn)
					{
						//Move focus may leave the slider as focused element, but the thumb is not focused yet
						//Focus won't work on Slider, so find the thumb and focus on that.
						var fle = Keyboard.FocusedElement as ListBoxItem;
						if (fle != null)
						{
							var s = FindFrameworkChild(fle, typeof(Slider)) as Slider;
							if (s != null)
								s.Focus();
						}
					}

					e.Handled = true;
				}
			}
		}

		private void FrequencyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Rejects any typed text containing a non-digit, so the frequency box accepts digits
			// only; pasted text does not pass through this handler.
			var regex = new Regex("[^0-9]+");
			e.Handled = regex.IsMatch(e.Text);
		}
	}
}
