/*
 * A view drawn as a straight segment between StartPoint and EndPoint, with its inherited position
 * and size kept equal to the segment's bounding box. Setting either point recomputes that box,
 * while drawing and hit testing work from the two points in global coordinates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
  public abstract class LineObjectView : BaseObjectView
  {
    public const int RadValue = 5;

    private Point _startPoint = new Point(0, 0);

    public Point StartPoint
    {
      get { return _startPoint; }
      set
      {
        _startPoint = value;
        UpdateSizeAndPositionAccordingToPoints();
      }
    }

    private Point _endPoint = new Point(0, 0);

    public Point EndPoint
    {
      get { return _endPoint; }
      set
      {
        _endPoint = value;
        UpdateSizeAndPositionAccordingToPoints();
      }
    }

    public LineObjectView(BaseObjectModel displobj)
      : base(displobj)
    {
    }

    /// <summary>
    /// E.g. points (30,10) and (10,40) give position (10,10) and size 20 by 30.
    /// </summary>
    private void UpdateSizeAndPositionAccordingToPoints()
    {
      int x, y, w, h;
      x = Math.Min(this.StartPoint.X, this.EndPoint.X);
      y = Math.Min(this.StartPoint.Y, this.EndPoint.Y);
      w = Math.Max(this.StartPoint.X, this.EndPoint.X) - x;
      h = Math.Max(this.StartPoint.Y, this.EndPoint.Y) - y;
      this.MoveTo(new Point(x, y));
      this.Size = new Size(w, h);
    }

    /// <summary>
    /// Two-pixel line, light gray when selected and black otherwise; the base drawing runs
    /// afterwards.
    /// </summary>
    public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
    {
      Color col;
      if (!IsSelected())
        col = Color.Black;
      else
        col = Color.LightGray;
      var pen = new Pen(Brushes.Black);
      pen.Width = 2;
      pen.Color = col;
      Point startPoint = StartPoint;
      aDrawingParams.GlobalPointToDrawPoint(ref startPoint);
      Point endPoint = EndPoint;
      aDrawingParams.GlobalPointToDrawPoint(ref endPoint);

      e.Graphics.DrawLine(pen, startPoint, endPoint);
      pen.Dispose();

      base.Draw(e, aDrawingParams);
    }

    /// <summary>
    /// A hit needs the point inside the bounding box widened by RadValue and less than RadValue
    /// from the line through both points; failing that, any child hit counts.
    /// </summary>
    public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
    {
      Point A = this.EndPoint;
      Point B = this.StartPoint;
      double a, b, c, dist;

      var xmin = Math.Min(B.X, A.X) - RadValue;
      var xmax = Math.Max(A.X, B.X) + RadValue;
      var ymin = Math.Min(B.Y, A.Y) - RadValue;
      var ymax = Math.Max(A.Y, B.Y) + RadValue;

      // Line a*x + b*y + c = 0 through B and A, with a signed distance. E.g. A=(10,0), B=(0,0)
      // give a=0, b=-10, c=0, and point (5,3) gives dist -3, inside the 5-unit band. With
      // coinciding points the divisor is zero and dist is NaN, so only children can be hit.
      a = ((double)(A.Y - B.Y));
      b = -((double)(A.X - B.X));
      c = -b * B.Y - a * B.X;
      dist = (a * aPointToTest.X + b * aPointToTest.Y + c) / Math.Sqrt(a * a + b * b);
      if (aPointToTest.X >= xmin &&
        aPointToTest.X <= xmax &&
        aPointToTest.Y >= ymin &&
        aPointToTest.Y <= ymax &&
        dist < RadValue &&
        dist > -RadValue)
      {
        return true;
      }

      for (int i = 0; i < GetChildCount(); i++)
      {
        if (GetChild(i).IsCoordsInArea(aPointToTest, aDrawingParams))
        {
          return true;
        }
      }

      return false;
    }
  }
}
