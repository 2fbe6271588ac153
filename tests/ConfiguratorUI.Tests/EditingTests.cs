using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static ContManager.Tests.Ui;

namespace ContManager.Tests
{
    /// <summary>
    /// Editing jobs reached from the views' mouse actions, context menus, dialogs and the grid.
    /// </summary>
    public class EditingTests : ConfiguratorWindow
    {
        void Type(BaseObjectManager m, string name, string text)
        {
            ConfiguratorUI.MainView.NavigateTo(m);
            Ui.Type(ui.PropGrid, text, name);
        }

        DdoManager Reopen()
        {
            string path = Path.Combine(dir, "e.pr3");
            ui.SaveDocument(path);
            ui.OpenDocument(path);
            return (DdoManager)Doc.GetObject(1);
        }

        [Fact]
        public void DragFromLibraryCreatesUndoably()
        {
            Raise(ConfiguratorUI.MainView, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.Text, "Модуль"), 0, 300, 200, DragDropEffects.Copy, DragDropEffects.Copy));
            Assert.Equal("Модуль", Doc.GetObject(1).Name);
            ui.UndoMenu_Click(null, null);
            Assert.Equal(1, Doc.GetObjectsCount());
        }

        [Fact]
        public void PropertiesRunActionsAndAreKept()
        {
            DdoManager m = Drop("Модуль", 300, 100);
            AssociativeArray props = m.Model.Properties;
            Type(m, "Режим", "Ручной");
            Assert.False(m.View.InputFolder.GetViewByName("Управление").Visible);
            Assert.Null(props.FindByName("Задержка пуска", "Задержки"));
            Type(m, "Режим", "Авто");
            Assert.True(m.View.InputFolder.GetViewByName("Управление").Visible);
            Assert.NotNull(props.FindByName("Задержка пуска", "Задержки"));
            ui.UndoMenu_Click(null, null);
            Assert.Equal("Ручной", ((BitfieldFlag)props.FindByName("Режим")).Value);
            Assert.False(m.View.InputFolder.GetViewByName("Управление").Visible);
            ui.RedoMenu_Click(null, null);
            Assert.NotNull(props.FindByName("Задержка пуска", "Задержки"));
            ui.UndoMenu_Click(null, null);
            Assert.Null(props.FindByName("Задержка пуска", "Задержки"));
            Type(m, "Быстрая настройка", "Быстро");
            Type(m, "Кол-во выходов", "2");
            Type(m, "Тип линии", "Пусковая");
            Type(m, "Комментарий", "У входа");
            Assert.Equal("У входа", m.Model.Comment);
            Assert.Equal("Реле 2", m.Model.Outputs[m.Model.Outputs.Count - 1].Name);

            m = Reopen();
            props = m.Model.Properties;
            Assert.Equal("Ручной", ((BitfieldFlag)props.FindByName("Режим")).Value);
            Assert.Equal(1, ((IntegerFlag)props.FindByName("Задержка стопа")).Value);
            Assert.Equal(2, ((IntegerFlag)props.FindByName("Кол-во выходов")).Value);
            Assert.Equal("Пусковая", ((BitfieldFlag)props.FindByName("Тип линии")).Value);
            Assert.Equal("У входа", m.Model.Comment);
        }

        [Fact]
        public void GridEditsUndo()
        {
            DdoManager a = Drop("Шлейф", 300, 100);
            AssociativeArray props = a.Model.Properties;
            Type(a, "Помещение", "abc");
            Type(a, "Комментарий", "abc");
            Type(a, "Задержка", "40");
            Assert.Equal(40, ((IntegerFlag)props.FindByName("Задержка")).Value);
            ui.UndoMenu_Click(null, null);
            Assert.Equal(5, ((IntegerFlag)props.FindByName("Задержка")).Value);
            ui.UndoMenu_Click(null, null);
            Assert.Equal("", a.Model.Comment);
            ui.UndoMenu_Click(null, null);
            Assert.Equal("", ((StringFlag)props.FindByName("Помещение")).Value);
            Assert.Equal(2, Doc.GetObjectsCount());

            // After an undo the grid may show another row selected; an edit there undoes to its
            // own old value.
            DdoManager m = Drop("Модуль", 300, 400);
            Type(m, "Тип линии", "Пусковая");
            ui.UndoMenu_Click(null, null);
            Ui.Type(ui.PropGrid, "4");
            ui.UndoMenu_Click(null, null);
            Assert.Equal(0, ((IntegerFlag)m.Model.Properties.FindByName("Кол-во выходов")).Value);
        }

        [Fact]
        public void RenamesElementPortFolderAndPin()
        {
            DdoManager a = Drop("Модуль", 300, 100);
            DdoManager b = Drop("Шлейф", 300, 400);
            Rename("Насосная");
            Click(a.View.ContextMenu, "Переименовать");
            Assert.Equal("Насосная", a.Name);
            Rename("Ошибка", false);
            Click(a.View.ContextMenu, "Переименовать");
            Assert.Equal("Насосная", a.Name);
            ui.UndoMenu_Click(null, null);
            Assert.Equal("Модуль", a.Name);

            OutputPortView fire = (OutputPortView)b.View.OutputFolder.GetViewByName("Пожар");
            Rename("Пожар А");
            Click(fire.ContextMenu, "Переименовать");
            Assert.Equal("Пожар А", Out(b, "fire").Name);

            OutputFolderView folder = (OutputFolderView)a.View.OutputFolder.GetViewByName("Управление");
            Rename("Команды");
            Click(folder.ContextMenu, "Переименовать");
            Assert.Equal("Команды", folder.Name);

            InputPortView reset = (InputPortView)b.View.InputFolder.GetViewByName("Сброс");
            reset.DisplayingChannel.AddOutput(Out(a, "alarm"));
            Rename("Авария насосной");
            Click(((BaseObjectView)reset[0]).ContextMenu, "Переименовать");
            Assert.Equal("Авария насосной", Out(a, "alarm").Name);
            reset.DisplayingChannel.Name = "Сброс А";
            string path = Path.Combine(dir, "e.pr3");
            ui.SaveDocument(path);
            // An object of a type this program can't make, with its connection record, before the rest.
            File.WriteAllText(path, File.ReadAllText(path)
                .Replace("<objectdata>", "<objectdata><object type=\"Unknown\" />")
                .Replace("<conections>", "<conections><coninfo type=\"Unknown\"><Inputs><InputChannel index=\"0\" name=\"Чужой\" /></Inputs></coninfo>"));
            ui.OpenDocument(path);
            Assert.Equal("Пожар А", Out((DdoManager)Doc.GetObject(2), "fire").Name);
            Assert.Equal("Авария насосной", Out((DdoManager)Doc.GetObject(1), "alarm").Name);
            Assert.Equal("Сброс А", ((DdoManager)Doc.GetObject(2)).Model.GetInputByTag("reset").Name);
            Assert.Equal("Мониторинг", Doc.GetObject(0).Name);
        }

        [Fact]
        public void ConnectsByDragFoldersAndDialogs()
        {
            DdoManager a = Drop("Шлейф", 100, 100);
            DdoManager b = Drop("Шлейф", 500, 100);
            InputPort reset = b.Model.GetInputByTag("reset");
            Drag(ConfiguratorUI.MainView, Center(a.View.OutputFolder.GetViewByName("Пожар")), Center(b.View.InputFolder.GetViewByName("Сброс")));
            Assert.Same(Out(a, "fire"), reset.Output(0));

            OutputLpView pin = (OutputLpView)((BaseObjectView)b.View.InputFolder.GetViewByName("Сброс"))[0];
            Click(pin.ContextMenu, "Отключить");
            Assert.Equal(0, reset.OutputsCount());

            OnDialog<SelectObjectForm>(f =>
            {
                Field<ListBox>(f, "selectedOutputsList").Items.Add(Out(a, "state"));
                Field<ComboBox>(f, "mergeBox").SelectedIndex = (int)MergeType.ESum;
                Field<ComboBox[]>(f, "resultBoxes")[3].Text = "Пожар";
                f.AcceptButton.PerformClick();
            });
            Click(b.View.InputFolder.GetViewByName("Сброс").ContextMenu, "Редактировать порт воздействий");
            Assert.Same(Out(a, "state"), reset.Output(0));
            Assert.Equal(MergeType.ESum, reset.Merging);
            Assert.Equal(3, reset.ResultProc % 16);

            OutputPortView fire = (OutputPortView)a.View.OutputFolder.GetViewByName("Пожар");
            OnDialog<SelectInputForm>(f =>
            {
                Field<ListBox>(f, "selectedInputsList").Items.Add(b.Model.GetInputByTag("lock"));
                Raise(f, "OnKeyUp", new KeyEventArgs(Keys.Return));
            });
            Click(fire.ContextMenu, "Редактировать порт состояний");
            Assert.Same(Out(a, "fire"), b.Model.GetInputByTag("lock").Output(0));

            OnDialog<EditComandsForm>(f =>
            {
                Field<ComboBox>(f, "comboDevice").SelectedIndex = 2;
                Field<ComboBox>(f, "comboCommand").SelectedIndex = 1;
                Field<Button>(f, "btnAddCommand").PerformClick();
                Field<ComboBox>(f, "comboDevice").SelectedIndex = 1;
                Field<ComboBox>(f, "comboCommand").SelectedIndex = 1;
                Field<Button>(f, "btnAddCommand").PerformClick();
                Field<Button>(f, "btnOk").PerformClick();
            });
            Click(fire.ContextMenu, "Изменить список команд");
            Assert.Equal(0x0102, Out(a, "fire").GetInstruction(0).Code);
            Assert.Same(b, Out(a, "fire").GetInstruction(0).Item);
            // The same code goes to the other device too.
            Assert.Same(a, Out(a, "fire").GetInstruction(1).Item);
            Assert.Equal(0x0102, Out(a, "fire").GetInstruction(1).Code);

            Click(fire.ContextMenu, "Отображать в мониторинге");
            Assert.True(MonitorInput.ContainsOutput(Out(a, "fire")));
            Click(fire.ContextMenu, "Не отображать в мониторинге");
            Assert.False(MonitorInput.ContainsOutput(Out(a, "fire")));

            DdoManager m1 = Drop("Модуль", 100, 400);
            DdoManager m2 = Drop("Модуль", 500, 400);
            ((OutputFolderView)m1.View.OutputFolder.GetViewByName("Управление")).MutualConnect((InputFolderView)m2.View.InputFolder.GetViewByName("Управление"));
            Assert.Same(Out(m1, "stop"), m2.Model.GetInputByTag("stop").Output(0));
            Assert.Same(Out(m2, "start"), m1.Model.GetInputByTag("start").Output(0));
        }

        [Fact]
        public void ChangesMask()
        {
            DdoManager a = Drop("Шлейф", 100, 100);
            OnDialog<ChangeMaskForm>(f =>
            {
                ((CheckBox)Field<FlowLayoutPanel>(f, "flowLayoutPanel1").Controls[1]).Checked = true;
                Field<Button>(f, "button1").PerformClick();
            });
            Click(a.View.ContextMenu, "Изменить маску");
            Assert.Equal(3u, a.Model.UnitMask);
        }

        [Fact]
        public void SelectsArrangesAndMovesGroups()
        {
            DdoManager a = Drop("Шлейф", 100, 100);
            DdoManager b = Drop("Шлейф", 400, 300);
            GenericView v = ConfiguratorUI.MainView;
            Drag(v, new Point(80, 80), new Point(900, 700));
            Assert.Equal(new BaseObjectManager[] { a, b }, v.GroupSelection.Components.ToArray());

            Click(v.GroupSelection.View.ContextMenu, "Расположить в ряд");
            Assert.Equal(100, b.View.Position.Y);
            Drag(v, Center(a.View), Point.Add(Center(a.View), new Size(50, 20)));
            Assert.Equal(new Point(150, 120), a.View.Position);
            Point bMoved = b.View.Position;
            // A click on empty canvas ends the selection before the undo.
            Mouse(v, "OnMouseDown", 10, 600);
            Mouse(v, "OnMouseUp", 10, 600);
            Assert.Equal(0, v.GroupSelection.Components.Count);
            ui.UndoMenu_Click(null, null);
            Assert.Equal(new Point(100, 100), a.View.Position);
            Assert.Equal(bMoved - new Size(50, 20), b.View.Position);

            v.Deselect();
            Raise(v, "OnKeyDown", new KeyEventArgs(Keys.ControlKey));
            Mouse(v, "OnMouseDown", Center(a.View).X, Center(a.View).Y);
            Mouse(v, "OnMouseDown", Center(b.View).X, Center(b.View).Y);
            Raise(v, "OnKeyUp", new KeyEventArgs(Keys.ControlKey));
            Assert.Equal(2, v.GroupSelection.Components.Count);

            v.Deselect();
            Raise(v, "OnKeyDown", new KeyEventArgs(Keys.ControlKey));
            Raise(v, "OnLostFocus", EventArgs.Empty);
            Mouse(v, "OnMouseDown", Center(a.View).X, Center(a.View).Y);
            Mouse(v, "OnMouseUp", Center(a.View).X, Center(a.View).Y);
            Mouse(v, "OnMouseDown", Center(b.View).X, Center(b.View).Y);
            Assert.Equal(0, v.GroupSelection.Components.Count);
            Assert.Same(b.View, v.SelectedObject);
        }

        [Fact]
        public void FolderCollapsesOnDoubleClick()
        {
            DdoManager m = Drop("Модуль", 100, 100);
            FolderView f = (FolderView)m.View.InputFolder.GetViewByName("Управление");
            FolderState before = f.State;
            ConfiguratorUI.MainView.NavigateTo(m);
            Mouse(ConfiguratorUI.MainView, "OnMouseDoubleClick", f.Position.X + 5, f.Position.Y + 2);
            Assert.NotEqual(before, f.State);
        }

        [Fact]
        public void PlansPointsAndStylesAreKept()
        {
            ui.tabs.SelectedIndex = 1;
            DdoManager m = Drop("Модуль", 100, 100);
            MonitorInput.AddOutput(Out(m, "alarm"));
            MonitorInput.AddOutput(Out(m, "start"));
            string img = Path.Combine(dir, "plan.png");
            new Bitmap(300, 200).Save(img);
            OnDialog<AddPlanForm>(f =>
            {
                foreach (Control c in f.Controls)
                    if (c is TextBox && c.Text == string.Empty) c.Text = img;
                f.AcceptButton.PerformClick();
            });
            ui.PlansList.ContextMenu.MenuItems[0].PerformClick();
            Assert.Equal(1, ConfiguratorUI.PlanControllerStatic.GetPlansCount());
            ConfiguratorUI.MainPhysicalView.OnPlanChanged(ConfiguratorUI.PlanControllerStatic.GetPlan(0));
            ConfiguratorUI.PhysObjectsList.Refresh();
            PhysicalView pv = ConfiguratorUI.MainPhysicalView;
            Raise(pv, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.Text, "0"), 0, 40, 50, DragDropEffects.Copy, DragDropEffects.Copy));
            Raise(pv, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.Text, "1"), 0, 90, 60, DragDropEffects.Copy, DragDropEffects.Copy));
            Raise(pv, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.Text, "99"), 0, 90, 60, DragDropEffects.Copy, DragDropEffects.Copy));
            Plan plan = ConfiguratorUI.PlanControllerStatic.GetPlan(0);
            Assert.Equal(2, plan.GetObjectsCount());

            // Drawing the point list asks for no more drawing once it is drawn; an endless redraw
            // is stopped by hiding the list.
            int draws = 0;
            ui.PointsList.DrawItem += delegate { if (++draws > 50) ui.PointsList.Hide(); };
            for (DateTime end = DateTime.Now.AddSeconds(1); DateTime.Now < end; ) Application.DoEvents();
            Assert.InRange(draws, 1, 50);

            PhysicalManager alarm = plan.GetObject(0);
            Click(alarm.View.ContextMenu, "Установить размер элемента на плане");
            Raise(pv, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 120));
            Assert.Equal(1.05f, plan.Scale, 3);
            StateDisplayStyle fire = ((StateStyleFlag)alarm.StateStyles.FindByName("ПОЖАР")).Value;
            ui.PropGrid.SelectedObject = alarm.StateStyles;
            Ui.Type(ui.PropGrid, "Blue", "ПОЖАР", "Цвет элемента");
            ui.UndoMenu_Click(null, null);
            Assert.Equal(Color.FromArgb(255, 0, 0), fire.Color);
            ui.RedoMenu_Click(null, null);

            m = Reopen();
            plan = ConfiguratorUI.PlanControllerStatic.GetPlan(0);
            Assert.Equal(2, plan.GetObjectsCount());
            Assert.Equal(1.05f, plan.Scale, 3);
            Assert.Same(Out(m, "start"), plan.GetObject(1).RelatedOutput);
            Assert.Equal(Color.Blue.ToArgb(), ((StateStyleFlag)plan.GetObject(0).StateStyles.FindByName("ПОЖАР")).Value.Color.ToArgb());
            Assert.Equal(4, plan.GetObject(0).StateStyles.GetFullFlagsArray().Length);

            Click(plan.GetObject(1).View.ContextMenu, "Удалить элемент");
            Assert.Equal(1, plan.GetObjectsCount());
            ui.PlansList.Items[0].Selected = true;
            ui.PlansList.ContextMenu.MenuItems[1].PerformClick();
            Assert.Equal(0, ConfiguratorUI.PlanControllerStatic.GetPlansCount());
        }
    }
}
