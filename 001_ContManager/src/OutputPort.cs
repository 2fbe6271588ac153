/*
 * Models an output port. It counts incoming connections and raises ConnectionChanged when the
 * count moves. It keeps a list of instructions, each a device paired with a command code and never
 * duplicated, and holds an optional physical point placed on a plan. It also stores ConnectAction
 * objects that PerformActions runs. Save and Load write the port name and instructions to an
 * OutputChannel element, referring to devices by their index in the main manager. Links to inputs
 * are held by the inputs, so GetInputs and Delete find them by scanning every manager's input
 * ports.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace ContManager
{
    public class OutputPort : Port, ICloneable
    {
        #region Fields

        public delegate void OnConnectionChangedDelegate(OutputPort oc, bool isConnected);
        private OnConnectionChangedDelegate connectionChangedHandlers;

        /// <summary>
        /// Number of inputs currently accepting this port; IsConnected is true while it is above
        /// zero.
        /// </summary>
        private int _conntectionsCount = 0;

        /// <summary>
        /// XML text used to initialise the physical point when one is created.
        /// </summary>
        private String pointDescr = String.Empty;

        protected bool physicalViewAvailable = false;

        private PhysicalManager physicalPoint = null;

        /// <summary>
        /// Unique (code, device) pairs in insertion order, which is also the order they are saved
        /// in.
        /// </summary>
        private List<Instruction> _instructions = new List<Instruction>(30);
        private List<ConnectAction> actions = new List<ConnectAction>(20);
        #endregion

        #region Constructors
        public OutputPort(DdoModel p, String n)
            : base(p, n)
        {
        	PhysicalViewAvailable = true;
        }

        public OutputPort(DdoModel p, String n, bool folder)
            : base(p, n, folder)
        {
        	PhysicalViewAvailable = true;
        }
        #endregion

        #region Methods
        public override void AddTag(string newTag)
        {
            base.AddTag(newTag);
        }

        /// <summary>
        /// Each call adds one connection and notifies handlers of the connected state, even if the
        /// port was already connected.
        /// </summary>
        public void AcceptConnection()
        {
            this._conntectionsCount++;
            OnOutputConnectionChange();
        }

        public void AcceptDisconnection()
        {
            // The count never drops below zero, and an extra disconnection at zero raises no
            // event.
            if (_conntectionsCount > 0)
            {
                _conntectionsCount--;
                OnOutputConnectionChange();
            }
        }

        private void OnOutputConnectionChange()
        {
            // Handlers receive this port and whether any connection remains: true after the count
            // goes from 2 to 1, false after it goes from 1 to 0.
            if (connectionChangedHandlers != null) connectionChangedHandlers(this, IsConnected);
        }

        public event OnConnectionChangedDelegate ConnectionChanged
        {
            // Adds the handler with a compare-and-swap loop. The combined delegate is stored only
            // if the field still holds the value it was built from; otherwise the step is retried.
            // This way concurrent add and remove calls do not lose handlers.
            add
            {
                OnConnectionChangedDelegate oldHandler, newHandler;

                do
                {
                    oldHandler = connectionChangedHandlers;
                    newHandler = oldHandler + value;
                }
                while (System.Threading.Interlocked.CompareExchange<OnConnectionChangedDelegate>(ref connectionChangedHandlers, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                OnConnectionChangedDelegate oldHandler, newHandler;

                do
                {
                    oldHandler = connectionChangedHandlers;
                    newHandler = oldHandler - value;
                }
                while (System.Threading.Interlocked.CompareExchange<OnConnectionChangedDelegate>(ref connectionChangedHandlers, newHandler, oldHandler) != oldHandler);
            }
        }
        #endregion
        public string PointDescription
        {
            get
            {
                return pointDescr;
            }
            set
            {
                pointDescr = value;
            }
        }

        public void SetName(String n)
        {
            this.Name = n;
        }

        public void SetModelName(String n)
        {
            this.modelName = n;
        }
        public override String ToString()
        {
            return this.Name;
        }

         public bool PhysicalViewAvailable
        {
            get
            {
                return physicalViewAvailable;
            }
            set
            {
                physicalViewAvailable = value;
            }
        }


        public PhysicalManager PhysicalPoint
         {
             get { return physicalPoint; }
              }

        /// <summary>
        /// Replaces any existing physical point with a new one for this port. It then loads the
        /// point's settings from PointDescription when that is not empty.
        /// </summary>
        public void CreatePhysicalPoint()
         {
             physicalPoint = PhysicalManager.Create(this);
             if (!PointDescription.Equals(String.Empty))
                 physicalPoint.InitFromXml(PointDescription);
         }


        /// <summary>
        /// Removes the physical point from the first plan that holds it and stops there. The
        /// reference is cleared even if no plan held it.
        /// </summary>
        internal void DestroyPhysicalPoint()
         {
             if (PhysicalPoint != null)
             {
                PlanController app = ConfiguratorUI.PlanControllerStatic;
                for (int i = 0; i < app.GetPlansCount(); i++)
                {
                    Plan curPlan = app.GetPlan(i);

                    if (curPlan.RemoveObject(PhysicalPoint))
                    {
                        break;
                    }
                }//for
             }
             physicalPoint = null;
         }

        public void AddInstruction(DdoManager device, UInt16 code)
        {
            // Duplicates are silently skipped, so adding the same device and code twice keeps one
            // entry.
            if(!IsCommandAlreadyAdded(code, device))
                _instructions.Add(new Instruction(code, device));
        }

        public bool IsCommandAlreadyAdded(UInt16 cmdCode, DdoManager device)
        {
            bool result = false;

            foreach (Instruction curCmd in _instructions)
            {
                if (curCmd.Code == cmdCode && curCmd.Item == device)
                {
                    result = true;
                    break;
                }
            }
            return result;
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

        /// <summary>
        /// Out-of-range indices are ignored rather than throwing.
        /// </summary>
        public void RemoveInstruction(int idx)
        {
            if (idx < 0 || idx >= _instructions.Count) return;
            _instructions.RemoveAt(idx);
        }

        public int GetInstructionsCount()
        {
            return _instructions.Count;
        }

        /// <summary>
        /// Returns a copy, so callers may change the array without touching the list.
        /// </summary>
        public Instruction[] GetInstructions()
        {
            return _instructions.ToArray();
        }

        public Instruction GetInstruction(int idx)
        {
            if (idx < 0 || idx >= _instructions.Count) return null;
            return _instructions[idx];
        }

        public static String KOutputTag = "OutputChannel";
        public static String KNameAttr = "name";
        public static String KIndexAttr = "index";
        public static String KCommandTag = "Command";
        public static String KCodeAttr = "code";
        public static String KUnitIndexAttr = "unit";

        /// <summary>
        /// Always writes the index, and writes the name only when it differs from ModelName. Each
        /// instruction becomes a Command child whose unit is the device's index in the main
        /// manager. Load therefore depends on the managers being in the same order when the file is
        /// read back.
        /// </summary>
        public override XmlNode Save(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode chanNode = doc.CreateNode(XmlNodeType.Element, OutputPort.KOutputTag, null);
            chanNode.Attributes.Append(doc.CreateAttribute(OutputPort.KIndexAttr));

            chanNode.Attributes[KIndexAttr].Value = GetChannelIndex().ToString();

            if (!Name.Equals(ModelName))
            {
                chanNode.Attributes.Append(doc.CreateAttribute(OutputPort.KNameAttr));
                chanNode.Attributes[KNameAttr].Value = Name;
            }


            foreach (Instruction curInstr in _instructions)
            {
                XmlNode instrNode = doc.CreateNode(XmlNodeType.Element, OutputPort.KCommandTag, null);
                instrNode.Attributes.Append(doc.CreateAttribute(OutputPort.KUnitIndexAttr));
                instrNode.Attributes[KUnitIndexAttr].Value = ConfiguratorUI.MainManager.GetObjectIndex(curInstr.Item).ToString();
                instrNode.Attributes.Append(doc.CreateAttribute(OutputPort.KCodeAttr));
                instrNode.Attributes[KCodeAttr].Value = curInstr.Code.ToString();
                chanNode.AppendChild(instrNode);
            }

            listRoot.AppendChild(chanNode);
            return chanNode;
        }

        public override bool IsConnected
        {
            get
            {
                return _conntectionsCount > 0;
            }
        }

        /// <summary>
        /// Reads the name and Command children from an OutputChannel element; other elements are
        /// ignored, and the index attribute is not read here. A unit index or code that does not
        /// parse makes Convert throw.
        /// </summary>
        public override void Load(XmlNode chanNode)
        {
            if (chanNode.Name.Equals(OutputPort.KOutputTag))
            {
                if (chanNode.Attributes[KNameAttr] != null)
                    Name = chanNode.Attributes[KNameAttr].Value;

                foreach (XmlNode curNode in chanNode.ChildNodes)
                {
                    if (curNode.Name.Equals(KCommandTag))
                    {
                        int idx = Convert.ToInt32(curNode.Attributes[KUnitIndexAttr].Value);
                        UInt16 code = Convert.ToUInt16(curNode.Attributes[KCodeAttr].Value);
                        // Goes through AddInstruction, so a Command repeated in the file adds only
                        // one instruction.
                        AddInstruction((DdoManager)ConfiguratorUI.MainManager.GetObject(idx), code);
                    }
                }
            }
        }


        #region ICloneable Members

        /// <summary>
        /// Copies the name, tags, visibility, description and instructions onto a new port for the
        /// same element. The connection count, physical point and actions are not copied.
        /// </summary>
        public object Clone()
        {
            OutputPort cloned = new OutputPort(this.ElementModel, this.Name);

            cloned.AddTags(this.Tags.ToArray());
            
            cloned.Visible = Visible;
            cloned.PointDescription = PointDescription;
            Instruction[] instructions = GetInstructions();
            foreach (Instruction curI in instructions)
            {
                cloned.AddInstruction(curI.Item, curI.Code);
            }

            return cloned;
        }

        #endregion

        /// <summary>
        /// Unlinks this port from every input that lists it, then removes its physical point from
        /// its plan.
        /// </summary>
        internal override void Delete()
        {
            InputPort[] ips = GetInputs();

            foreach (InputPort curInp in ips)
            {
                curInp.RemoveOutput(this);
            }
            DestroyPhysicalPoint();
        }


        public void AddAction(ConnectAction a)
        {
            // Binding the action to this port's element makes expressions without an "elem:"
            // prefix resolve against that element.
            a.Element = ElementModel;
            actions.Add(a);
        }

        public void ClearActions()
        {
            actions.Clear();
        }

        public void PerformActions()
        {
            // Actions run in the order they were added.
            foreach (ConnectAction curAction in actions)
            {
                curAction.Execute();
            }
        }

        /// <summary>
        /// Scans every manager's inputs, going one level into folders, and collects the inputs
        /// whose output list contains this port.
        /// </summary>
        internal InputPort[] GetInputs()
        {
            List<InputPort> ips = new List<InputPort>();
            ObjController app = ConfiguratorUI.MainManager;

            for (int i = 0; i < app.GetObjectsCount(); i++)
            {
                DdoManager curContr = (DdoManager)app.GetObject(i);

                foreach (Port curInp in curContr.Model.Inputs)
                {
                    if (!curInp.IsFolder)
                    {
                        InputPort inPort = (InputPort)curInp;
                        if (inPort.ContainsOutput(this))
                        {
                            ips.Add(inPort);
                        }
                    }
                    else
                    {
                        foreach (Port p in curInp)
                        {
                            InputPort inPort = (InputPort)p;
                            if (inPort.ContainsOutput(this))
                            {
                                ips.Add(inPort);
                            }
                        }
                    }

                }// foreach (Port curInp in curContr.Model.Inputs)

            }//for (int i = 0; i < GetObjectsCount(); i++)

            return ips.ToArray();
        }



        #region Implementation

        /// <summary>
        /// These members forward to imp and cast the results back to OutputPort.
        /// </summary>
        public OutputPort GetTop()
        {
            return (OutputPort)imp.GetTop();
        }

        public OutputPort Parent
        {
            get { return (OutputPort)imp.Parent; }
            set { imp.Parent = value; }
        }

        public void Insert(int index, OutputPort item)
        {
            imp.Insert(index, item);
        }

        public void Add(OutputPort item)
        {
            imp.Add(item);
        }

        public void CopyTo(OutputPort[] array, int arrayIndex)
        {
            imp.CopyTo(array, arrayIndex);
        }

        public bool Remove(OutputPort item)
        {
            return imp.Remove(item);
        }
        #endregion

    }
}
