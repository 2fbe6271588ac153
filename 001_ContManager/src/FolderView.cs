/*
 * Lays out, draws and hit-tests a collapsible folder on the diagram that stacks child port views
 * and nested folders, all pointing the folder's direction, under a titled header. Every change
 * that affects geometry goes through LayoutChildrenPorts: adding or removing children, a change in
 * a child's size or visibility, a header resize, or a state toggle. That method recomputes child
 * positions and the folder's own Size. Draw, GetTopObjectForCoords, IsCoordsInArea and Bounds then
 * read that Size, the title height and the Full/Minimized state. When InitFolderView creates a
 * header PortView it sits at child index 0, and the measuring, stacking and drawing loops start
 * after it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public abstract class FolderView:BaseObjectView
    {
        /// <summary>
        /// Minimum height of the title band; a taller header port view raises it in
        /// LayoutChildrenPorts.
        /// </summary>
        private const int KFolderDefaultTitleHeight=16;

        /// <summary>
        /// Point size of the Tahoma font used both to measure and to draw the folder name.
        /// </summary>
        private const int KFolderTextHeight=8;

        /// <summary>
        /// Extra width the folder has beyond its widest child. Right-pointing folders also shift
        /// their children right by this amount, and ModifyWidth subtracts it before passing a width
        /// to children.
        /// </summary>
        private const int KFolderWidthExt = 4;
        /// <summary>
        /// Size of the cut corner on the header outline and of the corner mark on the footer.
        /// </summary>
        protected const int KCornerDimen = 4;
        /// <summary>
        /// Keeps the header outline one pixel above the bottom of the title band.
        /// </summary>
        protected const int KMinBottmHeight = 1;

        public event StateChangedDelegate StateChanged;

        public delegate void StateChangedDelegate(FolderState newState);


        protected PortView header = null;
        /// <summary>
        /// When true, no header or footer is drawn and no title band is reserved, so children start
        /// right at Position.
        /// </summary>
        protected bool minimalMode = false;
        protected LinkDirection pointDirection = LinkDirection.ELeft;
        protected FolderState state = FolderState.EFull;
        /// <summary>
        /// Current title band height, recomputed on each layout and used for drawing and
        /// hit-testing the title.
        /// </summary>
        private int _folderHeaderHeight=KFolderDefaultTitleHeight;
        /// <summary>
        /// Index of the first real child: 1 when a header occupies index 0, otherwise 0.
        /// </summary>
        private int _portsStartIdx = 0;
        private Port _channel;

        /// <summary>
        /// Wires the channel's visibility event to a relayout. This overload creates no header and
        /// leaves minimal mode off.
        /// </summary>
        public FolderView(LinkDirection direction, Port c)
        {
            Channel = c;
            Channel.VisibilityChanged += new Port.VisibilityChangedDelegate(_ch_VisibilityChanged);
            pointDirection = direction;
            imp = new ComponentComposite<BaseObjectView>(this);
            LayoutChildrenPorts();
        }

        private void _ch_VisibilityChanged(bool newVis)
        {
            OnPortVisibilityChanged(newVis);
        }

        /// <summary>
        /// Virtual so subclasses can keep a typed channel. The constructors assign it through this
        /// setter, so a subclass override receives the value.
        /// </summary>
        public virtual Port Channel
        {
            get
            {
                return _channel;
            }

            protected set
            {
                _channel = value;
            }
        }

        public FolderView(LinkDirection direction, Port c, bool alwaysMinimal)
        {
            InitFolderView(direction, c, alwaysMinimal);
        }

        public FolderView(InputPort ic)
        {
            InitFolderView(LinkDirection.ELeft, ic,false);
        }

        public FolderView(OutputPort oc)
        {
            InitFolderView(LinkDirection.ERight, oc,false);
        }

        /// <summary>
        /// Layout runs before the header exists, so that first pass uses the default title height.
        /// The header is then added at index 0 and the start index set to 1 so later layouts skip
        /// it. Its SizeChanged event re-runs layout, so a taller header pushes the children down.
        /// </summary>
        private void InitFolderView(LinkDirection direction, Port c, bool alwaysMinimal)
        {
            Channel = c;
            Channel.VisibilityChanged += new Port.VisibilityChangedDelegate(_ch_VisibilityChanged);
            minimalMode = alwaysMinimal;
            pointDirection = direction;
            imp = new ComponentComposite<BaseObjectView>(this);
            if (!alwaysMinimal)
            {
                LayoutChildrenPorts();
                header = new PortView(pointDirection, "", true);
                header.MoveTo(Position);
                header.SizeChanged += new RectSizeChanged(header_SizeChanged);
                Add(header);
                _portsStartIdx = 1;
            }
        }

        private void header_SizeChanged(BaseObjectView view, System.Drawing.Size newSize)
        {
            LayoutChildrenPorts();
        }

        /// <summary>
        /// Visibility lives on the channel: the getter reads only Channel.Visible, while the setter
        /// updates both the channel and the base view.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return Channel.Visible;
            }
            set
            {
                Channel.Visible = value;
                base.Visible = value;
            }
        }

        public LinkDirection PointDirection
        {
            get
            {
                return pointDirection;
            }
        }

        public FolderState State
        {
            get
            {
                return state;
            }
            set
            {
                // Assigning the current value does nothing. A real change relays out, and in
                // Minimized the folder collapses to its title band.
                if (value != state)
                {
                    state = value;
                    LayoutChildrenPorts();
                }
            }
        }
        
        public string Name
        {
            get
            {
                return Channel.Name;
            }
            set
            {
                Channel.Name = value;
            }
        }       
        
        public virtual void AddPort(PortView view)
        {
            // Views pointing another way are silently ignored. The child is first moved to the
            // folder origin, then placed by the layout, and its size and visibility events keep
            // the layout current.
            if (view.PointDirection != PointDirection) return;
            view.SizeChanged+=new RectSizeChanged(OnPortSizeChanged);
            view.VisibilityChanged += new BaseObjectView.VisibilityChangedDelegate(OnPortVisibilityChanged);
            view.MoveTo(Position);
            Add(view);
            LayoutChildrenPorts();
        }

        public virtual void AddFolder(FolderView view)
        {
            // Same as AddPort, with one addition: the folder also relays out whenever the nested
            // folder reports a state change.
            if (view.PointDirection != PointDirection) return;
            view.SizeChanged += new RectSizeChanged(OnPortSizeChanged);
            view.VisibilityChanged += new BaseObjectView.VisibilityChangedDelegate(OnPortVisibilityChanged);
            view.StateChanged += new StateChangedDelegate(FolderStateChanged);
            view.MoveTo(Position);
            Add(view);
            LayoutChildrenPorts();
        }

        public virtual int GetPortsCount()
        {
            // Counts every child, including the header when one exists.
            return this.Count;
        }
        
        public virtual bool RemovePort(int index)
        {
            // The index is a raw child index, so 0 is the header when one exists; the method
            // always reports success.
            RemoveAt(index);
            LayoutChildrenPorts();
            return true;
        }

        protected void OnPortVisibilityChanged(bool newVis)
        {
            LayoutChildrenPorts();
        }

        protected void OnPortSizeChanged(BaseObjectView v, Size sz)
        {
            LayoutChildrenPorts();
        }

        private void FolderStateChanged(FolderState newState)
        {
            LayoutChildrenPorts();
        }

        public  override void ModifyWidth(int w)
        {
            base.ModifyWidth(w);
            // Children get the width minus the side extension, matching the layout where the
            // folder is the common child width plus KFolderWidthExt. The header is included in
            // this loop.
            w-=KFolderWidthExt;
            for (int i = 0; i < Count; i++)
            {
                this[i].ModifyWidth(w);
            }
        }

        //managing children inner ports
        protected void LayoutChildrenPorts()
        {
            // Measures the folder name with a Graphics obtained from the main view's window
            // handle, so the main view must already exist whenever a folder lays out.
            IntPtr wnd = ConfiguratorUI.MainView.Handle;
            Graphics gr = Graphics.FromHwnd(wnd);
            Font ft = new Font("Tahoma", KFolderTextHeight);
            Size sz = gr.MeasureString(Name, ft).ToSize();
            gr.Dispose();
            ft.Dispose();
            // The width starts at the name width and grows to the widest visible child after the
            // header; hidden children do not count.
            int maxSize = sz.Width;
            
            int i=_portsStartIdx;
            while (i<Count)
            {
                if (!this[i].Visible) { i++; continue; }
                if (maxSize < this[i].Size.Width)
                    maxSize = this[i].Size.Width;
                i++;
            }
            if (header != null)
            {
                // The header is pinned at the folder origin, shifted right by KFolderWidthExt for
                // right-pointing folders so it lines up with the children.
                header.MoveTo(new Point(Position.X + (PointDirection == LinkDirection.ERight ? KFolderWidthExt : 0), Position.Y));
            }
            _folderHeaderHeight = ( header!=null )?Math.Max(KFolderDefaultTitleHeight, header.Size.Height): KFolderDefaultTitleHeight;
            Point curPos = Position;
            // Example: a 16-pixel title, visible children 16 and 20 tall, a name 50 wide and a
            // widest child 70 wide give Size 74 x 52 when Full and 74 x 16 when Minimized. In
            // minimal mode no title band is added, so a Minimized folder has zero height.
            if (!minimalMode)
            {
                curPos.Offset(0, _folderHeaderHeight);
            }
            if (State == FolderState.EFull)
            {
                if (LinkDirection.ERight == PointDirection)
                {
                    curPos.Offset(KFolderWidthExt, 0);
                }
                for (i = _portsStartIdx; i < Count; i++)
                {
                    // Every child, hidden ones too, is set to the common width, but only visible
                    // ones take vertical space.
                    this[i].ModifyWidth(maxSize);
                    if (this[i].Visible)
                    {
                        this[i].MoveTo(curPos);
                        curPos.Offset(0, this[i].Size.Height);
                    }
                }
            }
            // The height is how far the cursor moved below Position, so it covers the title band
            // plus the stacked children.
            Size = new Size(maxSize + KFolderWidthExt, curPos.Y - Position.Y);
        }

        //drawing
        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            // Nothing is drawn while the channel is hidden. Children are drawn only in Full state,
            // and the header last so it paints over the title frame.
            if (!Visible) return;
            if (!minimalMode)
            {
                DrawHeader(e, aDrawingParams);
                DrawFooter(e, aDrawingParams);
            }
            if (State == FolderState.EFull)
            {
                for (int i = _portsStartIdx; i < Count; i++)
                {
                    if (this[i].Visible)
                        this[i].Draw(e, aDrawingParams);
                }
            }
            if ( header!=null )
                header.Draw(e, aDrawingParams);
        }

        /// <summary>
        /// Outlines the title band as a five-point polygon whose cut corner lies at the bottom, on
        /// the side opposite the pointing direction. For ELeft with a 16-pixel band the corners run
        /// (X,Y), (X+W,Y), (X+W,Y+11), (X+W-4,Y+15), (X,Y+15). The points are converted to drawing
        /// coordinates first.
        /// </summary>
        private void DrawHeader(PaintEventArgs e, DrawParams aDrawingParams)
        {
            Pen drawingPen = Pens.Black;
            Point[] frameBoundPoints = new Point[5];
            frameBoundPoints[0] = new Point(Position.X, Position.Y);
            frameBoundPoints[1] = new Point(Position.X + Size.Width, Position.Y);
            if (PointDirection == LinkDirection.ELeft)
            {
                frameBoundPoints[2] = new Point(Position.X + Size.Width, Position.Y + _folderHeaderHeight - KCornerDimen - KMinBottmHeight);
                frameBoundPoints[3] = new Point(Position.X + Size.Width - KCornerDimen, Position.Y + _folderHeaderHeight - KMinBottmHeight);
                frameBoundPoints[4] = new Point(Position.X, Position.Y + _folderHeaderHeight - KMinBottmHeight);
            }
            else
            {
                frameBoundPoints[2] = new Point(Position.X + Size.Width, Position.Y + _folderHeaderHeight - KMinBottmHeight);
                frameBoundPoints[3] = new Point(Position.X + KCornerDimen, Position.Y + _folderHeaderHeight - KMinBottmHeight);
                frameBoundPoints[4] = new Point(Position.X, Position.Y + _folderHeaderHeight - KCornerDimen - KMinBottmHeight);
            }
            for (int i = 0; i < frameBoundPoints.Length; i++)
            {
                aDrawingParams.GlobalPointToDrawPoint(ref frameBoundPoints[i]);
            }
            e.Graphics.DrawPolygon(drawingPen, frameBoundPoints);

           
            // The name is drawn vertically centred in the band with a fixed 8-point Tahoma.
            Font titleFont = new Font("Tahoma", KFolderTextHeight);
            Rectangle titleBounds = new Rectangle(Position.X, Position.Y, Size.Width, _folderHeaderHeight);
            StringFormat stringFormat = new StringFormat();
            stringFormat.LineAlignment = StringAlignment.Center;
            aDrawingParams.GlobalRectToDrawRect(ref titleBounds);
            e.Graphics.DrawString(Name, titleFont, Brushes.Black, titleBounds, stringFormat);
            titleFont.Dispose();
            stringFormat.Dispose();

        }

        /// <summary>
        /// Draws the bottom edge plus a small triangular corner mark on the same side as the
        /// header's cut corner. The line runs along the bottom, up KCornerDimen pixels at the edge,
        /// then diagonally back to the bottom.
        /// </summary>
        protected void DrawFooter(PaintEventArgs e, DrawParams aDrawingParams)
        {
            Pen drawingPen = Pens.Black;
            Point[] frameBoundPoints = new Point[4];

            if (PointDirection == LinkDirection.ELeft)
            {
                frameBoundPoints[0] = new Point(Position.X, Position.Y + Size.Height);
                frameBoundPoints[1] = new Point(Position.X + Size.Width, Position.Y + Size.Height);
                frameBoundPoints[2] = new Point(Position.X + Size.Width, Position.Y + Size.Height - KCornerDimen);
                frameBoundPoints[3] = new Point(Position.X + Size.Width - KCornerDimen, Position.Y + Size.Height);
            }
            else
            {
                frameBoundPoints[0] = new Point(Position.X + Size.Width, Position.Y + Size.Height);
                frameBoundPoints[1] = new Point(Position.X, Position.Y + Size.Height);
                frameBoundPoints[2] = new Point(Position.X, Position.Y + Size.Height - KCornerDimen);
                frameBoundPoints[3] = new Point(Position.X + KCornerDimen, Position.Y + Size.Height);
            }
            for (int i = 0; i < frameBoundPoints.Length; i++)
            {
                aDrawingParams.GlobalPointToDrawPoint(ref frameBoundPoints[i]);
            }
            e.Graphics.DrawLines(drawingPen, frameBoundPoints);

        }


        //managing mouse
        public override void OnMouseDoubleClick(MouseEventArgs e, Point realPoint)
        {
            // A double-click inside the title band toggles between Full and Minimized; the base
            // handler runs in either case.
            Rectangle titleBounds = new Rectangle(Position.X, Position.Y, Size.Width, _folderHeaderHeight);
            if (titleBounds.Contains(realPoint))
            {
                if (State == FolderState.EFull)
                    State = FolderState.EMinimized;
                else
                    State = FolderState.EFull;
            }
            base.OnMouseDoubleClick(e, realPoint);
        }

        public override BaseObjectView GetTopObjectForCoords(Point aPointToTest, DrawParams aDrawingParams)
        {
            // Hits in the title band return the folder itself before the header is checked, so the
            // part of the header inside the band selects the folder. Below the band, header hits
            // go to the header. A Minimized folder returns null for anything else, which hides its
            // children from hit-testing.
            if (!minimalMode)
            {
                Rectangle titleBounds = new Rectangle(Position.X, Position.Y, Size.Width, _folderHeaderHeight);
                if (titleBounds.Contains(aPointToTest))
                    return this;
                if ((header != null) && (header.Bounds().Contains(aPointToTest)))
                    return header.GetTopObjectForCoords(aPointToTest, aDrawingParams);
            }
            if (State == FolderState.EFull)
            {
                return base.GetTopObjectForCoords(aPointToTest, aDrawingParams);
            }
            else return null;
        }

        public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
        {
            // Outside minimal mode, a point inside Bounds is enough. Otherwise only a Full folder
            // asks the base implementation, and a Minimized one reports false.
            if (!minimalMode)
            {
                if (Bounds().Contains(aPointToTest)) return true; 
            }
            if (State == FolderState.EFull)
            {
                return base.IsCoordsInArea(aPointToTest, aDrawingParams);
            }
            else return false;
        }
        
        public override Rectangle Bounds()
        {
            // When Minimized, the folder's own rectangle is adjusted by the header's. Top and left
            // move to the header's when the header starts further up or left. When the header
            // reaches further down or right, height or width is replaced by the header's own
            // height or width.
            if (State == FolderState.EMinimized)
            {
                Rectangle r = new Rectangle(Position, Size);
                if (header != null)
                {
                    Rectangle hb = header.Bounds();
                    if (r.Top > hb.Top)
                        r.Y = hb.Top;
                    if (r.Left > hb.Left)
                        r.X = hb.Left;
                    if (r.Bottom < hb.Bottom)
                        r.Height = hb.Bottom - hb.Top;
                    if (r.Right < hb.Right)
                        r.Width = hb.Right - hb.Left;
                }
                return r;
            }
            return base.Bounds();
        }

        internal BaseObjectView GetViewByName(string viewName)
        {
            // Searches direct children only and returns the first match, or null. Folders are
            // matched by Name. Only views whose exact type is InputPortView or OutputPortView are
            // matched by PortName, so the plain PortView header is skipped. CompareTo is
            // culture-sensitive.
            for (int i = 0; i < Count; i++)
            {
                BaseObjectView v = this[i];
                if (v.GetType().IsSubclassOf(typeof(FolderView)))
                {
                    if (((FolderView)v).Name.CompareTo(viewName) == 0)
                        return v;
                }
                else
                    if (v.GetType() == typeof(InputPortView) || v.GetType() == typeof(OutputPortView))
                    {
                        if (((PortView)v).PortName.CompareTo(viewName) == 0)
                            return v;
                    }
            }
            return null;
        }

        public DdoModel Model
        {
            get
            {
                // Casts the model of the top-level view returned by GetTop to DdoModel.
                return (DdoModel)GetTop().Model;
            }
        }
    }
}
