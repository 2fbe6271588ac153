/*
 * Abstract view for a straight line between StartPoint and EndPoint, both in global coordinates.
 * Setting either point moves and resizes the view to the bounding box of the two points. Draw
 * converts both points to drawing coordinates and draws a 2-pixel line, black normally and light
 * gray when selected, then lets the base class draw. Hit testing accepts points near the line
 * inside a padded box, or any child that reports a hit.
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
        private Point _endPoint = new Point(0, 0);

        public LineObjectView()
        {
        }

        public Point StartPoint
        {
            get { return _startPoint; }
            set 
            { 
                _startPoint = value;
                UpdateSizeAndPositionAccordingToPoints();
            }
        }

        public Point EndPoint
        {
            get { return _endPoint; }
            set
            {
                _endPoint = value;
                UpdateSizeAndPositionAccordingToPoints();
            }
        }

        private void UpdateSizeAndPositionAccordingToPoints()
        {
            // Example: start (10,40) and end (30,20) give position (10,20) and size 20x20,
            // whatever the order of the points.
            int x1 = Math.Min(StartPoint.X, EndPoint.X);
            int y1 = Math.Min(StartPoint.Y, EndPoint.Y);
            int w1 = Math.Max(StartPoint.X, EndPoint.X) - x1;
            int h1 = Math.Max(StartPoint.Y, EndPoint.Y) - y1;
            MoveTo(new Point(x1, y1));
            Size = new Size(w1, h1);
        }

        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            Color myColor;
            if (IsSelected() == false)
            {
                myColor = Color.Black;
            }
            else
            {
                myColor = Color.LightGray;
            }

            Pen myPen = new Pen(Brushes.Black);
            myPen.Width = 2;  
            myPen.Color = myColor;
            Point p1 = StartPoint;
            aDrawingParams.GlobalPointToDrawPoint(ref p1);
            Point p2 = EndPoint;
            aDrawingParams.GlobalPointToDrawPoint(ref  p2);
            e.Graphics.DrawLine(myPen, p1, p2);
            myPen.Dispose();
   
            base.Draw(e, aDrawingParams);
        }
 
        public override bool IsCoordsInArea(Point aPointToTest, DrawParams aDrawingParams)
        {
            Point pEnd = EndPoint;
            Point pStart = StartPoint;
            double a, b, c, distance;
            int x_min = Math.Min(pStart.X, pEnd.X) - RadValue;
            int y_min = Math.Min(pStart.Y, pEnd.Y) - RadValue;
            int x_max = Math.Max(pEnd.X, pStart.X) + RadValue;
            int y_max = Math.Max(pEnd.Y, pStart.Y) + RadValue;
            // This is the line through both points written as a*x + b*y + c = 0, and distance is
            // the signed perpendicular distance. Example: start (0,0), end (10,0), test point
            // (5,3): a=0, b=-10, c=0, distance = -30/10 = -3. That lies within ±5 and inside the
            // box (-5..15, -5..5), so it is a hit. If the two points coincide, a and b are 0,
            // distance is NaN and every comparison fails, so only children can match.
            a = (pEnd.Y - pStart.Y);
            b = (-(pEnd.X - pStart.X));
            c = -b * pStart.Y - a * pStart.X;
            distance = (a * aPointToTest.X + b * aPointToTest.Y + c) / Math.Sqrt(a * a + b * b);
            if ((aPointToTest.X >= x_min && aPointToTest.X <= x_max) && (aPointToTest.Y >= y_min && aPointToTest.Y <= y_max) && (distance < RadValue && distance > -RadValue))
                return true;
            else
            {
                // When the line itself misses, each child view is asked in turn and the first hit
                // ends the search.
                for (int it = 0; it < Count; it++)
                {
                    if (this[it].IsCoordsInArea(aPointToTest, aDrawingParams))
                        return true;
                }
                return false;
            }
        }
    }
}
