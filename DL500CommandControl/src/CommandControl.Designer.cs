namespace DL500.CommandControl
{
	partial class CommandControl
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommandControl));
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.PanelPanel = new System.Windows.Forms.Panel();
			this.systemFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
			this.TimePanel = new System.Windows.Forms.Panel();
			this.dateTime = new System.Windows.Forms.Label();
			this.dateTimeTextBox = new System.Windows.Forms.TextBox();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.servicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.loginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripMenuItemLoginOK = new System.Windows.Forms.ToolStripMenuItem();
			this.enginneerResetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.accessCodeTextBox = new System.Windows.Forms.ToolStripTextBox();
			this.engResetTextBox = new System.Windows.Forms.ToolStripTextBox();
			this.engResetMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.diagnosticToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.testOutputsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.wirelessSensorsTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setupMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panel2 = new System.Windows.Forms.Panel();
			this.splitContainer3 = new System.Windows.Forms.SplitContainer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.deviceComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.filterMethod = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
			this.fromTextBox = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
			this.toTextBox = new System.Windows.Forms.ToolStripTextBox();
			this.startFiltrtingBtn = new System.Windows.Forms.ToolStripButton();
			this.areaMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmiSet = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiPartset = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiPartset1 = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiPartset2 = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiUnset = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiWalkTest = new System.Windows.Forms.ToolStripMenuItem();
			this.confirmAlarmsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.setupToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.pendingAlarmsPopUp = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmiConfirmAlarms = new System.Windows.Forms.ToolStripMenuItem();
			this.zoneMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.isolateZoneMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.unisolateZoneMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.inhibitZoneMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uninhibitZoneMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.setupToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.logMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.removeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panelTimeRefresh = new System.Windows.Forms.Timer(this.components);
			this.deviceMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.isolateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.unisolateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.setupToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.outputMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.activeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activeRemoteOutputToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deactiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deactiveRemoteOutputToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.scheduleActiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.scheduleDeactiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.setupToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.pccMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.activeToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.deactiveToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.setupToolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
			this.setupMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.setupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.userMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.startSMSControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stopSMSControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.startSMSReportingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stopSMSReportingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stopUntilNextSystemSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.setupToolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
			this.centralStationMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.cantralStationTestCallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.centralStationSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.PanelPanel.SuspendLayout();
			this.TimePanel.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			this.panel1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.areaMenuStrip.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.pendingAlarmsPopUp.SuspendLayout();
			this.zoneMenuStrip.SuspendLayout();
			this.logMenuStrip.SuspendLayout();
			this.deviceMenuStrip.SuspendLayout();
			this.outputMenuStrip.SuspendLayout();
			this.pccMenuStrip.SuspendLayout();
			this.setupMenuStrip.SuspendLayout();
			this.userMenuStrip.SuspendLayout();
			this.centralStationMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer2
			// 
			resources.ApplyResources(this.splitContainer2, "splitContainer2");
			this.splitContainer2.Name = "splitContainer2";
			// 
			// splitContainer2.Panel1
			// 
			resources.ApplyResources(this.splitContainer2.Panel1, "splitContainer2.Panel1");
			this.splitContainer2.Panel1.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.splitContainer2.Panel1.Controls.Add(this.PanelPanel);
			this.splitContainer2.Panel1.Controls.Add(this.TimePanel);
			this.splitContainer2.Panel1.Controls.Add(this.menuStrip1);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.panel2);
			this.splitContainer2.Panel2.Controls.Add(this.panel1);
			// 
			// PanelPanel
			// 
			resources.ApplyResources(this.PanelPanel, "PanelPanel");
			this.PanelPanel.Controls.Add(this.systemFlowLayout);
			this.PanelPanel.Name = "PanelPanel";
			// 
			// systemFlowLayout
			// 
			resources.ApplyResources(this.systemFlowLayout, "systemFlowLayout");
			this.systemFlowLayout.BackColor = System.Drawing.SystemColors.Window;
			this.systemFlowLayout.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.systemFlowLayout.Name = "systemFlowLayout";
			// 
			// TimePanel
			// 
			this.TimePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TimePanel.Controls.Add(this.dateTime);
			this.TimePanel.Controls.Add(this.dateTimeTextBox);
			resources.ApplyResources(this.TimePanel, "TimePanel");
			this.TimePanel.Name = "TimePanel";
			// 
			// dateTime
			// 
			resources.ApplyResources(this.dateTime, "dateTime");
			this.dateTime.Name = "dateTime";
			// 
			// dateTimeTextBox
			// 
			this.dateTimeTextBox.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.dateTimeTextBox, "dateTimeTextBox");
			this.dateTimeTextBox.Name = "dateTimeTextBox";
			this.dateTimeTextBox.ReadOnly = true;
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.servicesToolStripMenuItem,
			this.diagnosticToolStripMenuItem,
			this.setupMenuItem});
			resources.ApplyResources(this.menuStrip1, "menuStrip1");
			this.menuStrip1.Name = "menuStrip1";
			// 
			// servicesToolStripMenuItem
			// 
			this.servicesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.loginToolStripMenuItem,
			this.enginneerResetToolStripMenuItem,
			this.setTimeToolStripMenuItem});
			this.servicesToolStripMenuItem.Name = "servicesToolStripMenuItem";
			resources.ApplyResources(this.servicesToolStripMenuItem, "servicesToolStripMenuItem");
			// 
			// loginToolStripMenuItem
			// 
			this.loginToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripTextBox1,
			this.toolStripMenuItemLoginOK});
			this.loginToolStripMenuItem.Name = "loginToolStripMenuItem";
			resources.ApplyResources(this.loginToolStripMenuItem, "loginToolStripMenuItem");
			// 
			// toolStripTextBox1
			// 
			this.toolStripTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.toolStripTextBox1, "toolStripTextBox1");
			this.toolStripTextBox1.Name = "toolStripTextBox1";
			this.toolStripTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.toolStripTextBox1_KeyPress);
			// 
			// toolStripMenuItemLoginOK
			// 
			this.toolStripMenuItemLoginOK.Name = "toolStripMenuItemLoginOK";
			resources.ApplyResources(this.toolStripMenuItemLoginOK, "toolStripMenuItemLoginOK");
			this.toolStripMenuItemLoginOK.Click += new System.EventHandler(this.toolStripMenuItemLoginOK_Click);
			// 
			// enginneerResetToolStripMenuItem
			// 
			this.enginneerResetToolStripMenuItem.BackColor = System.Drawing.SystemColors.Control;
			this.enginneerResetToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.accessCodeTextBox,
			this.engResetTextBox,
			this.engResetMenuItem});
			this.enginneerResetToolStripMenuItem.Name = "enginneerResetToolStripMenuItem";
			resources.ApplyResources(this.enginneerResetToolStripMenuItem, "enginneerResetToolStripMenuItem");
			this.enginneerResetToolStripMenuItem.DropDownOpening += new System.EventHandler(this.enginneerResetToolStripMenuItem_DropDownOpening);
			// 
			// accessCodeTextBox
			// 
			this.accessCodeTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.accessCodeTextBox.Name = "accessCodeTextBox";
			this.accessCodeTextBox.ReadOnly = true;
			resources.ApplyResources(this.accessCodeTextBox, "accessCodeTextBox");
			// 
			// engResetTextBox
			// 
			this.engResetTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.engResetTextBox.Name = "engResetTextBox";
			resources.ApplyResources(this.engResetTextBox, "engResetTextBox");
			this.engResetTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.engResetTextBox_KeyPress);
			// 
			// engResetMenuItem
			// 
			this.engResetMenuItem.Name = "engResetMenuItem";
			resources.ApplyResources(this.engResetMenuItem, "engResetMenuItem");
			this.engResetMenuItem.Click += new System.EventHandler(this.engResetMenuItem_Click);
			// 
			// setTimeToolStripMenuItem
			// 
			this.setTimeToolStripMenuItem.Name = "setTimeToolStripMenuItem";
			resources.ApplyResources(this.setTimeToolStripMenuItem, "setTimeToolStripMenuItem");
			this.setTimeToolStripMenuItem.DropDownOpening += new System.EventHandler(this.setTimeToolStripMenuItem_DropDownOpening);
			// 
			// diagnosticToolStripMenuItem
			// 
			this.diagnosticToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.testOutputsToolStripMenuItem,
			this.wirelessSensorsTestToolStripMenuItem});
			this.diagnosticToolStripMenuItem.Name = "diagnosticToolStripMenuItem";
			resources.ApplyResources(this.diagnosticToolStripMenuItem, "diagnosticToolStripMenuItem");
			// 
			// testOutputsToolStripMenuItem
			// 
			this.testOutputsToolStripMenuItem.Name = "testOutputsToolStripMenuItem";
			resources.ApplyResources(this.testOutputsToolStripMenuItem, "testOutputsToolStripMenuItem");
			this.testOutputsToolStripMenuItem.Click += new System.EventHandler(this.testOutputsToolStripMenuItem_Click);
			// 
			// wirelessSensorsTestToolStripMenuItem
			// 
			this.wirelessSensorsTestToolStripMenuItem.Name = "wirelessSensorsTestToolStripMenuItem";
			resources.ApplyResources(this.wirelessSensorsTestToolStripMenuItem, "wirelessSensorsTestToolStripMenuItem");
			this.wirelessSensorsTestToolStripMenuItem.Click += new System.EventHandler(this.wirelessSensorsTestToolStripMenuItem_Click);
			// 
			// setupMenuItem
			// 
			this.setupMenuItem.Name = "setupMenuItem";
			resources.ApplyResources(this.setupMenuItem, "setupMenuItem");
			this.setupMenuItem.Click += new System.EventHandler(this.setupMenuItem_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.splitContainer3);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// splitContainer3
			// 
			resources.ApplyResources(this.splitContainer3, "splitContainer3");
			this.splitContainer3.Name = "splitContainer3";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.toolStrip1);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// toolStrip1
			// 
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripLabel1,
			this.deviceComboBox,
			this.filterMethod,
			this.toolStripLabel2,
			this.fromTextBox,
			this.toolStripLabel3,
			this.toTextBox,
			this.startFiltrtingBtn});
			this.toolStrip1.Name = "toolStrip1";
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
			// 
			// deviceComboBox
			// 
			this.deviceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.deviceComboBox.Name = "deviceComboBox";
			resources.ApplyResources(this.deviceComboBox, "deviceComboBox");
			this.deviceComboBox.SelectedIndexChanged += new System.EventHandler(this.deviceComboBox_SelectedIndexChanged);
			// 
			// filterMethod
			// 
			this.filterMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.filterMethod.Name = "filterMethod";
			resources.ApplyResources(this.filterMethod, "filterMethod");
			this.filterMethod.SelectedIndexChanged += new System.EventHandler(this.filterMethod_SelectedIndexChanged);
			// 
			// toolStripLabel2
			// 
			this.toolStripLabel2.Name = "toolStripLabel2";
			resources.ApplyResources(this.toolStripLabel2, "toolStripLabel2");
			// 
			// fromTextBox
			// 
			resources.ApplyResources(this.fromTextBox, "fromTextBox");
			this.fromTextBox.Name = "fromTextBox";
			this.fromTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.fromTextBox_KeyPress);
			// 
			// toolStripLabel3
			// 
			this.toolStripLabel3.Name = "toolStripLabel3";
			resources.ApplyResources(this.toolStripLabel3, "toolStripLabel3");
			// 
			// toTextBox
			// 
			resources.ApplyResources(this.toTextBox, "toTextBox");
			this.toTextBox.Name = "toTextBox";
			this.toTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.fromTextBox_KeyPress);
			// 
			// startFiltrtingBtn
			// 
			this.startFiltrtingBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.startFiltrtingBtn, "startFiltrtingBtn");
			this.startFiltrtingBtn.Name = "startFiltrtingBtn";
			this.startFiltrtingBtn.Click += new System.EventHandler(this.stratFiltrting_Click);
			// 
			// areaMenuStrip
			// 
			this.areaMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsmiSet,
			this.tsmiPartset,
			this.tsmiPartset1,
			this.tsmiPartset2,
			this.tsmiUnset,
			this.tsmiWalkTest,
			this.confirmAlarmsToolStripMenuItem,
			this.toolStripSeparator2,
			this.setupToolStripMenuItem1});
			this.areaMenuStrip.Name = "areaMenuStrip";
			resources.ApplyResources(this.areaMenuStrip, "areaMenuStrip");
			this.areaMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.areaMenuStrip_Opening);
			// 
			// tsmiSet
			// 
			this.tsmiSet.Name = "tsmiSet";
			resources.ApplyResources(this.tsmiSet, "tsmiSet");
			this.tsmiSet.Click += new System.EventHandler(this.tsmiSet_Click);
			// 
			// tsmiPartset
			// 
			this.tsmiPartset.Name = "tsmiPartset";
			resources.ApplyResources(this.tsmiPartset, "tsmiPartset");
			this.tsmiPartset.Click += new System.EventHandler(this.tsmiPartset_Click);
			// 
			// tsmiPartset1
			// 
			this.tsmiPartset1.Name = "tsmiPartset1";
			resources.ApplyResources(this.tsmiPartset1, "tsmiPartset1");
			this.tsmiPartset1.Click += new System.EventHandler(this.tsmiPartset_Click);
			// 
			// tsmiPartset2
			// 
			this.tsmiPartset2.Name = "tsmiPartset2";
			resources.ApplyResources(this.tsmiPartset2, "tsmiPartset2");
			this.tsmiPartset2.Click += new System.EventHandler(this.tsmiPartset2_Click);
			// 
			// tsmiUnset
			// 
			this.tsmiUnset.Name = "tsmiUnset";
			resources.ApplyResources(this.tsmiUnset, "tsmiUnset");
			this.tsmiUnset.Click += new System.EventHandler(this.tsmiUnset_Click);
			// 
			// tsmiWalkTest
			// 
			this.tsmiWalkTest.Name = "tsmiWalkTest";
			resources.ApplyResources(this.tsmiWalkTest, "tsmiWalkTest");
			this.tsmiWalkTest.Click += new System.EventHandler(this.tsmiWalkTest_Click);
			// 
			// confirmAlarmsToolStripMenuItem
			// 
			this.confirmAlarmsToolStripMenuItem.Name = "confirmAlarmsToolStripMenuItem";
			resources.ApplyResources(this.confirmAlarmsToolStripMenuItem, "confirmAlarmsToolStripMenuItem");
			this.confirmAlarmsToolStripMenuItem.Click += new System.EventHandler(this.confirmAlarmsToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// setupToolStripMenuItem1
			// 
			this.setupToolStripMenuItem1.Name = "setupToolStripMenuItem1";
			resources.ApplyResources(this.setupToolStripMenuItem1, "setupToolStripMenuItem1");
			this.setupToolStripMenuItem1.Tag = "0";
			this.setupToolStripMenuItem1.Click += new System.EventHandler(this.setupToolStripMenuItem1_Click);
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.splitContainer1.Panel2Collapsed = true;
			// 
			// pendingAlarmsPopUp
			// 
			this.pendingAlarmsPopUp.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsmiConfirmAlarms});
			this.pendingAlarmsPopUp.Name = "contextMenuStrip1";
			resources.ApplyResources(this.pendingAlarmsPopUp, "pendingAlarmsPopUp");
			// 
			// tsmiConfirmAlarms
			// 
			this.tsmiConfirmAlarms.Name = "tsmiConfirmAlarms";
			resources.ApplyResources(this.tsmiConfirmAlarms, "tsmiConfirmAlarms");
			// 
			// zoneMenuStrip
			// 
			this.zoneMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.isolateZoneMenuItem,
			this.unisolateZoneMenuItem,
			this.inhibitZoneMenuItem,
			this.uninhibitZoneMenuItem,
			this.toolStripSeparator3,
			this.setupToolStripMenuItem2});
			this.zoneMenuStrip.Name = "zoneMenuStrip";
			resources.ApplyResources(this.zoneMenuStrip, "zoneMenuStrip");
			this.zoneMenuStrip.Tag = "0";
			this.zoneMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.zoneMenuStrip_Opening);
			// 
			// isolateZoneMenuItem
			// 
			this.isolateZoneMenuItem.Name = "isolateZoneMenuItem";
			resources.ApplyResources(this.isolateZoneMenuItem, "isolateZoneMenuItem");
			this.isolateZoneMenuItem.Click += new System.EventHandler(this.isolateZoneMenuItem_Click);
			// 
			// unisolateZoneMenuItem
			// 
			this.unisolateZoneMenuItem.Name = "unisolateZoneMenuItem";
			resources.ApplyResources(this.unisolateZoneMenuItem, "unisolateZoneMenuItem");
			this.unisolateZoneMenuItem.Click += new System.EventHandler(this.unisolateZoneMenuItem_Click);
			// 
			// inhibitZoneMenuItem
			// 
			this.inhibitZoneMenuItem.Name = "inhibitZoneMenuItem";
			resources.ApplyResources(this.inhibitZoneMenuItem, "inhibitZoneMenuItem");
			this.inhibitZoneMenuItem.Click += new System.EventHandler(this.inhibitZoneMenuItem_Click);
			// 
			// uninhibitZoneMenuItem
			// 
			this.uninhibitZoneMenuItem.Name = "uninhibitZoneMenuItem";
			resources.ApplyResources(this.uninhibitZoneMenuItem, "uninhibitZoneMenuItem");
			this.uninhibitZoneMenuItem.Click += new System.EventHandler(this.uninhibitZoneMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			// 
			// setupToolStripMenuItem2
			// 
			this.setupToolStripMenuItem2.Name = "setupToolStripMenuItem2";
			resources.ApplyResources(this.setupToolStripMenuItem2, "setupToolStripMenuItem2");
			this.setupToolStripMenuItem2.Tag = "0";
			this.setupToolStripMenuItem2.Click += new System.EventHandler(this.setupToolStripMenuItem2_Click);
			// 
			// logMenuStrip
			// 
			this.logMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.removeAllToolStripMenuItem});
			this.logMenuStrip.Name = "logMenuStrip";
			resources.ApplyResources(this.logMenuStrip, "logMenuStrip");
			this.logMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.logMenuStrip_Opening);
			// 
			// removeAllToolStripMenuItem
			// 
			this.removeAllToolStripMenuItem.Name = "removeAllToolStripMenuItem";
			resources.ApplyResources(this.removeAllToolStripMenuItem, "removeAllToolStripMenuItem");
			this.removeAllToolStripMenuItem.Click += new System.EventHandler(this.removeAllToolStripMenuItem_Click);
			// 
			// panelTimeRefresh
			// 
			this.panelTimeRefresh.Interval = 1000;
			this.panelTimeRefresh.Tick += new System.EventHandler(this.panelTimeRefresh_Tick);
			// 
			// deviceMenuStrip
			// 
			this.deviceMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.isolateToolStripMenuItem,
			this.unisolateToolStripMenuItem,
			this.toolStripSeparator4,
			this.setupToolStripMenuItem3});
			this.deviceMenuStrip.Name = "deviceMenuStrip";
			resources.ApplyResources(this.deviceMenuStrip, "deviceMenuStrip");
			this.deviceMenuStrip.Tag = "";
			this.deviceMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.deviceMenuStrip_Opening);
			// 
			// isolateToolStripMenuItem
			// 
			this.isolateToolStripMenuItem.Name = "isolateToolStripMenuItem";
			resources.ApplyResources(this.isolateToolStripMenuItem, "isolateToolStripMenuItem");
			this.isolateToolStripMenuItem.Click += new System.EventHandler(this.isolateToolStripMenuItem_Click);
			// 
			// unisolateToolStripMenuItem
			// 
			this.unisolateToolStripMenuItem.Name = "unisolateToolStripMenuItem";
			resources.ApplyResources(this.unisolateToolStripMenuItem, "unisolateToolStripMenuItem");
			this.unisolateToolStripMenuItem.Click += new System.EventHandler(this.unisolateToolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			// 
			// setupToolStripMenuItem3
			// 
			this.setupToolStripMenuItem3.Name = "setupToolStripMenuItem3";
			resources.ApplyResources(this.setupToolStripMenuItem3, "setupToolStripMenuItem3");
			this.setupToolStripMenuItem3.Tag = "1";
			this.setupToolStripMenuItem3.Click += new System.EventHandler(this.setupToolStripMenuItem3_Click);
			// 
			// outputMenuStrip
			// 
			this.outputMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.activeToolStripMenuItem,
			this.activeRemoteOutputToolStripMenuItem,
			this.deactiveToolStripMenuItem,
			this.deactiveRemoteOutputToolStripMenuItem,
			this.scheduleActiveToolStripMenuItem,
			this.scheduleDeactiveToolStripMenuItem,
			this.toolStripSeparator5,
			this.setupToolStripMenuItem4});
			this.outputMenuStrip.Name = "outputMenuStrip";
			resources.ApplyResources(this.outputMenuStrip, "outputMenuStrip");
			this.outputMenuStrip.Tag = "";
			this.outputMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.outputMenuStrip_Opening);
			// 
			// activeToolStripMenuItem
			// 
			this.activeToolStripMenuItem.Name = "activeToolStripMenuItem";
			resources.ApplyResources(this.activeToolStripMenuItem, "activeToolStripMenuItem");
			this.activeToolStripMenuItem.Click += new System.EventHandler(this.activeToolStripMenuItem_Click);
			// 
			// activeRemoteOutputToolStripMenuItem
			// 
			this.activeRemoteOutputToolStripMenuItem.Name = "activeRemoteOutputToolStripMenuItem";
			resources.ApplyResources(this.activeRemoteOutputToolStripMenuItem, "activeRemoteOutputToolStripMenuItem");
			this.activeRemoteOutputToolStripMenuItem.Click += new System.EventHandler(this.activeToolStripMenuItem_Click);
			// 
			// deactiveToolStripMenuItem
			// 
			this.deactiveToolStripMenuItem.Name = "deactiveToolStripMenuItem";
			resources.ApplyResources(this.deactiveToolStripMenuItem, "deactiveToolStripMenuItem");
			this.deactiveToolStripMenuItem.Click += new System.EventHandler(this.deactiveToolStripMenuItem_Click);
			// 
			// deactiveRemoteOutputToolStripMenuItem
			// 
			this.deactiveRemoteOutputToolStripMenuItem.Name = "deactiveRemoteOutputToolStripMenuItem";
			resources.ApplyResources(this.deactiveRemoteOutputToolStripMenuItem, "deactiveRemoteOutputToolStripMenuItem");
			this.deactiveRemoteOutputToolStripMenuItem.Click += new System.EventHandler(this.deactiveToolStripMenuItem_Click);
			// 
			// scheduleActiveToolStripMenuItem
			// 
			this.scheduleActiveToolStripMenuItem.Name = "scheduleActiveToolStripMenuItem";
			resources.ApplyResources(this.scheduleActiveToolStripMenuItem, "scheduleActiveToolStripMenuItem");
			this.scheduleActiveToolStripMenuItem.Click += new System.EventHandler(this.scheduleActiveToolStripMenuItem_Click);
			// 
			// scheduleDeactiveToolStripMenuItem
			// 
			this.scheduleDeactiveToolStripMenuItem.Name = "scheduleDeactiveToolStripMenuItem";
			resources.ApplyResources(this.scheduleDeactiveToolStripMenuItem, "scheduleDeactiveToolStripMenuItem");
			this.scheduleDeactiveToolStripMenuItem.Click += new System.EventHandler(this.scheduleDeactiveToolStripMenuItem_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
			// 
			// setupToolStripMenuItem4
			// 
			this.setupToolStripMenuItem4.Name = "setupToolStripMenuItem4";
			resources.ApplyResources(this.setupToolStripMenuItem4, "setupToolStripMenuItem4");
			this.setupToolStripMenuItem4.Tag = "1";
			this.setupToolStripMenuItem4.Click += new System.EventHandler(this.setupToolStripMenuItem4_Click);
			// 
			// pccMenuStrip
			// 
			this.pccMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.activeToolStripMenuItem1,
			this.deactiveToolStripMenuItem1,
			this.toolStripSeparator6,
			this.setupToolStripMenuItem5});
			this.pccMenuStrip.Name = "pccMenuStrip";
			resources.ApplyResources(this.pccMenuStrip, "pccMenuStrip");
			this.pccMenuStrip.Tag = "";
			this.pccMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.pccMenuStrip_Opening);
			// 
			// activeToolStripMenuItem1
			// 
			this.activeToolStripMenuItem1.Name = "activeToolStripMenuItem1";
			resources.ApplyResources(this.activeToolStripMenuItem1, "activeToolStripMenuItem1");
			this.activeToolStripMenuItem1.Click += new System.EventHandler(this.activeToolStripMenuItem1_Click);
			// 
			// deactiveToolStripMenuItem1
			// 
			this.deactiveToolStripMenuItem1.Name = "deactiveToolStripMenuItem1";
			resources.ApplyResources(this.deactiveToolStripMenuItem1, "deactiveToolStripMenuItem1");
			this.deactiveToolStripMenuItem1.Click += new System.EventHandler(this.deactiveToolStripMenuItem1_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
			// 
			// setupToolStripMenuItem5
			// 
			this.setupToolStripMenuItem5.Name = "setupToolStripMenuItem5";
			resources.ApplyResources(this.setupToolStripMenuItem5, "setupToolStripMenuItem5");
			this.setupToolStripMenuItem5.Tag = "1";
			this.setupToolStripMenuItem5.Click += new System.EventHandler(this.setupToolStripMenuItem5_Click);
			// 
			// setupMenuStrip
			// 
			this.setupMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.setupToolStripMenuItem});
			this.setupMenuStrip.Name = "setupMenuStrip";
			resources.ApplyResources(this.setupMenuStrip, "setupMenuStrip");
			// 
			// setupToolStripMenuItem
			// 
			this.setupToolStripMenuItem.Name = "setupToolStripMenuItem";
			resources.ApplyResources(this.setupToolStripMenuItem, "setupToolStripMenuItem");
			this.setupToolStripMenuItem.Click += new System.EventHandler(this.setupToolStripMenuItem_Click);
			// 
			// userMenuStrip
			// 
			this.userMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.startSMSControlToolStripMenuItem,
			this.stopSMSControlToolStripMenuItem,
			this.toolStripSeparator1,
			this.startSMSReportingToolStripMenuItem,
			this.stopSMSReportingToolStripMenuItem,
			this.stopUntilNextSystemSetToolStripMenuItem,
			this.toolStripSeparator7,
			this.setupToolStripMenuItem6});
			this.userMenuStrip.Name = "userMenuStrip";
			resources.ApplyResources(this.userMenuStrip, "userMenuStrip");
			this.userMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.userMenuStrip_Opening);
			// 
			// startSMSControlToolStripMenuItem
			// 
			this.startSMSControlToolStripMenuItem.Name = "startSMSControlToolStripMenuItem";
			resources.ApplyResources(this.startSMSControlToolStripMenuItem, "startSMSControlToolStripMenuItem");
			this.startSMSControlToolStripMenuItem.Click += new System.EventHandler(this.startSMSControlToolStripMenuItem_Click);
			// 
			// stopSMSControlToolStripMenuItem
			// 
			this.stopSMSControlToolStripMenuItem.Name = "stopSMSControlToolStripMenuItem";
			resources.ApplyResources(this.stopSMSControlToolStripMenuItem, "stopSMSControlToolStripMenuItem");
			this.stopSMSControlToolStripMenuItem.Click += new System.EventHandler(this.stopSMSControlToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// startSMSReportingToolStripMenuItem
			// 
			this.startSMSReportingToolStripMenuItem.Name = "startSMSReportingToolStripMenuItem";
			resources.ApplyResources(this.startSMSReportingToolStripMenuItem, "startSMSReportingToolStripMenuItem");
			this.startSMSReportingToolStripMenuItem.Click += new System.EventHandler(this.startSMSReportingToolStripMenuItem_Click);
			// 
			// stopSMSReportingToolStripMenuItem
			// 
			this.stopSMSReportingToolStripMenuItem.Name = "stopSMSReportingToolStripMenuItem";
			resources.ApplyResources(this.stopSMSReportingToolStripMenuItem, "stopSMSReportingToolStripMenuItem");
			this.stopSMSReportingToolStripMenuItem.Click += new System.EventHandler(this.stopSMSReportingToolStripMenuItem_Click);
			// 
			// stopUntilNextSystemSetToolStripMenuItem
			// 
			this.stopUntilNextSystemSetToolStripMenuItem.Name = "stopUntilNextSystemSetToolStripMenuItem";
			resources.ApplyResources(this.stopUntilNextSystemSetToolStripMenuItem, "stopUntilNextSystemSetToolStripMenuItem");
			this.stopUntilNextSystemSetToolStripMenuItem.Click += new System.EventHandler(this.stopUntilNextSystemSetToolStripMenuItem_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
			// 
			// setupToolStripMenuItem6
			// 
			this.setupToolStripMenuItem6.Name = "setupToolStripMenuItem6";
			resources.ApplyResources(this.setupToolStripMenuItem6, "setupToolStripMenuItem6");
			this.setupToolStripMenuItem6.Tag = "0";
			this.setupToolStripMenuItem6.Click += new System.EventHandler(this.setupToolStripMenuItem6_Click);
			// 
			// centralStationMenuStrip
			// 
			this.centralStationMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.cantralStationTestCallToolStripMenuItem,
			this.toolStripMenuItem1,
			this.centralStationSetupToolStripMenuItem});
			this.centralStationMenuStrip.Name = "centralStationMenuStrip";
			resources.ApplyResources(this.centralStationMenuStrip, "centralStationMenuStrip");
			this.centralStationMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.centralStationMenuStrip_Opening);
			// 
			// cantralStationTestCallToolStripMenuItem
			// 
			this.cantralStationTestCallToolStripMenuItem.Name = "cantralStationTestCallToolStripMenuItem";
			resources.ApplyResources(this.cantralStationTestCallToolStripMenuItem, "cantralStationTestCallToolStripMenuItem");
			this.cantralStationTestCallToolStripMenuItem.Tag = "only";
			this.cantralStationTestCallToolStripMenuItem.Click += new System.EventHandler(this.cantralStationTestCallToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			// 
			// centralStationSetupToolStripMenuItem
			// 
			this.centralStationSetupToolStripMenuItem.Name = "centralStationSetupToolStripMenuItem";
			resources.ApplyResources(this.centralStationSetupToolStripMenuItem, "centralStationSetupToolStripMenuItem");
			this.centralStationSetupToolStripMenuItem.Tag = "";
			this.centralStationSetupToolStripMenuItem.Click += new System.EventHandler(this.ToolStripMenuItem_Setup);
			// 
			// CommandControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Name = "CommandControl";
			this.Load += new System.EventHandler(this.CommandControl_Load);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel1.PerformLayout();
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			this.PanelPanel.ResumeLayout(false);
			this.TimePanel.ResumeLayout(false);
			this.TimePanel.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.splitContainer3.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.areaMenuStrip.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.pendingAlarmsPopUp.ResumeLayout(false);
			this.zoneMenuStrip.ResumeLayout(false);
			this.logMenuStrip.ResumeLayout(false);
			this.deviceMenuStrip.ResumeLayout(false);
			this.outputMenuStrip.ResumeLayout(false);
			this.pccMenuStrip.ResumeLayout(false);
			this.setupMenuStrip.ResumeLayout(false);
			this.userMenuStrip.ResumeLayout(false);
			this.centralStationMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		private System.Windows.Forms.Label dateTime;
		private System.Windows.Forms.TextBox dateTimeTextBox;
		private System.Windows.Forms.ToolStripComboBox deviceComboBox;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem servicesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem loginToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem enginneerResetToolStripMenuItem;
		private System.Windows.Forms.Panel TimePanel;
		private System.Windows.Forms.Panel PanelPanel;
		private System.Windows.Forms.ContextMenuStrip pendingAlarmsPopUp;
		private System.Windows.Forms.ToolStripMenuItem tsmiConfirmAlarms;
		private System.Windows.Forms.ToolStripMenuItem setTimeToolStripMenuItem;
		private System.Windows.Forms.ToolStripComboBox filterMethod;
		private System.Windows.Forms.ToolStripLabel toolStripLabel2;
		private System.Windows.Forms.ToolStripTextBox fromTextBox;
		private System.Windows.Forms.ToolStripLabel toolStripLabel3;
		private System.Windows.Forms.ToolStripTextBox toTextBox;
		private System.Windows.Forms.ToolStripButton startFiltrtingBtn;
		private System.Windows.Forms.ToolStripMenuItem setupMenuItem;
		private System.Windows.Forms.ContextMenuStrip areaMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem tsmiSet;
		private System.Windows.Forms.ToolStripMenuItem tsmiPartset;
		private System.Windows.Forms.ToolStripMenuItem tsmiUnset;
		private System.Windows.Forms.ToolStripMenuItem tsmiWalkTest;
		private System.Windows.Forms.ContextMenuStrip zoneMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem isolateZoneMenuItem;
		private System.Windows.Forms.ToolStripMenuItem unisolateZoneMenuItem;
		private System.Windows.Forms.ToolStripMenuItem inhibitZoneMenuItem;
		private System.Windows.Forms.ToolStripMenuItem uninhibitZoneMenuItem;
		private System.Windows.Forms.ContextMenuStrip logMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem removeAllToolStripMenuItem;
		private System.Windows.Forms.Timer panelTimeRefresh;
		private System.Windows.Forms.ToolStripTextBox toolStripTextBox1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemLoginOK;
		private System.Windows.Forms.ContextMenuStrip deviceMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem isolateToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem unisolateToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip outputMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem activeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deactiveToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip pccMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem activeToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem deactiveToolStripMenuItem1;
		private System.Windows.Forms.ToolStripTextBox accessCodeTextBox;
		private System.Windows.Forms.ToolStripTextBox engResetTextBox;
		private System.Windows.Forms.ToolStripMenuItem engResetMenuItem;
		private System.Windows.Forms.FlowLayoutPanel systemFlowLayout;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem4;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem5;
		private System.Windows.Forms.ContextMenuStrip setupMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem confirmAlarmsToolStripMenuItem;
		private System.Windows.Forms.SplitContainer splitContainer3;
		private System.Windows.Forms.ToolStripMenuItem testOutputsToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip userMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem startSMSControlToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem stopSMSControlToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem startSMSReportingToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem stopSMSReportingToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem stopUntilNextSystemSetToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem6;
		private System.Windows.Forms.ContextMenuStrip centralStationMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem cantralStationTestCallToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem centralStationSetupToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem tsmiPartset2;
		private System.Windows.Forms.ToolStripMenuItem tsmiPartset1;
		private System.Windows.Forms.ToolStripMenuItem diagnosticToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem wirelessSensorsTestToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem scheduleActiveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem scheduleDeactiveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem activeRemoteOutputToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deactiveRemoteOutputToolStripMenuItem;
	}
}
