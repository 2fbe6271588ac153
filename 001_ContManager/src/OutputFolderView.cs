/*
 * A right-pointing folder whose output ports are linked to an input folder by dragging. A
 * left-button drag past a small threshold shows a temporary link view that follows the pointer.
 * Releasing it over an InputFolderView connects the two folders in both directions. Connecting
 * matches each input port's tags against this folder's output ports, and a count of accepted
 * connections drives a small indicator on the header. The class also adds a rename menu item and
 * draws the channel name beside the folder when that name differs from the model name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class OutputFolderView : FolderView
    {
        /// <summary>
        /// Typed store for the channel. Field initializers run before the base constructor, so the
        /// value the base assigns through the overridden Channel setter is kept.
        /// </summary>
        private OutputPort _channel = null;

        /// <summary>
        /// Temporary link view that exists only while a drag is in progress.
        /// </summary>
        LinkObjectView olv = null;
        /// <summary>
        /// Header link point, shown only while IsConnected; it stays null when the folder has no
        /// header.
        /// </summary>
        LinkObjectView _connectionIndicator;
        /// <summary>
        /// Number of accepted connections, never reduced below zero.
        /// </summary>
        private int _conntectionsCount=0;

        public OutputFolderView (OutputPort c): base(c)
        {
            Init();
        }

        public OutputFolderView(OutputPort c, bool alwaysMinimal)
            : base(LinkDirection.ERight, c, alwaysMinimal)
        {
            Init();
        }

        private void Init()
        {
            // The indicator is created hidden at 16 x 12 and attached to the header, so folders
            // without a header get none.
            if (header != null)
            {
                _connectionIndicator = new LinkObjectView(null);
                _connectionIndicator.Size = new Size(16, 12);
                _connectionIndicator.SetName(string.Empty);
                _connectionIndicator.PinColor = Color.LightGray;
                _connectionIndicator.Visible = false;
                header.AddLinkPoint(_connectionIndicator);
            }
            FillContextMenu();
        }

        private void FillContextMenu()
        {
            ToolStripItem ti = ContextMenu.Items.Add("Переименовать");
            ti.Click += new EventHandler(RenameMenu_Click);
        }

        public void RenameMenu_Click(object sender, EventArgs e)
        {
            // Opens the rename dialog at the folder's on-screen position, found by converting
            // Position to drawing and then screen coordinates. The text the dialog returns is then
            // assigned to Name before the main view is repainted.
            RenameForm frm = new RenameForm();
            Point formLocation = Position;
            ConfiguratorUI.MainView.ViewDrawParams.GlobalPointToDrawPoint(ref formLocation);
            formLocation = ConfiguratorUI.MainView.PointToScreen(formLocation);
            frm.Location = formLocation;
            frm.TextValue = Name;
            frm.ShowDialog();
            Name = frm.TextValue;
            ConfiguratorUI.MainView.Refresh();
        }

        public override Port Channel
        {
            get
            {
                return _channel;
            }

            protected set
            {
                // The cast means only an OutputPort can be stored.
                _channel = (OutputPort)value;
            }
        }

        const int KSignalNameGap = 2;
        Rectangle _precachedTextRect;

        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            base.Draw(e, aDrawingParams);
            // The label appears only when the channel name differs from its model name. It sits
            // right of the folder, past a 2-pixel gap and past the indicator when that is visible.
            // For example, width 74 with the indicator shown puts it 74+2+16 = 92 pixels right of
            // Position and 1 pixel down. Its font is 10 times ScaleFactor, so a scale of 1.5 gives
            // 15.
            if (_channel.Name != _channel.ModelName)
            {
                Point textPosition = Position;
                int textPositionGap = Size.Width + KSignalNameGap + ((_connectionIndicator != null && _connectionIndicator.Visible) ? _connectionIndicator.Size.Width : 0);
                textPosition.Offset(textPositionGap, 1);
                int textSize = (int)(10 * aDrawingParams.ScaleFactor);
                StringFormat textFormat = new StringFormat();
                textFormat.LineAlignment = StringAlignment.Center;
                Font inputTextFont = new Font("Tahoma", textSize);
                Rectangle textBounds = new Rectangle(textPosition, e.Graphics.MeasureString(_channel.Name, inputTextFont).ToSize());
                // Keeps the label rectangle in global coordinates, before it is converted for
                // drawing.
                _precachedTextRect = textBounds;
                aDrawingParams.GlobalRectPosToDrawRectPos(ref textBounds);
                e.Graphics.FillRectangle(TextUtils.TextBgBrush, textBounds);
                e.Graphics.DrawRectangle(TextUtils.TextFramePen, textBounds);
                aDrawingParams.GlobalPointToDrawPoint(ref textPosition);
                e.Graphics.DrawString(_channel.Name, inputTextFont, TextUtils.TextBrush, textPosition);
            }
            // The drag link is drawn last, over the folder.
            if (olv != null)
                olv.Draw(e, aDrawingParams);
        }

        Point _dragStartPosition;

        public override void OnMouseDown(MouseEventArgs e, Point realPoint)
        {
            // Records the press point that the drag threshold is measured from.
            _dragStartPosition = realPoint;
        }

        const double KDragTreshold = 10.0;
        public override void OnMouseMove(MouseEventArgs e, Point realPoint)
        {
            if (e.Button != MouseButtons.Left)
                return;
            if (olv == null)
            {
                // A drag starts once the squared distance exceeds 100, that is, more than 10
                // pixels. A move of (6,8) gives 100 and does not start one; (7,8) gives 113 and
                // does.
                if (Math.Pow(realPoint.X - _dragStartPosition.X, 2) + Math.Pow(realPoint.Y - _dragStartPosition.Y, 2) > KDragTreshold * KDragTreshold)
                {
                    olv = new LinkObjectView(null);
                    olv.Direction = LinkDirection.ELeft;
                    olv.SetName(Channel.Name);
                    olv.MoveTo(realPoint);
                    olv.Visible = true;
                }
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
                // The drag is cleared first, then the drop target is found in two steps: the
                // object under the point, then its topmost part. Only an exact InputFolderView
                // connects; any other result ends the drag with no effect.
                olv = null;
                BaseObjectView topView = ConfiguratorUI.MainView.GetObjectUnderPoint(realPoint);
                if (topView == null) return;
                BaseObjectView targetObject = topView.GetTopObjectForCoords(realPoint, ConfiguratorUI.MainView.ViewDrawParams);
                if (targetObject == null) return;
                if (targetObject.GetType() == typeof(InputFolderView))
                {
                    InputFolderView destInFldr = (InputFolderView)targetObject;
                    MutualConnect(destInFldr);
                }
            }
            base.OnMouseUp(e, realPoint);
        }

        public void MutualConnect(InputFolderView destInFldr)
        {
            // Connects this folder to the target, then looks for the mirror pair. That pair is an
            // output folder named like the target in the target model's view and an input folder
            // named like this one in this model's view. The reverse link is made only when both
            // are found.
            ConnectToInputFolder(destInFldr);
            // установить связь от правого к левому
            OutputFolderView ofld = (OutputFolderView)destInFldr.Model.Manager.View.OutputFolder.GetViewByName(destInFldr.Name);
            InputFolderView ifld = (InputFolderView)Model.Manager.View.InputFolder.GetViewByName(Name);
            if (ofld!=null && ifld!=null)
            {
                ofld.ConnectToInputFolder(ifld);
            }

        }

        public void MutualDisconnect(InputFolderView destInFldr)
        {
            // Undoes MutualConnect, using the same name lookup for the reverse direction.
            DisconnectFromInputFolder(destInFldr);
            // отменить связь от правого к левому
            OutputFolderView ofld = (OutputFolderView)destInFldr.Model.Manager.View.OutputFolder.GetViewByName(destInFldr.Name);
            InputFolderView ifld = (InputFolderView)Model.Manager.View.InputFolder.GetViewByName(Name);
            if (ofld != null && ifld != null)
            {
                ofld.DisconnectFromInputFolder(ifld);
            }
        }
        public void ConnectToInputFolder(InputFolderView fldr)
        {
            // For each input port of the target, its tags are tried in order, and the first one
            // that matches an output port here adds that port to the input channel. Ports with no
            // matching tag are left alone. The target is then told about this folder and the
            // connection count rises.
            foreach (BaseObjectView v in fldr)
            {
                if (v.GetType() == typeof(InputPortView))
                {
                    InputPortView ipv=(InputPortView)v;
                    OutputPort p=null;
                    
                    foreach (string tag in ipv.DisplayingChannel.Tags)
                    {
                        p = FolderContainsOutputTagged(tag);
                        if (p != null)
                        {
                            ipv.DisplayingChannel.AddOutput(p);
                            break;
                        }
                    }
                }
            }
            fldr.ConnetOutputFolderView(this);
            AcceptConnection();
        }

        public void DisconnectFromInputFolder(InputFolderView fldr)
        {
            // Mirrors ConnectToInputFolder: it removes the same tag-matched outputs and lowers the
            // count.
            foreach (BaseObjectView v in fldr)
            {
                if (v.GetType() == typeof(InputPortView))
                {
                    InputPortView ipv = (InputPortView)v;
                    OutputPort p = null;

                    foreach (string tag in ipv.DisplayingChannel.Tags)
                    {
                        p = FolderContainsOutputTagged(tag);
                        if (p != null)
                        {
                            ipv.DisplayingChannel.RemoveOutput(p);
                            break;
                        }
                    }
                }
            }
            fldr.DisconnetOutputFolderView(this);
            AcceptDisconnection();
        }

        public OutputPort FolderContainsOutputTagged(string p)
        {
            // Returns the channel of the first direct OutputPortView child tagged with the given
            // value, or null.
            foreach (BaseObjectView v in this)
            {
                if (v.GetType() == typeof(OutputPortView))
                {
                    OutputPortView opv = (OutputPortView)v;
                    if (opv.DisplayingChannel.IsTagged(p))
                        return opv.DisplayingChannel;
                }
            }
            return null;
        }

        public void AcceptConnection()
        {
            _conntectionsCount++;
            OnOutputConnectionChange();
        }

        public void AcceptDisconnection()
        {
            // Ignored at zero, so repeated disconnects cannot push the count negative; the
            // indicator shows only while the count is above zero.
            if (_conntectionsCount > 0)
            {
                _conntectionsCount--;
                OnOutputConnectionChange();
            }
        }

        private void OnOutputConnectionChange()
        {
            if (_connectionIndicator != null)
                _connectionIndicator.Visible = IsConnected;
        }

        public virtual bool IsConnected
        {
            get { return _conntectionsCount > 0; }
        }
    }

    /// <summary>
    /// Shared brushes and pen for the name labels drawn beside folders.
    /// </summary>
    class TextUtils
    {
        public static Brush TextBrush = Brushes.Black;
        public static Pen TextFramePen = Pens.LightGray;
        public static Brush TextBgBrush = Brushes.LemonChiffon;
    }

}
