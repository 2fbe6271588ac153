using System.Drawing;

namespace ContManager
{
 /// <summary>
 /// Хранит параметры отрисовки, которые действительны для
 /// всего сеанса рисования и для всех объектов. Могут
 /// включать в себя размеры и положение видимой области,
 /// текущий вид и тому подобное. Напрямую не наследуется
 /// ни от какого класса, так как он настолько базовый, что
 /// больше просто нет смысла.
 /// </summary>
  public class DrawParams
  {
     public DrawParams(ViewType t)
     {
         CurrentView = t;
     }

     public ViewType CurrentView
     {
         get { return _viewType; }
         set {  _viewType = value;  }
     }

     public int ScreenXSize
     {
         get { return _screenXSize; }
         set { _screenXSize = value; }
     }

     public System.Drawing.Point ScrollExtent
     {
         get { return _scrollExtent; }
         set { _scrollExtent = value;  }
     }

     public float ScaleFactor
     {
         get { return _scaleFactor; }
         set { _scaleFactor = value; }
     }

     // Перевод глобальных координат в экранные
     public void GlobalPointToDrawPoint(ref System.Drawing.Point p)
     {
         p.Offset(ScrollExtent);

         p.X = (int)(p.X * ScaleFactor);
         p.Y = (int)(p.Y * ScaleFactor);
     }

     // Перевод глобальных координат в экранные
     public void GlobalRectToDrawRect(ref Rectangle r)
     {
         GlobalRectPosToDrawRectPos(ref r);
         
         r.Width  = (int)(r.Width  * ScaleFactor);
         r.Height = (int)(r.Height * ScaleFactor);
     }

     // Перевод глобальных координат в экранные
     public void GlobalRectPosToDrawRectPos(ref Rectangle r)
     {
         r.Offset(ScrollExtent);

         r.X = (int)(r.X * ScaleFactor);
         r.Y = (int)(r.Y * ScaleFactor);
     }


     #region Private Data
     ViewType _viewType; // текущий вид
     int _screenXSize; // размеры в пикселах
     Point _scrollExtent = new Point(0, 0); // координаты левого верхнего угла
     float _scaleFactor = 1;
     #endregion
 }
}
