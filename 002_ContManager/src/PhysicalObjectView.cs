/*
 * Draws a movable physical point on a plan, colored by the state of its manager's related output.
 * With a display style for that state, it fills a circle or square, optionally rings it, and
 * labels it with the output name. Without a style, it draws a crossed circle and a warning label.
 * The label rectangle from the last drawing is kept so that IsCoordsInArea also treats clicks on
 * the label as hits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class PhysicalObjectView : MoveableRectangleObjectView
    {
        // 0 - круг
        // 1 - квадрат
        protected int shapeType;

        protected Color rectangleColor = Color.DarkSlateBlue;

        protected Color rectColorSelected = Color.DeepSkyBlue;

        public PhysicalObjectView()
            : base(null)
        {
            // Wrapped in a ComponentLeaf and sized 70 by 70 before any scaling.
            imp = new ComponentLeaf<BaseObjectView>(this);
            Size = new Size(70, 70);
        }

        public Color RectangleColor
        {
            get { return rectangleColor; }
            set { rectangleColor = value; }
        }

        public Color RectangleColorSelected
        {
            get { return rectColorSelected; }
            set { rectColorSelected = value; }
        }

        public int ShapeType
        {
            get { return shapeType; }
            set { shapeType = value; }
        }

        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            Rectangle r = new Rectangle(Position, Size);

            Color colorByState;
            Brush textBrush = 
                Brushes.Black;
              
            Brush textBackBrush;
            bool circle_needed = false;
            Pen circle_pen;
            StateDisplayStyle style = null;

            try
            {
                // Any exception from this lookup is treated as no style and sends drawing to the
                // warning branch.
                style = this.Manager.StateStyles[this.Manager.RelatedOutput.State];
            }
            catch
            {
                style = null;
            }
            if (style != null)
            {
                colorByState = style.Color;
                textBackBrush = new SolidBrush(style.TextBgColor);
                textBrush = new SolidBrush(style.TextColor);

                circle_pen = new Pen(style.CircleColor, 4);

                circle_needed = style.CircleNeeded;

                SolidBrush sb = new SolidBrush(colorByState);

                // Scaled twice: first by DrawParams, then in width and height only by the selected
                // plan's Scale. At ScaleFactor 1 and plan scale 0.5, 70 by 70 becomes 35 by 35 and
                // the corner stays put.
                aDrawingParams.GlobalRectToDrawRect(ref r);
                Plan selectedPlan = MonitorUI.MainPhysicalView.SelectedPlan;
                if (selectedPlan != null)
                {
                    r.Width = (int)(r.Width * selectedPlan.Scale);
                    r.Height = (int)(r.Height * selectedPlan.Scale);
                }
                if (ShapeType == 0)
                {
                    e.Graphics.FillEllipse(sb, r);
                }
                else
                {
                    e.Graphics.FillRectangle(sb, r);
                }

                if (circle_needed)
                {

                    Rectangle rc = r;
                    // The ring sits 8 units outside the shape on every side and is drawn with a
                    // 4-wide pen in the style's circle color.
                    rc.Inflate(new Size(8, 8));

                    if (ShapeType == 0)
                    {
                        e.Graphics.DrawEllipse(circle_pen, rc);
                    }
                    else
                    {
                        e.Graphics.DrawRectangle(circle_pen, rc);
                    }
                }

                // текст
                Point pt_text = Position;
                // Font size follows the zoom, truncated and kept at least 1: ScaleFactor 0.05
                // gives 0, which is raised to 1, and 1.5 gives 15.
                int fsize = (int)(10*aDrawingParams.ScaleFactor);
                if(fsize == 0)
                    fsize = 1;
                // The label starts 5 units right of the shape and fsize plus 10 above it, still in
                // global coordinates.
                pt_text.Offset(5, -fsize-10);
                Font f = new Font("Tahoma Bold",fsize );
                Rectangle rr = new Rectangle(pt_text, e.Graphics.MeasureString(this.Manager.RelatedOutput.Name, f).ToSize());

                // Cached in global coordinates before conversion. Its size comes from the already
                // scaled font and is not scaled again.
                _precachedTextRect = rr;
                aDrawingParams.GlobalRectPosToDrawRectPos(ref rr);
                e.Graphics.FillRectangle(textBackBrush, rr);
                e.Graphics.DrawRectangle(Pens.LightGray, rr);

                aDrawingParams.GlobalPointToDrawPoint(ref pt_text);
                e.Graphics.DrawString(this.Manager.RelatedOutput.Name, f, textBrush, pt_text);
                textBackBrush.Dispose();
                textBrush.Dispose();
                circle_pen.Dispose();
                sb.Dispose();
                f.Dispose();
            }
            else
            {
                // Without a style, the shape is a purple crossed circle sized by DrawParams only,
                // without the plan scale.
                Pen redPen = new Pen(Color.Purple,4);
                aDrawingParams.GlobalRectToDrawRect(ref r);
                e.Graphics.DrawEllipse(redPen, r);
                e.Graphics.DrawLine(redPen, new Point(r.Right, r.Top), new Point(r.Left, r.Bottom));

                Point pt_text = Position;
                int fsize = (int)(10*aDrawingParams.ScaleFactor);
                if(fsize == 0) fsize = 1;
                // Raised by twice the font size plus 10, so a second text line fits below the
                // name.
                pt_text.Offset(5, -fsize*2 - 10);
                Font f = new Font("Tahoma Bold", fsize );
                Rectangle rr = new Rectangle(pt_text, e.Graphics.MeasureString(Manager.RelatedOutput.Name, f).ToSize());
                _precachedTextRect = rr;
                aDrawingParams.GlobalRectPosToDrawRectPos(ref rr);

                e.Graphics.FillRectangle(Brushes.LightPink, rr); 

                aDrawingParams.GlobalPointToDrawPoint(ref pt_text);
                e.Graphics.DrawString(Manager.RelatedOutput.Name, f, Brushes.Black, pt_text);



                String s = "Нет стиля ID="+Manager.RelatedOutput.State;
                // pt_text is already in screen coordinates here, so the second line goes directly
                // below the name, using the name rectangle's height.
                pt_text.Offset(0, rr.Height);
                rr = new Rectangle(pt_text, e.Graphics.MeasureString(s, f).ToSize());
                e.Graphics.FillRectangle(Brushes.LightPink, rr);
                e.Graphics.DrawString(s, f, Brushes.Black, pt_text);
                redPen.Dispose();
                f.Dispose();
            }

            base.Draw(e, aDrawingParams);
        }

        public PhysicalManager Manager
        {
            get { return (PhysicalManager)base.Manager; }
            set { base.Manager = value; }
        }

        private Rectangle _precachedTextRect;
        public override bool IsCoordsInArea(System.Drawing.Point aPointToTest, DrawParams aDrawingParams)
        {
            // Checks the label rectangle cached by the last Draw first. Before any Draw that
            // rectangle is empty and matches nothing, so only the base test applies.
            if(_precachedTextRect.Contains(aPointToTest))
                return true;

            return base.IsCoordsInArea(aPointToTest, aDrawingParams);

        }
    }
}
