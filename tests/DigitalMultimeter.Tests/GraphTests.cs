/*
 * Checks how the two graph pickers set their chart's axis, and which reading each graph tick
 * plots. Selecting an item rewrites the y-axis title and range of that chart only, and the min and
 * max controls are kept so that max stays above min. The tick test writes readings into
 * myMeasureVal and starts the graph timer by reflection. It then reads the newest point of the
 * level series.
 */
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace DigitalMultimeter.Tests
{
    public class GraphTests
    {
        [Fact]
        public void ChoosingAnItemSetsTheAxisAndMaxAtOrBelowMinMovesMin()
        {
            using (var h = new FormHarness())
            {
                h.Get<ComboBox>("cmbbx_graph_item2").SelectedIndex = 1;

                Axis y = h.Get<Chart>("chart2").ChartAreas[0].AxisY;
                Assert.Equal("電流[A]", y.Title);
                Assert.Equal(0, y.Minimum);
                Assert.Equal(2, y.Maximum);
                Assert.Equal(2m, h.Get<NumericUpDown>("num_graph2_y_max").Value);
                Assert.Equal(0m, h.Get<NumericUpDown>("num_graph2_y_min").Value);
                Assert.Equal("電圧[V]", h.Get<Chart>("chart1").ChartAreas[0].AxisY.Title);

                // Min goes to 1 while max is still 2. Setting max to 1 then makes it equal to min,
                // so the form moves min just below it, to 0.9999.
                h.Get<NumericUpDown>("num_graph2_y_min").Value = 1;
                h.Get<NumericUpDown>("num_graph2_y_max").Value = 1;

                Assert.Equal(0.9999m, h.Get<NumericUpDown>("num_graph2_y_min").Value);
                Assert.Equal(0.9999, y.Minimum, 6);
                Assert.Equal(1, y.Maximum);
            }
        }

        [Fact]
        public void EachGraphTickAddsTheSelectedReading()
        {
            using (var h = new FormHarness())
            {
                h.Get<ComboBox>("cmbbx_graph_item1").SelectedIndex = 2;
                h.Get<ComboBox>("cmbbx_graph_item2").SelectedIndex = 5;
                h.StartMeasuring();
                h.Form.myMeasureVal.voltage = 4;
                h.Form.myMeasureVal.current = 0.5;
                h.Form.myMeasureVal.capacitance = -7;
                h.Form.myMeasureVal.resistance_h = 5000;
                // The flag and the timer are set directly, so graph ticks run without pressing any
                // button.
                h.SetField("graph_update_flag", true);
                h.Field<Timer>("GraphUpdateTimer").Enabled = true;
                h.Pump(300);

                // The expected 2.0 equals voltage 4 × current 0.5.
                Assert.Equal(2.0, Newest(h, "chart1"));
                Assert.Equal(0.0, Newest(h, "chart2"));

                // Changing the item while the timer runs makes the next points follow the new
                // item.
                h.Get<ComboBox>("cmbbx_graph_item2").SelectedIndex = 3;
                h.Pump(300);
                Assert.Equal(1000.0, Newest(h, "chart2"));
                // The series is expected to hold exactly 100 points after these ticks, so its
                // length stays fixed as new points are added.
                Assert.Equal(100, h.Get<Chart>("chart2").Series["level"].Points.Count);
            }
        }

        private static double Newest(FormHarness h, string chart)
        {
            return h.Get<Chart>(chart).Series["level"].Points.Last().YValues[0];
        }
    }
}
