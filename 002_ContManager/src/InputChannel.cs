/*
 * Models one input of a DdoModel unit and saves it to XML and loads it back. It holds a list of
 * linked OutputChannel objects, merge and result-processing settings, and a table that maps result
 * description names to bytes. Link changes go through the Add, Insert and Remove methods, which
 * skip outputs already linked and raise OutputsChanged so subscribers can react. Save writes each
 * link as a unit index in MonitorUI.MainManager plus an output index within that unit. Load
 * resolves those indexes through the same manager, so the units they point to must already be
 * present.
 */
namespace ContManager
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class InputChannel
    {
        private bool _visible;
        private string name = string.Empty;
        private string modelName = string.Empty;
        /// <summary>
        /// Linked outputs, in the order they were added or inserted; Save writes them in this order
        /// and Output(index) returns them by it.
        /// </summary>
        private List<OutputChannel> _links = new List<OutputChannel>(50);
        protected ushort _resultProc = 0xFFF0;
        protected int _mergeParam = 0;
        protected MergeType _merging = 0;
        /// <summary>
        /// Maps result description names to byte codes; the two Convert methods below read it.
        /// </summary>
        private Dictionary<string, byte> resultDescriptions = new Dictionary<string, byte>(16);
        protected DdoModel parent;

        public delegate void OnOutputsChanged();
        private event OnOutputsChanged outputsChanged;

        public static string	KInputTag ="InputChannel";
        public static string	KLinkTag = "Link";
        public static string	KNameAttr="name";
        public static string	KResultProcAttr="resultProc";
        public static string	KMergeParamAttr="mergeParam";
        public static string	KMergeAttr="merge";
        public static string	KOutIndexAttr="out";
        public static string	KUnitIndexAttr="unit";
        public static string	KOwnedIndexAttr="owned";
        public static string	KIndexAttr="index";
       
        

        public InputChannel(DdoModel p, string n)
        {
            // The display name starts out equal to the model name; Save and Load use that equality
            // to tell whether the channel was renamed.
            modelName = n;
            name = modelName;
            parent = p;
        }

        public string Name
        {
            get { return name; }
            set { name=value; }
        }

        public string ModelName
        {
            get { return modelName; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        protected List<OutputChannel> Outputs
        {
            get { return _links; }
        }

        public int OutputsCount()
        {
            return Outputs.Count;
        }

        /// <summary>
        /// Returns null for an index at or past the end; a negative index is passed to the list and
        /// throws.
        /// </summary>
        public OutputChannel Output(int index)
        {
            if (index >= OutputsCount())
                return null;
            return Outputs[index];
        }

        public ushort ResultProc
        {
            get { return _resultProc; }
            set { _resultProc = value; }
        }

        public int MergeParam
        {
            get { return _mergeParam; }
            set { _mergeParam = value; }
        }

        public MergeType Merging
        {
            get { return _merging; }
            set { _merging = value; }
        }
        
        public event OnOutputsChanged OutputsChanged
        {
            // Synchronized makes add and remove run under a lock on this instance.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                outputsChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                outputsChanged -= value;
            }
        }

        /// <summary>
        /// Does nothing, and raises no event, when om is already linked.
        /// </summary>
        public void AddOutput(OutputChannel om)
        {
            if (Outputs.Contains(om))
                return;
            Outputs.Add(om);
            if (outputsChanged!=null)
                outputsChanged();
        }

        public void InsertOutput(OutputChannel wm, int pos)
        {
            if(Outputs.Contains(wm))
                return;
            Outputs.Insert(pos,wm);
            if (outputsChanged != null)
                outputsChanged();
        }

        /// <summary>
        /// Skips outputs already linked, including repeats within oms, and raises OutputsChanged
        /// once after the loop even if nothing was added.
        /// </summary>
        public void AddOutputs(OutputChannel[] oms)
        {
            foreach (OutputChannel om in oms)
            {
                if (!Outputs.Contains(om))
                    Outputs.Add(om);
            }
            if (outputsChanged != null)
                outputsChanged();
        }

        /// <summary>
        /// Raises OutputsChanged only when om was actually in the list.
        /// </summary>
        public void RemoveOutput(OutputChannel om)
        {
            if (Outputs.Remove(om))
                if (outputsChanged != null)
                    outputsChanged();
        }

        /// <summary>
        /// Raises OutputsChanged even if the list was already empty.
        /// </summary>
        public void RemoveAllOutputs()
        {
            Outputs.Clear();
            if (outputsChanged != null)
                outputsChanged();
        }

        public bool ContainsOutput(OutputChannel om)
        {
            return Outputs.Contains(om);
        }

        public DdoModel Parent
        {
            get { return parent; }
        }
        
        
        /// <summary>
        /// A known description name returns its code; any other text is parsed as hexadecimal, so
        /// "1F" gives 31. Convert.ToByte throws on text that is not hex or is above FF.
        /// </summary>
        public byte ConvertDescriptionTextToVal(string name)
        {
            byte val=0;
            if (resultDescriptions.ContainsKey(name))
                val = resultDescriptions[name];
            else 
                val= Convert.ToByte(name, 16);
            return val;
        }

        /// <summary>
        /// Returns the first description name mapped to val; otherwise it returns the low hex digit
        /// of val, so 0x3C gives "C".
        /// </summary>
        public string ConvertDescriptionValToText(byte val)
        {
            if (resultDescriptions.ContainsValue(val))
            {
                foreach (string name in resultDescriptions.Keys)
                    if (resultDescriptions[name] == val)
                        return name;
                return string.Empty;
            }
            return (val%0x10).ToString("X1");
        }

        public void AddResultDescription(string name, byte val)
        {
            // Dictionary.Add throws if the name is already registered.
            resultDescriptions.Add(name,val);
        }

        public int GetResDescriptionsCount()
        {
            return resultDescriptions.Count;
        }

        /// <summary>
        /// Walks the keys in the dictionary's enumeration order, the same order
        /// GetResDescriptionNames returns, and gives an empty string for an index past the end.
        /// </summary>
        public string GetResDescriptionName(int idx)
        {
            int i = 0;
            foreach (string s in resultDescriptions.Keys)
            {
                if (i == idx)
                    return s;
                i++;
            }
            return string.Empty;
        }

        public string[] GetResDescriptionNames()
        {
            int curIdx = 0;
            string[] res = new string[resultDescriptions.Count];
            foreach (string s in resultDescriptions.Keys)
            {
                res[curIdx] = s;
                curIdx++;
            }
            return res;
        }

        public virtual void Save(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode channel = doc.CreateNode(XmlNodeType.Element, KInputTag, null);
            channel.Attributes.Append(doc.CreateAttribute(KIndexAttr));
            // The index is this channel's position in its parent's Inputs list.
            channel.Attributes[KIndexAttr].Value = Parent.Inputs.IndexOf(this).ToString();
            // The name attribute is written only for a renamed channel, so a channel that was not
            // renamed keeps following the model name.
            if (!this.Name.Equals(ModelName))
            {
                channel.Attributes.Append(doc.CreateAttribute(KNameAttr));
                channel.Attributes[KNameAttr].Value=Name;
            }
            
            channel.Attributes.Append(doc.CreateAttribute(KMergeAttr));
            channel.Attributes[KMergeAttr].Value = ((int)Merging).ToString();
            channel.Attributes.Append(doc.CreateAttribute(KMergeParamAttr));
            channel.Attributes[KMergeParamAttr].Value=MergeParam.ToString();
            channel.Attributes.Append(doc.CreateAttribute(KResultProcAttr));
            channel.Attributes[KResultProcAttr].Value=ResultProc.ToString();

            foreach (OutputChannel om in Outputs)
            {
                XmlNode link = doc.CreateNode(XmlNodeType.Element, KLinkTag, null);
                link.Attributes.Append(doc.CreateAttribute(KUnitIndexAttr));
                // Each link stores the unit's index in MainManager, the output's index inside that
                // unit, and whether the output belongs to this channel's own unit.
                link.Attributes[KUnitIndexAttr].Value = (MonitorUI.MainManager.GetObjectIndex(om.Parent.Manager)).ToString();
                link.Attributes.Append(doc.CreateAttribute(KOutIndexAttr));
                link.Attributes[KOutIndexAttr].Value=om.Parent.Outputs.IndexOf(om).ToString();
                bool thisUnitOut = om.Parent == Parent;
                link.Attributes.Append(doc.CreateAttribute(KOwnedIndexAttr));
                link.Attributes[KOwnedIndexAttr].Value = thisUnitOut.ToString();
                channel.AppendChild(link);
            }
            listRoot.AppendChild(channel);
        }

        public virtual void Load(XmlNode chanNode)
        {
            if (chanNode.Name.Equals(KInputTag))
            {
                // A saved name is applied only while the channel still has its model name, so a
                // rename already made is kept.
                if (Name.Equals(ModelName) && chanNode.Attributes[KNameAttr] != null)
                    Name = chanNode.Attributes[KNameAttr].Value;
                // A missing attribute leaves the current value; a present one is parsed, and
                // malformed text throws.
                if (chanNode.Attributes[KMergeAttr] != null)
                    this.Merging=(MergeType)Convert.ToInt32(chanNode.Attributes[KMergeAttr].Value);
                if (chanNode.Attributes[KMergeParamAttr] != null)
                    this.MergeParam = Convert.ToInt32(chanNode.Attributes[KMergeParamAttr].Value);
                if (chanNode.Attributes[KResultProcAttr] != null)
                    this.ResultProc = Convert.ToUInt16(chanNode.Attributes[KResultProcAttr].Value);

                // Child nodes that are not Link are ignored; each Link must carry unit, out and
                // owned attributes, or reading them throws.
                foreach (XmlNode link in chanNode.ChildNodes)
                {
                    if (link.Name.Equals(KLinkTag))
                    {
                        int unitIndex = Convert.ToInt32(link.Attributes[KUnitIndexAttr].Value);
                        int outIndex = Convert.ToInt32(link.Attributes[KOutIndexAttr].Value);
                        bool thisUnitOut = Convert.ToBoolean(link.Attributes[KOwnedIndexAttr].Value);
                        // Owned links resolve within this unit; foreign links go through
                        // MainManager by unit index, and a foreign link with a negative unit index
                        // is dropped.
                        if (thisUnitOut)
                            AddOutput(Parent.Outputs[outIndex]);
                        else if (unitIndex >= 0)
                            AddOutput(((DdoManager)MonitorUI.MainManager.GetObject(unitIndex)).Model.Outputs[outIndex]);
                    }
                }
            }
        }
    }
}
