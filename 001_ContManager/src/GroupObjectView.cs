/*
 * Provides a generic composite container and the view of a group of objects on a diagram. On every
 * add, insert or remove, ComponentComposite sets or clears each child's Parent to point at the
 * owner it was built for. This lets the tree be walked upward through GetTop and GetIndexInParent.
 * ComponentEnumerator walks such a node by index. GroupObjectView draws only a dashed frame, takes
 * its position from its members and delegates hit testing to them, reading the members through its
 * GroupObjectManager.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.ComponentModel;

namespace ContManager
{
    /// <summary>
    /// Children point back to impOwner, the object that owns this list, not to the composite
    /// itself.
    /// </summary>
    public class ComponentComposite<T> : IComponent<T>, IList<T> where T : IComponent<T>
    {
        protected T impOwner = default(T);
        /// <summary>
        /// 257 is only the starting capacity; the list grows beyond it.
        /// </summary>
        protected List<T> components = new List<T>(257);
        protected T parent = default(T);
        public ComponentComposite(T owner)
        {
            impOwner = owner;
        }
        #region IComponent<T> Members

        public bool IsLeaf
        {
            get { return false; }
        }

        public void Add(T o)
        {
            components.Add(o);
            o.Parent = impOwner;
        }
        public void Clear() 
        {
            foreach (T i in components)
            {
                i.Parent = default(T);
            }
            components.Clear();
        }
        public bool IsTop()
        {
            if (parent == null) return true;
            return false;
        }
        /// <summary>
        /// Climbs Parent links to the node that has no parent and returns it, or returns this owner
        /// when it is already at the top.
        /// </summary>
        public T GetTop()
        {
            if (Parent == null)
                return impOwner;
            else
            {
                return Parent.GetTop();
            }
        }
        /// <summary>
        /// Returns -1 for a top node, or when the owner is not found among its parent's children;
        /// matching uses Equals.
        /// </summary>
        public int GetIndexInParent()
        {
	        if (IsTop())
	        {
		        return -1;
	        }
	        else
	        {
		        T p = Parent;
		        for (int i = 0; i < p.Count; i++)
		        {
			        if (p[i].Equals(impOwner)) return i;
		        }
	        }
	        return -1;
        }
        #endregion

        #region IMyInterface Members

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

        #endregion

        #region IList<T> Members

        public int IndexOf(T item)
        {
            return components.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            components.Insert(index, item);
            item.Parent = impOwner;
        }

        /// <summary>
        /// The child is read before removal so its Parent can be cleared afterward.
        /// </summary>
        public void RemoveAt(int index)
        {
            IComponent<T> ic = (IComponent<T>)components[index];
            components.RemoveAt(index);
            ic.Parent = default(T);
        }

        public T this[int index]
        {
            get
            {
                return components[index];
            }
            set
            {
                components[index] = value;
            }
        }

        #endregion
    
        #region ICollection<T> Members

        public bool Contains(T item)
        {
            return components.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            components.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return components.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Parent is cleared even if the item is not in the list.
        /// </summary>
        public bool Remove(T item)
        {
            item.Parent = default(T);
            return components.Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return new ComponentEnumerator<T>(this);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
    /// <summary>
    /// Position starts before the first item, so the first MoveNext moves to 0. Each read indexes
    /// the node again, and no check is made here for changes during iteration.
    /// </summary>
    class ComponentEnumerator<U> : IEnumerator<U> where U : IComponent<U>
    {
        IComponent<U> iter = default(U);
        int position = -1;
        public ComponentEnumerator(IComponent<U> cm)
        {
            iter = cm;
        }
        public U Current
        {
            get
            {
                return iter[position];
            }
        }

        public void Dispose()
        {
            iter = default(U);
        }

        object System.Collections.IEnumerator.Current
        {
            get { return iter[position]; }
        }

        public bool MoveNext()
        {
            position++;
            return (position < iter.Count);
        }

        public void Reset()
        {
            position = -1;
        }
    }

    public class GroupObjectView : MoveableRectangleObjectView
    {
        public GroupObjectView()
        {
        }
        public new GroupObjectManager Manager
        {
            get
            {
                return (GroupObjectManager)base.Manager;
            }
            set
            {
                base.Manager = value;
            }
        }

        public const int FrameExtent = 3;
        /// <summary>
        /// Nothing is drawn for an empty group. The bounds come from the first member's view and
        /// are widened by FrameExtent on every side in global coordinates before being converted
        /// for drawing. For example, bounds at (10,20) sized 50×30 give a frame at (7,17) sized
        /// 56×36.
        /// </summary>
        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            if (Manager.Components.Count == 0) return;
            base.Draw(e, aDrawingParams);
            Pen framePen = new Pen( Color.Gray );
            framePen.DashStyle = DashStyle.Dash;
            position = Manager.Components[0].View.Position;
            Size = Manager.Components[0].View.Size;
            Rectangle myRectToDraw = Bounds();
            myRectToDraw.Offset(-FrameExtent, -FrameExtent);
            myRectToDraw.Width += 2 * FrameExtent;
            myRectToDraw.Height += 2 * FrameExtent;
            aDrawingParams.GlobalRectToDrawRect(ref myRectToDraw);
            e.Graphics.DrawRectangle(framePen, myRectToDraw);
            framePen.Dispose();
        }
        /// <summary>
        /// Uses the smallest X and the smallest Y over all members, each taken independently:
        /// members at (40,10) and (20,30) give (20,10). The result is also stored in position.
        /// </summary>
        public override Point Position
        {
            get
            {
                if (Count == 0) return new Point(0, 0);
                int x = this[0].Position.X;
                int y = this[0].Position.Y;
                for (int i = 1; i < Count; i ++)
                {
                    if (x > this[i].Position.X) x = this[i].Position.X; 
                    if (y > this[i].Position.Y) y = this[i].Position.Y;
                }
                position = new Point(x, y);
                return position;
            }
        }

        /// <summary>
        /// A point hits the group only if it hits a member; empty space inside the frame does not
        /// count.
        /// </summary>
        public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
        {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].IsCoordsInArea(aPointToTest, aDrawingParams))
                    {
                        return true;
                    }
                }
            return false;
        }

        /// <summary>
        /// Members come from the manager's components; assignments through this indexer are
        /// ignored.
        /// </summary>
        public override BaseObjectView this[int index]
        {
            get
            {
                return Manager.Components[index].View;
            }
            set
            {
            }
        }

        public override Int32 Count
        {
            get
            {
                return Manager.Components.Count;
            }
        }
    }
}
