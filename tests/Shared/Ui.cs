using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ContManager.Tests
{
    /// <summary>
    /// Drives a program's views and dialogs as the user does; linked into both test projects.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Raises a protected event handler of a control, as Windows Forms does.
        /// </summary>
        public static void Raise(Control c, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        public static void Mouse(GenericView v, string handler, int x, int y, MouseButtons b = MouseButtons.Left)
        {
            Raise(v, handler, new MouseEventArgs(b, 1, x, y, 0));
        }

        public static void Drag(GenericView v, Point from, Point to)
        {
            Mouse(v, "OnMouseDown", from.X, from.Y);
            Mouse(v, "OnMouseMove", (from.X + to.X) / 2, (from.Y + to.Y) / 2);
            Mouse(v, "OnMouseMove", to.X, to.Y);
            Mouse(v, "OnMouseUp", to.X, to.Y);
            Mouse(v, "OnMouseMove", to.X, to.Y, MouseButtons.None);
        }

        public static Point Center(BaseObjectView v)
        {
            return new Point(v.Position.X + v.Size.Width / 2, v.Position.Y + v.Size.Height / 2);
        }

        public static void Click(ToolStrip menu, string item)
        {
            foreach (ToolStripItem i in menu.Items)
                if (i.Text == item) { i.PerformClick(); return; }
            throw new ArgumentException(item);
        }

        /// <summary>
        /// A row of the grid, reached through its parents' labels; with no labels, the row the
        /// grid holds selected.
        /// </summary>
        public static GridItem Row(PropertyGrid grid, params string[] path)
        {
            GridItem item = grid.SelectedGridItem;
            if (path.Length == 0) return item;
            while (item.Parent != null) item = item.Parent;
            foreach (string label in path)
            {
                item.Expanded = item.Expandable;
                item = Child(item, label);
            }
            return item;
        }

        static GridItem Child(GridItem item, string label)
        {
            foreach (GridItem c in item.GridItems)
            {
                GridItem found = c.Label == label ? c : Child(c, label);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Types text into a row of the grid as the user does under Mono: a click selects the
        /// row's item, then Enter has the item set the value and report the change.
        /// </summary>
        public static void Type(PropertyGrid grid, string text, params string[] path)
        {
            GridItem item = Row(grid, path);
            if (path.Length > 0) grid.SelectedGridItem = item;
            object[] args = { text, null };
            Assert.True((bool)item.GetType().GetMethod("SetValue", new[] { typeof(object), typeof(string).MakeByRefType() }).Invoke(item, args), item.Label);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Runs answer on the dialog the next job opens, from a timer of the UI thread.
        /// </summary>
        public static void OnDialog<T>(Action<T> answer) where T : Form
        {
            Timer t = new Timer();
            t.Interval = 50;
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f is T && f.Visible)
                    {
                        t.Stop();
                        answer((T)f);
                        return;
                    }
            };
            t.Start();
        }

        public static void Rename(string text, bool ok = true)
        {
            OnDialog<RenameForm>(f =>
            {
                Field<TextBox>(f, "textBox").Text = text;
                ((Button)(ok ? f.AcceptButton : f.CancelButton)).PerformClick();
            });
        }
    }
}
