/*
 * Base controller for one schema element. It fills the element's context menu with rename, copy,
 * cut and delete handlers, writes and reads the element's position as XML, and sends menu actions
 * to MonitorUI.MainManager as undoable commands. View must be assigned before FillBaseMenu, Save
 * or Load is called, because each of them goes through it. Create, Delete, Clone, GetName, SetName
 * and the connection methods are empty here, for subclasses to override.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
	/// <summary>
	/// Абстрактный логический элемент схемы
	/// В обязанности входят в основном: загрузка, сохранение + чтение состояния ДДО в один контроллер и отображения наблюдаемого состояния
	/// </summary>
	public abstract class BaseObjectManager : ICloneable
	{
		#region IPersistence implementation
		const string KNameTag = "name",
					 KPositionTag = "position";

		const string KXAttr = "x",
					 KYAttr = "y";

		public BaseObjectManager()
		{
		}

		/// <summary>
		/// Each entry is appended to View.ContextMenu after any items already there; nothing is
		/// cleared first.
		/// </summary>
		public virtual void FillBaseMenu()
		{
			AddMenuItem("Переименовать",
				new EventHandler(this.RenameMenu_Click));

			AddMenuItem("Копировать",
				new EventHandler(this.CopyMenu_Click));

			AddMenuItem("Вырезать",
				new EventHandler(this.CutMenu_Click));

			AddMenuItem("Удалить",
				new EventHandler(this.DeleteMenu_Click));
		}

		public void AddMenuItem(string name, EventHandler callback)
		{
			ToolStripItem mi = View.ContextMenu.Items.Add(name);
			mi.Click += callback;
		}


		public virtual void Delete()
		{
		}

		public virtual void Create()
		{
		}

		public virtual object Clone()
		{
			return null;
		}

		/// <summary>
		/// Appends one position element whose x and y attributes hold the view's coordinates as
		/// decimal text, for example x=120 and y=40. Load reads the same tag and attribute names
		/// back.
		/// </summary>
		public virtual void Save(XmlNode listRoot, XmlDocument doc)
		{
			XmlNode newNode = doc.CreateNode(XmlNodeType.Element, KPositionTag, null);

			XmlAttribute attr = doc.CreateAttribute(KXAttr);
			attr.Value = View.Position.X.ToString();
			newNode.Attributes.Append(attr);

			attr = doc.CreateAttribute(KYAttr);
			attr.Value = View.Position.Y.ToString();
			newNode.Attributes.Append(attr);

			listRoot.AppendChild(newNode);
		}

		/// <summary>
		/// Сохраняет данные, схемы, на которые указывают соединительные провода блока
		/// </summary>
		public virtual void SaveConnections(XmlNode connectionsRoot, XmlDocument doc)
		{
		}

		/// <summary>
		/// Only position children are handled and others are skipped. A missing x or y attribute
		/// throws NullReferenceException, and non-integer text throws FormatException from
		/// Int32.Parse.
		/// </summary>
		public virtual void Load(XmlNode infoNode)
		{
			foreach (XmlNode node in infoNode.ChildNodes)
			{
				if (node.Name.Equals(KPositionTag))
				{
					int tempX = Int32.Parse(node.Attributes[KXAttr].Value),
						tempY = Int32.Parse(node.Attributes[KYAttr].Value);

					// MoveTo shifts the view by its distance from the current position, so child
					// views move along with it.
					View.MoveTo(new Point(tempX, tempY));
				}
			}
		}

		/// <summary>
		/// Используется для восстановления соединений объектов + параметров, т.к.
		/// MainSchem при инициализации новых объектов, запоминает только положение объекта
		/// </summary>
		/// <param name="connectionsNode"></param>
		public virtual void LoadConnections(XmlNode connectionsNode)
		{
		}
		#endregion

		#region Menu
		public void DeleteMenu_Click(Object sender, EventArgs e)
		{
			// A group records its member managers rather than itself. The command is registered
			// before the object is removed.
			CommandDelete c = this is GroupObjectManager ? new CommandDelete(((GroupObjectManager)this).Components.ToArray()) : new CommandDelete(this);
			MonitorUI.MainManager.AddCommand(c);

			MonitorUI.MainManager.DeleteObject(this);
		}

		protected void RenameMenu_Click(Object sender, EventArgs e)
		{
			RenameForm frm = new RenameForm();

			// Bounds are in schema coordinates. They are converted to drawing coordinates and then
			// to screen coordinates, so the dialog opens over the element.
			Point tempLoc = View.Bounds().Location;
			MonitorUI.MainView.ViewDrawParams.GlobalPointToDrawPoint(ref tempLoc);
			tempLoc = MonitorUI.MainView.PointToScreen(tempLoc);

			frm.Location = tempLoc;
			frm.TextValue = GetName();
			DialogResult res = frm.ShowDialog();
			frm.Dispose();
			if (res != DialogResult.OK) return;

			// The command keeps the old name, the new name and SetName as the callback that
			// applies either one.
			CommandChange<String> newCommand =
			  new CommandChange<String>(this.GetName(),
					   frm.TextValue,
					   this.SetName);

			MonitorUI.MainManager.AddCommand(newCommand);
			SetName(frm.TextValue);

			MonitorUI.MainView.Refresh();
		}

		protected void CutMenu_Click(Object sender, EventArgs e)
		{
			MonitorUI.MainManager.Cut(this);
		}

		protected void CopyMenu_Click(Object sender, EventArgs e)
		{
			MonitorUI.MainManager.Copy(this);
		}

		#endregion

		#region Property
        [System.ComponentModel.Browsable(false)]
		public string ExportName
		{
			get { return exportName; }
		}

		[System.ComponentModel.DisplayName("Название")]
		[System.ComponentModel.Category("Свойства")]
		[System.ComponentModel.Description("Осмысленное название объекта, для облегчения работы с программой")]
		public String Name
		{
			get { return GetName(); }
			// Unlike a direct SetName call, assigning through this property also reports the
			// change to the main manager.
			set
			{
				SetName(value);
				MonitorUI.MainManager.SomethingChanged(this);
			}
		}

		public virtual String GetName()
		{
			return String.Empty;
		}

		public virtual void SetName(String n)
		{
		}


        [System.ComponentModel.Browsable(false)]
		public virtual BaseObjectView View
		{
			get { return logicalView; }
			set { logicalView = value; }
		}

		protected BaseObjectView logicalView;

		protected BaseObjectModel model;
        [System.ComponentModel.Browsable(false)]
		public virtual BaseObjectModel Model
		{
			get { return model; }
			set { model = value; }
		}

		/// <summary>
		/// Returned by ExportName until a subclass assigns another value.
		/// </summary>
		protected string exportName = "<unknown>";
		#endregion
	}
}
