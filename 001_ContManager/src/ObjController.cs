/*
 * Owns the document's list of object managers and keeps it in step with the main view through the
 * ObjectCreated, ObjectRemoved and ObjectChanged events. An undo/redo stack of commands is held
 * next to the list; callers perform an action and then register it with AddCommand. Copy stores a
 * clone of an object and splits its name into a base and a trailing number, and Paste clones that
 * buffer again, offsets it and numbers the copy; groups are pasted as separate component objects
 * with their internal wiring rebuilt. SaveToFile and Load write and read one XML file holding
 * object data, connections in the same object order, and plan data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Drawing;

namespace ContManager
{
    [XmlInclude(typeof(ObjController))]
    public class ObjController
    {
        #region DataMembers
        /// <summary>
        /// Default template opened when a newer-version file is rejected in Load; its leading
        /// underscore also keeps it out of ObjectsLibrary's list.
        /// </summary>
        public const string KDefaultTemplate = "_default.pr3";
        
        //XML tags and attributes for file
        private const string KFileDataTag       = "fileData";
        private const string KObjectDataTag     = "objectdata";
        private const string KConnectionsTag    = "conections";
        private const string KObjectTag         = "object";
        private const string KConInfoTag        = "coninfo";
        private const string KTypeAttribute     = "type";
        private const string KPathAttribute = "path";
        private const string KGeneratorVerAttribute = "version";

        //objects list
        private List<BaseObjectManager> controllers = new List<BaseObjectManager>(10);
        #endregion

  	    #region Accessors
        /// <summary>
        /// The setter swaps the whole list; the undo stack and views are not touched.
        /// </summary>
        public List<BaseObjectManager> Controllers
	    {
		    get { return controllers;}
		    set { controllers = value;}
	    }
	    public bool IsDocEmpty
	    {
		    get { return GetObjectsCount() == 0; }
	    }
        #endregion

        #region Commands and Undo/Redo stack
        /// <summary>
        /// Every command in positions below currentUndoStackPosition has been applied; those at or
        /// above it are waiting for redo.
        /// </summary>
        protected List<ICommandBase> commands = new List<ICommandBase>(50);

        /// <summary>
        /// Equals the number of applied commands, ranging from 0 to commands.Count.
        /// </summary>
        protected int currentUndoStackPosition = 0; 
        
        /// <summary>
        /// True whenever any command was recorded, even if all of them have since been undone.
        /// </summary>
        public bool IsDocChanged
        {
            get { return !(commands.Count == 0); }
        }
        
        /// <summary>
        /// Resets the object list and undo stack, then clears selection, plans and physical points
        /// in the shared UI so nothing still refers to removed objects.
        /// </summary>
        public void ClearDoc()
        {
            Controllers.Clear();
            commands.Clear();
            currentUndoStackPosition = 0;
            ConfiguratorUI.MainView.Deselect();
            ConfiguratorUI.MainView.Invalidate();
            ConfiguratorUI.MainPhysicalView.SelectedPlan = null;
            ConfiguratorUI.PlanControllerStatic.ClearPlans();
            ConfiguratorUI.PhysObjectsList.ClearPoints();
            ConfiguratorUI.PlanListViewStatic.Update();
        }

        //undo
        public void UnDo()
        {
            if (currentUndoStackPosition == 0)
                return;

            // Decrement comes first because the position counts applied commands, so the last
            // applied one sits at position minus one.
            currentUndoStackPosition--;
            commands[currentUndoStackPosition].UnDo();
        }
        //Redo
        public void ReDo()
        {
            if (currentUndoStackPosition == commands.Count)
                return;

            // Redo runs the command at the position, then advances; at the top of the stack there
            // is nothing to redo.
            commands[currentUndoStackPosition].Do();
            currentUndoStackPosition++;
        }

        public void AddCommand(ICommandBase newCommand)
        {
            // Recording a new action drops the redo tail. E.g. commands A, B, C with position 3,
            // after two undos position is 1; adding D removes B and C, giving A, D with position
            // 2.
            if (currentUndoStackPosition < commands.Count)
            {
                commands.RemoveRange(currentUndoStackPosition,
                                    commands.Count - currentUndoStackPosition);
            }

            commands.Add(newCommand);
            currentUndoStackPosition++;
        }
        #endregion
        

        #region Manage objects in collection
        public delegate void ObjectPassDelegate(BaseObjectManager[] o);
        /// <summary>
        /// Each event carries an array so bulk additions and deletions notify once for the whole
        /// set.
        /// </summary>
        public event ObjectPassDelegate ObjectCreated;
        public event ObjectPassDelegate ObjectRemoved;
        public event ObjectPassDelegate ObjectChanged;

        /// <summary>
        /// Makes the name unique, runs the bitfield pass below, adds the object, subscribes the
        /// view to its property changes and raises ObjectCreated.
        /// </summary>
        public void AddObject(BaseObjectManager obj)
        {
            VerivyName(obj);
            // For bitfield flags holding one of the listed texts (the first two only when there
            // are four descriptions), the value is assigned another text and then set back, so the
            // Value setter runs for both values.
            foreach (object o in obj.Model.Properties)
            {
                if (o is BitfieldFlag)
                {
                    BitfieldFlag b = (BitfieldFlag)o;
                    // rename  "Отключен/Отключено"
                    if ((b.Value == "Отключен" || b.Value == "Отключено") && b.descriptions.Count == 4)
                    {
                        b.Value = "От ПСМС";
                        b.Value = "Отключен";
                    }
                    else if (b.Value == "От Пульта" && b.descriptions.Count == 4)
                    {
                        b.Value = "От ПСМС";
                        b.Value = "От Пульта";
                    }
                    else if (b.Value == "На время")
                    {
                        b.Value = "До сброса";
                        b.Value = "На время";
                    }
                }
            }
            
            Controllers.Add(obj);
            // Property edits on the added object are routed to the main view's handler.
            obj.Model.Properties.PropertiesChanged +=ConfiguratorUI.MainView.CurViewPropsChanged;
            if (ObjectCreated != null) ObjectCreated(new BaseObjectManager[] { obj });
            ConfiguratorUI.MainView.Invalidate();
        }
        /// <summary>
        /// Adds several objects with unique names and raises one ObjectCreated for the whole array;
        /// unlike AddObject it skips the bitfield pass and the property-change subscription.
        /// </summary>
        public void AddObjects(BaseObjectManager[] objs)
	    {
        	foreach(BaseObjectManager obj in objs)
			{
         		VerivyName(obj);
		    	Controllers.Add(obj);
			}
		    if (ObjectCreated != null) ObjectCreated(objs);
		    ConfiguratorUI.MainView.Invalidate();
	    }

        /// <summary>
        /// Appends " 1", " 2" and so on to the original name until no listed object has it. E.g.
        /// with "Pump" and "Pump 1" present, a new "Pump" becomes "Pump 2".
        /// </summary>
        protected void VerivyName(BaseObjectManager obj)
        {
            string raw_name = obj.Name;
            int i = 0;
            while (!IsNameUnique(obj))
            {
                i++;
                obj.Name = raw_name + " " + i;
            }
        }

	    /// <summary>
	    /// Exact, case-sensitive scan of the current list; the object itself is compared like any
	    /// other entry if it is already listed.
	    /// </summary>
	    protected bool IsNameUnique(BaseObjectManager obj)
	    {
		    bool res = true;

		    foreach (BaseObjectManager o in Controllers)
            {
		        if (o.Name == obj.Name)
		        {
			        res = false;
			        break;
		        }
            }
		    return res;
	    }
        
        
        /// <summary>
        /// Deletes each object, removes it from the list and returns false if any was not listed;
        /// ObjectRemoved fires once with the whole array.
        /// </summary>
        public bool DeleteObjects(BaseObjectManager[] objs)
	    {
		    bool res = true;
           
            foreach (BaseObjectManager o in objs)
		    {
			    o.Delete();
			    // The result keeps its earlier false once any removal fails.
			    res = !Controllers.Remove(o) ? false : res;
		    }
            if (ObjectRemoved != null) ObjectRemoved(objs);
            ConfiguratorUI.MainView.Invalidate();
		    ConfiguratorUI.MainView.Deselect();
            return res;
	    }
	    /// <summary>
	    /// Single-object form of DeleteObjects; returns whether the object was in the list.
	    /// </summary>
	    public bool DeleteObject(BaseObjectManager obj)
	    {
		    obj.Delete();
            bool res = Controllers.Remove(obj);
            if (ObjectRemoved != null) ObjectRemoved(new BaseObjectManager[] { obj });
            ConfiguratorUI.MainView.Invalidate();
            ConfiguratorUI.MainView.Deselect();
            return res;
	    }
        public void SomethingChanged(BaseObjectManager obj)
        {
            if (ObjectChanged != null) ObjectChanged(new BaseObjectManager[] { obj });
        }

	    //getting all objects in collection
	    public int GetObjectsCount()
	    {
		    return Controllers.Count;
	    }

	    public int GetObjectIndex(BaseObjectManager m)
	    {
		    return Controllers.IndexOf(m);
	    }
	    public BaseObjectManager GetObject(int index)
	    {
		    return Controllers[index];
	    }

        /// <summary>
        /// The object is removed first, so newIdx counts positions after removal. E.g. [A, B, C]
        /// with MoveObject(0, 2) gives [B, C] and then [B, C, A].
        /// </summary>
        public void MoveObject(int prevIDx, int newIdx)
        {
            BaseObjectManager o = GetObject(prevIDx);
            Controllers.RemoveAt(prevIDx);
            Controllers.Insert(newIdx, o);

            if (ObjectChanged != null) ObjectChanged(new BaseObjectManager[] { o });
        }
        #endregion

        #region Copy/ Paste
        /// <summary>
        /// Paste state: the cloned object, the number for the next copy's name, the name base the
        /// number is appended to, and where the next paste lands.
        /// </summary>
        protected BaseObjectManager bufferObject = null;
        protected int copyCounter = 0;
        private string copyNameRaw = "";
        protected Point pastePosition;


        /// <summary>
        /// Stores a clone so later edits to the original do not change what gets pasted, and
        /// remembers the original's position as the paste origin.
        /// </summary>
        public void Copy(BaseObjectManager b)
        {
            if (b == null) return;
            copyCounter = 1;
            bufferObject = (BaseObjectManager)b.Clone();
            pastePosition = b.View.Position;

            copyNameRaw = bufferObject.Name;
            // Matches a trailing space, an optional N, n, № or # marker and digits at the end of
            // the name.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@" [Nn№#]?(?<number>\d+)$");
            if (regex.IsMatch(copyNameRaw))
            {
                System.Text.RegularExpressions.Match match = regex.Match(copyNameRaw);
                int n = 0;
                try
                {
                    // A digit run too large for an int makes the conversion throw; the catch
                    // leaves n at 0, so numbering restarts from 0.
                    n = Convert.ToInt32(match.Groups["number"].Value);
                }
                catch { };
                // Cuts only the digits, keeping the space and any marker as the base. E.g. "Valve
                // N3" gives base "Valve N" with counter 3, and "Valve 12" gives "Valve " with 12.
                int c = copyNameRaw.Length - match.Groups["number"].Length;
                copyCounter = n;
                copyNameRaw = copyNameRaw.Substring(0, c);
            }
            else
            {
                // Names without a number get a space so the first paste becomes "Name 2", the
                // counter starting at 1.
                copyNameRaw += " ";
            }
        }

        /// <summary>
        /// Copies before deleting so the buffer holds the object as it was.
        /// </summary>
        public void Cut(BaseObjectManager b)
        {
            Copy(b);
            b.DeleteMenu_Click(this, new EventArgs());
        }

        /// <summary>
        /// Pastes a fresh clone of the buffer each time so the buffer can be pasted again. Groups
        /// are expanded into their component objects; any other object is added as one item with a
        /// numbered name.
        /// </summary>
        public void Paste()
        {
            if (bufferObject == null) return;
          
            BaseObjectManager buffer = (BaseObjectManager)bufferObject.Clone();
            if (buffer.GetType() == typeof(GroupObjectManager))
            {
                GroupObjectManager gr = (GroupObjectManager)buffer;
                // The offset accumulates on the field, so repeated pastes step 20 pixels down and
                // right each time.
                pastePosition.Offset(20, 20);
                Rectangle r = gr.View.Bounds();


                //создание новых объектов
                Point moveTOBufferPoint = pastePosition - new Size(gr.View.Position);

                // Components are moved by the paste position minus the group's position, keeping
                // their layout relative to one another; the two arrays pair each original with its
                // clone by index.
                DdoManager[] clonedobjects = new DdoManager[gr.Components.Count];
                DdoManager[] origObjects = new DdoManager[gr.Components.Count];

                for (int j = 0; j < gr.Components.Count; j++)
                {
                    DdoManager cl = ((DdoManager)gr.Components[j]).CloneDdoOnly();
                    origObjects[j] = (DdoManager)gr.Components[j];                   
                    clonedobjects[j] = cl;
                    AddObject(cl);
                    cl.View.MoveOnDistance(moveTOBufferPoint);
                }
                // All component clones go into one command, so one undo removes the whole pasted
                // group.
                AddCommand(new CommandCreate(clonedobjects));

               //восстанавливаем соединения
               for (int n = 0; n < origObjects.Length; n++) //бежим по всем объектам в группе
               {
                   // Rebuilds port wiring: for each plain input or each port inside an input
                   // folder, the clone's port at the same index is wired like the original's.
                   for (int pn = 0; pn < origObjects[n].Model.Inputs.Count; pn++)//бежим по всем вх. портам объекта
                   {
                       Port orPort = origObjects[n].Model.Inputs[pn];
                       if (!orPort.IsFolder)
                       {
                           InputPort inport = (InputPort)orPort;

                           InputPort clInp = (InputPort)clonedobjects[n].Model.Inputs[pn];
                           ConnectOutputsFromClonnedAsOriginalOutputs(clonedobjects, origObjects, inport, clInp);
                       }
                       else
                       {//порт - папка
                           for (int pin = 0; pin < orPort.Count; pin++)//для каждого вложенного в папку порта
                           {
                               InputPort inport = (InputPort)orPort[pin];

                               InputPort clInp = (InputPort)clonedobjects[n].Model.Inputs[pn][pin];
                               ConnectOutputsFromClonnedAsOriginalOutputs(clonedobjects, origObjects, inport, clInp);
                           }
                       }
                   }

                   //копировать соединения для проводов (папок-папок)
                   foreach(BaseObjectView v in origObjects[n].View.InputFolder)
                   {
                       if (v.GetType().IsAssignableFrom(typeof(InputFolderView)))
                       {
                           InputFolderView vif = (InputFolderView)v;
                           if (vif.AnyOutputFoldersConnected)//вход-папка подключена
                           {
                               // The clone's input folder at the same index mirrors the original
                               // folder being read.
                               InputFolderView clif = (InputFolderView)clonedobjects[n].View.InputFolder[vif.GetIndexInParent()]; //соответствующая входная папка в клоне
                               OutputFolderView[] vofc = vif.ConnectedFolders();
                               foreach (OutputFolderView out1 in vofc)//для всех выходных папок подкл.
                               {//находим аналогичную выходную папку в клоне и соединяем
                                   List<DdoManager> origObjects_ls = new List<DdoManager>(origObjects);
                                   int idx = origObjects_ls.IndexOf(out1.Channel.ElementModel.Manager);
                                   // Output folders owned by objects outside the group are
                                   // skipped, so only wires inside the group are copied.
                                   if (idx < 0) continue;
                                   OutputFolderView outOfClon = (OutputFolderView)clonedobjects[idx].View.OutputFolder[out1.GetIndexInParent()];
                                   clif.ConnetOutputFolderView(outOfClon);
                                   // The output folder is told about the new link, as
                                   // LoadConnections does.
                                   outOfClon.AcceptConnection();
                               }
                           }
                       }
                   }
               }
            }

            //объект не группа
            else
            {
                // AddObject gives a temporary unique name first; the numbered name chosen below
                // then replaces it.
                AddObject(buffer);

                // Перемещение в точку вставки
                pastePosition.Offset(20, 20);
                buffer.View.MoveTo(pastePosition);

                // определение имени 
                string candidateName=null;
                // Counter is raised until the name is free. E.g. base "Valve " with counter 12 and
                // "Valve 13" already present gives "Valve 14".
                do
                {   
                    copyCounter++;
                    candidateName = copyNameRaw + copyCounter;
                }
                while (NameInUse(candidateName));

                buffer.Name = candidateName;
                // The command is recorded after the object is added, matching the
                // add-then-register order AddCommand expects.
                CommandCreate command = new CommandCreate(buffer);
                AddCommand(command);

            }
        }

        /// <summary>
        /// Wires a clone input to clone outputs in the same way the original input is wired inside
        /// the group.
        /// </summary>
        private static void ConnectOutputsFromClonnedAsOriginalOutputs(DdoManager[] clonedObjects, DdoManager[] origObjects, InputPort ic, InputPort clIc)
        {

            for (int o = 0; o < ic.OutputsCount(); o++)
            {
                // подключаем новый вход к выходу, из порта, соответств. выходу исходного порта
                for (int t = 0; t < clonedObjects.Length; t++)
                {
                    // Finds which group member owns the connected output; outputs owned by objects
                    // outside the group find no match and are left unconnected.
                    if (ic.Output(o).ElementModel == origObjects[t].Model)
                    {
                        // The output is located on the clone by its global channel index, the same
                        // position it has on the original.
                        clIc.AddOutput(clonedObjects[t].Model.GetOutputByGlobalIndex(ic.Output(o).GetChannelIndex()));
                    }
                }
            }
        }
        #endregion



        /// <summary>
        /// Exact, case-sensitive name check against every listed object.
        /// </summary>
        public bool NameInUse(string name)
        {
            bool inUse=false;
            for(int i=0; i<GetObjectsCount(); i++)
            {
                if (name == GetObject(i).Name)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        /// <summary>
        /// The usual 20-pixel offset is still applied, so the object lands 20 pixels right and
        /// below p.
        /// </summary>
        public void Paste(Point p)
        {
            pastePosition=p;
            Paste();
        }

        #region Load & save from/in file      

        /// <summary>
        /// Writes the fileData root with the running assembly's version, an objectdata section with
        /// one object element per manager, a conections section with one coninfo per manager in the
        /// same order, and then the plan data.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "utf-8", String.Empty);
            doc.AppendChild(docNode);
            XmlNode objsNode = doc.CreateNode(XmlNodeType.Element, KFileDataTag, null);
            doc.AppendChild(objsNode);

            objsNode.Attributes.Append(doc.CreateAttribute(KGeneratorVerAttribute));
            objsNode.Attributes[KGeneratorVerAttribute].Value = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            XmlNode objectsDataNode = doc.CreateNode(XmlNodeType.Element, KObjectDataTag, null);
            objsNode.AppendChild(objectsDataNode);
            for (int i = 0; i < this.GetObjectsCount(); i++)
            {
                XmlNode objNode = doc.CreateNode(XmlNodeType.Element, KObjectTag, null);
                objNode.Attributes.Append(doc.CreateAttribute(KTypeAttribute));
                objNode.Attributes[KTypeAttribute].Value = GetObject(i).ExportName;
                objectsDataNode.AppendChild(objNode);
                this.GetObject(i).Save(objNode, doc);
            }
            
            // Connections go in a separate section after all objects so that loading can create
            // every object before any link refers to one by index.
            XmlNode connsNode = doc.CreateNode(XmlNodeType.Element,KConnectionsTag, null);
            objsNode.AppendChild(connsNode);
            for (int i = 0; i < this.GetObjectsCount(); i++)
            {
                XmlNode objConNode = doc.CreateNode(XmlNodeType.Element, KConInfoTag, null);
                objConNode.Attributes.Append(doc.CreateAttribute(KTypeAttribute));
                objConNode.Attributes[KTypeAttribute].Value = GetObject(i).ExportName;
                connsNode.AppendChild(objConNode);
                this.GetObject(i).SaveConnections(objConNode, doc);
            }

            ConfiguratorUI.PlanControllerStatic.SaveToXml(objsNode, doc);

            doc.Save(filePath);
        }

        /// <summary>
        /// Reads sections in file order: objects first, then connections paired by position with
        /// the loaded objects, then plan data.
        /// </summary>
        public void Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the parser from fetching external resources the file refers
            // to.
            doc.XmlResolver = null;
            doc.Load(path);
            XmlNodeList sections = doc.DocumentElement.ChildNodes;
            List<BaseObjectManager> loaded = new List<BaseObjectManager>(); // по порядку объектов в файле
            
            //генератор версии
            if (doc.DocumentElement.Attributes[KGeneratorVerAttribute] != null)
            {
                // A file written by a newer program version triggers a warning; choosing No opens
                // the default template instead.
                Version gen = new Version(doc.DocumentElement.Attributes[KGeneratorVerAttribute].Value);
                if (gen > System.Reflection.Assembly.GetExecutingAssembly().GetName().Version)
                {
                    DialogResult r = MessageBox.Show("Возможны ошибки чтения.\nФайл конфигурации сгенерирован в более новой версии программы.\n\nПродолжить открытие?", "Несовпадение версий", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                    if (r == DialogResult.No)
                    {
                        Load(PathTools.FormFullTemplateFileName(ObjController.KDefaultTemplate));
                        return;
                    }
                }
            }
            
            foreach (XmlNode sectionNode in sections)
            {
                if (sectionNode.Name.Equals(KObjectDataTag))
                {
                    // Для объектов
                    foreach (XmlNode objNode in sectionNode.ChildNodes)
                    {
                        // Если это объект
                        if (objNode.Name.Equals(KObjectTag))
                        {
                            // Новый объект
                            BaseObjectManager manager = null;
                            // Если это КДВ
                            if (objNode.Attributes[KTypeAttribute].Value.Equals("DdoManager"))
                            {
                                // Only the DdoManager type is rebuilt, from the description file
                                // named in the path attribute; other types leave the manager null.
                                manager = DdoManager.Create(new Point(0, 0), objNode.Attributes[KPathAttribute].Value);
                                if (manager != null)
                                {
                                    manager.Load(objNode);                                   
                                    AddObject(manager);
                                }
                            }
                            // Null entries are still added so the list index keeps matching the
                            // file's object order used by the connection section.
                            loaded.Add(manager);
                        }
                    }
                }
                if (sectionNode.Name.Equals(KConnectionsTag))
                {
                    // The i-th coninfo element belongs to the i-th object element, so the counter
                    // advances for every child, skipped ones included.
                    int i = 0;
                    // Для объектов
                    foreach (XmlNode objNode in sectionNode.ChildNodes)
                    {
                        // Если это объект
                        if (objNode.Name.Equals(KConInfoTag) && loaded[i] != null)
                        {
                            loaded[i].LoadConnections(objNode);
                        }
                        i++;
                    }
                }
                // Plan section, read by the plan controller.
                if (sectionNode.Name.Equals(PlanController.KPhysicalConfTag))
                {
                    ConfiguratorUI.PlanControllerStatic.LoadFromXml(sectionNode);
                }
            }
        }
        #endregion

        public ObjController()
        {
        }
    }
}
