/*
 * Leaf node of a generic composite tree. It has no children, so every child operation is empty,
 * Count is 0 and lookups return default(T), -1 or false. Only the parent link does real work: it
 * lets GetTop climb to the root and GetIndexInParent find the owner among its parent's children.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContManager
{
    /// <summary>
    /// Реализация дерева
    /// </summary>
    public class ComponentLeaf<T>: IComponent<T> where T:IComponent<T>
    {
        /// <summary>
        /// The tree object this leaf answers for. GetTop returns it when there is no parent, and
        /// GetIndexInParent looks it up among the parent's children.
        /// </summary>
        protected T impOwner=default(T);
        protected T parent=default(T);

        public ComponentLeaf(T owner)
        {
            impOwner=owner;
        }

        #region IComponent<T> Members

        public void Add(T o)
        {
        }

        /// <summary>
        /// This overload returns false for any argument. The parameterless overload below does the
        /// actual index lookup.
        /// </summary>
        public bool GetIndexInParent(T o)
        {
            return false;
        }

        public T GetChild(int i)
        {
            return default(T);
        }

        public void Clear()
        {
        }
	
        public bool IsTop()
        {
            if (parent == null) return true; else return false;
        }

        public T GetTop()
        {
            // Recurses up the Parent chain and returns whatever the topmost ancestor's GetTop
            // gives. A leaf with no parent returns its own owner.
            if (Parent == null) return impOwner; else
            {
                return Parent.GetTop();
            }
        }

        public int GetIndexInParent()
        {
            if (IsTop())
                return -1;
            else
            {
                IComponent<T> cp=(IComponent<T>)Parent;
                // Compares each of the parent's children with the owner using Equals. The result
                // is -1 when the leaf is at the top or is not found among the children.
                for (int i = 0; i < cp.Count; i++)
                {
                    if (cp[i].Equals(impOwner)) return i;
                }
                return -1;
            }
        }

        #endregion

        #region IList<T> Members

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

        public int IndexOf(T item)
        {
            return -1;
        }

        public void Insert(int index, T item)
        {
        }

        public void RemoveAt(int index)
        {
        }

        public T this[int index]
        {
            get
            {
                return default(T);
            }
            set
            {
            }
        }

        #endregion

        #region ICollection<T> Members

        public bool Contains(T item)
        {
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
        }

        public int Count
        {
            get { return 0; }
        }

        public bool IsReadOnly
        {
            // Reported as read-only because a leaf cannot hold children.
            get { return true; }
        }

        public bool Remove(T item)
        {
            return false;
        }

        #endregion

        #region IEnumerable<T> Members

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return new ComponentEnumerator<T>(this);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections
            .IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public bool IsLeaf { get { return true; } }

    }
}
