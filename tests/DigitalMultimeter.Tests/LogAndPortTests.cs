/*
 * Covers the CSV log, the setting controls, a failing port open and the receive echo on a live
 * Form1. The log test finds its file by comparing the home folder's log files before and after the
 * run. The settings test checks that each edited control is copied into mySettingVal at once. The
 * last two check the error caption with the buttons left unchanged, and the hex or text echo of
 * bytes fed into the receive ring.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DigitalMultimeter.Tests
{
    public class LogAndPortTests
    {
        [Fact]
        public void LogWritesHeaderThenARowACycleUpToTheCount()
        {
            // Mono fixes the home folder when the process starts: the test command gives the
            // test host a temporary one.
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Files already present are excluded later, so only the file from this run is read.
            string[] before = Directory.GetFiles(home, "Multimeter_LOG_*.csv");
            using (var h = new FormHarness())
            {
                h.StartMeasuring();
                h.Form.myMeasureVal.voltage = 2;
                h.Form.myMeasureVal.current = 0.25;
                h.Get<NumericUpDown>("num_log_output_cycle").Value = 100;
                h.Get<NumericUpDown>("num_log_out_max").Value = 3;
                var start = h.Get<Button>("btn_log_output_start");
                // Forced on so the click is handled without connecting a port first.
                start.Enabled = true;
                start.PerformClick();
                Assert.True(h.Get<Button>("btn_log_output_stop").Enabled);
                // 800 ms allows about eight 100 ms cycles, but a maximum of 3 stops the run after
                // three rows, so the file has the header plus three lines.
                h.Pump(800);
                h.Get<Button>("btn_log_output_stop").PerformClick();

                string log = Directory.GetFiles(home, "Multimeter_LOG_*.csv").Except(before).Single();
                string[] lines = File.ReadAllLines(log);
                File.Delete(log);
                Assert.Equal(4, lines.Length);
                Assert.Equal("\"no\",\"date\",\"time\",\"voltage[V]\",\"current[A]\",\"power[W]\"," +
                    "\"resistance_h[kOhm]\",\"resistance_l[Ohm]\",\"capacitance[pF]\",\"frequency[Hz]\"", lines[0]);
                Assert.StartsWith("\"1\",", lines[1]);
                // Power 0.500 is 2 × 0.25; readings that were never set stay at zero.
                Assert.EndsWith(",\"2.000\",\"0.2500\",\"0.500\",\"0.0\",\"0\",\"0\",\"0\"", lines[1]);
                Assert.StartsWith("\"3\",", lines[3]);
                // The start button is expected to be enabled again once the run has stopped.
                Assert.True(start.Enabled);
            }
        }

        [Fact]
        public void EditingSettingsAndChoosingAPortUpdateSettingVal()
        {
            using (var h = new FormHarness())
            {
                h.Get<NumericUpDown>("num_set_cycle").Value = 0.5m;
                h.Get<NumericUpDown>("num_log_output_cycle").Value = 200;
                h.Get<NumericUpDown>("num_lres_b").Value = 7;
                h.Get<ComboBox>("cmbbx_port").SelectedIndex = 2;

                Assert.Equal(0.5, h.Form.mySettingVal.measurement_cycle);
                Assert.Equal(200, h.Form.mySettingVal.log_output_cycle);
                Assert.Equal(7, h.Form.mySettingVal.resistance_l_b);
                Assert.Equal(2, h.Form.mySettingVal.Com_Port_No);
            }
        }

        [Fact]
        public void ConnectingToAPortThatCannotOpenShowsTheErrorAndKeepsTheButtons()
        {
            using (var h = new FormHarness())
            {
                var open = h.Get<Button>("btn_serial_open");
                // The harness writes no settings file here, and opening is expected to fail with
                // an ERROR box while every button keeps its state.
                Assert.Equal("ERROR", h.CloseMessageBox(open.PerformClick));
                Assert.True(open.Enabled);
                Assert.False(h.Get<Button>("btn_serial_close").Enabled);
                Assert.False(h.Get<Button>("btn_measure_start").Enabled);
            }
        }

        [Fact]
        public void BytesThatAreNotFramesAreEchoedAsHexOrTextAndCleared()
        {
            using (var h = new FormHarness())
            {
                h.Get<GroupBox>("groupBox1").Visible = true;
                var echo = h.Get<RichTextBox>("rtxtbx_serial_RX");

                h.Feed("AB");
                h.Pump(300);
                // Each byte is echoed as a space and two hex digits, so 'A' and 'B' become 41 and
                // 42.
                Assert.Equal(" 41 42", echo.Text);

                h.Get<CheckBox>("chkbx_serial_RX_Ascii").Checked = true;
                h.Feed("ok");
                h.Pump(300);
                // With the ASCII box checked, new bytes are appended as text after the earlier
                // hex.
                Assert.Equal(" 41 42ok", echo.Text);

                h.Get<Button>("btn_serial_rcv_log_clear").PerformClick();
                Assert.Equal("", echo.Text);
            }
        }
    }
}
