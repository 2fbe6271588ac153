/*
 * Manages one point placed on a floor plan and tied to an output port. Create builds the object
 * together with its PhysicalObjectView and context menu. InitFromXml applies a style file that
 * sets the view's color, shape and size and fills a list of per-state display styles. Save and
 * Load store the port's path and name plus those state styles, alongside what the base class
 * writes. The state styles are the collection shown in the property grid when the point is
 * selected.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;

namespace ContManager
{
    public class PhysicalManager : BaseObjectManager
    {
        /// <summary>
        /// Holds StateStyleFlag entries, with at most one per state style Id, as enforced by
        /// AppendStateStyle.
        /// </summary>
        AssociativeArray stateStyles = new AssociativeArray();
        private const String KPathAttribute = "path";
        private const String KNameAttribute = "name";
        private Plan _parentPlan = null;
        OutputPort relatedOutput = null;

        private String KStateStyles = "StateStyles";
        
        public PhysicalManager()
        {
            exportName = "PhysicalManager";
        }

        public AssociativeArray StateStyles
        {
            get { return stateStyles; }
        }

        /// <summary>
        /// The view is set before FillMenu because FillMenu hooks into the view's context menu.
        /// </summary>
        public static PhysicalManager Create(OutputPort relOut)
        {
            PhysicalManager newObj = new PhysicalManager();
            newObj.View = new PhysicalObjectView();
            newObj.View.Manager = newObj;
            newObj.RelatedOutput = relOut;
            newObj.FillMenu();
            return newObj;
        }

        public void FillMenu()
        {
            AddMenuItem("Установить размер элемента на плане", new EventHandler(SetScaleMenu_Click));
            AddMenuItem("Удалить элемент", new EventHandler(RemoveItemMenu_Click));
            // Repaints the main plan view whenever the menu closes, whichever item was chosen.
            View.ContextMenu.Closed += new ToolStripDropDownClosedEventHandler(ContextMenu_Closed);
        }

        void ContextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            ConfiguratorUI.MainPhysicalView.Invalidate();
        }

        protected void SetScaleMenu_Click(object sender, EventArgs e)
        {
            ConfiguratorUI.MainPhysicalView.SwitchScaleMode();
        }

        /// <summary>
        /// Removal is delegated to the port; nothing happens when no port is linked.
        /// </summary>
        protected void RemoveItemMenu_Click(object sender, EventArgs e)
        {
            OutputPort o = RelatedOutput;
            if (o != null)
            {
                o.DestroyPhysicalPoint();
            }
        }

        public Plan ParrentPlan 
        {
            get { return _parentPlan;}
            set { _parentPlan = value; }
        }

        /// <summary>
        /// Reads the first six characters as hexadecimal red, green and blue pairs, so "FF8000"
        /// gives 255, 128, 0. Text that is shorter or not hex makes Substring or Parse throw, and
        /// any characters after the sixth are ignored.
        /// </summary>
        public static Color stringToColor(String paramValue)
        {
            Int32 param_r = Int32.Parse(paramValue.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            Int32 param_g = Int32.Parse(paramValue.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            Int32 param_b = Int32.Parse(paramValue.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            return Color.FromArgb(param_r, param_g, param_b);
        }

        /// <summary>
        /// Returns true only when the root has a BaseStyle child; state styles alone still leave
        /// the result false. Existing state styles are cleared first, even if loading then fails.
        /// </summary>
        public bool InitFromXml(String file)
        {
            ClearStateStyles();
            bool success = false;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            file = PathTools.FormFullPointStyleFileName(file);
            XmlTextReader textReader = new XmlTextReader(file);
            // With no resolver set, external entities and DTDs referenced by the file are not
            // fetched.
            textReader.XmlResolver = null;
            XmlReader reader = XmlReader.Create(textReader, settings);
            
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);
            // The document is fully loaded at this point, so the reader can be closed.
            textReader.Close();

            XmlNodeList rootNodes = doc.DocumentElement.ChildNodes;
            foreach (XmlNode curNode in rootNodes)
            {
                if (curNode.Name.Equals("BaseStyle"))
                {
                    success = true;
                    if (curNode.Attributes["color"] != null)
                    {
                        View.RectangleColor = stringToColor(curNode.Attributes["color"].Value);
                    }
                    if (curNode.Attributes["viewStyle"] != null)
                    {
                        Int32 viewStyle = Int32.Parse(curNode.Attributes["viewStyle"].Value);
                        View.ShapeType = viewStyle;
                    }
                    // Width and height are applied separately, each keeping the other current
                    // dimension, so either attribute may be omitted.
                    if (curNode.Attributes["width"] != null)
                    {
                        Int32 size_param = Int32.Parse(curNode.Attributes["width"].Value);
                        Size newSize = new Size(size_param, View.Size.Height);
                        View.Size = newSize;
                    }
                    if (curNode.Attributes["height"] != null)
                    {
                        Int32 size_param = Int32.Parse(curNode.Attributes["height"].Value);
                        Size newSize = new Size(View.Size.Width, size_param);
                        View.Size = newSize;
                    }
                }
                else if (curNode.Name.Equals("StateStyles"))
                {
                    foreach (XmlNode childStateNode in curNode.ChildNodes)
                    {
                        StateDisplayStyle sds = new StateDisplayStyle(childStateNode);
                        AppendStateStyle(sds);
                    }
                    
                }
            }
            return success;
        }

        /// <summary>
        /// Returns false and keeps the existing entry when a style with the same Id is already
        /// present, so the first one read wins.
        /// </summary>
        public bool AppendStateStyle(StateDisplayStyle sds)
        {
            foreach (StateStyleFlag ssf in StateStyles)
            {
                if (ssf.Value.Id == sds.Id) return false;
            }
            StateStyles.Add(new StateStyleFlag(sds));
            return true;
        }

        public void ClearStateStyles()
        {
            StateStyles.Clear();
        }

        public OutputPort RelatedOutput
        {
            get
            {
                return relatedOutput;
            }
            set
            {
                relatedOutput = value;
            }
        }

        #region BaseObjectManager Members

        public override void Create()
        {
        }

        /// <summary>
        /// RelatedOutput must be set, because its description and name are written as the path and
        /// name attributes. State styles go into one child element placed after the base content.
        /// </summary>
        public override void Save(XmlNode listRoot, XmlDocument doc)
        {
            base.Save(listRoot, doc);
            listRoot.Attributes.Append(doc.CreateAttribute(KPathAttribute));
            listRoot.Attributes[KPathAttribute].Value = RelatedOutput.PointDescription;
            listRoot.Attributes.Append(doc.CreateAttribute(KNameAttribute));
            listRoot.Attributes[KNameAttribute].Value = RelatedOutput.Name; 

            
            XmlNode statesNode = doc.CreateNode(XmlNodeType.Element, KStateStyles, null);
            foreach (StateStyleFlag ssf in StateStyles)
            {
                ssf.Value.SaveToXml(statesNode, doc);
            }
            listRoot.AppendChild(statesNode);
        }

        /// <summary>
        /// Each StateStyles child replaces the whole list, so if several are present only the last
        /// one remains. Without any such child, styles from earlier calls stay in place.
        /// </summary>
        public override void Load(XmlNode infoNode)
        {
            base.Load(infoNode);
            foreach (XmlNode statesNode in infoNode)
            {
                if (statesNode.Name.Equals(KStateStyles))
                {
                    ClearStateStyles();
                    foreach (XmlNode stateNode in statesNode.ChildNodes)
                    {
                        StateDisplayStyle sds = new StateDisplayStyle(stateNode);
                        AppendStateStyle(sds);
                    }
                }
            }
        }

        public override void SaveConnections(XmlNode connectionsRoot, XmlDocument doc)
        {
        }

        public override void LoadConnections(XmlNode connectionsNode)
        {
        }

        public override object Clone()
        {
            return null;
        }

        public override void Delete()
        {
            base.Delete();
        }

        public override String GetName()
        {
            return "";
        }

        public override void SetName(string n)
        {
        }

        /// <summary>
        /// Always yields empty text, because GetName returns "".
        /// </summary>
        public override string ToString()
        {
            return GetName();
        }

        /// <summary>
        /// Re-typed views of the base properties; setting an object of a different type makes the
        /// getter's cast throw.
        /// </summary>
        [Browsable(false)]
        public new PhysicalObjectView View
        {
            get
            {
                return (PhysicalObjectView)base.View;
            }
            set
            {
                base.View = value;
            }
        }

        [Browsable(false)]
        public new DdoModel Model
        {
            get
            {
                return (DdoModel)base.Model;
            }
            set
            {
                base.Model = value;
            }
        }
        #endregion
    }
}
