/*
 * Holds the data of one device model: its name, unit type, mask and info, a configuration byte
 * block, compiler parameters, input and output channel lists, and a list of named command codes.
 * Save writes the mask, info, an optional comment and then the property collection as child
 * elements; Load reads them back by element name in any order. The State setter raises
 * StateChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
namespace ContManager
{
    public class DdoModel : BaseObjectModel
    {

        /// <summary>
        /// Start value for a CRC over the configuration data; zero unless set.
        /// </summary>
        protected ushort crcStartValue = 0;
        protected byte[] configurationData = null;

        /// <summary>
        /// Compiler parameters keyed by name; the 40 is only the initial capacity.
        /// </summary>
        protected Dictionary<string, CompilerParam> _compilerParams = new Dictionary<string, CompilerParam>(40);

        protected StringFlag modelName = new StringFlag("Модель", false);
        protected StringFlag name = new StringFlag("Имя", true);
        public string _unitType = "NoUnit";
        public uint _unitMask = 0xffffffff;
        protected ushort _unitInfo;

        public ushort _param0 = 0;

        /// <summary>
        /// Adds the name flag and then the model-name flag, so these two always sit at the front of
        /// Properties.
        /// </summary>
        public DdoModel()
            : base(null)
        {
            name.Category = "_Основные";
            modelName.Category = "_Основные";
            Properties.Add(name);
            Properties.Add(modelName);
        }
        /// <summary>
        /// Equals the number of flags the constructor adds ahead of any others.
        /// </summary>
        public const int KFirstPropertyIndex = 2;
        public ushort CrcStartValue
        {
            get
            {
                return crcStartValue;
            }
            set
            {
                crcStartValue = value;
            }
        }
        public byte[] ConfigurationData
        {
            get
            {
                return configurationData;
            }
            set
            {
                configurationData = value;
            }
        }
        public Dictionary<string, CompilerParam> CompilerParams
        {
            get
            {
                return _compilerParams;
            }
        }
        public string ModelName
        {
            get
            {
                return modelName.Value;
            }
            set
            {
                modelName.Value = value;
            }
        }
        public string Name
        {
            get
            {
                return name.Value;
            }
            set
            {
                name.Value = value;
            }
        }
        public string AdditionalInfo
        {
            get
            {
                string addInfo = "";
                // Uses the first flag whose name matches; if none matches, or its value is 0, the
                // result is empty.
                foreach (CustomFlag curProp in Properties)
                {
                    if (curProp.Name == "ID прибора")
                    {
                        // The matching flag must be a WordFlag, or the cast throws
                        // InvalidCastException.
                        WordFlag wf = (WordFlag)curProp;
                        if (wf.Value == 0)
                        {
                            break;
                        }
                        // Four uppercase hex digits, so a value of 4660 gives "1234".
                        addInfo = wf.Value.ToString("X4");
                        break;
                    }
                }
                return addInfo;
            }
        }


        public string UnitType
        {
            get
            {
                return _unitType;
            }
            set
            {
                _unitType = value;
            }
        }
        public uint UnitMask
        {
            get
            {
                return _unitMask;
            }
            set
            {
                _unitMask = value;
            }
        }
        public ushort UnitInfo
        {
            get
            {
                return _unitInfo;
            }
            set
            {
                _unitInfo = value;
            }

        }
        public ushort GetParam0()
        {
            return Param0;
        }
        public void SetParam0(ushort v)
        {
            Param0 = v;
        }
        public ushort Param0
        {
            get
            {
                return _param0;
            }
            set
            {
                _param0 = value;
            }
        }
        private List<OutputChannel> outputs = new List<OutputChannel>();
        public List<OutputChannel> Outputs
        {
            get
            {
                return outputs;
            }
        }
        private List<InputChannel> inputs = new List<InputChannel>();
        public List<InputChannel> Inputs
        {
            get
            {
                return inputs;
            }
        }
        /// <summary>
        /// Hides the base Manager; the getter casts, so it throws if the base manager is not a
        /// DdoManager.
        /// </summary>
        public new DdoManager Manager
        {
            get
            {
                return (DdoManager)base.Manager;
            }
            set
            {
                base.Manager = value;
            }
        }
        public string KMaskTag = "unitMask";
        public string KInfoTag = "unitInfo";
        public string KCommentTag = "Comment";
        /// <summary>
        /// Child order is mask, info, the comment only when it is non-empty, then the properties
        /// element written by Properties.Save.
        /// </summary>
        public virtual void Save(XmlNode listRoot,XmlDocument doc)
        {
            XmlNode mask = doc.CreateNode(XmlNodeType.Element, KMaskTag, null);
            mask.InnerText = UnitMask.ToString();
            XmlNode info = doc.CreateNode(XmlNodeType.Element, KInfoTag, null);
            info.InnerText = UnitInfo.ToString();
            listRoot.AppendChild(mask);
            listRoot.AppendChild(info);
            XmlNode commentNode;
            if (comment.Value != string.Empty)
            {
                commentNode = doc.CreateNode(XmlNodeType.Element, KCommentTag, null);
                commentNode.InnerText = comment.Value;
                listRoot.AppendChild(commentNode);
            }
            Properties.Save(listRoot, doc);
        }
        /// <summary>
        /// Children are matched by name, so their order does not matter and unknown elements are
        /// skipped; a missing element leaves its field unchanged.
        /// </summary>
        public virtual void Load(XmlNode infoNode)
        {
            foreach (XmlNode node in infoNode.ChildNodes)
            {
                if (node.Name.Equals(KMaskTag))
                {
                    // Convert.ToUInt32 throws on text that is not a number within the uint range.
                    UnitMask = Convert.ToUInt32(node.InnerText);
                }
                else
                    if (node.Name.Equals(KInfoTag))
                    {
                        UnitInfo = Convert.ToUInt16(node.InnerText);
                    }
                    else
                        if (node.Name.Equals(KCommentTag))
                        {
                            comment.Value = node.InnerText;
                        }
                        else
                            if (node.Name.Equals(AssociativeArray.KPropertiesTag))
                            {
                                Properties.Load(node);
                            }
            }
        }
        private List<ItemCommand> _commands = new List<ItemCommand>(10);
        /// <summary>
        /// Duplicate codes are not rejected; lookups by code stop at the first entry added.
        /// </summary>
        public void AddCommand(string name, ushort code)
        {
            ItemCommand ic = new ItemCommand(code, name);
            _commands.Add(ic);
        }
        public bool IsCommandListed(ushort code)
        {
            bool rv = false;
            foreach (ItemCommand ic in _commands)
            {
                if (ic.Code == code)
                {
                    rv = true;
                    break;
                }
            }
            return rv;
        }
        /// <summary>
        /// Falls back to a generated label, so an unlisted code 0x1A gives "Команда 001A".
        /// </summary>
        public string GetCommandName(ushort code)
        {
            bool fnd = false;
            string rvc = "";
            foreach (ItemCommand ic in _commands)
            {
                if (ic.Code == code)
                {
                    fnd = true;
                    rvc = ic.Name;
                    break;
                }
            }
            return fnd ? rvc : "Команда " + code.ToString("X4");
        }
        /// <summary>
        /// idx indexes the list in the order commands were added, and an out-of-range idx throws.
        /// </summary>
        public UInt16 GetCommandCode(int idx)
        {
            return _commands[idx].Code;
        }
        public ItemCommand[] GetCommandList()
        {
            // Returns a copy, so changes to the array do not alter the command list.
            return _commands.ToArray();
        }

        private PhysicalManager physManager = null;
        public PhysicalManager PhysManager { get { return physManager; } set { physManager = value; } }

        public delegate void StateChangeDelegate(DdoModel mod);
        private StateChangeDelegate stateChangedHandlers;
        /// <summary>
        /// Add and remove lock on this so subscribers can change from other threads.
        /// </summary>
        public event StateChangeDelegate StateChanged
        {
            add
            {
                lock (this)
                    stateChangedHandlers += value;
            }
            remove
            {
                lock (this)
                    stateChangedHandlers -= value;
            }
        }

        private int state = 0;
        public int State
        {
            get
            {
                return state;
            }
            // Handlers run synchronously on the setter's thread, and only when the new value
            // differs, so setting the same state twice fires once.
            set
            {
                if (state != value)
                {
                    state = value;
                    if (stateChangedHandlers != null)
                    {
                        stateChangedHandlers(this);
                    }
                }
            }
        }
    }
}
