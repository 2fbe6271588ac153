/*
 * Base drawable element of the schema, built as a composite. Child views are held by a
 * ComponentLeaf helper, and every tree call delegates to it. Moving, selection, drawing, hit
 * testing and bounds all recurse through the children, so a group's view acts on its members as
 * one. Position changes only through MoveTo, MoveOnDistance or Center, and each of these raises
 * PositionChanged. Releasing the right mouse button opens the view's own context menu, which its
 * manager fills.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace ContManager
{
	/// <summary>
	/// Базовый класс для ДДО(Диалоговых Элементов) и дополнительных графических объектов
	/// Реализует паттерн Composite
	/// </summary>
	public abstract class BaseObjectView : IComponent<BaseObjectView>
	{
		#region Event Section
		public delegate void RectSizeChanged(Size newSize);
		public event RectSizeChanged SizeChanged;

		public delegate void RectPosChanged(Point newPos);
		public event RectPosChanged PositionChanged;
		#endregion

		#region Fields
		protected bool draggingInProgress = false;
		protected BaseObjectModel model;

		protected BaseObjectManager controller;

		protected bool isSelected = false;

		protected IComponent<BaseObjectView> imp;

		protected Size size = new Size(0, 0);
		protected Point position = new Point(0, 0);

		protected ContextMenuStrip contextMenu = new ContextMenuStrip();

		public BaseObjectView(BaseObjectModel displobj)
		{
			model = displobj;
			// Every view starts with a leaf wrapper around itself. AddComponent, GetChild and the
			// other tree calls go through this wrapper.
			imp = new ComponentLeaf<BaseObjectView>(this);
		}
		#endregion

		#region Set/Get section
		public Size Size
		{
			get { return size; }
			set
			{
				size = value;

				// The event is raised on every assignment, even when the new size equals the old
				// one.
				if (SizeChanged != null)
					SizeChanged(value);
			}
		}

		public virtual Point Position
		{
			get { return position; }
			// The setter is private, so outside code moves the view only through the methods
			// below, which keep the children in step.
			private set
			{
				position = value;

				if (PositionChanged != null)
					PositionChanged(value);
			}
		}

		public Point Center
		{
			get
			{
				// Integer division rounds down. Position (100, 50) with size 15 by 10 gives a
				// centre of (107, 55), and setting that centre gives back (100, 50). Setting
				// Center moves only this view, not its children.
				return new Point(this.Position.X + this.Size.Width / 2, this.Position.Y + this.Size.Height / 2);
			}
			set { this.Position = new Point(value.X - this.Size.Width / 2, value.Y - this.Size.Height / 2); }
		}

		public void MoveTo(Point pt)
		{
			// The target is turned into an offset, so every child moves by the same amount. Going
			// from (10, 20) to (30, 25) gives an offset of (20, 5).
			Point offs = new Point(pt.X - position.X, pt.Y - position.Y);
			this.MoveOnDistance(offs);
		}

		public void MoveOnDistance(Point pt)
		{
			// Point is a struct, so the copy is offset and then assigned back, which raises
			// PositionChanged.
			Point posCopy = Position;
			posCopy.Offset(pt);
			Position = posCopy;

			for (int i = 0; i < GetChildCount(); i++)
				GetChild(i).MoveOnDistance(pt);
		}

		/// <summary>
		/// Получает габариты объекта с учетом графического представления всех дочерних объектов(например группы)
		/// </summary>
		public virtual Rectangle Bounds()
		{
			// This view's rectangle is widened by each child's full bounds. An own rectangle of
			// (0, 0, 10, 10) and a child at (5, -5) sized 20 by 10 give (0, -5) sized 25 by 15.
			Rectangle r = new Rectangle(Position, Size);

			if (GetChildCount() == 0)
				return r;

			int maxY = r.Bottom,
				maxX = r.Right;

			for (int i = 0; i < GetChildCount(); i++)
			{
				Rectangle r2 = GetChild(i).Bounds();

				if (r.Top > r2.Top)
					r.Y = r2.Top;

				if (r.Left > r2.Left)
					r.X = r2.Left;

				if (maxY < r2.Bottom)
					maxY = r2.Bottom;

				if (maxX < r2.Right)
					maxX = r2.Right;
			}

			r.Height = maxY - r.Y;
			r.Width = maxX - r.X;

			return r;
		}

		#endregion

		#region Drawing
		/// <summary>
		/// The base class draws only the children.
		/// </summary>
		public virtual void Draw(PaintEventArgs e, DrawParams aDrawingParams)
		{
			for (int i = 0; i < this.GetChildCount(); i++)
				this.GetChild(i).Draw(e, aDrawingParams);
		}

		/// <summary>
		/// Определяет, попал ли указатель мыши на объект или на один из его дочерних объектов
		/// </summary>
		/// <param name="aPointToTest"></param>
		/// <returns></returns>
		public virtual bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
		{
			Rectangle r = new Rectangle(Position, Size);

			if (r.Contains(aPointToTest))
				return true;
			else
			{
				for (int i = 0; i < GetChildCount(); i++)
					if (GetChild(i).IsCoordsInArea(aPointToTest, aDrawingParams))
						return true;
			}

			return false;
		}

		public virtual BaseObjectView GetTopObjectForCoords(Point aPointToTest, DrawParams aDrawingParams)
		{
			// Children are asked first, in index order. The deepest view under the point in the
			// first branch that matches is returned ahead of this view.
			for (int i = 0; i < GetChildCount(); i++)
			{
				BaseObjectView test = GetChild(i).GetTopObjectForCoords(aPointToTest, aDrawingParams);
				if (test != null)
					return test;
			}

			if (IsCoordsInArea(aPointToTest, aDrawingParams))
				return this;
			else
				return null;
		}
		#endregion

		#region Drag & Drop
		/// <summary>
		/// These methods only set or clear a flag, which callers read through IsDragging.
		/// </summary>
		public void StartDragging()
		{
			draggingInProgress = true;
		}

		public void StopDragging()
		{
			draggingInProgress = false;
		}

		public bool IsDragging
		{
			get { return draggingInProgress; }
		}
		#endregion

		#region Mouse control
		public virtual void OnMouseDown(MouseEventArgs e, Point realPoint)
		{ }

        public virtual void OnMouseMove(MouseEventArgs e, Point realPoint)
		{ }

        public virtual void OnMouseUp(MouseEventArgs e, Point realPoint)
		{
			// The menu appears at the mouse coordinates, relative to MonitorUI.MainPhysicalView.
			if (e.Button == MouseButtons.Right)
				this.ShowContextMenu(new Point(e.X, e.Y));
		}
		#endregion

		#region Property
		public virtual BaseObjectModel Model
		{
			get { return model; }
			set { model = value; }
		}

		public virtual BaseObjectManager Manager
		{
			get { return controller; }
			set { controller = value; }
		}

        public ContextMenuStrip ContextMenu
		{
			get { return contextMenu; }
		}

        public void ShowContextMenu(Point aMenuPos)
		{
			this.contextMenu.Show(MonitorUI.MainPhysicalView, aMenuPos);
		}

		public bool Selection
		{
			get { return isSelected; }
			set { Select(value); }
		}

		public bool IsSelected()
		{
			return this.isSelected;
		}

		public void Deselect()
		{
			Select(false);
		}

		public void Select()
		{
			Select(true);
		}

		/// <summary>
		/// The state spreads through the whole tree, because each child's Selection setter calls
		/// that child's own Select.
		/// </summary>
		private void Select(bool selected)
		{
			isSelected = selected;

			for (int i = 0; i < this.GetChildCount(); i++)
				GetChild(i).Selection = isSelected;
		}
		#endregion

		#region IComponent<BaseObjectView> typed implementation
		public IComponent<BaseObjectView> ComponentImp
		{
			get { return imp; }
		}

		public virtual void AddComponent(BaseObjectView o)
		{
			this.imp.AddComponent(o);
		}

		public virtual void InsertComponent(BaseObjectView o, int idx)
		{
			this.imp.InsertComponent(o, idx);
		}

		public virtual bool RemoveComponent(BaseObjectView o)
		{
			return this.imp.RemoveComponent(o);
		}

		public virtual void RemoveAllComponents()
		{
			this.imp.RemoveAllComponents();
		}

		public virtual BaseObjectView GetChild(int i)
		{
			return this.imp.GetChild(i);
		}

		public virtual int GetChildCount()
		{
			return this.imp.GetChildCount();
		}

		public virtual bool IsTop()
		{
			return this.imp.IsTop();
		}

		public virtual BaseObjectView GetTop()
		{
			return this.imp.GetTop();
		}

		public virtual int GetIndex()
		{
			return this.imp.GetIndex();
		}

		public virtual BaseObjectView Parent
		{
			get { return this.imp.Parent; }
			set { this.imp.Parent = value; }
		}
		#endregion
	}
}
