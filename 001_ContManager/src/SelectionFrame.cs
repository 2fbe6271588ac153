/*
 * Rubber-band selection rectangle whose start and end points span a box. Draw replaces the line
 * drawing with a pink outline. ContainsView reports whether a view's bounds lie wholly inside the
 * box. Starting from one point gives an empty frame that grows as EndPoint moves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class SelectionFrame : LineObjectView
    {
        public SelectionFrame()
        {
        }

        public SelectionFrame(Point pt)
        {
            StartPoint = pt;
            EndPoint = pt;
        }

        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            Rectangle r1 = new Rectangle(Position, Size);
            aDrawingParams.GlobalRectToDrawRect(ref r1);
            e.Graphics.DrawRectangle(Pens.Pink, r1);
        } 

        public bool ContainsView(BaseObjectView o)
        {
            return Bounds().Contains(o.Bounds());
        }

    }
}
