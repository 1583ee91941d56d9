using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace PeldeLor.Core
{
    /// <summary>
    /// Main window. Programmer calls the public methods, many of them from its worker thread, so
    /// each one runs its body on the GUI thread through Invoke. User input is handed to Programmer
    /// either by a Request call or by the InputChanged event.
    /// </summary>
    partial class MainGUI : Form
    {
        public event EventHandler<InputChangedEventArgs> InputChanged;

        BoardInfo _SubboardInfo;
        uint[] _StartAdresses;
        string[] _OptionsRules = new string[0];
        bool _ApplyingRules;

        // Board-info fields that the user does not edit: the ID and DoNotUpdate are set by
        // Programmer before writing, the others come from the firmware info and are not written.
        static readonly string[] FixedInfoFields = { "ID", "DoNotUpdate", "SupportedProducts", "FirmwareVersion", "FpgaVersion", "BaseFirmwareVersion", "BootloaderVersion" };

        public MainGUI()
        {
            InitializeComponent();
            // The handle is created here, on the GUI thread, so calls from the worker can be
            // marshalled even before Application.Run starts the message loop.
            CreateHandle();
        }

        #region Calls from Programmer

        public void OpenTab(string menuItemName, bool initial)
        {
            OnGui(delegate
            {
                if (menuItemName == "BoardSelectionMenuItem") MainTabControl.SelectedTab = BoardSelectionPage;
            });
        }

        public DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (InvokeRequired) return (DialogResult)Invoke(new Func<DialogResult>(() => ShowMessage(text, caption, buttons, icon)));
            return MessageBox.Show(this, text, caption, buttons, icon);
        }

        /// <summary>
        /// A duration of 0 keeps the text; any other value clears it after that many ms.
        /// </summary>
        public void SetStatus(string text, int durationMs)
        {
            OnGui(delegate
            {
                StatusTimer.Stop();
                StatusLabel.Text = text;
                if (durationMs > 0)
                {
                    StatusTimer.Interval = durationMs;
                    StatusTimer.Start();
                }
            });
        }

        public void SetProgress(int percent)
        {
            SetProgress(percent, false);
        }

        /// <summary>
        /// With repaintNow the status bar is painted at once, for callers that keep the GUI
        /// thread busy afterwards.
        /// </summary>
        public void SetProgress(int percent, bool repaintNow)
        {
            OnGui(delegate
            {
                StatusProgressBar.Value = Math.Max(0, Math.Min(100, percent));
                if (repaintNow) MainStatusStrip.Refresh();
            });
        }

        public void SetProgStatus(string text, Color back, Color fore, bool final)
        {
            OnGui(delegate
            {
                ProgStatusLabel.Text = text;
                ProgStatusLabel.BackColor = back;
                ProgStatusLabel.ForeColor = fore;
                ProgStatusLabel.Font = new Font(ProgStatusLabel.Font, final ? FontStyle.Bold : FontStyle.Regular);
            });
        }

        public void OfferMainboards(Mainboard[] boards)
        {
            OnGui(delegate
            {
                MainboardListBox.Items.Clear();
                if (boards != null) MainboardListBox.Items.AddRange(boards);
            });
        }

        /// <summary>
        /// infos[0] is the mainboard, infos[1] the subboard; editable enables writing the subboard.
        /// </summary>
        public void OfferBoardInformation(BoardInfo[] infos, bool editable)
        {
            OnGui(delegate
            {
                ShowBoardInfo(MainboardInfoGrid, infos == null ? null : infos[0]);
                _SubboardInfo = infos == null ? null : infos[1];
                ShowBoardInfo(SubboardInfoGrid, _SubboardInfo);
                WriteSubboardButton.Enabled = editable && _SubboardInfo != null;
            });
        }

        public void OfferSiliconVersions(string[] versions)
        {
            OnGui(delegate
            {
                SiliconComboBox.Items.Clear();
                if (versions != null) SiliconComboBox.Items.AddRange(versions);
                OptionsTreeView.Nodes.Clear();
            });
        }

        public void OfferStartAdresses(uint[] adresses)
        {
            OnGui(delegate
            {
                _StartAdresses = adresses;
                CodeAdressComboBox.Items.Clear();
                if (adresses != null)
                    foreach (uint Adress in adresses) CodeAdressComboBox.Items.Add("0x" + Adress.ToString("X4"));
                OptionsTreeView.Nodes.Clear();
            });
        }

        public void OfferSelectedDevice(string device)
        {
            OnGui(delegate { DeviceLabel.Text = device; });
        }

        /// <summary>
        /// One button per offered feature. Features without a Request call in Programmer
        /// (WriteBRIRARAConfig, ReadV_TM, ReadT_TM, CheckCodeFlashCRC) get none; no board offers them.
        /// Results and buttons of the previous board are cleared; the buttons are disposed, as
        /// removing does not release them.
        /// </summary>
        public void OfferAdvancedFeatures(List<AdvancedFeature> features)
        {
            OnGui(delegate
            {
                while (FeaturePanel.Controls.Count > 0) FeaturePanel.Controls[0].Dispose();
                SensorIDTextBox.Text = ProductCodeTextBox.Text = MeasurementTextBox.Text = DiagTextBox.Text = "";
                if (features == null) return;
                Programmer Prog = Programmer.GetInstance();
                foreach (AdvancedFeature Feature in features)
                {
                    switch (Feature)
                    {
                        case AdvancedFeature.ReadIDAndProductCode: AddFeatureButton("Read ID && product code", delegate { Prog.RequestSensorID(GetOptionNodes()); }); break;
                        case AdvancedFeature.SetToNMButton: AddFeatureButton("Set normal mode", delegate { Prog.RequestSetNormalMode(); }); break;
                        case AdvancedFeature.SetShippingState: AddFeatureButton("Set shipping state", delegate { Prog.RequestSetShippingState(GetOptionNodes()); }); break;
                        case AdvancedFeature.ReadCodeFlash: AddFeatureButton("Read code flash", delegate { Prog.RequestCustomerCodeFlashReadout(); }); break;
                        case AdvancedFeature.ReadUserConfigFlash: AddFeatureButton("Read user-config sector", delegate { Prog.RequestUserConfigSectorFlashReadout(); }); break;
                        case AdvancedFeature.ReadBRIRARAConfigFlash: AddFeatureButton("Read BRIRARA-config sector", delegate { Prog.RequestBRIRARAConfigFlashReadout(); }); break;
                        case AdvancedFeature.ReadBootFlash: AddFeatureButton("Read boot flash", delegate { Prog.RequestBootFlashReadout(); }); break;
                        case AdvancedFeature.ReadAccButton: AddFeatureButton("Measure acceleration", delegate { Prog.RequestReadA(); }); break;
                        case AdvancedFeature.ReadPButton: AddFeatureButton("Measure pressure", delegate { Prog.RequestReadP(); }); break;
                        case AdvancedFeature.ReadTButton: AddFeatureButton("Measure temperature", delegate { Prog.RequestReadT(); }); break;
                        case AdvancedFeature.ReadVButton: AddFeatureButton("Measure supply voltage", delegate { Prog.RequestReadV(); }); break;
                        case AdvancedFeature.DiagRCOsc: AddFeatureButton("Diagnose RC oscillator", delegate { Prog.RequestDiagRCOsc(); }); break;
                        case AdvancedFeature.TestExtCaps: AddFeatureButton("Check external caps", delegate { Prog.RequestCheckExtCaps(); }); break;
                    }
                }
            });
        }

        public void OfferOptionsTree(TreeNode[] tree, string[] rules)
        {
            OnGui(delegate
            {
                OptionsTreeView.Nodes.Clear();
                if (tree != null) OptionsTreeView.Nodes.AddRange(tree);
                OptionsTreeView.ExpandAll();
                _OptionsRules = rules ?? new string[0];
            });
        }

        /// <summary>
        /// A non-null read-out can be saved until Programmer withdraws it again with null.
        /// </summary>
        public void OfferReadoutFlash(HexFileInterpreter flash)
        {
            OnGui(delegate { SaveReadoutButton.Enabled = flash != null; });
        }

        public void OfferSensorID(byte[] id)
        {
            OnGui(delegate { SensorIDTextBox.Text = "0x" + BitConverter.ToString(id).Replace("-", ""); });
        }

        public void OfferProductCode(byte[] code)
        {
            OnGui(delegate { ProductCodeTextBox.Text = "0x" + BitConverter.ToString(code).Replace("-", ""); });
        }

        /// <summary>
        /// The values are shown raw, as the board returns them; the last one is the status byte.
        /// </summary>
        public void OfferMeasurementResults(int[] values, string unit)
        {
            OnGui(delegate { MeasurementTextBox.Text = unit + " (raw): " + string.Join(", ", values); });
        }

        /// <summary>
        /// kind 0 is the RC-oscillator diagnosis, 1 the external-caps check; values[0] is the
        /// status byte of the sensor's reply.
        /// </summary>
        public void OfferDiagResults(int[] values, int kind)
        {
            OnGui(delegate { DiagTextBox.Text = (kind == 0 ? "RC oscillator" : "External caps") + ": status 0x" + values[0].ToString("X2"); });
        }

        #endregion

        #region Helpers

        void OnGui(MethodInvoker action)
        {
            if (InvokeRequired) Invoke(action);
            else action();
        }

        /// <summary>
        /// Errors from Programmer's handler are shown instead of ending the program.
        /// </summary>
        InputChangedEventArgs RaiseInputChanged(string name, object value)
        {
            InputChangedEventArgs e = new InputChangedEventArgs(name, value);
            try
            {
                if (InputChanged != null) InputChanged(this, e);
            }
            catch (Exception ex)
            {
                ShowMessage("Operation ended with error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return e;
        }

        void AddFeatureButton(string text, EventHandler click)
        {
            Button FeatureButton = new Button();
            FeatureButton.Text = text;
            FeatureButton.Size = new Size(220, 28);
            FeatureButton.Click += click;
            FeaturePanel.Controls.Add(FeatureButton);
        }

        /// <summary>
        /// Copies of the option tree, so the worker never reads nodes the user is changing.
        /// </summary>
        TreeNode[] GetOptionNodes()
        {
            TreeNode[] Nodes = new TreeNode[OptionsTreeView.Nodes.Count];
            for (int i = 0; i != Nodes.Length; i++) Nodes[i] = (TreeNode)OptionsTreeView.Nodes[i].Clone();
            return Nodes;
        }

        static IEnumerable<FieldInfo> InfoFields()
        {
            return typeof(BoardInfo).GetFields(BindingFlags.Public | BindingFlags.Instance);
        }

        static void ShowBoardInfo(DataGridView grid, BoardInfo info)
        {
            grid.Rows.Clear();
            if (info == null) return;
            grid.Rows.Add("ID", info.ID);
            foreach (FieldInfo Field in InfoFields()) grid.Rows.Add(Field.Name, FormatInfoValue(Field.GetValue(info)));
            foreach (DataGridViewRow Row in grid.Rows)
                if (Array.IndexOf(FixedInfoFields, (string)Row.Cells[0].Value) >= 0) Row.ReadOnly = true;
        }

        /// <summary>
        /// Numbers are shown in hex, byte arrays as space separated hex bytes, dates as MM/dd/yyyy.
        /// The "not set" values null and DateTime.MinValue are shown as empty text.
        /// </summary>
        static string FormatInfoValue(object value)
        {
            if (value == null) return "";
            if (value is byte[]) return BitConverter.ToString((byte[])value).Replace('-', ' ');
            if (value is DateTime) return (DateTime)value == DateTime.MinValue ? "" : ((DateTime)value).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            if (value is byte) return "0x" + ((byte)value).ToString("X2");
            if (value is ushort) return "0x" + ((ushort)value).ToString("X4");
            if (value is List<string>) return string.Join(", ", (List<string>)value);
            return value.ToString();
        }

        static object ParseInfoValue(Type type, string text)
        {
            text = (text ?? "").Trim();
            if (type == typeof(string)) return text;
            if (type == typeof(byte[]))
            {
                if (text == "") return null;
                string[] Parts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                byte[] Bytes = new byte[Parts.Length];
                for (int i = 0; i != Parts.Length; i++) Bytes[i] = Convert.ToByte(Parts[i], 16);
                return Bytes;
            }
            if (type == typeof(DateTime)) return text == "" ? DateTime.MinValue : DateTime.ParseExact(text, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
            return Convert.ChangeType(Convert.ToUInt64(text, 16), type);
        }

        #endregion

        #region Option-tree rules

        /// <summary>
        /// Rules have the form "Trigger;Path;Effect;TargetPath" (see SP4xProgBoard.GetOptionsRules),
        /// e.g. "Check;Set Lock->Code Sector;Checks;Set Lock->Extended Code Sector". The rule fires
        /// when the user's change (Check or Uncheck) matches Path, then Checks or Unchecks the
        /// TargetPath nodes. "->" leads from a node to its child; a last path part "_all" stands
        /// for every child of that node and "_allifallunchecked" for every child while none is
        /// checked. Changes made by a rule apply the rules again, so dependencies chain.
        /// </summary>
        void ApplyOptionsRules(TreeNode node)
        {
            foreach (string Rule in _OptionsRules)
            {
                string[] Parts = (Rule ?? "").Split(';');
                if (Parts.Length != 4 || (Parts[0] != "Check" && Parts[0] != "Uncheck")) continue;
                bool State = Parts[0] == "Check";
                if (node.Checked != State || !RulePathMatches(node, Parts[1])) continue;

                bool NewState = Parts[2] == "Checks";
                foreach (TreeNode Target in RuleTargets(Parts[3]))
                {
                    if (Target.Checked == NewState) continue;
                    Target.Checked = NewState;
                    ApplyOptionsRules(Target);
                }
            }
        }

        /// <summary>
        /// A path ending in "_all" matches a child of the path's node once all its children have
        /// the state of the changed node; "_allifallunchecked" once none of them is checked.
        /// </summary>
        bool RulePathMatches(TreeNode node, string path)
        {
            string[] Names = path.Split(new string[] { "->" }, StringSplitOptions.None);
            string Last = Names[Names.Length - 1];
            if (Last != "_all" && Last != "_allifallunchecked") return FindOptionNode(Names, Names.Length) == node;

            TreeNode Parent = FindOptionNode(Names, Names.Length - 1);
            if (Parent == null || node.Parent != Parent) return false;
            foreach (TreeNode Child in Parent.Nodes)
                if (Child.Checked != (Last == "_all" && node.Checked)) return false;
            return true;
        }

        List<TreeNode> RuleTargets(string path)
        {
            string[] Names = path.Split(new string[] { "->" }, StringSplitOptions.None);
            string Last = Names[Names.Length - 1];
            List<TreeNode> Targets = new List<TreeNode>();
            if (Last != "_all" && Last != "_allifallunchecked")
            {
                TreeNode Target = FindOptionNode(Names, Names.Length);
                if (Target != null) Targets.Add(Target);
                return Targets;
            }

            TreeNode Parent = FindOptionNode(Names, Names.Length - 1);
            if (Parent == null) return Targets;
            foreach (TreeNode Child in Parent.Nodes)
            {
                if (Last == "_allifallunchecked" && Child.Checked) return new List<TreeNode>();
                Targets.Add(Child);
            }
            return Targets;
        }

        /// <summary>
        /// Follows the first count names from the top level of the option tree down by node text.
        /// </summary>
        TreeNode FindOptionNode(string[] names, int count)
        {
            TreeNodeCollection Level = OptionsTreeView.Nodes;
            TreeNode Found = null;
            for (int i = 0; i < count; i++)
            {
                Found = null;
                foreach (TreeNode Node in Level)
                    if (Node.Text == names[i]) { Found = Node; break; }
                if (Found == null) return null;
                Level = Found.Nodes;
            }
            return Found;
        }

        #endregion

        #region Event handlers

        private void SearchButton_Click(object sender, EventArgs e)
        {
            Programmer.GetInstance().RequestMainboardListUpdate();
        }

        /// <summary>
        /// The board is named by the key Programmer compares for its type: the UWLink's main
        /// serial, the SP49 descriptor's serial as 16 hex digits, or the SP4x board serial.
        /// </summary>
        private void MainboardListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Mainboard Board = MainboardListBox.SelectedItem as Mainboard;
            if (Board == null) return;

            string Key = Board.ToString();
            if (Board is UWLinkDevice) Key = ((UWLinkDevice)Board).SerialNumberMain;
            else if (Board is SP49BoardDevice) Key = ((SP49BoardDevice)Board).Descriptor.SerialNumber.ToString("X16");
            else if (Board is SP4xProgBoardDevice) Key = ((SP4xProgBoardDevice)Board).BoardSN;
            RaiseInputChanged("UWLinkSelection", Key);
        }

        /// <summary>
        /// A new BoardInfo is built from the grid; the offered one stays as read until the write
        /// succeeded.
        /// </summary>
        private void WriteSubboardButton_Click(object sender, EventArgs e)
        {
            if (_SubboardInfo == null) return;
            SubboardInfoGrid.EndEdit();

            BoardInfo Edited = new BoardInfo();
            int Row = 1; // row 0 shows the ID
            foreach (FieldInfo Field in InfoFields())
            {
                string Text = Convert.ToString(SubboardInfoGrid.Rows[Row++].Cells[1].Value);
                try
                {
                    if (Array.IndexOf(FixedInfoFields, Field.Name) >= 0) Field.SetValue(Edited, Field.GetValue(_SubboardInfo));
                    else Field.SetValue(Edited, ParseInfoValue(Field.FieldType, Text));
                }
                catch (Exception ex)
                {
                    ShowMessage("Invalid value for " + Field.Name + ": " + ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            if (RaiseInputChanged("SubboardInfos", Edited).Success) _SubboardInfo = Edited;
            ShowBoardInfo(SubboardInfoGrid, _SubboardInfo);
        }

        private void SiliconComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SiliconComboBox.SelectedIndex >= 0) RaiseInputChanged("SiliconComboBox", (string)SiliconComboBox.SelectedItem);
        }

        private void CodeAdressComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CodeAdressComboBox.SelectedIndex >= 0) RaiseInputChanged("CodeAdressComboBox", _StartAdresses[CodeAdressComboBox.SelectedIndex]);
        }

        private void MainTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MainTabControl.SelectedTab != null) RaiseInputChanged("Tab", MainTabControl.SelectedTab.Name);
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            if (HexFileDialog.ShowDialog(this) == DialogResult.OK) HexFileTextBox.Text = HexFileDialog.FileName;
        }

        private void ProgramButton_Click(object sender, EventArgs e)
        {
            Programmer.GetInstance().RequestFileProgramming(HexFileTextBox.Text, GetOptionNodes());
        }

        private void OptionsTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Changes made by the rules come back here too; the rules follow them themselves.
            if (_ApplyingRules) return;
            _ApplyingRules = true;
            try { ApplyOptionsRules(e.Node); }
            finally { _ApplyingRules = false; }
        }

        private void SaveReadoutButton_Click(object sender, EventArgs e)
        {
            if (SaveReadoutDialog.ShowDialog(this) == DialogResult.OK) Programmer.GetInstance().RequestFlashStorage(SaveReadoutDialog.FileName);
        }

        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            StatusTimer.Stop();
            StatusLabel.Text = "";
        }

        #endregion
    }
}
