// Stand-in for the package LiveCharts.Wpf (and the LiveCharts core it brings), which no registry here serves:
// a plain CartesianChart that lists each series' title and values as text, a line per point, not a chart engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LiveCharts
{
    public enum LegendLocation { None, Top, Bottom, Left, Right }

    /// <summary>
    /// Adding values to this plain list does not redraw the chart in this stub, unlike LiveCharts,
    /// whose ChartValues notifies the chart of changes.
    /// </summary>
    public class ChartValues<T> : List<T>
    {
    }

    public class SeriesCollection : List<Wpf.Series>
    {
    }

    public class ChartPoint
    {
        public int Key { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public Point AsPoint()
        {
            return new Point(X, Y);
        }
    }
}

namespace LiveCharts.Wpf
{
    public delegate void DataClickHandler(object sender, ChartPoint chartPoint);

    public abstract class Series
    {
        public string Title { get; set; }
        public IList Values { get; set; }
    }

    public class RowSeries : Series
    {
    }

    public class LineSeries : Series
    {
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register("Labels", typeof(IList<string>), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register("LabelFormatter", typeof(Func<double, string>), typeof(Axis));

        public IList<string> Labels
        {
            get { return (IList<string>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }
    }

    public class CartesianChart : UserControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(CartesianChart), new PropertyMetadata(null, Changed));
        public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register("LegendLocation", typeof(LegendLocation), typeof(CartesianChart), new PropertyMetadata(LegendLocation.None, Changed));

        readonly TextBlock legend = new TextBlock();
        readonly ListBox points = new ListBox();

        public CartesianChart()
        {
            var panel = new DockPanel();
            panel.Children.Add(legend);
            panel.Children.Add(points);
            Content = panel;
            //оси не в дереве элементов: контекст данных передаем им сами
            DataContextChanged += (sender, e) =>
            {
                foreach (var axis in AxisX.Concat(AxisY))
                    axis.DataContext = e.NewValue;
                Refresh();
            };
            points.SelectionChanged += (sender, e) =>
            {
                // In this stub, DataClick fires when a list row is selected, with the row index as
                // X and the value of the first series long enough for it as Y. LiveCharts fires it
                // on a click on a plotted point.
                int i = points.SelectedIndex;
                var first = Series?.FirstOrDefault(x => x.Values != null && i >= 0 && i < x.Values.Count);
                if (first != null)
                    DataClick?.Invoke(this, new ChartPoint() { Key = i, X = i, Y = Convert.ToDouble(first.Values[i]) });
            };
        }

        public event DataClickHandler DataClick;

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public LegendLocation LegendLocation
        {
            get { return (LegendLocation)GetValue(LegendLocationProperty); }
            set { SetValue(LegendLocationProperty, value); }
        }

        public List<Axis> AxisX { get; } = new List<Axis>();
        public List<Axis> AxisY { get; } = new List<Axis>();

        /// <summary>
        /// положение точки (X - номер точки) на элементе
        /// </summary>
        public Point ConvertToPixels(Point chartPoint, int axisX = 0, int axisY = 0)
        {
            // Both axis arguments are ignored here. The result is the top-left corner of the list
            // row for point X, or (0,0) when that row has no container, whereas LiveCharts scales
            // the point through the chosen axes.
            var item = points.ItemContainerGenerator.ContainerFromIndex((int)chartPoint.X) as FrameworkElement;
            return item == null ? new Point() : item.TranslatePoint(new Point(), this);
        }

        static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CartesianChart)d).Refresh();
        }

        void Refresh()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Draw));
        }

        void Draw()
        {
            var series = Series ?? new SeriesCollection();
            var axes = AxisX.Concat(AxisY).ToList();
            var labels = axes.Select(x => x.Labels).FirstOrDefault(x => x != null);
            var formatter = axes.Select(x => x.LabelFormatter).FirstOrDefault(x => x != null) ?? (value => value.ToString());
            legend.Text = string.Join("   ", series.Select(x => x.Title));
            legend.Visibility = LegendLocation == LegendLocation.None ? Visibility.Collapsed : Visibility.Visible;
            if (LegendLocation != LegendLocation.None)
                DockPanel.SetDock(legend, (Dock)Enum.Parse(typeof(Dock), LegendLocation.ToString()));
            int count = series.Count == 0 ? 0 : series.Max(x => x.Values == null ? 0 : x.Values.Count);
            points.ItemsSource = Enumerable.Range(0, count).Select(i =>
                (labels != null && i < labels.Count ? labels[i] + ": " : "")
                + string.Join("; ", series.Where(x => x.Values != null && i < x.Values.Count).Select(x => x.Title + " " + formatter(Convert.ToDouble(x.Values[i])))))
                .ToList();
        }
    }
}
