/*
 * Ties one object's model and its view together for the configurator, and gives every such object
 * the shared context-menu actions and XML persistence. FillBaseMenu adds the Rename, Copy, Cut and
 * Delete items to the view's context menu. The handlers go through ConfiguratorUI.MainManager, and
 * delete and rename first record an undoable command there. Save and Load persist only the view
 * position here. Naming, cloning, creation, deletion and connection persistence are left to
 * subclasses, because the base versions do nothing or return null or empty. View must be assigned
 * before FillBaseMenu, AddMenuItem, Save or Load, because each of them dereferences it.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace ContManager
{
    /// <summary>
    /// Базовый класс хранилища данных об объекте
    /// То есть связка модели и отображения
    /// Также хранилище реализует общие методы для сохранения/загрузки данных, 
    /// </summary>
    public abstract class BaseObjectManager : ICloneable
    {
        /// <summary>
        /// These names set the XML shape that Save writes and Load reads, so they must stay in step
        /// on both sides.
        /// </summary>
        private const string KNameTag = "name";
        private const string KPositionTag = "position";
        private const string KXAttr = "x";
        private const string KYAttr = "y";
        /// <summary>
        /// The export name starts as "&lt;unknown&gt;" and is exposed read-only through ExportName,
        /// so only a subclass can replace it.
        /// </summary>
        protected string exportName = "<unknown>";
        protected BaseObjectView logicalView = null;
        protected BaseObjectModel model = null;

        public BaseObjectManager()
        {

        }

        /// <summary>
        /// добавление стандартных пунктов в контекстное меню
        /// </summary>
        public virtual void FillBaseMenu()
        {
            // Menu items appear in the order they are added here, and AddMenuItem appends them, so
            // calling FillBaseMenu twice duplicates every item and the Closed handler.
            AddMenuItem("Переименовать", new EventHandler(RenameMenu_Click));
            AddMenuItem("Копировать", new EventHandler(CopyMenu_Click));
            AddMenuItem("Вырезать", new EventHandler(CutMenu_Click));
            AddMenuItem("Удалить", new EventHandler(DeleteMenu_Click));

            // When the context menu closes, the main physical view is invalidated so it repaints
            // over the area the menu covered.
            View.ContextMenu.Closed += new ToolStripDropDownClosedEventHandler(ContextMenu_Closed);
        }

        private void ContextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            ConfiguratorUI.MainPhysicalView.Invalidate();
        }

        /// <summary>
        /// Добавляет пункт в контекстное меню, доступное для текущего объекта
        /// </summary>
        /// <param name="name">название пункта меню</param>
        /// <param name="callback">колбэк, вызывающийся при выборе пункта</param>
        public void AddMenuItem(string name, EventHandler callback)
        {
            // Items are added to View.ContextMenu, so subclasses can append their own entries
            // after the standard ones by calling this method.
            ToolStripItem menuItem = View.ContextMenu.Items.Add(name);
            menuItem.Click += callback;
        }

        public virtual void Delete()
        {

        }

        public virtual void Create()
        {

        }
        /// <summary>
        /// делает клонию текущего объекта
        /// </summary>
        /// <returns>копия класса сохранения</returns>
        public virtual object Clone()
        {
            // The base returns null, so copying works only for subclasses that override Clone.
            return null;
        }

        public virtual void Save(XmlNode listRoot, XmlDocument doc)
        {
            // For a view at (120, 40), this appends <position x="120" y="40"/> under listRoot.
            XmlNode posNode = doc.CreateNode(XmlNodeType.Element, KPositionTag, null);
            XmlAttribute attr = doc.CreateAttribute(KXAttr);
            attr.Value = View.Position.X.ToString();
            posNode.Attributes.Append(attr);
            attr = doc.CreateAttribute(KYAttr);
            attr.Value = View.Position.Y.ToString();
            posNode.Attributes.Append(attr);
            listRoot.AppendChild(posNode);
        }

        public virtual void SaveConnections(XmlNode connectionsRoot, XmlDocument doc)
        {

        }

        public virtual void Load(XmlNode infoNode)
        {
            int x;
            int y;
            // Every child is checked, so if several position elements exist, the last one decides
            // where the view ends up. A node without one leaves the view where it is.
            foreach(XmlNode aChild in infoNode.ChildNodes)
            {
                // The name comparison is exact and case-sensitive.
                if(aChild.Name.Equals(KPositionTag))
                {
                    // A missing x or y attribute causes a NullReferenceException, and a
                    // non-integer value causes a FormatException from int.Parse.
                    x = int.Parse(aChild.Attributes[KXAttr].Value);
                    y = int.Parse(aChild.Attributes[KYAttr].Value);
                    View.MoveTo(new System.Drawing.Point(x, y));
                }
            }
        }

        public virtual void LoadConnections(XmlNode connectionsNode)
        {

        }

        /// <summary>
        /// Удаление
        /// </summary>
        /// <param name="sender">не используется</param>
        /// <param name="e">не используется</param>
        public void DeleteMenu_Click(object sender, EventArgs e)
        {
            // A group is deleted as one command covering all of its components, so a single undo
            // restores them together.
            CommandDelete aCom = this is GroupObjectManager ? new CommandDelete(((GroupObjectManager)this).Components.ToArray()) : new CommandDelete(this);
            // The command is recorded before the object is removed.
            ConfiguratorUI.MainManager.AddCommand(aCom);
            ConfiguratorUI.MainManager.DeleteObject(this);
        }

        /// <summary>
        /// Переименование
        /// </summary>
        /// <param name="sender">не используется</param>
        /// <param name="e">не используется</param>
        protected void RenameMenu_Click(object sender, EventArgs e)
        {
            RenameForm renForm = new RenameForm();
            System.Drawing.Point aPointToDisplay = View.Bounds().Location;
            // The object's global position is converted to drawing coordinates and then to screen
            // coordinates, so the dialog opens over the object.
            ConfiguratorUI.MainView.ViewDrawParams.GlobalPointToDrawPoint(ref aPointToDisplay);
            aPointToDisplay = ConfiguratorUI.MainView.PointToScreen(aPointToDisplay);
            renForm.Location = aPointToDisplay;
            renForm.TextValue = GetName();
            DialogResult res = renForm.ShowDialog();
            renForm.Dispose();
            if (res != DialogResult.OK) return;
            // The old name is read before SetName runs, so the command holds both values and can
            // swap them back through SetName.
            CommandChange<string> cc = new CommandChange<string>(GetName(), renForm.TextValue, SetName);
            ConfiguratorUI.MainManager.AddCommand(cc);
            SetName(renForm.TextValue);
            ConfiguratorUI.MainView.Refresh();
        }

        /// <summary>
        /// Вырезать
        /// </summary>
        /// <param name="sender">не используется</param>
        /// <param name="e">не используется</param>
        protected void CutMenu_Click(object sender, EventArgs e)
        {
            ConfiguratorUI.MainManager.Cut(this);
        }

        /// <summary>
        /// Копировать
        /// </summary>
        /// <param name="sender">не используется</param>
        /// <param name="e">не используется</param>
        protected void CopyMenu_Click(object sender, EventArgs e)
        {
            ConfiguratorUI.MainManager.Copy(this);
        }
        // getters and setters

        [System.ComponentModel.Browsable(false)]
        public string ExportName
        {
            get
            {
                return exportName;
            }
        }
        /// <summary>
        /// имя объекта, как и в случае имени файла
        /// </summary>
        [System.ComponentModel.DisplayName("Название")]
        [System.ComponentModel.Description("Осмысленное название объекта, для облегчения работы с программой")]
        [System.ComponentModel.Category("Свойства")]
        public string Name
        {
            get
            {
                return GetName();
            }
            set
            {
                SetName(value);
                // Assigning Name, for example from a property grid, also reports the change to
                // MainManager.
                ConfiguratorUI.MainManager.SomethingChanged(this);
            }
        }
        public virtual string GetName()
        {
            // The base name is an empty string and SetName ignores its argument, so subclasses
            // must override both for renaming to have any effect.
            return string.Empty;
        }
        public virtual void SetName(string n)
        {

        }
        /// <summary>
        /// свойства логического отображения объекта в главном окне part- проект\module_name или project_name
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual BaseObjectView View
        {
            get
            {
                return logicalView;
            }
            set
            {
                logicalView = value;
            }
        }
        /// <summary>
        /// Сеттер модели
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual BaseObjectModel Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
            }
        }
    }
}
