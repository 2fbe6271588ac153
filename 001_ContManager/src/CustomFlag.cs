/*
 * Builds typed flags from XML definition nodes of a DdoModel and keeps one value per flag.
 * CreateFlag picks the derived class from the node's type attribute, and each constructor calls
 * Init to read the shared attributes and its own settings. BitfieldFlag holds named values and
 * shows or hides property folders of its parent model as the value or its own visibility changes.
 * SetFolderFlag instead passes the chosen number to port set folders and redraws the main view.
 * Values are persisted through Save/Load, which call the ValueToStore/LoadValue overrides, and
 * grid editing goes through GetNewPropertyDescriptor.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace ContManager
{	
    /// <summary>
    /// Base Class for Flags
    /// </summary>
	public abstract class CustomFlag
	{
        public delegate void VisibilityChangedDelegate(bool newVis);
        public event VisibilityChangedDelegate VisibilityChanged;

        /// <summary>
        /// Placeholder name, replaced by a subclass constructor or by Init.
        /// </summary>
        protected string name = "<>";
		private DdoModel _parent = null;

		protected string category = string.Empty;
		protected string description = string.Empty;
        protected FlagsType flagType = FlagsType.EInteger;

        protected bool visible = true;
        protected bool editable = true;
        protected bool stored = true;

        /// <summary>
        /// Save writes and Load expects these element and attribute names, so both must stay equal
        /// for a saved value to load back.
        /// </summary>
        public string KPropertyTag = "Property";
        public string KValueAttr = "value";

		#region Properties
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		public DdoModel ParentModel
		{
			get
			{
				return _parent;
			}
			set
			{
				_parent = value;
			}
		}
		public string Category
		{
			get
			{
				return category;
			}
			set
			{
				category = value;
			}
		}
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}
		#endregion
		/// <summary>
		/// Static factory method for instantiation of types of derived classes according to
		/// Flag Node.
		/// </summary>
		/// <param name="flagNode"></param>
		/// <returns></returns>
		public static CustomFlag CreateFlag(XmlNode flagNode, DdoModel m)
		{
			// A node without a type attribute, or with a type not listed below, gives null, so
			// callers must check the result.
			if(flagNode.Attributes["type"] == null)
				return null;			
			CustomFlag operand=null;
			switch(flagNode.Attributes["type"].Value)
			{
				case "BYTE":
					operand = new ByteFlag(flagNode,m);
					break;
				case "WORD":
					operand = new WordFlag(flagNode,m);
					break;
				// DWORD is handled by IntegerFlag, the 32-bit integer flag.
				case "DWORD":
					operand = new IntegerFlag(flagNode,m);
					break;
				case "DOUBLE":
					operand = new DoubleFlag(flagNode, m);
					break;
				case "BITFIELD":
					operand = new BitfieldFlag(flagNode,m);
					break;
				case "STRING":
					operand = new StringFlag(flagNode, m);
					break;
				default:
					break;
			}
			return operand;
		}

        public FlagsType FlagType
        {
            get { return flagType; }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Only a real change stores the value and raises VisibilityChanged; setting the
                // same value does nothing.
                if (visible != value)
                {
                    visible = value;
                    OnVisibilityChange(value);
                }
            }
        }

        protected virtual void OnVisibilityChange(bool value)
        {
            if (VisibilityChanged != null)
                VisibilityChanged(value);
        }

        protected virtual void Init(XmlNode flagNode)
        {
            // The name attribute is required: if it is missing, reading Value throws
            // NullReferenceException.
            this.Name = flagNode.Attributes["name"].Value;
            if (flagNode.Attributes["editable"] != null)
                this.Editable = Convert.ToBoolean(flagNode.Attributes["editable"].Value);
            if (flagNode.Attributes["category"] != null)
                this.Category = flagNode.Attributes["category"].Value;

            // Only the first description child is used.
            foreach (XmlNode node in flagNode.ChildNodes)
            {
                if (node.Name == "description")
                {
                    Description = node.InnerText;
                    break;
                }
            }
        }

        public bool Editable
        {
            get
            {
                return editable;
            }
            set
            {
                editable = value;
            }
        }

        public bool Stored
        {
            get
            {
                return stored;
            }
            set
            {
                stored = value;
            }
        }

        public virtual PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            return null;
        }

        /// <summary>
        /// One Property element with a value attribute is appended, but the flag's name is not
        /// written. Which flag a node belongs to therefore depends on how the caller pairs nodes
        /// with flags on load.
        /// </summary>
        public void Save(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode prop = doc.CreateNode(XmlNodeType.Element, KPropertyTag, null);
            XmlAttribute valueField = doc.CreateAttribute(KValueAttr);
            valueField.Value = ValueToStore();
            prop.Attributes.Append(valueField);
            listRoot.AppendChild(prop);
        }

        public void Load(XmlNode infoNode)
        {
            // Nodes with any other name are ignored. A Property node without a value attribute
            // throws.
            if (infoNode.Name.Equals(KPropertyTag))
            {
                LoadValue(infoNode.Attributes[KValueAttr].Value);
            }
        }

        public virtual string ValueToStore()
        {
            return String.Empty;
        }

        public virtual void LoadValue(string val)
        {
        }
    }

    public class BitfieldFlag : CustomFlag
    {
        /// <summary>
        /// Holds the name of the current value, a key of descriptions, not its number.
        /// </summary>
        protected string _value = String.Empty;
        protected int bitMask = 0;
        /// <summary>
        /// descriptions maps value name to number, descriptionsViceVersa maps number to name, and
        /// relatedFolders maps value name to a folder name, or empty when the value has no folder.
        /// </summary>
        public Dictionary<string, int> descriptions = new Dictionary<string, int>(16);
        protected Dictionary<int, string> descriptionsViceVersa = new Dictionary<int, string>(16);
        protected Dictionary<string, string> relatedFolders = new Dictionary<string, string>(16);
        public BitfieldFlag(XmlNode flagNode, DdoModel m)
        {
            ParentModel = m;
            flagType = FlagsType.EBitfield;
            this.name = "<BITFIELD_U>";
            Init(flagNode);
        }

        /// <summary>
        /// Leaves the value set empty, for callers that fill it with AddValue.
        /// </summary>
        public BitfieldFlag(DdoModel m)
        {
            ParentModel = m;
            flagType = FlagsType.EBitfield;
            this.name = "<BITFIELD_U>";
        }

        /// <summary>
        /// sets all related folders visibilily to false
        /// </summary>
        protected override void OnVisibilityChange(bool value)
        {
            // Hiding the flag hides every related folder; showing it again reveals only the folder
            // of the current value.
            if (!value)
                HideAllRelatedFolders();
            else
                ShowFolderIfAvailable(_value);
            base.OnVisibilityChange(value);
        }

        /// <summary>
        /// Initialization of Bitfield from XML node.
        /// </summary>
        /// <param name="flagNode"></param>
        protected override void Init(XmlNode flagNode)
        {
            // Init needs ParentModel already set, because setting Value below looks up folders
            // through it.
            int i = 0;
            int bitPower;
            base.Init(flagNode);
            foreach (XmlNode node in flagNode)
            {
                if (node.Name.Equals("bits"))
                {
                    foreach (XmlNode bit in node)
                    {
                        i = Convert.ToInt32(bit.InnerText);
                        // Each listed bit adds its power of two: bits 0 and 3 give 1 + 8 = 9.
                        bitPower = (1 << i);
                        this.BitMask += bitPower;

                    }
                }
                else if (node.Name.Equals("values"))
                {
                    foreach (XmlNode val in node)
                    {
                        // Value names must be unique: a repeated name is skipped by AddValue, but
                        // relatedFolders.Add then throws ArgumentException.
                        AddValue(val.Attributes["name"].Value, Convert.ToInt32(val.Attributes["val"].Value));
                        relatedFolders.Add(val.Attributes["name"].Value,
                            val.Attributes["propGroup"] != null ? val.Attributes["propGroup"].Value : string.Empty);
                    }
                }
            }
            // The default attribute is a value name. Without it, the first key enumerated from
            // descriptions is used; with no values at all, Value stays empty.
            if (flagNode.Attributes["default"] != null)
                this.Value = flagNode.Attributes["default"].Value;
            else
            {
                foreach (string key in this.descriptions.Keys)
                {
                    this.Value = key;
                    break;
                }
            }
        }
        public override System.ComponentModel.PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            // A local copy is needed because this cannot be passed by ref inside a class.
            BitfieldFlag thisFlag = this;
            return new BitfieldPropDescriptor(ref thisFlag, attributes);
        }

        #region Properties
        public virtual string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Hiding every folder first leaves only the new value's folder visible. A name
                // that is not in the set hides them all.
                HideAllRelatedFolders();
                this._value = value;
                ShowFolderIfAvailable(_value);
            }
        }


        public int GetConvertedValue()
        {
            // Gives -1 when the current name is not a key, for example the empty default, because
            // the lookup exception is swallowed.
            int i = -1;
            try
            {
                i = descriptions[this.Value];
            }
            catch
            {
            }
            return i;
        }
        public int BitMask
        {
            get
            {
                return this.bitMask;
            }
            set
            {
                this.bitMask = value;
            }
        }

        #endregion
        protected void HideAllRelatedFolders()
        {
            FlagFolder folder;
            foreach (string value in relatedFolders.Keys)
            {
                if (relatedFolders[value] != string.Empty)
                {
                    // Folder names that the model cannot find are skipped.
                    folder = ParentModel.Properties.FindFlagFolderByName(relatedFolders[value]);
                    if (folder != null)
                        folder.Visible = false;
                }
            }
        }
        protected void ShowFolderIfAvailable(string valueName)
        {
            if (relatedFolders.ContainsKey(valueName))
            {
                if (relatedFolders[valueName] != string.Empty)
                {
                    FlagFolder folder = ParentModel.Properties.FindFlagFolderByName(relatedFolders[valueName]);
                    if (folder != null)
                        folder.Visible = true;
                }
            }
        }
        public ArrayList GetPossibleValues()
        {
            ArrayList res = new ArrayList(descriptions.Count);
            foreach (string str in descriptions.Keys)
            {
                res.Add(str);
            }
            return res;
        }
        /// <summary>
        /// A repeated name is ignored, but a new name with a number already used throws from
        /// descriptionsViceVersa.Add.
        /// </summary>
        public void AddValue(string name, int value)
        {
            if (!descriptions.ContainsKey(name))
            {
                descriptions.Add(name, value);
                descriptionsViceVersa.Add(value, name);
            }
        }
        /// <summary>
        /// The value name is stored rather than its number, so LoadValue restores it through the
        /// Value setter and its folder logic.
        /// </summary>
        public override string ValueToStore()
        {
            return Value;
        }

        public override void LoadValue(string val)
        {
            Value = val;
        }
    }

    public class SetFolderFlag : BitfieldFlag
    {
        /// <summary>
        /// One flag can drive several port set folders; AddFolder appends more after construction.
        /// </summary>
        private List<PortSetFolder> _setFolders = new List<PortSetFolder>();
        public SetFolderFlag(PortSetFolder sf, DdoModel m)
            : base(m)
        {
            name = sf.Name;
            AddFolder(sf);
        }

        public override string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // This override skips the folder show/hide logic of the base. Each folder gets the
                // mapped number, or -1 for an unknown name, and then the main view is redrawn.
                _value = value;
                foreach (PortSetFolder folder in _setFolders)
                {
                    folder.ChangeSet(descriptions.ContainsKey(_value) ? descriptions[_value] : -1);
                                      
                }
                ConfiguratorUI.MainView.Invalidate();
            }
        }

        internal void AddFolder(PortSetFolder setFolder)
        {
            _setFolders.Add(setFolder);
        }
    }
}
