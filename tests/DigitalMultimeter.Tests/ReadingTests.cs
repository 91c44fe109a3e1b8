/*
 * Feeds whole, cut and malformed 47-byte frames into the receive ring, then checks the parsed raw
 * readings and the raw and calibrated text boxes. Each test calls StartMeasuring first so frames
 * are kept. It then pumps 300 ms so the form's timers scan the ring and refresh the display.
 */
using System.Windows.Forms;
using Xunit;

namespace DigitalMultimeter.Tests
{
    public class ReadingTests
    {
        [Fact]
        public void FrameShowsRawAndCalibratedReadings()
        {
            using (var h = new FormHarness())
            {
                // With these factors the calibrated voltage is 1.01 × 10 − 0.05 = 10.050.
                // Calibrated power uses it: 10.05 × 0.5 = 5.025, against the raw 10 × 0.5 = 5.000.
                h.Get<NumericUpDown>("num_vol_a").Value = 1.01m;
                h.Get<NumericUpDown>("num_vol_b").Value = -0.05m;
                h.StartMeasuring();

                h.Feed(FormHarness.Frame("10.000", "0.5000", "0000120", "0012.5", "00100", "00050000"));
                h.Pump(300);

                Assert.Equal("10.000", h.Get<TextBox>("txtbx_vol_1").Text);
                Assert.Equal("10.050", h.Get<TextBox>("txtbx_vol_2").Text);
                Assert.Equal("0.5000", h.Get<TextBox>("txtbx_cur_1").Text);
                Assert.Equal("5.000", h.Get<TextBox>("txtbx_pow_1").Text);
                Assert.Equal("5.025", h.Get<TextBox>("txtbx_pow_2").Text);
                // Leading zeros are dropped, so 0000120 shows as 120 and 00050000 as 50000.
                Assert.Equal("120", h.Get<TextBox>("txtbx_cap_1").Text);
                Assert.Equal("12.5", h.Get<TextBox>("txtbx_hres_1").Text);
                Assert.Equal("100", h.Get<TextBox>("txtbx_lres_1").Text);
                Assert.Equal("50000", h.Get<TextBox>("txtbx_freq_2").Text);
            }
        }

        [Fact]
        public void FrameScanSkipsGarbageWaitsForCutFramesAndKeepsBadFields()
        {
            using (var h = new FormHarness())
            {
                h.StartMeasuring();

                // Bytes before a frame, and a 'D' without CR LF 46 bytes on, are skipped.
                h.Feed("xyD" + FormHarness.Frame("1.000", "0.1000", "0000001", "0001.0", "00001", "00000001"));
                h.Pump(300);
                Assert.Equal(1.0, h.Form.myMeasureVal.voltage);

                string frame = FormHarness.Frame("2.000", "0.2000", "0000002", "0002.0", "00002", "00000002");
                // With only 20 bytes the scan waits and voltage stays 1.0. The frame is parsed
                // once the other 27 bytes arrive.
                h.Feed(frame.Substring(0, 20));
                h.Pump(300);
                Assert.Equal(1.0, h.Form.myMeasureVal.voltage);
                h.Feed(frame.Substring(20));
                h.Pump(300);
                Assert.Equal(2.0, h.Form.myMeasureVal.voltage);
                Assert.Equal(2.0, h.Form.myMeasureVal.frequency);

                // An unparsable voltage field keeps the previous 2.0, while the other fields of
                // the same frame still update.
                h.Feed(FormHarness.Frame("--.---", "0.3000", "0000003", "0003.0", "00003", "00000003"));
                h.Pump(300);
                Assert.Equal(2.0, h.Form.myMeasureVal.voltage);
                Assert.Equal(0.3, h.Form.myMeasureVal.current);
            }
        }

        [Fact]
        public void OutOfRangeReadingsShowClampedAndStoppedReadingsAreZeroed()
        {
            using (var h = new FormHarness())
            {
                h.StartMeasuring();
                // A high resistance of 1000.0 and a low resistance of 10000 show as over range in
                // both the raw and calibrated boxes. A negative capacitance shows as 0.
                h.Feed(FormHarness.Frame("1.000", "0.1000", "-000050", "1000.0", "10000", "00000100"));
                h.Pump(300);

                Assert.Equal("OVER 1M", h.Get<TextBox>("txtbx_hres_1").Text);
                Assert.Equal("OVER 1M", h.Get<TextBox>("txtbx_hres_2").Text);
                Assert.Equal("OVER 10k", h.Get<TextBox>("txtbx_lres_1").Text);
                Assert.Equal("OVER 10k", h.Get<TextBox>("txtbx_lres_2").Text);
                Assert.Equal("0", h.Get<TextBox>("txtbx_cap_1").Text);

                // Clearing the flag stops measuring, and after the next ticks the raw readings are
                // reset to zero.
                h.Form.measure_start_flag = false;
                h.Pump(300);
                Assert.Equal(0.0, h.Form.myMeasureVal.voltage);
                Assert.Equal(0.0, h.Form.myMeasureVal.resistance_h);
            }
        }
    }
}
