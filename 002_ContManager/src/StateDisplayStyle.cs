/*
 * Display style for one object state: a name, an id, an importance, and colors for the element,
 * the label text, the label background and an optional outline. It is edited in a property grid as
 * an expandable object with Russian display names; the name and id are read-only there. It is read
 * from and written to a StateStyle XML element. Each color is written as six hex digits, and
 * missing attributes keep their defaults when loading.
 */
using System;
using System.Drawing;
using System.Xml;
using System.ComponentModel;

namespace ContManager
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StateDisplayStyle
    {
        /// <summary>
        /// Tag and attribute names shared by the XML constructor and SaveToXml, so loading and
        /// saving use the same names.
        /// </summary>
        static string KStateStyleTag   = "StateStyle";
        static string KNameAttr        = "name";
        static string KIdAttr          = "id";
        static string KImportanceAttr  = "importance";
        static string KTextColorAttr   = "textColor";
        static string KTextBgColorAttr = "textBgColor";
        static string KColorAttr       = "color";
        static string KCircleColorAttr = "circleColor";


        public StateDisplayStyle(String name, String id)
        {
            _name = name;
            _id   = id;
        }

        public StateDisplayStyle(XmlNode stNode)
        {
            // A node with any other name is ignored, and every value keeps its default.
            if (stNode.Name.Equals(KStateStyleTag))
            {
                if (stNode.Attributes[KTextBgColorAttr] != null)
                    TextBgColor = PhysicalManager.stringToColor(stNode.Attributes[KTextBgColorAttr].Value);

                if (stNode.Attributes[KTextColorAttr] != null)
                    TextColor   = PhysicalManager.stringToColor(stNode.Attributes[KTextColorAttr].Value);

                if (stNode.Attributes[KColorAttr] != null)
                    Color       = PhysicalManager.stringToColor(stNode.Attributes[KColorAttr].Value);

                // An outline color attribute alone turns the outline on. SaveToXml writes it only
                // when CircleNeeded is true, so the outline setting survives a save and reload.
                if (stNode.Attributes[KCircleColorAttr] != null)
                {
                    CircleColor    = PhysicalManager.stringToColor(stNode.Attributes[KCircleColorAttr].Value);
                    CircleNeeded = true;
                }

                if (stNode.Attributes[KNameAttr] != null)
                    Name        = stNode.Attributes[KNameAttr].Value;

                if (stNode.Attributes[KIdAttr] != null)
                    Id = stNode.Attributes[KIdAttr].Value;

                if (stNode.Attributes[KImportanceAttr] != null)
                    StateImportance = (Importance)(Int32.Parse(stNode.Attributes[KImportanceAttr].Value));
            }
        }

        public void SaveToXml(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode curNode =  doc.CreateNode(XmlNodeType.Element, KStateStyleTag, null);
            XmlAttribute attr = doc.CreateAttribute(KNameAttr);
            attr.Value = Name;
            curNode.Attributes.Append(attr);

            attr = doc.CreateAttribute(KIdAttr);
            attr.Value = Id;
            curNode.Attributes.Append(attr);

            attr = doc.CreateAttribute(KImportanceAttr);
            attr.Value = ((int)StateImportance).ToString();
            curNode.Attributes.Append(attr);

            attr = doc.CreateAttribute(KColorAttr);
            // "X8" gives AARRGGBB, and Substring(2) drops the alpha. Example: the default color
            // (48, 168, 48) becomes FF30A830 and is written as "30A830".
            attr.Value = Color.ToArgb().ToString("X8").Substring(2);
            curNode.Attributes.Append(attr);

            attr = doc.CreateAttribute(KTextColorAttr);
            attr.Value = TextColor.ToArgb().ToString("X8").Substring(2);
            curNode.Attributes.Append(attr);

            attr = doc.CreateAttribute(KTextBgColorAttr);
            attr.Value = TextBgColor.ToArgb().ToString("X8").Substring(2);
            curNode.Attributes.Append(attr);

            // The outline attribute is left out when the outline is off, so a reload keeps
            // CircleNeeded false.
            if (CircleNeeded)
            {
                attr = doc.CreateAttribute(KCircleColorAttr);
                attr.Value = CircleColor.ToArgb().ToString("X8").Substring(2);
                curNode.Attributes.Append(attr);
            }

            listRoot.AppendChild(curNode);
        }


        private String _name = "<Название стиля (видит пользователь)>";
        [DisplayName("Название")]
        [ReadOnly(true)]
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        private String _id = "<idСтиля(ПоНемуОбращаетсяПрограмма)>";
        [DisplayName("Идентификатор")]
        [ReadOnly(true)]
        public String Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// new Importance() is the enum's zero value.
        /// </summary>
        private Importance _stateImportance = new Importance();
        [DisplayName("Важность")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public Importance StateImportance
        {
            get
            {
                return _stateImportance;
            }
            set
            {
                _stateImportance = value;
            }
        }

        private Color _textColor   = Color.FromArgb(0,0,0);
        [DisplayName("Цвет текста ярлыка")]
        public Color TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
            }
        }

        private Color _textBgColor = Color.FromArgb(255,255,255);
        [DisplayName("Цвет фона ярлыка")]
        public Color TextBgColor
        {
            get
            {
                return _textBgColor;
            }
            set
            {
                _textBgColor = value;
            }
        }

        private Color _color       = Color.FromArgb(48,168,48);
        [DisplayName("Цвет элемента")]
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }
        
        private Color _circleColor = Color.FromArgb(0,0,0);
        [DisplayName("Цвет окаймления")]
        public Color CircleColor
        {
            get
            {
                return _circleColor;
            }
            set
            {
                _circleColor = value;
            }
        }
        
        /// <summary>
        /// False by default, and set to true when the XML contains an outline color.
        /// </summary>
        private bool _circleNeeded;
        [DisplayName("Показывать окаймление")]
        [TypeConverter(typeof(BooleanYesNoTypeConverter))]
        public bool CircleNeeded
        {
            get
            {
                return _circleNeeded;
            }
            set
            {
                _circleNeeded = value;
            }
        }

        public override String ToString()
        {
            // Name followed by the importance, for example a style name and its enum member joined
            // by " - ".
            return (Name + " - " + StateImportance.ToString());
        }
    }
}
