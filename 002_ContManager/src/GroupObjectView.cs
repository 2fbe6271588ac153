/*
 * Draws and hit-tests a group of objects whose members come from a GroupObjectManager's Components
 * list. Children are read through GetChild and GetChildCount. The group's Position is the top-left
 * corner over all children, and a hit on any child counts as a hit on the group.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ContManager
{
    public class GroupObjectView : MoveableRectangleObjectView
    {
        public GroupObjectView()
            : base(null)
        {

        }

        public const Int32 FrameExtent = 3;

        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            // An empty group draws nothing, which also keeps the Components[0] reads below in
            // range.
            if (Manager.Components.Count == 0)
                return;
			
            base.Draw(e, aDrawingParams);
            Pen p = new Pen(Color.Gray);
            p.DashStyle = DashStyle.Dash;

            // Position and size are copied from the first component only, so the dashed frame
            // surrounds that member's box.
            position = Manager.Components[0].View.Position;
            Size = Manager.Components[0].View.Size;

            Rectangle r = Bounds();
            // Grows the box by FrameExtent on each side: bounds (10,10,50,20) become (7,7,56,26).
            r.Offset(-FrameExtent, -FrameExtent);
            r.Width += 2 * FrameExtent;
            r.Height += 2 * FrameExtent;

            aDrawingParams.GlobalRectToDrawRect(ref r);
            e.Graphics.DrawRectangle(p, r);
        }

        public override Point Position
        {
            get
            {
                if (GetChildCount() == 0)
                    return new Point(0, 0);

                int x = GetChild(0).Position.X;
                int y = GetChild(0).Position.Y;
                for (int i = 1; i < GetChildCount(); i++)
                {
                    // The X and Y minima are tracked separately and may come from different
                    // children.
                    if (x > GetChild(i).Position.X)
                        x = GetChild(i).Position.X;
                    if (y > GetChild(i).Position.Y)
                        y = GetChild(i).Position.Y;
                }
                // The computed corner is also stored in the position field.
                position = new Point(x, y);
                return position;
            }
        }

        public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
        {
            for (int i = 0; i < GetChildCount(); i++)
            {
                if (GetChild(i).IsCoordsInArea(aPointToTest, aDrawingParams))
                    return true;
            }
            return false;
        }

        public override BaseObjectView GetChild(int i)
        {
            return Manager.Components[i].View;
        }
        public override int GetChildCount()
        {
            return Manager.Components.Count;
        }

        public GroupObjectManager Manager
        {
            get
            {
                return (GroupObjectManager)base.Manager;
            }
            set
            {
                base.Manager = value;
            }
        }

    }
}
