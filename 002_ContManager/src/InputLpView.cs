/*
 * A view for an input link point whose context menu offers only renaming. The rename item hands
 * its own location to RenamePointAddToUndoList, and Parent is the base parent seen as an
 * OutputChannelView.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    public class InputLpView : LinkObjectView
    {
        public InputLpView()
            : base(null)
        {
            this.FillContextMenu();
        }

        private void FillContextMenu()
        {
            ToolStripItem renameItem;
            renameItem = this.ContextMenu.Items.Add("Переименовать");
            renameItem.Click += new EventHandler(RenameMenu_Click);
        }

        private void RenameMenu_Click(object sender, EventArgs e)
        {
            // Bounds is measured within the context menu, not on screen.
            RenamePointAddToUndoList(((ToolStripItem)sender).Bounds.Location);
        }

        public OutputChannelView Parent
        {
            get
            {
                // Throws InvalidCastException if the parent is another view type.
                return (OutputChannelView)base.Parent;
            }
            set
            {
                base.Parent = value;
            }
        }

        public override string GetDisplayName()
        {
            return "";
        }

        public override string GetName()
        {
            return "";
        }

        public override void SetName(string s)
        {
        }
    }
}
