/*
 * Drives the calibration controls of a live Form1 through FormHarness and checks both the
 * NumericUpDown values and the SettingVal fields they are copied into. The gain and offset tests
 * write a raw voltage straight into myMeasureVal, pump the timers so the display catches up, then
 * press the buttons. The file tests round-trip all twelve factors through the save and read
 * buttons with a chosen path. They also check that a missing or unreadable file leaves the factors
 * as they were.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DigitalMultimeter.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// StartMeasuring has made the next display update due at once, so 300 ms of ticks show
        /// this reading before any button is pressed.
        /// </summary>
        private static void ShowVoltage(FormHarness h, double voltage)
        {
            h.Form.myMeasureVal.voltage = voltage;
            h.Pump(300);
        }

        [Fact]
        public void GainAndOffsetSolveForAAndB()
        {
            using (var h = new FormHarness())
            {
                h.StartMeasuring();
                ShowVoltage(h, 8);
                Assert.Equal("8.000", h.Get<TextBox>("txtbx_vol_1").Text);

                // The gain step is expected to give a = expected ÷ reading, so 10 ÷ 8 = 1.25.
                h.Get<NumericUpDown>("num_vol_kitai_val").Value = 10;
                h.Get<Button>("btn_gain_vol").PerformClick();
                Assert.Equal(1.25m, h.Get<NumericUpDown>("num_vol_a").Value);
                Assert.Equal(1.25, h.Form.mySettingVal.voltage_a);

                // The offset step uses the new a: b = 10.5 − 1.25 × 8 = 0.5.
                h.Get<NumericUpDown>("num_vol_kitai_val").Value = 10.5m;
                h.Get<Button>("btn_offset_vol").PerformClick();
                Assert.Equal(0.5m, h.Get<NumericUpDown>("num_vol_b").Value);
                Assert.Equal(0.5, h.Form.mySettingVal.voltage_b);
            }
        }

        [Fact]
        public void ZeroReadingOrResultOutOfRangeLeavesFactors()
        {
            using (var h = new FormHarness())
            {
                h.StartMeasuring();
                h.Get<NumericUpDown>("num_vol_kitai_val").Value = 10;
                var gain = h.Get<Button>("btn_gain_vol");
                var offset = h.Get<Button>("btn_offset_vol");

                // A zero reading gives no gain (10 ÷ 0), so the error box opens and the factors
                // stay.
                ShowVoltage(h, 0);
                Assert.Equal("エラー", h.CloseMessageBox(gain.PerformClick));

                // A reading of 1 would give a = 10, which the assertions expect to be refused with
                // the same box.
                ShowVoltage(h, 1);
                Assert.Equal("エラー", h.CloseMessageBox(gain.PerformClick));

                // With a still 1, the offset would be 0 − 1 × 30 = −30, also refused.
                h.Get<NumericUpDown>("num_vol_kitai_val").Value = 0;
                ShowVoltage(h, 30);
                Assert.Equal("エラー", h.CloseMessageBox(offset.PerformClick));

                Assert.Equal(1m, h.Get<NumericUpDown>("num_vol_a").Value);
                Assert.Equal(0m, h.Get<NumericUpDown>("num_vol_b").Value);
                Assert.Equal(1, h.Form.mySettingVal.voltage_a);
                Assert.Equal(0, h.Form.mySettingVal.voltage_b);
            }
        }

        [Fact]
        public void SavedFileReadsBackTheTwelveFactors()
        {
            // Prefixes of the six a/b control pairs, in the same order as the twelve fields.
            string[] names = { "num_vol", "num_cur", "num_hres", "num_lres", "num_cap", "num_freq" };
            using (var h = new FormHarness())
            {
                string path = Path.Combine(h.Folder, "calibration.xml");
                for (int i = 0; i < names.Length; i++)
                {
                    // Each pair gets distinct values: capacitance (i = 4) gets a = 1.14 and
                    // frequency (i = 5) gets b = −0.6. The last two asserts read these back from
                    // SettingVal.
                    h.Get<NumericUpDown>(names[i] + "_a").Value = 1.1m + i / 100m;
                    h.Get<NumericUpDown>(names[i] + "_b").Value = -(i + 1) / 10m;
                }
                h.ChooseFile(h.Get<Button>("btn_correction_save").PerformClick, path);
                Assert.True(File.Exists(path));

                // Resetting every pair to 1 and 0 proves that the later values come from the file,
                // not from the controls.
                foreach (string name in names)
                {
                    h.Get<NumericUpDown>(name + "_a").Value = 1;
                    h.Get<NumericUpDown>(name + "_b").Value = 0;
                }
                h.ChooseFile(h.Get<Button>("btn_correction_read").PerformClick, path);

                for (int i = 0; i < names.Length; i++)
                {
                    Assert.Equal(1.1m + i / 100m, h.Get<NumericUpDown>(names[i] + "_a").Value);
                    Assert.Equal(-(i + 1) / 10m, h.Get<NumericUpDown>(names[i] + "_b").Value);
                }
                Assert.Equal(1.14, h.Form.mySettingVal.capacitance_a);
                Assert.Equal(-0.6, h.Form.mySettingVal.frequency_b);
            }
        }

        [Fact]
        public void ReadingAMissingOrBrokenFileChangesNothing()
        {
            using (var h = new FormHarness())
            {
                h.Get<NumericUpDown>("num_cur_a").Value = 1.5m;
                string broken = Path.Combine(h.Folder, "broken.xml");
                File.WriteAllText(broken, "<CorrectionVal><current_a>");
                // The read method is private, so reflection calls it directly with a path that
                // does not exist; the expected result is −1.
                MethodInfo read = typeof(Form1).GetMethod("my_Correction_File_Read", BindingFlags.NonPublic | BindingFlags.Instance);

                Assert.Equal(-1, read.Invoke(h.Form, new object[] { Path.Combine(h.Folder, "missing.xml") }));
                h.ChooseFile(h.Get<Button>("btn_correction_read").PerformClick, broken);

                // The 1.5 set before both reads must survive them, in the control and in
                // SettingVal alike.
                Assert.Equal(1.5m, h.Get<NumericUpDown>("num_cur_a").Value);
                Assert.Equal(1.5, h.Form.mySettingVal.current_a);
            }
        }
    }
}
