/*
 * Displays a DdoModel element as a rectangle with its input folder on the left, a type-name label
 * in the middle, its output folder on the right, and a name box above it. The constructor builds
 * both folder views from the model's ports and subscribes to their size changes. Each resize
 * re-runs the layout, which moves the folders and recomputes the element's size and label offset.
 * Draw paints the rectangle and name box and caches the name box for hit testing before calling
 * the base Draw. Saving and loading connections go through the input folder alone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace ContManager
{
    /// <summary>
    /// Describes how objects of type DdoModel are displayed
    /// </summary>
    public class ElementView : MoveableRectangleObjectView
    {
        // отрезок между левым краем элемента и осью входов
        private const Int32 KModelLeftExtent = 5;
        /// <summary>
        /// Point size of the type-name font; the layout measures with it, and Draw falls back to 10
        /// when the element is shorter than this value.
        /// </summary>
        private const Int32 KModelNameTextSize = 18;

        private InputFolderView _inputFolder = null;
        private OutputFolderView _outputFolder = null;

        /// <summary>
        /// Offset from Position at which the type name is drawn; it stays (0,0) until a folder
        /// first reports a size change.
        /// </summary>
        protected Point modelNamePosition = new Point( 0, 0 );

        // Расположение названия элемента
        private Rectangle _precachedTextRect = new Rectangle();

        protected Boolean isPhysical = true;
        protected Color rectangleColor = Color.DarkSlateBlue;
        protected Color modelNameColor = Color.Black;
        protected Color rectColorSelected = Color.DeepSkyBlue;

        /// <summary>
        /// Text drawn inside the rectangle; the layout also measures it to set the element width.
        /// </summary>
        protected String objectTypeName = "О";

        #region Constructors

        public ElementView( DdoModel m )
        {
            imp = new ComponentComposite<BaseObjectView>( this );
            _inputFolder = new InputFolderView( m.Inputs, true );
            _inputFolder.Visible = true;
            Add( _inputFolder );
            // Layout runs only from these handlers, so Size and modelNamePosition keep their
            // defaults until a folder's size changes.
            _inputFolder.SizeChanged += FolderSizeChanged;

            _outputFolder = new OutputFolderView( m.Outputs, true );
            _outputFolder.Visible = true;
            Add( _outputFolder );
            _outputFolder.SizeChanged += FolderSizeChanged;
        }

        #endregion

        #region Service

        // двигает папки портов и выставляет размер всего элемента

        public InputFolderView InputFolder
        {
            get
            {
                return _inputFolder;
            }
        }

        public OutputFolderView OutputFolder
        {
            get
            {
                return _outputFolder;
            }
        }

        private void FolderSizeChanged(BaseObjectView v, Size newSize )
        {
            LayoutFoldersAndUpdateSize();
        }

        /// <summary>
        /// Example: Position (100,50), input width 40, text width 30, output width 40 puts the
        /// output folder at x=100+5+30+5+40=180 and makes the width 40+30+40+10=120, ending at
        /// x=220 with the output folder's right edge.
        /// </summary>
        private void LayoutFoldersAndUpdateSize()
        {
            Point pos = Position;
            InputFolder.MoveTo( pos );
            int inFolderWidth = InputFolder.Size.Width;
            int inFolderHeight = InputFolder.Size.Height;

            // узнаем размер текста (может быть не только Definition.Name, но и что-то иное по факту) и прибавляем
			IntPtr handle = ConfiguratorUI.MainView.Handle;
			// Text is measured against the main view's window so its size matches screen
			// rendering; the Graphics and font are disposed right after use.
			Graphics graphics = System.Drawing.Graphics.FromHwnd(handle);
            Font titleFont = new Font( "Tahoma Bold", KModelNameTextSize );
            Size textSize = graphics.MeasureString( ObjectTypeName, titleFont ).ToSize();
            graphics.Dispose();
            titleFont.Dispose();
            pos.Offset( KModelLeftExtent + textSize.Width + 5 + inFolderWidth, 0 );
            OutputFolder.MoveTo( pos );
            int outFolderWidth = OutputFolder.Size.Width;
            int outFolderHeight = OutputFolder.Size.Height;
            // The extra 10 is the 5-pixel left extent plus the 5-pixel gap after the text; the
            // height is the largest of both folder heights and the text height.
            Size = new Size( outFolderWidth + inFolderWidth + textSize.Width + 10,
				Math.Max( Math.Max( outFolderHeight, inFolderHeight ), textSize.Height ) );

            // Puts the type name just right of the input folder, 1 pixel below the top edge,
            // relative to Position.
            modelNamePosition = new Point( KModelLeftExtent + inFolderWidth, 1);
        }

        #endregion //Service

        #region Drawing Override

        public override void Draw( PaintEventArgs e, DrawParams aDrawingParams )
        {
            Color rectDrawcolor;
            Brush drawingBrush = null;

            // заливки под название вершины

            if ( IsSelected() )
            {
                rectDrawcolor = rectColorSelected;
                drawingBrush = Brushes.LightSteelBlue;
            }
            else
            {
                drawingBrush = TextUtils.TextBgBrush;
                rectDrawcolor = RectangleColor;
            }

            // Рисуем основной прямоугольник
            Brush rectBrush = null;
            Pen rectPen = null;

            // Переносим в координаты рисования на этом этапе - так логичнее
            Rectangle rect = new Rectangle( Position, Size );
            // The rectangle is converted from global to drawing coordinates before any painting.
            aDrawingParams.GlobalRectToDrawRect( ref rect );
            if ( IsPhysical )
            {
                rectBrush = new SolidBrush( rectDrawcolor );
                rectPen = Pens.Black;
            }
            else
            {
                // A non-physical element gets diagonal stripes over a fully transparent background
                // (alpha 0), so whatever lies beneath shows between the stripes.
                rectBrush = new System.Drawing.Drawing2D.HatchBrush( System.Drawing.Drawing2D.HatchStyle.LightDownwardDiagonal,
                    rectDrawcolor,
                    System.Drawing.Color.FromArgb( 0, System.Drawing.Color.White ) );
                rectPen = Pens.LightGray;
            }

            e.Graphics.DrawRectangle( rectPen, rect );
            e.Graphics.FillRectangle( rectBrush, rect );

            Point modelNameFinalPosition = Position;

            // Высота текста
            Int32 titleHeightDelta = (Int32)( 10 * aDrawingParams.ScaleFactor );
            // Raises the title above the element in global coordinates; with ScaleFactor 1.5 the
            // delta is 15, so the title top sits 25 units above Position.Y.
            modelNameFinalPosition.Offset( KModelLeftExtent, -titleHeightDelta - 10 );

            Font titleFont = new Font( "Tahoma", titleHeightDelta );
            Font typeNameFont = new Font("Tahoma Bold", KModelNameTextSize > Size.Height ? 10 : KModelNameTextSize);

            Rectangle titleRect = new Rectangle( modelNameFinalPosition, e.Graphics.MeasureString( NameToDraw, titleFont ).ToSize() );
            // Cached in global coordinates, before conversion, for IsCoordsInArea; only the
            // position is converted afterwards, so the measured size is kept as is.
            _precachedTextRect = titleRect;
            aDrawingParams.GlobalRectPosToDrawRectPos( ref titleRect );

            e.Graphics.FillRectangle( drawingBrush, titleRect );
            e.Graphics.DrawRectangle( TextUtils.TextFramePen, titleRect );

            // Текст обозначения вершины
            aDrawingParams.GlobalPointToDrawPoint( ref modelNameFinalPosition );
            // Position is converted to drawing coordinates first, then shifted by the unscaled
            // modelNamePosition offset.
            Point object_type_name_position = Position;
            aDrawingParams.GlobalPointToDrawPoint( ref object_type_name_position );
            object_type_name_position.Offset( modelNamePosition );
            Brush brushObjTypeName=new SolidBrush(ModelNameColor);
            e.Graphics.DrawString( NameToDraw, titleFont, TextUtils.TextBrush, modelNameFinalPosition );
            e.Graphics.DrawString(ObjectTypeName, typeNameFont, brushObjTypeName, object_type_name_position);
            // Only the objects created here are disposed; the stock pens and shared brushes are
            // left alone.
            rectBrush.Dispose();
            brushObjTypeName.Dispose();
            titleFont.Dispose();
            typeNameFont.Dispose();
            // Let the subcomponents draw themselves
            base.Draw( e, aDrawingParams );
        }

        #endregion

        #region Properties

        public bool IsPhysical
        {
            get
            {
                return isPhysical;
            }

            set
            {
                isPhysical = value;
            }
        }

        /// <summary>
        /// Text shown in the name box above the element; derived views can override it.
        /// </summary>
        public virtual string NameToDraw
        {
            get
            {
                return Model.Name;
            }
        }

        #endregion // Properties

        #region Operations

        /// <summary>
        /// Определяет, находятся ли заданные координаты в окрестности элемента
        /// </summary>
        /// <param name="aPointToTest">Проверяемые координаты</param>
        /// <returns></returns>
        public override bool IsCoordsInArea( Point aPointToTest, DrawParams aDrawingParams )
        {
            // Идет проверка входа курсора на все область элемента
            if ( new Rectangle( Position, Size ).Contains( aPointToTest ) )
                return true;

            // Идет проверка входа курсора на ЗАГОЛОВОК элемента
            else if ( _precachedTextRect.Contains( aPointToTest ) )
                return true;

            // Points are compared with Position-based rectangles, so they are in global
            // coordinates; the title area is the empty rectangle until the first Draw, so the
            // title cannot be hit before then.
            return base.IsCoordsInArea( aPointToTest, aDrawingParams );// проверка на вход курсора на заголовок любой нашей папки.
        }
        #endregion // Operations
        #region Attributes

        public Color RectangleColor
        {
            get
            {
                return rectangleColor;
            }

            set
            {
                // Only the hue of the given color is kept: the normal fill uses saturation 0.7 and
                // brightness 0.87, the selected fill 0.95 and 0.78, both fully opaque. The getter
                // therefore returns the derived color, not the value assigned.
                rectColorSelected = ColorUtils.ColorFromAhsb( 255, value.GetHue(), 0.95f, 0.78f );
                rectangleColor = ColorUtils.ColorFromAhsb( 255, value.GetHue(), 0.7f, 0.87f );
            }
        }

        public Color ModelNameColor
        {
            get
            {
                return modelNameColor;
            }

            set
            {
                modelNameColor = value;
            }
        }

        public String ObjectTypeName
        {
            get
            {
                return objectTypeName;
            }

            set
            {
                objectTypeName = value;
            }
        }

        public new DdoModel Model
        {
            get
            {
                // Casts the base model, so a base model of any other type throws
                // InvalidCastException.
                return (DdoModel)base.Model;
            }
            set
            {
                base.Model = value;
            }
        }

        #endregion // Attributes

        internal void SaveConnections(XmlNode chanNode, XmlDocument doc)
        {
            // Connections are written and read through the input folder alone; the output folder
            // plays no part here.
            InputFolder.SaveConnections( chanNode, doc );
        }
        internal void LoadConnections( XmlNode n )
        {
            InputFolder.LoadConnections( n );
        }
    }
}
