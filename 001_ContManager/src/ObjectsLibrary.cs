/*
 * Builds the palette of creatable objects from the description files in the descriptions folder.
 * Update reads each file that is not a template, creates a prototype, records its relative path
 * and name in parallel lists sharing one index, and shows visible entries in the ListView with a
 * small icon read from the file. CreateNewObject later looks a name up in those lists, creates the
 * object at a point, adds it to the main manager and records a create command so it can be undone.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

namespace ContManager
{
	public class ObjectsLibrary
	{
        /// <summary>
        /// Image 0 is the generic icon; icons read from description files are appended after it.
        /// </summary>
        private ImageList _smallImages = new ImageList();
		private ListView _list = null;

        /// <summary>
        /// Parallel lists: the entry at a given index in each list describes the same description
        /// file.
        /// </summary>
        private List<string> filePath = new List<string>(50);
        private List<string> objectNames= new List<string>(50);
        private List<BaseObjectManager> prototypes = new List<BaseObjectManager>(50);

		#region Constructor

		public ObjectsLibrary(ListView lv)
		{
			_list	= lv;

            // Added first so index 0, the default ImageIndex, shows the generic icon.
            _smallImages.Images.Add(Image.FromFile(@"img/generic.png"));

			_list.SmallImageList = _smallImages;

            Update();
		}

		#endregion

		#region Operations
		/// <summary>
		/// Clears and refills all lists and the ListView; if the folder cannot be listed it returns
		/// with everything empty.
		/// </summary>
		public void Update()
		{
            _list.Clear();
            filePath.Clear();
            prototypes.Clear();
            objectNames.Clear();
			DirectoryInfo dInfo = new DirectoryInfo(PathTools.DescriptionsFolder);
			FileInfo[] files=null;
			try
			{
				files = dInfo.GetFiles();
			}
			catch { return; }


			foreach (FileInfo info in files)
			{
                // Names starting with an underscore are templates, such as the default template,
                // and are left out.
                if (info.Name.Length > 0 && info.Name[0] == '_') //templates
                {
                    continue;
                }

                // Files that DdoManager.Create cannot turn into an object are skipped and enter
                // none of the lists.
                DdoManager desc =  DdoManager.Create(new Point(), info.FullName);
                if (desc != null)
                {
                    filePath.Add(PathTools.FormRelDescriptionFileName(info.Name));
                    prototypes.Add(desc);

                    objectNames.Add(desc.Name);
                    int ii=0;
                    
                    // Hidden objects are still recorded in the lists, so CreateNewObject can
                    // create them by name; only the ListView entry is omitted.
                    if (ObjectVisibilityFromXml(info.FullName, out ii) == true)
                    {
                        _list.Items.Add(desc.Name);
                        _list.Items[_list.Items.Count - 1].ImageIndex = ii;
                    }
                }
			}
		}

		/// <summary>
		/// Returns whether the object is visible and sets ii to its icon's index; ii stays 0
		/// (generic icon) when no small icon is given.
		/// </summary>
		private bool ObjectVisibilityFromXml(string path, out int ii)
		{
            // Read From Xml
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            // Comments are ignored and no resolver is set, so only the file's own elements are
            // read.
            XmlReader referenceFile = XmlReader.Create(new XmlTextReader(path) { XmlResolver = null }, settings);
            XmlDocument doc = new XmlDocument();
            doc.Load(referenceFile);
            referenceFile.Close();
			
			ii=0;
			bool visible = true;

			XmlNodeList sections = doc.DocumentElement.ChildNodes;
			foreach (XmlNode sectionNode in sections)
			{
				if(sectionNode.Name.Equals("VisualProperties"))
				{
                     if (sectionNode.Attributes["Visible"] != null)
                    {
                        // Visibility is off only for the exact value "0"; a missing attribute or
                        // any other value leaves it visible.
                        visible = sectionNode.Attributes["Visible"].Value != "0";
                     }
                }
				if (sectionNode.Name.Equals("StaticSection"))
				{
					foreach (XmlNode childNode in sectionNode.ChildNodes)
					{
						if (childNode.Name.Equals("Icon"))
						{
							if (childNode.Attributes["small"]!=null)
							{
								string iconFile = childNode.Attributes["small"].Value;
								if (iconFile != string.Empty)
								{
                                    // smalllImages - папка для списка объектов
                                    string smallImagesPath = PathTools.FormFullSmallImagesPathFileName(iconFile);
                                    // Backslashes are turned into forward slashes before the image
                                    // file is opened.
                                    _smallImages.Images.Add(Image.FromFile(smallImagesPath.Replace('\\', '/')));
                                    ii = _smallImages.Images.Count - 1;
                                    // Only the first icon with a non-empty small attribute is
                                    // used; the break leaves the Icon loop.
                                    break;
                                }
							}
						}
					} 
				}
			}
			return visible;
		}

		/// <summary>
		/// Looks the name up in objectNames; with duplicate names the first match's file is used.
		/// </summary>
		public void CreateNewObject(string objectName, Point position)
		{
			int idx = objectNames.IndexOf(objectName);
			if (idx < 0) return;

			DdoManager o = DdoManager.Create(position,filePath[idx]);

            if (o != null)
            {
                // Adding and then recording a CommandCreate lets the user undo the creation.
                ConfiguratorUI.MainManager.AddObject(o);
                CommandCreate command = new CommandCreate(o);
                ConfiguratorUI.MainManager.AddCommand(command);
            }
		}
		#endregion
        /// <summary>
        /// Returns the ListView's image list, which the constructor set to the same list filled by
        /// Update.
        /// </summary>
        public ImageList GetSmallIconsImageList()
        {
            return _list.SmallImageList;
        }
	}
}
