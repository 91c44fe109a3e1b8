using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

// The forms share the process's current folder and message loop: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DigitalMultimeter.Tests
{
    /// <summary>
    /// Starts the real Form1 in a temporary current folder (where its settings file lives), shows
    /// it and lets its timers tick.
    /// </summary>
    public sealed class FormHarness : IDisposable
    {
        private readonly string oldFolder = Environment.CurrentDirectory;
        public readonly string Folder;
        public Form1 Form;

        public FormHarness(SettingVal settings = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "dmm-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Mono's file dialogs open on the desktop folder and refuse a file where it is missing.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Environment.CurrentDirectory = Folder;
            if (settings != null)
            {
                using (var file = File.Create(SettingsPath))
                {
                    new XmlSerializer(typeof(SettingVal)).Serialize(file, settings);
                }
            }
            Form = new Form1();
            Form.Show();
            Pump(200);
        }

        public string SettingsPath
        {
            get { return Path.Combine(Folder, "Multimeter_init_setting.xml"); }
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true)[0];
        }

        public T Field<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void SetField(string name, object value)
        {
            typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);
        }

        /// <summary>Lets the form's timers tick for the given time.</summary>
        public void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Puts bytes into the receive ring the way serialPort1_DataReceived does.
        /// </summary>
        public void Feed(string data)
        {
            byte[] ring = Field<byte[]>("serial_received_buff");
            int write = Field<int>("serial_rcv_data_write_idx");
            foreach (byte b in Encoding.ASCII.GetBytes(data))
            {
                ring[write] = b;
                write = (write + 1) & (ring.Length - 1);
            }
            SetField("serial_rcv_data_write_idx", write);
        }

        /// <summary>
        /// Measures as after the start button: frames are kept and the display refreshes on
        /// every tick.
        /// </summary>
        public void StartMeasuring()
        {
            Form.measure_start_flag = true;
            SetField("dt_MeasureVal_next_update", DateTime.MinValue);
        }

        /// <summary>
        /// One 47-byte frame: 'D', voltage (6), "V,", current (6), "A", capacitance (7), ",",
        /// high resistance (6), ",", low resistance (5), ",", frequency (8), CR LF.
        /// </summary>
        public static string Frame(string voltage, string current, string capacitance,
            string resistanceH, string resistanceL, string frequency)
        {
            return string.Format("D{0,6}V,{1,6}A{2,7},{3,6},{4,5},{5,8}\r\n",
                voltage, current, capacitance, resistanceH, resistanceL, frequency);
        }

        /// <summary>
        /// Runs an action that opens a modal box, answers the box with the given action (again on
        /// each tick, until it closes) and returns its caption (null when none opened).
        /// </summary>
        public string AnswerDialog(Action action, Action<Form> answer)
        {
            string caption = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open != Form && open.Visible)
                        {
                            caption = open.Text;
                            answer(open);
                            return;
                        }
                    }
                };
                timer.Start();
                action();
                Pump(100);
            }
            return caption;
        }

        public string CloseMessageBox(Action action)
        {
            return AnswerDialog(action, box => box.Close());
        }

        /// <summary>Answers a file dialog with a path and its OK button.</summary>
        public string ChooseFile(Action action, string path)
        {
            return AnswerDialog(action, dialog =>
            {
                foreach (Control control in All(dialog))
                {
                    var box = control as ComboBox;
                    if (box != null && box.GetType() == typeof(ComboBox) && box.DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        box.Text = path;
                    }
                }
                ((Button)dialog.AcceptButton).PerformClick();
            });
        }

        private static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in All(child))
                {
                    yield return grandchild;
                }
            }
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
            {
                Form.Close();
                Form.Dispose();
            }
            Pump(50);
            Environment.CurrentDirectory = oldFolder;
            Directory.Delete(Folder, true);
        }
    }
}
