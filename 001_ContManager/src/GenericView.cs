/*
 * A scrollable, double-buffered panel that draws the objects listed by ConfiguratorUI.MainManager
 * and turns mouse, keyboard and drag-drop input into selecting, moving, creating, pasting and
 * deleting them. Every mouse position is converted to canvas coordinates by ClickToGlobalCoords
 * before any hit test. The current selection lives in selectedObject: either one top-level view, a
 * child view for the span of a click, or groupManager's View when objects are gathered by
 * Ctrl-clicks or by a selectionFrame dragged over empty space. While the left button is held near
 * an edge, scrollTimer scrolls in steps, and UpdateCanvasSize grows the canvas beyond the furthest
 * object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
public class GenericView: Panel
{
    /// <summary>
    /// Edge auto-scroll tuning: the timer ticks every 20 ms, each tick moves a scroll bar by 25
    /// units, and the pointer must be within 40 pixels of a side.
    /// </summary>
    public const int KScrollTimerInterval = 20;
    public const int KScrollAmount = 25;
    public const int KScrollAreaExtent = 40;

    /// <summary>
    /// Canvas point of the last mouse up; the paste menu item pastes there.
    /// </summary>
    private Point _pastePoint;

    protected DrawParams viewDrawParams = new DrawParams(ViewType.ELogicalView);
    protected bool           drawingSelectionFrame = false;
    /// <summary>
    /// Holds the members of a multiple selection; while it is in use, selectedObject equals its
    /// View.
    /// </summary>
    protected GroupObjectManager    groupManager = GroupObjectManager.Create(new Point(0, 0));
    /// <summary>
    /// Non-null only from a mouse down on empty space to the next mouse up; while set, mouse moves
    /// stretch the frame instead of moving objects.
    /// </summary>
    protected SelectionFrame selectionFrame = null;
    protected SelectionType  selType = SelectionType.ESingle;
    protected BaseObjectView     selectedObject = null;
    protected float          scaleFactor = 1.0f;
    /// <summary>
    /// Unscaled canvas size; UpdateScrollRange multiplies it by scaleFactor to get the scrollable
    /// area.
    /// </summary>
    protected Size           canvasSize = new Size(3000, 3000);
    protected Point          lastUsedPoint = new Point(0, 0);
    protected PropertyGrid   propertyGrid = null;
    protected Label          propGridLabel = null;
    protected ContextMenuStrip contextMenu = new ContextMenuStrip();
    private Timer scrollTimer = new Timer();
    private ScrollDirection _scrollDirection = ScrollDirection.ENone;
    /// <summary>
    /// Kept from this panel's own key events, so it is cleared on key up and on focus loss.
    /// </summary>
    private bool _isControlPressed = false;

    /// <summary>
    /// AllowDrop lets OnDragEnter and OnDragDrop receive drops; the timer is only hooked up here
    /// and is started later by ActivateScrollTimer.
    /// </summary>
    public GenericView()
	{
        AllowDrop = true;
		SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		SetStyle(ControlStyles.AllPaintingInWmPaint,  true);
		AutoScroll = true;
        FillMenuItems();

        scrollTimer.Tick += new System.EventHandler(scrollTimer_Tick);
        scrollTimer.Interval = KScrollTimerInterval;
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
    	// The scroll range and the drawing both depend on the scale, so both are refreshed on
    	// every change.
    	set {
            scaleFactor = value;
    	    UpdateScrollRange();
    	    this.Invalidate();
    	    }
    }

    public Size CanvasSize
    {
        get{ return canvasSize; }
        set{ canvasSize = value;
            UpdateScrollRange();
            this.Invalidate(); }
    }

    public Point LastUsedPoint
    {
        get{ return lastUsedPoint; }
    }
    /// <summary>
    /// Example: a 3000×3000 canvas at scale 0.5 gives a scrollable area of 1500×1500.
    /// </summary>
    protected void UpdateScrollRange()
    {
    	AutoScrollMinSize = new Size( (int)(canvasSize.Width * ScaleFactor), (int)(canvasSize.Height * ScaleFactor) );
    }

    /// <summary>
    /// AutoScrollPosition is zero or negative once scrolled, so subtracting it adds the offset.
    /// Example: click (100,50), scale 2, AutoScrollPosition (-200,-40) gives (250,65).
    /// </summary>
    protected void ClickToGlobalCoords(ref Point p)
    {
    	p.X = (int)(p.X / ScaleFactor - this.AutoScrollPosition.X);
    	p.Y = (int)(p.Y / ScaleFactor - this.AutoScrollPosition.Y);
    }

    /// <summary>
    /// For a group the group is emptied as well as deselected; for a single object its top-level
    /// owner is deselected. The panel is repainted even when nothing was selected.
    /// </summary>
    public void Deselect()
    {
    	if( SelectedObject != null )
        {
            DeselectPropertyGrid();

            if( SelectedObject == GroupSelection.View)
            {
                GroupSelection.View.Deselect();
                GroupSelection.RemoveAllObjects();
            }
            else
                SelectedObject.GetTop().Deselect();

            SelectedObject = null;
        }

        this.Invalidate();
    }

    /// <summary>
    /// Expects PropGrid and PropGridLabel to have been assigned; the caption returns to its form
    /// without an object name.
    /// </summary>
    void DeselectPropertyGrid()
    {
        PropGrid.SelectedObject = null;
        PropGridLabel.Text = "Свойства элемента:";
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

    /// <summary>
    /// Only top-level objects join; child views are ignored. Afterwards the selection is the group
    /// view, even with a single member.
    /// </summary>
    public void AppendSelectedObject(BaseObjectView o)
    { 
        if( !o.IsTop() ) 
            return;

    	GroupSelection.AddObject( o.Manager );
    	o.Select();

        SelectedObject = GroupSelection.View;
    }

    /// <summary>
    /// Removing the last member falls back to a full Deselect, which also clears the property grid.
    /// </summary>
    public void RemoveSelectedObject(BaseObjectView o)
    {
        if( !o.IsTop() ) 
            return;

        GroupSelection.RemoveObject( o.Manager);
        o.Deselect();

        if(GroupSelection.Components.Count == 0)
        {
            Deselect();
        }
    }

    /// <summary>
    /// Returns 0 before MainManager exists, so the loops over objects run zero times; GetObject has
    /// no such check and is only called with indexes below this count.
    /// </summary>
    public virtual int GetObjectsCount()
    {
        if (ConfiguratorUI.MainManager == null)
            return 0;
        else
            return ConfiguratorUI.MainManager.GetObjectsCount();
    }

    public virtual BaseObjectView GetObject(int i)
    {
        return ConfiguratorUI.MainManager.GetObject(i).View;
    }

    /// <summary>
    /// Expects a canvas point. Searching from the last index down returns the object OnPaint drew
    /// last among those hit, i.e. the one on top.
    /// </summary>
    public BaseObjectView GetObjectUnderPoint(Point preparedPoint)
    {
    	for(int i=GetObjectsCount()-1; i >=0; i--)
    		if( GetObject(i).IsCoordsInArea( preparedPoint, viewDrawParams ) )
    			return GetObject(i);

    	return null;
    }

    /// <summary>
    /// Only a left double-click inside the current selection is passed on, and only to its
    /// innermost object under the point; base runs exactly once on every path.
    /// </summary>
    protected override void	OnMouseDoubleClick(MouseEventArgs e)
    {
        Point p = new Point(e.X, e.Y);
		ClickToGlobalCoords( ref p );

		if( SelectedObject != null && e.Button == MouseButtons.Left )
		{ 
      	    if( SelectedObject.IsCoordsInArea( p, viewDrawParams ) )
	       	{
	       	    BaseObjectView insideObj = SelectedObject.GetTopObjectForCoords( p, viewDrawParams );

	       	    if (insideObj != null )
                {
                    insideObj.OnMouseDoubleClick(e, p);
                    base.OnMouseDoubleClick(e);
                    return;
                }
            }
        }

        base.OnMouseDoubleClick(e);
    }

    /// <summary>
    /// Order of cases: a Ctrl-click toggles group membership; otherwise a click inside the current
    /// selection is passed to it, a click outside clears it, and with nothing selected the object
    /// under the point is selected or a selection frame is started.
    /// </summary>
    protected override void	OnMouseDown(MouseEventArgs e)
    {
	    // Taking focus lets this panel receive the Ctrl and Delete key events that drive selection
	    // and deletion.
	    Focus();
	  
	    Point p = new Point(e.X, e.Y);
	  
	    ClickToGlobalCoords(ref p);
        BaseObjectView obj;
        // если нажата клавиша Ctrl
        if (_isControlPressed == true)
        {
            // проверка, что элемент под которым был нажат мышью
            obj = GetObjectUnderPoint( p );
            if ( obj != null )
            {
                // если элемент еще не  выбран
                if (obj.IsSelected() == false)
                {
                    // A single object selected before the Ctrl-click is first moved into the group
                    // so it stays selected.
                    if (SelectedObject != GroupSelection.View)
                    {
                        BaseObjectView tmp = SelectedObject;
                        if (tmp != null)
                        {
                            SelectedObject = GroupSelection.View;
                            // то добавляем его в список выбранных
                            AppendSelectedObject(tmp);
                        }
                    }
                    //добавляем его в список выбранных
                    AppendSelectedObject(obj);
                }
                else// если был выделен, то его снимаем
                {
                    RemoveSelectedObject(obj);
                }
            }
            // Ctrl-clicks never start a frame and are never passed to an object.
            base.OnMouseDown(e);
            return;
        }

        if( SelectedObject != null )
        {

            if( SelectedObject == GroupSelection.View)
            {
                if( SelectedObject.IsCoordsInArea( p, viewDrawParams ) )
                {
                    SelectedObject.OnMouseDown(e, p);
                    base.OnMouseDown(e);
                    return;
                }
                else
                {
                    Deselect();
                }
            }
        else
            {

                if( SelectedObject.IsCoordsInArea( p, viewDrawParams ) )
                {
                
                    BaseObjectView insideObj = SelectedObject.GetTopObjectForCoords( p, viewDrawParams );

                    if (insideObj != null)
                    {
                        // The selection narrows to the child under the point; OnMouseUp sets it
                        // back to its top-level owner.
                        SelectedObject = insideObj;
                        insideObj.OnMouseDown(e, p);
                        base.OnMouseDown(e);
                        return;
                    }
                }
                else
                {
                    Deselect();
                }
	        }
        }

        // Also reached right after a Deselect above, so a click outside the old selection can
        // select another object in the same press.
        if( SelectedObject == null )
       		{
                obj = GetObjectUnderPoint( p );

			    if( obj != null )
			    {
				    obj.Select();
                    SetSelectForPropertyGrid( obj );
                    SelectedObject = obj.GetTopObjectForCoords(p, viewDrawParams);
                    SelectedObject.OnMouseDown(e, p);
                    base.OnMouseDown(e);
                    return;
            }
            }

            // drag area modification
            if( selectionFrame == null )
            {
                // Reached only when no object lies under the point; a frame left over from an
                // earlier press is kept.
                selectionFrame = new SelectionFrame(p);
            }

        base.OnMouseDown(e);
    }

    /// <summary>
    /// Shows the model's Properties object in the grid and puts the manager's Name into the
    /// caption; virtual so derived views can show something else.
    /// </summary>
    protected virtual void SetSelectForPropertyGrid( BaseObjectView o )
    {
        PropGrid.SelectedObject = o.Model.Properties;
        PropGridLabel.Text = "Свойства элемента " + o.Manager.Name + ":"; 
    }

    /// <summary>
    /// Reloads the grid's displayed values after the selected object changed elsewhere; does
    /// nothing without a selection.
    /// </summary>
    public void CurViewPropsChanged()
    {
    	if( SelectedObject != null )
    	{
            PropGrid.Refresh();
        }
    }

	protected override void	OnMouseMove(MouseEventArgs e)
	{
        // Without the left button, movement only stops auto-scroll.
        if ( e.Button != MouseButtons.Left )
        {
            StopScrollTimer();
            base.OnMouseMove(e);
            return;
        }

    	Point p = new Point(e.X, e.Y);

        // The edge test uses client coordinates, before conversion, because IsScrollNeeded
        // compares against the control's size.
        _scrollDirection = IsScrollNeeded(p);
        if (_scrollDirection != ScrollDirection.ENone)
        {
            ActivateScrollTimer();
        }
        else
        {
            StopScrollTimer();
        }

        this.ClickToGlobalCoords( ref p );

        // modify selection frame
        if( selectionFrame != null )
        {
            selectionFrame.EndPoint = p;            
            
            if(this.Visible) this.Invalidate();
        }
        // move selected object
        else if( SelectedObject != null )
        {
            SelectedObject.OnMouseMove(e, p);

            if(this.Visible) this.Invalidate();
        }

        // Called on every left-button move, so dragging an object outward grows the canvas as it
        // goes.
        UpdateCanvasSize();

        base.OnMouseMove(e);
    }

    /// <summary>
    /// Selects the manager's view on its own and scrolls so it sits near the middle of the panel; a
    /// manager whose view is not in the list is ignored.
    /// </summary>
    public void NavigateTo( BaseObjectManager devToSee )
    {
        if( devToSee == null )
            return;

        for (int i = 0; i < GetObjectsCount(); i++ )
        {
            if( GetObject(i) == devToSee.View )
            {
                // deselect
                Deselect();

                AppendSelectedObject( devToSee.View );
                SetSelectForPropertyGrid( devToSee.View );

                // Example: X 100 on a 600-pixel-wide panel gives -200, clamped to 0.
                int xc   = devToSee.View.Position.X - this.Size.Width/2;
                    xc   = (xc < 0) ? 0 : xc;
                    xc   = (xc > CanvasSize.Width ) ? CanvasSize.Width - 1 : xc;

                int yc   = devToSee.View.Position.Y - this.Size.Height/2;
                    yc   = (yc < 0) ? 0 : yc;
                    yc   = (yc > CanvasSize.Height ) ? CanvasSize.Height - 1 : yc;

                this.HorizontalScroll.Value = xc;
                this.VerticalScroll.Value = yc;
            }
        }

        
    }

	/// <summary>
	/// The mouse-up point is kept for Paste before either branch runs.
	/// </summary>
	protected override void	OnMouseUp(MouseEventArgs e)
	{
        Point p = new Point(e.X, e.Y);
		this.ClickToGlobalCoords(ref p);
        _pastePoint = p;
        // finishing selecting with selection frame
        if( selectionFrame != null )
        {            
            selectionFrame.EndPoint = p;
            selType = SelectionType.EGroup;

            // Every object inside the frame is added; AppendSelectedObject skips non-top-level
            // ones, and any hit makes the group the selection.
            for( int i=0; i < GetObjectsCount(); i++)
            {
                BaseObjectView o = GetObject(i);
                if( selectionFrame.ContainsView(o))
                {
                    AppendSelectedObject(o);
                }
            }

            // there is no needs to store canvasframe selection as complex selection
            // We need array only for complex movements

            selectionFrame = null;
		
            if(this.Visible) this.Invalidate();
            
            base.OnMouseUp(e);
            
            // The menu is shown in client coordinates, which ShowContextMenu expects.
            if (e.Button == MouseButtons.Right)
            {
                ShowContextMenu(new Point(e.X, e.Y));
            }
        }
        else // Dirty realization, while we have problem with selection and mouse up events for selected object (like connector)
        {
        // deselect transient object. Transient connectors need the most recent component updates.
        if( SelectedObject != null )
        {
            if( SelectedObject == GroupSelection.View )
            {
                GroupSelection.View.OnMouseUp(e, p);
            }
            else if(e.Button == MouseButtons.Right)
            {
                // A right click goes to the innermost object under the pointer, not to the
                // selected child.
                BaseObjectView insideObj = SelectedObject.GetTopObjectForCoords( p, viewDrawParams );
                if(insideObj != null)
                    insideObj.OnMouseUp(e, p);
            }
            else
                SelectedObject.OnMouseUp(e, p);

            // Undoes the narrowing made in OnMouseDown, so the next press starts from the
            // top-level object.
            SelectedObject = SelectedObject.GetTop();

            if(this.Visible) this.Invalidate();
        }
            else
            {
                if (e.Button == MouseButtons.Right)
                    {
                        ShowContextMenu(new Point(e.X, e.Y));
                    }
            }
            base.OnMouseUp(e);
        }
    }

    public ContextMenuStrip NewMenu
    {
        get { return contextMenu; }
    }

    protected void FillMenuItems()
    {
        // The item's handler pastes at _pastePoint, the mouse-up point where the menu was opened.
        ToolStripItem pasteItem = NewMenu.Items.Add("Вставить");
        pasteItem.Click += new EventHandler(PasteMenu_Click);
    }

    protected void PasteMenu_Click(object sender, EventArgs e)
    {        
            ConfiguratorUI.MainManager.Paste(_pastePoint);
    }

    public void ShowContextMenu( Point aMenuPos )
    {
        NewMenu.Show(this, aMenuPos);
    }

    /// <summary>
    /// Clearing the direction as well makes a late tick scroll nothing.
    /// </summary>
    private void StopScrollTimer()
    {
        _scrollDirection = ScrollDirection.ENone;
        scrollTimer.Stop();
    }

    /// <summary>
    /// Left wins over right and down over up, though IsScrollNeeded sets at most one of each pair.
    /// Scrolling left or up clamps at 0: a value of 10 becomes 0, not -15.
    /// </summary>
    private void scrollTimer_Tick(Object sender, EventArgs e)
    {
        if (_scrollDirection == ScrollDirection.ENone)
            scrollTimer.Stop();

        if ((_scrollDirection & ScrollDirection.ELeft) == ScrollDirection.ELeft)
            {
                if (this.HorizontalScroll.Value > KScrollAmount)
                    this.HorizontalScroll.Value -= KScrollAmount;
                else
                    this.HorizontalScroll.Value = 0;
            }
        else if ((_scrollDirection & ScrollDirection.ERight) == ScrollDirection.ERight)
            {
                this.HorizontalScroll.Value = Math.Min(this.HorizontalScroll.Value + KScrollAmount, this.HorizontalScroll.Maximum);
            }
            
            if ((_scrollDirection & ScrollDirection.EDown) == ScrollDirection.EDown)
            {
                this.VerticalScroll.Value = Math.Min(this.VerticalScroll.Value + KScrollAmount, this.VerticalScroll.Maximum);
            }
            else if ((_scrollDirection & ScrollDirection.EUp) == ScrollDirection.EUp)
            {
                if (this.VerticalScroll.Value > KScrollAmount)
                    this.VerticalScroll.Value -= KScrollAmount;
                else 
                    this.VerticalScroll.Value = 0;
            }
    }

    public void ActivateScrollTimer()
    {
        scrollTimer.Start();
    }
    /// <summary>
    /// Returns a flag combination; example: point (10,5) gives ELeft | EUp, and a point away from
    /// all edges gives ENone.
    /// </summary>
    public ScrollDirection IsScrollNeeded(Point p)
    {
        ScrollDirection d = ScrollDirection.ENone;
        if( p.X < KScrollAreaExtent)
        {
            d |= ScrollDirection.ELeft;
        }
        else if ( p.X > (this.Size.Width - KScrollAreaExtent))
        {
                d |= ScrollDirection.ERight;
        }
        if ( p.Y < KScrollAreaExtent)
        {
            d |= ScrollDirection.EUp;
        }
        else if ( p.Y > (this.Size.Height - KScrollAreaExtent))
        {
            d |= ScrollDirection.EDown;
        }

        return d;
    }

    /// <summary>
    /// The dragged text is the name passed to Library.CreateNewObject; the drop position arrives in
    /// screen coordinates and is taken to client, then canvas coordinates.
    /// </summary>
    protected override void OnDragDrop(DragEventArgs drgevent)
    {
        // get data
        string name = drgevent.Data.GetData(DataFormats.Text).ToString();
        Point pos = this.PointToClient(new Point(drgevent.X, drgevent.Y));
        ClickToGlobalCoords( ref pos );

        lastUsedPoint = pos;
        ConfiguratorUI.Library.CreateNewObject( name, pos );
     
        base.OnDragDrop(drgevent);
     }

    /// <summary>
    /// Only text data is accepted, as a copy; anything else is refused, so OnDragDrop only sees
    /// text.
    /// </summary>
    protected override void OnDragEnter(DragEventArgs drgevent)
 	 {
        if (drgevent.Data.GetDataPresent(DataFormats.Text))
        	drgevent.Effect = DragDropEffects.Copy;
        else
        	drgevent.Effect = DragDropEffects.None;
        
        base.OnDragEnter(drgevent);
 	 } 

    /// <summary>
    /// viewDrawParams carries the current scroll offset and scale to every object's Draw.
    /// Unselected objects are drawn in index order, the selection's top-level owner after them so
    /// it appears above the rest, and the frame last.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
	{
	    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
	    viewDrawParams.ScrollExtent = AutoScrollPosition;
	    viewDrawParams.ScaleFactor = ScaleFactor;

        for( int i=0; i < GetObjectsCount(); i++)
        {
            BaseObjectView o = GetObject(i);

            if( !o.IsSelected()  )
                o.Draw( e, viewDrawParams);
        }

        if( SelectedObject != null )
        {
            SelectedObject.GetTop().Draw( e, viewDrawParams);
        }

        if(selectionFrame != null)
            selectionFrame.Draw(e, viewDrawParams);
        base.OnPaint(e);
    }

    /// <summary>
    /// Drawing depends on AutoScrollPosition, so the panel is repainted at once during scrolling.
    /// </summary>
    protected override void OnScroll(ScrollEventArgs se)
    {
        this.Refresh();
        base.OnScroll(se);
    }

    /// <summary>
    /// The canvas only grows, to 200 units beyond the furthest object position. Example: an object
    /// at (3100,500) on a 3000×3000 canvas gives 3300×3000.
    /// </summary>
    public void UpdateCanvasSize()
    {
        int maxX = 0,
            maxY = 0;

        for ( int i = 0; i < GetObjectsCount(); i++ )
        {
            BaseObjectView ob = GetObject(i);
            if ( ob.Position.X > maxX )
                maxX = ob.Position.X;
            if ( ob.Position.Y > maxY )
                maxY = ob.Position.Y;
        }

        CanvasSize = new Size( Math.Max( maxX + 200, CanvasSize.Width ), Math.Max( maxY + 200, CanvasSize.Height ) );        
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
        {
            if( SelectedObject != null && SelectedObject.Manager != null )
            {
                // Deletion works through the selection's manager; a selection without a manager is
                // ignored.
                ConfiguratorUI.MainManager.DeleteObject(SelectedObject.Manager);
                this.Refresh();
            }
        }
        else if (e.KeyCode == Keys.ControlKey)
        {
            _isControlPressed = false;
        }
        base.OnKeyUp(e);
    }
    protected override void OnLostFocus(EventArgs e)
    {
        _isControlPressed = false; // Ctrl могли отпустить в другом окне
        base.OnLostFocus(e);
    }
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyCode == Keys.ControlKey)
        {
            _isControlPressed = true;
        }
        base.OnKeyDown(e);
    }
}
}
