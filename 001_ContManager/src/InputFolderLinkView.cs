/*
 * Draws the pin of an input folder that links to one output folder, as a light-gray 16×12 link
 * pin. Its label combines the output folder's name with its model's name. The "Отключить" menu
 * item and a double-click both clear the main view's selection and then call MutualDisconnect on
 * the connected output folder, passing the parent input folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    /// <summary>
    /// отображение запоминающегося пина
    /// </summary>
    class InputFolderLinkView : LinkObjectView
    {
        protected OutputFolderView folder = null;
        protected InputFolderView parentFolder = null;

        public InputFolderLinkView(InputFolderView p, OutputFolderView f)
            : base(null)
        {
            folder = f;
            parentFolder = p;
            Size = new Size(16, 12);
            PinColor = Color.LightGray;
            FillContextMenu();
        }

        private void FillContextMenu()
        {
            ToolStripItem menuItem = ContextMenu.Items.Add("Отключить");
            menuItem.Click += new EventHandler(DisconnectClick);
        }

        private void DisconnectClick(object sender, EventArgs e)
        {
            ConfiguratorUI.MainView.Deselect();
            ConnectedFolder.MutualDisconnect(ParentFolder);
        }

        public OutputFolderView ConnectedFolder
        {
            get
            {
                return folder;
            }
        }

        public InputFolderView ParentFolder
        {
            get
            {
                return parentFolder;
            }
        }

        /// <summary>
        /// The label is built from the folder, so SetName from the base class does not change what
        /// is shown.
        /// </summary>
        public override string GetDisplayName()
        {
            return folder.Name + ", " + folder.Model.Name;
        }

        /// <summary>
        /// This replaces the base rename on double-click and does not check the button, so any
        /// double-click disconnects.
        /// </summary>
        public override void OnMouseDoubleClick(MouseEventArgs e, Point realPoint)
        {
            ConfiguratorUI.MainView.Deselect();
            ConnectedFolder.MutualDisconnect(ParentFolder);
        }
    }
}
