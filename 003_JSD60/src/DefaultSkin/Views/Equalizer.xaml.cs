/*
 * Code-behind for an equalizer view. It passes channel selection to the auditorium configuration,
 * snaps the gain slider to half steps, and adapts keyboard and mouse input for lists of vertical
 * band sliders. The Left and Right keys move focus between band items and then onto each item's
 * slider. A mouse press on a band slider selects its list item through the container generator
 * captured when the graphic list loads. The parametric list scrolls horizontally by dragging: a
 * press arms the drag, each movement beyond 100 units steps the scroll offset, and a move without
 * the button held disarms it.
 */
using JSD60.DefaultSkin.Controls;
using JSD60Lib.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media .Animation ;

namespace JSD60.DefaultSkin.Views
{
    public partial class Equalizer : UserControl
    {
        /// <summary>
        /// Registered under the name SelectedBand and holds an int.
        /// </summary>
        public static readonly DependencyProperty SelectedBandsProperty =
            DependencyProperty.Register("SelectedBand", typeof(int), typeof(Equalizer));
        /// <summary>
        /// Static and public, so one drag flag is shared by every Equalizer instance; each
        /// constructor resets it to false.
        /// </summary>
        public static bool _listDragActive = false;

        private ItemContainerGenerator _itemsGenerator;
        private Point _mousePosition;
        private ScrollViewer _peqBandListScroller;

        public Equalizer()
        {
            InitializeComponent();
            channelSelect.SelectionChanged += channelSelect_SelectionChanged;
            _listDragActive = false;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant whose exact
        /// runtime type equals the given type, so subclasses don't match. Each child is checked
        /// before its own subtree is searched, and null comes back when nothing matches.
        /// </summary>
        private static FrameworkElement FindFrameworkChild(FrameworkElement element, Type type)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;

                if (child.GetType() == type)
                {
                    return child;
                }

                FrameworkElement foundChild = FindFrameworkChild(child, type);

                if (foundChild != null)
                {
                    return foundChild;
                }
            }

            return null;
        }

        private void bandPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Custom Left/Right keystroke handling because the sliders are oriented
            // vertically. This re-wires the left/right to work vertically.

            if (Keyboard.FocusedElement != null)
            {
                FrameworkElement focusedElement = Keyboard.FocusedElement as FrameworkElement;

                // Only Left and Right are rewired; all other keys pass through untouched.
                if (e.Key == Key.Left || e.Key == Key.Right )
                {
                    bool moved = false;

                    if (e.Key == Key.Left)
                    {
                        moved = focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                    }
                    if (e.Key == Key.Right)
                    {
                        moved = focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    }

                    // Once focus lands on the neighbouring ListBoxItem, it is pushed down into
                    // that item's slider so the next key press again acts on a slider.
                    if (moved)
                    {   
                        ListBoxItem nextItem = Keyboard.FocusedElement as ListBoxItem;

                        if (nextItem != null)
                        {
                            Slider childSlider = FindFrameworkChild(nextItem, typeof(Slider)) as Slider ;

                            if (childSlider != null)
                            {
                                childSlider.Focus();
                            }
                        }
                    }

                    // Left and Right are marked handled even when focus could not move, so the
                    // focused control never processes these keys itself.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Uses the selector's DataContext as the auditorium and tells its channel collection which
        /// channel is now the active generator channel.
        /// </summary>
        private void channelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Auditorium oAud = this.channelSelect.DataContext as Auditorium ;
            Channel oChannel = this.channelSelect.SelectedItem as Channel ;

            oAud.Config.ChannelsCol.ChangeActiveGeneratorChannel(oChannel);           
        }

        private void GainSliderValueChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Force slider steps of 0.5

            double newValue = e.NewValue;
            // Truncate rounds toward zero, so the fraction keeps the sign of the value and
            // negative values are handled symmetrically.
            double newValueWholeNo = Math.Truncate(newValue);
            double newValueFrac = newValue - newValueWholeNo;

            // Snaps the fraction to 0, ±0.5 or ±1, with cut points at 0.3 and 0.8. For example,
            // 3.2 gives 3, 3.6 gives 3.5 and 3.9 gives 4; -2.7 has whole part -2 and fraction
            // -0.7, so it gives -2.5.
            if (newValueFrac != 0.5 && newValueFrac != -0.5)
            {
                if (newValueFrac > 0)
                {
                    if (newValueFrac < 0.3)
                    {
                        newValueFrac = 0;
                    }
                    else if (newValueFrac < 0.8)
                    {
                        newValueFrac = 0.5;
                    }
                    else
                    {
                        newValueFrac = 1;
                    }
                }
                else
                {
                    if (newValueFrac > -0.3)
                    {
                        newValueFrac = 0;
                    }
                    else if (newValueFrac > -0.8)
                    {
                        newValueFrac = -0.5;
                    }
                    else
                    {
                        newValueFrac = -1;
                    }
                }
            }

            // Writes the snapped value back to the gain control.
            channelGain.Value = newValueWholeNo + newValueFrac;

        }

        private void EQ_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           if ((bool)e.NewValue)
           {

               // Re-applies the current selection each time the view becomes visible; the handler
               // does not read its event arguments, so null is passed.
               channelSelect_SelectionChanged(channelSelect, null);

           }
        }

        #region RTA Focus
        // Keep track of the focus on the graphic EQ upply up/down arrows
        private void graphicEQ_Loaded(object sender, RoutedEventArgs e)
        {
            var listBox = sender as ListBox;
            // Keeps the generator so that mouse presses can map a slider back to its list item; it
            // is cleared again on unload.
            _itemsGenerator = listBox.ItemContainerGenerator;
        }
 
        private void graphicEQ_Unloaded(object sender, RoutedEventArgs e)
        {
            _itemsGenerator = null;
        }
 
        // keep track of the itemsGenerator and selected item 
        private void band_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Searches only once the containers have been generated; otherwise the press changes
            // no selection.
            if (_itemsGenerator != null && _itemsGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                int index = 0;
                ListBoxItem item;
 
                // Walks the containers from index 0 until ContainerFromIndex returns no
                // ListBoxItem, and selects the item whose first Slider descendant is the pressed
                // slider.
                while((item = _itemsGenerator.ContainerFromIndex(index++) as ListBoxItem) != null)
                {
                    if (FindFrameworkChild(item, typeof(Slider)) == sender)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
        }

        #endregion


        #region Parametric Advanced List Drag
        // Make the advanced listbox drag left and right to scroll the bands 
        private void parametricEQ_Loaded(object sender, RoutedEventArgs e)
        {
            ListBox parametricEQ = sender as ListBox;
            // Depends on the ListBox template having a Border as its first visual child, with a
            // ScrollViewer as that Border's Child; otherwise no scroller is captured.
            Border border = VisualTreeHelper.GetChild(parametricEQ, 0) as Border;

            if (border != null)
            {
                _peqBandListScroller = border.Child as ScrollViewer;

                if (_peqBandListScroller == null)
                {
                    _peqBandListScroller = null;
                }
            }
        }

        private void parametricEQ_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the anchor point relative to this view; the drag is armed only if a scroller
            // was captured on load.
            _mousePosition = Mouse.GetPosition(this);

            if (_peqBandListScroller != null)
            {
                _listDragActive = true;
            }
        }

        private void parametricEQ_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _listDragActive = false;
        }

        private void parametricEQ_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            
            if (e.LeftButton == MouseButtonState.Pressed && _listDragActive)
            {
                // A positive difference means the pointer moved left. For example, with the anchor
                // at X 400 and the pointer at 290 the difference is 110, which exceeds 100, so the
                // offset grows by 1 and the anchor moves to 290. Smaller moves do nothing until
                // they add up to more than 100.
                double xDif = (_mousePosition.X - Mouse.GetPosition(this).X);
                double offsetChange;

                if (xDif > 100)
                {
                    _mousePosition = Mouse.GetPosition(this);
                    offsetChange = _peqBandListScroller.HorizontalOffset + 1;
                    _peqBandListScroller.ScrollToHorizontalOffset(offsetChange);
                }
                else if (xDif < -100)
                {
                    _mousePosition = Mouse.GetPosition(this);
                    offsetChange = _peqBandListScroller.HorizontalOffset - 1;
                    _peqBandListScroller.ScrollToHorizontalOffset(offsetChange);
                }
            }
            else
            {
                // Any move without the left button pressed disarms the drag, as does any move
                // while no drag is armed.
                _listDragActive = false ;
            }

        }

        #endregion


    }
}
