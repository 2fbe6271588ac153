/*
 * Represents one output of an input channel as a pin. Its name and label are read from the parent
 * InputChannelView, looked up by this pin's index, and its context menu offers rename and
 * disconnect.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    public class OutputLpView : LinkObjectView
    {
        public OutputLpView() : base(null) 
        {
            FillContextMenu();
        }

        private void FillContextMenu()
        {
            ToolStripItem itm;
            itm = ContextMenu.Items.Add("Переименовать");
            itm.Click += new EventHandler(RenameMenu_Click);
            itm = ContextMenu.Items.Add("Отключить");
            itm.Click += new EventHandler(RemoveMenu_Click);
        }

        private void RenameMenu_Click(object sender, EventArgs e)
        {
            RenamePointAddToUndoList(((ToolStripItem)sender).Bounds.Location);
        }

        public void RemoveMenu_Click(object sender, EventArgs e)
        {
            // Disconnecting removes this pin from the parent channel at its own index, then clears
            // the main view's selection.
            Parent.RemoveObject(this.GetIndex());
            MonitorUI.MainView.Deselect();
        }

        public new InputChannelView Parent
        {
            get
            {
                return (InputChannelView)base.Parent;
            }
            set
            {
                base.Parent = value;
            }
        }

        public override String GetDisplayName()
        {
            OutputChannel o = Parent.GetObject(this.GetIndex());
            // When the name equals the model name, only the model is shown, as "Model, Manager".
            // Otherwise the result reads "Name (Model, Manager)".
            if (o.Name.Equals(o.ModelName))
                return o.ModelName + ", " + o.Parent.Manager.Name;
            else
                return o.Name + " (" + o.ModelName + ", " + o.Parent.Manager.Name + ")";
        }

        /// <summary>
        /// The name is stored in the parent, so the lpName field from the base class is not used by
        /// this type.
        /// </summary>
        public override String GetName()
        {
            return Parent.GetName(this.GetIndex());
        }

        public override void SetName(String s)
        {
            Parent.SetName(s, this.GetIndex());
        }

    }
}
