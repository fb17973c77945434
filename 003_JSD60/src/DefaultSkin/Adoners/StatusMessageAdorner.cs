using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace JSD60.DefaultSkin.Adoners
{
    // The decorator that renders the auditorium's status message and icon.
    internal class StatusMessageAdorner : Adorner
    {
        // container for all drawn elements.
        private Border _container;
        /// <summary>
        /// Long messages wrap within this width.
        /// </summary>
        private const int MaxTextWidth = 375;
        private const int ImageWidth = 36;
        private const int ImageHeight = 36;
        // list of UI elements displayed in the adorner.
        private ArrayList _logicalChildren;
        private Image _image;
        private TextBlock _message;

        public StatusMessageAdorner(UIElement element) : base(element)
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

            // Icon left of the message.
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            _image = new Image();
            _image.Width = ImageWidth;
            _image.Height = ImageHeight;
            _image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            panel.Children.Add(_image);

            // set the message
            _message = new TextBlock();
            _message.MaxWidth = MaxTextWidth;
            _message.Foreground = System.Windows.Media.Brushes.Black;
            _message.TextWrapping = TextWrapping.Wrap;
            _message.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _message.Margin = new Thickness(10, 0, 0, 0);
            _message.FontFamily = new FontFamily("Tahoma");
            _message.FontSize = 20;
            panel.Children.Add(_message);

            _container.Child = panel;

            // An adorner has no content model, so the container is added by hand as both a
            // logical and a visual child.
            AddLogicalChild(_container);
            AddVisualChild(_container);
            // React when DataContext is changed so the bindings
            // follow the new data source.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(StatusMessageAdorner_DataContextChanged);
        }

        /// <summary>
        /// Bindings are rebuilt with the new DataContext as their explicit Source; the overlay is
        /// hidden through DisplayStatusMessage.
        /// </summary>
        void StatusMessageAdorner_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Binding ContainerVisibility = new Binding("DisplayStatusMessage");
            Binding MessageBinding = new Binding("StatusMessage");
            Binding ImageBinding = new Binding("StatusIcon");

            ContainerVisibility.Mode = MessageBinding.Mode = ImageBinding.Mode = BindingMode.OneWay;
            ContainerVisibility.Source = MessageBinding.Source = ImageBinding.Source = e.NewValue;
            ContainerVisibility.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();

            this.SetBinding(UIElement.VisibilityProperty, ContainerVisibility);
            _message.SetBinding(TextBlock.TextProperty, MessageBinding);
            _image.SetBinding(Image.SourceProperty, ImageBinding);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The container fills the entire adorned element.
            _container.Arrange(new Rect(new Point(0, 0), finalSize));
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
            switch (index)
            {
                case 0:
                    return _container;

                default:
                    throw new ArgumentOutOfRangeException("index");
            }
        }

        // We must iterate the logical children of an element.
        protected override IEnumerator LogicalChildren
        {
            get
            {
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
