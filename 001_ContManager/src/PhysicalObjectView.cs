/*
 * Draws a physical object as a filled ellipse when ShapeType is 0 and as a rectangle for any other
 * value. The fill uses the normal or the selected colour, and the output's name appears on a light
 * label above the shape. The view starts as a 70x70 leaf. The label rectangle from the last Draw
 * is kept, so IsCoordsInArea also counts a click on the label as a hit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class PhysicalObjectView : MoveableRectangleObjectView
    {

        protected Color rectangleColor = Color.DarkSlateBlue;
        protected Color rectColorSelected = Color.DeepSkyBlue;
        protected int shapeType = 0;
        private Rectangle _precachedTextRect = new Rectangle();

        public PhysicalObjectView()
        {
            // The view is wrapped as a leaf component, so it has no child views of its own.
            imp = new ComponentLeaf<BaseObjectView>(this);
            Size = new Size(70, 70);
        }
        public Color RectangleColor
        {
            get
            {
                return rectangleColor;
            }
            set
            {
                rectangleColor = value;
            }
        }
        public Color RectangleColorSelected
        {
            get
            {
                return rectColorSelected;
            }
            set
            {
                rectColorSelected = value;
            }
        }
        public int ShapeType
        {
            get
            {
                return shapeType;
            }
            set
            {
                shapeType = value;
            }
        }
        public override void Draw(System.Windows.Forms.PaintEventArgs e, DrawParams aDrawingParams)
        {      
            Rectangle rect = new Rectangle(Position, Size);
            Color color;
            if (IsSelected())
            {
                color = RectangleColorSelected;
            }
            else
            {
                color = RectangleColor;
            }
            SolidBrush brush = new SolidBrush(color);
            aDrawingParams.GlobalRectToDrawRect(ref rect);

            //рисуем если надо с учетом масштаба
            Plan plan = ConfiguratorUI.MainPhysicalView.SelectedPlan;
            if (plan != null)
            {
                // Only the size is scaled by the selected plan's Scale, after conversion to
                // drawing coordinates, and the position is left as it is. A 70x70 drawn rectangle
                // at Scale 0.5 becomes 35x35.
                rect.Width = (int)(rect.Width * plan.Scale);
                rect.Height = (int)(rect.Height * plan.Scale);
            }

            if (ShapeType == 0)
                e.Graphics.FillEllipse(brush, rect);
            else
                e.Graphics.FillRectangle(brush, rect);
           

			Point srcTextPoint = Position;
			// The font size is 10 times ScaleFactor, truncated. At ScaleFactor 0.05 that gives 0,
			// so it is raised to 1, because a Font needs a positive size.
			int fontSz = (int)(10 * aDrawingParams.ScaleFactor);
			if (fontSz == 0)
				fontSz = 1;
			// The label starts 5 units right of the position and fontSz+10 above it: a font size
			// of 10 puts it 20 units up.
			srcTextPoint.Offset(5, -fontSz - 10);
			Font f = new Font("Tahoma Bold", fontSz);
			Rectangle textRect = new Rectangle(srcTextPoint, e.Graphics.MeasureString(Manager.RelatedOutput.Name, f).ToSize());
            // The rectangle is cached before its position is converted, which is the form
            // IsCoordsInArea compares against.
            _precachedTextRect = textRect;
			// Only the position is converted; the measured text size is kept as it is.
			aDrawingParams.GlobalRectPosToDrawRectPos(ref textRect);
			e.Graphics.FillRectangle(Brushes.LemonChiffon, textRect);
			e.Graphics.DrawRectangle(Pens.LightGray, textRect);
			aDrawingParams.GlobalPointToDrawPoint(ref srcTextPoint);
			e.Graphics.DrawString(Manager.RelatedOutput.Name, f, Brushes.DarkSlateGray, srcTextPoint);
			brush.Dispose();
			f.Dispose();

            base.Draw(e, aDrawingParams);
        }

        public PhysicalManager Manager
        {
            get { return (PhysicalManager)base.Manager; }
            set { base.Manager = value; }
        }

        public override bool IsCoordsInArea(System.Drawing.Point aPointToTest, DrawParams aDrawingParams)
        {
            // Before the first Draw the cached rectangle is empty and contains no point, so only
            // the base test applies.
            if (_precachedTextRect.Contains(aPointToTest))
                return true;
            else
                return base.IsCoordsInArea(aPointToTest, aDrawingParams);
        }
    }
}
