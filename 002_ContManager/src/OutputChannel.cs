/*
 * Models one output of a device model. It holds a display name kept apart from the model name, a
 * list of unique (command code, device) instructions, an optional physical point on plans, and an
 * integer state that notifies listeners on change. Save and Load use XML and store each device as
 * its index in the main object manager, so that object order must match between saving and
 * loading. Delete detaches the channel from every unit's input channels and then removes its
 * physical point from the plans.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ContManager
{
    public class OutputChannel : ICloneable
    {
      #region tags/attrs

        /// <summary>
        /// Element and attribute names shared by Save and Load; renaming one stops Load from
        /// reading files written with the old name.
        /// </summary>
        public static String KOutputTag = "OutputChannel";    // node name
        public static String KNameAttr = "name";
        public static String KIndexAttr = "index";
        public static String KCommandTag = "Command";
        public static String KCodeAttr = "code";
        public static String KUnitIndexAttr = "unit";
    #endregion
        /// <summary>
        /// Save needs this to find the channel's index in Parent.Outputs.
        /// </summary>
        protected DdoModel parent;

        private String name = String.Empty;
        private String tag = String.Empty;
        private String pointDescr = String.Empty;
        private List<Instruction> _instructions = new List<Instruction>(30);

        private bool _visible;

        /// <summary>
        /// Save compares Name against this to decide whether to write a name attribute.
        /// </summary>
        private String modelName = String.Empty;

        protected bool physicalViewAvailable;

        private PhysicalManager physicalPoint;

        public OutputChannel(String n)
        {
            modelName = n;
            name = n;
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public String Tag
        {
            get { return tag; }
            set 
            { 
                tag = value;
                // Only this exact tag switches the physical view on. Any other tag leaves the flag
                // as it was and never clears it.
                if (tag == "monOut")
                    PhysicalViewAvailable = true;
            }
        }

        public String PointDescription
        {
            get { return pointDescr; }
            set { pointDescr = value; }
        }

        public void SetName(String n)
        {
            Name = n;
        }

        public void SetModelName(String n)
        {
            modelName = n;
        }

        public String ModelName
        {
            get { return modelName; }
        }

        public DdoModel Parent
        {
           get { return parent; }
           set { parent = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public bool PhysicalViewAvailable
        {
            get { return physicalViewAvailable; }
            set { physicalViewAvailable = value; }
        }

        public PhysicalManager PhysicalPoint
        {
            get { return physicalPoint; }
        }

        public void CreatePhysicalPoint()
        {
            physicalPoint = PhysicalManager.Create(this);
        }

        public void AddInstruction(DdoManager device, UInt16 code)
        {
            // Duplicates are skipped silently: adding code 5 for the same device twice keeps one
            // instruction.
            if (!IsCommandAlreadyAdded(code, device))
                _instructions.Add(new Instruction(code, device));
        }

        public bool IsCommandAlreadyAdded(UInt16 cmdCode, DdoManager device)
        {
            bool res = false;
            foreach (Instruction instr in _instructions)
            {
                if (instr.Code == cmdCode && instr.Item == device)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        public void AddInstruction(Instruction instr)
        {
            if (!IsCommandAlreadyAdded(instr.Code, instr.Item))
                _instructions.Add(instr);
        }

        public void RemoveAllInstructions()
        {
            _instructions.Clear();
        }

        public void RemoveInstruction(int idx)
        {
            if (idx < 0 || idx >= _instructions.Count)
                return;
            _instructions.RemoveAt(idx);
        }

        public int GetInstructionsCount()
        {
            return _instructions.Count;
        }

        public Instruction[] GetInstructions()
        {
            // Returns a new array, so callers may add or remove instructions while iterating it.
            // The Instruction objects themselves are shared.
            return _instructions.ToArray();
        }

        public Instruction GetInstruction(int idx)
        {
            if (idx < 0 || idx >= _instructions.Count)
                return null;
            return _instructions[idx];
        }

        public virtual void Save(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode xn = doc.CreateNode(XmlNodeType.Element, KOutputTag, null);
            xn.Attributes.Append(doc.CreateAttribute(KIndexAttr));
            // Parent must be set, because the index comes from its Outputs list. Load does not
            // read this attribute back.
            xn.Attributes[KIndexAttr].Value = this.Parent.Outputs.IndexOf(this).ToString();
            // The name is written only after a rename. A channel created as 'X' and renamed 'Y'
            // writes name='Y'; otherwise Load keeps the model name.
            if (!this.Name.Equals(this.ModelName))
            {
                xn.Attributes.Append(doc.CreateAttribute(KNameAttr));
                xn.Attributes[KNameAttr].Value = this.Name;
            }

            XmlNode instrNode;
            foreach (Instruction instr in _instructions)
            {
                instrNode = doc.CreateNode(XmlNodeType.Element, KCommandTag, null);
                instrNode.Attributes.Append(doc.CreateAttribute(KUnitIndexAttr));
                // Devices are stored by their position in the main object manager, which Load
                // turns back into objects with GetObject.
                instrNode.Attributes[KUnitIndexAttr].Value = MonitorUI.MainManager.GetObjectIndex(instr.Item).ToString();
                instrNode.Attributes.Append(doc.CreateAttribute(KCodeAttr));
                instrNode.Attributes[KCodeAttr].Value = instr.Code.ToString();
                xn.AppendChild(instrNode);
            }

            listRoot.AppendChild(xn);
        }

        public virtual void Load(XmlNode chanNode)
        {
            // Nodes with any other name are ignored entirely.
            if (chanNode.Name.Equals(OutputChannel.KOutputTag))
            {

                if (chanNode.Attributes[OutputChannel.KNameAttr] != null)
                {
                    this.Name = chanNode.Attributes[OutputChannel.KNameAttr].Value;
                }

                int unitNum;
                UInt16 code;
                foreach (XmlNode instrNode in chanNode.ChildNodes)
                {
                    if (instrNode.Name.Equals(OutputChannel.KCommandTag))
                    {
                        // A missing attribute or a non-numeric value makes this throw.
                        unitNum = System.Convert.ToInt32(instrNode.Attributes[OutputChannel.KUnitIndexAttr].Value);
                        code = System.Convert.ToUInt16(instrNode.Attributes[OutputChannel.KCodeAttr].Value);
                        // Goes through AddInstruction, so a duplicate entry in the file loads only
                        // once.
                        AddInstruction((DdoManager)MonitorUI.MainManager.GetObject(unitNum), code);
                    }
                }
            }
        }


        public object Clone()
        {
            // The clone's model name is this channel's current Name, not its ModelName. Parent,
            // state and physical point are not copied.
            OutputChannel obj = new OutputChannel(Name);
            // This is set through the property, so a 'monOut' tag also makes the clone's physical
            // view available.
            obj.Tag = Tag;
            obj.Visible = Visible;
            obj.PointDescription = PointDescription;
            Instruction[] instrArr = GetInstructions();
            foreach (Instruction instr in instrArr)
            {
                // Each instruction is rebuilt from its device and code. The clone gets its own
                // Instruction objects, which point at the same devices.
                obj.AddInstruction(instr.Item, instr.Code);
            }
            return obj;
        }

        internal void Delete()
        {
            ObjController om = MonitorUI.MainManager;
            // Treats every object of the main manager as a unit and removes this channel from each
            // input channel of that unit's model.
            for(int i = 0; i < om.GetObjectsCount(); i++)
            {
                var unit = (DdoManager)om.GetObject(i);
                foreach(InputChannel ic in unit.Model.Inputs)
                {
                    ic.RemoveOutput(this);
                }
            }
            DestroyPhysicalPoint();
        }

        internal void DestroyPhysicalPoint()
        {
            if (PhysicalPoint != null)
            {
                PlanController pl = MonitorUI.PlanControllerStatic;

                // The point is removed from the first plan that reports holding it, and later
                // plans are not searched.
                for(int i = 0; i < pl.GetPlansCount(); i++)
                {
                    Plan temp_plan = pl.GetPlan(i);
                    if(temp_plan.RemoveObject(PhysicalPoint))
                        break;
                }

            }
            physicalPoint = null;
            
        }

        // States

        public delegate void StateChangeDelegate(OutputChannel mod);
        /// <summary>
        /// The add and remove accessors of StateChanged lock on this instance through the
        /// Synchronized attribute.
        /// </summary>
        private StateChangeDelegate stateChangedHandlers;

        public event StateChangeDelegate StateChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { stateChangedHandlers += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { stateChangedHandlers -= value; }
        }

        private int state;

        public int State
        {
            get { return state; }
            set
            {
                // Assigning the current value again raises nothing. A change stores the new state
                // first and then calls the handlers synchronously on the setter's thread.
                if (state != value)
                {
                    state = value;
                    if (stateChangedHandlers != null)
                        stateChangedHandlers(this);
                }
            }
        }
    }
}
