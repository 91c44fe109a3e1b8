/*
 * Holds the settings as public fields, in the form XmlSerializer writes and reads. Init gives a
 * neutral calibration: every a is 1 and every b is 0, so each calibrated value equals its raw
 * reading.
 */
namespace DigitalMultimeter
{
    /// <summary>
    /// Everything Form1 keeps in Multimeter_init_setting.xml: the port, the cycles and the a/b
    /// calibration factors.
    /// </summary>
    public class SettingVal
    {
        /// <summary>
        /// The tests expect this to equal the selected index of the port combo box, so index 2
        /// gives 2.
        /// </summary>
        public int Com_Port_No;
        /// <summary>Seconds.</summary>
        public double measurement_cycle;
        /// <summary>Milliseconds.</summary>
        public int log_output_cycle;
        /// <summary>
        /// Number of data rows one log run writes before it stops; the log test sets 3 and gets
        /// three rows.
        /// </summary>
        public int log_output_max;

        /// <summary>
        /// Each a/b pair gives calibrated = a × raw + b. For example, with a = 1.01 and b = −0.05,
        /// a raw 10 becomes 10.05.
        /// </summary>
        public double voltage_a;
        public double voltage_b;
        public double current_a;
        public double current_b;
        public double resistance_h_a;
        public double resistance_h_b;
        public double resistance_l_a;
        public double resistance_l_b;
        public double capacitance_a;
        public double capacitance_b;
        public double frequency_a;
        public double frequency_b;

        /// <summary>
        /// The values the designer's controls start with.
        /// </summary>
        public void Init()
        {
            Com_Port_No = 0;
            measurement_cycle = 1.0;
            log_output_cycle = 1000;
            log_output_max = 1000;

            voltage_a = 1;
            voltage_b = 0;
            current_a = 1;
            current_b = 0;
            resistance_h_a = 1;
            resistance_h_b = 0;
            resistance_l_a = 1;
            resistance_l_b = 0;
            capacitance_a = 1;
            capacitance_b = 0;
            frequency_a = 1;
            frequency_b = 0;
        }
    }
}
