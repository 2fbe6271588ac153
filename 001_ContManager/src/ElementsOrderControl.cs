/*
 * Mirrors the main manager's objects in a list box, in the same order, and lets the user reorder
 * them. Creation and change events rebuild the whole list, removal drops only the removed items,
 * and a double-click navigates the main view to the selected object. Because list positions equal
 * main-manager indices, the move methods pass the selected index straight to MoveObject.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContManager
{
    class ElementsOrderControl
    {
        private ListBox _list = null;

        public ElementsOrderControl(ListBox lb)
        {
            _list = lb;
            _list.Items.Clear();
            _list.DoubleClick += new EventHandler(_list_DoubleClick);
            ObjController o = ConfiguratorUI.MainManager;
            o.ObjectCreated += new ObjController.ObjectPassDelegate(mainCtrl_ObjectCreated);
            o.ObjectRemoved += new ObjController.ObjectPassDelegate(mainCtrl_ObjectRemoved);
            o.ObjectChanged += new ObjController.ObjectPassDelegate(mainCtrl_ObjectChanged);
        }

        void _list_DoubleClick(object sender, EventArgs e)
        {
            BaseObjectManager mng = (BaseObjectManager)_list.SelectedItem;
            ConfiguratorUI.MainView.NavigateTo(mng);
        }

        public void Update()
        {
            ObjController o = ConfiguratorUI.MainManager;
            _list.Items.Clear();
            for (int i = 0; i < o.GetObjectsCount(); i++)
            {
                _list.Items.Add(o.GetObject(i));
            }
        }

        private void mainCtrl_ObjectChanged(BaseObjectManager[] objects)
        {
            Update();
        }

        private void mainCtrl_ObjectRemoved(BaseObjectManager[] objects)
        {
            // Removes only the reported objects rather than rebuilding, so the remaining items
            // keep their order.
            foreach (BaseObjectManager o in objects)
            {
                _list.Items.Remove(o);
            }
        }

        private void mainCtrl_ObjectCreated(BaseObjectManager[] objects)
        {
            Update();
        }

        public void MoveElementUp()
        {
            if (_list.SelectedItem == null) return;
            // Index 0 cannot move up. For example, index 3 moves to 2 in the main manager, and the
            // selection follows it to 2 so repeated clicks keep moving the same element.
            if (_list.SelectedIndex > 0)
            {
                int index = _list.SelectedIndex;
                ConfiguratorUI.MainManager.MoveObject(index, index - 1);
                _list.SelectedIndex = index - 1;
            }
        }

        public void MoveElementDown()
        {
            if (_list.SelectedItem == null) return;
            // The last item cannot move down.
            if (_list.SelectedIndex < _list.Items.Count-1)
            {
                int index = _list.SelectedIndex;
                ConfiguratorUI.MainManager.MoveObject(index, index + 1);
                _list.SelectedIndex = index + 1;
            }
        }
    }
}
