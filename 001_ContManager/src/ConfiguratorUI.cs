/*
 * The Configurator's main window. It creates the document (MainManager), the logical and physical
 * views, the plan and point lists, the device library and the element order list, wires them
 * together and hands the document jobs of its menus to them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ContManager.Properties;

namespace ContManager
{
    public class ConfiguratorUI : Form
    {
        #region Static members
        /// <summary>
        /// These statics are how other classes reach the document and its views, as
        /// SelectObjectForm does with MainManager and MainView; the constructor assigns them, so
        /// they are null until a ConfiguratorUI has been built, and building another would replace
        /// them.
        /// </summary>
        public static ObjController MainManager = null;
        public static GenericView MainView = null;
        public static PhysicalView MainPhysicalView = null;
        public static ObjectsListView PhysObjectsList = null;
        public static PlanController PlanControllerStatic = null;
        public static PlanListView PlanListViewStatic = null;
        public static ObjectsLibrary Library = null;
        #endregion

        /// <summary>
        /// OrderControl drives OrderList, and the up and down buttons built in InitializeLayout
        /// call its move methods.
        /// </summary>
        internal ElementsOrderControl OrderControl = null;
        internal ListView LibraryList = new ListView();
        internal ListView PlansList = new ListView();
        internal ListView PointsList = new ListView();
        internal ListBox OrderList = new ListBox();
        internal PropertyGrid PropGrid = new PropertyGrid();
        internal TabControl tabs = new TabControl();
        private TabPage planPage = new TabPage("Планы");
        /// <summary>
        /// Path of the open project; empty means none has been chosen yet, so SaveMenu_Click falls
        /// through to Save As.
        /// </summary>
        private string _fileName = string.Empty;
        // Mono's grid reports the new value as PropertyValueChangedEventArgs.OldValue, so the value
        // before an edit is kept from when its row is selected.
        private object _valueBeforeEdit = null;

        /// <summary>
        /// Everything is created and wired before InitializeLayout places it, and NewDocument runs
        /// last, so loading the default template can refresh lists and views that already exist.
        /// </summary>
        public ConfiguratorUI()
        {
            MainManager = new ObjController();
            MainView = new LogicalView();
            MainPhysicalView = new PhysicalView();
            Label propLabel = new Label();
            propLabel.Dock = DockStyle.Top;
            propLabel.Text = "Свойства элемента:";
            // Both views share one property grid and caption label, so an element picked in either
            // view shows its properties in the same pane.
            foreach (GenericView v in new GenericView[] { MainView, MainPhysicalView })
            {
                v.Dock = DockStyle.Fill;
                v.BackColor = System.Drawing.Color.White;
                v.PropGrid = PropGrid;
                v.PropGridLabel = propLabel;
            }
            PlanControllerStatic = new PlanController();
            PlanListViewStatic = new PlanListView(PlanControllerStatic, PlansList);
            PhysObjectsList = new ObjectsListView(PointsList);
            LibraryList.View = View.List;
            LibraryList.Dock = DockStyle.Fill;
            LibraryList.ItemDrag += new ItemDragEventHandler(LibraryList_ItemDrag);
            Library = new ObjectsLibrary(LibraryList);
            OrderControl = new ElementsOrderControl(OrderList);

            // Plan selection reaches the physical view through OnPlanChanged, and a successful
            // drop on the physical view is passed to the points list's OnDdoManagerDropSuccess.
            PlanListViewStatic.SelectionChanged += new PlanListView.PlanPassDelegate(MainPhysicalView.OnPlanChanged);
            MainPhysicalView.DroppedSucessfully += new PhysicalView.DdoManagerPassDelegate(PhysObjectsList.OnDdoManagerDropSuccess);
            PropGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(PropGrid_PropertyValueChanged);
            // Caches the selected row's value, or null when no row is selected, as the before
            // value for the next undo command.
            PropGrid.SelectedGridItemChanged += delegate(object s, SelectedGridItemChangedEventArgs e) { _valueBeforeEdit = e.NewSelection == null ? null : e.NewSelection.Value; };
            tabs.SelectedIndexChanged += new EventHandler(tabs_SelectedIndexChanged);

            InitializeLayout(propLabel);
            NewDocument();
        }

        #region Layout
        /// <summary>
        /// Builds the menus, the tabs holding the two views, the plan and point lists and the
        /// property grid above the element order list, with the library list at the far left.
        /// </summary>
        private void InitializeLayout(Label propLabel)
        {
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("Файл");
            file.DropDownItems.Add("Новый", null, new EventHandler(NewMenu_Click));
            file.DropDownItems.Add("Открыть...", null, new EventHandler(OpenMenu_Click));
            file.DropDownItems.Add("Сохранить", null, new EventHandler(SaveMenu_Click));
            file.DropDownItems.Add("Сохранить как...", null, new EventHandler(SaveAsMenu_Click));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("Компилировать...", null, new EventHandler(CompileMenu_Click));
            file.DropDownItems.Add("Отчет HTML...", null, new EventHandler(ReportMenu_Click));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("Выход", null, delegate { Close(); });
            ToolStripMenuItem edit = new ToolStripMenuItem("Правка");
            edit.DropDownItems.Add("Отменить", null, new EventHandler(UndoMenu_Click));
            edit.DropDownItems.Add("Повторить", null, new EventHandler(RedoMenu_Click));
            edit.DropDownItems.Add(new ToolStripSeparator());
            edit.DropDownItems.Add("Вырезать", null, new EventHandler(CutMenu_Click));
            edit.DropDownItems.Add("Копировать", null, new EventHandler(CopyMenu_Click));
            edit.DropDownItems.Add("Вставить", null, new EventHandler(PasteMenu_Click));
            edit.DropDownItems.Add("Удалить", null, new EventHandler(DeleteMenu_Click));
            menu.Items.AddRange(new ToolStripItem[] { file, edit });

            SplitContainer plansSplit = new SplitContainer();
            plansSplit.Dock = DockStyle.Fill;
            SplitContainer listsSplit = new SplitContainer();
            listsSplit.Dock = DockStyle.Fill;
            listsSplit.Orientation = Orientation.Horizontal;
            foreach (ListView lv in new ListView[] { PlansList, PointsList })
            {
                lv.Dock = DockStyle.Fill;
                lv.View = View.List;
                lv.HideSelection = false;
            }
            listsSplit.Panel1.Controls.Add(PlansList);
            listsSplit.Panel2.Controls.Add(PointsList);
            plansSplit.Panel1.Controls.Add(listsSplit);
            plansSplit.Panel2.Controls.Add(MainPhysicalView);
            planPage.Controls.Add(plansSplit);
            TabPage logicalPage = new TabPage("Логическая схема");
            logicalPage.Controls.Add(MainView);
            tabs.TabPages.AddRange(new TabPage[] { logicalPage, planPage });
            tabs.Dock = DockStyle.Fill;

            Button up = new Button();
            up.Text = "Вверх";
            up.Dock = DockStyle.Left;
            up.Click += delegate { OrderControl.MoveElementUp(); };
            Button down = new Button();
            down.Text = "Вниз";
            down.Dock = DockStyle.Right;
            down.Click += delegate { OrderControl.MoveElementDown(); };
            Panel orderButtons = new Panel();
            orderButtons.Dock = DockStyle.Bottom;
            orderButtons.Height = 26;
            orderButtons.Controls.AddRange(new Control[] { up, down });
            OrderList.Dock = DockStyle.Fill;
            PropGrid.Dock = DockStyle.Fill;
            SplitContainer rightSplit = new SplitContainer();
            rightSplit.Dock = DockStyle.Fill;
            rightSplit.Orientation = Orientation.Horizontal;
            // Docked controls are placed from the last added to the first, so each Fill control is
            // added before its Top or Bottom neighbour and takes the space left over; OrderList
            // before orderButtons and leftSplit before menu follow the same rule.
            rightSplit.Panel1.Controls.AddRange(new Control[] { PropGrid, propLabel });
            rightSplit.Panel2.Controls.AddRange(new Control[] { OrderList, orderButtons });

            SplitContainer mainSplit = new SplitContainer();
            mainSplit.Dock = DockStyle.Fill;
            mainSplit.Panel1.Controls.Add(tabs);
            mainSplit.Panel2.Controls.Add(rightSplit);
            SplitContainer leftSplit = new SplitContainer();
            leftSplit.Dock = DockStyle.Fill;
            leftSplit.Panel1.Controls.Add(LibraryList);
            leftSplit.Panel2.Controls.Add(mainSplit);
            Controls.Add(leftSplit);
            Controls.Add(menu);
            MainMenuStrip = menu;
            ClientSize = new System.Drawing.Size(1100, 700);
            // Splitter distances are in pixels from the left or top edge and are set once the
            // client size is known: 180 for the library, 640 for the tabs and 420 for the property
            // grid's height.
            leftSplit.SplitterDistance = 180;
            mainSplit.SplitterDistance = 640;
            rightSplit.SplitterDistance = 420;
            Text = "Конфигуратор";
        }
        #endregion

        #region Wiring
        /// <summary>
        /// Starts a copy drag whose data is the library item's text, so a drop target receives that
        /// text as a string.
        /// </summary>
        private void LibraryList_ItemDrag(object sender, ItemDragEventArgs e)
        {
            LibraryList.DoDragDrop(((ListViewItem)e.Item).Text, DragDropEffects.Copy);
        }

        private void tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilds the point list each time the plans tab is brought to the front.
            if (tabs.SelectedTab == planPage)
                PhysObjectsList.Refresh();
        }

        /// <summary>
        /// Records each grid edit as an undoable command, applies it to the matching models and
        /// redraws both views.
        /// </summary>
        private void PropGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // pd, label and props are taken now and captured by the command's setter, so a later
            // undo writes the same property of the same object even after the grid has moved to
            // another selection.
            PropertyDescriptor pd = e.ChangedItem.PropertyDescriptor;
            string label = e.ChangedItem.Label;
            object props = PropGrid.SelectedObject;
            // A nested property, such as a state style's colour, belongs to its parent item's value.
            GridItem parent = e.ChangedItem.Parent;
            // For a top-level property the owner is the selected object itself, so the command's
            // setter is called on the right component in both cases.
            object owner = (parent != null && parent.GridItemType == GridItemType.Property) ? parent.Value : props;
            // Undo and redo set the value as the edit does, actions included.
            MainManager.AddCommand(new CommandChangeProperty(_valueBeforeEdit, e.ChangedItem.Value,
                delegate(object component, object v) { pd.SetValue(component, v); OnPropertyChange(props, label, v); }, owner));
            // The new value becomes the before value, so a second edit of the same row without
            // reselecting it is undone only back to this value.
            _valueBeforeEdit = e.ChangedItem.Value;
            OnPropertyChange(props, label, e.ChangedItem.Value);
            MainView.Invalidate();
            MainPhysicalView.Invalidate();
        }

        /// <summary>
        /// Finds every controller whose model exposes this very properties object, passes it the
        /// label and the value as text, and marks it changed; a null value is not passed on.
        /// </summary>
        private void OnPropertyChange(object props, string label, object value)
        {
            foreach (BaseObjectManager m in MainManager.Controllers)
            {
                if (m.Model.Properties == props && value != null)
                {
                    ((DdoModel)m.Model).OnPropertyChange(label, value.ToString());
                    MainManager.SomethingChanged(m);
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing goes ahead only when there are no unsaved changes or the user agrees to lose
            // them, and only then are the settings, with the last image and project folders,
            // written.
            e.Cancel = !AskToDiscardChanges();
            if (!e.Cancel)
                Settings.Default.Save();
            base.OnFormClosing(e);
        }
        #endregion

        #region Document jobs
        private bool AskToDiscardChanges()
        {
            // Returns true at once when the document is unchanged; otherwise it asks, and true
            // means the user answered Yes.
            return !MainManager.IsDocChanged || MessageBox.Show("Документ изменен. Продолжить без сохранения?",
                "Конфигуратор", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        internal void NewDocument()
        {
            MainManager.ClearDoc();
            // Starts from the default template rather than an empty document, and the cleared file
            // name makes the first Save ask where to write.
            MainManager.Load(PathTools.FormFullTemplateFileName(ObjController.KDefaultTemplate));
            _fileName = string.Empty;
            DocumentLoaded();
        }

        internal void OpenDocument(string path)
        {
            // Load starts from a cleared document, so nothing of the previous one stays behind.
            MainManager.ClearDoc();
            MainManager.Load(path);
            _fileName = path;
            Settings.Default.LastProjectPath = Path.GetDirectoryName(path);
            DocumentLoaded();
        }

        /// <summary>
        /// Writes the file and remembers its path and folder; the views are not reloaded, because
        /// saving leaves the document in memory as it was.
        /// </summary>
        internal void SaveDocument(string path)
        {
            MainManager.SaveToFile(path);
            _fileName = path;
            Settings.Default.LastProjectPath = Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Brings the order list, the point list and the logical view's canvas size and drawing up
        /// to date with a freshly loaded document.
        /// </summary>
        private void DocumentLoaded()
        {
            OrderControl.Update();
            PhysObjectsList.Refresh();
            MainView.UpdateCanvasSize();
            MainView.Invalidate();
        }

        /// <summary>
        /// Opens the dialog in the last project folder and returns the chosen path, or null when
        /// the user cancels.
        /// </summary>
        private string AskFileName(FileDialog dlg, string filter)
        {
            dlg.Filter = filter;
            dlg.InitialDirectory = Settings.Default.LastProjectPath;
            return dlg.ShowDialog(this) == DialogResult.OK ? dlg.FileName : null;
        }

        private void NewMenu_Click(object sender, EventArgs e)
        {
            if (AskToDiscardChanges())
                NewDocument();
        }

        /// <summary>
        /// Unsaved changes are confirmed before the file dialog appears, so cancelling at either
        /// step leaves the current document as it is.
        /// </summary>
        private void OpenMenu_Click(object sender, EventArgs e)
        {
            if (!AskToDiscardChanges()) return;
            string path = AskFileName(new OpenFileDialog(), "Проекты (*.pr3)|*.pr3");
            if (path != null)
                OpenDocument(path);
        }

        private void SaveMenu_Click(object sender, EventArgs e)
        {
            if (_fileName == string.Empty)
                SaveAsMenu_Click(sender, e);
            else
                SaveDocument(_fileName);
        }

        private void SaveAsMenu_Click(object sender, EventArgs e)
        {
            string path = AskFileName(new SaveFileDialog(), "Проекты (*.pr3)|*.pr3");
            if (path != null)
                SaveDocument(path);
        }

        private void CompileMenu_Click(object sender, EventArgs e)
        {
            string path = AskFileName(new SaveFileDialog(), "Конфигурация (*.txt)|*.txt|Все файлы|*.*");
            if (path != null)
                new TextCompiler().Compile(path, true);
        }

        private void ReportMenu_Click(object sender, EventArgs e)
        {
            string path = AskFileName(new SaveFileDialog(), "HTML (*.html)|*.html");
            if (path != null)
                new HtmlReportMaker().MakeHTMLReport(path);
        }

        internal void UndoMenu_Click(object sender, EventArgs e)
        {
            // After undoing, the logical view repaints and the grid rereads its values.
            MainManager.UnDo();
            MainView.Refresh();
            RefreshGrid();
        }

        internal void RedoMenu_Click(object sender, EventArgs e)
        {
            MainManager.ReDo();
            MainView.Refresh();
            RefreshGrid();
        }

        // Mono's grid may select another row on a refresh without raising SelectedGridItemChanged.
        private void RefreshGrid()
        {
            PropGrid.Refresh();
            // Takes the before value from whichever row is selected after the refresh, keeping
            // undo in step with the grid.
            _valueBeforeEdit = PropGrid.SelectedGridItem == null ? null : PropGrid.SelectedGridItem.Value;
        }

        /// <summary>
        /// Returns the group's manager when the selection is the group selection view, otherwise
        /// the manager of the selected view's top-level object, or null when nothing is selected.
        /// </summary>
        private BaseObjectManager SelectedManager()
        {
            BaseObjectView v = MainView.SelectedObject;
            if (v == null) return null;
            if (v == MainView.GroupSelection.View) return MainView.GroupSelection;
            return v.GetTop().Manager;
        }

        internal void CutMenu_Click(object sender, EventArgs e)
        {
            if (SelectedManager() != null)
                MainManager.Cut(SelectedManager());
        }

        internal void CopyMenu_Click(object sender, EventArgs e)
        {
            MainManager.Copy(SelectedManager());
        }

        internal void PasteMenu_Click(object sender, EventArgs e)
        {
            MainManager.Paste();
        }

        /// <summary>
        /// Deleting goes through the selected manager's own DeleteMenu_Click, so each kind of
        /// element handles its own removal; with nothing selected nothing happens.
        /// </summary>
        internal void DeleteMenu_Click(object sender, EventArgs e)
        {
            if (SelectedManager() != null)
                SelectedManager().DeleteMenu_Click(sender, e);
        }
        #endregion
    }
}
