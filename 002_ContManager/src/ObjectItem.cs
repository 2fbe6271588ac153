/*
 * Draws connectable objects on a zoomable, scrollable canvas and handles selecting, dragging and
 * dropping them. A ConnectableGroupedObjectView holds LPGroupObjectView children, each a column of
 * link points on its left or right side. A group sizes itself from its point count and name, and
 * its size and visibility events make the owner restack all groups. MoveableRectangleObjectView
 * supplies dragging and registers a position change with MonitorUI.MainManager when a drag ends
 * elsewhere. GenericView turns client clicks into global coordinates and routes mouse events to
 * the selected object or to GroupSelection, with Ctrl-click toggling, a rubber-band frame, edge
 * autoscroll, a paste menu and Delete. ObjectsListView turns list items into text drags that the
 * canvas accepts.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace ContManager 
{
	/// <summary>
	/// A rectangle holding the link points on one side of a connectable object, with its name drawn
	/// inside; the owning view listens to its SizeChanged and VisibilityChanged events to restack
	/// it.
	/// </summary>
	public class LPGroupObjectView : ConnectableObjectView
	{
		/// <summary>
		/// Height of one link point row in global units; CalculateGroupSize multiplies it by the
		/// point count.
		/// </summary>
		private const int KPixelsPerPoint = 18;
		/// <summary>
		/// Minimum group width, used when the measured name is narrower.
		/// </summary>
		private const int KGroupWidth = 20;
		/// <summary>
		/// Tahoma point size used both to measure the name in CalculateGroupSize and, scaled by
		/// zoom, to draw it.
		/// </summary>
		private const int KFontSize = 8;


		public delegate void GroupVisibilityChanged(bool newVis);
		/// <summary>
		/// Backing delegate for VisibilityChanged; the Visible setter raises it only when the value
		/// actually changes.
		/// </summary>
		private event GroupVisibilityChanged mVisibilityChanged;
		private bool _isVisible = true;
		/// <summary>
		/// Picks the pen in Draw: black when true, light gray when false; the owner copies its own
		/// IsPhysical here when the group is added.
		/// </summary>
		protected bool isPhysical = true;
		/// <summary>
		/// Side the points sit on; every added link point gets this as its Direction, and all point
		/// lookups filter children by it.
		/// </summary>
		protected LinkDirection pointDirection = LinkDirection.ELeft; 
		protected string groupName = "Объект";

		protected bool isConectablePoints;
		protected int _generatedItemsCount;


		/// <summary>
		/// Only left and right are set up: for up or down the constructor returns at once, so the
		/// name and direction keep their defaults and imp stays null, which CalculateGroupSize
		/// handles by counting one row.
		/// </summary>
		public LPGroupObjectView( LinkDirection dir, string name, bool conectable )
		{
			if ( dir == LinkDirection.EUp || dir == LinkDirection.EDown)
				return;
			groupName = name;
			PointDirection = dir;
			this.isConectablePoints = conectable;
			// Runs before imp exists, so CalculateGroupSize takes the one-row height instead of
			// querying the composite.
			CalculateGroupSize();

			imp = new ComponentComposite<BaseObjectView>( this );
		}

		public LinkDirection PointDirection
		{
			get { return pointDirection;  }
			set { pointDirection = value; }
		}

		/// <summary>
		/// Writes the width field directly, not through Size; the next CalculateGroupSize, run by
		/// any add or remove, replaces it with the measured width.
		/// </summary>
		public void ModifyWidth( int w )
		{
			this.size.Width = w;
		}

		public virtual string GroupName
		{
			get{ return groupName; }
			set{ groupName = value; }
		}

		/// <summary>
		/// Factory used by the parameterless AddLinkPoint and so by SetLinkPointCount; here it
		/// returns null, so those calls depend on a subclass that returns a view.
		/// </summary>
		public virtual LinkObjectView CreateLinkPoint()
		{
			return null;
		}

		/// <summary>
		/// Sets the view onto this group's side before adding it, since CollectLinkPoints filters
		/// children by direction; then resizes and lays the points out again.
		/// </summary>
		public virtual void AddLinkPoint( LinkObjectView view )
		{
			view.Direction = this.PointDirection;
			AddComponent( view );
			CalculateGroupSize();
			CalculateLinkpointPositions( this.PointDirection );
		}

		public virtual void AddLinkPoint()
		{
			LinkObjectView view = CreateLinkPoint();
			AddLinkPoint( view );
		}

		/// <summary>
		/// The index counts only points on PointDirection, in child order; an index outside that
		/// list throws ArgumentOutOfRangeException from the List indexer.
		/// </summary>
		public virtual LinkObjectView GetLinkPoint( int index )
		{
			return CollectLinkPoints( this.PointDirection )[index];
		}

		public virtual int GetLinkPointCount()
		{
			return CollectLinkPoints( this.PointDirection ).Count;
		}

		/// <summary>
		/// Resolves the index against the same filtered list as GetLinkPoint, then shrinks the
		/// group and lays out the remaining points.
		/// </summary>
		public virtual void RemoveLinkPoint( int index )
		{
			RemoveComponent( CollectLinkPoints( this.PointDirection )[index] );
			CalculateGroupSize();
			CalculateLinkpointPositions( this.PointDirection );
		}
		public virtual void RemoveAllLinkPoints()
		{
			// Takes a snapshot list first, so RemoveComponent changes the children without
			// disturbing the loop; the size then falls back to one row.
			List<LinkObjectView> list = CollectLinkPoints( this.PointDirection );
			foreach ( LinkObjectView lp in list )
			{
				RemoveComponent( lp );				
			}
			CalculateGroupSize();
			CalculateLinkpointPositions( this.PointDirection );
		}

		public int GeneratedItemsCount
		{
			set
			{
				_generatedItemsCount = value;
			}
			get
			{
				return _generatedItemsCount;
			}
		}
		
		/// <summary>
		/// As wide as the group's name, at least KGroupWidth; KPixelsPerPoint high for each link
		/// point, and for one when there is none.
		/// </summary>
		public virtual void CalculateGroupSize()
		{
			// Example: three points and a name measuring 45 pixels give 45 by 54; no points and a
			// 12 pixel name give 20 by 18.
			int points = ( imp == null ) ? 1 : Math.Max( 1, GetLinkPointCount() );
			int textWidth = TextRenderer.MeasureText( GroupName, new Font( "Tahoma", KFontSize ) ).Width;
			Size = new Size( Math.Max( KGroupWidth, textWidth ), KPixelsPerPoint * points );
		}

		/// <summary>
		/// Brings the count to count by appending or removing from the end; negative counts mean
		/// zero. Example: from 5 to 2 removes indices 4, 3 and 2 in that order, so each index is
		/// still valid when it is removed.
		/// </summary>
		public virtual void SetLinkPointCount( int count )
		{
			int currentCount = GetLinkPointCount( this.PointDirection );
			if ( count < 0 )
				count = 0;                
			if ( count == currentCount )
				return;
			else if ( count > currentCount )
			{
				// add new points
				for ( int i = 0; i < count - currentCount; i++ )
					AddLinkPoint();
			}
			else
			{
				// remove points
				for ( int i = currentCount-1; i >= count; i-- )
					RemoveLinkPoint( i );
			}
			CalculateGroupSize();
			CalculateLinkpointPositions( this.PointDirection );
		}
		
		public bool Visible
		{
			get{ return _isVisible; }
			set
			{
				// Raising only on a real change keeps a repeated assignment from restacking the
				// owner's groups.
				if ( _isVisible != value )
				{
					_isVisible = value;
					if ( mVisibilityChanged != null )
						mVisibilityChanged( value );
				}
			}
		}

		/// <summary>
		/// The accessors lock on the instance so handlers added or removed from different threads
		/// do not overwrite each other's subscription.
		/// </summary>
		public event GroupVisibilityChanged VisibilityChanged
		{
			add
			{
				lock ( this )
				{
					mVisibilityChanged += value;	
				}	
			}
			remove
			{
				lock ( this )
				{
					mVisibilityChanged -= value;
				}	
			}		
		}

		public override void Draw(PaintEventArgs e, DrawParams aDrawingParams )
		{
			if ( Visible == false )
				return;

			// Converts the global rectangle into drawing coordinates with the scroll and scale
			// carried by aDrawingParams.
			Rectangle tmpRect = new Rectangle( Position, Size );
			aDrawingParams.GlobalRectToDrawRect( ref tmpRect );
			Pen drawPen = null;
			if ( this.IsPhysical )
				drawPen = Pens.Black;
			else drawPen = Pens.LightGray;

			e.Graphics.DrawRectangle( drawPen, tmpRect );					

			Point pp = Position;
			pp.Offset(0,3);
			aDrawingParams.GlobalPointToDrawPoint( ref pp );			
			// The font follows zoom: at ScaleFactor 1.5 it is (int)12.0 = 12 points, at 0.5 it is
			// 4.
			int fontSize = ( int )( KFontSize* aDrawingParams.ScaleFactor );
			StringFormat sf = new StringFormat();
			sf.LineAlignment = StringAlignment.Center;
			Font f = new Font( "Tahoma", fontSize );
			Rectangle rect;
			rect = new Rectangle();
			rect.Location = pp;
			sf.Alignment = StringAlignment.Near;
			rect.Size = new Size(200, fontSize+4);
			// The name is drawn into the group rectangle itself, left aligned and vertically
			// centred by sf.
			e.Graphics.DrawString( GroupName, f, Brushes.DarkSlateGray, tmpRect, sf );
			
			// Runs last, so whatever the base paints lands over the frame and name.
			base.Draw( e, aDrawingParams );
		}

		public bool IsPhysical
		{
			get{ return isPhysical; }
			set{ isPhysical = value; }
		}
	}

    

	/// <summary>
	/// Base for views dragged with the mouse: mouse down records the start position and grab
	/// offset, moves reposition while dragging, and mouse up registers a change if the view ended
	/// somewhere else.
	/// </summary>
	public abstract class MoveableRectangleObjectView : BaseObjectView
	{
		private Point _mouseOffset = new Point( 0, 0 );
		private Point _positionBeforeMove;

		public MoveableRectangleObjectView( BaseObjectModel displobj ) : base( displobj )
		{
		}

		public override void OnMouseDown( MouseEventArgs e, Point realPoint )
		{
			_positionBeforeMove = Position;
			// Offset from the click to the view's corner, kept so the view does not jump to the
			// pointer. Example: view at (100,50), click at (110,60) gives (-10,-10); a move to
			// (130,80) then calls MoveTo(120,70).
			_mouseOffset = new Point( Position.X - realPoint.X, Position.Y - realPoint.Y );

			StartDragging();
		}

		public override void OnMouseMove( MouseEventArgs e, Point realPoint )
		{
			if ( IsDragging )
			{
				realPoint.Offset( _mouseOffset );
				MoveTo( realPoint );	
			}
		}

		public override void OnMouseUp( MouseEventArgs e, Point realPoint )
		{
			StopDragging();
			// A click without movement leaves Position unchanged, so nothing is registered.
			if ( _positionBeforeMove != this.Position )
			{
				// A group is emptied when its selection ends; a copy of it keeps the moved members.
				BaseObjectView moved = ( this is GroupObjectView ) ? ( ( BaseObjectManager )Manager.Clone() ).View : this;
				// Pairs the start and end positions with the target's MoveTo as the delegate that
				// applies a position.
				CommandChange<Point> ch = new CommandChange<Point>( _positionBeforeMove, moved.Position, new CommandChange<Point>.ChangeDelegate( moved.MoveTo ) );
				MonitorUI.MainManager.AddCommand( ch );
			}
			base.OnMouseUp( e, realPoint );			
		}
	}

	/// <summary>
	/// A connectable object: a filled rectangle whose children are LPGroupObjectView groups, with
	/// the object's name in a label above and its type name inside; groups are repositioned
	/// whenever one is added, inserted, removed, resized, shown or hidden.
	/// </summary>
	public class ConnectableGroupedObjectView:  MoveableRectangleObjectView
	{
		/// <summary>
		/// Offset from the object's drawn corner where the type name goes; CalculateGroupPositions
		/// sets it to clear the widest left group.
		/// </summary>
		protected Point modelNamePosition = new Point( 0, 0 );
		/// <summary>
		/// Name label rectangle in global coordinates from the last Draw, so clicks on the label
		/// also hit the object; it stays empty until the first paint.
		/// </summary>
		private Rectangle _precachedTextRect = new Rectangle();
		
		/// <summary>
		/// Gap between the object's left edge and both the name label and the type name.
		/// </summary>
		private const int KModelLeftExtent = 5;
		protected bool isPhysical = true;


		protected Color  rectangleColor = Color.DarkSlateBlue;
		protected Color  modelNameColor = Color.Black;
		protected Color  rectColorSelected = Color.DeepSkyBlue;
		protected string objectTypeName = "О";

		/// <summary>
		/// No model goes to the base here; it is assigned later through Model.
		/// </summary>
		public ConnectableGroupedObjectView() : base( null )
		{    
            imp = new ComponentComposite<BaseObjectView>( this );
		}

		public virtual void AddLinkPointGroup( LinkDirection direction, string groupName, bool groupConnect )
		{
			// The group is wired to this object's handlers so later size or visibility changes
			// restack all groups; IsPhysical is copied only here, so changing it on this object
			// afterwards does not reach groups already added.
			LPGroupObjectView view = new LPGroupObjectView( direction, groupName, groupConnect );
			view.SizeChanged += new RectSizeChanged( OnGroupSizeChanged);
			view.VisibilityChanged += new LPGroupObjectView.GroupVisibilityChanged( this.OnGroupVisibilityChanged );
			view.IsPhysical = IsPhysical;
			AddComponent( view );
			CalculateGroupPositions();
		}

		/// <summary>
		/// Same wiring as the other overload, for a group built by the caller.
		/// </summary>
		public virtual void AddLinkPointGroup( LPGroupObjectView view )
		{
			view.SizeChanged += new RectSizeChanged( OnGroupSizeChanged);
			view.VisibilityChanged += new LPGroupObjectView.GroupVisibilityChanged( this.OnGroupVisibilityChanged );
			view.IsPhysical = IsPhysical;
			AddComponent( view );
			CalculateGroupPositions();
		}

		/// <summary>
		/// position is an index among all children, not within one side; since stacking follows
		/// child order, it sets where the group lands in its column.
		/// </summary>
		public virtual void InsertLinkPointGroup( LPGroupObjectView view, int position )
		{
			view.SizeChanged += new RectSizeChanged( OnGroupSizeChanged);
			view.VisibilityChanged += new LPGroupObjectView.GroupVisibilityChanged( this.OnGroupVisibilityChanged );
			view.IsPhysical = IsPhysical;
			InsertComponent( view, position );
			CalculateGroupPositions();
		}

		protected void OnGroupVisibilityChanged( bool newVis )
		{
			this.CalculateGroupPositions();
		}

		protected void OnGroupSizeChanged( Size sz )
		{
			this.CalculateGroupPositions();
		}

		public virtual LPGroupObjectView GetLinkPointGroup( LinkDirection direction, int index )
		{
			List<LPGroupObjectView> groups= CollectLinkPointGroups( direction );
			return groups[index];
		}

		public virtual int GetLinkPointGroupCount( LinkDirection direction )
		{
			return CollectLinkPointGroups( direction ).Count;
		}

		/// <summary>
		/// index counts only groups on direction, as in GetLinkPointGroup.
		/// </summary>
		public virtual void RemoveLinkPointGroup( LinkDirection direction, int index )
		{
				RemoveComponent( CollectLinkPointGroups( direction )[index] );
				CalculateGroupPositions();
		}

		/// <summary>
		/// Stacks the visible input groups down the left side and the output groups down the
		/// right side, from the top; the type name goes right of the widest input group.
		/// </summary>
		protected void CalculateGroupPositions()
		{
			// Widest visible left group; stays 0 when there is none, putting the type name at
			// KModelLeftExtent.
			int inWidth = 0;
			foreach ( LinkDirection direction in new LinkDirection[] { LinkDirection.ELeft, LinkDirection.ERight } )
			{
				// Each side restarts at the object's top, so the left and right columns stack
				// independently.
				int y = Position.Y;
				foreach ( LPGroupObjectView group in CollectLinkPointGroups( direction ) )
				{
					// Hidden groups take no height, so the groups below them move up.
					if ( group.Visible == false )
						continue;
					// Right groups align their right edge with the object's: at Position.X 100,
					// width 200 and group width 60, x is 240.
					int x = ( direction == LinkDirection.ELeft ) ? Position.X : Position.X + Size.Width - group.Size.Width;
					if ( direction == LinkDirection.ELeft )
						inWidth = Math.Max( inWidth, group.Size.Width );
					group.MoveTo( new Point( x, y ) );
					y += group.Size.Height;
				}
			}
			// Relative offset, added in Draw after the corner is converted. Example: widest left
			// group 70 gives (75, 1).
			modelNamePosition = new Point( KModelLeftExtent + inWidth, 1 );
		}

		/// <summary>
		/// Filters children by PointDirection in child order; every child is cast to
		/// LPGroupObjectView, so any other child type throws InvalidCastException.
		/// </summary>
		protected List<LPGroupObjectView> CollectLinkPointGroups( LinkDirection direction )
		{
			List<LPGroupObjectView> retVal = new List<LPGroupObjectView>( 4 );
			for ( int i=0; i < GetChildCount(); i++ )
			{
				LPGroupObjectView group = (LPGroupObjectView)GetChild(i);
				if ( group.PointDirection == direction )
					retVal.Add( group );
			}
			return retVal;
        }

        public override void Draw( PaintEventArgs e, DrawParams aDrawingParams )
        {

            Color color;
            Brush bkgndBrush = null;
            // Selection changes both the frame colour and the background behind the name label.
            if (IsSelected() == true)
            {
                color = RectangleColorSelected;
                bkgndBrush = Brushes.LightSteelBlue;
            }
            else
            {
                bkgndBrush = Brushes.LemonChiffon;
                color = RectangleColor;
            }

            Brush brushToFill = null;
            Pen pen = null;
            Rectangle tmpRect = new Rectangle( Position, Size );
            aDrawingParams.GlobalRectToDrawRect(ref tmpRect);
            
            // Physical objects get a solid fill and black border; others get a diagonal hatch over
            // a fully transparent background and a light gray border.
            if( IsPhysical )
            {
                brushToFill = new SolidBrush( color );
				pen = Pens.Black;
            }
			else 
			{
				HatchBrush hb = new HatchBrush( HatchStyle.LightDownwardDiagonal, color, Color.FromArgb(0,Color.White) );
				brushToFill = hb;
				pen = Pens.LightGray;
			}
				
            e.Graphics.DrawRectangle( pen, tmpRect );
            e.Graphics.FillRectangle( brushToFill, tmpRect );			

			Point p;
			p = Position;
            // The label font scales with zoom (10 points at ScaleFactor 1); the bold type name
            // font does not, and is 10 points for objects lower than 18, otherwise 18.
            int size = (int)(10 * aDrawingParams.ScaleFactor);
			Font PropObjectTypeFont = new Font( "Tahoma", size );
			Font PropObjectTypeFontBold = new Font( "Tahoma Bold", 18 > Size.Height? 10 : 18 );
            // Places the label above the object: its top is size plus 10 above Position.Y, its
            // left KModelLeftExtent in from Position.X.
            p.Offset( KModelLeftExtent, -size - 10 );		
			Rectangle textRect = new Rectangle( p, e.Graphics.MeasureString( this.NameToDraw, PropObjectTypeFont ).ToSize() );
			// fix for mouse-hit detection
			_precachedTextRect = textRect;
			// Converted only after caching, so _precachedTextRect stays in the global coordinates
			// that IsCoordsInArea receives.
			aDrawingParams.GlobalRectPosToDrawRectPos( ref textRect );
			e.Graphics.FillRectangle( bkgndBrush, textRect );
			e.Graphics.DrawRectangle( Pens.LightGray, textRect );
            aDrawingParams.GlobalPointToDrawPoint( ref p );
            Point pp = Position;
			aDrawingParams.GlobalPointToDrawPoint( ref pp );
			pp.Offset( modelNamePosition );
			Brush modelNameColor = new SolidBrush( this.ModelNameColor );
			e.Graphics.DrawString( this.NameToDraw, PropObjectTypeFont, Brushes.DarkSlateGray, p );
			e.Graphics.DrawString( this.ObjectTypeName, PropObjectTypeFontBold, modelNameColor, pp );			
										
            base.Draw( e, aDrawingParams );
        }


		public bool IsPhysical
		{
			get{ return isPhysical; }
			set{ isPhysical = value; }
		}
		

        public virtual string NameToDraw
        {
            get{ return Model.Name; }
        }

	    /// <summary>
	    /// A point hits inside the rectangle, inside the name label from the last paint, or
	    /// wherever the base view reports a hit.
	    /// </summary>
	    public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams )
        {
			Rectangle mainRect = new Rectangle( Position, Size );
    	    if ( mainRect.Contains( aPointToTest ) == true )
        	    return true;
			if ( _precachedTextRect.Contains( aPointToTest ) == true )
				return true;
        	return base.IsCoordsInArea( aPointToTest, aDrawingParams );
	    }

		public Color RectangleColor
		{
			get{ return rectangleColor; }
			set{ rectangleColor = value; }
		}

		public Color ModelNameColor
		{
			get{ return modelNameColor; }
			set{ modelNameColor = value; }
		}

		public Color RectangleColorSelected
		{
			get{ return rectColorSelected; }
			set{ rectColorSelected = value; }
		}


		public string ObjectTypeName
		{
			get{ return objectTypeName; }
			set{ objectTypeName = value; }
		}

		/// <summary>
		/// Narrows the base model to DdoModel; reading it throws InvalidCastException if another
		/// model type was stored.
		/// </summary>
		public DdoModel Model
		{
			get
			{
				return (DdoModel)base.Model;
			}
			set
			{
				base.Model = value;
			}
		}
	}


	/// <summary>
	/// Panel that paints every object from MonitorUI.MainManager and turns mouse, key and drag
	/// events into selection, movement, rubber-band selection, autoscroll, paste and delete.
	/// </summary>
	public class GenericView : Panel
	{
		public const int KScrollTimerInterval = 20;
		public const int KScrollAmount = 25;
		public const int KScrollAreaExtent = 40;

        /// <summary>
        /// Carries scroll and scale into every Draw and hit test; OnPaint refreshes both before
        /// drawing.
        /// </summary>
        protected DrawParams     viewDrawParams = new DrawParams( ViewType.ELogicalView );
		protected bool              drawingSelectionFrame = false;
		/// <summary>
		/// Non-null only while a rubber band is dragged: created on an empty-space mouse down,
		/// closed in OnMouseUp.
		/// </summary>
		protected SelectionFrame	selectionFrame = null;
        protected GroupObjectManager groupManager = GroupObjectManager.Create( new Point( 0,0 ) );
        protected SelectionType     selType = SelectionType.ESingle;
		/// <summary>
		/// Either a single object, possibly a child returned by GetTopObjectForCoords, or
		/// GroupSelection.View for a multi-selection.
		/// </summary>
		protected BaseObjectView    selectedObject = null;
		protected PropertyGrid		propertyGrid = null;
		protected Label				propGridLabel = null;
		protected float				scaleFactor = 1;
		/// <summary>
		/// Unscaled canvas extent; UpdateCanvasSize only ever enlarges it.
		/// </summary>
		protected Size				canvasSize = new Size( 3000, 3000 );
		protected Point             lastUsedPoint = new Point( 0, 0 );		
		/// <summary>
		/// Global point of the last mouse up; the context menu pastes there.
		/// </summary>
		private	  Point  _pastePoint = new Point( 0, 0 );
		protected	  ContextMenuStrip    contextMenu = new ContextMenuStrip();

		private Timer _scrollTimer = new Timer();
		private ScrollDirection _scrollDirection = ScrollDirection.ENone;

		public GenericView()
		{
			this.AllowDrop = true;
			this.SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
			this.SetStyle( ControlStyles.AllPaintingInWmPaint, true );

			AutoScroll = true;
			FillMenuItems(); 
			_scrollTimer.Tick += new EventHandler( scrollTimer_Tick );
			_scrollTimer.Interval = KScrollTimerInterval;
		}

		public DrawParams ViewDrawParams
		{
			get{ return viewDrawParams; }
		}

        public GroupObjectManager GroupSelection
        {
            get{ return groupManager; }
        }

		public BaseObjectView SelectedObject
		{
			get{ return selectedObject; }
			set{ selectedObject = value; }
		}

		public float ScaleFactor
		{
			get{ return scaleFactor; }
			set
			{
				scaleFactor = value;
				UpdateScrollRange();
				Invalidate();
			}
		}

		public Size CanvasSize
		{
			get{ return canvasSize; }
			set
			{
				canvasSize = value;
				UpdateScrollRange();
				Invalidate();
			}
		}

		public Point LastUsedPoint 
		{
			get{ return lastUsedPoint; }
		}

		protected void UpdateScrollRange()
		{
			// Example: the default 3000 by 3000 canvas at ScaleFactor 1.5 scrolls over 4500 by
			// 4500 pixels.
			AutoScrollMinSize = new Size( (int)(canvasSize.Width*ScaleFactor), (int)(canvasSize.Height*ScaleFactor));
		}



		protected void ClickToGlobalCoords( ref Point p )
		{
			// AutoScrollPosition is zero or negative when scrolled, so subtracting it adds the
			// scroll distance. Example: ScaleFactor 2, click X 300, AutoScrollPosition.X -100
			// gives 150 + 100 = 250.
			p.X = (int)(p.X/ScaleFactor - AutoScrollPosition.X);
			p.Y = (int)(p.Y/ScaleFactor - AutoScrollPosition.Y);
		}


		
        public void   Deselect()
		{
			if ( SelectedObject != null )
			{
				DeselectPropertyGrid(); 
				// A group selection is deselected and emptied; a single selection may be a child,
				// so its top-level element is deselected instead.
				if ( SelectedObject == GroupSelection.View )
				{
					GroupSelection.View.Deselect();
					GroupSelection.RemoveAllObjects();
				}
				else 
				{
					BaseObjectView topElement = SelectedObject.GetTop();
                    topElement.Deselect();
				}
                SelectedObject = null;
			}
			// Invalidates even when nothing was selected.
			Invalidate();
		}

		private void DeselectPropertyGrid()
		{
			if ( PropGrid != null )
			{
				PropGrid.SelectedObject = null;
				PropGridLabel.Text = "Свойства элемента:";
			}		
		}
	
		public PropertyGrid PropGrid
		{
			get{ return propertyGrid; }
			set{ propertyGrid = value; }		
		}

		public Label PropGridLabel
		{
			get{ return propGridLabel; }
			set{ propGridLabel = value; }		
		}

		public void AppendSelectedObject( BaseObjectView o )
		{
			// Only top-level objects can join the group selection; children are ignored.
			if ( o.IsTop() == false )
				return;
			GroupSelection.AddObject( o.Manager );
			o.Select();
			SelectedObject = GroupSelection.View;
		}

		public void RemoveSelectedObject( BaseObjectView o )
		{
			if ( o.IsTop() == false )
				return;
			GroupSelection.RemoveObject( o.Manager );
			o.Deselect();
			// Removing the last member clears the whole selection through Deselect.
			if ( GroupSelection.Components.Count <= 0 )
				Deselect();
		}


		public virtual int GetObjectsCount()
		{
			// Without a main manager the view reports no objects, so painting and hit tests do
			// nothing.
			if( MonitorUI.MainManager == null )
				return 0; 
			return MonitorUI.MainManager.GetObjectsCount();
		}

		public virtual BaseObjectView GetObject( int i )
		{
            return MonitorUI.MainManager.GetObject(i).View;
		}

	    public BaseObjectView GetObjectUnderPoint( Point preparedPoint )
	    {
	        // Walks from last to first, the reverse of OnPaint's order, so the object painted on
	        // top wins where objects overlap.
	        for ( int i = GetObjectsCount() - 1; i >= 0; i-- )
	        {
	            if ( GetObject(i).IsCoordsInArea(preparedPoint, viewDrawParams) == true )
	            {
	                return GetObject( i );
	            }
	        }
	        return null;
	    }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
        }

	    protected override void OnMouseDown(MouseEventArgs e)
        {
            // Takes focus so the Ctrl and Delete key handlers get keys after a click.
            this.Focus();

            Point   clickPoint = new Point(e.X, e.Y);
            ClickToGlobalCoords(ref clickPoint);

	        // Ctrl-click toggles the clicked object in the group selection and never starts a drag
	        // or a frame, even on empty space.
	        if ( IsControlPressed )
	        {
	            BaseObjectView  clickedObject = GetObjectUnderPoint( clickPoint );
	            if (clickedObject != null)
	            {
	                if ( clickedObject.IsSelected() == false )
	                {
                        // if some object is already selected, deselect it, preserve selection frame, select clicked and append it
	                    if ( SelectedObject != GroupSelection.View )
	                    {
                            BaseObjectView so = SelectedObject;
	                        if ( so != null )
	                        {
	                            SelectedObject = GroupSelection.View;
                                AppendSelectedObject( so );
	                        }
	                    }

                        AppendSelectedObject( clickedObject );
	                }
	                else
	                {
                        // remove object from selection
						RemoveSelectedObject( clickedObject );
	                }
	            }
                
	            base.OnMouseDown(e);
                return;
	        }

            if ( SelectedObject != null )
            {
				// A click inside the group passes to it for a group drag; a click outside clears
				// it and falls through to pick a new object.
				if ( SelectedObject == GroupSelection.View )
				{
					// click object, if in selection, perform group operation
					if ( SelectedObject.IsCoordsInArea( clickPoint, viewDrawParams ) == true )
					{
						SelectedObject.OnMouseDown( e, clickPoint );
						base.OnMouseDown( e );
						return;						
					}
					else
						Deselect();
				}
                else if ( SelectedObject.IsCoordsInArea( clickPoint, viewDrawParams ) == true )
                {
                    // Re-targets to the innermost object under the point so a child gets the
                    // event; if none is reported the selection stays and a frame is started below.
                    BaseObjectView topObject = SelectedObject.GetTopObjectForCoords(clickPoint, viewDrawParams);

                    if (topObject != null)
                    {
                        SelectedObject = topObject;
					    SelectedObject.OnMouseDown( e, clickPoint );
						base.OnMouseDown( e );
		                return;
                    }
                }
                else
                {
                    Deselect();
                }
            }

            if ( SelectedObject == null )
            {
                // With nothing selected, the topmost hit is selected, its model shown in the
                // property grid, and the click passed to the innermost object under the point.
                BaseObjectView hit = GetObjectUnderPoint( clickPoint );
                if ( hit != null )
                {
                    hit.Select();
					SetSelectForPropertyGrid( (DdoModel)hit.Model );

                    SelectedObject = hit.GetTopObjectForCoords( clickPoint, viewDrawParams );
                    SelectedObject.OnMouseDown( e, clickPoint );
                    base.OnMouseDown( e );
                    return;
                }
            }

            // An empty-space click starts a rubber band at the global point, for the right button
            // too, which OnMouseUp uses to open the context menu.
            if ( selectionFrame == null )
                selectionFrame = new SelectionFrame( clickPoint );
			base.OnMouseDown( e );
        }

		private void SetSelectForPropertyGrid( DdoModel o )
		{
			if ( PropGrid != null )
			{
				PropGrid.SelectedObject = o.Properties;
				PropGridLabel.Text = "Свойства элемента " + o.Name + ":";
			}
		}

		private void StopScrollTimer()
		{
			_scrollDirection = ScrollDirection.ENone;
			_scrollTimer.Stop();
		}

        protected override void OnMouseMove(MouseEventArgs e)
        {
           // Only left-button moves drag objects, stretch the frame or autoscroll; other moves
           // stop scrolling.
           if ( e.Button != MouseButtons.Left )
			{
				StopScrollTimer();
                base.OnMouseMove(e);
				return;
			}

			Point locationInLocalClient = new Point(e.X, e.Y);
			// Uses client pixels, since the scroll zones are measured from the panel's own edges.
			_scrollDirection = IsScrollNeeded(locationInLocalClient);
			if (_scrollDirection != ScrollDirection.ENone)
				ActivateScrollTimer();
			else StopScrollTimer();

			Point newLoc = new Point(e.X, e.Y);
            ClickToGlobalCoords(ref newLoc);
			if ( selectionFrame != null )
			{
				selectionFrame.EndPoint = newLoc;
				if ( this.Visible )
					Invalidate();
			}
			else if ( SelectedObject != null )
			{
				SelectedObject.OnMouseMove(e, newLoc);
				if ( this.Visible )
					Invalidate();
			}
            // Grows the canvas on each drag step so an object dragged past the edge extends the
            // scroll range.
            UpdateCanvasSize();

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
			Point clickPoint = new Point(e.X, e.Y);
			ClickToGlobalCoords(ref clickPoint);
            // Stored for every button, so Paste places items where the last click ended.
            _pastePoint = clickPoint;

            if ( selectionFrame != null )
            {
                selectionFrame.EndPoint = clickPoint;
                // Every object the frame contains is added to the group selection; a frame
                // containing none selects nothing.
                selType = SelectionType.EGroup;
                for (int i=0; i < GetObjectsCount(); i++ )
                {
                    BaseObjectView o = GetObject(i);
                    if ( selectionFrame.Contains( o ) == true )      
                        AppendSelectedObject( o );
                }
                selectionFrame = null;
                if ( this.Visible )
                    Invalidate();
                base.OnMouseUp(e);
                // After a right-button frame the context menu opens at the client point.
                if ( e.Button == MouseButtons.Right )
                {
                	Point menuPoint = new Point(e.X, e.Y);
                	ShowContextMenu(menuPoint);
                }
                return;
            }
            if ( SelectedObject != null )
            {
				if ( SelectedObject == GroupSelection.View )
                    GroupSelection.View.OnMouseUp( e, clickPoint );
                else if ( e.Button == MouseButtons.Right  )
                {
                    // A right click goes to the innermost object under the release point, not to
                    // the object that got the mouse down.
                    BaseObjectView topObject = SelectedObject.GetTopObjectForCoords(clickPoint, viewDrawParams);
                    if (topObject != null)
                        topObject.OnMouseUp(e, clickPoint);
				}
                else
					SelectedObject.OnMouseUp( e, clickPoint );
                // Selection climbs back to the top-level object, so the next click starts from it
                // and OnPaint draws it last.
                SelectedObject = SelectedObject.GetTop();
                if ( this.Visible )
                    Invalidate();
            }
	        else if ( e.Button == MouseButtons.Right )
	        {
		            Point menuPoint = new Point(e.X, e.Y);
		            ShowContextMenu(menuPoint);
	        }

            base.OnMouseUp(e);
	    }
 
        
		#region CONTEXT_MENU
        public ContextMenuStrip NewMenu 
        {
        	get
        	{
        		return contextMenu;
        	}
        }

        protected void FillMenuItems()
		{
			ToolStripItem m1 = NewMenu.Items.Add( "Вставить" );
			m1.Click += new EventHandler( this.PasteMenu_Click );
		}

        protected void PasteMenu_Click(object sender, EventArgs e)
        {
       		MonitorUI.MainManager.Paste( _pastePoint );
        }

		public void ShowContextMenu(Point aMenuPos)
		{
			NewMenu.Show( this, aMenuPos );
		}
		#endregion
 
		
		public void UpdateCanvasSize()
		{
			// Uses object positions, not far edges, plus a 200 margin, and never shrinks. Example:
			// an object at X 2900 with a 3000 wide canvas gives max(3100, 3000) = 3100.
			int maxx = 0, maxy = 0;
			for ( int i=0; i < GetObjectsCount(); i++ )
			{
				BaseObjectView v = GetObject(i);
				if ( v.Position.X > maxx )
					maxx = v.Position.X;
				if ( v.Position.Y > maxy )
					maxy = v.Position.Y;
			}
			// Setting CanvasSize updates the scroll range and invalidates.
			this.CanvasSize = new Size( Math.Max( maxx+200, CanvasSize.Width)  , Math.Max( maxy+200, CanvasSize.Height));
		
        }

        protected override void OnPaint(PaintEventArgs e)
        {      
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Copies the current scroll and zoom before any Draw so conversions inside it match
            // the screen.
            viewDrawParams.ScrollExtent = AutoScrollPosition;
            viewDrawParams.ScaleFactor = ScaleFactor;                   
            
			// Unselected objects go first and the selection's top-level element last, so it
			// appears above everything.
			for ( int i=0; i < GetObjectsCount(); i++ )
			{
				BaseObjectView v = GetObject(i);
                if ( v.IsSelected() == false )
				    v.Draw( e, viewDrawParams );
			}
            
            if ( SelectedObject != null )
            {
                SelectedObject.GetTop().Draw( e, viewDrawParams );
            }
            if ( selectionFrame != null )
                    selectionFrame.Draw( e, viewDrawParams );

            base.OnPaint(e);
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            Refresh(); // redraw label position
            base.OnScroll(se);
        }


		protected override void OnKeyUp(KeyEventArgs e)
		{
			if ( e.KeyCode == Keys.Delete )
			{
				// Deletes through the selected view's manager; for a group selection that is the
				// group's manager.
				if ( SelectedObject != null && SelectedObject.Manager != null )
				{
					MonitorUI.MainManager.DeleteObject( SelectedObject.Manager );
					Refresh();
				}
			}
			else if ( e.KeyCode == Keys.ControlKey )
				IsControlPressed = false;
			base.OnKeyUp (e);
		}
	

		protected override void OnLostFocus(EventArgs e)
		{
			IsControlPressed = false; // Ctrl могли отпустить в другом окне
			base.OnLostFocus(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if ( e.KeyCode == Keys.ControlKey )
				IsControlPressed = true;
			base.OnKeyDown (e);
		}

		public void ActivateScrollTimer()
		{
			_scrollTimer.Start();
		}

		public ScrollDirection IsScrollNeeded(Point p)
		{
			ScrollDirection direction = ScrollDirection.ENone;

			// Each axis adds at most one flag, so corners combine two. Example: on a panel 800
			// wide, X 770 exceeds 760 and adds ERight.
			if (p.X < KScrollAreaExtent)
				direction |= ScrollDirection.ELeft;
			else if (p.X > (Size.Width - KScrollAreaExtent))
				direction |= ScrollDirection.ERight;

			if (p.Y < KScrollAreaExtent)
				direction |= ScrollDirection.EUp;
			else if (p.Y > (Size.Height - KScrollAreaExtent))
				direction |= ScrollDirection.EDown;

			return direction;
		}

		private void scrollTimer_Tick(object sender, EventArgs e)
		{
			// With ENone no flag matches below, so after stopping the timer this tick changes
			// nothing.
			if (_scrollDirection == ScrollDirection.ENone)
				_scrollTimer.Stop();

			if ((_scrollDirection & ScrollDirection.ELeft) == ScrollDirection.ELeft)
			{
				// Each step is clamped to 0 at the start and to the bar's Maximum at the end.
				if (HorizontalScroll.Value > KScrollAmount)
					HorizontalScroll.Value -= KScrollAmount;
				else
					HorizontalScroll.Value = 0;
			}
			else if ((_scrollDirection & ScrollDirection.ERight) == ScrollDirection.ERight)
				HorizontalScroll.Value = Math.Min(HorizontalScroll.Value + KScrollAmount, HorizontalScroll.Maximum);

			if ((_scrollDirection & ScrollDirection.EDown) == ScrollDirection.EDown)
				VerticalScroll.Value = Math.Min(VerticalScroll.Value + KScrollAmount, VerticalScroll.Maximum);
			else if ((_scrollDirection & ScrollDirection.EUp) == ScrollDirection.EUp)
			{
				if (VerticalScroll.Value > KScrollAmount)
					VerticalScroll.Value -= KScrollAmount;
				else
					VerticalScroll.Value = 0;
			}
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			String str = drgevent.Data.GetData(DataFormats.Text).ToString();
			Point pt = PointToClient(new Point(drgevent.X, drgevent.Y));
			ClickToGlobalCoords( ref pt );
			// Drop point in global coordinates, exposed as LastUsedPoint.
			lastUsedPoint = pt;
			base.OnDragDrop (drgevent);
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			// Only text payloads, as ObjectsListView sends, are accepted, and only as a copy.
			if ( drgevent.Data.GetDataPresent( DataFormats.Text ) )
				drgevent.Effect = DragDropEffects.Copy;
			else drgevent.Effect = DragDropEffects.None;
			base.OnDragEnter (drgevent);
		}


        public bool IsControlPressed
        {
            get { return _isControlPressed; }
            set { _isControlPressed = value; }
        }

        private bool _isControlPressed = false;
	}


	public class LogicalView : GenericView
	{
		public LogicalView()
		{
			this.viewDrawParams = new DrawParams( ViewType.ELogicalView );
		}
	}

	/// <summary>
	/// Makes a ListView a drag source: pressing the mouse on an item starts a copy drag carrying
	/// its Tag as text, the format GenericView accepts.
	/// </summary>
	public class ObjectsListView
	{
		ListView _list;

		public ObjectsListView( ListView list ) 
    	{
			_list = list;
			_list.MouseDown += new MouseEventHandler( _list_MouseDown );
			Refresh();
		}

		private void _list_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ListViewHitTestInfo info = _list.HitTest( e.X, e.Y );
			if ( info.Item != null )
			{
				_list.DoDragDrop( info.Item.Tag.ToString(), DragDropEffects.Copy );
			}
		}

		public void Refresh()
		{
		}

		public void OnDdoManagerDropSuccess( DdoManager selected )
		{
			Refresh();
		}
	}
}
