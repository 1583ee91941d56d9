using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PeldeLor.Core;

namespace PeldeLor.Tests
{
    /// <summary>
    /// The program as Program.Main starts it: MainGUI on its own GUI thread, handed to
    /// Programmer.InitGUI. Tests work its controls on that thread, wait for Programmer's worker,
    /// and read the message boxes it shows, each answered with the button named in Answer.
    /// </summary>
    internal sealed class ProgramWindow
    {
        static ProgramWindow instance;
        static readonly object sync = new object();

        public MainGUI Gui;
        public string Answer = "OK";
        readonly List<string> messages = new List<string>();

        [DllImport("libboardsim.so")]
        static extern void boardsim_reload();

        public static ProgramWindow Instance
        {
            get
            {
                lock (sync) return instance ?? (instance = new ProgramWindow());
            }
        }

        ProgramWindow()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread guiThread = new Thread(delegate()
            {
                Gui = new MainGUI();
                Programmer.GetInstance().InitGUI(Gui);
                System.Windows.Forms.Timer boxWatch = new System.Windows.Forms.Timer { Interval = 50 };
                boxWatch.Tick += delegate { AnswerMessageBoxes(); };
                boxWatch.Start();
                ready.Set();
                Application.Run(Gui);
            });
            guiThread.SetApartmentState(ApartmentState.STA);
            guiThread.IsBackground = true;
            guiThread.Start();
            ready.WaitOne();
            // Closed as at the program's end, so its controls are not left to the finalizer.
            AppDomain.CurrentDomain.ProcessExit += delegate { Gui.Invoke(new MethodInvoker(Gui.Close)); };
            WaitIdle();
        }

        /// <summary>
        /// The stand-in boards come from this settings file from now on (null: the default), as
        /// if they were plugged in again.
        /// </summary>
        public static void UseSettings(string path)
        {
            Environment.SetEnvironmentVariable("BOARDSIM_SETTINGS", path);
            boardsim_reload();
        }

        /// <summary>
        /// Back to the state the program starts in: the board selection page, no board selected, the
        /// boards searched again.
        /// </summary>
        public void Restart()
        {
            SelectTab("BoardSelectionPage");
            typeof(Programmer).GetField("SelectedMainBoard", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Programmer.GetInstance(), null);
            Click("SearchButton");
            TakeMessages();
        }

        public void Do(Action action)
        {
            Gui.Invoke(action);
        }

        public T Get<T>(Func<T> func)
        {
            return (T)Gui.Invoke(func);
        }

        public T Control<T>(string name)
        {
            return (T)typeof(MainGUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Gui);
        }

        public string Text(string controlName)
        {
            return Get(() => Control<Control>(controlName).Text);
        }

        /// <summary>
        /// Waits until Programmer's worker has finished and the window has handled what it sent.
        /// </summary>
        public void WaitIdle()
        {
            BackgroundWorker worker = (BackgroundWorker)typeof(Programmer).GetField("Worker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Programmer.GetInstance());
            DateTime end = DateTime.Now.AddSeconds(120);
            do
            {
                Thread.Sleep(50);
                Do(delegate { });
            } while (worker.IsBusy && DateTime.Now < end);
            Thread.Sleep(100);
            Do(delegate { });
        }

        /// <summary>
        /// The message boxes shown since the last call, as "caption: text".
        /// </summary>
        public List<string> TakeMessages()
        {
            lock (messages)
            {
                List<string> taken = new List<string>(messages);
                messages.Clear();
                return taken;
            }
        }

        public List<string> Boards()
        {
            return Get(() => Control<ListBox>("MainboardListBox").Items.Cast<object>().Select(item => item.ToString()).ToList());
        }

        /// <summary>
        /// Selects the listed board whose text starts with prefix, and waits for its information.
        /// </summary>
        public void SelectBoard(string prefix)
        {
            Do(delegate
            {
                ListBox list = Control<ListBox>("MainboardListBox");
                list.SelectedIndex = -1;
                list.SelectedIndex = list.Items.Cast<object>().Select(item => item.ToString()).ToList().FindIndex(text => text.StartsWith(prefix));
            });
            WaitIdle();
        }

        public void SelectCombo(string comboName, string text)
        {
            Do(delegate
            {
                ComboBox combo = Control<ComboBox>(comboName);
                combo.SelectedIndex = combo.Items.Cast<object>().Select(item => item.ToString()).ToList().IndexOf(text);
            });
            WaitIdle();
        }

        public void SelectTab(string pageName)
        {
            Do(delegate
            {
                TabControl tabs = Control<TabControl>("MainTabControl");
                tabs.SelectedTab = tabs.TabPages[pageName];
            });
            WaitIdle();
        }

        /// <summary>
        /// Clicks a button of the window, or one of the Advanced page's feature buttons by its text.
        /// </summary>
        public void Click(string nameOrText)
        {
            Do(delegate
            {
                FieldInfo field = typeof(MainGUI).GetField(nameOrText, BindingFlags.NonPublic | BindingFlags.Instance);
                Button button = field != null ? (Button)field.GetValue(Gui)
                    : Control<FlowLayoutPanel>("FeaturePanel").Controls.OfType<Button>().First(b => b.Text == nameOrText);
                // As a click; PerformClick would skip a button on a page that is not shown.
                typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
            });
            WaitIdle();
        }

        /// <summary>
        /// The value shown for a field of a board-information grid.
        /// </summary>
        public string Info(string gridName, string field)
        {
            return Get(() => Convert.ToString(Control<DataGridView>(gridName).Rows.Cast<DataGridViewRow>().First(row => (string)row.Cells[0].Value == field).Cells[1].Value));
        }

        public string Status()
        {
            return Get(() => Control<ToolStripStatusLabel>("StatusLabel").Text);
        }

        public List<string> Items(string comboName)
        {
            return Get(() => Control<ComboBox>(comboName).Items.Cast<object>().Select(item => item.ToString()).ToList());
        }

        /// <summary>
        /// One Intel-HEX record (type 0 data, 1 end of file, 4 extended linear address) as its line.
        /// </summary>
        public static string HexRecord(int address, int type, params byte[] data)
        {
            List<byte> record = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            record.AddRange(data);
            record.Add((byte)-record.Sum(b => b));
            return ":" + BitConverter.ToString(record.ToArray()).Replace("-", "");
        }

        /// <summary>
        /// A temporary hex file of the records and the end-of-file record.
        /// </summary>
        public static string HexFile(params string[] records)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, records.Concat(new[] { ":00000001FF" }));
            return path;
        }

        public List<string> FeatureButtons()
        {
            return Get(() => Control<FlowLayoutPanel>("FeaturePanel").Controls.OfType<Button>().Select(b => b.Text).ToList());
        }

        public TreeNode Option(string path)
        {
            return Get(delegate
            {
                TreeNodeCollection level = Control<TreeView>("OptionsTreeView").Nodes;
                TreeNode found = null;
                foreach (string name in path.Split(new[] { "->" }, StringSplitOptions.None))
                {
                    found = level.Cast<TreeNode>().First(node => node.Text == name);
                    level = found.Nodes;
                }
                return found;
            });
        }

        public void Check(string path, bool value)
        {
            TreeNode node = Option(path);
            Do(delegate { node.Checked = value; });
        }

        /// <summary>
        /// Programs a hex file with the options as they are ticked now.
        /// </summary>
        public void Program(string hexFile)
        {
            Do(delegate { Control<TextBox>("HexFileTextBox").Text = hexFile; });
            Click("ProgramButton");
        }

        /// <summary>
        /// Saves the offered read-out as Programmer.RequestFlashStorage does for the Save button.
        /// </summary>
        public string[] SaveReadout()
        {
            string path = Path.GetTempFileName();
            Do(delegate { Programmer.GetInstance().RequestFlashStorage(path); });
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            return lines;
        }

        void AnswerMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToList())
            {
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                lock (messages) messages.Add(box.Text + ": " + text);
                Button[] buttons = box.Controls.OfType<Button>().ToArray();
                (buttons.FirstOrDefault(b => b.Text == Answer) ?? buttons[0]).PerformClick();
            }
        }
    }
}
