/*
 * Wraps a WinForms ListView in which each item carries a PhysicalManager in its Tag. The
 * constructor turns on owner drawing, so items are painted by _list_DrawItem with the related
 * output's name. Pressing on an item starts a copy drag whose data is the item's index as text.
 * Refresh rebuilds the list from the outputs of the monitor input port, destroying physical points
 * whose output has gone and creating missing ones.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ContManager
{
    public class ObjectsListView
    {
        private ListView _list = null;
        public ObjectsListView(ListView list)
        {
            _list = list;
            _list.OwnerDraw = true;
            _list.DrawItem += new DrawListViewItemEventHandler(_list_DrawItem);
            _list.MouseDown += new MouseEventHandler(_list_MouseDown);

        }

        /// <summary>
        /// Casts the object at index 0 of the main manager to DdoManager and looks up its input
        /// port tagged "monIn".
        /// </summary>
        public static InputPort GetMonitorInput()
        {
            DdoManager ddoManager = (DdoManager)ConfiguratorUI.MainManager.GetObject(0);
            return ddoManager.Model.GetInputByTag("monIn");
        }

        void _list_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            PhysicalManager pm = (PhysicalManager)e.Item.Tag;
            // An item without a manager in its Tag is not drawn at all.
            if (pm == null)
                return;
            if ((e.State & ListViewItemStates.Selected) != 0)
            {
                e.Graphics.FillRectangle(Brushes.LightBlue, e.Bounds);
                e.DrawFocusRectangle();
            }
            else
            {
                e.DrawBackground();
            }
            // Setting an item's text or colour asks for another draw, so only a change is set.
            if (e.Item.Text != pm.RelatedOutput.Name)
                e.Item.Text = pm.RelatedOutput.Name;
            // Points already placed on the plan are drawn gray, and the others black.
            Color foreColor = ConfiguratorUI.PlanControllerStatic.ObjectIsOnPlan(pm) ? Color.LightGray : Color.Black;
            if (e.Item.ForeColor != foreColor)
                e.Item.ForeColor = foreColor;
            e.DrawText();
        }

        void _list_MouseDown(object sender, MouseEventArgs e)
        {
            var info = _list.HitTest(e.X, e.Y);
            if (info.Item != null)
            {
                // Drop targets receive the index as a string and can turn it back into a manager
                // with GetPointManager.
                _list.DoDragDrop(info.Item.Index.ToString(), DragDropEffects.Copy);
            }
        }

        public void AddPoint(PhysicalManager pm)
        {
            // Nothing is added without a related output, because that output's name becomes the
            // item text.
            if ((pm == null) || (pm.RelatedOutput == null))
                return;
            ListViewItem lvi = _list.Items.Add(pm.RelatedOutput.Name);
            lvi.Tag = pm;
        }

        public void RemovePoint(PhysicalManager pm)
        {
            ListViewItem itemDelete = null;
            foreach (ListViewItem lvi in _list.Items)
            {
                // Tags are compared by reference, and only the first matching item is removed.
                if (lvi.Tag == pm)
                {
                    itemDelete = lvi;
                    break;
                }
            }
            if (itemDelete != null)
                _list.Items.Remove(itemDelete);
        }

        public PhysicalManager GetPointManager(int idx)
        {
            // Indices at or past the item count yield null.
            if (idx >= _list.Items.Count)
                return null;
            PhysicalManager man = (PhysicalManager)_list.Items[idx].Tag;
            return man;
        }

        public void OnDdoManagerDropSuccess(PhysicalManager selected)
        {           
            // The repaint re-runs _list_DrawItem, so the gray or black text follows the plan's new
            // contents.
            _list.Invalidate();
        }

        internal void ClearPoints()
        {
            PhysicalManager man;
            foreach (ListViewItem lvi in _list.Items)
            {
                man = (PhysicalManager)lvi.Tag;
                // Clearing the list also destroys every listed output's physical point.
                man.RelatedOutput.DestroyPhysicalPoint();
            }
            _list.Items.Clear();
        }

        /// <summary>
        /// удаление самостоятельных physical managerов
        /// </summary>
        internal void Refresh()
        {
            InputPort monitor = GetMonitorInput();

            //удаляем все, чьего объекта больше нет
            for (int i = 0; i < _list.Items.Count; i++)
            {
                PhysicalManager man = (PhysicalManager)_list.Items[i].Tag;
                // Orphaned points are destroyed before the items are cleared, because after the
                // Clear the managers can no longer be reached from the list.
                if (monitor.ContainsOutput(man.RelatedOutput) == false)
                {
                    man.RelatedOutput.DestroyPhysicalPoint();
                }
            }
            _list.Items.Clear();
            //добавляем новый
            for (int i = 0; i < monitor.OutputsCount(); i++)
            {
                OutputPort op = monitor.Output(i);
                // AddPoint ignores a null manager, so a missing point is created first. Items are
                // then re-added in the monitor's output order.
                if (op.PhysicalPoint == null)
                    op.CreatePhysicalPoint();
                AddPoint(op.PhysicalPoint);
            }
        }

    }
}
