/*
 * Composite-tree helper that a node type T delegates to. It holds the owner's child list and a
 * parent link. Each child must implement IComponent<T>, because adding sets the child's Parent to
 * the owner and removing resets it to default(T). GetTop follows Parent links up to the root, and
 * GetIndex finds the owner among its parent's children.
 */
using System;
using System.Collections.Generic;

namespace ContManager
{
    public class ComponentComposite<T> : IComponent<T>
    {
        protected T impOwner = default(T);
        protected List<T> components = new List<T>(10);
        protected T parent = default(T);

        public ComponentComposite(T owner)
        {
            impOwner = owner;
        }

        public void AddComponent(T o)
        {
            components.Add(o);
            // The child is added to the list before the cast. A T that does not implement
            // IComponent<T> throws InvalidCastException here.
            IComponent<T> cmp = (IComponent<T>)o;
            cmp.Parent = impOwner;
        }

        public void InsertComponent(T o, int idx)
        {
            components.Insert(idx, o);
            IComponent<T> cmp = (IComponent<T>)o;
            cmp.Parent = impOwner;
        }

        public bool RemoveComponent(T o)
        {
            IComponent<T> cmp = (IComponent<T>)o;
            // Parent is reset even when o was not in the list. The return value reports whether it
            // was actually removed.
            cmp.Parent = default(T);
            return components.Remove(o);
        }

        public T GetChild(int i)
        {
            return components[i];
        }

        public int GetChildCount()
        {
            return components.Count;
        }

        public void RemoveAllComponents()
        {
            foreach (T o in components)
            {
                IComponent<T> cmp = (IComponent<T>)o;
                cmp.Parent = default(T);
            }
            components.Clear();
        }

        public bool IsTop()
        {
            if (parent == null)
                return true;
            return false;
        }

        public T GetTop()
        {
            // Recursion ends at the first node with no parent. That node's owner is the root of
            // the tree.
            if (Parent == null)
            {
                return impOwner;
            }
            IComponent<T> cmp = (IComponent<T>)Parent;
            return cmp.GetTop();
        }

        public int GetIndex()
        {
            if (IsTop())
                return -1;
            IComponent<T> parentCmp = (IComponent<T>)parent;
            // The first child equal to the owner wins. The result is -1 when the node is top-level
            // or is not found among its parent's children.
            for (int i = 0; i < parentCmp.GetChildCount(); i++)
                if (parentCmp.GetChild(i).Equals(impOwner))
                    return i;
            return -1;
        }

        public T Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }
    }
}
