/*
 * Shows an input channel as a group view with one link point per channel output and a merge-type
 * icon at its right edge. Subscribing to OutputsChanged keeps the link points in step with the
 * outputs, and the index accessors read, rename or remove outputs.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ContManager
{
 public class InputChannelView : LPGroupObjectView 
 {
     private InputChannel _displayedCnt;

     public InputChannelView(string name, InputChannel displayedCnl)
         : base(LinkDirection.ELeft, name, false)
     {
         _displayedCnt = displayedCnl;
         // From here on, each outputs change rebuilds the link points.
         displayedCnl.OutputsChanged += new InputChannel.OnOutputsChanged(displayedCnl_OutputsChanged);
         FillContextMenu();
     }

     void displayedCnl_OutputsChanged()
     {
        UpdateLPs();
     }

     private void FillContextMenu()
     {
         ToolStripItem mi = ContextMenu.Items.Add("Редактировать входной канал");
         mi.Click += new EventHandler(AddMenu_Click);
     }

     public void AddMenu_Click(Object sender, EventArgs e)
     {
          // The dialog is modal, and the form is disposed once it closes.
          SelectObjectForm m = new SelectObjectForm(_displayedCnt);
          m.ShowDialog();
          m.Dispose();
     }

     public InputChannel DisplayingChannel
     {
         get { return _displayedCnt; }
     }

     public void UpdateLPs()
     {
         // Clearing and then re-adding keeps one link point per output, so three outputs give
         // three points.
         RemoveAllLinkPoints();
         for (int i = 0; i < _displayedCnt.OutputsCount(); i++)
         {
             AddLinkPoint();
         }
     }

     public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
     {
         if (_displayedCnt == null)
             return;

         Point pt;
         Rectangle r;
         Brush b;
         int pad = 2;

         Point curFixedPoint = Position;

         // The icon is flush with the group's right edge and pad below its top. Only the point is
         // converted to screen coordinates; the icon size stays unscaled.
         pt =  new Point(curFixedPoint.X + Size.Width - InputChannelDrawHelper.Instance.IconSize.Width, Position.Y + pad);
         aDrawingParams.GlobalPointToDrawPoint(ref pt);
         
         r = new Rectangle(pt, InputChannelDrawHelper.Instance.IconSize);
         b = new SolidBrush(GetColorByMerging(_displayedCnt.Merging));
         // Inflate(1, 2) then Offset(-1, 0) turns x..x+w, y..y+h into x-2..x+w, y-2..y+h+2. That
         // gives a 2-pixel margin on the left, top and bottom, and none on the right.
         r.Inflate(pad/2, pad);
         r.Offset(-pad/2, 0);
         e.Graphics.FillRectangle(b, r);
         e.Graphics.DrawRectangle(Pens.Black, r);
         InputChannelDrawHelper.Instance.DrawIcon(e, pt, _displayedCnt.Merging);
         b.Dispose();
         base.Draw(e, aDrawingParams); 
     }

     private Color GetColorByMerging(MergeType mt)
     {
         // Merge types not listed fall through to white, the same as ESingle.
         Color ret = Color.White;
         switch (mt)
         {
             case MergeType.ESingle: return Color.White;
             case MergeType.EMin: return Color.LightBlue;
             case MergeType.EMax: return Color.LightCoral;
             case MergeType.ESum: return Color.LightSeaGreen;
             case MergeType.EAllEqalToParam: return Color.SeaShell;
             case MergeType.EAnyEqalToParam: return Color.Coral;
             case MergeType.ESumEqalToParam: return Color.SeaGreen;
             case MergeType.EAllGtThanParam: return Color.Blue;
             case MergeType.EAnyGtThanParam: return Color.Red;
             case MergeType.ESumGtThanParam: return Color.Green;
             case MergeType.EAllLtThanParam: return Color.MediumBlue;
             case MergeType.EAnyLtThanParam: return Color.MediumPurple;
             case MergeType.ESumLtThanParam: return Color.MediumSpringGreen;
         }
         return ret;
     }

     public override LinkObjectView CreateLinkPoint()
     {
         return new OutputLpView(); 
     }


     public void SetName(string name, int index)
     {
         // An index at or past OutputsCount is ignored. The name is stored on the OutputChannel
         // itself.
         if (index >= _displayedCnt.OutputsCount())
             return;

         _displayedCnt.Output(index).Name = name;
     }

     public string GetName(int index)
     {
         // An index at or past OutputsCount gives an empty string.
         if (index >= _displayedCnt.OutputsCount())
             return String.Empty;

         return _displayedCnt.Output(index).Name;
     }

     public override void CalculateGroupSize()
     {
         base.CalculateGroupSize();
         // Adds the icon width plus the 2-pixel left margin that Draw paints around the icon.
         Size = new Size(Size.Width + InputChannelDrawHelper.Instance.IconSize.Width + 2, Size.Height);
     }

     public OutputChannel GetObject(int index)
     {
         // Uses the same bound as GetName but returns null.
         if (index >= _displayedCnt.OutputsCount())
             return null;
         return _displayedCnt.Output(index);
     }

    public void RemoveObject(int index)
    {
        // The output is fetched by index and then removed from the channel by identity.
        _displayedCnt.RemoveOutput(_displayedCnt.Output(index));
    }
 }
}
