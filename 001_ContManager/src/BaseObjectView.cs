/*
 * Draws and lays out diagram elements as a tree of views. Each view keeps its children in imp,
 * which starts as a leaf and is replaced by a composite in views that hold children. Moving,
 * selecting, bounds, drawing and hit testing all recurse through this tree. The base bounds,
 * drawing and hit-testing code skip children whose Visible is false. Changes through the Size
 * setter, the Position setter and Visible are announced through events, and the only mouse hook
 * that acts here is a right-button release, which opens the view's context menu over the main
 * view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
	/// <summary>
	/// Summary description for BaseObjectView.
	/// </summary>
	public abstract class BaseObjectView: IComponent<BaseObjectView>
	{
		/// <summary>
		/// Raised from the Size setter with the new size. Handlers are stored in a private
		/// delegate, so only this class can invoke them.
		/// </summary>
		public delegate void RectSizeChanged  (BaseObjectView view, Size newSize);
		private RectSizeChanged _onSizeChangedDelegates;
		public event RectSizeChanged SizeChanged
		{
			add { _onSizeChangedDelegates += value; }
			remove { _onSizeChangedDelegates -= value; }
		}

		protected Size size = new Size(0, 0);
		public Size Size
		{
			set
			{
				size = value;
				if (_onSizeChangedDelegates != null)
					_onSizeChangedDelegates(this, value);
			}
			get { return size; }
		}

		/// <summary>
		/// Writes the width straight into the field, so unlike the Size setter it raises no
		/// SizeChanged. Overrides add their own follow-up, such as re-laying link points.
		/// </summary>
		public virtual void ModifyWidth(int w)
		{
			this.size.Width = w;
		}


		public delegate void RectPosChanged  (Point newPos);
		private RectPosChanged _onPosChangedDelegates;
		public event RectPosChanged PositionChanged
		{
			add { _onPosChangedDelegates += value; }
			remove { _onPosChangedDelegates -= value; }
		}

		protected Point position = new Point(0, 0);
		/// <summary>
		/// The setter is private, so code outside this class moves a view only through MoveTo or
		/// MoveOnDistance, which also carry the children along. Every assignment raises
		/// PositionChanged.
		/// </summary>
		public virtual Point Position
		{
			private set
			{
				position = value;
				if (_onPosChangedDelegates != null)
					_onPosChangedDelegates(value);
			}
			get { return position; }
		}

		public Point Center
		{
			set 
			{
			}
			// Middle of the view's own rectangle, ignoring children. Integer division rounds down,
			// so a view at (10,20) sized 5x7 has its center at (12,23).
			get {
					return new Point(
						this.Position.X + this.Size.Width/2, 
						this.Position.Y + this.Size.Height/2 ); 
				}
		}

		/// <summary>
		/// Turns the absolute target into a delta from the current position, so the whole subtree
		/// shifts by the same amount as this view.
		/// </summary>
		public void MoveTo(Point pt)
		{
			Point dmove = new Point(pt.X-position.X, pt.Y-position.Y);
			this.MoveOnDistance(dmove);
		}

		/// <summary>
		/// Shifts this view, then every child (hidden ones included) by the same offset, recursing
		/// so descendants keep their places relative to this view.
		/// </summary>
		public void MoveOnDistance(Point pt)
		{
			Point newPos = Position;
			newPos.Offset(pt);

			Position = newPos;

			for (int i = 0; i < Count; i++)
			{
				this[i].MoveOnDistance(pt);
			}
		}

		/// <summary>
		/// Starts from the view's own rectangle and widens it to cover the recursive bounds of each
		/// visible child. Example: own (0,0,10,10) and one child bounding (5,5,20,20) give maxRight
		/// and maxBottom of 25, so the result is (0,0,25,25).
		/// </summary>
		public virtual Rectangle Bounds()
		{
			Rectangle r = new Rectangle(Position, Size);

			if (this.Count == 0)
			{
				return r;
			}

			int maxBottom = r.Bottom;
			int maxRight = r.Right;

			for (int i = 0; i < Count; i++)
			{
				if (this[i].Visible == false) continue; 

				Rectangle br = this[i].Bounds();

				// Changing Y or X on a Rectangle also shifts its bottom and right edges. The far
				// edges are therefore tracked separately and turned into height and width after
				// the loop.
				if (r.Top > br.Top) r.Y = br.Top;
				if (r.Left > br.Left) r.X = br.Left;
				if (maxBottom < br.Bottom) maxBottom = br.Bottom;
				if (maxRight < br.Right) maxRight = br.Right;
			}
			r.Height = maxBottom - r.Y;
			r.Width = maxRight - r.X;
			return r;
		}
		/// <summary>
		/// Draws only visible children, in index order, so later children paint over earlier ones.
		/// Subclasses draw themselves and then call this.
		/// </summary>
		public virtual void Draw(PaintEventArgs e, DrawParams aDrawingParams)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Visible)
					this[i].Draw(e, aDrawingParams);
			}
		}

		/// <summary>
		/// A point counts as inside if it falls in the view's own rectangle or, recursively, in any
		/// visible child, so a child lying outside its parent still gives a hit.
		/// </summary>
		public virtual bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
		{
			Rectangle r = new Rectangle(Position, Size);
			if (r.Contains(aPointToTest)) return true;

			for (int i = 0; i < Count; i++)
			{
				if (this[i].Visible == false) continue; 

				if (this[i].IsCoordsInArea(aPointToTest, aDrawingParams))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Searches children first, depth-first in index order, and returns the first visible
		/// descendant that reports a hit, so the deepest hit wins over its parents. This view is
		/// returned only when no child claims the point, and null when nothing does.
		/// </summary>
		public virtual BaseObjectView GetTopObjectForCoords(Point aPointToTest, DrawParams aDrawingParams)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Visible == false) continue;

				BaseObjectView o = this[i].GetTopObjectForCoords(aPointToTest, aDrawingParams);
				if (o != null)
				{
					return o;
				}
			}
			if (IsCoordsInArea(aPointToTest, aDrawingParams))
				return this;
			return null;
		}


		/// <summary>
		/// Set and cleared only through StartDragging and StopDragging. Subclasses read it through
		/// IsDragging to decide whether mouse moves should move the view.
		/// </summary>
		protected bool draggingInProgress = false;
		public void StartDragging()
		{
			draggingInProgress = true;
		}

		public void StopDragging()
		{
			draggingInProgress = false;
		}

		public bool IsDragging{ get {return draggingInProgress;} }
    
		public virtual void OnMouseDown (MouseEventArgs e, Point realPoint) { }
		public virtual void OnMouseMove (MouseEventArgs e, Point realPoint) { }
		public virtual void OnMouseDoubleClick (MouseEventArgs e, Point realPoint) { }

		/// <summary>
		/// The menu is placed at e.X and e.Y, the event's own coordinates, rather than at
		/// realPoint.
		/// </summary>
		public virtual void OnMouseUp   (MouseEventArgs e, Point realPoint)
		{
			if (e.Button == MouseButtons.Right)
			{
				this.ShowContextMenu(new Point(e.X, e.Y));
			}
		}

		protected BaseObjectModel model = null;
		public virtual BaseObjectModel Model { get { return model; } set { model = value; } }

		protected BaseObjectManager controller = null;
		public virtual BaseObjectManager Manager { get { return controller; } set { controller = value; } }

		protected ContextMenuStrip contextMenu = new ContextMenuStrip();
		public ContextMenuStrip ContextMenu{ get{return this.contextMenu;}}

		/// <summary>
		/// The point is taken relative to the main view control, since the menu is shown against
		/// that control.
		/// </summary>
		public void ShowContextMenu(Point aMenuPos)
		{
			this.contextMenu.Show(ConfiguratorUI.MainView, aMenuPos);
		}

		public bool Selection {get { return isSelected;} set { Select(value); } }
		protected bool isSelected = false;
		public bool IsSelected()
		{
			return isSelected;
		}
		public void Deselect()
		{
			this.Select(false);
		}
		public void Select()
		{
			this.Select(true);
		}

		/// <summary>
		/// Applies the flag to this view and, through each child's Selection setter, recursively to
		/// all descendants.
		/// </summary>
		private void Select(bool selected)
		{
			isSelected = selected;
			for (int i = 0; i < Count; i++)
			{
				this[i].Selection = isSelected;
			}
		}

		public delegate void VisibilityChangedDelegate(bool newVis);
		public event VisibilityChangedDelegate VisibilityChanged;

		private bool _isVisible = true;
		/// <summary>
		/// The event fires only on an actual change, so setting the same value twice notifies once.
		/// </summary>
		public virtual bool Visible 
		{ 
			set
			{
				if (_isVisible == value) 
					return;
					
				_isVisible = value; 
				if (VisibilityChanged != null)
					VisibilityChanged(value);
			}
			get
			{
				return _isVisible;
			}
		}


		/// <summary>
		/// Holds the child list and the parent link that the IComponent members below forward to.
		/// The constructor starts it as a leaf.
		/// </summary>
		protected IComponent<BaseObjectView> imp = null;
		public BaseObjectView()
		{
			imp = new ComponentLeaf<BaseObjectView>(this);
		}
		
		public bool IsTop(){ return imp.IsTop(); }
		public BaseObjectView GetTop(){ return imp.GetTop(); }
		public int GetIndexInParent(){ return imp.GetIndexInParent();} 
		
		/* IComponent */
		public BaseObjectView Parent { get{return imp.Parent;} set{imp.Parent = value;} }
		public bool IsLeaf { get{return imp.IsLeaf;} }
		public int IndexOf(BaseObjectView item){return imp.IndexOf(item);}
		public void Insert(int index, BaseObjectView item){imp.Insert(index, item);}
		public void RemoveAt(int index){imp.RemoveAt(index);}

		/// <summary>
		/// The setter goes through the IList&lt;BaseObjectView&gt; view of imp, while the getter
		/// uses imp's own indexer.
		/// </summary>
		public virtual BaseObjectView this[int index] { get{return imp[index];} set { ((IList<BaseObjectView>)imp)[index] = value;} }

		public void Add(BaseObjectView item){imp.Add(item);}
		public void Clear(){imp.Clear();}
		public bool Contains(BaseObjectView item){return imp.Contains(item);}
		public void CopyTo(BaseObjectView[] array, int arrayIndex){imp.CopyTo(array, arrayIndex);}
		public virtual int Count{ get{return imp.Count;} }
		public bool IsReadOnly{ get{return imp.IsReadOnly;} }
		public bool Remove(BaseObjectView item){return imp.Remove(item);}
		public IEnumerator<BaseObjectView> GetEnumerator()
		{
			return new ComponentEnumerator<BaseObjectView>(this);
		}


		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
