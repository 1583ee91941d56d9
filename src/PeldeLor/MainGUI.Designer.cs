namespace PeldeLor.Core
{
    partial class MainGUI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MainTabControl = new System.Windows.Forms.TabControl();
            this.BoardSelectionPage = new System.Windows.Forms.TabPage();
            this.ProgrammingPage = new System.Windows.Forms.TabPage();
            this.AdvancedPage = new System.Windows.Forms.TabPage();
            this.MainboardsLabel = new System.Windows.Forms.Label();
            this.MainboardListBox = new System.Windows.Forms.ListBox();
            this.SearchButton = new System.Windows.Forms.Button();
            this.DeviceTitleLabel = new System.Windows.Forms.Label();
            this.DeviceLabel = new System.Windows.Forms.Label();
            this.SiliconLabel = new System.Windows.Forms.Label();
            this.SiliconComboBox = new System.Windows.Forms.ComboBox();
            this.CodeAdressLabel = new System.Windows.Forms.Label();
            this.CodeAdressComboBox = new System.Windows.Forms.ComboBox();
            this.MainboardInfoLabel = new System.Windows.Forms.Label();
            this.MainboardInfoGrid = new System.Windows.Forms.DataGridView();
            this.SubboardInfoLabel = new System.Windows.Forms.Label();
            this.SubboardInfoGrid = new System.Windows.Forms.DataGridView();
            this.WriteSubboardButton = new System.Windows.Forms.Button();
            this.HexFileLabel = new System.Windows.Forms.Label();
            this.HexFileTextBox = new System.Windows.Forms.TextBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.OptionsTreeView = new System.Windows.Forms.TreeView();
            this.ProgramButton = new System.Windows.Forms.Button();
            this.ProgStatusLabel = new System.Windows.Forms.Label();
            this.FeaturePanel = new System.Windows.Forms.FlowLayoutPanel();
            this.SensorIDLabel = new System.Windows.Forms.Label();
            this.SensorIDTextBox = new System.Windows.Forms.TextBox();
            this.ProductCodeLabel = new System.Windows.Forms.Label();
            this.ProductCodeTextBox = new System.Windows.Forms.TextBox();
            this.MeasurementLabel = new System.Windows.Forms.Label();
            this.MeasurementTextBox = new System.Windows.Forms.TextBox();
            this.DiagLabel = new System.Windows.Forms.Label();
            this.DiagTextBox = new System.Windows.Forms.TextBox();
            this.SaveReadoutButton = new System.Windows.Forms.Button();
            this.MainStatusStrip = new System.Windows.Forms.StatusStrip();
            this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.StatusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.StatusTimer = new System.Windows.Forms.Timer(this.components);
            this.HexFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.SaveReadoutDialog = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.MainboardInfoGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SubboardInfoGrid)).BeginInit();
            this.MainTabControl.SuspendLayout();
            this.BoardSelectionPage.SuspendLayout();
            this.ProgrammingPage.SuspendLayout();
            this.AdvancedPage.SuspendLayout();
            this.MainStatusStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // MainTabControl
            //
            this.MainTabControl.Controls.Add(this.BoardSelectionPage);
            this.MainTabControl.Controls.Add(this.ProgrammingPage);
            this.MainTabControl.Controls.Add(this.AdvancedPage);
            this.MainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainTabControl.Name = "MainTabControl";
            this.MainTabControl.SelectedIndex = 0;
            this.MainTabControl.TabIndex = 0;
            this.MainTabControl.SelectedIndexChanged += new System.EventHandler(this.MainTabControl_SelectedIndexChanged);
            //
            // BoardSelectionPage
            //
            this.BoardSelectionPage.Controls.Add(this.MainboardsLabel);
            this.BoardSelectionPage.Controls.Add(this.MainboardListBox);
            this.BoardSelectionPage.Controls.Add(this.SearchButton);
            this.BoardSelectionPage.Controls.Add(this.DeviceTitleLabel);
            this.BoardSelectionPage.Controls.Add(this.DeviceLabel);
            this.BoardSelectionPage.Controls.Add(this.SiliconLabel);
            this.BoardSelectionPage.Controls.Add(this.SiliconComboBox);
            this.BoardSelectionPage.Controls.Add(this.CodeAdressLabel);
            this.BoardSelectionPage.Controls.Add(this.CodeAdressComboBox);
            this.BoardSelectionPage.Controls.Add(this.MainboardInfoLabel);
            this.BoardSelectionPage.Controls.Add(this.MainboardInfoGrid);
            this.BoardSelectionPage.Controls.Add(this.SubboardInfoLabel);
            this.BoardSelectionPage.Controls.Add(this.SubboardInfoGrid);
            this.BoardSelectionPage.Controls.Add(this.WriteSubboardButton);
            this.BoardSelectionPage.Name = "BoardSelectionPage";
            this.BoardSelectionPage.Text = "Board selection";
            this.BoardSelectionPage.UseVisualStyleBackColor = true;
            //
            // MainboardsLabel
            //
            this.MainboardsLabel.AutoSize = true;
            this.MainboardsLabel.Location = new System.Drawing.Point(8, 8);
            this.MainboardsLabel.Name = "MainboardsLabel";
            this.MainboardsLabel.Text = "Connected mainboards:";
            //
            // MainboardListBox
            //
            this.MainboardListBox.IntegralHeight = false;
            this.MainboardListBox.Location = new System.Drawing.Point(8, 26);
            this.MainboardListBox.Name = "MainboardListBox";
            this.MainboardListBox.Size = new System.Drawing.Size(270, 220);
            this.MainboardListBox.TabIndex = 1;
            this.MainboardListBox.SelectedIndexChanged += new System.EventHandler(this.MainboardListBox_SelectedIndexChanged);
            //
            // SearchButton
            //
            this.SearchButton.Location = new System.Drawing.Point(8, 252);
            this.SearchButton.Name = "SearchButton";
            this.SearchButton.Size = new System.Drawing.Size(120, 26);
            this.SearchButton.TabIndex = 2;
            this.SearchButton.Text = "Search boards";
            this.SearchButton.Click += new System.EventHandler(this.SearchButton_Click);
            //
            // DeviceTitleLabel
            //
            this.DeviceTitleLabel.AutoSize = true;
            this.DeviceTitleLabel.Location = new System.Drawing.Point(8, 292);
            this.DeviceTitleLabel.Name = "DeviceTitleLabel";
            this.DeviceTitleLabel.Text = "Device:";
            //
            // DeviceLabel
            //
            this.DeviceLabel.AutoSize = true;
            this.DeviceLabel.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
            this.DeviceLabel.Location = new System.Drawing.Point(110, 292);
            this.DeviceLabel.Name = "DeviceLabel";
            //
            // SiliconLabel
            //
            this.SiliconLabel.AutoSize = true;
            this.SiliconLabel.Location = new System.Drawing.Point(8, 322);
            this.SiliconLabel.Name = "SiliconLabel";
            this.SiliconLabel.Text = "Silicon version:";
            //
            // SiliconComboBox
            //
            this.SiliconComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SiliconComboBox.Location = new System.Drawing.Point(110, 318);
            this.SiliconComboBox.Name = "SiliconComboBox";
            this.SiliconComboBox.Size = new System.Drawing.Size(168, 21);
            this.SiliconComboBox.TabIndex = 3;
            this.SiliconComboBox.SelectedIndexChanged += new System.EventHandler(this.SiliconComboBox_SelectedIndexChanged);
            //
            // CodeAdressLabel
            //
            this.CodeAdressLabel.AutoSize = true;
            this.CodeAdressLabel.Location = new System.Drawing.Point(8, 352);
            this.CodeAdressLabel.Name = "CodeAdressLabel";
            this.CodeAdressLabel.Text = "Code address:";
            //
            // CodeAdressComboBox
            //
            this.CodeAdressComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CodeAdressComboBox.Location = new System.Drawing.Point(110, 348);
            this.CodeAdressComboBox.Name = "CodeAdressComboBox";
            this.CodeAdressComboBox.Size = new System.Drawing.Size(168, 21);
            this.CodeAdressComboBox.TabIndex = 4;
            this.CodeAdressComboBox.SelectedIndexChanged += new System.EventHandler(this.CodeAdressComboBox_SelectedIndexChanged);
            //
            // MainboardInfoLabel
            //
            this.MainboardInfoLabel.AutoSize = true;
            this.MainboardInfoLabel.Location = new System.Drawing.Point(290, 8);
            this.MainboardInfoLabel.Name = "MainboardInfoLabel";
            this.MainboardInfoLabel.Text = "Mainboard information:";
            //
            // MainboardInfoGrid
            //
            this.MainboardInfoGrid.AllowUserToAddRows = false;
            this.MainboardInfoGrid.AllowUserToDeleteRows = false;
            this.MainboardInfoGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.MainboardInfoGrid.ColumnCount = 2;
            this.MainboardInfoGrid.Columns[0].HeaderText = "Field";
            this.MainboardInfoGrid.Columns[1].HeaderText = "Value";
            this.MainboardInfoGrid.Location = new System.Drawing.Point(290, 26);
            this.MainboardInfoGrid.Name = "MainboardInfoGrid";
            this.MainboardInfoGrid.ReadOnly = true;
            this.MainboardInfoGrid.RowHeadersVisible = false;
            this.MainboardInfoGrid.Size = new System.Drawing.Size(410, 176);
            this.MainboardInfoGrid.TabIndex = 5;
            //
            // SubboardInfoLabel
            //
            this.SubboardInfoLabel.AutoSize = true;
            this.SubboardInfoLabel.Location = new System.Drawing.Point(290, 210);
            this.SubboardInfoLabel.Name = "SubboardInfoLabel";
            this.SubboardInfoLabel.Text = "Subboard information:";
            //
            // SubboardInfoGrid
            //
            this.SubboardInfoGrid.AllowUserToAddRows = false;
            this.SubboardInfoGrid.AllowUserToDeleteRows = false;
            this.SubboardInfoGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.SubboardInfoGrid.ColumnCount = 2;
            this.SubboardInfoGrid.Columns[0].HeaderText = "Field";
            this.SubboardInfoGrid.Columns[0].ReadOnly = true;
            this.SubboardInfoGrid.Columns[1].HeaderText = "Value";
            this.SubboardInfoGrid.Location = new System.Drawing.Point(290, 228);
            this.SubboardInfoGrid.Name = "SubboardInfoGrid";
            this.SubboardInfoGrid.RowHeadersVisible = false;
            this.SubboardInfoGrid.Size = new System.Drawing.Size(410, 176);
            this.SubboardInfoGrid.TabIndex = 6;
            //
            // WriteSubboardButton
            //
            this.WriteSubboardButton.Enabled = false;
            this.WriteSubboardButton.Location = new System.Drawing.Point(290, 410);
            this.WriteSubboardButton.Name = "WriteSubboardButton";
            this.WriteSubboardButton.Size = new System.Drawing.Size(200, 26);
            this.WriteSubboardButton.TabIndex = 7;
            this.WriteSubboardButton.Text = "Write subboard information";
            this.WriteSubboardButton.Click += new System.EventHandler(this.WriteSubboardButton_Click);
            //
            // ProgrammingPage
            //
            this.ProgrammingPage.Controls.Add(this.HexFileLabel);
            this.ProgrammingPage.Controls.Add(this.HexFileTextBox);
            this.ProgrammingPage.Controls.Add(this.BrowseButton);
            this.ProgrammingPage.Controls.Add(this.OptionsTreeView);
            this.ProgrammingPage.Controls.Add(this.ProgramButton);
            this.ProgrammingPage.Controls.Add(this.ProgStatusLabel);
            this.ProgrammingPage.Name = "ProgrammingPage";
            this.ProgrammingPage.Text = "Programming";
            this.ProgrammingPage.UseVisualStyleBackColor = true;
            //
            // HexFileLabel
            //
            this.HexFileLabel.AutoSize = true;
            this.HexFileLabel.Location = new System.Drawing.Point(8, 12);
            this.HexFileLabel.Name = "HexFileLabel";
            this.HexFileLabel.Text = "Hex file:";
            //
            // HexFileTextBox
            //
            this.HexFileTextBox.Location = new System.Drawing.Point(70, 8);
            this.HexFileTextBox.Name = "HexFileTextBox";
            this.HexFileTextBox.ReadOnly = true;
            this.HexFileTextBox.Size = new System.Drawing.Size(560, 20);
            this.HexFileTextBox.TabIndex = 0;
            //
            // BrowseButton
            //
            this.BrowseButton.Location = new System.Drawing.Point(636, 6);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(64, 24);
            this.BrowseButton.TabIndex = 1;
            this.BrowseButton.Text = "Browse...";
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            //
            // OptionsTreeView
            //
            this.OptionsTreeView.CheckBoxes = true;
            this.OptionsTreeView.Location = new System.Drawing.Point(8, 38);
            this.OptionsTreeView.Name = "OptionsTreeView";
            this.OptionsTreeView.Size = new System.Drawing.Size(692, 330);
            this.OptionsTreeView.TabIndex = 2;
            this.OptionsTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OptionsTreeView_AfterCheck);
            //
            // ProgramButton
            //
            this.ProgramButton.Location = new System.Drawing.Point(8, 378);
            this.ProgramButton.Name = "ProgramButton";
            this.ProgramButton.Size = new System.Drawing.Size(120, 40);
            this.ProgramButton.TabIndex = 3;
            this.ProgramButton.Text = "Program";
            this.ProgramButton.Click += new System.EventHandler(this.ProgramButton_Click);
            //
            // ProgStatusLabel
            //
            this.ProgStatusLabel.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.ProgStatusLabel.Location = new System.Drawing.Point(140, 378);
            this.ProgStatusLabel.Name = "ProgStatusLabel";
            this.ProgStatusLabel.Size = new System.Drawing.Size(560, 40);
            this.ProgStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // AdvancedPage
            //
            this.AdvancedPage.Controls.Add(this.FeaturePanel);
            this.AdvancedPage.Controls.Add(this.SensorIDLabel);
            this.AdvancedPage.Controls.Add(this.SensorIDTextBox);
            this.AdvancedPage.Controls.Add(this.ProductCodeLabel);
            this.AdvancedPage.Controls.Add(this.ProductCodeTextBox);
            this.AdvancedPage.Controls.Add(this.MeasurementLabel);
            this.AdvancedPage.Controls.Add(this.MeasurementTextBox);
            this.AdvancedPage.Controls.Add(this.DiagLabel);
            this.AdvancedPage.Controls.Add(this.DiagTextBox);
            this.AdvancedPage.Controls.Add(this.SaveReadoutButton);
            this.AdvancedPage.Name = "AdvancedPage";
            this.AdvancedPage.Text = "Advanced";
            this.AdvancedPage.UseVisualStyleBackColor = true;
            //
            // FeaturePanel
            //
            this.FeaturePanel.Location = new System.Drawing.Point(8, 8);
            this.FeaturePanel.Name = "FeaturePanel";
            this.FeaturePanel.Size = new System.Drawing.Size(692, 200);
            this.FeaturePanel.TabIndex = 0;
            //
            // SensorIDLabel
            //
            this.SensorIDLabel.AutoSize = true;
            this.SensorIDLabel.Location = new System.Drawing.Point(8, 222);
            this.SensorIDLabel.Name = "SensorIDLabel";
            this.SensorIDLabel.Text = "Sensor ID:";
            //
            // SensorIDTextBox
            //
            this.SensorIDTextBox.Location = new System.Drawing.Point(110, 218);
            this.SensorIDTextBox.Name = "SensorIDTextBox";
            this.SensorIDTextBox.ReadOnly = true;
            this.SensorIDTextBox.Size = new System.Drawing.Size(200, 20);
            //
            // ProductCodeLabel
            //
            this.ProductCodeLabel.AutoSize = true;
            this.ProductCodeLabel.Location = new System.Drawing.Point(8, 252);
            this.ProductCodeLabel.Name = "ProductCodeLabel";
            this.ProductCodeLabel.Text = "Product code:";
            //
            // ProductCodeTextBox
            //
            this.ProductCodeTextBox.Location = new System.Drawing.Point(110, 248);
            this.ProductCodeTextBox.Name = "ProductCodeTextBox";
            this.ProductCodeTextBox.ReadOnly = true;
            this.ProductCodeTextBox.Size = new System.Drawing.Size(200, 20);
            //
            // MeasurementLabel
            //
            this.MeasurementLabel.AutoSize = true;
            this.MeasurementLabel.Location = new System.Drawing.Point(8, 282);
            this.MeasurementLabel.Name = "MeasurementLabel";
            this.MeasurementLabel.Text = "Measurement:";
            //
            // MeasurementTextBox
            //
            this.MeasurementTextBox.Location = new System.Drawing.Point(110, 278);
            this.MeasurementTextBox.Name = "MeasurementTextBox";
            this.MeasurementTextBox.ReadOnly = true;
            this.MeasurementTextBox.Size = new System.Drawing.Size(400, 20);
            //
            // DiagLabel
            //
            this.DiagLabel.AutoSize = true;
            this.DiagLabel.Location = new System.Drawing.Point(8, 312);
            this.DiagLabel.Name = "DiagLabel";
            this.DiagLabel.Text = "Diagnosis:";
            //
            // DiagTextBox
            //
            this.DiagTextBox.Location = new System.Drawing.Point(110, 308);
            this.DiagTextBox.Name = "DiagTextBox";
            this.DiagTextBox.ReadOnly = true;
            this.DiagTextBox.Size = new System.Drawing.Size(400, 20);
            //
            // SaveReadoutButton
            //
            this.SaveReadoutButton.Enabled = false;
            this.SaveReadoutButton.Location = new System.Drawing.Point(8, 346);
            this.SaveReadoutButton.Name = "SaveReadoutButton";
            this.SaveReadoutButton.Size = new System.Drawing.Size(160, 26);
            this.SaveReadoutButton.Text = "Save read-out...";
            this.SaveReadoutButton.Click += new System.EventHandler(this.SaveReadoutButton_Click);
            //
            // MainStatusStrip
            //
            this.MainStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel,
            this.StatusProgressBar});
            this.MainStatusStrip.Name = "MainStatusStrip";
            //
            // StatusLabel
            //
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Spring = true;
            this.StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // StatusProgressBar
            //
            this.StatusProgressBar.Name = "StatusProgressBar";
            this.StatusProgressBar.Size = new System.Drawing.Size(200, 16);
            //
            // StatusTimer
            //
            this.StatusTimer.Tick += new System.EventHandler(this.StatusTimer_Tick);
            //
            // HexFileDialog
            //
            this.HexFileDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            //
            // SaveReadoutDialog
            //
            this.SaveReadoutDialog.DefaultExt = "hex";
            this.SaveReadoutDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            //
            // MainGUI
            //
            this.ClientSize = new System.Drawing.Size(720, 500);
            this.Controls.Add(this.MainTabControl);
            this.Controls.Add(this.MainStatusStrip);
            this.Name = "MainGUI";
            this.Text = "PeldeLor";
            ((System.ComponentModel.ISupportInitialize)(this.MainboardInfoGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SubboardInfoGrid)).EndInit();
            this.MainTabControl.ResumeLayout(false);
            this.BoardSelectionPage.ResumeLayout(false);
            this.BoardSelectionPage.PerformLayout();
            this.ProgrammingPage.ResumeLayout(false);
            this.ProgrammingPage.PerformLayout();
            this.AdvancedPage.ResumeLayout(false);
            this.AdvancedPage.PerformLayout();
            this.MainStatusStrip.ResumeLayout(false);
            this.MainStatusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TabControl MainTabControl;
        private System.Windows.Forms.TabPage BoardSelectionPage;
        private System.Windows.Forms.TabPage ProgrammingPage;
        private System.Windows.Forms.TabPage AdvancedPage;
        private System.Windows.Forms.Label MainboardsLabel;
        private System.Windows.Forms.ListBox MainboardListBox;
        private System.Windows.Forms.Button SearchButton;
        private System.Windows.Forms.Label DeviceTitleLabel;
        private System.Windows.Forms.Label DeviceLabel;
        private System.Windows.Forms.Label SiliconLabel;
        private System.Windows.Forms.ComboBox SiliconComboBox;
        private System.Windows.Forms.Label CodeAdressLabel;
        private System.Windows.Forms.ComboBox CodeAdressComboBox;
        private System.Windows.Forms.Label MainboardInfoLabel;
        private System.Windows.Forms.DataGridView MainboardInfoGrid;
        private System.Windows.Forms.Label SubboardInfoLabel;
        private System.Windows.Forms.DataGridView SubboardInfoGrid;
        private System.Windows.Forms.Button WriteSubboardButton;
        private System.Windows.Forms.Label HexFileLabel;
        private System.Windows.Forms.TextBox HexFileTextBox;
        private System.Windows.Forms.Button BrowseButton;
        private System.Windows.Forms.TreeView OptionsTreeView;
        private System.Windows.Forms.Button ProgramButton;
        private System.Windows.Forms.Label ProgStatusLabel;
        private System.Windows.Forms.FlowLayoutPanel FeaturePanel;
        private System.Windows.Forms.Label SensorIDLabel;
        private System.Windows.Forms.TextBox SensorIDTextBox;
        private System.Windows.Forms.Label ProductCodeLabel;
        private System.Windows.Forms.TextBox ProductCodeTextBox;
        private System.Windows.Forms.Label MeasurementLabel;
        private System.Windows.Forms.TextBox MeasurementTextBox;
        private System.Windows.Forms.Label DiagLabel;
        private System.Windows.Forms.TextBox DiagTextBox;
        private System.Windows.Forms.Button SaveReadoutButton;
        private System.Windows.Forms.StatusStrip MainStatusStrip;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
        private System.Windows.Forms.ToolStripProgressBar StatusProgressBar;
        private System.Windows.Forms.Timer StatusTimer;
        private System.Windows.Forms.OpenFileDialog HexFileDialog;
        private System.Windows.Forms.SaveFileDialog SaveReadoutDialog;
    }
}
