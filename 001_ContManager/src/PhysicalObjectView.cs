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
            Rectangle r1 = new Rectangle(Position, Size);
            Color c1;
            if (IsSelected())
            {
                c1 = RectangleColorSelected;
            }
            else
            {
                c1 = RectangleColor;
            }
            SolidBrush b1 = new SolidBrush(c1);
            aDrawingParams.GlobalRectToDrawRect(ref r1);

            //рисуем если надо с учетом масштаба
            Plan plan = ConfiguratorUI.MainPhysicalView.SelectedPlan;
            if (plan != null)
            {
                r1.Width = (int)((float)r1.Width * plan.Scale);
                r1.Height = (int)((float)r1.Height * plan.Scale);
            }

            if (ShapeType == 0)
                e.Graphics.FillEllipse(b1, r1);
            else
                e.Graphics.FillRectangle(b1, r1);
           

			Point srcTextPoint = Position;
			int fontSz = (int)(10 * aDrawingParams.ScaleFactor);
			if (fontSz == 0)
				fontSz = 1;
			srcTextPoint.Offset(5, -fontSz - 10);
			Font f = new Font("Tahoma Bold", fontSz);
			Rectangle textRect = new Rectangle(srcTextPoint, e.Graphics.MeasureString(Manager.RelatedOutput.Name, f).ToSize());
            _precachedTextRect = textRect;
			aDrawingParams.GlobalRectPosToDrawRectPos(ref textRect);
			e.Graphics.FillRectangle(Brushes.LemonChiffon, textRect);
			e.Graphics.DrawRectangle(Pens.LightGray, textRect);
			aDrawingParams.GlobalPointToDrawPoint(ref srcTextPoint);
			e.Graphics.DrawString(Manager.RelatedOutput.Name, f, Brushes.DarkSlateGray, srcTextPoint);
			b1.Dispose();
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
            if (_precachedTextRect.Contains(aPointToTest))
                return true;
            else
                return base.IsCoordsInArea(aPointToTest, aDrawingParams);
        }
    }
}
