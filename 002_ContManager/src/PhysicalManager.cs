/*
 * Manages one physical device point on a plan: it links to an output channel, owns a
 * PhysicalObjectView, and keeps a table of display styles keyed by state id. Create wires the
 * view, the output and the context menu. InitFromXml then applies a base style and state styles
 * from a file under the point folder, and Load restores the output name and state styles from
 * saved XML. Both loaders clear the style table and refill it through AppendStateStyle, which
 * rejects repeated ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace ContManager
{
    public class PhysicalManager : BaseObjectManager
    {
        /// <summary>
        /// Load writes the name attribute into this channel, so it must be set, as Create does,
        /// before Load runs.
        /// </summary>
        protected OutputChannel relatedOutput;

        const string KPathAttribute = "path";
        const string KNameAttribute = "name";

        public PhysicalManager()
        {
            exportName = "PhysicalManager";
        }

        /// <summary>
        /// The constructor alone leaves View, RelatedOutput and the menu unset; this factory fills
        /// all three and points the view back to its manager.
        /// </summary>
        public static PhysicalManager Create(OutputChannel relOut)
        {
            PhysicalManager mng = new PhysicalManager();                                    // New PhysicalManager
            mng.View = new PhysicalObjectView();                                            // New View
            mng.View.Manager = mng;
            mng.RelatedOutput = relOut;
            mng.FillMenu();
            return mng;
        }

        public OutputChannel RelatedOutput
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

        public void FillMenu()
        {
            this.AddMenuItem("Установить размер элемента на плане", this.SetScaleMenu_Click);
            this.AddMenuItem("Удалить элемент", this.RemoveItemMenu_Click);
        }

        protected void SetScaleMenu_Click(object sender, EventArgs e)
        {
            MonitorUI.MainPhysicalView.SwitchScaleMode();
        }

        protected void RemoveItemMenu_Click(object sender, EventArgs e)
        {
            // Removes the point from the plan currently selected in the main view, not from
            // ParrentPlan.
            MonitorUI.MainPhysicalView.SelectedPlan.RemoveObject(this);
        }

        Plan _parentPlan;

        public Plan ParrentPlan
        {
            get
            {
                return _parentPlan;
            }
            set
            {
                _parentPlan = value;
            }
        }

        /// <summary>
        /// Reads the first six characters as RRGGBB hex pairs with full opacity, so "FF8000" gives
        /// (255, 128, 0). A leading '#' or fewer than six characters makes Parse or Substring
        /// throw.
        /// </summary>
        public static Color stringToColor(string paramValue)
        {
            int r = int.Parse(paramValue.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
                g = int.Parse(paramValue.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
                b = int.Parse(paramValue.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            return Color.FromArgb(r, g, b);
        }

        /// <summary>Инициализации стилей для разных состояний</summary>
        Dictionary<int, StateDisplayStyle> displayStyles = new
            Dictionary<int, StateDisplayStyle>(15); //(состояние, стиль)

        /// <summary>Инициализировать объект с помощью XML</summary>
        public bool InitFromXml(string file)
        {
            // Clearing first makes a reload replace the styles instead of merging with them.
            ClearStateStyles();                                                     //Очищаем стили
            bool success = false;                                                   //Успешна инициализация или нет     

            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.IgnoreComments = true;
            // The name is resolved relative to the point folder in the working directory.
            file = "point\\" + file;
            System.Xml.XmlTextReader textReader = new System.Xml.XmlTextReader(file);
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            textReader.XmlResolver = null;
            System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(textReader, settings);

            System.Xml.XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlReader);
            textReader.Close();

            XmlNodeList lst = doc.DocumentElement.ChildNodes;
            foreach (XmlNode nd in lst)
            {
                if (nd.Name.Equals("BaseStyle"))
                {
                    // The result is true only when a BaseStyle element exists; a file with only
                    // StateStyles still loads its styles but returns false.
                    success = true;

                    //Тут проверка на сушествование атрибутов, если их нету, то используем значения по умолчанию

                    if (nd.Attributes["color"] != null)                             //Устанавливаем цвет фона
                        View.RectangleColor = stringToColor(nd.Attributes["color"].Value);

                    if (nd.Attributes["viewStyle"] != null)                   //Устанавливаем стиль просмотра
                    {
                        View.ShapeType = int.Parse(nd.Attributes["viewStyle"].Value);
                    }

                    // Width and height are applied separately, each keeping the other dimension of
                    // the current size, so either may be omitted. A non-numeric value makes
                    // int.Parse throw after earlier attributes were already applied.
                    if (nd.Attributes["width"] != null)                        //Задаем ширину
                    {
                        int Width = int.Parse(nd.Attributes["width"].Value);
                        Size newSize = new Size(Width, View.Size.Height);
                        View.Size = newSize;
                    }

                    if (nd.Attributes["height"] != null)                       // Задаем высоту
                    {
                        int Height = int.Parse(nd.Attributes["height"].Value);
                        Size newSize = new Size(View.Size.Width, Height);
                        View.Size = newSize;
                    }
                }
                    else
                        if (nd.Name.Equals("StateStyles"))
                        {
                            foreach (XmlNode node in nd.ChildNodes)
                            {
                                StateDisplayStyle sds = new StateDisplayStyle(node);    //Создаем стиль из данных
                                AppendStateStyle(sds);                                  //Добавляем стиль в список стилей
                            }
                        }
            }
            return success;                                                         //Возвращаем результат
        }

        /// <summary>Стили представления физической точки по ее состояниям</summary>
        public Dictionary<int, StateDisplayStyle> StateStyles
        {
            get
            {
                return displayStyles;
            }
        }

        /// <summary>Добавить стиль представления в список (с проверкой id)</summary>
        public bool AppendStateStyle(StateDisplayStyle sds)
        {
            // The scan turns a repeated id into a false return instead of an exception from
            // Dictionary.Add, and the first style with a given id is kept.
            foreach (StateDisplayStyle sdsI in StateStyles.Values)
            {
                if (sdsI.Id == sds.Id) return false;
            }
            StateStyles.Add(Convert.ToInt32(sds.Id), sds);
            return true;
        }


        /// <summary>Удалить все стили отображений для состояний</summary>
        public void ClearStateStyles()
        {
            StateStyles.Clear();
        }

        const string KStateStyles = "StateStyles";

        public override void Create()
        {
        }

        public override void Load(XmlNode infoNode)
        {
            base.Load(infoNode);
            // Without a name attribute the channel keeps its current name.
            if (infoNode.Attributes[KNameAttribute] != null) relatedOutput.Name = infoNode.Attributes[KNameAttribute].Value;
            foreach (XmlNode stylesNode in infoNode)
            {
                // Styles are cleared only when a StateStyles element is present; otherwise those
                // already held are kept.
                if (stylesNode.Name.Equals(KStateStyles))
                {
                    ClearStateStyles(); //Очищаем стили
                    //Читаем стили
                    foreach (XmlNode node in stylesNode.ChildNodes)
                    {
                        StateDisplayStyle sds = new StateDisplayStyle(node);    //Создаем стиль из данных
                        AppendStateStyle(sds);                                  //Добавляем стиль в список стилей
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

        public override string GetName()
        {
            return "";
        }

        public override void SetName(string n)
        {
        }

        public override string ToString()
        {
            return GetName();
        }

        /// <summary>
        /// Hides the base View with a typed version. The getter throws InvalidCastException if the
        /// base holds another view type, and Browsable(false) keeps it out of property grids.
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
    }
}
