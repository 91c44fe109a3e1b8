// Stand-in for System.Windows.Forms.DataVisualization: Mono's chart control is not implemented
// (Chart.BeginInit throws), and no package serves one for net48. It holds only what Form1 sets
// and paints each series as a line over the axis grid, so the graphs can be seen. On Windows the
// app uses the framework's own assembly instead.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        /// <summary>
        /// Only Line is defined here, while the library's SeriesChartType has many more chart
        /// types.
        /// </summary>
        Line
    }

    public class Chart : Control, ISupportInitialize
    {
        public Chart()
        {
            ChartAreas = new ChartAreaCollection(this);
            Legends = new Collection<Legend>();
            Series = new SeriesCollection(this);
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        public ChartAreaCollection ChartAreas { get; private set; }
        public Collection<Legend> Legends { get; private set; }
        public SeriesCollection Series { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            Invalidate();
        }

        /// <summary>
        /// Only the first chart area is drawn, and series are not matched to areas by their
        /// ChartArea name. No legend is drawn. Points are spaced evenly by their index, whereas the
        /// library places a line series' points at their XValue.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ChartAreas.Count == 0)
            {
                return;
            }
            ChartArea area = ChartAreas[0];
            Graphics g = e.Graphics;
            const int left = 60, top = 10, right = 15, bottom = 35;
            var plot = new Rectangle(left, top, Width - left - right, Height - top - bottom);
            if (plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }

            DrawGrid(g, area.AxisX, plot, true);
            DrawGrid(g, area.AxisY, plot, false);
            g.DrawRectangle(Pens.Black, plot);

            using (var format = new StringFormat { Alignment = StringAlignment.Center })
            {
                if (!string.IsNullOrEmpty(area.AxisX.Title))
                {
                    g.DrawString(area.AxisX.Title, Font, Brushes.Black, plot.Left + plot.Width / 2f, Height - Font.Height - 2, format);
                }
                if (!string.IsNullOrEmpty(area.AxisY.Title))
                {
                    GraphicsState state = g.Save();
                    g.TranslateTransform(2, plot.Top + plot.Height / 2f);
                    g.RotateTransform(-90);
                    g.DrawString(area.AxisY.Title, Font, Brushes.Black, 0, 0, format);
                    g.Restore(state);
                }
            }

            Axis y = area.AxisY;
            if (!(y.Maximum > y.Minimum))
            {
                return;
            }
            g.SetClip(plot);
            foreach (Series series in Series)
            {
                int count = series.Points.Count;
                if (count < 2)
                {
                    continue;
                }
                var line = new PointF[count];
                for (int i = 0; i < count; i++)
                {
                    double value = series.Points[i].YValues[0];
                    line[i] = new PointF(
                        plot.Left + (float)i * plot.Width / (count - 1),
                        plot.Bottom - (float)((value - y.Minimum) / (y.Maximum - y.Minimum) * plot.Height));
                }
                using (var pen = new Pen(series.Color, 2))
                {
                    g.DrawLines(pen, line);
                }
            }
            g.ResetClip();
        }

        // Grid lines and labels at each Interval from Minimum to Maximum.
        private void DrawGrid(Graphics g, Axis axis, Rectangle plot, bool horizontal)
        {
            double span = axis.Maximum - axis.Minimum;
            // An Interval of 0 draws no grid lines or labels here; the library picks an interval
            // itself when it is 0.
            if (!(span > 0) || !(axis.Interval > 0) || span / axis.Interval > 1000)
            {
                return;
            }
            using (var pen = new Pen(axis.MajorGrid.LineColor))
            using (var brush = new SolidBrush(axis.LabelStyle.ForeColor))
            {
                for (int i = 0; i * axis.Interval <= span * (1 + 1e-9); i++)
                {
                    double value = axis.Minimum + i * axis.Interval;
                    float f = (float)((value - axis.Minimum) / span);
                    string label = value.ToString("G6");
                    SizeF size = g.MeasureString(label, Font);
                    if (horizontal)
                    {
                        float x = plot.Left + f * plot.Width;
                        if (axis.MajorGrid.Enabled) g.DrawLine(pen, x, plot.Top, x, plot.Bottom);
                        if (axis.LabelStyle.Enabled) g.DrawString(label, Font, brush, x - size.Width / 2, plot.Bottom + 2);
                    }
                    else
                    {
                        float yPos = plot.Bottom - f * plot.Height;
                        if (axis.MajorGrid.Enabled) g.DrawLine(pen, plot.Left, yPos, plot.Right, yPos);
                        if (axis.LabelStyle.Enabled) g.DrawString(label, Font, brush, plot.Left - size.Width - 2, yPos - size.Height / 2);
                    }
                }
            }
        }
    }

    public class ChartArea
    {
        public ChartArea()
        {
            AxisX = new Axis();
            AxisY = new Axis();
        }

        public string Name { get; set; }
        public Axis AxisX { get; private set; }
        public Axis AxisY { get; private set; }
    }

    public class ChartAreaCollection : Collection<ChartArea>
    {
        private readonly Chart chart;

        internal ChartAreaCollection(Chart chart)
        {
            this.chart = chart;
        }

        protected override void InsertItem(int index, ChartArea item)
        {
            item.AxisX.chart = chart;
            item.AxisY.chart = chart;
            base.InsertItem(index, item);
            chart.Invalidate();
        }
    }

    public class Axis
    {
        internal Chart chart;
        private string title;
        private double minimum;
        /// <summary>
        /// Fixed defaults of 0 and 100 here, whereas the library's axis defaults both to NaN and
        /// scales to the data.
        /// </summary>
        private double maximum = 100;
        private double interval;

        public Axis()
        {
            LabelStyle = new LabelStyle();
            MajorGrid = new Grid();
            MinorGrid = new Grid();
        }

        public string Title { get { return title; } set { title = value; Changed(); } }
        public double Minimum { get { return minimum; } set { minimum = value; Changed(); } }
        public double Maximum { get { return maximum; } set { maximum = value; Changed(); } }
        public double Interval { get { return interval; } set { interval = value; Changed(); } }
        /// <summary>
        /// The painting code never reads this, MinorGrid, IsValueShownAsLabel or ChartType, so
        /// label auto-fit, the minor grid, point labels and the chart type have no visible effect
        /// here, unlike the library.
        /// </summary>
        public int LabelAutoFitMaxFontSize { get; set; }
        public LabelStyle LabelStyle { get; private set; }
        public Grid MajorGrid { get; private set; }
        public Grid MinorGrid { get; private set; }

        private void Changed()
        {
            if (chart != null) chart.Invalidate();
        }
    }

    public class LabelStyle
    {
        public bool Enabled { get; set; } = true;
        public Color ForeColor { get; set; } = Color.Black;
    }

    public class Grid
    {
        public bool Enabled { get; set; } = true;
        public Color LineColor { get; set; } = Color.Black;
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class Series
    {
        internal Chart chart;

        public Series()
        {
            Points = new DataPointCollection(this);
            IsVisibleInLegend = true;
        }

        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public Color Color { get; set; }
        public bool IsVisibleInLegend { get; set; }
        public bool IsValueShownAsLabel { get; set; }
        public SeriesChartType ChartType { get; set; }
        public DataPointCollection Points { get; private set; }
    }

    public class SeriesCollection : Collection<Series>
    {
        private readonly Chart chart;

        internal SeriesCollection(Chart chart)
        {
            this.chart = chart;
        }

        public Series this[string name]
        {
            get { return this.First(s => s.Name == name); }
        }

        public Series Add(string name)
        {
            var series = new Series { Name = name };
            Add(series);
            return series;
        }

        protected override void InsertItem(int index, Series item)
        {
            item.chart = chart;
            base.InsertItem(index, item);
            chart.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            chart.Invalidate();
        }
    }

    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        private readonly Series series;

        internal DataPointCollection(Series series)
        {
            this.series = series;
        }

        public void AddXY(double xValue, double yValue)
        {
            Add(new DataPoint(xValue, yValue));
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            Changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed();
        }

        private void Changed()
        {
            if (series.chart != null) series.chart.Invalidate();
        }
    }
}
