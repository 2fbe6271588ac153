/*
 * Draws an input port in the diagram and lets the user edit which outputs feed it. The view
 * subscribes to the port's OutputsChanged event and rebuilds one OutputLpView child per linked
 * output, so child position i stands for output i. The index-based name, get and remove methods
 * rely on that match. Drawing adds a merge-mode icon on a background colour chosen by
 * GetColorByMerging, plus an arrow and the label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class InputPortView : PortView
    {
        InputPort _displayedCnt = null;

        public InputPortView(string name, InputPort displayedCnl)
            : base(LinkDirection.ELeft, name, false)
        {
            _displayedCnt = displayedCnl;
            // Keeps the child link points in step with the model. They are rebuilt only when the
            // port reports a change.
            displayedCnl.OutputsChanged += new InputPort.OnOutputsChanged(displayedCnl_OutputsChanged);

            FillContextMenu();

            // The size comes from CalculateGroupSize below, which reserves room for the icon.
            Size = CalculateGroupSize();
        }

        void displayedCnl_OutputsChanged()
        {
            UpdateLPs();
        }

        private void FillContextMenu()
        {
            ToolStripItem menuItem = ContextMenu.Items.Add("Редактировать порт воздействий");
            menuItem.Click += new EventHandler(AddMenu_Click);
        }


        /// <summary>
        /// Opens a modal selection form for the port and disposes it once closed; a double-click
        /// does the same.
        /// </summary>
        public void AddMenu_Click(object sender, EventArgs e)
        {
            SelectObjectForm f = new SelectObjectForm(_displayedCnt);
            f.ShowDialog();
            f.Dispose();
        }

        public override void OnMouseDoubleClick(MouseEventArgs e, Point realPoint)
        {
            SelectObjectForm f = new SelectObjectForm(_displayedCnt);
            f.ShowDialog();
            f.Dispose();
        }

        public InputPort DisplayingChannel
        {
            get { return _displayedCnt; }
        }

        /// <summary>
        /// Clears all children and adds one blank link point per output, so their order matches the
        /// port's output indices.
        /// </summary>
        public void UpdateLPs()
        {
            RemoveAllLinkPoints();

            for (int i = 0; i < _displayedCnt.OutputsCount(); i++)
            {
                AddLinkPoint(new OutputLpView());
            }
        }

        public override bool IsConnected
        {
            get
            {
                return _displayedCnt.IsConnected;
            }
        }


        public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
        {
            if (_displayedCnt == null) return;

            // The icon sits flush with the right edge, two pixels down, in global coordinates that
            // are converted to drawing coordinates next.
            Point iconPos = new Point(Position.X + Size.Width - InputPortDrawHelper.Instance.IconSize.Width, Position.Y + 2);
            aDrawingParams.GlobalPointToDrawPoint(ref iconPos);
            Rectangle iconRect = new Rectangle(iconPos, InputPortDrawHelper.Instance.IconSize);
            Brush iconBkBrush = new SolidBrush(GetColorByMerging(_displayedCnt.Merging));
            // The background is grown by 1 pixel horizontally and 2 vertically on each side, then
            // moved 1 pixel left, so it frames the icon.
            iconRect.Inflate(1, 2);
            iconRect.Offset(-1, 0);
            e.Graphics.FillRectangle(iconBkBrush, iconRect);
            iconBkBrush.Dispose();

            InputPortDrawHelper.Instance.DrawIcon(e, iconPos, _displayedCnt.Merging);

            Point arrowPos = Position;
            aDrawingParams.GlobalPointToDrawPoint(ref arrowPos);
            arrowPos.Offset(Size.Width, 0);
            DrawTriangleSide(e.Graphics, Pens.Black, arrowPos, size.Height);


            Point textPosition = Position;
            textPosition.Offset(1, 1);
            // The text width excludes the grown icon rectangle, so the label does not run under
            // the icon.
            Rectangle textInfo = new Rectangle(textPosition, new Size(Size.Width - iconRect.Width, Size.Height));
            DrawText(e, aDrawingParams, textInfo);

            base.Draw(e, aDrawingParams);
        }

        /// <summary>
        /// Each merge mode gets a fixed fill colour; any value not listed stays white.
        /// </summary>
        private Color GetColorByMerging(MergeType mt)
        {
            Color clresult = Color.White;
            switch (mt)
            {
                case MergeType.ESingle:
                    {
                        clresult = Color.White;
                        break;
                    }
                case MergeType.EMin:
                    {
                        clresult = Color.LightBlue;
                        break;
                    }
                case MergeType.EMax:
                    {
                        clresult = Color.LightCoral;
                        break;
                    }
                case MergeType.ESum:
                    {
                        clresult = Color.LightSeaGreen;
                        break;
                    }
                case MergeType.EAllEqalToParam:
                    {
                        clresult = Color.SeaShell;
                        break;
                    }
                case MergeType.EAnyEqalToParam:
                    {
                        clresult = Color.Coral;
                        break;
                    }
                case MergeType.ESumEqalToParam:
                    {
                        clresult = Color.SeaGreen;
                        break;
                    }
                case MergeType.EAllGtThanParam:
                    {
                        clresult = Color.Blue;
                        break;
                    }
                case MergeType.EAnyGtThanParam:
                    {
                        clresult = Color.Red;
                        break;
                    }
                case MergeType.ESumGtThanParam:
                    {
                        clresult = Color.Green;
                        break;
                    }
                case MergeType.EAllLtThanParam:
                    {
                        clresult = Color.MediumBlue;
                        break;
                    }
                case MergeType.EAnyLtThanParam:
                    {
                        clresult = Color.MediumPurple;
                        break;
                    }
                case MergeType.ESumLtThanParam:
                    {
                        clresult = Color.MediumSpringGreen;
                        break;
                    }
            }
            return clresult;
        }

        /// <summary>
        /// Indices at or past the output count are ignored.
        /// </summary>
        public void SetName(String name, int index)
        {
            if (index >= _displayedCnt.OutputsCount()) return;
            _displayedCnt.Output(index).Name = name;
        }

        /// <summary>
        /// Visibility is also stored on the port model, so the getter reflects the model even if it
        /// was changed elsewhere.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return _displayedCnt.Visible;
            }
            set
            {
                _displayedCnt.Visible = value;
                base.Visible = value;
            }
        }

        public String GetName(int index)
        {
            if (index >= _displayedCnt.OutputsCount()) return String.Empty;
            return _displayedCnt.Output(index).Name;
        }

        /// <summary>
        /// Widens the base size by the icon width plus one pixel of spacing.
        /// </summary>
        public override Size CalculateGroupSize()
        {
            Size s = base.CalculateGroupSize();
            s.Width += InputPortDrawHelper.Instance.IconSize.Width + 1;
            return s;
        }

        public OutputPort GetObject(int index)
        {
            if (index >= _displayedCnt.OutputsCount()) return null;
            return _displayedCnt.Output(index);
        }

        /// <summary>
        /// Removes the output at index from the port, which unlinks it in the model.
        /// </summary>
        public void RemoveObject(int index)
        {
            _displayedCnt.RemoveOutput(_displayedCnt.Output(index));
        }
    }
}
