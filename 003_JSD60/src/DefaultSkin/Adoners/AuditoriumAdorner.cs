/*
 * Draws a semi-transparent rounded panel over the adorned element, showing a status icon with a
 * mirrored reflection, a wrapped text message and a command button. The constructor builds the
 * whole element tree once and registers its one Border as both the logical and the visual child.
 * The DataContextChanged handler then binds the adorner's visibility, the message text, the icon,
 * and the button's visibility and caption to the new data context. Layout stretches that Border
 * over the whole size the adorner is given.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using JSD60.DefaultSkin.Adoners;

namespace JSD60.DefaultSkin.Adoners
{
    // The decorator that renders the auditorium status message.
    internal class AuditoriumAdorner : Adorner
    {
        // container for all drawn elements.
        private Border _container;
        /// <summary>
        /// Caps the message width so long text wraps inside the panel instead of widening it.
        /// </summary>
        private const int MaxTextWidth = 375;
        private const int ImageWidth = 36;
        private const int ImageHeight = 36;       
        // list of UI elements displayed in the adorner.
        private ArrayList _logicalChildren;
        private Image _image;
        private Button _button;
        private TextBlock _message;

        public AuditoriumAdorner(UIElement element) : base(element)
        {
            // Create the 'canvas'
            _container = new Border();

            _container.Background = System.Windows.Media.Brushes.AliceBlue;
            _container.BorderBrush = System.Windows.Media.Brushes.Black;
            _container.BorderThickness = new Thickness(1);
            _container.CornerRadius = new CornerRadius(5);
            _container.Padding = new Thickness(10);
            _container.HorizontalAlignment = HorizontalAlignment.Center;
            _container.VerticalAlignment = VerticalAlignment.Center;
            _container.Opacity = .8;

            // Three auto-sized columns and two auto-sized rows; the icon, the message and the
            // button all share cell (0,0) and are pushed apart only by their margins, while row 1
            // holds just the reflection.
            Grid _mainGrid = new Grid();
            _mainGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _mainGrid.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // Define columns
            ColumnDefinition Col0 = new ColumnDefinition();
            ColumnDefinition Col1 = new ColumnDefinition();
            ColumnDefinition Col2 = new ColumnDefinition();
            // Define rows
            RowDefinition Row0 = new RowDefinition();
            RowDefinition Row1 = new RowDefinition();
            Row0.Height = new GridLength(1, GridUnitType.Auto);
            Row1.Height = new GridLength(1, GridUnitType.Auto);
            _mainGrid.RowDefinitions.Add(Row0);
            _mainGrid.RowDefinitions.Add(Row1);

            Col0.Width = new GridLength(1, GridUnitType.Auto);
            Col1.Width = new GridLength(1, GridUnitType.Auto);
            Col2.Width = new GridLength(1, GridUnitType.Auto);
           
            _mainGrid.ColumnDefinitions.Add(Col0);
            _mainGrid.ColumnDefinitions.Add(Col1);
            _mainGrid.ColumnDefinitions.Add(Col2);

            _image = new Image();

            if (_image != null)
            {
                _image.Width = ImageWidth;
                _image.Height = ImageHeight;

                _image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                _image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                _image.Margin = new Thickness(200, 500, 0, 0);


                // Set Image
                Grid.SetColumn(_image, 0);
                Grid.SetRow(_image, 0);

                _mainGrid.Children.Add(_image);

                // Create Image Reflection
                VisualBrush _reflectionImage = new VisualBrush(_image);
                // Flips the icon upside down by scaling Y by -1 about the point (36, 18), the
                // horizontal midline of a 36x36 icon, so the brush paints a mirror image.
                _reflectionImage.Transform = new ScaleTransform(1, -1, _image.Width, _image.Height / 2);

                // Opacity mask running top to bottom: fully opaque at the top edge and fading to
                // transparent at 75% of the height, so the reflection dissolves downward.
                LinearGradientBrush fade = new LinearGradientBrush();
                fade.StartPoint = new Point(0.5, 0);
                fade.EndPoint = new Point(0.5, 1);
                fade.GradientStops.Add(new GradientStop(Colors.Black, 0));
                fade.GradientStops.Add(new GradientStop(Colors.Transparent, 0.75));

                // Sized like the icon so the mirrored brush fills it one-to-one; it sits directly
                // under the icon in row 1.
                Border _reflectionBorder = new Border();
                _reflectionBorder.Width = _image.Width;
                _reflectionBorder.Height = _image.Height;
                _reflectionBorder.Background = _reflectionImage;
                _reflectionBorder.OpacityMask = fade;

                Grid.SetColumn(_reflectionBorder, 0);
                Grid.SetRow(_reflectionBorder, 1);

                _mainGrid.Children.Add(_reflectionBorder);
            }

            // set the message
            _message = new TextBlock();
            _message.MaxWidth = MaxTextWidth; 
            _message.Foreground = System.Windows.Media.Brushes.Black;
            _message.VerticalAlignment = VerticalAlignment.Stretch;
            _message.HorizontalAlignment = HorizontalAlignment.Stretch;
            _message.TextWrapping = TextWrapping.Wrap;
            _message.TextAlignment = TextAlignment.Justify;
            _message.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _message.Margin = new Thickness(20, 100, 0, 0);
            _message.FontFamily = new FontFamily("Tahoma");
            _message.FontSize = 20;
            Grid.SetColumn(_message, 0);
            Grid.SetRow(_message, 0);

            _mainGrid.Children.Add(_message);
 
            // Create Button
            _button = new Button();
            // Looks the style up by key in the application resources; if the key is absent or the
            // value is not a Style, 'as' yields null and the button keeps its default look.
            _button.Style = Application.Current.Resources["AdornerButton"] as Style;
            _button.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _button.Margin = new Thickness(1, 200, 0, 0);       
            Grid.SetColumn(_button, 0);
            Grid.SetRow(_button, 0);
            _mainGrid.Children.Add(_button);

            _container.Child = _mainGrid;

            // Add the children.
            AddLogicalChild(_container);
            AddVisualChild(_container);
            // React when DataContext is changed so the bindings
            // follow the new data source.

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AuditoriumAdorner_DataContextChanged);
        }


        void AuditoriumAdorner_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each change builds fresh bindings whose Source is the new data context and replaces
            // the earlier ones, so the display follows whichever object was assigned last.
            Binding  ContainerVisibility = new Binding("DisplayAuditoriumMessage");
            Binding  MessageBinding = new  Binding("AuditoriumMessage");
            Binding  ImageBinding = new Binding("StatusIcon");
            Binding ButtonVisibility = new Binding("DisplayButton");
            Binding ButtonTextBinding = new Binding("DisplayButtonText");

            // OneWay: the adorner only reflects the data source and never writes values back to
            // it.
            ContainerVisibility.Mode = MessageBinding.Mode = ImageBinding.Mode = ButtonVisibility.Mode = ButtonTextBinding.Mode = BindingMode.OneWay;
            ContainerVisibility.Source = MessageBinding.Source = ImageBinding.Source = ButtonVisibility.Source = ButtonTextBinding.Source = e.NewValue;
            // True becomes Visible and false becomes Collapsed; this binding hides or shows the
            // whole adorner, not just the panel.
            ContainerVisibility.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
            ButtonVisibility.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();

            this.SetBinding(UIElement.VisibilityProperty, ContainerVisibility);
            _message.SetBinding(TextBlock.TextProperty, MessageBinding);
            _image.SetBinding(Image.SourceProperty, ImageBinding);
            _button.SetBinding(UIElement.VisibilityProperty , ButtonVisibility);
            _button.SetBinding(ContentControl.ContentProperty, ButtonTextBinding);
            // Button clicks go to the shared routed command rather than to a click handler.
            _button.Command = Commands.AdonerCommand;

        }

        /// <summary>
        /// Places the Border at the origin with the full size granted to the adorner, then fixes
        /// its Width and Height to that size so the panel covers the adorned element's area.
        /// </summary>
        protected override Size  ArrangeOverride (Size finalSize)
        {
            Point startPoint = new Point(0, 0);
            Rect _r = new Rect(startPoint, finalSize);
            _container.Arrange(_r);
            _container.Height = finalSize.Height;
            _container.Width = finalSize.Width;
           
            return finalSize;
        }

        // Called to get the number of child elements 
        // in the visual tree.
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        // Called to get a visual child.
        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 is valid, which matches a VisualChildrenCount of 1; any other index
            // throws.
            switch (index)
            {
                case 0:
                    return _container;

                default:
                    throw new ArgumentOutOfRangeException("index");
            }
        }

        // This is a WPF thing. We must iterate 
        // the logical children of an element.
        protected override IEnumerator LogicalChildren
        {
            get
            {
                // The list is built on first request and reused afterwards, and it holds only the
                // container.
                if (_logicalChildren == null)
                {
                    _logicalChildren = new ArrayList();
                    _logicalChildren.Add(_container);
                }

                return _logicalChildren.GetEnumerator();
            }
        }
    }

}
