/*
 * Base view for a port: a box showing a name, with link point children stacked along its left or
 * right edge. The constructor swaps in a composite so the port can own children. Adding a point
 * through AddLinkPoint(view), or removing points, recomputes the size from the name text and point
 * count and then re-lays the points. That order matters because right-side placement uses the new
 * width. Drawing shows only the top and bottom edges, black for physical ports and light gray
 * otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
	/// <summary>
	/// Summary description for PortView.
	/// </summary>
	public class PortView: BaseObjectView
	{
		private const int KPointGapY	= 4;
		private const int KGroupWidth	= 20;
		private const int KMaxTextWidth = 140;
		private const int KFontSize		= 8;
		
		protected const int TriangleSide = 6;
		protected const int TextMargin	 = 1;
		protected bool isConectablePoints	= false;

		protected LinkDirection pointDirection = LinkDirection.ELeft;

		public PortView(LinkDirection dir, string name, bool conectable)
		{
			portName = name;
			PointDirection = dir;
			isConectablePoints = conectable;
			// Replaces the leaf created by the base constructor; children can be added only from
			// here on.
			imp = new ComponentComposite<BaseObjectView>(this);
		}

		public LinkDirection PointDirection
		{
			get { return pointDirection;}
			set {pointDirection = value;}
		}

		public virtual string PortName { get{return portName;} set{portName = value;}}
		protected string portName = "Объект";

		public virtual void AddLinkPoint(LinkObjectView view)
		{
			view.Direction = this.PointDirection;
			this.Add(view);
			this.Size = this.CalculateGroupSize();
			this.CalculateLinkpointPositions(this.PointDirection);
		}

		public virtual void RemoveAllLinkPoints()
		{
			// Points are collected into a separate list first, so removal does not disturb the
			// index walk over the children.
			System.Collections.Generic.List<LinkObjectView> pointsToRemove = this.CollectLinkPoints(this.PointDirection);
			foreach (LinkObjectView pt in pointsToRemove)
				this.Remove(pt);

			this.Size = this.CalculateGroupSize();
			this.CalculateLinkpointPositions(this.PointDirection);
		}

		public virtual void RemoveLinkPoint(LinkObjectView pointToRemove)
		{
			// Size and layout are recomputed only when the point was actually a child.
			if (this.Remove(pointToRemove))
			{
				this.Size = this.CalculateGroupSize();
				this.CalculateLinkpointPositions(this.PointDirection);
			}
		}


		protected int _generatedItemsCount = 0;
		public int GeneratedItemsCount
		{
			get{ return _generatedItemsCount;}
			set { _generatedItemsCount = value;}
		}

		public virtual bool IsConnected { get { return false; } }
	
		/// <summary>
		/// Re-lays the link points because right-side points sit at the current width.
		/// </summary>
		public override void ModifyWidth(int w)
		{
			base.ModifyWidth(w);
			this.CalculateLinkpointPositions(this.PointDirection);
		}

		/// <summary>
		/// Height is the larger of the link column and the text block, and the link height assumes
		/// every point is as tall as the first. Example: three 10-high points give (10+4)*3 = 42,
		/// and text 16 high gives max(42, 18) = 42. Text is measured unscaled and wrapped at 140
		/// units, using a Graphics from the main view's window handle.
		/// </summary>
		public virtual Size CalculateGroupSize()
		{
			System.Collections.Generic.List<LinkObjectView> links = this.CollectLinkPoints(this.PointDirection);
			int linkHeight	= (links.Count!=0) ?  (links[0].Size.Height + KPointGapY) * links.Count: 0;

			System.IntPtr handle = ConfiguratorUI.MainView.Handle;
			Graphics g = Graphics.FromHwnd(handle);

			int fontSize = KFontSize;
			StringFormat format = new StringFormat();
			Font f = new Font("Tahoma", fontSize);
			Size textSize = g.MeasureString(this.PortName, f, KMaxTextWidth, format).ToSize();
			g.Dispose();
			f.Dispose();
			format.Dispose();

			return new Size(textSize.Width + 2 * TextMargin + TriangleSide / 2, System.Math.Max(linkHeight, textSize.Height + 2 * TextMargin));
		}


		/// <summary>
		/// Draws a polyline down the left edge with a small notch: down 6, out to (3,9), back in at
		/// 12, then down to the view's Size.Height.
		/// </summary>
		protected void DrawTriangleSide(Graphics g, Pen p, Point position, int height)
		{
			Point[] pts = new Point[5];
			pts[0] = position; //top
			pts[1] = position; pts[1].Offset(0, TriangleSide);	//first bottom
			pts[2] = pts[1]; pts[2].Offset(3, 3);		//right
			pts[3] = position; pts[3].Offset(0, 12);	//second top
			pts[4] = position; pts[4].Offset(0, Size.Height);	//last bottom
	
			g.DrawLines(p, pts);
		}

		public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
		{
			if (Visible == false) return;

			Rectangle r = new Rectangle(Position, Size);
			aDrawingParams.GlobalRectToDrawRect(ref r);

			Pen p = null;
			// Black marks a physical port, light gray one that is not.
			if (this.isPhysical)
				p = System.Drawing.Pens.Black;
			else
				p = System.Drawing.Pens.LightGray;

			e.Graphics.DrawLine(p, r.Left, r.Top, r.Right, r.Top);
			e.Graphics.DrawLine(p, r.Left, r.Bottom, r.Right, r.Bottom);

			base.Draw(e, aDrawingParams);
		}

		protected void DrawText(PaintEventArgs e, DrawParams aDrawingParams, Rectangle textRect)
		{
			// The font scales with the zoom and is truncated, so a scale of 0.5 gives size 4.
			int fontSize = (int) (KFontSize * aDrawingParams.ScaleFactor);

			StringFormat format = new StringFormat();
			format.LineAlignment = StringAlignment.Center;
			
			Font f = new Font("Tahoma", fontSize);

			format.Alignment = StringAlignment.Near;

			aDrawingParams.GlobalRectToDrawRect(ref textRect);
			e.Graphics.DrawString(this.PortName, f, Brushes.Black, textRect, format);
			f.Dispose();
			format.Dispose();
		}

		protected bool isPhysical = true;
		public bool IsPhysical
		{
			get { return isPhysical;}
			set{ this.isPhysical = value;}
		}

		/// <summary>
		/// Unlike the other overload, this keeps the given direction and does not recompute Size;
		/// only points in that direction are re-laid.
		/// </summary>
		public virtual void AddLinkPoint(LinkDirection direction, string pointName)
		{
			LinkObjectView l = new LinkObjectView(null);
			l.Direction = direction;
			l.SetName(pointName);
			this.Add(l);
			this.CalculateLinkpointPositions(direction);
		}

		public virtual int GetLinkPointCount()
		{
			return this.CollectLinkPoints(this.PointDirection).Count;
		}

		protected System.Collections.Generic.List<LinkObjectView> CollectLinkPoints(LinkDirection direction)
		{
			// Every child is cast to LinkObjectView, so any other child type makes this throw. 256
			// is only the starting capacity.
			System.Collections.Generic.List<LinkObjectView> output = new System.Collections.Generic.List<LinkObjectView>(256);

			for (int i = 0; i < this.Count; i++)
			{
				LinkObjectView child = (LinkObjectView)this[i];
				if (child.Direction == direction)
				{
					output.Add(child);
				}
			}
			return output;
		}

		/// <summary>
		/// Points stack downward from Position plus 2, each one first-point height plus 4 below the
		/// last. For ELeft they hang off the left edge; for ERight they start at the right edge.
		/// Example: Position (100,50), width 60, 10-high points on the right go to (160,52),
		/// (160,66) and (160,80). Other directions leave both steps at zero, stacking every point
		/// at the start.
		/// </summary>
		public virtual void CalculateLinkpointPositions(LinkDirection direction)
		{
			System.Collections.Generic.List<LinkObjectView> links = this.CollectLinkPoints(direction);
			if (links.Count == 0) return;

			Point startPoint = this.Position;
			startPoint.Offset(0, KPointGapY/2);
			int deltaX = 0;
			int deltaY = 0;

			switch (direction)
			{
				case LinkDirection.ELeft:
					deltaX = 0;
					deltaY = links[0].Size.Height + KPointGapY;
					startPoint.Offset(-links[0].Size.Width, 0);
					break;
				case LinkDirection.ERight:
					deltaX = 0;
					deltaY = links[0].Size.Height + KPointGapY;
					startPoint.Offset(this.Size.Width, 0);
					break;
			}

			for (int i = 0; i < links.Count; i++)
			{
				links[i].MoveTo(startPoint);
				startPoint.Offset(deltaX, deltaY);
			}
		}

		/// <summary>
		/// Unlike the base test, hidden children also count as hits.
		/// </summary>
		public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
		{
			if (new Rectangle(Position, Size).Contains(aPointToTest))
				return true;

			for (int i = 0; i < Count; i++)
			{
				if (this[i].IsCoordsInArea(aPointToTest, aDrawingParams))
				{
					return true;
				}
			}
			return false;
		}
	}
}
