namespace Cyravia {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class Form1 : Form, IPodEvents {
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.mainMenu1 = new MainMenu(this.components);
            this.menuFile = new MenuItem();
            this.menuItemFileNew = new MenuItem();
            this.menuItemFileOpen = new MenuItem();
            this.menuItemSeparator1 = new MenuItem();
            this.menuItemFileSave = new MenuItem();
            this.menuItemFileSaveAs = new MenuItem();
            this.menuItemSeparator2 = new MenuItem();
            this.menuItemFileExit = new MenuItem();
            this.menuSetup = new MenuItem();
            this.menuItemSetupSettings = new MenuItem();
            this.menuItemSetNumberOfRows = new MenuItem();
            this.menuItemAutoStartAfterCooling = new MenuItem();
            this.menuItemSeparator3 = new MenuItem();
            this.menuItemShowMessages = new MenuItem();
            this.menuItemShowMultipliers = new MenuItem();
            this.menuTrigSync = new MenuItem();
            this.menuItemIntSyncNoTrig = new MenuItem();
            this.menuItemIntSyncExtTrig = new MenuItem();
            this.menuItemExtSync = new MenuItem();
            this.menuHelp = new MenuItem();
            this.menuItemHelpHelp = new MenuItem();
            this.menuItemHelpHighFreq = new MenuItem();
            this.menuItemSeparator4 = new MenuItem();
            this.menuItemHelpAbout = new MenuItem();
            this.upDownChannel1Time1 = new NumericUpDown();
            this.contextMenu1 = new ContextMenu();
            this.menuItemAddPulseState = new MenuItem();
            this.menuItemRemovePulseState = new MenuItem();
            this.buttonGenerate = new Button();
            this.upDownChannel1Pulse1 = new NumericUpDown();
            this.upDownChannel1Multiplier1 = new NumericUpDown();
            this.panelChannel1PulsePattern = new Panel();
            this.labelMultiplier = new Label();
            this.labelState = new Label();
            this.labelTime = new Label();
            this.labelChannel1 = new Label();
            this.groupBoxPulsePattern = new GroupBox();
            this.panelChannel1 = new Panel();
            this.panelChannel1FreqInfo = new Panel();
            this.labelChannel1FLabel = new Label();
            this.labelChannel1TLabel = new Label();
            this.labelChannel1TValue = new Label();
            this.labelChannel1FValue = new Label();
            this.checkBoxRemoteMode = new CheckBox();
            this.buttonSet = new Button();
            this.groupBoxSpeed = new GroupBox();
            this.radioButtonSpeedNormal = new RadioButton();
            this.radioButtonSpeedHigh = new RadioButton();
            this.labelHighSpeedRepeatTimeMs = new Label();
            this.numericUpDownHighSpeedRepeatForTime = new NumericUpDown();
            this.labelNormalTriggerFrequency = new Label();
            this.labelTriggerStopAfterReps = new Label();
            this.numericUpDownStopAfter = new NumericUpDown();
            this.numericUpDownInternalFrequencyHz = new NumericUpDown();
            this.labelHighSpeedFreqHz = new Label();
            this.numericUpDownHighSpeedFreqHz = new NumericUpDown();
            this.numericUpDownTriggerDelayUs = new NumericUpDown();
            this.labelTriggerDelayUs = new Label();
            this.numericUpDownTriggerExtStopAfter = new NumericUpDown();
            this.labelTriggerExternalStopAfterReps = new Label();
            this.groupBoxVoltages = new GroupBox();
            this.numericUpDownVoltage4 = new NumericUpDown();
            this.numericUpDownVoltage3 = new NumericUpDown();
            this.numericUpDownVoltage2 = new NumericUpDown();
            this.numericUpDownVoltage1 = new NumericUpDown();
            this.panelPulsePattern = new Panel();
            this.formToolTip = new ToolTip(this.components);
            this.panelBackground = new Panel();
            this.tableMainLayout = new TableLayoutPanel();
            this.groupBoxGenControls = new GroupBox();
            this.groupBoxTrigSync = new GroupBox();
            this.tableLayoutTrigSync = new TableLayoutPanel();
            this.panelRepeatOptions = new Panel();
            this.radioButtonStopAfter = new RadioButton();
            this.radioButtonRepeatContinuous = new RadioButton();
            this.labelSelectedTrigger = new Label();
            this.panelEdgeOptions = new Panel();
            this.radioButtonEdgeFalling = new RadioButton();
            this.radioButtonEdgeRising = new RadioButton();
            this.statusStrip = new StatusStrip();
            this.toolStripStatusMessage = new ToolStripStatusLabel();
            this.toolStripProgressLaserCooling = new ToolStripProgressBar();
            ((ISupportInitialize)(this.upDownChannel1Time1)).BeginInit();
            ((ISupportInitialize)(this.upDownChannel1Pulse1)).BeginInit();
            ((ISupportInitialize)(this.upDownChannel1Multiplier1)).BeginInit();
            this.panelChannel1PulsePattern.SuspendLayout();
            this.panelChannel1.SuspendLayout();
            this.panelChannel1FreqInfo.SuspendLayout();
            this.groupBoxSpeed.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownHighSpeedRepeatForTime)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownStopAfter)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownInternalFrequencyHz)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownHighSpeedFreqHz)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownTriggerDelayUs)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownTriggerExtStopAfter)).BeginInit();
            this.groupBoxVoltages.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownVoltage4)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownVoltage3)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownVoltage2)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownVoltage1)).BeginInit();
            this.panelPulsePattern.SuspendLayout();
            this.panelBackground.SuspendLayout();
            this.tableMainLayout.SuspendLayout();
            this.groupBoxGenControls.SuspendLayout();
            this.groupBoxTrigSync.SuspendLayout();
            this.tableLayoutTrigSync.SuspendLayout();
            this.panelRepeatOptions.SuspendLayout();
            this.panelEdgeOptions.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new MenuItem[] { this.menuFile, this.menuSetup, this.menuTrigSync, this.menuHelp });
            // 
            // menuFile
            // 
            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new MenuItem[] { this.menuItemFileNew, this.menuItemFileOpen, this.menuItemSeparator1, this.menuItemFileSave, this.menuItemFileSaveAs, this.menuItemSeparator2, this.menuItemFileExit });
            this.menuFile.Text = "&File";
            // 
            // menuItemFileNew
            // 
            this.menuItemFileNew.Index = 0;
            this.menuItemFileNew.Text = "&New";
            this.menuItemFileNew.Click += new EventHandler(this.menuItemFileNew_Click);
            // 
            // menuItemFileOpen
            // 
            this.menuItemFileOpen.Index = 1;
            this.menuItemFileOpen.Text = "&Open";
            this.menuItemFileOpen.Click += new EventHandler(this.menuItemFileOpen_Click);
            // 
            // menuItemSeparator1
            // 
            this.menuItemSeparator1.Index = 2;
            this.menuItemSeparator1.Text = "-";
            // 
            // menuItemFileSave
            // 
            this.menuItemFileSave.Index = 3;
            this.menuItemFileSave.Shortcut = Shortcut.CtrlS;
            this.menuItemFileSave.Text = "&Save";
            this.menuItemFileSave.Click += new EventHandler(this.menuItemFileSave_Click);
            // 
            // menuItemFileSaveAs
            // 
            this.menuItemFileSaveAs.Index = 4;
            this.menuItemFileSaveAs.Text = "Save &As";
            this.menuItemFileSaveAs.Click += new EventHandler(this.menuItemFileSaveAs_Click);
            // 
            // menuItemSeparator2
            // 
            this.menuItemSeparator2.Index = 5;
            this.menuItemSeparator2.Text = "-";
            // 
            // menuItemFileExit
            // 
            this.menuItemFileExit.Index = 6;
            this.menuItemFileExit.Shortcut = Shortcut.AltF4;
            this.menuItemFileExit.Text = "E&xit";
            this.menuItemFileExit.Click += new EventHandler(this.menuItemFileExit_Click);
            // 
            // menuSetup
            // 
            this.menuSetup.Index = 1;
            this.menuSetup.MenuItems.AddRange(new MenuItem[] { this.menuItemSetupSettings, this.menuItemSetNumberOfRows, this.menuItemAutoStartAfterCooling, this.menuItemSeparator3, this.menuItemShowMessages, this.menuItemShowMultipliers });
            this.menuSetup.Text = "&Setup";
            // 
            // menuItemSetupSettings
            // 
            this.menuItemSetupSettings.Index = 0;
            this.menuItemSetupSettings.ShowShortcut = false;
            this.menuItemSetupSettings.Text = "Settings";
            this.menuItemSetupSettings.Click += new EventHandler(this.menuItemSetupSettings_Click);
            // 
            // menuItemSetNumberOfRows
            // 
            this.menuItemSetNumberOfRows.Index = 1;
            this.menuItemSetNumberOfRows.Text = "Pulse pattern";
            this.menuItemSetNumberOfRows.Click += new EventHandler(this.menuItemSetNumberOfRows_Click);
            // 
            // menuItemAutoStartAfterCooling
            // 
            this.menuItemAutoStartAfterCooling.Enabled = false;
            this.menuItemAutoStartAfterCooling.Index = 2;
            this.menuItemAutoStartAfterCooling.Shortcut = Shortcut.CtrlA;
            this.menuItemAutoStartAfterCooling.Text = "Auto-start after cooling";
            this.menuItemAutoStartAfterCooling.Visible = false;
            this.menuItemAutoStartAfterCooling.Click += new EventHandler(this.menuItemAutoStartAfterCooling_Click);
            // 
            // menuItemSeparator3
            // 
            this.menuItemSeparator3.Index = 3;
            this.menuItemSeparator3.Text = "-";
            // 
            // menuItemShowMessages
            // 
            this.menuItemShowMessages.Checked = true;
            this.menuItemShowMessages.Index = 4;
            this.menuItemShowMessages.Shortcut = Shortcut.CtrlM;
            this.menuItemShowMessages.Text = "Show &Messages";
            this.menuItemShowMessages.Click += new EventHandler(this.menuItemShowMessages_Click);
            // 
            // menuItemShowMultipliers
            // 
            this.menuItemShowMultipliers.Enabled = false;
            this.menuItemShowMultipliers.Index = 5;
            this.menuItemShowMultipliers.Shortcut = Shortcut.CtrlP;
            this.menuItemShowMultipliers.Text = "Show row duration multi&pliers";
            this.menuItemShowMultipliers.Visible = false;
            this.menuItemShowMultipliers.Click += new EventHandler(this.menuItemShowMultipliers_Click);
            // 
            // menuTrigSync
            // 
            this.menuTrigSync.Index = 2;
            this.menuTrigSync.MenuItems.AddRange(new MenuItem[] { this.menuItemIntSyncNoTrig, this.menuItemIntSyncExtTrig, this.menuItemExtSync });
            this.menuTrigSync.Text = "Trig/Sync";
            // 
            // menuItemIntSyncNoTrig
            // 
            this.menuItemIntSyncNoTrig.Index = 0;
            this.menuItemIntSyncNoTrig.Shortcut = Shortcut.Ctrl1;
            this.menuItemIntSyncNoTrig.Text = "Internal synchronization, no external trigger (CAVILUX = master)";
            this.menuItemIntSyncNoTrig.Click += new EventHandler(this.menuItemIntSyncNoTrig_Click);
            // 
            // menuItemIntSyncExtTrig
            // 
            this.menuItemIntSyncExtTrig.Index = 1;
            this.menuItemIntSyncExtTrig.Shortcut = Shortcut.Ctrl2;
            this.menuItemIntSyncExtTrig.Text = "Internal synchronization, external trigger (CAVILUX = master)";
            this.menuItemIntSyncExtTrig.Click += new EventHandler(this.menuItemIntSyncExtTrig_Click);
            // 
            // menuItemExtSync
            // 
            this.menuItemExtSync.Index = 2;
            this.menuItemExtSync.Shortcut = Shortcut.Ctrl3;
            this.menuItemExtSync.Text = "External synchronization (CAVILUX = slave)";
            this.menuItemExtSync.Click += new EventHandler(this.menuItemExtSync_Click);
            // 
            // menuHelp
            // 
            this.menuHelp.Index = 3;
            this.menuHelp.MenuItems.AddRange(new MenuItem[] { this.menuItemHelpHelp, this.menuItemHelpHighFreq, this.menuItemSeparator4, this.menuItemHelpAbout });
            this.menuHelp.Text = "&Help";
            // 
            // menuItemHelpHelp
            // 
            this.menuItemHelpHelp.Index = 0;
            this.menuItemHelpHelp.Shortcut = Shortcut.F1;
            this.menuItemHelpHelp.Text = "CAVILUX Smart Manual";
            this.menuItemHelpHelp.Click += new EventHandler(this.menuItemHelpHelp_Click);
            // 
            // menuItemHelpHighFreq
            // 
            this.menuItemHelpHighFreq.Index = 1;
            this.menuItemHelpHighFreq.Shortcut = Shortcut.F2;
            this.menuItemHelpHighFreq.Text = "CAVILUX HF Manual";
            this.menuItemHelpHighFreq.Click += new EventHandler(this.menuItemHelpHighFreq_Click);
            // 
            // menuItemSeparator4
            // 
            this.menuItemSeparator4.Index = 2;
            this.menuItemSeparator4.Text = "-";
            // 
            // menuItemHelpAbout
            // 
            this.menuItemHelpAbout.Index = 3;
            this.menuItemHelpAbout.Text = "&About";
            this.menuItemHelpAbout.Click += new EventHandler(this.menuItemHelpAbout_Click);
            // 
            // upDownChannel1Time1
            // 
            this.upDownChannel1Time1.CausesValidation = false;
            this.upDownChannel1Time1.DecimalPlaces = 2;
            this.upDownChannel1Time1.Font = new Font("Courier New", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.upDownChannel1Time1.Increment = new decimal(new int[] { 1621797547, 1117184025, 22587545, 1835008 });
            this.upDownChannel1Time1.Location = new Point(24, 24);
            this.upDownChannel1Time1.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.upDownChannel1Time1.Name = "upDownChannel1Time1";
            this.upDownChannel1Time1.Size = new Size(72, 22);
            this.upDownChannel1Time1.TabIndex = 0;
            this.upDownChannel1Time1.TextAlign = HorizontalAlignment.Right;
            this.upDownChannel1Time1.Click += new EventHandler(this.TimeValueChanged);
            this.upDownChannel1Time1.Leave += new EventHandler(this.TimeValueChanged);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new MenuItem[] { this.menuItemAddPulseState, this.menuItemRemovePulseState });
            this.contextMenu1.Popup += new EventHandler(this.contextMenu1_Popup);
            // 
            // menuItemAddPulseState
            // 
            this.menuItemAddPulseState.Index = 0;
            this.menuItemAddPulseState.Text = "Add Pulse State";
            this.menuItemAddPulseState.Click += new EventHandler(this.ContextMenuItemAddPulse_Click);
            // 
            // menuItemRemovePulseState
            // 
            this.menuItemRemovePulseState.Index = 1;
            this.menuItemRemovePulseState.Text = "Remove Pulse State";
            this.menuItemRemovePulseState.Click += new EventHandler(this.ContextMenuItemRemovePulse_Click);
            // 
            // buttonGenerate
            // 
            this.buttonGenerate.AutoSize = true;
            this.buttonGenerate.Font = new Font("Microsoft Sans Serif", 13.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.buttonGenerate.ForeColor = SystemColors.ControlText;
            this.buttonGenerate.Location = new Point(127, 21);
            this.buttonGenerate.Name = "buttonGenerate";
            this.buttonGenerate.Size = new Size(100, 34);
            this.buttonGenerate.TabIndex = 2;
            this.buttonGenerate.Text = "Run";
            this.buttonGenerate.Click += new EventHandler(this.buttonGenerate_Click);
            // 
            // upDownChannel1Pulse1
            // 
            this.upDownChannel1Pulse1.ContextMenu = this.contextMenu1;
            this.upDownChannel1Pulse1.Font = new Font("Courier New", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.upDownChannel1Pulse1.ImeMode = ImeMode.NoControl;
            this.upDownChannel1Pulse1.Location = new Point(0, 24);
            this.upDownChannel1Pulse1.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
            this.upDownChannel1Pulse1.Name = "upDownChannel1Pulse1";
            this.upDownChannel1Pulse1.Size = new Size(32, 22);
            this.upDownChannel1Pulse1.TabIndex = 3;
            this.upDownChannel1Pulse1.TextAlign = HorizontalAlignment.Right;
            this.upDownChannel1Pulse1.ValueChanged += new EventHandler(this.PulseValueChanged);
            this.upDownChannel1Pulse1.Leave += new EventHandler(this.PulseValueChanged);
            // 
            // upDownChannel1Multiplier1
            // 
            this.upDownChannel1Multiplier1.ContextMenu = this.contextMenu1;
            this.upDownChannel1Multiplier1.Font = new Font("Courier New", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.upDownChannel1Multiplier1.Location = new Point(96, 24);
            this.upDownChannel1Multiplier1.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.upDownChannel1Multiplier1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.upDownChannel1Multiplier1.Name = "upDownChannel1Multiplier1";
            this.upDownChannel1Multiplier1.Size = new Size(48, 22);
            this.upDownChannel1Multiplier1.TabIndex = 4;
            this.upDownChannel1Multiplier1.TextAlign = HorizontalAlignment.Right;
            this.upDownChannel1Multiplier1.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.upDownChannel1Multiplier1.ValueChanged += new EventHandler(this.MultiplierValueChanged);
            this.upDownChannel1Multiplier1.Leave += new EventHandler(this.MultiplierValueChanged);
            // 
            // panelChannel1PulsePattern
            // 
            this.panelChannel1PulsePattern.AutoScroll = true;
            this.panelChannel1PulsePattern.BorderStyle = BorderStyle.Fixed3D;
            this.panelChannel1PulsePattern.Controls.Add(this.labelMultiplier);
            this.panelChannel1PulsePattern.Controls.Add(this.labelState);
            this.panelChannel1PulsePattern.Controls.Add(this.labelTime);
            this.panelChannel1PulsePattern.Controls.Add(this.upDownChannel1Time1);
            this.panelChannel1PulsePattern.Controls.Add(this.upDownChannel1Pulse1);
            this.panelChannel1PulsePattern.Controls.Add(this.upDownChannel1Multiplier1);
            this.panelChannel1PulsePattern.Dock = DockStyle.Fill;
            this.panelChannel1PulsePattern.Location = new Point(0, 0);
            this.panelChannel1PulsePattern.Name = "panelChannel1PulsePattern";
            this.panelChannel1PulsePattern.Size = new Size(200, 293);
            this.panelChannel1PulsePattern.TabIndex = 21;
            // 
            // labelMultiplier
            // 
            this.labelMultiplier.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.labelMultiplier.Location = new Point(58, 8);
            this.labelMultiplier.Name = "labelMultiplier";
            this.labelMultiplier.Size = new Size(22, 16);
            this.labelMultiplier.TabIndex = 8;
            this.labelMultiplier.Text = "* n";
            this.labelMultiplier.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // labelState
            // 
            this.labelState.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.labelState.Location = new Point(0, 8);
            this.labelState.Name = "labelState";
            this.labelState.Size = new Size(32, 16);
            this.labelState.TabIndex = 7;
            this.labelState.Text = "0 / 1";
            this.labelState.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // labelTime
            // 
            this.labelTime.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.labelTime.Location = new Point(40, 8);
            this.labelTime.Name = "labelTime";
            this.labelTime.Size = new Size(40, 16);
            this.labelTime.TabIndex = 6;
            this.labelTime.Text = "t (µs)";
            this.labelTime.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // labelChannel1
            // 
            this.labelChannel1.Dock = DockStyle.Top;
            this.labelChannel1.Location = new Point(0, 0);
            this.labelChannel1.Name = "labelChannel1";
            this.labelChannel1.Size = new Size(200, 23);
            this.labelChannel1.TabIndex = 14;
            this.labelChannel1.Text = "Channel 1";
            this.labelChannel1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // groupBoxPulsePattern
            // 
            this.groupBoxPulsePattern.AutoSize = true;
            this.groupBoxPulsePattern.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.groupBoxPulsePattern.Dock = DockStyle.Fill;
            this.groupBoxPulsePattern.Location = new Point(0, 0);
            this.groupBoxPulsePattern.MinimumSize = new Size(240, 10);
            this.groupBoxPulsePattern.Name = "groupBoxPulsePattern";
            this.groupBoxPulsePattern.Padding = new Padding(6);
            this.groupBoxPulsePattern.Size = new Size(800, 356);
            this.groupBoxPulsePattern.TabIndex = 24;
            this.groupBoxPulsePattern.TabStop = false;
            this.groupBoxPulsePattern.Text = "Pulse Patterns";
            this.groupBoxPulsePattern.Enter += new EventHandler(this.groupBoxPulsePattern_Enter);
            // 
            // panelChannel1
            // 
            this.panelChannel1.Controls.Add(this.labelChannel1);
            this.panelChannel1.Controls.Add(this.panelChannel1PulsePattern);
            this.panelChannel1.Controls.Add(this.panelChannel1FreqInfo);
            this.panelChannel1.Dock = DockStyle.Left;
            this.panelChannel1.Location = new Point(3, 16);
            this.panelChannel1.Name = "panelChannel1";
            this.panelChannel1.Size = new Size(200, 341);
            this.panelChannel1.TabIndex = 56;
            // 
            // panelChannel1FreqInfo
            // 
            this.panelChannel1FreqInfo.Controls.Add(this.labelChannel1FLabel);
            this.panelChannel1FreqInfo.Controls.Add(this.labelChannel1TLabel);
            this.panelChannel1FreqInfo.Controls.Add(this.labelChannel1TValue);
            this.panelChannel1FreqInfo.Controls.Add(this.labelChannel1FValue);
            this.panelChannel1FreqInfo.Dock = DockStyle.Bottom;
            this.panelChannel1FreqInfo.Location = new Point(0, 293);
            this.panelChannel1FreqInfo.Name = "panelChannel1FreqInfo";
            this.panelChannel1FreqInfo.Size = new Size(200, 48);
            this.panelChannel1FreqInfo.TabIndex = 22;
            // 
            // labelChannel1FLabel
            // 
            this.labelChannel1FLabel.BackColor = Color.White;
            this.labelChannel1FLabel.BorderStyle = BorderStyle.Fixed3D;
            this.labelChannel1FLabel.Font = new Font("Microsoft Sans Serif", 6.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelChannel1FLabel.Location = new Point(0, 24);
            this.labelChannel1FLabel.Name = "labelChannel1FLabel";
            this.labelChannel1FLabel.Size = new Size(56, 24);
            this.labelChannel1FLabel.TabIndex = 34;
            this.labelChannel1FLabel.Text = "1/T (Hz)";
            this.labelChannel1FLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // labelChannel1TLabel
            // 
            this.labelChannel1TLabel.BackColor = Color.White;
            this.labelChannel1TLabel.BorderStyle = BorderStyle.Fixed3D;
            this.labelChannel1TLabel.Font = new Font("Microsoft Sans Serif", 6.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelChannel1TLabel.Location = new Point(0, 0);
            this.labelChannel1TLabel.Name = "labelChannel1TLabel";
            this.labelChannel1TLabel.Size = new Size(56, 24);
            this.labelChannel1TLabel.TabIndex = 32;
            this.labelChannel1TLabel.Text = "T (µs)";
            this.labelChannel1TLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // labelChannel1TValue
            // 
            this.labelChannel1TValue.BackColor = Color.White;
            this.labelChannel1TValue.BorderStyle = BorderStyle.Fixed3D;
            this.labelChannel1TValue.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelChannel1TValue.Location = new Point(56, 0);
            this.labelChannel1TValue.Name = "labelChannel1TValue";
            this.labelChannel1TValue.RightToLeft = RightToLeft.No;
            this.labelChannel1TValue.Size = new Size(96, 24);
            this.labelChannel1TValue.TabIndex = 33;
            this.labelChannel1TValue.Text = "111.5";
            this.labelChannel1TValue.TextAlign = ContentAlignment.MiddleRight;
            // 
            // labelChannel1FValue
            // 
            this.labelChannel1FValue.BackColor = Color.White;
            this.labelChannel1FValue.BorderStyle = BorderStyle.Fixed3D;
            this.labelChannel1FValue.Font = new Font("Microsoft Sans Serif", 6.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelChannel1FValue.Location = new Point(56, 24);
            this.labelChannel1FValue.Name = "labelChannel1FValue";
            this.labelChannel1FValue.RightToLeft = RightToLeft.No;
            this.labelChannel1FValue.Size = new Size(96, 24);
            this.labelChannel1FValue.TabIndex = 35;
            this.labelChannel1FValue.Text = "8966.6";
            this.labelChannel1FValue.TextAlign = ContentAlignment.MiddleRight;
            // 
            // checkBoxRemoteMode
            // 
            this.checkBoxRemoteMode.AutoSize = true;
            this.checkBoxRemoteMode.Enabled = false;
            this.checkBoxRemoteMode.Location = new Point(71, 58);
            this.checkBoxRemoteMode.Name = "checkBoxRemoteMode";
            this.checkBoxRemoteMode.Size = new Size(93, 17);
            this.checkBoxRemoteMode.TabIndex = 48;
            this.checkBoxRemoteMode.Text = "Remote Mode";
            this.checkBoxRemoteMode.Visible = false;
            this.checkBoxRemoteMode.CheckedChanged += new EventHandler(this.checkBoxRemoteMode_CheckedChanged);
            // 
            // buttonSet
            // 
            this.buttonSet.AutoSize = true;
            this.buttonSet.Cursor = Cursors.Default;
            this.buttonSet.Font = new Font("Microsoft Sans Serif", 13.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.buttonSet.ForeColor = SystemColors.ControlText;
            this.buttonSet.Location = new Point(17, 21);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new Size(100, 34);
            this.buttonSet.TabIndex = 36;
            this.buttonSet.Text = "Set";
            this.buttonSet.Click += new EventHandler(this.buttonSet_Click);
            // 
            // groupBoxSpeed
            // 
            this.groupBoxSpeed.Controls.Add(this.radioButtonSpeedNormal);
            this.groupBoxSpeed.Controls.Add(this.radioButtonSpeedHigh);
            this.groupBoxSpeed.Location = new Point(3, 93);
            this.groupBoxSpeed.MaximumSize = new Size(240, 65);
            this.groupBoxSpeed.MinimumSize = new Size(240, 65);
            this.groupBoxSpeed.Name = "groupBoxSpeed";
            this.groupBoxSpeed.Size = new Size(240, 65);
            this.groupBoxSpeed.TabIndex = 35;
            this.groupBoxSpeed.TabStop = false;
            this.groupBoxSpeed.Text = "Speed Mode";
            // 
            // radioButtonSpeedNormal
            // 
            this.radioButtonSpeedNormal.AutoSize = true;
            this.radioButtonSpeedNormal.Checked = true;
            this.radioButtonSpeedNormal.Location = new Point(38, 28);
            this.radioButtonSpeedNormal.Name = "radioButtonSpeedNormal";
            this.radioButtonSpeedNormal.Size = new Size(58, 17);
            this.radioButtonSpeedNormal.TabIndex = 34;
            this.radioButtonSpeedNormal.TabStop = true;
            this.radioButtonSpeedNormal.Text = "Normal";
            // 
            // radioButtonSpeedHigh
            // 
            this.radioButtonSpeedHigh.AutoSize = true;
            this.radioButtonSpeedHigh.Location = new Point(144, 28);
            this.radioButtonSpeedHigh.Name = "radioButtonSpeedHigh";
            this.radioButtonSpeedHigh.Size = new Size(47, 17);
            this.radioButtonSpeedHigh.TabIndex = 33;
            this.radioButtonSpeedHigh.Text = "High";
            this.radioButtonSpeedHigh.CheckedChanged += new EventHandler(this.radioButtonSpeedHigh_CheckedChanged);
            // 
            // labelHighSpeedRepeatTimeMs
            // 
            this.labelHighSpeedRepeatTimeMs.AutoSize = true;
            this.labelHighSpeedRepeatTimeMs.Dock = DockStyle.Left;
            this.labelHighSpeedRepeatTimeMs.Location = new Point(3, 214);
            this.labelHighSpeedRepeatTimeMs.Name = "labelHighSpeedRepeatTimeMs";
            this.labelHighSpeedRepeatTimeMs.Size = new Size(79, 26);
            this.labelHighSpeedRepeatTimeMs.TabIndex = 39;
            this.labelHighSpeedRepeatTimeMs.Text = "Repeat for (ms)";
            this.labelHighSpeedRepeatTimeMs.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // numericUpDownHighSpeedRepeatForTime
            // 
            this.numericUpDownHighSpeedRepeatForTime.AutoSize = true;
            this.numericUpDownHighSpeedRepeatForTime.DecimalPlaces = 2;
            this.numericUpDownHighSpeedRepeatForTime.Dock = DockStyle.Fill;
            this.numericUpDownHighSpeedRepeatForTime.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            this.numericUpDownHighSpeedRepeatForTime.Location = new Point(126, 217);
            this.numericUpDownHighSpeedRepeatForTime.Margin = new Padding(3, 3, 10, 3);
            this.numericUpDownHighSpeedRepeatForTime.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numericUpDownHighSpeedRepeatForTime.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            this.numericUpDownHighSpeedRepeatForTime.Name = "numericUpDownHighSpeedRepeatForTime";
            this.numericUpDownHighSpeedRepeatForTime.Size = new Size(94, 20);
            this.numericUpDownHighSpeedRepeatForTime.TabIndex = 40;
            this.numericUpDownHighSpeedRepeatForTime.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownHighSpeedRepeatForTime.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownHighSpeedRepeatForTime.Click += new EventHandler(this.numericUpDownHighSpeedRepeatTime_ValueChanged);
            this.numericUpDownHighSpeedRepeatForTime.Leave += new EventHandler(this.numericUpDownHighSpeedRepeatTime_ValueChanged);
            // 
            // labelNormalTriggerFrequency
            // 
            this.labelNormalTriggerFrequency.AutoSize = true;
            this.labelNormalTriggerFrequency.Dock = DockStyle.Left;
            this.labelNormalTriggerFrequency.Location = new Point(3, 110);
            this.labelNormalTriggerFrequency.Name = "labelNormalTriggerFrequency";
            this.labelNormalTriggerFrequency.Size = new Size(79, 26);
            this.labelNormalTriggerFrequency.TabIndex = 26;
            this.labelNormalTriggerFrequency.Text = "Frequency (Hz)";
            this.labelNormalTriggerFrequency.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelTriggerStopAfterReps
            // 
            this.labelTriggerStopAfterReps.AutoSize = true;
            this.labelTriggerStopAfterReps.Dock = DockStyle.Left;
            this.labelTriggerStopAfterReps.Location = new Point(3, 162);
            this.labelTriggerStopAfterReps.Name = "labelTriggerStopAfterReps";
            this.labelTriggerStopAfterReps.Size = new Size(82, 26);
            this.labelTriggerStopAfterReps.TabIndex = 27;
            this.labelTriggerStopAfterReps.Text = "Stop after (reps)";
            this.labelTriggerStopAfterReps.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // numericUpDownStopAfter
            // 
            this.numericUpDownStopAfter.AutoSize = true;
            this.numericUpDownStopAfter.Dock = DockStyle.Fill;
            this.numericUpDownStopAfter.Location = new Point(126, 165);
            this.numericUpDownStopAfter.Margin = new Padding(3, 3, 10, 3);
            this.numericUpDownStopAfter.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownStopAfter.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownStopAfter.Name = "numericUpDownStopAfter";
            this.numericUpDownStopAfter.Size = new Size(94, 20);
            this.numericUpDownStopAfter.TabIndex = 29;
            this.numericUpDownStopAfter.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownStopAfter.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownStopAfter.Click += new EventHandler(this.upDownInternalStopAfter_changed);
            this.numericUpDownStopAfter.Leave += new EventHandler(this.upDownInternalStopAfter_changed);
            // 
            // numericUpDownInternalFrequencyHz
            // 
            this.numericUpDownInternalFrequencyHz.AutoSize = true;
            this.numericUpDownInternalFrequencyHz.Dock = DockStyle.Fill;
            this.numericUpDownInternalFrequencyHz.Location = new Point(126, 113);
            this.numericUpDownInternalFrequencyHz.Margin = new Padding(3, 3, 10, 3);
            this.numericUpDownInternalFrequencyHz.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownInternalFrequencyHz.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownInternalFrequencyHz.Name = "numericUpDownInternalFrequencyHz";
            this.numericUpDownInternalFrequencyHz.Size = new Size(94, 20);
            this.numericUpDownInternalFrequencyHz.TabIndex = 51;
            this.numericUpDownInternalFrequencyHz.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownInternalFrequencyHz.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownInternalFrequencyHz.ValueChanged += new EventHandler(this.numericUpDownInternalFrequency_ValueChanged);
            this.numericUpDownInternalFrequencyHz.Leave += new EventHandler(this.numericUpDownInternalFrequency_ValueChanged);
            // 
            // labelHighSpeedFreqHz
            // 
            this.labelHighSpeedFreqHz.AutoSize = true;
            this.labelHighSpeedFreqHz.Dock = DockStyle.Left;
            this.labelHighSpeedFreqHz.Location = new Point(3, 136);
            this.labelHighSpeedFreqHz.Name = "labelHighSpeedFreqHz";
            this.labelHighSpeedFreqHz.Size = new Size(79, 26);
            this.labelHighSpeedFreqHz.TabIndex = 49;
            this.labelHighSpeedFreqHz.Text = "Frequency (Hz)";
            this.labelHighSpeedFreqHz.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // numericUpDownHighSpeedFreqHz
            // 
            this.numericUpDownHighSpeedFreqHz.AutoSize = true;
            this.numericUpDownHighSpeedFreqHz.Dock = DockStyle.Fill;
            this.numericUpDownHighSpeedFreqHz.ImeMode = ImeMode.NoControl;
            this.numericUpDownHighSpeedFreqHz.Location = new Point(126, 139);
            this.numericUpDownHighSpeedFreqHz.Margin = new Padding(3, 3, 10, 3);
            this.numericUpDownHighSpeedFreqHz.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownHighSpeedFreqHz.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownHighSpeedFreqHz.Name = "numericUpDownHighSpeedFreqHz";
            this.numericUpDownHighSpeedFreqHz.Size = new Size(94, 20);
            this.numericUpDownHighSpeedFreqHz.TabIndex = 47;
            this.numericUpDownHighSpeedFreqHz.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownHighSpeedFreqHz.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numericUpDownHighSpeedFreqHz.ValueChanged += new EventHandler(this.numericUpDownHighspeedFreq_ValueChanged);
            this.numericUpDownHighSpeedFreqHz.Leave += new EventHandler(this.numericUpDownHighspeedFreq_ValueChanged);
            // 
            // numericUpDownTriggerDelayUs
            // 
            this.numericUpDownTriggerDelayUs.AutoSize = true;
            this.numericUpDownTriggerDelayUs.DecimalPlaces = 2;
            this.numericUpDownTriggerDelayUs.Dock = DockStyle.Fill;
            this.numericUpDownTriggerDelayUs.Increment = new decimal(new int[] { 10, 0, 0, 196608 });
            this.numericUpDownTriggerDelayUs.Location = new Point(126, 87);
            this.numericUpDownTriggerDelayUs.Margin = new Padding(3, 3, 10, 3);
            this.numericUpDownTriggerDelayUs.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownTriggerDelayUs.Name = "numericUpDownTriggerDelayUs";
            this.numericUpDownTriggerDelayUs.Size = new Size(94, 20);
            this.numericUpDownTriggerDelayUs.TabIndex = 47;
            this.numericUpDownTriggerDelayUs.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownTriggerDelayUs.Click += new EventHandler(this.UpDownTriggerDelay_changed);
            this.numericUpDownTriggerDelayUs.Leave += new EventHandler(this.UpDownTriggerDelay_changed);
            // 
            // labelTriggerDelayUs
            // 
            this.labelTriggerDelayUs.AutoSize = true;
            this.labelTriggerDelayUs.Dock = DockStyle.Left;
            this.labelTriggerDelayUs.Location = new Point(3, 84);
            this.labelTriggerDelayUs.Name = "labelTriggerDelayUs";
            this.labelTriggerDelayUs.Size = new Size(88, 26);
            this.labelTriggerDelayUs.TabIndex = 46;
            this.labelTriggerDelayUs.Text = "Trigger delay (us)";
            this.labelTriggerDelayUs.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // numericUpDownTriggerExtStopAfter
            // 
            this.numericUpDownTriggerExtStopAfter.AutoSize = true;
            this.numericUpDownTriggerExtStopAfter.Dock = DockStyle.Fill;
            this.numericUpDownTriggerExtStopAfter.Location = new Point(126, 191);
            this.numericUpDownTriggerExtStopAfter.Margin = new Padding(3, 3, 10, 3);
            this.numericUpDownTriggerExtStopAfter.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownTriggerExtStopAfter.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTriggerExtStopAfter.Name = "numericUpDownTriggerExtStopAfter";
            this.numericUpDownTriggerExtStopAfter.Size = new Size(94, 20);
            this.numericUpDownTriggerExtStopAfter.TabIndex = 38;
            this.numericUpDownTriggerExtStopAfter.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownTriggerExtStopAfter.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTriggerExtStopAfter.Click += new EventHandler(this.upDownExternalStopAfter_changed);
            this.numericUpDownTriggerExtStopAfter.Leave += new EventHandler(this.upDownExternalStopAfter_changed);
            // 
            // labelTriggerExternalStopAfterReps
            // 
            this.labelTriggerExternalStopAfterReps.AutoSize = true;
            this.labelTriggerExternalStopAfterReps.Dock = DockStyle.Left;
            this.labelTriggerExternalStopAfterReps.Location = new Point(3, 188);
            this.labelTriggerExternalStopAfterReps.Name = "labelTriggerExternalStopAfterReps";
            this.labelTriggerExternalStopAfterReps.Size = new Size(82, 26);
            this.labelTriggerExternalStopAfterReps.TabIndex = 36;
            this.labelTriggerExternalStopAfterReps.Text = "Stop after (reps)";
            this.labelTriggerExternalStopAfterReps.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // groupBoxVoltages
            // 
            this.groupBoxVoltages.Controls.Add(this.numericUpDownVoltage4);
            this.groupBoxVoltages.Controls.Add(this.numericUpDownVoltage3);
            this.groupBoxVoltages.Controls.Add(this.numericUpDownVoltage2);
            this.groupBoxVoltages.Controls.Add(this.numericUpDownVoltage1);
            this.groupBoxVoltages.Location = new Point(3, 446);
            this.groupBoxVoltages.MinimumSize = new Size(240, 52);
            this.groupBoxVoltages.Name = "groupBoxVoltages";
            this.groupBoxVoltages.Size = new Size(240, 52);
            this.groupBoxVoltages.TabIndex = 39;
            this.groupBoxVoltages.TabStop = false;
            this.groupBoxVoltages.Text = "Laser Power (Smart only)";
            // 
            // numericUpDownVoltage4
            // 
            this.numericUpDownVoltage4.Anchor = AnchorStyles.None;
            this.numericUpDownVoltage4.AutoSize = true;
            this.numericUpDownVoltage4.Location = new Point(168, 19);
            this.numericUpDownVoltage4.Name = "numericUpDownVoltage4";
            this.numericUpDownVoltage4.Size = new Size(44, 20);
            this.numericUpDownVoltage4.TabIndex = 9;
            this.numericUpDownVoltage4.Tag = "\"Voltage4\"";
            this.numericUpDownVoltage4.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownVoltage4.ValueChanged += new EventHandler(this.numericUpDownVoltage4_ValueChanged);
            this.numericUpDownVoltage4.Leave += new EventHandler(this.numericUpDownVoltage4_ValueChanged);
            // 
            // numericUpDownVoltage3
            // 
            this.numericUpDownVoltage3.Anchor = AnchorStyles.None;
            this.numericUpDownVoltage3.AutoSize = true;
            this.numericUpDownVoltage3.Location = new Point(118, 19);
            this.numericUpDownVoltage3.Name = "numericUpDownVoltage3";
            this.numericUpDownVoltage3.Size = new Size(44, 20);
            this.numericUpDownVoltage3.TabIndex = 6;
            this.numericUpDownVoltage3.Tag = "\"Voltage3\"";
            this.numericUpDownVoltage3.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownVoltage3.ValueChanged += new EventHandler(this.numericUpDownVoltage3_ValueChanged);
            this.numericUpDownVoltage3.Leave += new EventHandler(this.numericUpDownVoltage3_ValueChanged);
            // 
            // numericUpDownVoltage2
            // 
            this.numericUpDownVoltage2.Anchor = AnchorStyles.None;
            this.numericUpDownVoltage2.AutoSize = true;
            this.numericUpDownVoltage2.Location = new Point(68, 19);
            this.numericUpDownVoltage2.Name = "numericUpDownVoltage2";
            this.numericUpDownVoltage2.Size = new Size(44, 20);
            this.numericUpDownVoltage2.TabIndex = 3;
            this.numericUpDownVoltage2.Tag = "\"Voltage2\"";
            this.numericUpDownVoltage2.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownVoltage2.ValueChanged += new EventHandler(this.numericUpDownVoltage2_ValueChanged);
            this.numericUpDownVoltage2.Leave += new EventHandler(this.numericUpDownVoltage2_ValueChanged);
            // 
            // numericUpDownVoltage1
            // 
            this.numericUpDownVoltage1.Anchor = AnchorStyles.None;
            this.numericUpDownVoltage1.AutoSize = true;
            this.numericUpDownVoltage1.Location = new Point(19, 19);
            this.numericUpDownVoltage1.Name = "numericUpDownVoltage1";
            this.numericUpDownVoltage1.Size = new Size(44, 20);
            this.numericUpDownVoltage1.TabIndex = 0;
            this.numericUpDownVoltage1.Tag = "\"Voltage1\"";
            this.numericUpDownVoltage1.TextAlign = HorizontalAlignment.Right;
            this.numericUpDownVoltage1.ValueChanged += new EventHandler(this.numericUpDownVoltage1_ValueChanged);
            this.numericUpDownVoltage1.Leave += new EventHandler(this.numericUpDownVoltage1_ValueChanged);
            // 
            // panelPulsePattern
            // 
            this.panelPulsePattern.Controls.Add(this.groupBoxPulsePattern);
            this.panelPulsePattern.Location = new Point(3, 504);
            this.panelPulsePattern.MinimumSize = new Size(240, 10);
            this.panelPulsePattern.Name = "panelPulsePattern";
            this.panelPulsePattern.Size = new Size(800, 356);
            this.panelPulsePattern.TabIndex = 37;
            // 
            // panelBackground
            // 
            this.panelBackground.AutoSize = true;
            this.panelBackground.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panelBackground.BackColor = SystemColors.Control;
            this.panelBackground.Controls.Add(this.tableMainLayout);
            this.panelBackground.Location = new Point(0, 0);
            this.panelBackground.Name = "panelBackground";
            this.panelBackground.Size = new Size(809, 866);
            this.panelBackground.TabIndex = 39;
            // 
            // tableMainLayout
            // 
            this.tableMainLayout.AutoSize = true;
            this.tableMainLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableMainLayout.BackColor = SystemColors.Control;
            this.tableMainLayout.ColumnCount = 1;
            this.tableMainLayout.ColumnStyles.Add(new ColumnStyle());
            this.tableMainLayout.Controls.Add(this.groupBoxGenControls, 0, 0);
            this.tableMainLayout.Controls.Add(this.groupBoxSpeed, 0, 1);
            this.tableMainLayout.Controls.Add(this.groupBoxVoltages, 0, 3);
            this.tableMainLayout.Controls.Add(this.panelPulsePattern, 0, 4);
            this.tableMainLayout.Controls.Add(this.groupBoxTrigSync, 0, 2);
            this.tableMainLayout.Location = new Point(0, 0);
            this.tableMainLayout.Name = "tableMainLayout";
            this.tableMainLayout.RowCount = 5;
            this.tableMainLayout.RowStyles.Add(new RowStyle());
            this.tableMainLayout.RowStyles.Add(new RowStyle());
            this.tableMainLayout.RowStyles.Add(new RowStyle());
            this.tableMainLayout.RowStyles.Add(new RowStyle());
            this.tableMainLayout.RowStyles.Add(new RowStyle());
            this.tableMainLayout.Size = new Size(806, 863);
            this.tableMainLayout.TabIndex = 0;
            // 
            // groupBoxGenControls
            // 
            this.groupBoxGenControls.Controls.Add(this.buttonSet);
            this.groupBoxGenControls.Controls.Add(this.checkBoxRemoteMode);
            this.groupBoxGenControls.Controls.Add(this.buttonGenerate);
            this.groupBoxGenControls.Location = new Point(3, 3);
            this.groupBoxGenControls.MaximumSize = new Size(240, 200);
            this.groupBoxGenControls.MinimumSize = new Size(240, 65);
            this.groupBoxGenControls.Name = "groupBoxGenControls";
            this.groupBoxGenControls.Size = new Size(240, 84);
            this.groupBoxGenControls.TabIndex = 0;
            this.groupBoxGenControls.TabStop = false;
            this.groupBoxGenControls.Text = "Generate Controls";
            // 
            // groupBoxTrigSync
            // 
            this.groupBoxTrigSync.AutoSize = true;
            this.groupBoxTrigSync.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.groupBoxTrigSync.Controls.Add(this.tableLayoutTrigSync);
            this.groupBoxTrigSync.Location = new Point(3, 164);
            this.groupBoxTrigSync.Margin = new Padding(3, 3, 3, 0);
            this.groupBoxTrigSync.MaximumSize = new Size(240, 640);
            this.groupBoxTrigSync.MinimumSize = new Size(240, 0);
            this.groupBoxTrigSync.Name = "groupBoxTrigSync";
            this.groupBoxTrigSync.Padding = new Padding(3, 3, 3, 0);
            this.groupBoxTrigSync.Size = new Size(240, 279);
            this.groupBoxTrigSync.TabIndex = 40;
            this.groupBoxTrigSync.TabStop = false;
            this.groupBoxTrigSync.Text = "Trig/Sync Settings";
            // 
            // tableLayoutTrigSync
            // 
            this.tableLayoutTrigSync.AutoSize = true;
            this.tableLayoutTrigSync.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutTrigSync.BackColor = SystemColors.Control;
            this.tableLayoutTrigSync.ColumnCount = 2;
            this.tableLayoutTrigSync.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 53.64726F));
            this.tableLayoutTrigSync.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 46.35274F));
            this.tableLayoutTrigSync.Controls.Add(this.labelHighSpeedFreqHz, 0, 5);
            this.tableLayoutTrigSync.Controls.Add(this.numericUpDownInternalFrequencyHz, 1, 4);
            this.tableLayoutTrigSync.Controls.Add(this.numericUpDownTriggerExtStopAfter, 1, 7);
            this.tableLayoutTrigSync.Controls.Add(this.labelTriggerStopAfterReps, 0, 6);
            this.tableLayoutTrigSync.Controls.Add(this.numericUpDownHighSpeedRepeatForTime, 1, 8);
            this.tableLayoutTrigSync.Controls.Add(this.labelTriggerExternalStopAfterReps, 0, 7);
            this.tableLayoutTrigSync.Controls.Add(this.numericUpDownStopAfter, 1, 6);
            this.tableLayoutTrigSync.Controls.Add(this.labelHighSpeedRepeatTimeMs, 0, 8);
            this.tableLayoutTrigSync.Controls.Add(this.numericUpDownHighSpeedFreqHz, 1, 5);
            this.tableLayoutTrigSync.Controls.Add(this.panelRepeatOptions, 0, 2);
            this.tableLayoutTrigSync.Controls.Add(this.labelTriggerDelayUs, 0, 3);
            this.tableLayoutTrigSync.Controls.Add(this.labelSelectedTrigger, 0, 0);
            this.tableLayoutTrigSync.Controls.Add(this.panelEdgeOptions, 0, 1);
            this.tableLayoutTrigSync.Controls.Add(this.labelNormalTriggerFrequency, 0, 4);
            this.tableLayoutTrigSync.Controls.Add(this.numericUpDownTriggerDelayUs, 1, 3);
            this.tableLayoutTrigSync.Location = new Point(6, 23);
            this.tableLayoutTrigSync.MaximumSize = new Size(230, 0);
            this.tableLayoutTrigSync.MinimumSize = new Size(230, 0);
            this.tableLayoutTrigSync.Name = "tableLayoutTrigSync";
            this.tableLayoutTrigSync.RowCount = 9;
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            this.tableLayoutTrigSync.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            this.tableLayoutTrigSync.Size = new Size(230, 240);
            this.tableLayoutTrigSync.TabIndex = 0;
            // 
            // panelRepeatOptions
            // 
            this.panelRepeatOptions.AutoSize = true;
            this.panelRepeatOptions.BackColor = SystemColors.Control;
            this.tableLayoutTrigSync.SetColumnSpan(this.panelRepeatOptions, 2);
            this.panelRepeatOptions.Controls.Add(this.radioButtonStopAfter);
            this.panelRepeatOptions.Controls.Add(this.radioButtonRepeatContinuous);
            this.panelRepeatOptions.Dock = DockStyle.Fill;
            this.panelRepeatOptions.Location = new Point(0, 56);
            this.panelRepeatOptions.Margin = new Padding(0);
            this.panelRepeatOptions.Name = "panelRepeatOptions";
            this.panelRepeatOptions.Size = new Size(230, 28);
            this.panelRepeatOptions.TabIndex = 2;
            // 
            // radioButtonStopAfter
            // 
            this.radioButtonStopAfter.AutoSize = true;
            this.radioButtonStopAfter.Checked = true;
            this.radioButtonStopAfter.Location = new Point(138, 6);
            this.radioButtonStopAfter.Name = "radioButtonStopAfter";
            this.radioButtonStopAfter.Size = new Size(71, 17);
            this.radioButtonStopAfter.TabIndex = 3;
            this.radioButtonStopAfter.TabStop = true;
            this.radioButtonStopAfter.Text = "Stop after";
            this.radioButtonStopAfter.UseVisualStyleBackColor = true;
            // 
            // radioButtonRepeatContinuous
            // 
            this.radioButtonRepeatContinuous.AutoSize = true;
            this.radioButtonRepeatContinuous.Location = new Point(32, 6);
            this.radioButtonRepeatContinuous.Name = "radioButtonRepeatContinuous";
            this.radioButtonRepeatContinuous.Size = new Size(78, 17);
            this.radioButtonRepeatContinuous.TabIndex = 2;
            this.radioButtonRepeatContinuous.Text = "Continuous";
            this.radioButtonRepeatContinuous.UseVisualStyleBackColor = true;
            this.radioButtonRepeatContinuous.CheckedChanged += new EventHandler(this.radioButtonRepeatContinuous_CheckedChanged);
            // 
            // labelSelectedTrigger
            // 
            this.labelSelectedTrigger.AutoSize = true;
            this.tableLayoutTrigSync.SetColumnSpan(this.labelSelectedTrigger, 2);
            this.labelSelectedTrigger.Dock = DockStyle.Left;
            this.labelSelectedTrigger.Location = new Point(3, 0);
            this.labelSelectedTrigger.Name = "labelSelectedTrigger";
            this.labelSelectedTrigger.Size = new Size(88, 28);
            this.labelSelectedTrigger.TabIndex = 0;
            this.labelSelectedTrigger.Text = "TRIGGER option";
            this.labelSelectedTrigger.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panelEdgeOptions
            // 
            this.panelEdgeOptions.AutoSize = true;
            this.panelEdgeOptions.BackColor = SystemColors.Control;
            this.tableLayoutTrigSync.SetColumnSpan(this.panelEdgeOptions, 2);
            this.panelEdgeOptions.Controls.Add(this.radioButtonEdgeFalling);
            this.panelEdgeOptions.Controls.Add(this.radioButtonEdgeRising);
            this.panelEdgeOptions.Dock = DockStyle.Fill;
            this.panelEdgeOptions.Location = new Point(0, 28);
            this.panelEdgeOptions.Margin = new Padding(0);
            this.panelEdgeOptions.Name = "panelEdgeOptions";
            this.panelEdgeOptions.Size = new Size(230, 28);
            this.panelEdgeOptions.TabIndex = 1;
            // 
            // radioButtonEdgeFalling
            // 
            this.radioButtonEdgeFalling.AutoSize = true;
            this.radioButtonEdgeFalling.Location = new Point(138, 6);
            this.radioButtonEdgeFalling.Name = "radioButtonEdgeFalling";
            this.radioButtonEdgeFalling.Size = new Size(82, 17);
            this.radioButtonEdgeFalling.TabIndex = 1;
            this.radioButtonEdgeFalling.Text = "Falling edge";
            this.radioButtonEdgeFalling.UseVisualStyleBackColor = true;
            // 
            // radioButtonEdgeRising
            // 
            this.radioButtonEdgeRising.AutoSize = true;
            this.radioButtonEdgeRising.Checked = true;
            this.radioButtonEdgeRising.Location = new Point(32, 6);
            this.radioButtonEdgeRising.Name = "radioButtonEdgeRising";
            this.radioButtonEdgeRising.Size = new Size(81, 17);
            this.radioButtonEdgeRising.TabIndex = 0;
            this.radioButtonEdgeRising.TabStop = true;
            this.radioButtonEdgeRising.Text = "Rising edge";
            this.radioButtonEdgeRising.UseVisualStyleBackColor = true;
            this.radioButtonEdgeRising.CheckedChanged += new EventHandler(this.radioButtonEdgeRising_CheckedChanged);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.toolStripStatusMessage, this.toolStripProgressLaserCooling });
            this.statusStrip.Location = new Point(0, 866);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new Size(809, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 40;
            this.statusStrip.Text = "statusStrip";
            // 
            // toolStripStatusMessage
            // 
            this.toolStripStatusMessage.AutoSize = false;
            this.toolStripStatusMessage.Font = new Font("Segoe UI", 9F);
            this.toolStripStatusMessage.ForeColor = SystemColors.ControlText;
            this.toolStripStatusMessage.Name = "toolStripStatusMessage";
            this.toolStripStatusMessage.Size = new Size(200, 17);
            this.toolStripStatusMessage.Text = "Ready";
            this.toolStripStatusMessage.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressLaserCooling
            // 
            this.toolStripProgressLaserCooling.Name = "toolStripProgressLaserCooling";
            this.toolStripProgressLaserCooling.Size = new Size(40, 16);
            this.toolStripProgressLaserCooling.Step = 1;
            this.toolStripProgressLaserCooling.Style = ProgressBarStyle.Continuous;
            this.toolStripProgressLaserCooling.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(230, 272);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.panelBackground);
            this.DoubleBuffered = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.MinimumSize = new Size(246, 128);
            this.Name = "Form1";
            this.Text = "CAVILUX Control 5.1";
            this.FormClosing += new FormClosingEventHandler(this.onClosing);
            this.Shown += new EventHandler(this.Form1_Shown);
            this.Resize += new EventHandler(this.Form1_Resize);
            ((ISupportInitialize)(this.upDownChannel1Time1)).EndInit();
            ((ISupportInitialize)(this.upDownChannel1Pulse1)).EndInit();
            ((ISupportInitialize)(this.upDownChannel1Multiplier1)).EndInit();
            this.panelChannel1PulsePattern.ResumeLayout(false);
            this.panelChannel1.ResumeLayout(false);
            this.panelChannel1FreqInfo.ResumeLayout(false);
            this.groupBoxSpeed.ResumeLayout(false);
            this.groupBoxSpeed.PerformLayout();
            ((ISupportInitialize)(this.numericUpDownHighSpeedRepeatForTime)).EndInit();
            ((ISupportInitialize)(this.numericUpDownStopAfter)).EndInit();
            ((ISupportInitialize)(this.numericUpDownInternalFrequencyHz)).EndInit();
            ((ISupportInitialize)(this.numericUpDownHighSpeedFreqHz)).EndInit();
            ((ISupportInitialize)(this.numericUpDownTriggerDelayUs)).EndInit();
            ((ISupportInitialize)(this.numericUpDownTriggerExtStopAfter)).EndInit();
            this.groupBoxVoltages.ResumeLayout(false);
            this.groupBoxVoltages.PerformLayout();
            ((ISupportInitialize)(this.numericUpDownVoltage4)).EndInit();
            ((ISupportInitialize)(this.numericUpDownVoltage3)).EndInit();
            ((ISupportInitialize)(this.numericUpDownVoltage2)).EndInit();
            ((ISupportInitialize)(this.numericUpDownVoltage1)).EndInit();
            this.panelPulsePattern.ResumeLayout(false);
            this.panelPulsePattern.PerformLayout();
            this.panelBackground.ResumeLayout(false);
            this.panelBackground.PerformLayout();
            this.tableMainLayout.ResumeLayout(false);
            this.tableMainLayout.PerformLayout();
            this.groupBoxGenControls.ResumeLayout(false);
            this.groupBoxGenControls.PerformLayout();
            this.groupBoxTrigSync.ResumeLayout(false);
            this.groupBoxTrigSync.PerformLayout();
            this.tableLayoutTrigSync.ResumeLayout(false);
            this.tableLayoutTrigSync.PerformLayout();
            this.panelRepeatOptions.ResumeLayout(false);
            this.panelRepeatOptions.PerformLayout();
            this.panelEdgeOptions.ResumeLayout(false);
            this.panelEdgeOptions.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
