/*
 * Draws a connection pin as a small circle with a stem and a name label, and handles renaming it
 * with undo. Draw computes the stem and circle in global coordinates, converts them through
 * DrawParams, then calls DrawText. DrawText lays out the label box beside the pin according to
 * Direction and remembers that box for hit testing. Names go through the virtual GetName, SetName
 * and GetDisplayName, so derived pins can store or format them elsewhere. A left click opens a
 * rename dialog that records the old and new name as an undoable command.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class LinkObjectView : BaseObjectView
    {
        public LinkObjectView(BaseObjectModel o)
            : base(o)
        {
            // The pin is a square of PinLength per side, 10 by 10 with the default length.
            Size = new Size(PinLength, PinLength);
        }

        protected LinkDirection direction = LinkDirection.EDown;
        protected Int32 length = 10;

        protected Color pinColor = Color.Gray;
        protected Color pinNameTextColor = Color.DimGray;
        protected Color pinDescriptionTextColor = Color.DarkKhaki;

        protected string lpName = "с";

        public LinkDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public Int32 PinLength
        {
            get { return length; }
            set { length = value; }
        }

        public Color PinColor
        {
            get { return pinColor; }
            set { pinColor = value; }
        }

        public Color PinNameTextColor
        {
            get { return pinNameTextColor; }
            set { pinNameTextColor = value; }
        }

        public Color PinDescriptionTextColor
        {
            get { return pinDescriptionTextColor; }
            set { pinDescriptionTextColor = value; }
        }

        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            Rectangle r = Bounds();
            Point cntPoint = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
            Point toLink = new Point();

            Color c;
            // Selected pins are filled with a fixed teal color instead of PinColor.
            if (!IsSelected())
                c = PinColor;
            else
                c = Color.FromArgb(255, 42, 170, 170);

            SolidBrush sb = new SolidBrush(c);
            // The stem runs PinLength units from the center on the side opposite the named
            // direction, so ERight puts its far end to the left of the circle.
            switch (Direction)
            {
                case LinkDirection.ERight:
                    toLink = new Point(cntPoint.X - length, cntPoint.Y);
                    break;
                case LinkDirection.ELeft:
                    toLink = new Point(cntPoint.X + length, cntPoint.Y);
                    break;
                case LinkDirection.EUp:
                    toLink = new Point(cntPoint.X, cntPoint.Y + length);
                    break;
                case LinkDirection.EDown:
                    toLink = new Point(cntPoint.X, cntPoint.Y - length);
                    break;
                default: break;
            }

            aDrawingParams.GlobalPointToDrawPoint(ref cntPoint);
            aDrawingParams.GlobalPointToDrawPoint(ref toLink);

            e.Graphics.DrawLine(Pens.Black, cntPoint, toLink);

            aDrawingParams.GlobalRectToDrawRect(ref r);

            e.Graphics.FillEllipse(sb, r);
            e.Graphics.DrawEllipse(Pens.Black, r);            
            sb.Dispose();
            DrawText(e, aDrawingParams);
        }

        public void DrawText(PaintEventArgs e, DrawParams aDrawingParams)
        {
            Point cntPoint = Center;
            cntPoint.Offset(5, 0);            
            aDrawingParams.GlobalPointToDrawPoint(ref cntPoint);

            // The font size follows the zoom and is truncated: scale 1.5 gives 12, and a label box
            // height of f + 4 = 16.
            int f = (int)(8f * aDrawingParams.ScaleFactor);            
            cntPoint.Offset(0, -2 * f);
            
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            Font addFont = new Font("Tahoma", f);

            Rectangle r = new Rectangle();

            switch (Direction)
            {
                case LinkDirection.ELeft:

                    // ELeft right-aligns the label in a box that ends 2 units left of the pin and
                    // is 4 wider than the measured text.
                    int width = e.Graphics.MeasureString(GetDisplayName(), addFont).ToSize().Width + 4;

                    r.Location = new Point(Position.X - width - 2, Center.Y - (f + 4) / 2);
                    sf.Alignment = StringAlignment.Far;
                    r.Size = new Size(width, (f + 4));
                    break;
                case LinkDirection.ERight:

                    r.Location = new Point(Position.X + 2 + Size.Width, Center.Y - (f + 4) / 2);
                    sf.Alignment = StringAlignment.Near;
                    int twidth = e.Graphics.MeasureString(GetDisplayName(), addFont).ToSize().Width + 4;
                    r.Size = new Size(twidth, (f + 4));
                    break;
                case LinkDirection.EUp:
                    // EUp uses vertical text in a box 200 tall whose bottom edge sits at Center.Y
                    // - 5 - (f + 4) / 2, above the pin.
                    r.Location = new Point(Center.X - 5, Center.Y - 205 - (f + 4) / 2);
                    sf.Alignment = StringAlignment.Near;
                    sf.FormatFlags = StringFormatFlags.DirectionVertical;
                    sf.LineAlignment = StringAlignment.Far;

                    r.Size = new Size(f + 4, 200);
                    break;
                case LinkDirection.EDown:
                    // EDown places a box 200 tall starting at Center.Y + 10 - (f + 4) / 2, below
                    // the pin.
                    r.Location = new Point(Center.X - 5, Center.Y + 10 - (f + 4) / 2);
                    sf.Alignment = StringAlignment.Near;
                    sf.LineAlignment = StringAlignment.Near;

                    r.Size = new Size(f + 4, 200);
                    break;
                default: break;
            }
            // Saved before conversion, so the cached box is in global coordinates; it stays empty
            // until the pin has been drawn once.
            _precachedTextRect = r;
            aDrawingParams.GlobalRectToDrawRect(ref r);

            SolidBrush sb = new SolidBrush(PinNameTextColor);
            e.Graphics.FillRectangle(Brushes.LemonChiffon, r);
            e.Graphics.DrawRectangle(Pens.LightGray, r);

            e.Graphics.DrawString(GetDisplayName(), addFont, sb, r, sf);
            sb.Dispose();
            addFont.Dispose();
            sf.Dispose();
        }

        private Rectangle _precachedTextRect = new Rectangle();

        public String PointName
        {
            get { return GetName(); }
            set { SetName(value); }
        }
        
        /// <summary>
        /// Derived pins override this and GetName to keep the name elsewhere; PointName and the
        /// undo command both go through them.
        /// </summary>
        public virtual void SetName(String s)
        {
            lpName = s;
        }

        public virtual String GetDisplayName()
        {
            return GetName();
        }

        public virtual String GetName()
        {
            return lpName;
        }

        /// <summary>
        /// Hides the base Parent with a typed cast; reading it throws InvalidCastException when the
        /// parent is a non-null object of another type.
        /// </summary>
        public virtual new ConnectableObjectView Parent
        {
            get
            {
                return (ConnectableObjectView)base.Parent;
            }
            set
            {
                base.Parent = value;
            }
        }

        public override void OnMouseDown(MouseEventArgs e, Point realPoint)
        {
            if (e.Button == MouseButtons.Left)
            {
                RenamePointAddToUndoList(new Point(e.X, e.Y));
            }
        }

        protected void RenamePointAddToUndoList(Point realPoint)
        {
            // The dialog opens at the pin's top-left corner, converted from global to view
            // coordinates and then to screen coordinates.
            RenameForm rn = new RenameForm();
            Point p = Position;
            MonitorUI.MainView.ViewDrawParams.GlobalPointToDrawPoint(ref p);
            p = MonitorUI.MainView.PointToScreen(p);
            rn.Location = p;
            rn.TextValue = PointName;
            // Cancelling leaves the name untouched and adds nothing to the undo list.
            if (rn.ShowDialog() != DialogResult.OK) return;
            // The command is built before the name changes, so it captures the old value; SetName
            // is the setter it calls to apply or revert.
            CommandChange<String> lpChange = new CommandChange<string>(PointName, rn.TextValue, SetName);
            MonitorUI.MainManager.AddCommand(lpChange);
            PointName = rn.TextValue;
            MonitorUI.MainView.Refresh();
        }

        /// <summary>
        /// Empty override: moving the mouse over a pin does nothing, and the base handler is not
        /// called.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e, Point realPoint)
        {
        }

        public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
        {
            // Clicks on the label box count as hits on the pin, in addition to the pin's own
            // bounds.
            if (_precachedTextRect.Contains(aPointToTest))
                return true;
            return base.IsCoordsInArea(aPointToTest, aDrawingParams);
        }

    }
}
