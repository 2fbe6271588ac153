/*
 * Context-menu view for a link point whose parent is an OutputPortView. It offers only a rename
 * item, which records the rename for undo, and it shows no name of its own.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    public class InputLpView : LinkObjectView
    {
        public InputLpView():base(null)
        {
            FillContextMenu();
        }

         private void FillContextMenu()
        {
            
            ToolStripItem menuItem = ContextMenu.Items.Add("Переименовать");
            menuItem.Click += new EventHandler(RenameMenu_Click);
            
        }


        private void RenameMenu_Click(object sender, EventArgs e)
        {
            RenamePointAddToUndoList(((ToolStripItem)sender).Bounds.Location);
        }

        public new OutputPortView Parent
        {
            get { return (OutputPortView)base.Parent; }
            set { base.Parent = value; }
        }

        public override string GetDisplayName()
        {
            return "";
        }

        /// <summary>
        /// Renaming is ignored here because this view holds no name to change.
        /// </summary>
        public override void SetName(string s)
        {
        }
    }
}
