/*
 * Draws a link pin as a small arrow with a stem and a framed name label beside it, and handles its
 * renaming and hit-testing. Draw computes the arrow in global coordinates, converts the points
 * through DrawParams and paints them, then calls DrawText. DrawText places the label to the left
 * or right of the pin according to Direction. It also caches the label rectangle so that
 * IsCoordsInArea treats clicks on the label as hits. A left double-click opens a rename dialog,
 * and the rename is recorded as an undoable CommandChange before it is applied.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class LinkObjectView : BaseObjectView
    {
        protected LinkDirection direction = LinkDirection.ELeft;
        protected Color pinColor = Color.Gray;
        protected Color pinDescriptionTextColor = Color.DarkKhaki;
        /// <summary>
        /// This is the label shown until SetName replaces it. Subclasses that override
        /// GetDisplayName do not use it.
        /// </summary>
        protected string lpName = "с";
        /// <summary>
        /// Holds the label rectangle in global coordinates from the last DrawText call. It stays
        /// empty until the first paint and is empty again after an empty-name early return.
        /// </summary>
        private Rectangle _precachedTextRect = new Rectangle();

        public LinkObjectView(BaseObjectModel o)
        {
            Model = o;
            Size = new Size(10, 10);
        }

        public LinkDirection Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
            }
        }

        public Color PinColor
        {
            get
            {
                return pinColor;
            }
            set
            {
                pinColor = value;
            }
        }

        public Color PinDescriptionTextColor
        {
            get
            {
                return pinDescriptionTextColor;
            }
            set
            {
                pinDescriptionTextColor = value;
            }
        }
        /// <summary>
        /// Отображение связи
        /// </summary>
        /// <param name="e"></param>
        /// <param name="aDrawingParams"></param>
        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            // Example: a 10×10 pin at (0,0) has its center at (5,5). With ERight, the stem runs
            // (0,5)-(5,5) and the triangle is (5,0),(10,5),(5,10). With ELeft, the triangle is
            // (0,0),(5,5),(0,10) and the stem runs (5,5)-(10,5).
            Rectangle locRec = new Rectangle(Position, Size);
            Point center = new Point(locRec.X + locRec.Width / 2, locRec.Y + locRec.Height / 2);
            Point arrowEnd = new Point();
            Color color;
            if(!IsSelected())
                color = PinColor;
            else
                color = Color.FromArgb(255, 42, 170, 170);
            SolidBrush aSolidBrush = new SolidBrush(color);
            Point[] linkArrowPoints = new Point[3];
            switch(Direction)
            {
            case LinkDirection.ERight:
                arrowEnd = new Point(locRec.Left, center.Y);
                linkArrowPoints[0] = new Point(center.X, locRec.Top);
                linkArrowPoints[1] = new Point(locRec.Right, locRec.Top + locRec.Height / 2);
                linkArrowPoints[2] = new Point(center.X, locRec.Bottom);
                break;
            case LinkDirection.ELeft:
                linkArrowPoints[0] = new Point(locRec.Left, locRec.Top);
                linkArrowPoints[1] = new Point(center.X, locRec.Top + locRec.Height / 2);
                linkArrowPoints[2] = new Point(locRec.Left, locRec.Bottom);
                arrowEnd = new Point(locRec.Right, center.Y);
                break;
            }
            // All geometry is worked out in global coordinates first, and only then is each point
            // converted to drawing coordinates.
            aDrawingParams.GlobalPointToDrawPoint(ref center);
            aDrawingParams.GlobalPointToDrawPoint(ref arrowEnd);
            e.Graphics.DrawLine(Pens.Black, center, arrowEnd);
            for(int counter = 0; counter < linkArrowPoints.Length; counter++)
            {
                aDrawingParams.GlobalPointToDrawPoint(ref linkArrowPoints[counter]);
            }
            e.Graphics.FillPolygon(aSolidBrush, linkArrowPoints, System.Drawing.Drawing2D.FillMode.Winding);
            e.Graphics.DrawPolygon(Pens.Black, linkArrowPoints);
            // The brush is created for each Draw call, so it is disposed here to release its GDI
            // handle.
            aSolidBrush.Dispose();
            DrawText(e, aDrawingParams);
        }

        /// <summary>
        /// Отображение текста
        /// </summary>
        /// <param name="e"></param>
        /// <param name="aDrawingParams"></param>
        public void DrawText(PaintEventArgs e, DrawParams aDrawingParams)
        {
            // A pin with no name draws no label and leaves the cached hit rectangle unchanged.
            if(GetDisplayName().Length == 0)
                return;
            Point drawPoint = Center;
            drawPoint.Offset(5, 0);
            aDrawingParams.GlobalPointToDrawPoint(ref drawPoint);
            // The font size follows the view scale and is truncated, so a ScaleFactor of 1.5 gives
            // 12.
            var fontHeight = (int)(8 * aDrawingParams.ScaleFactor);
            drawPoint.Offset(0, -2 * fontHeight);//2 * lineNumbers
            //Определяем края прямоугольника, в который будем выводить имя
            StringFormat aFormat = new StringFormat();
            aFormat.LineAlignment = StringAlignment.Center;
            Font aFont = new Font("Tahoma", fontHeight);
            Rectangle strRectangle = new Rectangle();
            int textWidth;
            switch(Direction)
            {
            case LinkDirection.ELeft:
                textWidth = e.Graphics.MeasureString(GetDisplayName(), aFont).ToSize().Width + 4;
                // The label sits 2 units left of the pin and its text is right-aligned so it ends
                // next to the pin. Its height is fontHeight + 4, centered on the pin: with
                // fontHeight 8 and Center.Y 100, the top is 94 and the height is 12.
                strRectangle.Location = new Point(Position.X - textWidth - 2, Center.Y - (fontHeight + 4) / 2);
                aFormat.Alignment = StringAlignment.Far;
                strRectangle.Size = new Size(textWidth, fontHeight + 4);
                break;
            case LinkDirection.ERight:
                strRectangle.Location = new Point(Position.X + 2 + Size.Width, Center.Y - (fontHeight + 4) / 2);
                aFormat.Alignment = StringAlignment.Near;
                textWidth = e.Graphics.MeasureString(GetDisplayName(), aFont).ToSize().Width + 4;
                strRectangle.Size = new Size(textWidth, fontHeight + 4);
                break;
            }
            // The rectangle is cached before conversion, so hit-testing compares against global
            // coordinates.
            _precachedTextRect = strRectangle;
            aDrawingParams.GlobalRectToDrawRect(ref strRectangle);
            e.Graphics.FillRectangle(TextUtils.TextBgBrush, strRectangle);
            e.Graphics.DrawRectangle(TextUtils.TextFramePen, strRectangle);
            e.Graphics.DrawString(GetDisplayName(), aFont, TextUtils.TextBrush, strRectangle, aFormat);
        }

        public virtual void SetName(string s)
        {
            lpName = s;
        }

        public virtual string GetDisplayName()
        {
            return lpName;
        }

        public override void OnMouseDoubleClick(MouseEventArgs e, Point realPoint)
        {
            if(e.Button == MouseButtons.Left)
            {
                RenamePointAddToUndoList(new Point(e.X, e.Y));
            }
        }

        protected void RenamePointAddToUndoList(Point realPoint)
        {
            RenameForm renForm = new RenameForm();
            Point aPointToDisplay = Position;
            ConfiguratorUI.MainView.ViewDrawParams.GlobalPointToDrawPoint(ref aPointToDisplay);
            aPointToDisplay = ConfiguratorUI.MainView.PointToScreen(aPointToDisplay);
            renForm.Location = aPointToDisplay;
            renForm.TextValue = GetDisplayName();
            // If the dialog is cancelled, nothing is recorded or renamed.
            if (renForm.ShowDialog() != DialogResult.OK) return;
            // The old name is captured before SetName, so undo can restore it through the same
            // SetName callback.
            CommandChange<string> cc = new CommandChange<string>(GetDisplayName(), renForm.TextValue, SetName);
            ConfiguratorUI.MainManager.AddCommand(cc);
            SetName(renForm.TextValue);
            ConfiguratorUI.MainView.Refresh();
        }

        /// <summary>
        /// An empty override, so moving the mouse over a pin does nothing.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e, Point realPoint)
        {
        }

        public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
        {
            // A point inside the last drawn label counts as a hit even when it is outside the pin
            // itself.
            if(_precachedTextRect.Contains(aPointToTest))
                return true;
            return base.IsCoordsInArea(aPointToTest, aDrawingParams);
        }
    }
}
