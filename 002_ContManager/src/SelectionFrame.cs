/*
 * Rubber-band rectangle for selecting objects, tied to no model, whose box follows the two corner
 * points handled by LineObjectView.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ContManager
{
  public class SelectionFrame : LineObjectView
  {
    public SelectionFrame()
      : base(null)
    {
    }

    /// <summary>
    /// Starts as a zero-size frame at pt.
    /// </summary>
    public SelectionFrame(Point pt)
      : base(null)
    {
      this.StartPoint = pt;
      this.EndPoint = pt;
    }

    /// <summary>
    /// Outlines the bounding box in pink and skips the base drawing.
    /// </summary>
    public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
    {
      Rectangle r = new Rectangle(this.Position, this.Size);
      aDrawingParams.GlobalRectToDrawRect(ref r);
      e.Graphics.DrawRectangle(Pens.Pink, r);
    }

    /// <summary>
    /// True only when o's bounds lie wholly inside the frame.
    /// </summary>
    public bool Contains(BaseObjectView o)
    {
      return this.Bounds().Contains(o.Bounds());
    }
  }
}
