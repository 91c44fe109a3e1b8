namespace DigitalMultimeter
{
    /// <summary>
    /// The calibration file written by the save button and loaded by the read button.
    /// </summary>
    public class CorrectionVal
    {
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
    }
}
