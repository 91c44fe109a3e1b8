namespace DigitalMultimeter
{
    /// <summary>
    /// The latest raw readings parsed from the meter's frames.
    /// </summary>
    public class MeasureVal
    {
        public double voltage;
        public double current;
        public double capacitance;
        public double resistance_h;
        public double resistance_l;
        public double frequency;

        public void Init()
        {
            voltage = 0;
            current = 0;
            capacitance = 0;
            resistance_h = 0;
            resistance_l = 0;
            frequency = 0;
        }
    }
}
