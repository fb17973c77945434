// Stand-in for a third-party line chart control: only the members FilterPlot calls. On RefreshChart
// each DataSeries polyline of DataCollection.DataList is drawn across the control's width, its Y
// values scaled between Ymin (bottom edge) and the top (0, or the highest point if above 0). A change
// of size redraws them.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LineCharts;

namespace LineChartControl
{
    public class LineChartControlLib : UserControl
    {
        private readonly Canvas _plotArea = new Canvas();
        private readonly DataCollection _dataCollection = new DataCollection();

        public LineChartControlLib()
        {
            _plotArea.ClipToBounds = true;
            Content = _plotArea;
            SizeChanged += (sender, e) => RefreshChart();
        }

        public DataCollection DataCollection
        {
            get { return _dataCollection; }
        }

        /// <summary>
        /// Value drawn at the bottom edge; lower points are held there.
        /// </summary>
        public double Ymin { get; set; } = -80;

        /// <summary>
        /// Redraws every series of DataCollection.DataList.
        /// </summary>
        public void RefreshChart()
        {
            _plotArea.Children.Clear();

            double width = double.IsNaN(Width) ? ActualWidth : Width;
            double height = double.IsNaN(Height) ? ActualHeight : Height;

            double xMin = double.MaxValue, xMax = double.MinValue, yMax = 0;
            foreach (DataSeries series in _dataCollection.DataList)
            {
                foreach (Point p in series.LineSeries.Points)
                {
                    xMin = Math.Min(xMin, p.X);
                    xMax = Math.Max(xMax, p.X);
                    yMax = Math.Max(yMax, p.Y);
                }
            }
            if (xMax <= xMin || yMax <= Ymin)
                return;

            foreach (DataSeries series in _dataCollection.DataList)
            {
                Polyline line = new Polyline { Stroke = series.LineColor, StrokeThickness = series.LineThickness };
                foreach (Point p in series.LineSeries.Points)
                {
                    double y = Math.Max(p.Y, Ymin);
                    line.Points.Add(new Point((p.X - xMin) / (xMax - xMin) * width,
                                              (yMax - y) / (yMax - Ymin) * height));
                }
                _plotArea.Children.Add(line);
            }
        }
    }
}

namespace LineCharts
{
    public class DataCollection
    {
        private readonly List<DataSeries> _dataList = new List<DataSeries>();

        public List<DataSeries> DataList
        {
            get { return _dataList; }
        }
    }

    /// <summary>
    /// One curve: its points in data units (LineSeries.Points) and how it is drawn.
    /// </summary>
    public class DataSeries
    {
        private readonly Polyline _lineSeries = new Polyline();

        public string SeriesName { get; set; }

        public Brush LineColor { get; set; } = Brushes.Black;

        public double LineThickness { get; set; } = 1;

        public Polyline LineSeries
        {
            get { return _lineSeries; }
        }
    }
}
