/*
 * Drives a serial multimeter from a Windows Forms window. Bytes arriving on the port's event
 * thread go into a 4096-byte ring. The form timer scans that ring for 47-byte frames that start
 * with 'D' and end with CR LF, parses six readings into myMeasureVal, and, while measuring,
 * answers each good frame with the next MRE request. The same readings feed three consumers, each
 * on its own schedule: the text boxes, which show raw values beside values corrected as raw * a +
 * b; two charts, each backed by a 100-slot ring filled by GraphUpdateTimer; and a CSV log written
 * by a BackgroundWorker that polls every 10 ms. Settings move between the controls and
 * mySettingVal through a set/get pair guarded by setting_val_input_disabled, are stored as XML,
 * and measuring or logging can only start once the port is open.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms.DataVisualization.Charting;

namespace DigitalMultimeter
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Baud rates offered in the baud combo box, in the same order, so the combo's
        /// SelectedIndex indexes this array directly when the port is opened.
        /// </summary>
        private int[] baud_rate_select_datas = new int[]
        { 1200, 2400, 3600, 9600, 19200, 38400, 57600, 76800, 115200, 230400, 460800, 921600 };

        /// <summary>
        /// Index selected in the baud combo at startup; 8 picks 115200, the same rate the designer
        /// gives serialPort1, and it is not restored from settings.
        /// </summary>
        private const int baud_rate_default_select_idx = 8;

        /// <summary>
        /// Ring buffer shared by two threads: serialPort1_DataReceived writes into it and
        /// FormUpdateTimer_Tick reads and consumes from it.
        /// </summary>
        private byte[] serial_received_buff = new byte[SERIAL_RECEIVED_BUFF_SIZE];

        /// <summary>
        /// Must stay a power of two, because both sides wrap their index with "&amp; (SIZE - 1)";
        /// for example index 4095 plus one masks back to 0.
        /// </summary>
        private const int SERIAL_RECEIVED_BUFF_SIZE = 4096;

        /// <summary>
        /// Next byte the form timer will examine; only FormUpdateTimer_Tick moves it, and only
        /// after a byte or a whole frame is consumed.
        /// </summary>
        private int serial_rcv_data_read_idx;
        /// <summary>
        /// Next free slot in the ring; only the receive handler moves it.
        /// </summary>
        private int serial_rcv_data_write_idx;
        /// <summary>
        /// Tells a full ring from an empty one, since both have the read index equal to the write
        /// index; while it is set, incoming bytes are dropped.
        /// </summary>
        private bool serial_rcv_data_full;

        /// <summary>
        /// Fixed X-axis range of both charts, matching the 100 slots of each graph buffer.
        /// </summary>
        private const double GRAPH_TIME_SET_VAL_MIN = 0;
        private const double GRAPH_TIME_SET_VAL_MAX = 100;

        /// <summary>
        /// CSV header columns, in the same order in which my_get_log_output_data builds each row,
        /// so the two must change together.
        /// </summary>
        private string[] LOG_FILE_HEADER = new string[]
        {
            "no",
            "date",
            "time",
            "voltage[V]",
            "current[A]",
            "power[W]",
            "resistance_h[kOhm]",
            "resistance_l[Ohm]",
            "capacitance[pF]",
            "frequency[Hz]"
            };
        /// <summary>
        /// Appended straight after the Documents folder path, so the leading backslash serves as
        /// the path separator.
        /// </summary>
        private const string LOG_FILE_NAME = "\\Multimeter_LOG_";
        private const string LOG_FILE_EXTEN = ".csv";
        /// <summary>
        /// Set only after a log file is open and the writer thread has started; the writer thread
        /// checks it before every row.
        /// </summary>
        private bool logfile_out_flag = false;
        /// <summary>
        /// Writer for the open CSV, or null when no log is being written; closed by
        /// my_logfile_output_stop or by a failed start.
        /// </summary>
        private StreamWriter sw_serial_log = null;
        /// <summary>
        /// Scheduled time of the next log row, which is also the timestamp written into that row.
        /// </summary>
        private DateTime dt_log_next_output = System.DateTime.Now;
        /// <summary>
        /// Rows written so far in the current log; also the row number written in the first column.
        /// </summary>
        private int log_output_data_counter = 0;
        /// <summary>
        /// Copied from the controls when logging starts, so edits made while logging do not change
        /// the running log.
        /// </summary>
        private int log_output_max = 0;
        private double log_output_cycle = 0;

        /// <summary>
        /// Working copy of every persisted setting, including the a and b calibration pair of each
        /// meter; controls write back into it through my_setting_val_display_get.
        /// </summary>
        public SettingVal mySettingVal = new SettingVal();
        public CorrectionVal myCorrectionVal = new CorrectionVal();
        /// <summary>
        /// Latest raw readings parsed from the meter, before calibration; read by the display, the
        /// graph timer and the log thread.
        /// </summary>
        public MeasureVal myMeasureVal = new MeasureVal();

        /// <summary>
        /// True while my_setting_val_display_set pushes values into controls, so the ValueChanged
        /// handlers do not copy half-updated controls back into mySettingVal.
        /// </summary>
        public bool setting_val_input_disabled = false;

        /// <summary>
        /// True between measure start and stop; it makes each accepted frame trigger the next
        /// request and enables the periodic display refresh.
        /// </summary>
        public bool measure_start_flag = false;
        /// <summary>
        /// Next time the measurement text boxes refresh; it advances by whole measurement cycles
        /// and is not reset to the current time on each refresh.
        /// </summary>
        private DateTime dt_MeasureVal_next_update = System.DateTime.Now;

        /// <summary>
        /// Two chart channels; GRAPH_CH_1 and GRAPH_CH_2 index the rows of graph_data and the
        /// per-channel arrays, and equal the Tag on each channel's combo and Y-limit controls.
        /// </summary>
        private const int GRAPH_CH_NUM = 2;
        private const int GRAPH_CH_1 = 0;
        private const int GRAPH_CH_2 = 1;
        /// <summary>
        /// Item indices follow the order of GRAPH_SELECT_ITEM, which is also the order of the combo
        /// entries, so a combo SelectedIndex feeds the switch in GraphUpdateTimer_Tick directly.
        /// </summary>
        private const int GRAPH_ITEM_NUM = 7;
        private const int GRAPH_ITEM_VOLTAGE_INDEX = 0;
        private const int GRAPH_ITEM_CURRENT_INDEX = 1;
        private const int GRAPH_ITEM_POWER_INDEX = 2;
        private const int GRAPH_ITEM_RESISTANCE_H_INDEX = 3;
        private const int GRAPH_ITEM_RESISTANCE_L_INDEX = 4;
        private const int GRAPH_ITEM_CAPACITANCE_INDEX = 5;
        private const int GRAPH_ITEM_FREQUENCY_INDEX = 6;

        /// <summary>
        /// Combo box entries; their order must match the GRAPH_ITEM_* constants and all three
        /// GRAPH_Y_* tables.
        /// </summary>
        private string[] GRAPH_SELECT_ITEM = new string[]
        {
            "電圧","電流","電力","高抵抗","低抵抗","容量","周波数"
        };
        /// <summary>
        /// Y-axis title for each item, indexed by item.
        /// </summary>
        private string[] GRAPH_Y_UNIT = new string[]
        {
            "電圧[V]","電流[A]","電力[W]","高抵抗[kOhm]","低抵抗[Ohm]","容量[pF]","周波数[Hz]"
        };
        /// <summary>
        /// Default Y minimum for each item; power starts at -40, so its default axis spans -40 to
        /// 40.
        /// </summary>
        private double[] GRAPH_Y_MIN = new double[]
        { 0,0,-40,0,0,0,0 };
        /// <summary>
        /// Default Y maximum for each item; the high resistance, low resistance and capacitance
        /// entries equal the clamps applied before plotting and logging.
        /// </summary>
        private double[] GRAPH_Y_MAX = new double[]
        { 20,2,40,1000,10000,1000000,20000000 };
        /// <summary>
        /// Default major interval for each item; for example voltage 0..20 with interval 5 gives
        /// four divisions.
        /// </summary>
        private double[] GRAPH_Y_INT = new double[]
        { 5,0.5,10,100,1000,100000,2000000 };

        /// <summary>
        /// Item plotted on each channel; the combo handler sets it on change, and measurement start
        /// copies it again.
        /// </summary>
        private int[] graph_select_index = new int[GRAPH_CH_NUM];

        /// <summary>
        /// Number of samples each chart holds and draws.
        /// </summary>
        private const int GRAPH_DATA_BUFF_SIZE = 100;
        /// <summary>
        /// One ring of samples per channel; the row is the channel and the column is the slot.
        /// </summary>
        private double[,] graph_data = new double[GRAPH_CH_NUM, GRAPH_DATA_BUFF_SIZE];
        /// <summary>
        /// Gate checked by GraphUpdateTimer_Tick; clearing it on stop makes any tick still queued
        /// add nothing.
        /// </summary>
        private bool graph_update_flag = false;

        /// <summary>
        /// Slot of the oldest sample on each channel; drawing starts here.
        /// </summary>
        private int[] graph_data_read_start_pos = new int[GRAPH_CH_NUM];
        /// <summary>
        /// Slot that receives the next sample on each channel.
        /// </summary>
        private int[] graph_data_next_write_pos = new int[GRAPH_CH_NUM];
        /// <summary>
        /// Points drawn per channel. It starts at the full size and is never lowered, so every
        /// redraw plots all 100 slots, zeros included.
        /// </summary>
        private int[] graph_data_num = new int[GRAPH_CH_NUM] { GRAPH_DATA_BUFF_SIZE, GRAPH_DATA_BUFF_SIZE };

        /// <summary>
        /// Per-channel controls, indexed by channel; built in Form1_Load in the order that matches
        /// the Tag values set in the designer.
        /// </summary>
        ComboBox[] my_graph_item;

        NumericUpDown[] my_graph_y_min;
        NumericUpDown[] my_graph_y_max;

        /// <summary>
        /// Calibration controls indexed by meter: 0 voltage, 1 current, 2 high resistance, 3 low
        /// resistance, 4 capacitance, 5 frequency; these are the same numbers the designer puts in
        /// the Tag of each gain and offset button.
        /// </summary>
        NumericUpDown[] my_calibration_a_num;
        NumericUpDown[] my_calibration_b_num;
        NumericUpDown[] my_calibration_kitai_num;

        /// <summary>
        /// Raw-value text boxes read by the gain and offset buttons; power has no calibration row,
        /// so its box is left out and the indices stay aligned with the arrays above.
        /// </summary>
        TextBox[] my_txtbx_calibration_input;

        /// <summary>
        /// The gain and offset handlers use the Length of these arrays as the upper bound for the
        /// Tag index they parse.
        /// </summary>
        Button[] my_gain_set_btn;
        Button[] my_offset_set_btn;

        /// <summary>
        /// Only builds the controls; all runtime setup waits for Form1_Load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        #region 起動時イベント
        /// <summary>
        /// Builds the control lookup arrays, loads settings from XML, fills the port, baud and
        /// graph combo boxes, prepares both charts and starts the form timer; several steps fire
        /// event handlers, so the order matters.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            //初期起動サイズ
            this.Size = new Size((1100 + 15), 750);

            // Hides the serial debug area; the window height set above also keeps that area below
            // the visible region.
            this.groupBox1.Visible = false;

            // The designer title ends with "Ver", so the executing assembly's file version is
            // appended to it.
            var ver_info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            this.Text += ver_info.FileVersion;

            // These arrays must exist before SelectedIndex is set on the graph combo boxes further
            // down, because each set fires cmbbx_graph_item_SelectedIndexChanged, which indexes
            // them.
            my_graph_item = new ComboBox[] { cmbbx_graph_item1, cmbbx_graph_item2 };

            my_graph_y_min = new NumericUpDown[] { num_graph1_y_min, num_graph2_y_min };
            my_graph_y_max = new NumericUpDown[] { num_graph1_y_max, num_graph2_y_max };

            my_txtbx_calibration_input = new TextBox[]
            {
                txtbx_vol_1, txtbx_cur_1, txtbx_hres_1, txtbx_lres_1, txtbx_cap_1, txtbx_freq_1
            };
            my_calibration_a_num = new NumericUpDown[]
            {
                num_vol_a, num_cur_a, num_hres_a, num_lres_a, num_cap_a, num_freq_a
            };
            my_calibration_b_num = new NumericUpDown[]
            {
                num_vol_b, num_cur_b, num_hres_b, num_lres_b, num_cap_b, num_freq_b
            };
            my_calibration_kitai_num = new NumericUpDown[]
            {
                num_vol_kitai_val, num_cur_kitai_val, num_hres_kitai_val,
                num_lres_kitai_val, num_cap_kitai_val, num_freq_kitai_val
            };

            my_gain_set_btn = new Button[] {
                btn_gain_vol, btn_gain_cur, btn_gain_hres, btn_gain_lres, btn_gain_cap, btn_gain_freq };

            my_offset_set_btn = new Button[] {
                btn_offset_vol, btn_offset_cur, btn_offset_hres, btn_offset_lres,
            btn_offset_cap, btn_offset_freq };

            // Settings file in the current directory; Form1_FormClosed saves to the same path.
            string myIpath = Path.Combine(Environment.CurrentDirectory, "Multimeter_init_setting.xml");
            // Returns 0 only when the file exists and deserializes; any other result falls back to
            // the defaults from Init.
            int ret = this.my_Init_File_Read(myIpath);
            if (ret != 0)
            {
                mySettingVal.Init();
            }

            // Pushes the loaded settings into the controls; the lock flag inside keeps the
            // ValueChanged events that fire from writing back.
            my_setting_val_display_set();

            // Offers COM1 to COM64; the stored port number is the combo index, so index 0 means
            // COM1.
            for (int i = 0; i < 64; i++)
            {
                this.cmbbx_port.Items.Add(string.Format("COM{0}", i + 1));
            }
            // Setting the index fires cmbbx_port_SelectedIndexChanged, which writes the same
            // number back into mySettingVal.
            this.cmbbx_port.SelectedIndex = mySettingVal.Com_Port_No;

            for (int i = 0; i < baud_rate_select_datas.Length; i++)
            {
                this.cmbbx_baudrate.Items.Add(baud_rate_select_datas[i].ToString());
            }
            // Baud rate is not read from settings; every run starts at the default index.
            this.cmbbx_baudrate.SelectedIndex = baud_rate_default_select_idx;

            for (int i = 0; i < GRAPH_SELECT_ITEM.Length; i++)
            {
                this.cmbbx_graph_item1.Items.Add(GRAPH_SELECT_ITEM[i]);
                this.cmbbx_graph_item2.Items.Add(GRAPH_SELECT_ITEM[i]);
            }
            // Each assignment fires the selection handler for its channel, which sets that chart's
            // Y axis and Y-limit controls for voltage.
            this.cmbbx_graph_item1.SelectedIndex = GRAPH_ITEM_VOLTAGE_INDEX;
            this.cmbbx_graph_item2.SelectedIndex = GRAPH_ITEM_VOLTAGE_INDEX;

            this.chart1.Series.Clear(); //余分な折れ線がシリーズに残っているのでクリア
            //表示折れ線追加
            this.chart1.Series.Add("level");
            //グラフ1の折れ線を設定
            this.chart1.Series["level"].Color = Color.Orange;
            // my_graph_update finds the series by the name "level", so the name added above must
            // match.
            this.chart1.Series["level"].IsVisibleInLegend = false;
            this.chart1.Series["level"].IsValueShownAsLabel = false;
            this.chart1.Series["level"].ChartType = SeriesChartType.Line;
            this.chart1.ChartAreas[0].AxisX.Title = "Time";
            // graph_select_index is still all zeros here, so both charts take their title and
            // range from the voltage entries of the tables.
            this.chart1.ChartAreas[0].AxisY.Title = GRAPH_Y_UNIT[this.graph_select_index[GRAPH_CH_1]];
            //横軸
            this.chart1.ChartAreas[0].AxisX.Minimum = GRAPH_TIME_SET_VAL_MIN;
            this.chart1.ChartAreas[0].AxisX.Maximum = GRAPH_TIME_SET_VAL_MAX;
            // X range 0..100 with interval 20 gives five major divisions.
            this.chart1.ChartAreas[0].AxisX.Interval = 20;
            this.chart1.ChartAreas[0].AxisX.LabelAutoFitMaxFontSize = 10;
            this.chart1.ChartAreas[0].AxisX.LabelStyle.ForeColor = Color.Black;
            this.chart1.ChartAreas[0].AxisX.MajorGrid.Enabled = true;
            this.chart1.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.DarkGray;
            this.chart1.ChartAreas[0].AxisX.MinorGrid.Enabled = true;
            this.chart1.ChartAreas[0].AxisX.MinorGrid.LineColor = Color.LightGray;
            //縦軸
            this.chart1.ChartAreas[0].AxisY.LabelStyle.Enabled = true;
            this.chart1.ChartAreas[0].AxisY.Minimum = GRAPH_Y_MIN[this.graph_select_index[GRAPH_CH_1]];
            this.chart1.ChartAreas[0].AxisY.Maximum = GRAPH_Y_MAX[this.graph_select_index[GRAPH_CH_1]];
            this.chart1.ChartAreas[0].AxisY.Interval = GRAPH_Y_INT[this.graph_select_index[GRAPH_CH_1]];
            this.chart1.ChartAreas[0].AxisY.LabelAutoFitMaxFontSize = 10;
            this.chart1.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.Black;
            this.chart1.ChartAreas[0].AxisY.MajorGrid.Enabled = true;
            this.chart1.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.DarkGray;
            this.chart1.ChartAreas[0].AxisY.MinorGrid.Enabled = true;
            this.chart1.ChartAreas[0].AxisY.MinorGrid.LineColor = Color.LightGray;
            // Seeds one point at X 10 (100 / 10) and Y 0 so the chart has something to draw before
            // measuring; the first my_graph_update call clears it.
            this.chart1.Series["level"].Points.AddXY(GRAPH_DATA_BUFF_SIZE / 10, 0);

            this.chart2.Series.Clear(); //余分な折れ線がシリーズに残っているのでクリア
            //表示折れ線追加
            this.chart2.Series.Add("level");
            //グラフ2の折れ線を設定
            this.chart2.Series["level"].Color = Color.Orange;
            this.chart2.Series["level"].IsVisibleInLegend = false;
            this.chart2.Series["level"].IsValueShownAsLabel = false;
            this.chart2.Series["level"].ChartType = SeriesChartType.Line;
            this.chart2.ChartAreas[0].AxisX.Title = "Time";
            this.chart2.ChartAreas[0].AxisY.Title = GRAPH_Y_UNIT[this.graph_select_index[GRAPH_CH_2]];
            //横軸
            this.chart2.ChartAreas[0].AxisX.Minimum = GRAPH_TIME_SET_VAL_MIN;
            this.chart2.ChartAreas[0].AxisX.Maximum = GRAPH_TIME_SET_VAL_MAX;
            this.chart2.ChartAreas[0].AxisX.Interval = 20;
            this.chart2.ChartAreas[0].AxisX.LabelAutoFitMaxFontSize = 10;
            this.chart2.ChartAreas[0].AxisX.LabelStyle.ForeColor = Color.Black;
            this.chart2.ChartAreas[0].AxisX.MajorGrid.Enabled = true;
            this.chart2.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.DarkGray;
            this.chart2.ChartAreas[0].AxisX.MinorGrid.Enabled = true;
            this.chart2.ChartAreas[0].AxisX.MinorGrid.LineColor = Color.LightGray;
            //縦軸
            this.chart2.ChartAreas[0].AxisY.LabelStyle.Enabled = true;
            this.chart2.ChartAreas[0].AxisY.Minimum = GRAPH_Y_MIN[this.graph_select_index[GRAPH_CH_2]];
            this.chart2.ChartAreas[0].AxisY.Maximum = GRAPH_Y_MAX[this.graph_select_index[GRAPH_CH_2]];
            this.chart2.ChartAreas[0].AxisY.Interval = GRAPH_Y_INT[this.graph_select_index[GRAPH_CH_2]];
            this.chart2.ChartAreas[0].AxisY.LabelAutoFitMaxFontSize = 10;
            this.chart2.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.Black;
            this.chart2.ChartAreas[0].AxisY.MajorGrid.Enabled = true;
            this.chart2.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.DarkGray;
            this.chart2.ChartAreas[0].AxisY.MinorGrid.Enabled = true;
            this.chart2.ChartAreas[0].AxisY.MinorGrid.LineColor = Color.LightGray;
            // Same seed point as chart1, cleared on the first redraw of channel 2.
            this.chart2.Series["level"].Points.AddXY(GRAPH_DATA_BUFF_SIZE / 10, 0);

            //測定値表示更新
            my_measure_val_display();

            //Formの更新タイマーの動作開始
            this.FormUpdateTimer.Enabled = true;
        }
        #endregion

        #region 終了時イベント
        /// <summary>
        /// Closes the port, stops the log and saves all settings; the steps share one try, so a
        /// failure in one skips those after it.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                //切断処理
                if (this.serialPort1.IsOpen)
                {
                    this.serialPort1.Close();
                }
                //ログファイル出力停止処理
                my_logfile_output_stop();

                //初期設定情報
                string myIpath = Path.Combine(Environment.CurrentDirectory, "Multimeter_init_setting.xml");
                //保存
                my_Init_File_Save(myIpath, false);
            }
            catch
            { 
            }
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread at the timer's default 100 ms interval, since the designer sets no
        /// Interval. It drains the receive ring, accepts fixed-length frames, logs stray bytes to
        /// the debug box, and then refreshes the measurement display when its time is due.
        /// </summary>
        private void FormUpdateTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Holds one candidate frame: 'D', the data fields, then CR LF, 47 bytes in all.
                byte[] my_rcv_work_buff = new byte[47];
            

                // Local copies let the scan look ahead without moving the shared read index until
                // a whole frame has been accepted.
                int my_rcv_read_idx = this.serial_rcv_data_read_idx;
                bool my_rcv_full = this.serial_rcv_data_full;

                int my_rcv_work_idx = 0;

                //ログ出力用
                string debug = "";

                // Runs until the ring is empty; the full flag keeps the loop going when the read
                // and write indices meet because the ring is full.
                while ((this.serial_rcv_data_read_idx != serial_rcv_data_write_idx) || (this.serial_rcv_data_full == true))
                {
                    my_rcv_read_idx = this.serial_rcv_data_read_idx;
                    my_rcv_full = this.serial_rcv_data_full;

                    // Only a 'D' can start a frame; any other byte is consumed on its own in the
                    // else branch at the bottom.
                    if (this.serial_received_buff[my_rcv_read_idx] == 'D')
                    {
                        my_rcv_work_idx = 0;
                        my_rcv_work_buff[my_rcv_work_idx++] = this.serial_received_buff[my_rcv_read_idx++];
                        my_rcv_read_idx &= (SERIAL_RECEIVED_BUFF_SIZE - 1);
                        // Once one byte has been taken locally, the ring cannot be full from this
                        // scan's view, so the look-ahead loop stops when it reaches the write
                        // index.
                        my_rcv_full = false;
                        while ((my_rcv_read_idx != serial_rcv_data_write_idx) || (my_rcv_full == true))
                        {
                            my_rcv_work_buff[my_rcv_work_idx++] = this.serial_received_buff[my_rcv_read_idx++];
                            my_rcv_read_idx &= (SERIAL_RECEIVED_BUFF_SIZE - 1);
                            my_rcv_full = false;
                            // Stops at exactly 47 bytes so the start of the next frame is not
                            // pulled into this one.
                            if (my_rcv_work_idx >= my_rcv_work_buff.Length)
                            {
                                break;
                            }
                        }

                        // Fewer than 47 bytes means the frame is still arriving; the else branch
                        // breaks out and leaves the 'D' in the ring for the next tick.
                        if (my_rcv_work_idx >= my_rcv_work_buff.Length)
                        {
                            // A candidate is accepted on its first byte and its final CR LF only;
                            // the fields inside are checked one by one by TryParse.
                            if (my_rcv_work_buff[0] == 'D' &&
                                my_rcv_work_buff[my_rcv_work_buff.Length - 2] == 0x0D &&
                                my_rcv_work_buff[my_rcv_work_buff.Length - 1] == 0x0A)
                            {
                                //計測値抽出

                                //電圧値
                                byte[] temp = new byte[10];
                                string temp_str = "";

                                double temp_double = 0;

                                // Field layout by byte offset in the frame: voltage 1-6, current
                                // 9-14, capacitance 16-22, high resistance 24-29, low resistance
                                // 31-35, frequency 37-44. Each field is copied into temp, decoded
                                // as ASCII and stored only when it parses, so a field that fails
                                // to parse keeps the previous reading.
                                int offset = 1;
                                for (int i = 0; i < 6; i++)
                                {
                                    temp[i] = my_rcv_work_buff[offset + i];
                                    temp[i + 1] = 0;
                                }
                                temp_str = System.Text.Encoding.ASCII.GetString(temp);
                                if (Double.TryParse(temp_str, out temp_double))
                                {
                                    myMeasureVal.voltage = temp_double;
                                }

                                //電流値
                                offset = 9;
                                for (int i = 0; i < 6; i++)
                                {
                                    temp[i] = my_rcv_work_buff[offset + i];
                                    temp[i + 1] = 0;
                                }
                                temp_str = System.Text.Encoding.ASCII.GetString(temp);
                                if (Double.TryParse(temp_str, out temp_double))
                                {
                                    myMeasureVal.current = temp_double;
                                }

                                //容量値
                                offset = 16;
                                for (int i = 0; i < 7; i++)
                                {
                                    temp[i] = my_rcv_work_buff[offset + i];
                                    temp[i + 1] = 0;
                                }
                                temp_str = System.Text.Encoding.ASCII.GetString(temp);
                                if (Double.TryParse(temp_str, out temp_double))
                                {
                                    myMeasureVal.capacitance = temp_double;
                                }

                                //高抵抗値
                                offset = 24;
                                for (int i = 0; i < 6; i++)
                                {
                                    temp[i] = my_rcv_work_buff[offset + i];
                                    temp[i + 1] = 0;
                                }
                                temp_str = System.Text.Encoding.ASCII.GetString(temp);
                                if (Double.TryParse(temp_str, out temp_double))
                                {
                                    myMeasureVal.resistance_h = temp_double;
                                }

                                //低抵抗値
                                offset = 31;
                                for (int i = 0; i < 5; i++)
                                {
                                    temp[i] = my_rcv_work_buff[offset + i];
                                    temp[i + 1] = 0;
                                }
                                temp_str = System.Text.Encoding.ASCII.GetString(temp);
                                if (Double.TryParse(temp_str, out temp_double))
                                {
                                    myMeasureVal.resistance_l = temp_double;
                                }

                                //周波数値
                                offset = 37;
                                for (int i = 0; i < 8; i++)
                                {
                                    temp[i] = my_rcv_work_buff[offset + i];
                                    temp[i + 1] = 0;
                                }
                                temp_str = System.Text.Encoding.ASCII.GetString(temp);
                                if (Double.TryParse(temp_str, out temp_double))
                                {
                                    myMeasureVal.frequency = temp_double;
                                }

                                // Each accepted frame goes to the debug text on its own line, as
                                // ASCII or as space-separated hex pairs depending on the check
                                // box.
                                debug += "\n";
                                if (chkbx_serial_RX_Ascii.Checked)
                                {
                                    debug += System.Text.Encoding.ASCII.GetString(my_rcv_work_buff, 0, my_rcv_work_idx);
                                }
                                else
                                {
                                    for (int i = 0; i < my_rcv_work_idx; i++)
                                    {
                                        debug += string.Format(" {0:X2}", my_rcv_work_buff[i]);
                                    }
                                }

                                // The whole frame's consumption is committed only here, after it
                                // has been accepted.
                                this.serial_rcv_data_read_idx = my_rcv_read_idx;
                                this.serial_rcv_data_full = false;

                                // Each accepted frame triggers the next request, so while
                                // measuring the meter is polled as fast as it replies, with one
                                // request in flight at a time.
                                if (this.measure_start_flag)
                                {
                                    //コマンド送信
                                    my_measurement_request_command_send();
                                }
                            }
                            else
                            {
                                // Rejected candidate: only the 'D' is dropped, so a real frame
                                // that starts inside the rejected bytes can still be found on the
                                // next pass.
                                if (chkbx_serial_RX_Ascii.Checked)
                                {
                                    debug += System.Text.Encoding.ASCII.GetString(this.serial_received_buff, this.serial_rcv_data_read_idx, 1);
                                }
                                else
                                {
                                    debug += string.Format(" {0:X2}", this.serial_received_buff[this.serial_rcv_data_read_idx]);
                                }
                                this.serial_rcv_data_read_idx++;
                                this.serial_rcv_data_read_idx &= (SERIAL_RECEIVED_BUFF_SIZE - 1);
                                this.serial_rcv_data_full = false;
                            }
                        }
                        else
                        {
                            break;
                        }

                    }
                    else
                    {
                        // Bytes outside any frame are shown in the debug text and then discarded.
                        if (chkbx_serial_RX_Ascii.Checked)
                        {
                            debug += System.Text.Encoding.ASCII.GetString(this.serial_received_buff, this.serial_rcv_data_read_idx, 1);
                        }
                        else
                        {
                            debug += string.Format(" {0:X2}", this.serial_received_buff[this.serial_rcv_data_read_idx]);
                        }
                        this.serial_rcv_data_read_idx++;
                        this.serial_rcv_data_read_idx &= (SERIAL_RECEIVED_BUFF_SIZE - 1);
                        this.serial_rcv_data_full = false;
                    }
                }

                // All text gathered during this tick goes into the rich text box in a single
                // append.
                if (debug != "")
                {
                    this.rtxtbx_serial_RX.Focus();
                    this.rtxtbx_serial_RX.AppendText(debug);
                }

                DateTime dt_next = System.DateTime.Now;

                // While measuring, the display refreshes at most once per tick; if ticks lag
                // behind, the next-update time moves by one cycle per tick until it catches up
                // with the clock.
                if (this.measure_start_flag)
                {
                    //測定値表示更新
                    if (dt_next >= dt_MeasureVal_next_update)
                    {
                        // Example: a cycle of 0.5 s adds 500 ms, so an update due at time T is
                        // followed by one due at T + 500 ms.
                        dt_MeasureVal_next_update = dt_MeasureVal_next_update.AddMilliseconds((double)this.num_set_cycle.Value * 1000);
                        my_measure_val_display();
                    }
                }
                else
                {
                    // While stopped, the readings are reset on every tick, so the graph and log
                    // read the values Init leaves.
                    myMeasureVal.Init();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// SerialPort raises this on a secondary thread, not the UI thread; it only appends to the
        /// ring and never moves the read index.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (this.serialPort1.BytesToRead > 0)
                {
                    // BytesToRead is read once for the size. Read may return fewer bytes than
                    // that, so only the bytes it returns go into the ring.
                    byte[] rcv_data = new byte[this.serialPort1.BytesToRead];
                    int rcv_length = this.serialPort1.Read(rcv_data, 0, rcv_data.Length);
                    for (int i = 0; i < rcv_length; i++)
                    {
                        // Once the ring is full, the remaining bytes of this read are discarded.
                        if (!this.serial_rcv_data_full)
                        {
                            this.serial_received_buff[this.serial_rcv_data_write_idx++] = rcv_data[i];
                            this.serial_rcv_data_write_idx &= (SERIAL_RECEIVED_BUFF_SIZE - 1);
                            // The write index catching up with the read index means the ring has
                            // just filled.
                            if (this.serial_rcv_data_read_idx == this.serial_rcv_data_write_idx)
                            {
                                this.serial_rcv_data_full = true;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }
        #region 計測開始送信
        /// <summary>
        /// Sends the 5-byte request "MRE" CR LF from a 64-byte buffer; the reply expected is the
        /// 'D' frame parsed in FormUpdateTimer_Tick. Write errors, including the 500 ms write
        /// timeout set at open, are swallowed.
        /// </summary>
        private void my_measurement_request_command_send()
        {
            byte[] my_send_work_buff = new byte[64];
            try
            {
                if (this.serialPort1.IsOpen)
                {
                    try
                    {
                        my_send_work_buff[0] = (byte)'M';
                        my_send_work_buff[1] = (byte)'R';
                        my_send_work_buff[2] = (byte)'E';
                        my_send_work_buff[3] = 0x0D;
                        my_send_work_buff[4] = 0x0A;

                        this.serialPort1.Write(my_send_work_buff, 0, 5);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 計測処理
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Writes only the calibration coefficients to an XML file the user picks; if the write
        /// fails, an error box is shown.
        /// </summary>
        private void btn_correction_save_Click(object sender, EventArgs e)
        {
            try
            {
                saveFileDialog1.Title = "Save As...";
                saveFileDialog1.Filter = "XML file(*.xml)|*.xml|All file(*.*)|*.*";
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    //プロジェクト・ファイル保存
                    if (my_Correction_File_Save(saveFileDialog1.FileName, false) != 0)
                    {
                        System.Windows.Forms.MessageBox.Show("校正式保存エラー", "ERROR",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces the calibration coefficients from a chosen XML file and redisplays them; the
        /// redisplay sets the lock flag, so its ValueChanged events do not write back.
        /// </summary>
        private void btn_correction_read_Click(object sender, EventArgs e)
        {
            try
            {
                openFileDialog1.Title = "Open...";
                openFileDialog1.Filter = "XML file(*.xml)|*.xml|All file(*.*)|*.*";
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    //プロジェクト・ファイル読込
                    my_Correction_File_Read(openFileDialog1.FileName);
                    //画面の再表示
                    my_setting_val_display_set();
                }
            }
            catch
            {
            }
        }

        #region 校正値設定ファイル操作
        /// <summary>
        /// Copies the twelve a and b coefficients out of mySettingVal into a CorrectionVal and
        /// serializes it as XML. FileMode.Create overwrites an existing file. Returns 0 on success
        /// and -1 on any failure, and the stream is closed in finally either way.
        /// </summary>
        private int my_Correction_File_Save(string file_name, bool save_flag)
        {
            int ret = -1;
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = null;
                System.IO.FileStream fileStream = null;
                try
                {
                    CorrectionVal temp_CorrectionVal = new CorrectionVal();
                    //ファイルに出力
                    temp_CorrectionVal.voltage_a = mySettingVal.voltage_a;
                    temp_CorrectionVal.voltage_b = mySettingVal.voltage_b;
                    temp_CorrectionVal.current_a = mySettingVal.current_a;
                    temp_CorrectionVal.current_b = mySettingVal.current_b;
                    temp_CorrectionVal.resistance_h_a = mySettingVal.resistance_h_a;
                    temp_CorrectionVal.resistance_h_b = mySettingVal.resistance_h_b;
                    temp_CorrectionVal.resistance_l_a = mySettingVal.resistance_l_a;
                    temp_CorrectionVal.resistance_l_b = mySettingVal.resistance_l_b;
                    temp_CorrectionVal.capacitance_a = mySettingVal.capacitance_a;
                    temp_CorrectionVal.capacitance_b = mySettingVal.capacitance_b;
                    temp_CorrectionVal.frequency_a = mySettingVal.frequency_a;
                    temp_CorrectionVal.frequency_b = mySettingVal.frequency_b;

                    xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(CorrectionVal));
                    fileStream = new System.IO.FileStream(file_name, System.IO.FileMode.Create);
                    xmlSerializer.Serialize(fileStream, temp_CorrectionVal);
                    ret = 0;
                }
                catch
                {
                    //ファイル書き込み失敗
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }
            }
            catch
            {
            }
            return ret;
        }
        /// <summary>
        /// Deserializes a CorrectionVal and copies only its a and b fields into mySettingVal, so
        /// the cycle, log and port settings are kept. Returns -1 when the file is missing or cannot
        /// be read; mySettingVal changes only after deserialization succeeds.
        /// </summary>
        private int my_Correction_File_Read(string file_name)
        {
            int ret = -1;
            try
            {
                if (File.Exists(file_name))
                {
                    System.Xml.Serialization.XmlSerializer xmlSerializer = null;
                    System.IO.FileStream fileStream = null;
                    try
                    {
                        xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(CorrectionVal));
                        fileStream = new System.IO.FileStream(file_name, System.IO.FileMode.Open);

                        CorrectionVal temp_calibration_val = (CorrectionVal)xmlSerializer.Deserialize(fileStream);

                        mySettingVal.voltage_a = temp_calibration_val.voltage_a;
                        mySettingVal.voltage_b = temp_calibration_val.voltage_b;
                        mySettingVal.current_a = temp_calibration_val.current_a;
                        mySettingVal.current_b = temp_calibration_val.current_b;
                        mySettingVal.resistance_h_a = temp_calibration_val.resistance_h_a;
                        mySettingVal.resistance_h_b = temp_calibration_val.resistance_h_b;
                        mySettingVal.resistance_l_a = temp_calibration_val.resistance_l_a;
                        mySettingVal.resistance_l_b = temp_calibration_val.resistance_l_b;
                        mySettingVal.capacitance_a = temp_calibration_val.capacitance_a;
                        mySettingVal.capacitance_b = temp_calibration_val.capacitance_b;
                        mySettingVal.frequency_a = temp_calibration_val.frequency_a;
                        mySettingVal.frequency_b = temp_calibration_val.frequency_b;

                        ret = 0;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (fileStream != null)
                        {
                            fileStream.Close();
                            fileStream.Dispose();
                        }
                    }
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Serializes the whole of mySettingVal, including the port number and the calibration, and
        /// overwrites any existing file; returns 0 on success and -1 on failure.
        /// </summary>
        private int my_Init_File_Save(string file_name, bool save_flag)
        {
            int ret = -1;
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = null;
                System.IO.FileStream fileStream = null;
                try
                {
                    xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SettingVal));
                    fileStream = new System.IO.FileStream(file_name, System.IO.FileMode.Create);
                    xmlSerializer.Serialize(fileStream, mySettingVal);
                    ret = 0;
                }
                catch
                {
                    //ファイル書き込み失敗
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }
            }
            catch
            {
            }
            return ret;
        }
        /// <summary>
        /// Replaces mySettingVal with a freshly deserialized instance; when the file is missing or
        /// cannot be read, the existing instance stays and -1 is returned.
        /// </summary>
        private int my_Init_File_Read(string file_name)
        {
            int ret = -1;
            try
            {
                if (File.Exists(file_name))
                {
                    System.Xml.Serialization.XmlSerializer xmlSerializer = null;
                    System.IO.FileStream fileStream = null;
                    try
                    {
                        xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SettingVal));
                        fileStream = new System.IO.FileStream(file_name, System.IO.FileMode.Open);
                        mySettingVal = (SettingVal)xmlSerializer.Deserialize(fileStream);
                        ret = 0;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (fileStream != null)
                        {
                            fileStream.Close();
                            fileStream.Dispose();
                        }
                    }
                }
            }
            catch
            {
            }
            return ret;
        }

        #endregion


        #region 設定画面の表示と表示処理
        /// <summary>
        /// Pushes mySettingVal into the controls. A value outside a control's Minimum..Maximum
        /// throws and ends the method, so later controls keep their old values; the input lock is
        /// still released.
        /// </summary>
        private void my_setting_val_display_set()
        {
            try
            {
                // Each Value assignment below fires num_setting_val_ValueChanged; with this flag
                // set, display_get ignores those calls, so controls still holding old values
                // cannot overwrite mySettingVal.
                this.setting_val_input_disabled = true;

                // The cycle control accepts 0.5 to 10 s; a stored value such as 0.3 would throw
                // here.
                this.num_set_cycle.Value = (decimal)mySettingVal.measurement_cycle;

                //ログ出力周期
                this.num_log_output_cycle.Value = mySettingVal.log_output_cycle;

                //ログ出力件数
                this.num_log_out_max.Value = mySettingVal.log_output_max;


                //電圧値
                this.num_vol_a.Value = (decimal)mySettingVal.voltage_a;
                this.num_vol_b.Value = (decimal)mySettingVal.voltage_b;

                //電流値
                this.num_cur_a.Value = (decimal)mySettingVal.current_a;
                this.num_cur_b.Value = (decimal)mySettingVal.current_b;

                //高抵抗値
                this.num_hres_a.Value = (decimal)mySettingVal.resistance_h_a;
                this.num_hres_b.Value = (decimal)mySettingVal.resistance_h_b;

                //低抵抗値
                this.num_lres_a.Value = (decimal)mySettingVal.resistance_l_a;
                this.num_lres_b.Value = (decimal)mySettingVal.resistance_l_b;

                //容量値
                this.num_cap_a.Value = (decimal)mySettingVal.capacitance_a;
                this.num_cap_b.Value = (decimal)mySettingVal.capacitance_b;

                //周波数値
                this.num_freq_a.Value = (decimal)mySettingVal.frequency_a;
                this.num_freq_b.Value = (decimal)mySettingVal.frequency_b;

                this.setting_val_input_disabled = false;
            }
            catch
            {
                this.setting_val_input_disabled = false;
            }
        }
        /// <summary>
        /// Copies every editable control into mySettingVal whenever any one of them changes; it
        /// does nothing while the lock flag is set.
        /// </summary>
        private void my_setting_val_display_get()
        {
            try
            {
                if (!this.setting_val_input_disabled)
                {
                    // The cycle is kept in seconds as a double; the graph timer and display code
                    // multiply it by 1000 for milliseconds.
                    mySettingVal.measurement_cycle = (double)this.num_set_cycle.Value;

                    //ログ出力周期
                    mySettingVal.log_output_cycle = (int)this.num_log_output_cycle.Value;

                    //ログ出力件数
                    mySettingVal.log_output_max = (int)this.num_log_out_max.Value;


                    //電圧値
                    mySettingVal.voltage_a = (double)this.num_vol_a.Value;
                    mySettingVal.voltage_b = (double)this.num_vol_b.Value;

                    //電流値
                    mySettingVal.current_a = (double)this.num_cur_a.Value;
                    mySettingVal.current_b = (double)this.num_cur_b.Value;

                    //高抵抗値
                    mySettingVal.resistance_h_a = (double)this.num_hres_a.Value;
                    mySettingVal.resistance_h_b = (double)this.num_hres_b.Value;

                    //低抵抗値
                    mySettingVal.resistance_l_a = (double)this.num_lres_a.Value;
                    mySettingVal.resistance_l_b = (double)this.num_lres_b.Value;

                    //容量値
                    mySettingVal.capacitance_a = (double)this.num_cap_a.Value;
                    mySettingVal.capacitance_b = (double)this.num_cap_b.Value;

                    //周波数値
                    mySettingVal.frequency_a = (double)this.num_freq_a.Value;
                    mySettingVal.frequency_b = (double)this.num_freq_b.Value;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shared ValueChanged handler for all setting controls; which control changed does not
        /// matter, because all of them are copied.
        /// </summary>
        private void num_setting_val_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                my_setting_val_display_get();
            }
            catch
            {
            }
        }

        #endregion

        #region 測定値・校正値の表示
        /// <summary>
        /// Fills each meter's raw box and corrected box; power has no coefficients of its own, and
        /// the over-range and negative cases are handled before calibration.
        /// </summary>
        private void my_measure_val_display()
        {
            double temp = 0;
            try
            {
                //電圧値
                this.txtbx_vol_1.Text = string.Format("{0:0.000}", this.myMeasureVal.voltage);
                // Corrected = raw * a + b; for example raw 9.9 V with a = 1.0101 and b = 0 gives
                // about 10.000.
                double volt = this.myMeasureVal.voltage * this.mySettingVal.voltage_a + this.mySettingVal.voltage_b;
                this.txtbx_vol_2.Text = string.Format("{0:0.000}", volt);

                //電流値
                this.txtbx_cur_1.Text = string.Format("{0:0.0000}", this.myMeasureVal.current);
                double current = this.myMeasureVal.current * this.mySettingVal.current_a + this.mySettingVal.current_b;
                this.txtbx_cur_2.Text = string.Format("{0:0.0000}", current);

                //電力値
                this.txtbx_pow_1.Text = string.Format("{0:0.000}", (this.myMeasureVal.voltage * this.myMeasureVal.current));
                // Corrected power multiplies the corrected voltage by the corrected current, while
                // the raw power above is raw voltage times raw current.
                temp = volt * current;
                this.txtbx_pow_2.Text = string.Format("{0:0.000}", temp);

                //高抵抗値
                if (this.myMeasureVal.resistance_h >= 1000)
                {
                    this.txtbx_hres_1.Text = "OVER 1M";
                    this.txtbx_hres_2.Text = "OVER 1M";
                }
                else
                {
                    this.txtbx_hres_1.Text = string.Format("{0:0.0}", this.myMeasureVal.resistance_h);
                    temp = this.myMeasureVal.resistance_h * this.mySettingVal.resistance_h_a + this.mySettingVal.resistance_h_b;
                    this.txtbx_hres_2.Text = string.Format("{0:0.0}", temp);
                }
                //低抵抗値
                if (this.myMeasureVal.resistance_l >= 10000)
                {
                    this.txtbx_lres_1.Text = "OVER 10k";
                    this.txtbx_lres_2.Text = "OVER 10k";
                }
                else
                {
                    this.txtbx_lres_1.Text = string.Format("{0:0}", this.myMeasureVal.resistance_l);
                    temp = this.myMeasureVal.resistance_l * this.mySettingVal.resistance_l_a + this.mySettingVal.resistance_l_b;
                    this.txtbx_lres_2.Text = string.Format("{0:0}", temp);
                }

                //容量値
                temp = this.myMeasureVal.capacitance;
                // Negative capacitance is clamped to 0 before calibration, so for such readings
                // the corrected value is just b.
                if (temp < 0)
                {
                    temp = 0;
                }
                this.txtbx_cap_1.Text = string.Format("{0:0}", temp);
                temp = temp * this.mySettingVal.capacitance_a + this.mySettingVal.capacitance_b;
                this.txtbx_cap_2.Text = string.Format("{0:0}", temp);

                //周波数値
                this.txtbx_freq_1.Text = string.Format("{0:0}", this.myMeasureVal.frequency);
                temp = this.myMeasureVal.frequency * this.mySettingVal.frequency_a + this.mySettingVal.frequency_b;
                this.txtbx_freq_2.Text = string.Format("{0:0}", temp);
            }
            catch
            {
            }
        }
        #endregion

        #region シリアル通信の接続・切断
        /// <summary>
        /// Opens the port with the selected name and baud rate, then enables the close,
        /// measure-start and log-start buttons. Every failure ends in an error box, and the port is
        /// left closed.
        /// </summary>
        private void btn_serial_open_Click(object sender, EventArgs e)
        {
            bool err_flag = false;
            try
            {
                if (!this.serialPort1.IsOpen)
                {
                    // SelectedItem is text such as "COM3"; if nothing is selected this throws, and
                    // the outer catch ends the click silently.
                    this.serialPort1.PortName = this.cmbbx_port.SelectedItem.ToString();
                    if ((0 <= this.cmbbx_baudrate.SelectedIndex) &&
                        (this.cmbbx_baudrate.SelectedIndex < baud_rate_select_datas.Length))
                    {
                        this.serialPort1.BaudRate = baud_rate_select_datas[this.cmbbx_baudrate.SelectedIndex];
                    }
                    else
                    {
                        err_flag = true;
                    }

                    if (!err_flag)
                    {
                        // The 500 ms timeouts also bound the request writes made in
                        // my_measurement_request_command_send.
                        try
                        {
                            // 送信タイムアウト値を設定 (単位:ms)
                            this.serialPort1.WriteTimeout = 500;
                            // 受信タイムアウト値を設定 (単位:ms)
                            this.serialPort1.ReadTimeout = 500;

                            this.serialPort1.Open();
                            if (this.serialPort1.IsOpen)
                            {
                                try
                                {
                                    // Only the start buttons are enabled here; each stop button
                                    // becomes enabled when its own start succeeds.
                                    this.btn_serial_open.Enabled = false;
                                    this.btn_serial_close.Enabled = true;
                                    this.btn_measure_start.Enabled = true;
                                    this.btn_measure_stop.Enabled = false;
                                    this.btn_log_output_start.Enabled = true;
                                    this.btn_log_output_stop.Enabled = false;
                                }
                                catch
                                {
                                    this.serialPort1.Close();
                                    System.Windows.Forms.MessageBox.Show("シリアル通信エラー", "ERROR",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("シリアルポートオープンエラー", "ERROR",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        catch
                        {
                            System.Windows.Forms.MessageBox.Show("シリアルポートオープンエラー", "ERROR",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("シリアルポート　設定値エラー", "ERROR",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Stopping the log here keeps the CSV from staying open with no data source. Measuring is
        /// stopped too, since the stop button is disabled below.
        /// </summary>
        private void btn_serial_close_Click(object sender, EventArgs e)
        {
            if (this.serialPort1.IsOpen)
            {
                this.serialPort1.Close();
                // Reuses the stop handler to clear the measuring flags and stop the graph timer
                // before the buttons are reset.
                btn_measure_stop_Click(sender, e);

                this.btn_serial_open.Enabled = true;
                this.btn_serial_close.Enabled = false;
                this.btn_measure_start.Enabled = false;
                this.btn_measure_stop.Enabled = false;

                //ログファイル出力停止処理
                my_logfile_output_stop();

                this.btn_log_output_start.Enabled = false;
                this.btn_log_output_stop.Enabled = false;
            }
        }
        #endregion
        #region データ取得処理
        /// <summary>
        /// Sends the first request, locks the graph item choice, clears both graph rings and starts
        /// the graph timer at the measurement cycle.
        /// </summary>
        private void btn_measure_start_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.serialPort1.IsOpen)
                {
                    // Only the first request is sent here; FormUpdateTimer_Tick sends each later
                    // one after a valid reply.
                    try
                    {
                        //コマンド送信
                        this.my_measurement_request_command_send();

                        //ボタン操作レｒ出し
                        this.btn_measure_start.Enabled = false;
                        this.btn_measure_stop.Enabled = true;

                        //グラフ表示初期化
                        for (int i = 0; i < GRAPH_CH_NUM; i++)
                        {
                            //選択アイテムロック
                            this.my_graph_item[i].Enabled = false;

                            //今のアイテムを記録
                            this.graph_select_index[i] = this.my_graph_item[i].SelectedIndex;

                            //データクリア処理
                            for (int j = 0; j < this.graph_data.GetLength(1); j++)
                            {
                                // Zeroes the whole ring; graph_data_num is not reset, so the chart
                                // first shows 100 points at zero.
                                this.graph_data[i, j] = 0;
                            }
                            // With both positions at 0, the first sample goes into slot 0 and
                            // pushes the start to 1, which leaves the oldest sample first and the
                            // newest last in the plot.
                            this.graph_data_read_start_pos[i] = 0;
                            this.graph_data_next_write_pos[i] = 0;

                            //グラフの表示クリア
                            this.my_graph_update(i);
                        }
                        // Example: a 0.5 s cycle gives a 500 ms interval; each tick samples
                        // whatever readings are current, regardless of when frames arrive.
                        this.GraphUpdateTimer.Interval = (int)(this.num_set_cycle.Value * 1000);
                        this.graph_update_flag = true;
                        this.GraphUpdateTimer.Enabled = true;

                        // Makes the first display refresh happen on the next form timer tick.
                        dt_MeasureVal_next_update = System.DateTime.Now;
                        this.measure_start_flag = true;
                    }
                    catch
                    {
                        // On failure the buttons go back to the stopped state.
                        this.btn_measure_start.Enabled = true;
                        this.btn_measure_stop.Enabled = false;
                        this.cmbbx_graph_item1.Enabled = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends nothing to the meter; clearing measure_start_flag stops further requests, so
        /// polling ends with the reply already in flight, and the next form tick resets the
        /// readings.
        /// </summary>
        private void btn_measure_stop_Click(object sender, EventArgs e)
        {
            try
            {
                //グラフ更新ストップ
                this.graph_update_flag = false;
                this.GraphUpdateTimer.Enabled = false;

                //データ取得ストップ
                this.measure_start_flag = false;

                //ボタン操作レｒ出し
                this.btn_measure_start.Enabled = true;
                this.btn_measure_stop.Enabled = false;

                //グラフ表示初期化
                for (int i = 0; i < GRAPH_CH_NUM; i++)
                {
                    //選択アイテムロック解除
                    this.my_graph_item[i].Enabled = true;
                }
            }
            catch
            { 
            }
        }
        #endregion
        #region ログ出力操作
        /// <summary>
        /// Starts a new CSV log; errors inside are already handled by my_logfile_output_start.
        /// </summary>
        private void btn_log_output_start_Click(object sender, EventArgs e)
        {
            try
            {
                //ログファイル出力処理
                my_logfile_output_start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Restores the log buttons first, then closes the file and asks the writer thread to end.
        /// </summary>
        private void btn_log_output_stop_Click(object sender, EventArgs e)
        {
            try
            {
                this.btn_log_output_start.Enabled = true;
                this.btn_log_output_stop.Enabled = false;

                //ログファイル出力停止処理
                my_logfile_output_stop();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Creates a time-stamped CSV in the Documents folder, writes the header, copies the log
        /// limits from the controls and starts the writer thread; if any step fails, the file is
        /// closed and the buttons are restored.
        /// </summary>
        private void my_logfile_output_start()
        {
            string temp_headder = "";
            string cur_file_name = "";
            string localFilePath = "";
            try
            {
                // Name pattern yyyyMMdd_HHmmss from the clock; StreamWriter overwrites, so two
                // starts within the same second write to the same file.
                cur_file_name = string.Format("{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}",
                    DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                    DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                // SpecialFolder.Personal resolves to the user's Documents folder.
                localFilePath = System.Environment.GetFolderPath(
                    Environment.SpecialFolder.Personal) +
                    LOG_FILE_NAME + cur_file_name + LOG_FILE_EXTEN;

                try
                {
                    sw_serial_log = new StreamWriter(localFilePath);

                    // Header line: each name is wrapped in double quotes and the names are joined
                    // with commas.
                    for (int i = 0; i < this.LOG_FILE_HEADER.Length; i++)
                    {
                        if (i >= 1)
                        {
                            temp_headder += ",";
                        }
                        temp_headder += "\"" + this.LOG_FILE_HEADER[i] + "\"";
                    }
                    sw_serial_log.WriteLine(temp_headder);

                    this.btn_log_output_start.Enabled = false;
                    this.btn_log_output_stop.Enabled = true;

                    // The first row is due at once; the counter restarts, so rows are numbered
                    // from 1 in every file.
                    dt_log_next_output = System.DateTime.Now;
                    log_output_data_counter = 0;

                    log_output_max = (int)this.num_log_out_max.Value;
                    log_output_cycle = (double)this.num_log_output_cycle.Value;

                    // If the worker is still busy from an earlier run, this throws, and the catch
                    // below closes the new file and restores the buttons.
                    this.LogWriteThread.RunWorkerAsync();

                    // Set after the worker starts; the worker waits for this flag before writing
                    // any row.
                    this.logfile_out_flag = true;
                }
                catch
                {
                    if (sw_serial_log != null)
                    {
                        sw_serial_log.Close();
                        sw_serial_log.Dispose();
                        sw_serial_log = null;
                    }
                    this.btn_log_output_start.Enabled = true;
                    this.btn_log_output_stop.Enabled = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Can be called when no log is open; it then only clears the flag and requests
        /// cancellation.
        /// </summary>
        private void my_logfile_output_stop()
        {
            try
            {
                if (sw_serial_log != null)
                {
                    sw_serial_log.Close();
                    sw_serial_log.Dispose();
                    sw_serial_log = null;
                }
                this.logfile_out_flag = false;

                // CancelAsync only sets CancellationPending; the worker loop sees it on its next
                // pass, within about 10 ms.
                this.LogWriteThread.CancelAsync();
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Applies a Y-axis title, range and interval to one chart; channel numbers outside 0..1
        /// are ignored.
        /// </summary>
        private void my_graph_setup(int p_graph_ch, string p_y_title, double p_axis_min, double p_axis_max, double p_axis_int)
        {
            try
            {
                if ((0 <= p_graph_ch) && p_graph_ch < GRAPH_CH_NUM)
                {
                    switch (p_graph_ch)
                    {
                        case GRAPH_CH_1:
                            this.chart1.ChartAreas[0].AxisY.Title = p_y_title;
                            this.chart1.ChartAreas[0].AxisY.Minimum = p_axis_min;
                            this.chart1.ChartAreas[0].AxisY.Maximum = p_axis_max;
                            this.chart1.ChartAreas[0].AxisY.Interval = p_axis_int;
                            break;

                        case GRAPH_CH_2:
                            this.chart2.ChartAreas[0].AxisY.Title = p_y_title;
                            this.chart2.ChartAreas[0].AxisY.Minimum = p_axis_min;
                            this.chart2.ChartAreas[0].AxisY.Maximum = p_axis_max;
                            this.chart2.ChartAreas[0].AxisY.Interval = p_axis_int;
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Redraws one chart from its ring, replacing all the points drawn before.
        /// </summary>
        private void my_graph_update(int p_graph_ch)
        {
            try
            {
                if ((0 <= p_graph_ch) && p_graph_ch < GRAPH_CH_NUM)
                {
                    // Reads graph_data_num samples starting at the oldest slot and wraps at 100,
                    // so the newest sample is drawn last.
                    int read_pos = this.graph_data_read_start_pos[p_graph_ch];
                    switch (p_graph_ch)
                    {
                        case GRAPH_CH_1:
                            this.chart1.Series["level"].Points.Clear(); //前回点集合削除
                            for (int i = 0; i < this.graph_data_num[p_graph_ch]; i++)
                            {
                                // Each point gets X 0 and the sample as its Y value.
                                this.chart1.Series["level"].Points.Add(
                                    new DataPoint(0, this.graph_data[p_graph_ch, read_pos]));
                                read_pos++;
                                if (read_pos >= GRAPH_DATA_BUFF_SIZE)
                                {
                                    read_pos = 0;
                                }
                            }
                            break;

                        case GRAPH_CH_2:
                            this.chart2.Series["level"].Points.Clear(); //前回点集合削除
                            for (int i = 0; i < this.graph_data_num[p_graph_ch]; i++)
                            {
                                this.chart2.Series["level"].Points.Add(
                                    new DataPoint(0, this.graph_data[p_graph_ch, read_pos]));
                                read_pos++;
                                if (read_pos >= GRAPH_DATA_BUFF_SIZE)
                                {
                                    read_pos = 0;
                                }
                            }
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends one sample per channel on every tick and redraws both charts; the samples are
        /// raw readings, not calibrated ones.
        /// </summary>
        private void GraphUpdateTimer_Tick(object sender, EventArgs e)
        {
            double val = 0;
            try
            {
                if (this.graph_update_flag)
                {
                    //グラフのスケールで測定値を更新
                    for (int i = 0; i < GRAPH_CH_NUM; i++)
                    {
                        // The item comes from graph_select_index, so a combo change made while
                        // measuring is locked out, and the copy taken at start decides what is
                        // plotted.
                        switch (this.graph_select_index[i])
                        {
                            case GRAPH_ITEM_VOLTAGE_INDEX:
                                val = this.myMeasureVal.voltage;
                                break;
                            case GRAPH_ITEM_CURRENT_INDEX:
                                val = this.myMeasureVal.current;
                                break;
                            case GRAPH_ITEM_POWER_INDEX:
                                // Power is computed here from the raw voltage and current, as in
                                // the raw power box.
                                val = this.myMeasureVal.voltage * this.myMeasureVal.current;
                                break;
                            case GRAPH_ITEM_RESISTANCE_H_INDEX:
                                val = this.myMeasureVal.resistance_h;
                                // The clamps keep values at the top of the default axes; for
                                // example 1500 on the high-resistance channel plots as 1000.
                                if (val >= 1000)
                                {
                                    val = 1000;
                                }
                                break;
                            case GRAPH_ITEM_RESISTANCE_L_INDEX:
                                val = this.myMeasureVal.resistance_l;
                                if (val >= 10000)
                                {
                                    val = 10000;
                                }
                                break;
                            case GRAPH_ITEM_CAPACITANCE_INDEX:
                                val = this.myMeasureVal.capacitance;
                                if (val < 0)
                                {
                                    val = 0;
                                }
                                break;

                            case GRAPH_ITEM_FREQUENCY_INDEX:
                                val = this.myMeasureVal.frequency;
                                break;
                        }
                        //グラフ表示データを配列に記録
                        this.graph_data[i, this.graph_data_next_write_pos[i]] = val;
                        // A write into the slot the start points to drops the oldest sample, so
                        // the start moves on to the new oldest; once the ring is full, both
                        // positions advance together, one slot per tick.
                        if (this.graph_data_next_write_pos[i] == this.graph_data_read_start_pos[i])
                        {
                            this.graph_data_read_start_pos[i]++;
                            if (this.graph_data_read_start_pos[i] >= GRAPH_DATA_BUFF_SIZE)
                            {
                                this.graph_data_read_start_pos[i] = 0;
                            }
                        }
                        this.graph_data_next_write_pos[i]++;
                        if (this.graph_data_next_write_pos[i] >= GRAPH_DATA_BUFF_SIZE)
                        {
                            this.graph_data_next_write_pos[i] = 0;
                        }

                        // Capped at the buffer size; because it starts there, this only matters if
                        // the starting value changes.
                        this.graph_data_num[i]++;
                        if (this.graph_data_num[i] > GRAPH_DATA_BUFF_SIZE)
                        {
                            this.graph_data_num[i] = GRAPH_DATA_BUFF_SIZE;
                        }

                        my_graph_update(i);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds one CSV row with every field in double quotes; the order must match
        /// LOG_FILE_HEADER. The values are raw readings, not calibrated ones.
        /// </summary>
        private string my_get_log_output_data()
        {
            string ret = "";
            double temp = 0;
            try
            {
                ret = "\"" + this.log_output_data_counter.ToString() + "\"";
                // The timestamp is the scheduled time, not the time the row is written, so with a
                // 1000 ms cycle the rows read exactly 1 s apart.
                ret += ",\"" + dt_log_next_output.ToString("yyyy/MM/dd") + "\"";
                ret += ",\"" + dt_log_next_output.ToString("HH:mm:ss.fff") + "\"";
                ret += ",\"" + string.Format("{0:0.000}", this.myMeasureVal.voltage) + "\"";
                ret += ",\"" + string.Format("{0:0.0000}", this.myMeasureVal.current) + "\"";
                ret += ",\"" + string.Format("{0:0.000}",
                    (this.myMeasureVal.voltage * this.myMeasureVal.current)) + "\"";
                //高抵抗計
                temp = this.myMeasureVal.resistance_h;
                // Same clamps as the graph; the resistance and capacitance columns use default
                // number formatting instead of a fixed number of decimals.
                if (temp >= 1000)
                {
                    temp = 1000;
                }
                ret += ",\"" + string.Format("{0:0.0}", temp) + "\"";
                //低抵抗計
                temp = this.myMeasureVal.resistance_l;
                if (temp >= 10000)
                {
                    temp = 10000;
                }
                ret += ",\"" + string.Format("{0}", temp) + "\"";
                //容量計
                temp = this.myMeasureVal.capacitance;
                if (temp < 0)
                {
                    temp = 0;
                }
                ret += ",\"" + string.Format("{0}", temp) + "\"";
                //周波数計
                ret += ",\"" + string.Format("{0}", this.myMeasureVal.frequency) + "\"";
            }
            catch
            {
            }
            return (ret);
        }

        /// <summary>
        /// Clears only the debug display; the receive ring is not touched.
        /// </summary>
        private void btn_serial_rcv_log_clear_Click(object sender, EventArgs e)
        {
            try
            {
                this.rtxtbx_serial_RX.Text = "";
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the combo index as the port number; the COM number is the index plus 1.
        /// </summary>
        private void cmbbx_port_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                mySettingVal.Com_Port_No = this.cmbbx_port.SelectedIndex;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches one chart to the chosen item and resets its axis and Y-limit controls to that
        /// item's defaults.
        /// </summary>
        private void cmbbx_graph_item_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The Tag is "0" or "1", set in the designer, and selects the channel.
                int my_index = int.Parse(((ComboBox)sender).Tag.ToString());
                if ((0 <= my_index) && (my_index < GRAPH_CH_NUM))
                {
                    this.graph_select_index[my_index] = this.my_graph_item[my_index].SelectedIndex;
                    this.my_graph_setup(my_index, GRAPH_Y_UNIT[this.graph_select_index[my_index]],
                        GRAPH_Y_MIN[this.graph_select_index[my_index]],
                        GRAPH_Y_MAX[this.graph_select_index[my_index]],
                        GRAPH_Y_INT[this.graph_select_index[my_index]]);
                    // These assignments fire the Y-limit handlers, which re-check the pair and
                    // reapply the axis; min is set first, so switching from voltage (0..20) to
                    // frequency gives min 0 and then max 20000000 with no inversion.
                    this.my_graph_y_min[my_index].Value = (decimal)GRAPH_Y_MIN[this.graph_select_index[my_index]];
                    this.my_graph_y_max[my_index].Value = (decimal)GRAPH_Y_MAX[this.graph_select_index[my_index]];
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the channel's Y max above its Y min after the max changes, then applies the pair
        /// to the chart.
        /// </summary>
        private void num_graph_y_max_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                int my_index = int.Parse(((NumericUpDown)sender).Tag.ToString());

                decimal temp;
                //下限値は上限値より↓に設定出来る、上限値は下限値より↑に設定出来る
                //対応するため、上限値と下限値が逆転するようであれば
                //変更した上限値に連動させて下限値を変更するように制御する
                if (this.my_graph_y_max[my_index].Value <= this.my_graph_y_min[my_index].Value)
                {
                    //下限値は変わらない
                    temp = this.my_graph_y_max[my_index].Value - this.my_graph_y_min[my_index].Increment;
                    // Example: with min 5, typing max 3 moves min to 2.9999, because min's
                    // increment is 0.0001; setting min fires its own handler, which finds the pair
                    // already in order.
                    if (this.my_graph_y_min[my_index].Minimum <= temp && temp <= this.my_graph_y_min[my_index].Maximum)
                    {
                        this.my_graph_y_min[my_index].Value = temp;
                    }
                    //上限値は変わらない
                    else
                    {
                        // Used only when min would drop below its lowest value of -40; max is
                        // instead pushed up to min + 0.0001.
                        this.my_graph_y_max[my_index].Value = this.my_graph_y_min[my_index].Value + this.my_graph_y_max[my_index].Increment;
                    }
                }

                //設定値の値を反映
                double graph_hosei_min = (double)this.my_graph_y_min[my_index].Value;
                double graph_hosei_max = (double)this.my_graph_y_max[my_index].Value;

                double temp_val;
                // Grid interval is a tenth of the span; for example 0..20 gives 2.
                temp_val = Math.Abs((graph_hosei_max - graph_hosei_min));
                temp_val = (temp_val / 10);

                // Uses graph_select_index, so the title follows the item currently shown on that
                // channel.
                my_graph_setup(my_index, GRAPH_Y_UNIT[this.graph_select_index[my_index]],
                        graph_hosei_min, graph_hosei_max, temp_val);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirror of the max handler: keeps min below max after the min changes, then applies the
        /// pair.
        /// </summary>
        private void num_graph_y_min_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                int my_index = int.Parse(((NumericUpDown)sender).Tag.ToString());

                decimal temp;
                //下限値は上限値より↓に設定出来る、上限値は下限値より↑に設定出来る
                //対応するため、上限値と下限値が逆転するようであれば
                //変更した下限値に連動させて上限値を変更するように制御する
                if (this.my_graph_y_max[my_index].Value <= this.my_graph_y_min[my_index].Value)
                {
                    // Example: with max 20, typing min 25 moves max to 25.0001.
                    temp = this.my_graph_y_min[my_index].Value + this.my_graph_y_max[my_index].Increment;
                    if (this.my_graph_y_max[my_index].Minimum <= temp && temp <= this.my_graph_y_max[my_index].Maximum)
                    {
                        this.my_graph_y_max[my_index].Value = temp;
                    }
                    else
                    {
                        // Used only when max would pass its top value of 20000000; min is pulled
                        // down to max - 0.0001 instead.
                        this.my_graph_y_min[my_index].Value = this.my_graph_y_max[my_index].Value - this.my_graph_y_min[my_index].Increment;
                    }
                }

                //設定値の値を反映
                double graph_hosei_min = (double)this.my_graph_y_min[my_index].Value;
                double graph_hosei_max = (double)this.my_graph_y_max[my_index].Value;

                double temp_val;
                temp_val = Math.Abs((graph_hosei_max - graph_hosei_min));
                temp_val = (temp_val / 10);

                my_graph_setup(my_index, GRAPH_Y_UNIT[this.graph_select_index[my_index]],
                        graph_hosei_min, graph_hosei_max, temp_val);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Computes a new gain a for one meter from its expected value, current b and current raw
        /// reading, so that raw * a + b equals the expected value.
        /// </summary>
        private void btn_gain_Click(object sender, EventArgs e)
        {
            try
            {
                double temp_a;
                double temp_b;
                double temp_kitai;
                double temp_input;
                double temp_calc;

                // The Tag, 0 to 5, selects the meter in the calibration arrays built in
                // Form1_Load.
                int my_index = int.Parse(((Button)sender).Tag.ToString());

                if (0 <= my_index && my_index < this.my_gain_set_btn.Length)
                {
                    temp_a = (double)this.my_calibration_a_num[my_index].Value;
                    temp_b = (double)this.my_calibration_b_num[my_index].Value;
                    temp_kitai = (double)this.my_calibration_kitai_num[my_index].Value;
                    // Parses the raw text box; over-range text such as "OVER 1M" makes Parse
                    // throw, and the catch ends the click with no change.
                    temp_input = double.Parse(this.my_txtbx_calibration_input[my_index].Text);
                    // A zero or negative reading cannot set a gain, so a message box is shown
                    // instead.
                    if (temp_input > 0)
                    {
                        // a = (expected - b) / raw; for example expected 10, b 0.1 and raw 9.9
                        // give a = 1.0.
                        temp_calc = (temp_kitai - temp_b) / temp_input;
                        // Range check against the control's limits, ±2 for every a control,
                        // because assigning a Value outside them throws.
                        if ((double)this.my_calibration_a_num[my_index].Minimum <= temp_calc &&
                            temp_calc <= (double)this.my_calibration_a_num[my_index].Maximum)
                        {
                            // Setting Value fires num_setting_val_ValueChanged, which stores the
                            // new a in mySettingVal.
                            this.my_calibration_a_num[my_index].Value = (decimal)temp_calc;
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(
                                "a の値が設定範囲外となるため設定出来ません。",
                                "エラー",
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(
                            "測定値が０のため設定出来ません。",
                            "エラー",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Computes a new offset b for one meter from its expected value, current a and current raw
        /// reading, so that raw * a + b equals the expected value.
        /// </summary>
        private void btn_offset_Click(object sender, EventArgs e)
        {
            try
            {
                double temp_a;
                double temp_b;
                double temp_kitai;
                double temp_input;
                double temp_calc;

                int my_index = int.Parse(((Button)sender).Tag.ToString());

                if (0 <= my_index && my_index < this.my_offset_set_btn.Length)
                {
                    temp_a = (double)this.my_calibration_a_num[my_index].Value;
                    temp_b = (double)this.my_calibration_b_num[my_index].Value;
                    temp_kitai = (double)this.my_calibration_kitai_num[my_index].Value;
                    temp_input = double.Parse(this.my_txtbx_calibration_input[my_index].Text);
                    // b = expected - raw * a; for example expected 5, raw 4.9 and a 1 give b =
                    // 0.1. Unlike the gain, a zero reading is accepted here.
                    temp_calc = temp_kitai - (temp_input * temp_a);
                    // The limits differ by meter: for example ±20 for voltage, ±1 for current and
                    // ±1000 for capacitance and frequency.
                    if ((double)this.my_calibration_b_num[my_index].Minimum <= temp_calc &&
                        temp_calc <= (double)this.my_calibration_b_num[my_index].Maximum)
                    {
                        this.my_calibration_b_num[my_index].Value = (decimal)temp_calc;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(
                            "b の値が設定範囲外となるため設定出来ません。",
                            "エラー",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread, polling every 10 ms until cancelled, and writes a
        /// row whenever logging is on, the row limit is not reached and the scheduled time has
        /// passed.
        /// </summary>
        private void LogWriteThread_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (!LogWriteThread.CancellationPending)
                {
                    DateTime dt_now = System.DateTime.Now;

                    //ログ出力中
                    if (logfile_out_flag && (this.sw_serial_log != null))
                    {
                        if (this.log_output_data_counter < this.log_output_max)
                        {
                            if (dt_now >= dt_log_next_output)
                            {
                                string log_data = "";

                                // The counter is raised before the row is built so that the first
                                // row is numbered 1; it is lowered again if the row comes back
                                // empty.
                                this.log_output_data_counter++;
                                log_data = my_get_log_output_data();
                                if (log_data != "")
                                {
                                    this.sw_serial_log.WriteLine(log_data);
                                }
                                else
                                {
                                    this.log_output_data_counter--;
                                }

                                // The schedule advances from the previous due time, not from now,
                                // so timing does not drift; after a stall, rows are written once
                                // per pass until the schedule catches up.
                                dt_log_next_output = dt_log_next_output.AddMilliseconds(this.log_output_cycle);
                            }
                        }
                        //指定データ取込み終了
                        else
                        {
                            // After the row limit is reached, the file stays open and no more rows
                            // are written until logging is stopped; the schedule is held at the
                            // current time meanwhile.
                            dt_log_next_output = System.DateTime.Now;
                        }

                    }

                    // The 10 ms sleep sets the timing resolution of the rows and how quickly a
                    // cancellation is noticed.
                    Thread.Sleep(10);
                }
            }
            catch
            {
            }
        }
    }
}
