/*
 * Models a device's ports as a tree: each Port forwards its list and parent members to imp, a leaf
 * or composite node chosen at construction, so a port is either a single channel or a folder of
 * ports. Port also holds the name, tags, compile and string indexes and a visibility flag, which
 * it mirrors onto its FlagFolder property group and announces through VisibilityChanged.
 * GetChannelIndex turns a port's place in the tree into one number, made of the folder number
 * times 256 plus the port's position. PortSetFolder keeps several alternative sets of ports as
 * children and shows one at a time; once ChangeSet has picked a set, the folder's name, count,
 * indexer and compile fields all read and write that set.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace ContManager
{
    public class Port : IComponent<Port>
    {
        public delegate void VisibilityChangedDelegate(bool newVis);
        //Inherited class may overrinde Add Remove behaviour. Don't use imp.Add directly! Call this.Add

        private string name = string.Empty;
        protected FlagFolder propGroup = null;
        private List<string> tags = new List<string>();
        protected string modelName = string.Empty;
        /// <summary>
        /// Compile and string indexes start at -1 and Named starts false until they are assigned.
        /// </summary>
        private int _compileIdx = -1;
        private int _compileOffset = -1;
        private bool _named = false;
        private int _strIdx = -1;
        private int _strOffset = -1;
        /// <summary>
        /// Ports start hidden, and the Visible setter acts only on a real change.
        /// </summary>
        private bool _visible = false;
        private VisibilityChangedDelegate visibilityChangedHandlers;
        protected DdoModel model = null;
        /// <summary>
        /// imp is the leaf or composite node that every list and parent member forwards to; it
        /// decides whether this port can hold children.
        /// </summary>
        protected IComponent<Port> imp = null;

        /// <summary>
        /// This constructor always makes a leaf; the three-argument one makes a folder when folder
        /// is true.
        /// </summary>
        public Port(DdoModel p, string n)
        {
            modelName = n;
            name = modelName;
            model = p;
            imp = new ComponentLeaf<Port>(this);
        }

        public Port(DdoModel p, string n, bool folder)
        {
            modelName = n;
            name = modelName;
            model = p;
            if(folder == true)
            {
                imp = new ComponentComposite<Port>(this);
            }
            else
            {
                imp = new ComponentLeaf<Port>(this);
            }
        }

        /// <summary>
        /// A port is a folder exactly when its node is not a leaf, that is, when it was built with
        /// folder set to true.
        /// </summary>
        public bool IsFolder
        {
            get { return IsLeaf != true; }
        }

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        public virtual FlagFolder PropertyGroup
        {
            get { return propGroup; }
            // Copies the port's current visibility onto the new group, so the value assigned here
            // must not be null.
            set
            {
                propGroup = value; PropertyGroup.Visible = Visible;//Default case. Do not call it if your class contains brand new configuration object and shouldn't sync 
            }
        }

        /// <summary>
        /// List of parent ports that can be tags
        /// </summary>
        public List<string> Tags
        {
            get { return tags; }
        }

        /// <summary>
        /// Add tag and do all the stuff
        /// </summary>
        /// <param name="newTag">Tag name</param>
        public virtual void AddTag(string newTag)
        {
            tags.Add(newTag);
        }

        /// <summary>
        /// Add a bunch of tags as in AddTag
        /// </summary>
        /// <param name="newTags">List of tags</param>
        public void AddTags(string[] newTags)
        {
            // AddTag is virtual, so each tag added here goes through any override.
            foreach(string s in newTags)
            {
                AddTag(s);
            }
        }

        /// <summary>
        /// Is current port contains specified tag
        /// </summary>
        /// <param name="tagToCheck">Tag to test</param>
        /// <returns>Check result</returns>
        public bool IsTagged(string tagToCheck)
        {
            // Matches with string.CompareTo, which compares using the current culture; the first
            // equal tag ends the search.
            foreach(string s in tags)
            {
                if(s.CompareTo(tagToCheck) == 0)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// are tags present?
        /// </summary>
        /// <returns>true if there's at least one tag</returns>
        public bool HasTags()
        {
            return tags.Count > 0;
        }
        /// <summary>
        /// Is current port linked to another one?
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                return false;
            }
        }

        public string ModelName
        {
            get { return modelName; }
        }

        /// <summary>
        /// Index in .cjc file while linking with other ports. Two pair of ports are unique by this property
        /// </summary>
        public virtual int CompileIndex
        {
            get { return _compileIdx; }
            set { _compileIdx = value; }
        }

        /// <summary>
        /// Index in .cjc file while linking with other port. Two pair of ports are unique by this property
        /// </summary>
        public virtual int CompileOffset
        {
            get { return _compileOffset; }
            set { _compileOffset = value; }
        }

        public virtual bool Named
        {
            get { return _named; }
            set { _named = value; }
        }

        /// <summary>
        /// Index in .cjc file while linking with other ports. Two pair of ports are unique by this property
        /// </summary>
        public virtual int StrIdx
        {
            get { return _strIdx; }
            set { _strIdx = value; }
        }

        /// <summary>
        /// Index in .cjc file while linking with other port. Two pair of ports are unique by this property
        /// </summary>
        public virtual int StrOffset
        {
            get { return _strOffset; }
            set { _strOffset = value; }
        }

        /// <summary>
        /// Is folder visible
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // Nothing happens when the value is unchanged; otherwise the property group, if
                // any, and then the VisibilityChanged handlers receive the new value.
                if(_visible != value)
                {
                    _visible = value;
                    if(PropertyGroup != null)
                        PropertyGroup.Visible = value;
                    if(visibilityChangedHandlers != null)
                    {
                        visibilityChangedHandlers(_visible);
                    }
                }
            }
        }

        public event VisibilityChangedDelegate VisibilityChanged
        {
            add { visibilityChangedHandlers += value; }
            remove { visibilityChangedHandlers -= value; }
        }

        /// <summary>
        /// Get device model description
        /// </summary>
        public DdoModel ElementModel
        {
            get { return model; }
        }

        public virtual XmlNode Save(XmlNode listRoot, XmlDocument doc)
        {
            return null;
        }

        public virtual void Load(XmlNode chanNode)
        {

        }

        #region IComponent



        public bool IsTop()
        {
            return imp.IsTop();
        }

        public Port GetTop()
        {
            return imp.GetTop();
        }

        public int GetIndexInParent()
        {
            return imp.GetIndexInParent();
        }

        public virtual Port Parent
        {
            get { return imp.Parent; }
            set { imp.Parent = value; }
        }

        public bool IsLeaf
        {
            get { return imp.IsLeaf; }
        }

        public int IndexOf(Port item)
        {
            return imp.IndexOf(item);
        }

        public void Insert(int index, Port item)
        {
            imp.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            imp.RemoveAt(index);
        }

        public virtual Port this[int index]
        {
            get
            {
                return imp[index];
            }
            set
            {
                ((IList<Port>)imp)[index] = value;
            }
        }

        public virtual void Add(Port item)
        {
            imp.Add(item);
        }

        public void Clear()
        {
            imp.Clear();
        }

        public virtual bool Contains(Port item)
        {
            return imp.Contains(item);
        }

        public virtual void CopyTo(Port[] array, int arrayIndex)
        {
            imp.CopyTo(array, arrayIndex);
        }

        public virtual int Count
        {
            get { return imp.Count; }
        }

        public bool IsReadOnly
        {
            get { return imp.IsReadOnly; }
        }

        public bool Remove(Port item)
        {
            return imp.Remove(item);
        }

        public IEnumerator<Port> GetEnumerator()
        {
            return new ComponentEnumerator<Port>(this);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Delete operation behaviour must be defined in derived classes!
        /// </summary>
        internal virtual void Delete()
        {

        }

        /// <summary>
        /// Top-level ports are numbered by position alone; a port inside a folder carries the
        /// folder's number in the high part and its own position in the low byte, so position 3 in
        /// the second folder gives 2 * 256 + 3 = 515.
        /// </summary>
        public int GetChannelIndex()
        {
            if(Parent.IsTop())
            {
                return Parent.IndexOf(this);
            }
            else
            {
                return GetFolderIdx(Parent) * 256 + GetIndexInParent();
            }
        }

        /// <summary>
        /// Counts folders among the siblings up to and including the one whose name matches oc, so
        /// the first folder is 1; siblings that are not folders do not count, and 0 comes back when
        /// no name matches. Matching is by name, so an earlier sibling with the same name is taken
        /// instead.
        /// </summary>
        public static int GetFolderIdx(Port oc)
        {
            int idx = 0;
            Port par = oc.Parent;
            foreach(Port p in par)
            {
                if(p.IsFolder)
                    ++idx;
                if(p.Name.CompareTo(oc.Name) == 0)
                    return idx;
            }
            return 0;
        }
    }

    /// <summary>
    /// Ports folder with param group switching support
    /// </summary>
    public class PortSetFolder : Port
    {
        /// <summary>
        /// Index of the shown set among the children, or -1 while none is shown; only ChangeSet
        /// changes it.
        /// </summary>
        int selectedSet = -1;
        public PortSetFolder(DdoModel m, string name)
            : base(m, name, true)
        {

        }

        /// <summary>
        /// Each child added here is one whole set; it is added hidden and then given this folder's
        /// own parent, so a set reports the same parent as the PortSetFolder.
        /// </summary>
        public override void Add(Port folder)
        {
            folder.Visible = false;
            base.Add(folder);
            folder.Parent = Parent;
        }

        /// <summary>
        /// Hides the shown set and calls Delete on each of its ports before showing the new one;
        /// passing -1 leaves no set shown.
        /// </summary>
        public void ChangeSet(int setIdx)
        {
            if(selectedSet != -1)
            {
                // Inside this class base[i] is the i-th set itself, while this[i] is the i-th port
                // of the shown set.
                base[selectedSet].Visible = false;
                foreach(Port p in base[selectedSet])
                {
                    p.Delete();
                }
            }
            selectedSet = setIdx;
            if(setIdx != -1)
            {
                base[selectedSet].Visible = true;
            }
        }

        /// <summary>
        /// While a set is shown, the folder's name is that set's name and renaming renames the set;
        /// with none shown the base name is returned and an assigned name is dropped.
        /// </summary>
        public override string Name
        {
            get
            {
                if(selectedSet > -1)
                    return base[selectedSet].Name;
                return base.Name;

            }
            set
            {
                if(selectedSet > -1)
                    base[selectedSet].Name = value;
            }
        }

        /// <summary>
        /// These overrides read and write the shown set, so ChangeSet must have picked one before
        /// they are used; Count then counts that set's ports, not the sets.
        /// </summary>
        public override Port this[int index]
        {
            get
            {
                return base[selectedSet][index];
            }
            set
            {
                base[selectedSet][index] = value;
            }
        }

        public override int Count
        {
            get
            {
                return base[selectedSet].Count;
            }
        }

        /// <summary>
        /// Compile and string indexes are likewise kept per set, so switching sets switches them
        /// too.
        /// </summary>
        public override int CompileIndex
        {
            get
            {
                return base[selectedSet].CompileIndex;
            }
            set
            {
                base[selectedSet].CompileIndex = value;
            }
        }

        public override int CompileOffset
        {
            get
            {
                return base[selectedSet].CompileOffset;
            }
            set
            {
                base[selectedSet].CompileOffset = value;
            }
        }

        public override bool Named
        {
            get
            {
                return base[selectedSet].Named;
            }
            set
            {
                base[selectedSet].Named = value;
            }
        }

        public override int StrIdx
        {
            get
            {
                return base[selectedSet].StrIdx;
            }
            set
            {
                base[selectedSet].StrIdx = value;
            }
        }

        public override int StrOffset
        {
            get
            {
                return base[selectedSet].StrOffset;
            }
            set
            {
                base[selectedSet].StrOffset = value;
            }
        }
    }
}
