/*
 * A toggle button that opens its attached context menu just below itself when clicked. Its checked
 * state is bound to the menu's IsOpen, so it shows pressed while the menu is open and releases
 * when the menu closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Binding = System.Windows.Data.Binding;

namespace JSD60.DefaultSkin.Controls
{
    public class DropMenuButton : ToggleButton
    {
        public DropMenuButton()
        {
            // The path is resolved from the button itself, so the binding follows whichever menu
            // DropDown holds later.
            Binding b = new Binding("DropDown.IsOpen");
            b.Source = this;
            SetBinding(IsCheckedProperty, b);
        }

        /// <summary>
        /// Base OnClick is not called, so there is no toggle, Click event or command on a click.
        /// The checked state comes only from the binding, and with no menu set a click does
        /// nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (this.DropDown != null)
            {
                this.DropDown.PlacementTarget = this;
                this.DropDown.Placement = PlacementMode.Bottom;
                this.DropDown.IsOpen = true;
            }
        }

        public ContextMenu DropDown
        {
            get { return (ContextMenu)GetValue(DropDownProperty); }
            set { SetValue(DropDownProperty, value); }
        }


        public static readonly DependencyProperty DropDownProperty =
            DependencyProperty.Register
                (
                    "DropDown", //Property Name
                    typeof(ContextMenu), //Property Type
                    typeof(DropMenuButton), //Owner Class
                    new UIPropertyMetadata((PropertyChangedCallback)null)
                );
    }
}
