/*
 * Input-side folder view that holds the wire links from this input folder to output folders of
 * other objects. Each link is an InputFolderLinkView stored in the header, and every query here
 * walks the header looking for those link objects. SaveConnections writes each link as the owning
 * model's index in ConfiguratorUI.MainManager plus the output folder's index in its parent,
 * recursing into nested input folders. LoadConnections reads the same indices back, so it only
 * works once every object has been added to the main manager in the order it was saved.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;


namespace ContManager
{
    public class InputFolderView:FolderView
    {
        /// <summary>
        /// Holds the port as InputPort; the Channel setter casts, so any other Port type fails
        /// there.
        /// </summary>
        private InputPort _channel = null;
        /// <summary>
        /// XML element and attribute names shared by SaveConnections and LoadConnections; changing
        /// one breaks reading earlier files.
        /// </summary>
        private string KConnectionTag = "Connected";
        private string KOutIdx = "outIdx";
        private string KModelIdx = "modelIdx";
        private string KInIdx = "idx";
        private string KInnerTag = "Inner";

        public InputFolderView(InputPort c)
            : base(c) { }

        /// <summary>
        /// ELeft places the folder's link points on the left edge, the side where inputs attach.
        /// </summary>
        public InputFolderView(InputPort c, bool alwaysMinimal)
            : base(LinkDirection.ELeft, c, alwaysMinimal) { }

        public override Port Channel
        {
            get
            {
                return _channel;
            }
            protected set
            {
                _channel = (InputPort)value;
            }
        }

        /// <summary>
        /// The duplicate check means calling this twice for the same output folder still leaves a
        /// single link.
        /// </summary>
        public void ConnetOutputFolderView(OutputFolderView outFolder)
        {
            if (IsFolderConnected(outFolder)) return;
            InputFolderLinkView iflv = new InputFolderLinkView(this, outFolder);
            header.AddLinkPoint(iflv);
        }
        /// <summary>
        /// Removes only the first link pointing at the given folder and stops; nothing happens if
        /// none is found.
        /// </summary>
        public void DisconnetOutputFolderView(OutputFolderView outFolder)
        {
            foreach (BaseObjectView p in header)
            {
                if (p.GetType() == typeof(InputFolderLinkView))
                {
                    InputFolderLinkView iflv = (InputFolderLinkView)p;
                    if (iflv.ConnectedFolder == outFolder)
                    {
                        header.RemoveLinkPoint(iflv);
                        return;
                    }
                }
            }
        }
        public bool IsFolderConnected(OutputFolderView outFolder)
        {
            foreach (BaseObjectView p in header)
            {
                if (p.GetType() == typeof(InputFolderLinkView))
                {
                    InputFolderLinkView iflv = (InputFolderLinkView)p;
                    if (iflv.ConnectedFolder == outFolder)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the output folders in header order; a folder linked twice would appear twice.
        /// </summary>
        public OutputFolderView[] ConnectedFolders()
        {
            // A folder with no header has no links, so an empty array is returned instead of
            // failing in the loop.
            if (header == null) return new OutputFolderView[] { };
            
            List<OutputFolderView> res = new List<OutputFolderView>();
            
            foreach (BaseObjectView p in header)
            {
                if (p.GetType() == typeof(InputFolderLinkView))
                {
                    InputFolderLinkView iflv = (InputFolderLinkView)p;
                    res.Add(iflv.ConnectedFolder);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Counts every entry in the header, not just link views.
        /// </summary>
        public bool AnyOutputFoldersConnected
        {
            get { return header.Count > 0; }
        }

        /// <summary>
        /// Writes one Connected element per link, then one Inner element per nested input folder
        /// that has links. E.g. a link to the third output folder of the second object gives
        /// Connected with modelIdx="1" and outIdx="2".
        /// </summary>
        internal void SaveConnections(XmlNode chanNode, XmlDocument doc)
        {
            if (header != null)
            {
                foreach (BaseObjectView p in header)
                {
                    if (p.GetType() == typeof(InputFolderLinkView))
                    {
                        InputFolderLinkView iflv = (InputFolderLinkView)p;
                        int folderIdxInParent = iflv.ConnectedFolder.GetIndexInParent();
                        // The model index is the connected object's position in the main manager's
                        // list, so the saved file depends on that list's order.
                        int modelIdx = ConfiguratorUI.MainManager.GetObjectIndex(iflv.ConnectedFolder.Model.Manager);
                        
                        XmlNode el = doc.CreateNode(XmlNodeType.Element, KConnectionTag, null);
                        el.Attributes.Append(doc.CreateAttribute(KModelIdx));
                        el.Attributes[KModelIdx].Value = modelIdx.ToString();
                        el.Attributes.Append(doc.CreateAttribute(KOutIdx));
                        el.Attributes[KOutIdx].Value = folderIdxInParent.ToString();
                        chanNode.AppendChild(el);
                    }
                }
            }
            
            // Nested input folders are saved recursively under an Inner element that records their
            // index within this folder.
            for (int j = 0; j < this.Count; j++)//внутренние порты-папки
            {
                if (this[j].GetType().IsAssignableFrom(typeof(InputFolderView)))
                {
                    InputFolderView otif = (InputFolderView)this[j];
                    // Nested folders with nothing connected are skipped, so their Inner element
                    // never appears.
                    if (otif.AnyOutputFoldersConnected)//вход-папка подключена
                    {
                        XmlNode inerNode = doc.CreateNode(XmlNodeType.Element, KInnerTag, null);
                        inerNode.Attributes.Append(doc.CreateAttribute(KInIdx));
                        inerNode.Attributes[KInIdx].Value = otif.GetIndexInParent().ToString();
                        chanNode.AppendChild(inerNode);
                        otif.SaveConnections(inerNode, doc);
                    }

                }
            }
        }

        /// <summary>
        /// Reverses SaveConnections: Connected children create links, Inner children recurse into
        /// the nested folder at the stored index.
        /// </summary>
        internal void LoadConnections(XmlNode n)
        {
            foreach (XmlNode xchan in n.ChildNodes)
            {
                if (xchan.Name.CompareTo(KConnectionTag) == 0)
                {
                    int outIdx = Convert.ToInt32(xchan.Attributes[KOutIdx].Value);
                    int modelIdx = Convert.ToInt32(xchan.Attributes[KModelIdx].Value);
                    // The saved model index is resolved against the current main manager list, so
                    // objects must already be loaded in their saved order.
                    DdoManager oc = (DdoManager)ConfiguratorUI.MainManager.GetObject(modelIdx);       
                    OutputFolderView ifv = (OutputFolderView)oc.View.OutputFolder[outIdx];
                    ConnetOutputFolderView(ifv);
                    // The output side is told about the new link as well, keeping both ends of the
                    // wire in step.
                    ifv.AcceptConnection();
                }
                else if (xchan.Name.CompareTo(KInnerTag) == 0)
                {
                    int inIdx = Convert.ToInt32(xchan.Attributes[KInIdx].Value);
                    // The index picks the nested folder by position within this folder, matching
                    // GetIndexInParent at save time.
                    InputFolderView ifv = (InputFolderView)this[inIdx];
                    ifv.LoadConnections(xchan);
                }
            }
        }
   }
}
