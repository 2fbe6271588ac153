/*
 * Builds the palette of creatable objects from the XML description files in the "description"
 * folder. Update creates one prototype per file and keeps three parallel lists (file path,
 * prototype, name) at the same index, then shows only the objects not marked invisible in the
 * ListView, each with its small icon. CreateNewObject looks up a name in those lists, builds a new
 * object from the matching file, adds it to the main manager and records a CommandCreate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Drawing;

namespace ContManager
{
    public class ObjectsLibrary
    {
        private ListView _list;

        /// <summary>
        /// Index 0 is the generic icon added in the constructor; each icon found in a description
        /// file is appended after it.
        /// </summary>
        private ImageList _smallImages = new ImageList();
        private string KLibraryDir = "description";
        private string KImagePathDir = "description\\img";
        private List<String> filePath = new List<string>(50);
        private List<String> objectNames = new List<string>(50);
        private List<BaseObjectManager> prototypes = new List<BaseObjectManager>(50);

        public ObjectsLibrary(ListView lv)
        {
            _list = lv;
           
            // Added before Update so index 0 exists as the fallback icon for items without their
            // own.
            _smallImages.Images.Add(Image.FromFile("img/generic.png"));
            _list.SmallImageList = _smallImages;
            Update();
        }
        /// <summary>
        /// Clears the list view and all three lists together so that their indexes stay matched.
        /// </summary>
        public void Update()
        {
            _list.Clear();
            filePath.Clear();
            prototypes.Clear();
            objectNames.Clear();
            DirectoryInfo diLibrary = new DirectoryInfo(KLibraryDir);
            FileInfo[] files = null;
            try
            {
                // If the folder is missing or cannot be read, the library stays empty.
                files = diLibrary.GetFiles();
            }
            catch
            {
                return;
            }
            foreach (FileInfo fi in files)
            {
                filePath.Add(Path.Combine(KLibraryDir, fi.Name));
                prototypes.Add(DdoManager.Create(new Point(0, 0), fi.FullName));
                // Every file is recorded here, including hidden ones, so CreateNewObject can still
                // find hidden objects by name.
                objectNames.Add(prototypes[prototypes.Count - 1].Name);
                // Stays 0, the generic icon, when the file names no small icon.
                int ii=0;
                if (ObjectVisibilityFromXml(fi.FullName,ref ii))
                {
                    _list.Items.Add(prototypes[prototypes.Count - 1].Name);
                    _list.Items[_list.Items.Count - 1].ImageIndex = ii;
                }
            }
        }
        /// <summary>
        /// Opens the file a second time, with external resolution turned off on the reader and the
        /// document, to read only the VisualProperties and StaticSection children of the root.
        /// </summary>
        private bool ObjectVisibilityFromXml(string path,ref int ii)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreComments = true;
            readerSettings.XmlResolver = null;
            XmlTextReader textReader = new XmlTextReader(path);
            textReader.XmlResolver = null;
            XmlReader xmlreader = XmlReader.Create(textReader, readerSettings);
            XmlDocument f = new XmlDocument();
            f.XmlResolver = null;
            f.Load(xmlreader);
            textReader.Close();
            XmlNodeList list = f.DocumentElement.ChildNodes;
            bool visible = true;
            foreach (XmlNode n in list)
            {
                if (n.Name.Equals("VisualProperties"))
                {
                    if (n.Attributes["Visible"] != null)
                        if (n.Attributes["Visible"].Value == "0")
                            visible = false;
                }
                if (n.Name.Equals("StaticSection"))
                {
                    foreach (XmlNode nn in n.ChildNodes)
                    {
                        // Takes the first Icon with a "small" attribute; the image file is
                        // resolved under description\img and is added to the image list on every
                        // call.
                        if (nn.Name.Equals("Icon") && nn.Attributes["small"] != null)
                        {
                            string s = nn.Attributes["small"].Value;
                            _smallImages.Images.Add(Image.FromFile(Path.Combine(KImagePathDir, s)));
                            ii = _smallImages.Images.Count - 1;
                            break;
                        }
                    }
                }
            }

            return visible;
        }
        public void CreateNewObject(string objectName, Point position)
        {
            // Uses the first object with that name; an unknown name does nothing.
            int ii = objectNames.IndexOf(objectName);
            if (ii < 0)
                return;
            // Builds a new object from the description file rather than reusing the prototype,
            // placed at the given position.
            DdoManager dm=DdoManager.Create(position, filePath[ii]);
            MonitorUI.MainManager.AddObject(dm);
            CommandCreate cc = new CommandCreate(dm);
            // The object is added to the manager first, and the command is then recorded for undo.
            MonitorUI.MainManager.AddCommand(cc);
        }

    }
}
