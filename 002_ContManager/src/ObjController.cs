/*
 * Holds the layout's document model. ComponentLeaf supplies the leaf side of a parent/child tree.
 * ObjController owns the ordered list of objects and raises events when objects are created,
 * changed or removed. It also keeps an undo stack of commands, a one-object clipboard that
 * renumbers pasted copies, and XML save and load. ConnectableObjectView is a device view whose
 * children are link points, laid out evenly along each side. On save, objects are written first
 * and their connections second, in the same order, and load matches connections to objects by that
 * position.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace ContManager
{
	/// <summary>
	/// Child operations do nothing, and the child count is always zero, so composite code can treat
	/// a leaf like any node.
	/// </summary>
	public class ComponentLeaf<T>: IComponent<T>
	{
		protected T impOwner=default(T);
		protected T parent=default(T);
		public ComponentLeaf(T owner){impOwner=owner;}
		#region I Component implementation
	    public void AddComponent(T o){}
		public void	InsertComponent(T o, int idx){}
		public bool RemoveComponent(T o){return false;}
		public T GetChild(int i) {return default(T);}
		public int GetChildCount() {return 0;}
		public void RemoveAllComponents(){}
		#endregion
		public bool IsTop()
		{
			if(parent==null) return true;
			else return false;
		}
		/// <summary>
		/// Follows parents upward recursively and returns the owner of the node that has no parent.
		/// </summary>
		public T GetTop()
		{
			if(Parent==null) return impOwner;
			else 
			{
				return ((IComponent<T>)Parent).GetTop();
			}
		}
		
		/// <summary>
		/// Scans the parent's children and compares them with Equals. Returns -1 for a top node or
		/// when the owner is not found.
		/// </summary>
		public int GetIndex()
		{
			if(IsTop()) return -1;
			else
			{
				IComponent<T> p = (IComponent<T>) parent;
				for(int i=0;i<p.GetChildCount();i++)
					if(p.GetChild(i).Equals(impOwner)) return i;
				return -1;
			}
		}
		public T Parent
		{
			get {return parent;}
			set {parent = value;}
		}
	}

	[XmlInclude(typeof(ObjController))]
	public class ObjController
	{
		public delegate void ObjectPassDelegate(BaseObjectManager[] o);

		public const string  KDefaultTemplate = @"templates\_default.pr3";

		private List<BaseObjectManager> controllers = new List<BaseObjectManager>(10);

        public List<BaseObjectManager> Controllers
        {
            get { return controllers; }
            set { controllers = value; }
        }
        protected List<ICommandBase> commands = new List<ICommandBase>(50);
		/// <summary>
		/// Number of commands currently applied. Commands below this index can be undone and the
		/// rest can be redone. For example, with [A,B,C] at position 3, UnDo moves to 2 and undoes
		/// C. AddCommand(D) then cuts C off, giving [A,B,D] at position 3.
		/// </summary>
		protected int currentUndoStackPosition;
		
		public ObjController(){}

		public bool IsDocEmpty { get { return GetObjectsCount() == 0; } }
		/// <summary>
		/// True as soon as any command has been recorded, even if all of them have since been
		/// undone.
		/// </summary>
		public bool IsDocChanged { get { return (commands.Count != 0); } }

		public void ClearDoc()
		{
		    Controllers.Clear();
			commands.Clear();
			currentUndoStackPosition = 0;
		}
		#region Пользовательский интерфейс основных событий
		public event ObjectPassDelegate
			ObjectCreated,
			ObjectChanged,
			ObjectRemoved;
		#endregion

		#region Работа с ObjectManager
		public void AddObject(BaseObjectManager obj)
		{
		    Controllers.Add(obj);
			if(ObjectCreated!=null) ObjectCreated(new BaseObjectManager[]{obj});
		    MonitorUI.MainView.Invalidate();
		}
		public void AddObjects(BaseObjectManager[] objs)
		{
			foreach(var o in objs)
			{
				VerivyName(o);
                Controllers.Add(o);
			}
			if(ObjectCreated!=null) ObjectCreated(objs);
            MonitorUI.MainView.Invalidate();
		}
		/// <summary>
		/// Appends a counter to the original name until no existing object shares it. "Pump"
		/// becomes "Pump 1", then "Pump 2". The base is always the original name, so suffixes never
		/// stack.
		/// </summary>
		protected void VerivyName(BaseObjectManager obj)
		{
			var rootName = obj.Name;
			var cntr = 0;
			while(!IsNameUnique(obj))
			{
				cntr++;
				obj.Name = rootName + " " +cntr.ToString();
			}
		}
		protected bool IsNameUnique(BaseObjectManager obj)
		{
			var result = true;
			foreach(var item in Controllers)
				if(item.Name == obj.Name) {result = false;break;}
			return result;
		}

		/// <summary>
		/// Calls Delete on every object, then removes it. Returns false if any object was not in
		/// the list, but the others are still removed.
		/// </summary>
		public bool DeleteObjects(BaseObjectManager[] objs)
		{
		    var result = true;
			foreach(var item in objs)
			{
				item.Delete();
			    result = Controllers.Remove(item) ? result : false;
			}
			if(ObjectRemoved!=null) ObjectRemoved(objs);
            MonitorUI.MainView.Invalidate();
            MonitorUI.MainView.Deselect();
			return result;
		}
		public bool DeleteObject(BaseObjectManager obj)
		{
			obj.Delete();
		    var result = Controllers.Remove(obj);
		    if(ObjectRemoved!=null) ObjectRemoved(new[] {obj});
			MonitorUI.MainView.Invalidate();
			MonitorUI.MainView.Deselect();
		    return result;
		}
		public void SomethingChanged(BaseObjectManager obj)
		{
			if(ObjectChanged!=null) ObjectChanged(new[] {obj});
		}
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
		/// Removes first and then inserts, so newIdx counts positions in the list after the
		/// removal.
		/// </summary>
		public void MoveObject(int prevIDx, int newIdx)
		{
		    var item = GetObject(prevIDx);
            Controllers.RemoveAt(prevIDx);
            Controllers.Insert(newIdx, item);
			if(ObjectChanged!=null) ObjectChanged(new[]{item});
		}
		#endregion

		#region работа с командами
		public void UnDo()
		{
			if(currentUndoStackPosition==0)return;
			currentUndoStackPosition--;
			commands[currentUndoStackPosition].UnDo();
		}
		public void ReDo()
		{
			if(currentUndoStackPosition==commands.Count) return;
			commands[currentUndoStackPosition].Do();
			currentUndoStackPosition++;
		}
		public void AddCommand(ICommandBase newCommand)
		{
			if(currentUndoStackPosition<commands.Count)
				commands.RemoveRange(currentUndoStackPosition, commands.Count-currentUndoStackPosition);
			commands.Add(newCommand);
			currentUndoStackPosition++;
		}
		#endregion
		
		#region работа с буфером обмена
        private string copyNameRaw = "";
        protected BaseObjectManager bufferObject;
        protected int copyCounter;
        protected Point pastePosition;
		
		/// <summary>
		/// Keeps a clone, so later edits to the source do not change what gets pasted. Any trailing
		/// number in the name becomes the starting counter.
		/// </summary>
		public void Copy(BaseObjectManager b)
        {
            if (b == null)
                return;
            copyCounter = 1;
            bufferObject = (BaseObjectManager)b.Clone();
            pastePosition = b.View.Position;
            copyNameRaw = bufferObject.Name;
            // Matches a space, an optional marker character and trailing digits. "Pump N3" gives
            // number 3 with one digit, so the base becomes "Pump N" and the next paste is named
            // "Pump N4".
            var regEx = new System.Text.RegularExpressions.Regex(@" [Nn№#]?(?<number>\d+)$");
            if (regEx.IsMatch(copyNameRaw))
            {
                var match = regEx.Match(copyNameRaw);
                var number = 0;
                try { number = Convert.ToInt32(match.Groups["number"].Value); }
                catch { }

                var numberChars = match.Groups["number"].Length;

                var nameRaw = copyNameRaw.Substring(0, copyNameRaw.Length - numberChars);
                copyCounter = number;
                copyNameRaw = nameRaw;
            }
            else
                copyNameRaw += " ";
			
		}
		public void Cut(BaseObjectManager b)
		{
			Copy(b);
			b.DeleteMenu_Click(this,new EventArgs());
		}
		public void Paste()
		{
            if (bufferObject == null)
                return;
            // Each paste clones the buffer again, so the same buffer can be pasted many times.
            var clone = (BaseObjectManager)bufferObject.Clone();
            if(clone.GetType()==typeof(GroupObjectManager))
			{
				var manager = (GroupObjectManager)clone;
				// Each paste lands 20 pixels lower and to the right of the last one, so repeated
				// pastes do not stack exactly.
				pastePosition.Offset(20,20);
                manager.View.Bounds();
                // Bounds is called before Position is read here. The distance from the group's
                // position to the paste point is then applied to every cloned member, which keeps
                // their layout relative to each other.
                var offset = pastePosition - new Size(manager.View.Position);
				for(var i=0;i<manager.Components.Count;i++)
				{
                    var clonedItem = (BaseObjectManager)manager.Components[i].Clone();
					AddObject(clonedItem);
					clonedItem.View.MoveOnDistance(offset);
				}
			}
			else
			{
				AddObject(clone);
				pastePosition.Offset(20,20);
				clone.View.MoveTo(pastePosition);
                string name;
                do
                {
                    // Starts after the stored counter and skips any name in use. After copying
                    // "Pump 3", with "Pump 4" already present, the paste is named "Pump 5".
                    copyCounter++;
                    name = copyNameRaw + copyCounter;
                }
                while (NameInUse(name));
				clone.Name = name;
				var cmd = new CommandCreate(clone);
				AddCommand(cmd);
			}
		}

		public bool NameInUse(string name)
		{
		    var result = false;
			for(var i=0;i<GetObjectsCount();i++)
			{
				if(name==GetObject(i).Name) {result=true;break;}
			}
			return result;
		}
		public void Paste(Point p)
		{
			pastePosition = p;
			Paste();
		}
		#endregion

		#region save / load
		private const string 
			KFileDataTag= "fileData",
			KObjectDataTag="objectdata",
			KConnectionsTag="conections",
			KObjectTag="object",
			KConInfoTag="coninfo",
			KTypeAttribute="type",
			KPathAttribute="path",
			KGeneratorVerAttribute="version";

        /// <summary>
        /// Writes a version attribute, then every object under objectdata, then one coninfo per
        /// object under conections. Both passes run in list order, so the k-th coninfo belongs to
        /// the k-th object.
        /// </summary>
        public void SaveToFile(string filePath)
		{
            var doc = new XmlDocument();
            var xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
            doc.AppendChild(xmldecl);
			
			var root =    doc.CreateNode(XmlNodeType.Element, KFileDataTag,null); 
            doc.AppendChild(root);
			
            root.Attributes.Append(doc.CreateAttribute(KGeneratorVerAttribute));
            root.Attributes[KGeneratorVerAttribute].Value = Assembly.GetExecutingAssembly().GetName().Version.ToString();

			var objData =    doc.CreateNode(XmlNodeType.Element, KObjectDataTag,null); 
			root.AppendChild(objData);
			
            for (var i = 0; i < GetObjectsCount(); i++)
			{
                var objNode =    doc.CreateNode(XmlNodeType.Element, KObjectTag,null);
                objNode.Attributes.Append(doc.CreateAttribute(KTypeAttribute));
                objNode.Attributes[KTypeAttribute].Value = GetObject(i).ExportName;
				objData.AppendChild(objNode);
                GetObject(i).Save(objNode, doc);
			}
            var connectionsNode = doc.CreateNode(XmlNodeType.Element, KConnectionsTag,null);
			root.AppendChild(connectionsNode);

            for (var i = 0; i < GetObjectsCount(); i++)
            {
                var infoNode = doc.CreateNode(XmlNodeType.Element, KConInfoTag, null);
                infoNode.Attributes.Append(doc.CreateAttribute(KTypeAttribute));
                infoNode.Attributes[KTypeAttribute].Value = GetObject(i).ExportName;
                connectionsNode.AppendChild(infoNode);
                GetObject(i).SaveConnections(infoNode, doc);
            }
			doc.Save(filePath);
		}

		/// <summary>
		/// Clears the document only after the user confirms a file. Cancelling leaves the current
		/// layout untouched.
		/// </summary>
		public void LoadFromFile()
		{
			var fileOpenDialog = new OpenFileDialog();
			fileOpenDialog.Filter = @"pr3 files (*.pr3)|*.pr3";
			fileOpenDialog.FilterIndex = 1;
			fileOpenDialog.RestoreDirectory = true;
			if(fileOpenDialog.ShowDialog()!=DialogResult.OK) return;
			ClearDoc();
			Load(fileOpenDialog.FileName);
		}

		public void Load(string path)
		{
			var doc = new XmlDocument();
			// With no resolver, external DTDs or entities named in the file are not fetched.
			doc.XmlResolver = null;
			doc.Load(path);
			var list = doc.DocumentElement.ChildNodes;
            if(doc.DocumentElement.Attributes[KGeneratorVerAttribute] != null)
            {
                var fileGeneratorVersion = new Version(doc.DocumentElement.Attributes[KGeneratorVerAttribute].Value);
                // Warns only when the file's version is newer than the running assembly. Answering
                // No loads the default template in place of the file.
                if(fileGeneratorVersion > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    var dlgResult = MessageBox.Show("Возможны ошибки чтения.\n" +                                                   
                        "Файл конфигурации сгенерирован в более новой версии программы.\n\n" +
                                                    "Продолжить открытие?", "Несовпадение версий", 
                                                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if(dlgResult == DialogResult.No)
                    {
                        Load(KDefaultTemplate); 
                        return;
                    }
                }
            }
			foreach(XmlNode node in list)
			{
				if(node.Name.Equals(KObjectDataTag))
				{
					foreach(XmlNode subnode in node.ChildNodes)
						if(subnode.Name.Equals(KObjectTag))
						{
                            BaseObjectManager newObj = null;
							// Only the DdoManager type is created here. The type attribute must
							// match ExportName as written by SaveToFile.
							if(subnode.Attributes[KTypeAttribute].Value.Equals("DdoManager"))
                                AddObject(DdoManager.Create(new Point(0, 0), subnode.Attributes[KPathAttribute].Value));
                            newObj = Controllers[Controllers.Count-1];
							newObj.Load(subnode);
						}
				}
				if(node.Name.Equals(KConnectionsTag))// conn
				{
					// Connections are matched to objects by position. The counter also advances
					// for child nodes that are not coninfo, so the list must start empty and
					// already hold every object before this section is read.
					var idx = 0;
					foreach(XmlNode subnode in node.ChildNodes)
					{
						if(subnode.Name.Equals(KConInfoTag))
                            Controllers[idx].LoadConnections(subnode);
                        idx++;
					}
				}
				if(node.Name.Equals(PlanController.KPhysicalConfTag))
				{
					MonitorUI.PlanControllerStatic.LoadFromXml(node);
				}		
			}
		}
		#endregion
	}

    public class ConnectableObjectView : BaseObjectView
    {
        #region LinkPoints

        /// <summary>
        /// Starts with a composite implementation, so link points can be added as child views.
        /// </summary>
        public ConnectableObjectView(): base(null)
        {
            imp = new ComponentComposite<BaseObjectView>(this);
        }
        /// <summary>
        /// Adds the point and then re-spaces every point on that side, which keeps the spacing even
        /// whatever the count.
        /// </summary>
        public virtual void AddLinkPoint(LinkDirection direction, string pointName)
        {
            var newView = new LinkObjectView(null);
            newView.Direction = direction;
            newView.PointName = pointName;
            AddComponent(newView);
            CalculateLinkpointPositions(direction);
        }
        public virtual LinkObjectView GetLinkPoint(LinkDirection direction, int index)
        {
            return CollectLinkPoints(direction)[index];
        }
        public virtual int GetLinkPointCount(LinkDirection direction)
        {
            return CollectLinkPoints(direction).Count;
        }
        public virtual void RemoveLinkPoint(LinkDirection direction, int index)
        {
            RemoveComponent(CollectLinkPoints(direction)[index]);
            CalculateLinkpointPositions(direction);
        }
        /// <summary>
        /// Counts below 1 are raised to 1, so every side keeps at least one point. When growing
        /// from 2 to 4 with the name "In", it adds "In 3" and "In 4". When shrinking, it removes
        /// from the highest index down so the lower indices stay valid.
        /// </summary>
        public virtual void SetLinkPointCount(LinkDirection direction, int count, string pointName)
        {
            var currentCount = GetLinkPointCount(direction);
            if (count <= 0)
                count = 1;
            if (count == currentCount) return;

            if (count > currentCount)
            {
                for (var i = 0; i < count - currentCount; i++)
                {
                    var newName = pointName + " " + (currentCount + i + 1).ToString();
                    AddLinkPoint(direction, newName);
                }
            }
            else
            {
                for (var i = currentCount - 1; i >= count; i--)
                {
                    RemoveLinkPoint(direction, i);
                }
            }
        }
        /// <summary>
        /// Every child is cast to LinkObjectView, so this view must contain only link points.
        /// </summary>
        protected List<LinkObjectView> CollectLinkPoints(LinkDirection direction)
        {
            var result = new List<LinkObjectView>(10);
            for (var i = 0; i < GetChildCount(); i++)
            {
                var lk = (LinkObjectView)GetChild(i);
                if (lk.Direction == direction)
                    result.Add(lk);
            }
            return result;
        }
        /// <summary>
        /// Splits the side into count+1 equal gaps using integer division, and places points one
        /// pin length outside the body. With height 100 and three left points, the gap is 25, so
        /// centres sit at x minus PinLength and y+25, y+50 and y+75.
        /// </summary>
        public virtual void CalculateLinkpointPositions(LinkDirection direction)
        {
            var linkPoints = CollectLinkPoints(direction);
            if (linkPoints.Count == 0) return;
            var currentPosition = Position;
            int offsetX = 0, offsetY = 0;
            switch (direction)
            {
                case LinkDirection.ELeft:
                    offsetX = 0;
                    offsetY = Size.Height / (linkPoints.Count + 1);
                    currentPosition.Offset(-linkPoints[0].PinLength, offsetY);
                    break;
                case LinkDirection.ERight:
                    offsetX = 0;
                    offsetY = Size.Height / (linkPoints.Count + 1);
                    currentPosition.Offset(Size.Width + linkPoints[0].PinLength, offsetY);
                    break;
                case LinkDirection.EUp:
                    offsetX = Size.Width / (linkPoints.Count + 1);
                    offsetY = 0;
                    currentPosition.Offset(offsetX, -linkPoints[0].PinLength);
                    break;
                case LinkDirection.EDown:
                    offsetX = Size.Width / (linkPoints.Count + 1);
                    offsetY = 0;
                    currentPosition.Offset(offsetX, Size.Height + linkPoints[0].PinLength);
                    break;
            }
            for (var i = 0; i < linkPoints.Count; i++)
            {
                linkPoints[i].Center = currentPosition;
                currentPosition.Offset(offsetX, offsetY);
            }
        }
        #endregion

        #region Point Selection

        /// <summary>
        /// A hit on the body or on any link point counts as a hit on the whole view.
        /// </summary>
        public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
        {
            var rect = new Rectangle(Position, Size);
            //Если попали внутрь объекта - выходим
            if (rect.Contains(aPointToTest))
                return true;

            for (var i = 0; i < GetChildCount(); i++)
            {
                if(GetChild(i).IsCoordsInArea(aPointToTest, aDrawingParams))
                    return true;
            }
            return false;
        }
        #endregion
    }
}
