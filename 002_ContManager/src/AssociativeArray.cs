/*
 * Holds an ordered list of CustomFlag items that a property grid can show as separate properties,
 * with each flag supplying its own property descriptor. It also writes the flags as children of a
 * Properties XML element and reads them back by position into flags that already exist.
 */
using System;
using System.Collections;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;

namespace ContManager
{
	public class AssociativeArray: CollectionBase, ICustomTypeDescriptor
	{
		#region CustomTypeDescriptor implementation
		public virtual void Save(XmlNode listRoot, XmlDocument doc)
		{
			// All flags are written under one Properties element, in list order. Load depends on
			// that order.
			XmlNode root =    doc.CreateNode(XmlNodeType.Element, KPropertiesTag,null);
			foreach (CustomFlag flag in this)
				flag.Save(root,doc);
			listRoot.AppendChild(root);
		}
		/// <summary>
		/// Ignores any node not named Properties. Otherwise the i-th child node is loaded into the
		/// i-th existing flag. The collection must already hold at least as many flags as there are
		/// child nodes, or the indexer throws.
		/// </summary>
		public virtual void Load(XmlNode infoNode)
		{
			if(infoNode.Name.Equals(KPropertiesTag))
			{
				int index=0;
				foreach(XmlNode node in infoNode.ChildNodes)
				{
					this[index].Load(node);
					index++;
				}
			}

		}

		public static string KPropertiesTag="Properties";

		public void Add(CustomFlag value)
		{
			List.Add(value);
		}

		public void Remove(string Name)
		{
			// Stops at the first flag with a matching name. Only that one flag is removed, and the
			// loop ends before the enumerator sees the changed list.
			foreach (CustomFlag flg in List)
				if(flg.Name == Name)
				{
					List.Remove(flg);
					break;
				}
		}

		public CustomFlag this[int index]
		{
			get
			{
				return (CustomFlag)List[index];
			}

			set
			{
				List[index] = value;
			}
		}

		public String GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public String GetComponentName()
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
		/// Builds one descriptor per flag, so each flag appears as its own property rather than as
		/// the collection's real members.
		/// </summary>
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			PropertyDescriptor[] newProps = new PropertyDescriptor[this.Count];
			for (int i = 0; i < Count; i++)
			{
				CustomFlag fld = (CustomFlag)this[i];
				newProps[i] = fld.GetNewPropertyDescriptor(attributes);
			}
			return new PropertyDescriptorCollection(newProps);
		}


		public PropertyDescriptorCollection GetProperties()
		{
			return TypeDescriptor.GetProperties(this, true);
		}


		public Object GetPropertyOwner(PropertyDescriptor pd)
		{
			// Every flag descriptor reads and writes through this collection.
			return this;
		}
		#endregion

	}
}
