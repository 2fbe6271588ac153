/*
 * Holds one plan: a name, a background image with its file path and scale, and the physical points
 * placed on it. Adding or removing a point also notifies the plan controller so it can track
 * placement. Only the name, image path and scale are written to and read from XML here; the placed
 * points are not.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace ContManager
{
    public class Plan
    {
        public String Name
        {
            set
            {
                this._name = value;
            }
            get
            {
                return this._name;
            }
        }

        public Image PlanImage
        {
            set
            {
                this._img = value;
            }
            get
            {
                return this._img;
            }
        }

        public String ImagePath
        {
        	set
        	{
        		_imgPath = value;
        	}
        	get
        	{
        		return _imgPath;
        	}
        }


        public float Scale
        {
        	set
        	{
        		_scale = value;
        	}
        	get
        	{
        		return _scale;
        	}
        }

        private String _name = "План";
        private Image _img = null;
        private float _scale = 1.0f;
        private String _imgPath;

        private List<PhysicalManager> _objects = new List<PhysicalManager>(100);


        /// <summary>
        /// Sets the point's back-reference to this plan before notifying the controller, so the
        /// controller sees the point already attached.
        /// </summary>
        public void AddObject(PhysicalManager o)
        {
            _objects.Add(o);
            o.ParrentPlan = this;
            ConfiguratorUI.PlanControllerStatic.ObjectAddedToPlan(o);
        }


        /// <summary>
        /// The controller is notified before removal, whether or not this plan held the point. The
        /// return value says whether the point was removed, which lets callers stop searching once
        /// they reach the owning plan.
        /// </summary>
        public bool RemoveObject(PhysicalManager o)
        {
            ConfiguratorUI.PlanControllerStatic.ObjectRemovedFromPlan(o);
            return _objects.Remove(o);
        }

        public int GetObjectsCount()
        {
            return _objects.Count;
        }

        public PhysicalManager GetObject(int index)
        {
            return _objects[index];
        }




        private String KPlanTag = "Plan";
        private String KPlanImagePathAttr = "imgPath";
        private String KNameAttr = "name";
        private String KScaleAttr = "scale";


        public void SaveToXml(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode pNode = doc.CreateNode(XmlNodeType.Element, KPlanTag, null);

            XmlAttribute attr = doc.CreateAttribute(KNameAttr);
            attr.Value = this.Name;
            pNode.Attributes.Append(attr);

            attr = doc.CreateAttribute(KPlanImagePathAttr);
            attr.Value = this.ImagePath;
            pNode.Attributes.Append(attr);

            attr = doc.CreateAttribute(KScaleAttr);
            // Scale is written with the current culture's number format and is parsed back the
            // same way in LoadFromXml.
            attr.Value = this.Scale.ToString();
            pNode.Attributes.Append(attr);

            listRoot.AppendChild(pNode);
        }


        public void LoadFromXml(XmlNode pNode)
        {
            if (pNode.Name.Equals(KPlanTag))
            {
                if (pNode.Attributes[KNameAttr] != null)
                {
                    Name = pNode.Attributes[KNameAttr].Value;
                }

                if (pNode.Attributes[KPlanImagePathAttr] != null)
                {
                    ImagePath = pNode.Attributes[KPlanImagePathAttr].Value;

                    Image im = null;
                    try
                    {
                        // A relative path is resolved against the current working directory and
                        // kept in ImagePath, and backslashes become forward slashes for loading.
                        // If loading fails, a message is shown and PlanImage becomes null.
                        ImagePath = Path.GetFullPath(ImagePath);
                        im = Image.FromFile(ImagePath.Replace('\\', '/'));
                    }
                    catch
                    {
                        MessageBox.Show("Не удается загрузить изображение.");
                    }
                    PlanImage = im;
                }

                if (pNode.Attributes[KScaleAttr] != null)
                {
                	Scale = float.Parse(pNode.Attributes[KScaleAttr].Value);
                }
            }
        }
    }
}
