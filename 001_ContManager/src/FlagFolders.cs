/*
 * Builds a tree of settings folders whose flags are shown in a PropertyGrid and saved to XML.
 * FlagFolder holds child folders and flags and forwards every child visibility notification up
 * through its own VisibilityChanged event. It writes flags before subfolders, so Load can match
 * XML nodes back to members purely by their order. BitfieldPropDescriptor and
 * BitfieldTypeConverter expose one BitfieldFlag as a grid property whose value is picked from a
 * fixed drop-down list. QuickSetFlag is a special flag: when its value changes, it asks its owning
 * folder to apply a stored preset, which locks and overwrites the flags that preset names.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace ContManager
{   
    /// <summary>
    /// Grid property backed by one flag; reads and writes go straight to the flag, so the component
    /// argument passed in by the grid is ignored.
    /// </summary>
    public class BitfieldPropDescriptor : PropertyDescriptor
    {
        BitfieldFlag _flag;
        public BitfieldPropDescriptor(ref BitfieldFlag myProperty, Attribute[] attrs)
            : base(myProperty.Name, attrs)
        {
            _flag = myProperty;
        }
		public override bool CanResetValue (object component) { return false; }
		public override Type ComponentType { get { return null; } }
		public override object GetValue(object component) { return _flag.Value;}
		public override string Description { get { return _flag.Description; } }
		public override string Category { get { return _flag.Category; } }
		public override string DisplayName { get { return _flag.Name; } }
		/// <summary>
		/// Flags locked by a quick-set preset (Editable false) appear read-only in the grid.
		/// </summary>
		public override bool IsReadOnly { get { return !_flag.Editable; } }
		public override void ResetValue (object component) {}
        public override bool ShouldSerializeValue(object component) { return false; }
        /// <summary>
        /// A new converter is built on every call, so the drop-down reflects the flag's possible
        /// values at that moment.
        /// </summary>
        public override TypeConverter Converter
        {
            get
            {
                return new BitfieldTypeConverter(_flag);
            }
        }
        /// <summary>
        /// The grid only offers strings from the converter's list, hence the direct cast to string.
        /// </summary>
        public override void  SetValue (object component, object value)
        {
            _flag.Value = (string) value;
		}
        public override Type PropertyType { get { return _flag.Value.GetType(); } }
    }
  
    /// <summary>
    /// Supplies the flag's possible values as an exclusive list, so the grid shows a drop-down and
    /// rejects typed text that is not in it.
    /// </summary>
    class BitfieldTypeConverter : StringConverter
    {
        private ArrayList strings = null;

        public BitfieldTypeConverter(BitfieldFlag bf)
        {
            strings = bf.GetPossibleValues();
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(
            ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(strings);
        }
    } 

    /// <summary>
    /// Preset selector placed first in a folder: the manual entry maps to -1, and each preset maps
    /// to its index in the folder's preset list.
    /// </summary>
    public class QuickSetFlag : BitfieldFlag //Хак - сделан битфилд один не штатный, чтобы удобно переписывать значения нужным образом. Есть заморочки со свойствами.
    {
        FlagFolder folder = null;

        public QuickSetFlag(FlagFolder f, DdoModel m) : base(m)
        {
            folder = f;
            Name = "Быстрая настройка";
            AddValue("Вручную", -1);
        }

        /// <summary>
        /// Setting a name looks up its number and hands it to the folder. A name with no entry, or
        /// any failure while applying the preset, is swallowed and leaves only the stored text
        /// changed.
        /// </summary>
        public override string Value
        {
            get { return _value; }
            set 
            { 
                _value = value;
                try
                {
                    int val = descriptions[_value];
	                folder.ApplyQuickSet(val);
                } catch {}
            }
        }

        /// <summary>
        /// Numbers presets by the entry count minus one. With only the manual entry present, the
        /// first preset gets 0 and the next gets 1, which lines up with the folder's list when
        /// AddQuickSet is called in the same order.
        /// </summary>
        internal void AddPreset(string presetName)
        {
            AddValue(presetName, descriptions.Count-1);
        }
    }

    public class FlagFolder
    {
        protected bool visible;
        public delegate void VisibilityChangedDelegate(bool newVis);
        private VisibilityChangedDelegate VisibilityChangedHandler;

        protected FlagFolder parent = null;
        private QuickSetFlag quickSettingFlag = null;

        protected List <FlagFolder> folders = new List<FlagFolder>();
        protected List <CustomFlag> flags = new List<CustomFlag>();
        protected string name = String.Empty;

        private List<QuickSetVals> quickSets = new List<QuickSetVals>();
        
        private static String KFolderTag = "PropsFolder";

        public FlagFolder(){}
        public FlagFolder(FlagFolder p) { parent = p;}
        
        public FlagFolder Parent 
        { 
            get{return parent;}
            set{parent = value;}
        }

        /// <summary>
        /// Setting it also puts the flag at the head of the flag list, ahead of flags already
        /// added; setting it twice inserts both flags.
        /// </summary>
        public QuickSetFlag QuickFlag
        {
            get { return quickSettingFlag; }
            set
            {
                quickSettingFlag = value;
                flags.Insert(0, quickSettingFlag);
            }
        }

        public string Name 
        {
            get { return name;}
            set { name = value;}
        }
        
        /// <summary>
        /// Besides adopting the folder, subscribes to its visibility event so changes anywhere
        /// below bubble up to this folder's listeners.
        /// </summary>
        public virtual void AddFolder(FlagFolder f)       
        {
            folders.Add(f);
            f.Parent = this;
            f.VisibilityChanged += new FlagFolder.VisibilityChangedDelegate(OnFolderVisibilityChange);
        }
        void OnFolderVisibilityChange(bool newVis)
        {
            OnVisibilityChange(newVis);
        }
        public virtual int FolderCount
        { 
            get { return folders.Count;}
        }
        public virtual FlagFolder GetFolder(int idx) { return folders[idx]; }
        /// <summary>
        /// Checks direct children first, then searches each child's subtree in turn; returns the
        /// first name match, or null if none is found.
        /// </summary>
        public FlagFolder FindFolderByName(string name)
        {
	        foreach(FlagFolder f in folders )
	        {
	            if(f.Name.CompareTo(name) == 0) return f;
	        }
	        foreach(FlagFolder f in folders )
	        {
	            FlagFolder ret = f.FindFolderByName(name);
	            if (ret != null) return ret;
	        }
	        return null;
        }
		
        
		public virtual void AddFlag(CustomFlag f) 
        { 
            flags.Add(f);
            f.VisibilityChanged += new CustomFlag.VisibilityChangedDelegate(OnFlagVisibilityChanged);
        }
        void OnFlagVisibilityChanged(bool newVis)
        {
            OnVisibilityChange(newVis);
        }
		public virtual int FlagsCount 
        { 
            get { return flags.Count; }
        }
        /// <summary>
        /// Returns null instead of throwing past the end, which Load relies on when the XML has
        /// more flag nodes than there are stored flags.
        /// </summary>
        public virtual CustomFlag GetFlag(int idx) 
        { 
            if (idx >= flags.Count) return null;
            return flags[idx];
        }

        /// <summary>
        /// Only a real change propagates. Children receive the same value, and any notifications
        /// they raise arrive here through the handlers attached in AddFolder and AddFlag, before
        /// this folder's own notification.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
	            if (visible != value)
	            {
		            visible = value;
		            foreach (FlagFolder f in folders) {f.Visible = visible;}
		            foreach (CustomFlag f in flags) {f.Visible = visible;}
					OnVisibilityChange(value);
	            }
            }
        }
        //Обработчик по подтеме вложенных папок и флагов
        void OnVisibilityChange(bool value)
        {
            if (VisibilityChangedHandler != null)
	            VisibilityChangedHandler(value);
        }
        public event VisibilityChangedDelegate VisibilityChanged
        {
            add { VisibilityChangedHandler += value; }
            remove { VisibilityChangedHandler -= value; }
        }

        //Методы для совместного с объектом использования
        public virtual void Save(XmlNode listRoot, XmlDocument doc)
        {
            foreach (CustomFlag ccf in flags)
            {
                if (!ccf.Stored) continue;
                ccf.Save(listRoot, doc);
            }

            XmlNode outnode;
            foreach (FlagFolder f in folders)
            {
                outnode = doc.CreateNode(XmlNodeType.Element, KFolderTag, null);
                f.Save(outnode, doc);
                listRoot.AppendChild(outnode);
            }
        }

        /// <summary>
        /// Matches nodes by position: each non-folder node goes to the next flag marked Stored, and
        /// each folder node goes to the next subfolder. For example, with flags A (stored), B (not
        /// stored) and C (stored), two flag nodes load into A and C.
        /// </summary>
        public virtual void Load(XmlNode infoNode)
        {
            int flag_i = 0,
                folder_i = 0;
            CustomFlag curflag;
	        foreach (XmlNode currentNode in infoNode.ChildNodes)
	        {
		        if (currentNode.Name.CompareTo(KFolderTag) != 0)
		        {
                    while (flag_i < flags.Count && !GetFlag(flag_i).Stored) flag_i++;
                    curflag = GetFlag(flag_i);
			        if (curflag != null) curflag.Load(currentNode);
                    flag_i++;
		        }
		        else
		        {
			        GetFolder(folder_i).Load(currentNode);
			        folder_i++;
		        }
	        }
        }

        /// <summary>
        /// A negative index is the manual choice: it only unlocks this folder's flags and keeps
        /// their values. Otherwise, each property named in the preset that exists among this
        /// folder's own flags is locked and given the preset value; names that are not found are
        /// ignored.
        /// </summary>
        internal void ApplyQuickSet(int p)
        {
            CustomFlag flag;
            if (p < 0)
            {
                foreach (CustomFlag curFlag in flags)
                {
                    curFlag.Editable = true;
                }
            }
            else 
            {
                QuickSetVals qsv = GetQuickSet(p);
                for (int i = 0; i < qsv.Count; i++)
                {
                    flag = FindPropertyByName(qsv.GetPropertyName(i));
                    if (flag != null)
                    {
                        flag.Editable = false;
                        flag.LoadValue(qsv.GetPropertyValue(i));
                    }
                }
            }
            // Raises the current visibility even though it did not change, which notifies
            // listeners after values and locks have changed.
            OnVisibilityChange(Visible);
        }

        /// <summary>
        /// Searches only this folder's direct flags, not its subfolders.
        /// </summary>
        private CustomFlag FindPropertyByName(string p)
        {
            foreach (CustomFlag cf in flags)
            {
                if (cf.Name.CompareTo(p) == 0)
                    return cf;
            }
            return null;
        }

        private QuickSetVals GetQuickSet(int p)
        {
            return quickSets[p];
        }

        internal void AddQuickSet(QuickSetVals set)
        {
            quickSets.Add(set);
        }
    }

}
