/*
 * Holds the view settings used to map global coordinates into drawing coordinates: a scroll offset
 * and a scale factor. A point is first shifted by ScrollExtent and then multiplied by ScaleFactor,
 * with each result truncated to an integer. For example, the point (10,20) with a scroll of (5,-4)
 * and a scale of 2 becomes (15,16) and then (30,32). The view type and the screen width are stored
 * only.
 */
namespace ContManager
{
    using System.Windows.Forms;
    using System.Drawing;

    public class DrawParams
    {
        ViewType _viewType = ViewType.EUnknownView;
        int _screenXSize = 0;
        Point _scrollExtent = new Point(0, 0);
        float _scaleFactor = 1.0f;

        public DrawParams(ViewType t)
        {
            CurrentView = t;
        }

        public ViewType CurrentView
        {
            set { _viewType = value; }
            get { return _viewType; }
        }

        public int ScreenXSize
        {
            get { return _screenXSize; }
            set { _screenXSize = value; }
        }

        public Point ScrollExtent
        {
            get { return _scrollExtent; }
            set { _scrollExtent = value; }
        }

        public float ScaleFactor
        {
            get { return _scaleFactor; }
            set { _scaleFactor = value; }
        }

        public void GlobalPointToDrawPoint(ref Point p)
        {
            p.Offset(ScrollExtent);
            p.X = (int)(p.X * ScaleFactor);
            p.Y = (int)(p.Y * ScaleFactor);
        }

        /// <summary>
        /// Width and height are scaled but never offset, since a scroll moves position, not size.
        /// </summary>
        public void GlobalRectToDrawRect(ref Rectangle r)
        {
            GlobalRectPosToDrawRectPos(ref r);
            r.Width = (int)(r.Width * ScaleFactor);
            r.Height = (int)(r.Height * ScaleFactor);
        }

        public void GlobalRectPosToDrawRectPos(ref Rectangle r)
        {
            r.Offset(ScrollExtent);
            r.X = (int)(r.X * ScaleFactor);
            r.Y = (int)(r.Y * ScaleFactor);
        }
    }
}
