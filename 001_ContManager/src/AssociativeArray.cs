/*
 * Presents the flags in a tree of flag folders as the properties of a single object, so that a
 * property grid can show and edit them. GetProperties(Attribute[]) flattens the visible flags of
 * the root folder, then those of each visible direct child folder, into descriptors that each flag
 * builds for itself. The lookup and array helpers walk the tree in the same order and the same
 * single level of nesting. When the root folder's visibility changes, PropertiesChanged fires so
 * that listeners can rebuild their view. Save and Load store the folder under a "Properties"
 * element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms.Design;

namespace ContManager
{
    public class AssociativeArray : IEnumerable, ICustomTypeDescriptor
    {
        public delegate void PropChangedDelegate();
        public static string KPropertiesTag = "Properties";

        /// <summary>
        /// Backing delegate for PropertiesChanged; it is null while no handler is attached.
        /// </summary>
        PropChangedDelegate m_PropertiesChanged;

        private FlagFolder array = new FlagFolder();
        public AssociativeArray()
        {
            // Only the root folder's event is subscribed here.
            array.VisibilityChanged += new FlagFolder.VisibilityChangedDelegate(OnFolderContentChanged);
        }

        private void OnFolderContentChanged(bool newVis)
        {
            OnPropertiesChange();
        }

        private void OnPropertiesChange()
        {
            // Reads the field once between the test and the call, so a concurrent removal can
            // still leave the call running on a handler list that has just emptied.
            if (m_PropertiesChanged != null)
                m_PropertiesChanged();
        }

        public FlagFolder FindFlagFolderByName(string name)
        {
            return array.FindFolderByName(name);
        }

        public event PropChangedDelegate PropertiesChanged
        {
            // Lock-free add: it rebuilds the combined delegate and retries until no other thread
            // has swapped the field in the meantime. The remove accessor follows the same pattern.
            add
            {
                PropChangedDelegate oldVal;
                PropChangedDelegate localVal;
                do
                {
                    oldVal = m_PropertiesChanged;
                    localVal = (PropChangedDelegate)System.Delegate.Combine(oldVal, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref m_PropertiesChanged, localVal, oldVal) != oldVal);
            }
            remove
            {
                PropChangedDelegate oldVal;
                PropChangedDelegate localVal;
                do
                {
                    oldVal = m_PropertiesChanged;
                    localVal = (PropChangedDelegate)System.Delegate.Remove(oldVal, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref m_PropertiesChanged, localVal, oldVal) != oldVal);
            }
        }

        public FlagFolder Folder
        {
            get { return array; }
        }

        public virtual void Save(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode infoNode = doc.CreateNode(XmlNodeType.Element, KPropertiesTag, null);
            Folder.Save(infoNode, doc);
            listRoot.AppendChild(infoNode);
        }

        /// <summary>
        /// A node with any other name is ignored silently, leaving the current flags unchanged.
        /// </summary>
        public virtual void Load(XmlNode infoNode)
        {
            if (infoNode.Name.Equals(KPropertiesTag))
            {
                Folder.Load(infoNode);
            }
        }

        public void Add(CustomFlag value)
        {
            array.AddFlag(value);
        }

        public void AddFolder(FlagFolder value)
        {
            array.AddFolder(value);
        }

        public void Clear()
        {
            array = new FlagFolder();
            array.VisibilityChanged += new FlagFolder.VisibilityChangedDelegate(OnFolderContentChanged);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Order: visible root flags first, then the visible flags of each visible child folder.
        /// Folders nested deeper than one level are not included.
        /// </summary>
        public CustomFlag[] GetFullFlagsArray()
        {
            List<CustomFlag> resArr = new List<CustomFlag>();
            int i = 0;
            for (; i < Folder.FlagsCount; i++)
            {
                CustomFlag flag = Folder.GetFlag(i);
                if (flag.Visible)
                    resArr.Add(flag);
            }
            for (int j = 0; j < Folder.FolderCount; j++)
            {
                FlagFolder childFolder = Folder.GetFolder(j);
                if (childFolder.Visible)
                {
                    i = 0;
                    for (; i < childFolder.FlagsCount; i++)
                    {
                        CustomFlag flag = childFolder.GetFlag(i);
                        if (flag.Visible)
                            resArr.Add(flag);
                    }
                }
            }
            return resArr.ToArray();
        }

        /// <summary>
        /// The grid calls this overload, so flag visibility decides which rows appear. Each call
        /// builds new descriptor objects.
        /// </summary>
        public PropertyDescriptorCollection GetProperties (Attribute[] attributes)
        {
            List<PropertyDescriptor> propList = new List<PropertyDescriptor>();
            int i = 0;
            for (; i < Folder.FlagsCount; i++)
            {
                CustomFlag flag = Folder.GetFlag(i);
                if (flag.Visible)
                    propList.Add(flag.GetNewPropertyDescriptor(attributes));
            }
            for (int j = 0; j < Folder.FolderCount; j++)
            {
                FlagFolder folder = Folder.GetFolder(j);
                if (folder.Visible)
                {
                    i = 0;
                    for (; i < folder.FlagsCount; i++)
                    {
                        CustomFlag flag = folder.GetFlag(i);
                        if (flag.Visible)
                            propList.Add(flag.GetNewPropertyDescriptor(attributes));
                    }
                }
            }
            return new PropertyDescriptorCollection(propList.ToArray());
        }

        /// <summary>
        /// Passing true skips this class's own descriptor, so this overload returns the reflected
        /// public properties of the class rather than the flags.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        /// <summary>
        /// Each flag descriptor is evaluated against this object, which the grid passes back as the
        /// component.
        /// </summary>
        public object GetPropertyOwner (PropertyDescriptor pd)
        {
            return this;
        }


        internal CustomFlag FindByName(string flagName)
        {
            return FindByName(flagName, string.Empty);
        }

        /// <summary>
        /// An empty category matches any category. The first match in root-then-child-folder order
        /// wins, and null is returned when no visible flag matches.
        /// </summary>
        internal CustomFlag FindByName(string flagName, string flagCategory)
        {
            int i = 0;
            for(; i < Folder.FlagsCount; i++)
            {
                CustomFlag flag = Folder.GetFlag(i);
                if(flag.Visible)
                    if (flag.Name == flagName && (flagCategory == string.Empty || flagCategory.CompareTo(flag.Category) == 0))
                    {
                        return flag;
                    }
            }
            for (int j = 0; j < Folder.FolderCount; j++)
            {
                FlagFolder folder = Folder.GetFolder(j);
                if (folder.Visible)
                {
                    i = 0;
                    for (; i < folder.FlagsCount; i++)
                    {
                        CustomFlag flag = folder.GetFlag(i);
                        if (flag.Visible)
                            if (flag.Name == flagName && (flagCategory == string.Empty || flagCategory.CompareTo(flag.Category) == 0))
                            {
                                return flag;
                            }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Enumerates only the root folder's flags, hidden ones included, unlike the flattening
        /// methods above.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new FolderEnumerator(Folder);
        }
    }

    class FolderEnumerator : IEnumerator
    {
        private FlagFolder array = null;
        /// <summary>
        /// Starts before the first flag, so MoveNext must be called before Current.
        /// </summary>
        int position = -1;

        public FolderEnumerator(FlagFolder cm)
        {
            this.array = cm;
        }

        public CustomFlag Current
        {
            get
            {
                return array.GetFlag(position);
            }
        }

        public void Dispose()
        {
            array = null;
        }

        object IEnumerator.Current
        {
            get { return array.GetFlag(position); }
        }

        public bool MoveNext()
        {
            position++;
            return (position < array.FlagsCount);
        }
        public void Reset()
        {
            position = -1;
        }
    }
}
