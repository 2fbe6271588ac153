/*
 * Link point shown under an InputPortView for one linked output, with rename and disconnect menu
 * items. Its index among the parent's children selects the output it stands for.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    public class OutputLpView : LinkObjectView
    {
        public OutputLpView()
            : base(null)
        {
            FillContextMenu();
        }

        private void FillContextMenu()
        {
            
            ToolStripItem menuItem = ContextMenu.Items.Add("Переименовать");
            menuItem.Click += new EventHandler(RenameMenu_Click);

            menuItem = ContextMenu.Items.Add("Отключить");
            menuItem.Click += new EventHandler(RemoveMenu_Click);
        }


        private void RenameMenu_Click(object sender, EventArgs e)
        {
            RenamePointAddToUndoList(((ToolStripItem)sender).Bounds.Location);
        }

        /// <summary>
        /// Disconnecting removes that output from the parent's port and clears the main view's
        /// selection.
        /// </summary>
        public new void RemoveMenu_Click(object sender, EventArgs e)
        {
            Parent.RemoveObject(GetIndexInParent());

            ConfiguratorUI.MainView.Deselect();
        }

        public new InputPortView Parent
        {
            get { return (InputPortView)base.Parent; }
            set { base.Parent = value; }
        }

        /// <summary>
        /// Shows "Model, Manager" when the output keeps its model name, and "Name (Model, Manager)"
        /// otherwise, for example "Alarm (Out1, Panel)".
        /// </summary>
        public override string GetDisplayName()
        {
            OutputPort curOut = Parent.GetObject(GetIndexInParent());

            if (curOut.Name.Equals(curOut.ModelName))
                return curOut.ModelName + ", " + curOut.ElementModel.Manager.Name;
            else
                return curOut.Name + " (" + curOut.ModelName + ", " + curOut.ElementModel.Manager.Name + ")";

        }

        public override void SetName(string s)
        {
            Parent.SetName(s, GetIndexInParent());
        }
    }
}
