/*
 * Drives the Monitor's logical-view tab on the project the window opens, taking objects 1 and 2 as
 * devices a and b. Ui's static helpers raise protected mouse, key and drag handlers, click menu
 * items and fill dialogs. The asserts check the document, the selection, positions, channel links
 * and the property grid. Body and Find pick the point or child view a gesture must land on, and
 * they rely on the sizes that the constructor's Refresh gives the views.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ContManager.Tests.Ui;

namespace ContManager.Tests
{
    /// <summary>
    /// The Monitor's own editing surface on the logical view, on the opened Configurator project.
    /// </summary>
    public class LogicalViewTests : MonitorWindow
    {
        static ObjController Doc { get { return MonitorUI.MainManager; } }
        static GenericView View { get { return MonitorUI.MainView; } }
        DdoManager a, b;

        public LogicalViewTests()
        {
            // The casts assume objects 1 and 2 of the opened project are DdoManagers; tab index 1
            // shows the logical view.
            a = (DdoManager)Doc.GetObject(1);
            b = (DdoManager)Doc.GetObject(2);
            ui.Tabs.SelectedIndex = 1;
            // Channel views take their sizes when the view first paints.
            View.Refresh();
        }

        /// <summary>
        /// A point of the element's body below its channels.
        /// </summary>
        static Point Body(BaseObjectView v)
        {
            // Body returns the horizontal middle, 3 px above the bottom edge: an element at (200,
            // 100) of size 80×60 gives (240, 157).
            return new Point(v.Position.X + v.Size.Width / 2, v.Position.Y + v.Size.Height - 3);
        }

        /// <summary>
        /// The child view of an element that shows the given channel.
        /// </summary>
        static T Find<T>(BaseObjectView v, Func<T, bool> match) where T : BaseObjectView
        {
            for (int i = 0; i < v.GetChildCount(); i++)
            {
                BaseObjectView c = v.GetChild(i);
                // A matching child is returned before its own children are searched; otherwise its
                // subtree is searched, and null comes back when nothing matches.
                T found = c is T && match((T)c) ? (T)c : Find(c, match);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The input view is matched by the channel object it displays, by reference.
        /// </summary>
        InputChannelView In(DdoManager m, int i) { return Find<InputChannelView>(m.View, v => v.DisplayingChannel == m.Model.Inputs[i]); }
        /// <summary>
        /// The exact type check excludes subclasses of OutputChannelView; the view's group name
        /// must equal the channel's ModelName.
        /// </summary>
        OutputChannelView Out(DdoManager m, int i) { return Find<OutputChannelView>(m.View, v => v.GetType() == typeof(OutputChannelView) && v.GroupName == m.Model.Outputs[i].ModelName); }

        [Fact]
        public void SelectsMovesAndDeletes()
        {
            Mouse(View, "OnMouseDown", Body(a.View).X, Body(a.View).Y);
            // A click on the body makes a's Properties object the grid's selection.
            Assert.Same(a.Model.Properties, ui.PropGrid.SelectedObject);
            Drag(View, Body(a.View), Point.Add(Body(a.View), new Size(40, 30)));
            Point moved = a.View.Position;
            Menu("Правка", "Отменить");
            // Undo moves the element back by exactly the dragged (40, 30); redo restores the moved
            // position.
            Assert.Equal(moved - new Size(40, 30), a.View.Position);
            Menu("Правка", "Повторить");
            Assert.Equal(moved, a.View.Position);

            View.Deselect();
            // Between Ctrl down and Ctrl up, clicks add to the selection, which keeps click order:
            // a, then b.
            Raise(View, "OnKeyDown", new KeyEventArgs(Keys.ControlKey));
            Mouse(View, "OnMouseDown", Body(a.View).X, Body(a.View).Y);
            Mouse(View, "OnMouseDown", Body(b.View).X, Body(b.View).Y);
            Raise(View, "OnKeyUp", new KeyEventArgs(Keys.ControlKey));
            Assert.Equal(new BaseObjectManager[] { a, b }, View.GroupSelection.Components.ToArray());
            View.Deselect();
            Rectangle both = Rectangle.Union(a.View.Bounds(), b.View.Bounds());
            // The rubber band reaches 5 px beyond the union of both bounds on every side, so it
            // encloses both elements.
            Drag(View, new Point(both.Left - 5, both.Top - 5), new Point(both.Right + 5, both.Bottom + 5));
            Assert.Equal(new BaseObjectManager[] { a, b }, View.GroupSelection.Components.ToArray());
            Point aAt = a.View.Position, bAt = b.View.Position;
            // Dragging a while both are selected moves the group, and one undo restores both
            // positions.
            Drag(View, Body(a.View), Point.Add(Body(a.View), new Size(40, 60)));
            View.Deselect();
            Menu("Правка", "Отменить");
            Assert.Equal(new[] { aAt, bAt }, new[] { a.View.Position, b.View.Position });

            View.Deselect();
            Mouse(View, "OnMouseDown", Body(b.View).X, Body(b.View).Y);
            Mouse(View, "OnMouseUp", Body(b.View).X, Body(b.View).Y);
            // Delete acts on key up and removes the clicked b, leaving the template and a.
            Raise(View, "OnKeyUp", new KeyEventArgs(Keys.Delete));
            Assert.Equal(2, Doc.GetObjectsCount());

            // A drag held at the edge of a view scrolled nearly to its end scrolls to the end.
            View.HorizontalScroll.Value = View.HorizontalScroll.Maximum - 10;
            Mouse(View, "OnMouseDown", 10, 10);
            // The pointer held there moves now and then.
            Assert.True(WaitFor(delegate
            {
                // Each call of the predicate moves the pointer again, 5 px inside the right edge,
                // while the button stays down.
                Mouse(View, "OnMouseMove", View.Width - 5, 10);
                return View.HorizontalScroll.Value == View.HorizontalScroll.Maximum;
            }));
            Mouse(View, "OnMouseUp", View.Width - 5, 10);
        }

        [Fact]
        public void GridEditsUndo()
        {
            Mouse(View, "OnMouseDown", Body(b.View).X, Body(b.View).Y);
            Type(ui.PropGrid, "30", "Задержка");
            Type(ui.PropGrid, "Склад 2", "Помещение");
            // Undo goes back through the edits in reverse: "Помещение" returns to empty, then
            // "Задержка" returns to 5, and redo reapplies 30.
            Menu("Правка", "Отменить");
            Assert.Equal("", Row(ui.PropGrid, "Помещение").Value);
            Menu("Правка", "Отменить");
            Assert.Equal("5", Row(ui.PropGrid, "Задержка").Value.ToString());
            Menu("Правка", "Повторить");
            Assert.Equal("30", Row(ui.PropGrid, "Задержка").Value.ToString());
            // The grid may show another row selected now; an edit there undoes to its own old value.
            object before = Row(ui.PropGrid).Value;
            // Without a row name, Type edits whichever row is selected, which is why the check
            // compares with that row's own earlier value.
            Type(ui.PropGrid, "Склад 3");
            Menu("Правка", "Отменить");
            Assert.Equal(before, Row(ui.PropGrid).Value);
        }

        [Fact]
        public void LibraryDropsElementsUndoably()
        {
            Assert.Equal(new[] { "Модуль", "Шлейф" }, ui.LibraryList.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
            // The drop carries the library name as text.
            Raise(View, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.Text, "Модуль"), 0, 300, 200, DragDropEffects.Copy, DragDropEffects.Copy));
            Assert.Equal("Модуль", Doc.GetObject(3).Name);
            // The new element is placed at View.LastUsedPoint.
            Assert.Equal(View.LastUsedPoint, Doc.GetObject(3).View.Position);
            Menu("Правка", "Отменить");
            Assert.Equal(3, Doc.GetObjectsCount());
            Menu("Правка", "Повторить");
            Assert.Equal(4, Doc.GetObjectsCount());
        }

        [Fact]
        public void ElementAndGroupMenus()
        {
            Rename("Шлейф А");
            Click(a.View.ContextMenu, "Переименовать");
            Assert.Equal("Шлейф А", a.Name);
            // The rename called with false leaves the name unchanged, and the one undo then
            // returns to the project's original name.
            Rename("Ошибка", false);
            Click(a.View.ContextMenu, "Переименовать");
            Assert.Equal("Шлейф А", a.Name);
            Menu("Правка", "Отменить");
            Assert.Equal("Шлейф 1 этаж", a.Name);

            OnDialog<ChangeMaskForm>(f =>
            {
                ((CheckBox)Field<FlowLayoutPanel>(f, "flowLayoutPanel1").Controls[1]).Checked = true;
                Field<Button>(f, "button1").PerformClick();
            });
            Click(a.View.ContextMenu, "Изменить маску");
            Assert.Equal(3u, a.Model.UnitMask);

            Click(a.View.ContextMenu, "Копировать");
            // The copy pastes in from the view's own menu as object 3, and its context-menu delete
            // removes it again.
            Click(View.NewMenu, "Вставить");
            Assert.Equal(4, Doc.GetObjectsCount());
            Click(Doc.GetObject(3).View.ContextMenu, "Удалить");
            Assert.Equal(3, Doc.GetObjectsCount());

            View.AppendSelectedObject(a.View);
            View.AppendSelectedObject(b.View);
            // A row lines the elements up on Y and a column lines them up on X.
            Click(View.GroupSelection.View.ContextMenu, "Расположить в ряд");
            Assert.Equal(a.View.Position.Y, b.View.Position.Y);
            Click(View.GroupSelection.View.ContextMenu, "Расположить в столбик");
            Assert.Equal(a.View.Position.X, b.View.Position.X);
            // The group delete removes both (3 → 1), and undo brings back the same instances at
            // indices 1 and 2.
            Click(View.GroupSelection.View.ContextMenu, "Удалить");
            Assert.Equal(1, Doc.GetObjectsCount());
            Menu("Правка", "Отменить");
            Assert.Equal(new BaseObjectManager[] { a, b }, new[] { Doc.GetObject(1), Doc.GetObject(2) });
            View.AppendSelectedObject(a.View);
            View.AppendSelectedObject(b.View);
            // Cut then paste leaves 3 objects again.
            Click(View.GroupSelection.View.ContextMenu, "Вырезать");
            Assert.Equal(1, Doc.GetObjectsCount());
            Click(View.NewMenu, "Вставить");
            Assert.Equal(3, Doc.GetObjectsCount());
        }

        [Fact]
        public void ChannelMenusAndConnections()
        {
            Rename("Тревога");
            Click(Out(a, 0).ContextMenu, "Переименовать");
            Assert.Equal("Тревога", a.Model.Outputs[0].Name);

            OnDialog<EditComandsForm>(f =>
            {
                // Device entry 2 with command 0 gives code 0x0101 as the output's first
                // instruction.
                Field<ComboBox>(f, "comboDevice").SelectedIndex = 2;
                Field<ComboBox>(f, "comboCommand").SelectedIndex = 0;
                Field<Button>(f, "btnAddCommand").PerformClick();
                Field<Button>(f, "btnOk").PerformClick();
            });
            Click(Out(a, 0).ContextMenu, "Изменить список команд");
            Assert.Equal(0x0101, a.Model.Outputs[0].GetInstruction(0).Code);

            // The input object is kept so that the link can be checked on it after each change.
            InputChannel lockIn = b.Model.Inputs[1];
            // From the middle of the output's label, which no input group covers.
            Drag(View, Center(Out(a, 1)), Center(In(b, 1)));
            Assert.Same(a.Model.Outputs[1], lockIn.Output(0));

            OnDialog<SelectObjectForm>(f =>
            {
                // Replacing the dialog's list with b's output 0 and accepting moves the link
                // there.
                Field<ListBox>(f, "selectedOutputsList").Items.Clear();
                Field<ListBox>(f, "selectedOutputsList").Items.Add(b.Model.Outputs[0]);
                f.AcceptButton.PerformClick();
            });
            Click(In(b, 1).ContextMenu, "Редактировать входной канал");
            Assert.Same(b.Model.Outputs[0], lockIn.Output(0));

            // The OutputLpView under b's input shows the linked output: renaming it renames b's
            // output 0, and "Отключить" removes the link.
            OutputLpView pin = Find<OutputLpView>(In(b, 1), v => true);
            Rename("Сост. 2");
            Click(pin.ContextMenu, "Переименовать");
            Assert.Equal("Сост. 2", b.Model.Outputs[0].Name);
            Click(pin.ContextMenu, "Отключить");
            Assert.Equal(0, lockIn.OutputsCount());
        }
    }
}
