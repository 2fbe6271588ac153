/*
 * Wraps an existing WinForms ListView so it lists the plans of a PlanController and adds a context
 * menu to add or delete plans. Each item's Tag holds its Plan, which is how removal and selection
 * find the model object. Add and remove update both the list and the controller, while Update
 * rebuilds the items from the controller. SelectionChanged passes on the selected Plan, or null
 * when nothing is selected.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    /// <summary>
    /// Listview with special behaviour. 
    /// Has its SelectionChanged event.
    /// All other user controlled behaviour is in constructor.
    /// </summary>
    public class PlanListView
    {
        public delegate void PlanPassDelegate(Plan selected);
        public event PlanPassDelegate SelectionChanged;
        /// <summary>
        /// The list and the controller are supplied by the caller; the handlers attached in the
        /// constructor are never detached.
        /// </summary>
        ListView _list = null;
        PlanController _ctrl = null;

        public PlanListView(PlanController plc, ListView list)
        {
            _ctrl = plc;
            _list = list;
            _list.SelectedIndexChanged += new System.EventHandler(this.listSelectedIndexChanged);
            _list.ContextMenu = new ContextMenu();
            _list.ContextMenu.Popup += new System.EventHandler(this.ContextMenu_Popup);
            // Popup relies on this order: index 0 is add and index 1 is remove.
            MenuItem menuItem = _list.ContextMenu.MenuItems.Add("Добавить план");
            menuItem.Click += new System.EventHandler(this.AddPlanMenuItemClick);
            menuItem = _list.ContextMenu.MenuItems.Add("Удалить план");
            menuItem.Click += new System.EventHandler(this.RemovePlanMenuItemClick);
        }

        void ContextMenu_Popup(object sender, EventArgs e)
        {
            // Only one item is offered at a time: add when nothing is selected, remove otherwise.
            if (_list.SelectedItems.Count == 0)
            {
                _list.ContextMenu.MenuItems[0].Visible = true;
                _list.ContextMenu.MenuItems[1].Visible = false;
            }
            else
            {
                _list.ContextMenu.MenuItems[0].Visible = false;
                _list.ContextMenu.MenuItems[1].Visible = true;
            }
        }

        void RemovePlanMenuItemClick(object sender, System.EventArgs e)
        {
            while (_list.SelectedIndices.Count > 0)
            {
                // Index 0 is read each time because RemoveAt shifts the remaining selected indices
                // down until none are left.
                Plan p = (Plan)_list.Items[_list.SelectedIndices[0]].Tag;
                _list.Items.RemoveAt(_list.SelectedIndices[0]);
                _ctrl.DeletePlan(p);
            }
        }

        void AddPlanMenuItemClick(object sender, System.EventArgs e)
        {
            AddPlanForm form = new AddPlanForm();
            form.ShowDialog();
            // A null CreatedPlan after the dialog closes means no plan was made, so nothing
            // changes.
            if (form.CreatedPlan != null)
            {
                _ctrl.AddPlan(form.CreatedPlan);
                ListViewItem pl = _list.Items.Add(form.CreatedPlan.Name);
                pl.Tag = form.CreatedPlan;
                // Selecting the new item fires SelectedIndexChanged, so subscribers receive the
                // added plan.
                pl.Selected = true;
            }
        }
        
        public void Update()
        {
            // Clearing drops the current selection before the items are rebuilt in controller
            // order.
            _list.Items.Clear();
            for (int i = 0; i < _ctrl.GetPlansCount(); i++)
            {
                ListViewItem item = _list.Items.Add(_ctrl.GetPlan(i).Name);
                item.Tag = _ctrl.GetPlan(i);
            }
        }

        // Event re-translator from Plan to Property Grid
        private void listSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // With several items selected, only the first selected plan is passed on.
            if (_list.SelectedIndices.Count > 0)
            {
                if (SelectionChanged != null)
                    SelectionChanged((Plan)_list.SelectedItems[0].Tag);
            }
            else
            {
                if (SelectionChanged != null)
                    SelectionChanged(null);
            }
        }
    }
}
