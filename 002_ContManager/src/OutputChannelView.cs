/*
 * Diagram view of an OutputChannel. Its context menu renames the channel, recording the rename as
 * an undoable command, or edits its command list. Draw fills the background when the channel has
 * instructions. It also draws a label with the channel's own name when that differs from the model
 * name. Dragging more than 10 pixels from the press point creates a temporary link marker that
 * follows the cursor. Releasing the mouse over an InputChannelView adds this channel as an output
 * of that view's channel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class OutputChannelView : LPGroupObjectView
    {
        private OutputChannel _displayedCnt = null;
        private Rectangle _precachedTextRect = new Rectangle();
        private Point _dragStartPosition;
        private LinkObjectView olv;

        public OutputChannelView(String name, OutputChannel displayedCnl)
            : base(LinkDirection.ERight, name, false)
        {
            _displayedCnt = displayedCnl;
            FillContextMenu();
        }

        /// <summary>
        /// Shows the model name when a channel is attached. The setter ignores any value.
        /// </summary>
        public override String GroupName
        {
            get
            {
                if (_displayedCnt != null)
                    return _displayedCnt.ModelName;
                else
                    return base.GroupName;
            }
            set
            {
            }
        }
        
        private void FillContextMenu()
        {
            ToolStripItem item = ContextMenu.Items.Add("Переименовать");
            item.Click += new EventHandler(RenameMenu_Click);
            ContextMenu.Opening += new System.ComponentModel.CancelEventHandler(ContextMenu_Opening);

            item = ContextMenu.Items.Add("Изменить список команд");
            item.Click += new EventHandler(EditCmdMenu_Click);
        }

        void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Items[0] is the rename item because FillContextMenu adds it first. The edit item
            // stays enabled, and its handler returns when there is no channel.
            ContextMenu.Items[0].Enabled = (_displayedCnt != null);
        }

        public void EditCmdMenu_Click(object sender, EventArgs e)
        {      
            if (_displayedCnt == null) 
                return;

            EditComandsForm ecf = new EditComandsForm(_displayedCnt);
            ecf.ShowDialog();
            MonitorUI.MainView.Refresh();
        }

        public void RenameMenu_Click(object sender, EventArgs e)
        {
            RenameForm rf = new RenameForm();
            Point pos = Position;
            // Position is converted from global to drawing coordinates and then to screen
            // coordinates, so the dialog opens over this view.
            MonitorUI.MainView.ViewDrawParams.GlobalPointToDrawPoint(ref pos);
            pos = MonitorUI.MainView.PointToScreen(pos);
            rf.Location = pos;
            rf.TextValue = _displayedCnt.Name;
            if (rf.ShowDialog() != DialogResult.OK) return;

            CommandChange<String> cmd = new CommandChange<String>(_displayedCnt.Name, rf.TextValue, _displayedCnt.SetName);
            MonitorUI.MainManager.AddCommand(cmd);

            _displayedCnt.Name = rf.TextValue;
            MonitorUI.MainView.Refresh();
        }

        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            if (_displayedCnt == null)
                return;
            if (_displayedCnt.GetInstructionsCount() > 0)
            {
                Rectangle r = new Rectangle(Position, Size);
                aDrawingParams.GlobalRectToDrawRect(ref r);
                e.Graphics.FillRectangle(Brushes.LightYellow, r);
            }

            base.Draw(e, aDrawingParams);
            
            if (_displayedCnt.Name != _displayedCnt.ModelName)
            {
                Point textOutPos = Position;
                textOutPos.Offset(Size.Width + 2, 1);

                // The label font follows the zoom level. For example, ScaleFactor 1.5 gives 15 pt,
                // and fractions are truncated.
                int fontSize = (int)(10 * aDrawingParams.ScaleFactor);

                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                Font font = new Font("Tahoma", fontSize);
                Rectangle r = new Rectangle(textOutPos, e.Graphics.MeasureString(_displayedCnt.Name, font).ToSize());
                _precachedTextRect = r;
                // Only the position is converted, because the size was measured with the already
                // scaled font.
                aDrawingParams.GlobalRectPosToDrawRectPos(ref r);
                e.Graphics.FillRectangle(Brushes.LemonChiffon, r);
                e.Graphics.DrawRectangle(Pens.LightGray, r);
                aDrawingParams.GlobalPointToDrawPoint(ref textOutPos);
                e.Graphics.DrawString(_displayedCnt.Name, font, Brushes.DarkSlateGray, textOutPos);               
                font.Dispose();
                format.Dispose();
            }

            if (olv != null)
                olv.Draw(e, aDrawingParams);
        }

        public override LinkObjectView CreateLinkPoint()
        {
            return null;
        }

        public override void OnMouseDown(MouseEventArgs e, Point realPoint)
        {
            _dragStartPosition = realPoint;            
        }

        public override void OnMouseMove(MouseEventArgs e, Point realPoint)
        {
            if (e.Button != MouseButtons.Left)
                return;
            // A squared distance above 100 means the cursor moved more than 10 pixels before a
            // link marker is created.
            if ((olv == null) && (Math.Pow(realPoint.X - _dragStartPosition.X, 2) +
                                     Math.Pow(realPoint.Y - _dragStartPosition.Y, 2) > 100))
            {
                olv = new LinkObjectView(null);
                olv.Direction = LinkDirection.ELeft;
                olv.PointName = _displayedCnt.Name;
                olv.MoveTo(realPoint);
            }
            if (olv != null)
            {
                olv.MoveTo(realPoint);
            }

        }

        public override void OnMouseUp(MouseEventArgs e, Point realPoint)
        {
            if (olv != null)
            {
                // The marker is cleared first, so it stops being drawn whatever the drop hits.
                olv = null;
                BaseObjectView topView = MonitorUI.MainView.GetObjectUnderPoint(realPoint);
                if (topView == null)
                    return;
                BaseObjectView targetObject = topView.GetTopObjectForCoords(realPoint, MonitorUI.MainView.ViewDrawParams);

                if (targetObject == null)
                    return;
                // The check is on the exact type, so only InputChannelView itself accepts the
                // link, not subclasses.
                if (targetObject.GetType() == typeof(InputChannelView))
                {
                    InputChannelView icv = (InputChannelView)targetObject;

                    icv.DisplayingChannel.AddOutput(_displayedCnt);
                }
            }
            base.OnMouseUp(e, realPoint);
        }
    }
}
