/*
 * Tests that the main form, opened through FormHarness with or without a saved SettingVal, shows
 * either default values or the saved ones in its controls, and that closing it writes the
 * on-screen values to the file at SettingsPath. The close test reads that file back with
 * XmlSerializer, so the SettingVal field names checked there are the ones the saved XML must use.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace DigitalMultimeter.Tests
{
    public class StartAndCloseTests
    {
        /// <summary>
        /// Each name here is joined with "_a" and with "_b" to find a pair of NumericUpDown
        /// controls, so six names cover twelve boxes.
        /// </summary>
        private static readonly string[] FactorBoxes =
        {
            "num_vol", "num_cur", "num_hres", "num_lres", "num_cap", "num_freq"
        };

        [Fact]
        public void StartWithoutSettingsFileShowsDefaults()
        {
            using (var h = new FormHarness())
            {
                Assert.Equal("デジタル・マルチメーター Ver1.0.0.0", h.Form.Text);
                var port = h.Get<ComboBox>("cmbbx_port");
                // 64 entries with "COM64" at index 63 means the entry at index i reads "COM"
                // followed by i + 1.
                Assert.Equal(64, port.Items.Count);
                Assert.Equal("COM64", port.Items[63]);
                Assert.Equal("COM1", port.SelectedItem);
                Assert.Equal("115200", h.Get<ComboBox>("cmbbx_baudrate").SelectedItem);
                Assert.Equal("電圧", h.Get<ComboBox>("cmbbx_graph_item1").SelectedItem);
                Assert.Equal("電圧", h.Get<ComboBox>("cmbbx_graph_item2").SelectedItem);
                Assert.Equal(1.0m, h.Get<NumericUpDown>("num_set_cycle").Value);
                Assert.Equal(1000m, h.Get<NumericUpDown>("num_log_output_cycle").Value);
                Assert.Equal(1000m, h.Get<NumericUpDown>("num_log_out_max").Value);
                foreach (string name in FactorBoxes)
                {
                    Assert.Equal(1m, h.Get<NumericUpDown>(name + "_a").Value);
                    Assert.Equal(0m, h.Get<NumericUpDown>(name + "_b").Value);
                }
            }
        }

        [Fact]
        public void StartWithSettingsFileShowsItsValues()
        {
            var saved = new SettingVal();
            // Init runs first so every field not set below keeps the value Init gives it.
            saved.Init();
            saved.Com_Port_No = 4;
            saved.measurement_cycle = 2.5;
            saved.log_output_cycle = 300;
            saved.voltage_a = 1.25;
            saved.frequency_b = -3;

            using (var h = new FormHarness(saved))
            {
                // A saved Com_Port_No of 4 selects "COM5", so the number is the list index, not
                // the port number.
                Assert.Equal("COM5", h.Get<ComboBox>("cmbbx_port").SelectedItem);
                Assert.Equal(2.5m, h.Get<NumericUpDown>("num_set_cycle").Value);
                Assert.Equal(300m, h.Get<NumericUpDown>("num_log_output_cycle").Value);
                Assert.Equal(1.25m, h.Get<NumericUpDown>("num_vol_a").Value);
                Assert.Equal(-3m, h.Get<NumericUpDown>("num_freq_b").Value);
                Assert.Equal(4, h.Form.mySettingVal.Com_Port_No);
            }
        }

        [Fact]
        public void CloseWritesTheValuesEditedOnScreen()
        {
            using (var h = new FormHarness())
            {
                // Index 7 shows "COM8", but the file should hold 7, which matches the index rule
                // of the load test.
                h.Get<ComboBox>("cmbbx_port").SelectedIndex = 7;
                h.Get<NumericUpDown>("num_set_cycle").Value = 3.5m;
                h.Get<NumericUpDown>("num_log_out_max").Value = 25;
                h.Get<NumericUpDown>("num_cur_a").Value = 0.9m;
                h.Get<NumericUpDown>("num_hres_b").Value = -12;

                // Closing the form is what writes the file, so it has to happen before the file is
                // read.
                h.Form.Close();

                SettingVal saved;
                using (var file = File.OpenRead(h.SettingsPath))
                {
                    saved = (SettingVal)new XmlSerializer(typeof(SettingVal)).Deserialize(file);
                }
                Assert.Equal(7, saved.Com_Port_No);
                Assert.Equal(3.5, saved.measurement_cycle);
                Assert.Equal(25, saved.log_output_max);
                Assert.Equal(0.9, saved.current_a);
                Assert.Equal(-12, saved.resistance_h_b);
                // voltage_a was never edited, so it should keep the default of 1 shown on screen
                // at start.
                Assert.Equal(1, saved.voltage_a);
            }
        }
    }
}
