/*
 * The Monitor's main window. It creates the document (MainManager), the plan page with the plan
 * tree, the list of points that are not normal, the plan view and the event log, the logical view
 * with the element library and its property grid, and the status labels; it opens projects and
 * links to the device.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ContManager.Properties;

namespace ContManager
{
    public class MonitorUI : Form
    {
        #region Static members
        /// <summary>
        /// These statics are assigned in the constructor. ObjController.AddObject and DeleteObject
        /// call MainView.Invalidate, and Load calls PlanControllerStatic.LoadFromXml, so no
        /// document can be loaded before the constructor has run.
        /// </summary>
        public static ObjController MainManager = null;
        public static GenericView MainView = null;
        public static PhysicalView MainPhysicalView = null;
        public static PlanController PlanControllerStatic = null;
        public static PlanListView PlansView = null;
        internal static EventsLog EvtLogStatic = null;
        public static StateWidget StateWidgetStatic = null;
        #endregion

        internal TreeView PlansTree = new TreeView();
        internal ListBox PointsList = new ListBox();
        internal DataGridView EventsGrid = new DataGridView();
        internal Label StatusLabel = new Label();
        internal Label LinkLabel = new Label();
        internal PropertyGrid PropGrid = new PropertyGrid();
        internal ListView LibraryList = new ListView();
        internal TabControl Tabs = new TabControl();
        private TimerWidget _timer = null;
        private ObjectsLibrary _library = null;
        // Mono's grid reports the new value as PropertyValueChangedEventArgs.OldValue, so the value
        // before an edit is kept from when its row is selected.
        private object _valueBeforeEdit = null;

        public MonitorUI()
        {
            MainManager = new ObjController();
            AnimationEngine.Instance.Start();
            MainView = new LogicalView();
            MainPhysicalView = new PhysicalView();
            PlanControllerStatic = new PlanController();
            GroupBox planGroup = new GroupBox();
            // The group box is created here so the plan list can use it, and it is only sized and
            // placed in the layout region below.
            PlansView = new PlanListView(PlanControllerStatic, PlansTree, PointsList, planGroup);
            EvtLogStatic = new EventsLog(EventsGrid);
            StateWidgetStatic = new StateWidget(StatusLabel);
            StateInfo.Install(LinkLabel);
            Label timeLabel = new Label();
            _timer = new TimerWidget(timeLabel);
            Label propLabel = new Label();
            propLabel.Text = "Свойства элемента:";
            // The logical view gets the grid and its caption label, and both are placed in the
            // logical page further down.
            MainView.PropGrid = PropGrid;
            MainView.PropGridLabel = propLabel;
            // Dragging a library entry starts a copy drag whose only data is the entry's text.
            LibraryList.ItemDrag += delegate(object s, ItemDragEventArgs e) { LibraryList.DoDragDrop(((ListViewItem)e.Item).Text, DragDropEffects.Copy); };
            _library = new ObjectsLibrary(LibraryList);
            // On drop, that same text is read back and passed with the view's LastUsedPoint to
            // CreateNewObject, so the item text is the key the library uses to pick what to
            // create.
            MainView.DragDrop += delegate(object s, DragEventArgs e) { _library.CreateNewObject(e.Data.GetData(DataFormats.Text).ToString(), MainView.LastUsedPoint); };
            PropGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(PropGrid_PropertyValueChanged);
            // This stores the old value for the undo command built in
            // PropGrid_PropertyValueChanged, and it is null when no row is selected.
            PropGrid.SelectedGridItemChanged += delegate(object s, SelectedGridItemChangedEventArgs e) { _valueBeforeEdit = e.NewSelection == null ? null : e.NewSelection.Value; };

            PlansView.SelectionChanged += new PlanListView.PlanPassDelegate(MainPhysicalView.OnPlanChanged);
            // OnFormClosing removes this handler with a new delegate for the same method and
            // target, which delegate equality treats as the same subscription.
            DeviceConnector.Static.DeviceConnected += new DeviceConnector.DeviceConnectedDelegate(DeviceConnected);

            #region Layout
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("Файл");
            file.DropDownItems.Add("Открыть...", null, new EventHandler(OpenMenu_Click));
            file.DropDownItems.Add("Компилировать...", null, new EventHandler(CompileMenu_Click));
            file.DropDownItems.Add("Отчет HTML...", null, new EventHandler(ReportMenu_Click));
            file.DropDownItems.Add("Выход", null, delegate { Close(); });
            ToolStripMenuItem edit = new ToolStripMenuItem("Правка");
            // ObjController.UnDo does nothing when nothing is applied. After any step, the view is
            // repainted and the grid re-read, so the shown values and the stored old value match
            // the restored state.
            edit.DropDownItems.Add("Отменить", null, delegate { MainManager.UnDo(); MainView.Refresh(); RefreshGrid(); });
            edit.DropDownItems.Add("Повторить", null, delegate { MainManager.ReDo(); MainView.Refresh(); RefreshGrid(); });
            ToolStripMenuItem device = new ToolStripMenuItem("Устройство");
            device.DropDownItems.Add("Подключить", null, delegate { Connect(); });
            device.DropDownItems.Add("Отключить", null, delegate { DeviceConnector.Static.StopConnection(); });
            menu.Items.AddRange(new ToolStripItem[] { file, edit, device });

            PlansTree.Dock = DockStyle.Fill;
            PointsList.Dock = DockStyle.Bottom;
            PointsList.Height = 200;
            planGroup.Dock = DockStyle.Left;
            planGroup.Width = 240;
            planGroup.Text = "Планы";
            planGroup.Controls.AddRange(new Control[] { PlansTree, PointsList });
            MainPhysicalView.Dock = DockStyle.Fill;
            EventsGrid.Dock = DockStyle.Bottom;
            EventsGrid.Height = 180;
            EventsGrid.ReadOnly = true;
            EventsGrid.RowHeadersVisible = false;
            TabPage planPage = new TabPage("Планы");
            // WinForms docks controls in reverse collection order. The plan group takes the left
            // edge first, the events grid then takes the bottom of what remains, and the plan
            // view, listed first, fills the rest.
            planPage.Controls.AddRange(new Control[] { MainPhysicalView, EventsGrid, planGroup });

            MainView.Dock = DockStyle.Fill;
            PropGrid.Dock = DockStyle.Right;
            PropGrid.Width = 280;
            propLabel.Dock = DockStyle.Top;
            LibraryList.View = View.List;
            LibraryList.Dock = DockStyle.Left;
            LibraryList.Width = 160;
            TabPage logicalPage = new TabPage("Логическая схема");
            // In the same reverse order, the library takes the left edge, the caption spans the
            // top of the remaining width, the grid takes the right side and the logical view fills
            // what is left.
            logicalPage.Controls.AddRange(new Control[] { MainView, PropGrid, propLabel, LibraryList });
            Tabs.Dock = DockStyle.Fill;
            Tabs.TabPages.AddRange(new TabPage[] { planPage, logicalPage });

            FlowLayoutPanel status = new FlowLayoutPanel();
            status.Dock = DockStyle.Bottom;
            status.Height = 24;
            foreach (Label l in new Label[] { StatusLabel, LinkLabel, timeLabel })
            {
                l.AutoSize = true;
                status.Controls.Add(l);
            }
            // The menu docks at the top and the status strip at the bottom before the tabs fill
            // the space between them.
            Controls.AddRange(new Control[] { Tabs, status, menu });
            MainMenuStrip = menu;
            ClientSize = new System.Drawing.Size(1100, 700);
            Text = "Монитор";
            #endregion

            // OpenProject ends by calling Connect, so both branches start the receiver exactly
            // once at startup.
            if (Settings.Default.LastLoadedData != string.Empty && File.Exists(Settings.Default.LastLoadedData))
                OpenProject(Settings.Default.LastLoadedData);
            else
                Connect();
        }

        #region Project
        internal void OpenProject(string path)
        {
            // The connection is stopped and the document, selection, plans and monitored devices
            // are cleared before Load. ObjController.Load appends objects and matches connections
            // by position, so it needs an empty list.
            DeviceConnector.Static.StopConnection();
            MainManager.ClearDoc();
            MainView.Deselect();
            MainPhysicalView.SelectedPlan = null;
            PlansView.ClearPlans();
            DeviceConnector.Static.ClearMonitoredDevicesList();
            MainManager.Load(path);
            MainView.Invalidate();
            // The settings are written only after Load returns, so a load that throws keeps the
            // previous path for the next start.
            Settings.Default.LastLoadedData = path;
            Settings.Default.LastProjectDirectory = Path.GetDirectoryName(path);
            Settings.Default.Save();
            Connect();
        }

        /// <summary>
        /// This returns null when the dialog is cancelled, and every caller then does nothing.
        /// </summary>
        private string AskFileName(FileDialog dlg, string filter)
        {
            dlg.Filter = filter;
            dlg.InitialDirectory = Settings.Default.LastProjectDirectory;
            return dlg.ShowDialog(this) == DialogResult.OK ? dlg.FileName : null;
        }

        private void OpenMenu_Click(object sender, EventArgs e)
        {
            string path = AskFileName(new OpenFileDialog(), "Проекты (*.pr3)|*.pr3");
            if (path != null)
                OpenProject(path);
        }

        private void CompileMenu_Click(object sender, EventArgs e)
        {
            string path = AskFileName(new SaveFileDialog(), "Конфигурация (*.txt)|*.txt|Все файлы|*.*");
            if (path != null)
                new TextCompiler().Compile(path);
        }

        private void ReportMenu_Click(object sender, EventArgs e)
        {
            string path = AskFileName(new SaveFileDialog(), "HTML (*.html)|*.html");
            if (path != null)
                new HtmlReportMaker().MakeHTMLReport(path);
        }
        #endregion

        #region Property grid
        private void PropGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            PropertyDescriptor pd = e.ChangedItem.PropertyDescriptor;
            // The grid has already applied the new value, so the command is only recorded.
            // AddCommand appends it and drops any redo tail without running it.
            MainManager.AddCommand(new CommandChangeProperty(_valueBeforeEdit, e.ChangedItem.Value,
                delegate(object component, object v) { pd.SetValue(component, v); }, PropGrid.SelectedObject));
            // Further edits to the same row without reselecting it chain correctly. If a row shows
            // 5 and is set to 7 and then 9, the commands record 5→7 and then 7→9.
            _valueBeforeEdit = e.ChangedItem.Value;
            MainView.Invalidate();
        }

        // Mono's grid may select another row on a refresh without raising SelectedGridItemChanged.
        private void RefreshGrid()
        {
            PropGrid.Refresh();
            _valueBeforeEdit = PropGrid.SelectedGridItem == null ? null : PropGrid.SelectedGridItem.Value;
        }
        #endregion

        #region Device
        internal void Connect()
        {
            // The receiver starts with the last device id and address that DeviceConnected saved.
            DeviceConnector.Static.StartReciever(Settings.Default.LastDeviceId, Settings.Default.LastDeviceAddr, 0);
        }

        /// <summary>
        /// Raised on the connector's thread.
        /// </summary>
        private void DeviceConnected(bool connected, ushort deviceId, ushort deviceAddr)
        {
            // Only successful connections are saved, so a disconnect notice leaves the settings
            // and the title unchanged.
            if (!connected) return;
            Settings.Default.LastDeviceId = deviceId;
            Settings.Default.LastDeviceAddr = deviceAddr;
            Settings.Default.Save();
            // BeginInvoke moves the title update onto the UI thread. The id and address are shown
            // as four hex digits, so 26 appears as 001A.
            BeginInvoke(new MethodInvoker(delegate { Text = string.Format("Монитор - устройство {0:X4}, адрес {1:X4}", deviceId, deviceAddr); }));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The connection is stopped and the handler detached before the form closes, so no
            // later connect notice reaches this form.
            DeviceConnector.Static.StopConnection();
            DeviceConnector.Static.DeviceConnected -= new DeviceConnector.DeviceConnectedDelegate(DeviceConnected);
            base.OnFormClosing(e);
        }
        #endregion
    }
}
