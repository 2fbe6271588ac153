/*
 * Holds the data model of one device element: its name and model flags, unit mask and info, input
 * and output port trees, command list and per-value property actions. Save writes the mask, info,
 * variable output count, comment and properties into an XML node. Load reads them back in a fixed
 * order: output count first, then child elements, then every property value replayed through
 * OnPropertyChange so that actions tied to the loaded values run. Variable outputs are cloned from
 * OutputTemplate and kept in step with the manager's view. Global indices address ports as group
 * times 256 plus position.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;

namespace ContManager
{
    public class DdoModel: BaseObjectModel
    {
        #region fields
        public const int KFirstPropertyIndex = 2;

        protected ushort crcStartValue = 0;
        protected byte[] configurationData = null;
        protected StringFlag modelName = new StringFlag("Модель", false);
        protected StringFlag name = new StringFlag("Имя", true);
        protected string compileScript = string.Empty;
        public string _unitType = "NoUnit";
        /// <summary>
        /// All 32 bits are set by default.
        /// </summary>
        public UInt32 _unitMask = 0xFFFFFFFF;
        public UInt32 _unitMaskVis = 0xFFFFFFFF;
        protected UInt16 _unitInfo = 0;
        public UInt16 _param0 = 0;
        OutputPort _rootOutputFolder = null;
        InputPort _rootInputFolder = null;
        protected OutputPort outputTemplate = null;
        protected int minimalOutputsCount = 0;
        protected bool outputsVar = false;
        /// <summary>
        /// Element names used by Save and Load; Load recognises a child element only when its name
        /// equals one of these.
        /// </summary>
        public string KMaskTag = "unitMask";
        public string KInfoTag = "unitInfo";
        public string KCommentTag = "Comment";

        /// <summary>
        /// Commands registered through AddCommand. Lookups scan the list in insertion order, so the
        /// first entry with a given code wins.
        /// </summary>
        private List<ItemCommand> _commands = new List<ItemCommand>(10);

        #endregion

        #region cons&dest
        public DdoModel()
            : base(null)
        {
            // The two root folders live as long as the model and are returned by Inputs and
            // Outputs; every port lookup starts from them.
            _rootInputFolder = new InputPort(this, "_ri", true);
            _rootOutputFolder = new OutputPort(this, "_ro", true);
            // Both flags share one category, so a property grid groups them together.
            name.Category = "_Основные";
            modelName.Category = "_Основные";
            Properties.Add(name);
            Properties.Add(modelName);
            // Save and Load write and read the comment under its own KCommentTag element; Stored
            // is cleared on the flag before it joins Properties.
            comment.Stored = false;
            Properties.Add(comment);
        }
        #endregion

        /// <summary>
        /// Несвязанные параметры устройства:
        /// crc
        /// прошивка
        /// скрипт вычисления параметров
        /// смещение между адресами внутри панели и адресами блоков в панели
        /// доп инфо (в таблице + ее размер)
        /// параметры, управляемые скриптом
        /// </summary>
        #region unrelated params
        public ushort CrcStartValue
        {
            get { return crcStartValue; }
            set { crcStartValue = value; }
        }
        public byte[] ConfigurationData
        {
            get { return configurationData; }
            set { configurationData = value; }
        }
        public string ModelName
        {
            get { return modelName.Value; }
            set { modelName.Value = value; }
        }

        public string Name
        {
            get { return name.Value; }
            set { name.Value = value; }
        }
        public string ParamsScript
        {
            get { return compileScript; }
            set { compileScript = value; }
        }
        public string AdditionalInfo
        {
            get
            {
                // Returns the value of the first flag named "ID прибора" as four uppercase hex
                // digits, e.g. 26 gives "001A". A zero value or no such flag gives an empty
                // string. The matching flag must be a WordFlag, or the cast throws
                // InvalidCastException.
                string res = "";
                foreach (CustomFlag f in Properties)
                {
                    if (f.Name == "ID прибора")
                    {
                        WordFlag w = (WordFlag)f;
                        if (w.Value != 0) res = w.Value.ToString("X4");
                        break;
                    }
                }
                return res;
            }
        }
        public string UnitType
        {
            get { return _unitType; }
            set { _unitType = value; }
        }

        public UInt32 UnitMask
        {
            get { return _unitMask; }
            set { _unitMask = value; }
        }

        public UInt32 UnitMaskVisibility
        {
            get { return _unitMaskVis; }
            set { _unitMaskVis = value; }
        }

        public UInt16 UnitInfo
        {
            get
            {
                // With an output template set, the stored value is ignored and the current output
                // count is reported instead, e.g. 5 outputs give 5. The setter still writes
                // _unitInfo, which counts again only when no template is set.
                if (OutputTemplate == null)
                    return _unitInfo;
                else
                    return (UInt16)Outputs.Count; 
            }
            set { _unitInfo = value; }
        }
        public UInt16 Param0
        {
            get { return _param0; }
            set { _param0 = value; }
        }

        public OutputPort Outputs
        {
            get { return _rootOutputFolder; }
        }

        public OutputPort GetOutputByTag(string tag)
        {
            // Only direct children of the output root are checked, and the first tagged one is
            // returned.
            foreach (OutputPort o in Outputs)
            {
                if (o.IsTagged(tag))
                    return o;
            }
            return null;
        }
        public InputPort Inputs
        {
            get { return _rootInputFolder; }
        }

        public InputPort GetInputByTag(string tag)
        {
            // Searches one level deep: plain ports at the root and the children of root folders,
            // in order. Deeper folders and the folders themselves are never matched.
            foreach (Port p in Inputs)
            {
                if (!p.IsFolder)
                {
                    if (p.IsTagged(tag))
                        return (InputPort)p;
                }
                else
                {
                    foreach (Port pp in p)
                    {
                        if (pp.IsTagged(tag))
                            return (InputPort)pp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Возвращает модель, привязанную к устройству.
        /// </summary>
        /// <param name="tag">Тег параметра, к которому привязана модель.</param>
        /// <returns>На вход подается элемент, к выходу которого привязан вход params_string0.</returns>
        public DdoModel GetDeviceConnectedToInputOrOutput(string tag)
        {
            ObjController c = ConfiguratorUI.MainManager;
            // The input tag is tried first; the output branch runs only when no input carries the
            // tag.
            InputPort p = GetInputByTag(tag);
            if (p == null)
            {
                OutputPort o = GetOutputByTag(tag);
                if (o == null)
                {
                    return null;
                }
                // Finds the device whose input is wired to this output by scanning every object's
                // top-level inputs and the outputs connected to each one; the first match wins.
                // Every object in MainManager must be a DdoManager, or the cast throws.
                for (int i = 0; i < c.GetObjectsCount(); i++)
                {
                    DdoManager m = (DdoManager)c.GetObject(i);
                    foreach (InputPort ii in m.Model.Inputs)
                    {
                        for (int k = 0; k < ii.OutputsCount(); k++)
                        {
                            if (ii.Output(k) == o)
                            {
                                return ii.ElementModel;
                            }
                        }
                    }
                }
                return null;
            }
            // For an input, the device is the owner of its first connected output; an unconnected
            // input gives null.
            if (p.OutputsCount() > 0) return p.Output(0).ElementModel;
            return null;
        }
        #endregion

        /// <summary>
        /// Template
        /// </summary>
        #region template
        public OutputPort OutputTemplate
        {
            get { return outputTemplate; }
            set { outputTemplate = value; }
        }
        public int MinimalOutputsCount
        {
            get { return minimalOutputsCount; }
            set { minimalOutputsCount = value; }
        }
        public bool VariableOutputsCount
        {
            get { return outputsVar; }
            set { outputsVar = value; }
        }
        #endregion

        public DdoManager Manager
        {
            get { return (DdoManager)(base.Manager); }
            set { base.Manager = value; }
        }

        public virtual void Save(XmlNode listRoot, XmlDocument doc)
        {
            // Mask and info are written as decimal text, which Load parses back with Convert.
            XmlNode maskNode = doc.CreateNode(XmlNodeType.Element, KMaskTag, null);
            maskNode.InnerText = UnitMask.ToString();

            XmlNode infoNode = doc.CreateNode(XmlNodeType.Element, KInfoTag, null);
            infoNode.InnerText = UnitInfo.ToString();

            listRoot.AppendChild(maskNode);
            listRoot.AppendChild(infoNode);

            // Only the count above the minimum is stored, so Load can rebuild the extra template
            // outputs. For example, 5 outputs with a minimum of 2 stores "3".
            listRoot.Attributes.Append(doc.CreateAttribute("varOutCount"));
            listRoot.Attributes["varOutCount"].Value = (this.Outputs.Count - MinimalOutputsCount).ToString();

            // Save optional parameters.
            if (comment.Value != string.Empty)
            {
                // An empty comment writes no element, and Load then leaves the comment unchanged.
                XmlNode commentNode = doc.CreateNode(XmlNodeType.Element, KCommentTag, null);
                commentNode.InnerText = comment.Value;
                listRoot.AppendChild(commentNode);
            }
            Properties.Save(listRoot, doc);
        }

        public virtual void Load(XmlNode infoNode)
        {
            // Prepare variable outputs count if any.
            if (infoNode.Attributes["varOutCount"] != null && VariableOutputsCount)
            {
                // Outputs are resized before the child elements are read, and only when the model
                // allows a variable count; otherwise the attribute is ignored. Non-numeric text
                // makes Convert throw FormatException.
                int count = Convert.ToInt32(infoNode.Attributes["varOutCount"].Value);
                SetOutputsCount(count);
            }


            // Unknown element names are skipped. A repeated element is applied again, so the last
            // one wins.
            foreach (XmlNode n in infoNode.ChildNodes)
            {
                if (n.Name.Equals(KMaskTag))
                {
                    UnitMask = Convert.ToUInt32(n.InnerText);
                }
                else if (n.Name.Equals(KInfoTag))
                {
                    // This writes _unitInfo; with an output template set, UnitInfo still reports
                    // the output count.
                    UnitInfo = Convert.ToUInt16(n.InnerText);
                }
                else if (n.Name.Equals(KCommentTag))
                {
                    comment.Value = n.InnerText;
                }
                else
                    //read all optional parameters
                    if (n.Name.Equals(AssociativeArray.KPropertiesTag))
                {
                    Properties.Load(n);
                }
            }
            // Replays each property's stored value so that actions registered for that name and
            // value pair run after loading.
            foreach (CustomFlag p in Properties)
            {
                OnPropertyChange(p.Name, p.ValueToStore());
            }
        }

        public void AddCommand(string name, ushort code)
        {
            // Duplicate codes are not rejected; lookups by code return the first one added.
            ItemCommand ic = new ItemCommand(code, name);
            _commands.Add(ic);
        }

        public bool IsCommandListed(ushort code)
        {
            bool isListed = false;
            foreach (ItemCommand ic in _commands)
            {
                if (ic.Code == code)
                {
                    isListed = true;
                    break;
                }
            }
            return isListed;
        }

        public string GetCommandName(ushort code)
        {
            bool isListed = false;
            string name = "";
            foreach (ItemCommand ic in _commands)
            {
                if (ic.Code == code)
                {
                    isListed = true;
                    name = ic.Name;
                    break;
                }
            }
            // Unlisted codes get a generated name, e.g. code 47 gives "Команда 002F".
            if (isListed) return name;
            else return "Команда " + code.ToString("X4");
        }

        public ushort GetCommandCode(int idx)
        {
            // An index outside 0 to count minus 1 throws ArgumentOutOfRangeException.
            return _commands[idx].Code;
        }

        public ItemCommand[] GetCommandList()
        {
            // Returns a new array, so changes to it leave the command list untouched.
            return _commands.ToArray();
        }
        internal void SetOutputsCount(int value)
        {
            // value is the number of outputs beyond the minimum, e.g. value 3 with a minimum of 2
            // targets 5 outputs. Outputs are then added or removed one at a time until the count
            // matches.
            int i = value + MinimalOutputsCount;
            if (i == Outputs.Count) return;
            if (i > Outputs.Count)
            {
                for (int k = 0; Outputs.Count != i; k++)
                {
                    AppendTemplateOutput();
                }
            }
            else
            {
                for (int k = 0; Outputs.Count != i; k++)
                {
                    RemoveLastOutput();
                }
            }
        }

        void AppendTemplateOutput()
        {
            // Requires OutputTemplate to be set; each new output is a clone of it.
            OutputPort op = (OutputPort)this.OutputTemplate.Clone();
            // The number is taken before the add. With a minimum of 2 and 2 current outputs, the
            // first extra output becomes "Name 1" and the next "Name 2".
            int idx = Outputs.Count - MinimalOutputsCount + 1;
            Outputs.Add(op);

            string opName = op.Name + " " + idx;
            op.Name = opName;
            op.SetModelName(opName);
            op.Visible = true;
            // A matching view port is added to the manager's output folder so the model and view
            // stay in step; Manager and its View must already exist.
            OutputPortView opView = new OutputPortView(op.ModelName, op);
            Manager.View.OutputFolder.AddPort(opView);
        }

        void RemoveLastOutput()
        {
            // Removes the newest output, the reverse of AppendTemplateOutput.
            OutputPort op = (OutputPort)Outputs[Outputs.Count - 1];
            op.Delete();
            Outputs.Remove(op);
            OutputPortView opView = new OutputPortView(op.ModelName, op);
            // The last view port is removed by position, which relies on view ports being kept in
            // the same order as Outputs.
            Manager.View.OutputFolder.RemovePort((Manager.View.OutputFolder.GetPortsCount()-1));
        }

        /// <summary>
        /// Maps a key made of the property name followed by the value to the actions to run when
        /// that property takes that value.
        /// </summary>
        Dictionary<string, ActionContainter> propertyActions = new Dictionary<string, ActionContainter>();
        internal void OnPropertyChange(string propName, string value)
        {
            // For example, property "Режим" with value "1" gives the key "Режим1". A pair with no
            // registered actions does nothing.
            string s = propName + value;
            if (propertyActions.ContainsKey(s))
            {
                propertyActions[s].PerformActions();
            }
        }

        public void AddOnPropertyChangeAction(string propName, string value, Action a)
        {
            string s = propName + value;
            // The container is created on first use and later calls append to it, so several
            // actions can share one key.
            if (!propertyActions.ContainsKey(s))
            {
                propertyActions.Add(s, new ActionContainter(this));
            }
            propertyActions[s].AddAction(a);
        }

        internal Port GetChannelByGlobalIndex(Port root, int outIndex)
        {
            // Splits a global index into a group and a position, e.g. 513 gives group 2, position
            // 1. Group 0 addresses direct children of root. Group n addresses the nth folder among
            // root's children, counted in order, and returns its child at that position, or null
            // when root has fewer folders.
            int group = outIndex / 256;
            int idx = outIndex % 256;
            if (group == 0) return root[idx];
            else
            {
                int fc = 0;
                foreach (Port p in root)
                {
                    if (p.IsFolder) fc++;
                    if (fc == group) return p[idx];
                }
                return null;
            }
        }

        internal OutputPort GetOutputByGlobalIndex(int outIndex)
        {
            // Both wrappers cast the located port; a null result passes through as null.
            return ((OutputPort)GetChannelByGlobalIndex(Outputs, outIndex));
        }
        internal InputPort GetInputByGlobalIdx(int idx)
        {
            return ((InputPort)GetChannelByGlobalIndex(Inputs,idx));
        }
    }
}
