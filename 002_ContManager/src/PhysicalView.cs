/*
 * Canvas showing the selected Plan's image, with that plan's physical objects drawn through
 * GenericView under the current scroll and scale. Text dropped on it is read as an index into
 * MainManager's objects. The matching DdoManager creates a PhysicalManager at the drop point,
 * which joins the plan and raises DroppedSucessfully. NavigateTo finds a device in any plan,
 * selects that plan and the device, and animates both scroll bars toward it. The mouse wheel zooms
 * either the plan's own scale or the view's scale, depending on the mode switched by
 * SwitchScaleMode.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace ContManager
{
    public class PhysicalView : GenericView
    {
        private Plan                _curPlan = null;

        public delegate void DdoManagerPassDelegate(DdoManager selected);
        private DdoManagerPassDelegate _droppedSucessfully;
        
        protected bool _scaleModeEnabled = false;

        public PhysicalView()
        {
            viewDrawParams = new DrawParams(ViewType.EPhysicalView);
        }

        public Plan SelectedPlan
        {
            get
            {
                return _curPlan;
            }
            set
            {
                // Deselects first so objects selected on the previous plan do not stay selected.
                // With no plan, the view is invalidated to clear the old image.
                Deselect();
                _curPlan = value;
                if (_curPlan != null)
                    CanvasSize = _curPlan.PlanImage.Size;
                else
                    Invalidate();
            }
        }

        public override int GetObjectsCount()
        {
            // The count is 0 without a manager, even when a plan is selected.
            if ((_curPlan == null) || (MonitorUI.MainManager == null))
                return 0;

            return _curPlan.GetObjectsCount();
        }

        public override BaseObjectView GetObject(int i)
        {
            if (_curPlan == null)
                return null;

            return _curPlan.GetObject(i).View;
        }

        public void OnPlanChanged(Plan selected)
        {
            SelectedPlan = selected;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // WinForms sends wheel messages to the focused control, so taking focus enables
            // zooming. Like the two empty handlers below, this does not call the base handler.
            this.Focus();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Drawing parameters are refreshed before anything is painted. The plan image is drawn
            // before base.OnPaint so the objects appear on top of it.
            viewDrawParams.ScrollExtent = this.AutoScrollPosition;
            viewDrawParams.ScaleFactor  = ScaleFactor;

            if (SelectedPlan != null)
            {
                Rectangle r = new Rectangle(new Point(0, 0), SelectedPlan.PlanImage.Size);
                viewDrawParams.GlobalRectToDrawRect(ref r);
                e.Graphics.DrawImage(SelectedPlan.PlanImage, r);
            }
            base.OnPaint(e);
        }

        public event DdoManagerPassDelegate DroppedSucessfully
        {
            add { _droppedSucessfully += value; }
            remove { _droppedSucessfully -= value; }
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if (SelectedPlan != null)
            {
                String indxStr = drgevent.Data.GetData(DataFormats.Text).ToString();
                Point dropPointClient = this.PointToClient(new Point(drgevent.X, drgevent.Y));

                // The drop point goes from screen to client coordinates, then to global canvas
                // coordinates.
                ClickToGlobalCoords(ref dropPointClient);

                lastUsedPoint = dropPointClient;

                int idxToAdd;
                // Text that is not a number ends the drop without repainting. An index outside
                // MainManager's range is ignored.
                if (!Int32.TryParse(indxStr, out idxToAdd)) return;
                if ((idxToAdd >= 0) && (idxToAdd < MonitorUI.MainManager.GetObjectsCount()))
                {
                    DdoManager ddoToAdd = (DdoManager)MonitorUI.MainManager.GetObject(idxToAdd);
                    PhysicalManager createdPhysical = ddoToAdd.CreatePhysicalManager(dropPointClient);
                    if (createdPhysical != null)
                    {
                        SelectedPlan.AddObject(createdPhysical);                        
                        if (_droppedSucessfully != null)
                            _droppedSucessfully(ddoToAdd);
                    }
                }
                                
                Invalidate();
            }
        }


        protected override void OnDragEnter(System.Windows.Forms.DragEventArgs drgevent)
        {
            if (drgevent.Data.GetDataPresent(DataFormats.Text))
                drgevent.Effect = DragDropEffects.Copy;
            else
                drgevent.Effect = DragDropEffects.None;

            base.OnDragEnter(drgevent);
        }

        public void SwitchScaleMode()
        {
            _scaleModeEnabled = !_scaleModeEnabled;
        }

        public void NavigateTo(PhysicalManager devToSee)
        {
            PlanController ctrl = MonitorUI.PlanControllerStatic;
            for (int i = 0; i < ctrl.GetPlansCount(); i++ )
            {
                for (int j = 0; j < ctrl.GetPlan(i).GetObjectsCount(); j++)
                {
                    if (ctrl.GetPlan(i).GetObject(j) == devToSee)
                    {
                        MonitorUI.PlansView.SelectPlan(i);
                        Deselect();
                        AppendSelectedObject(devToSee.View);
                        int scrX, scrY;
                        // Centers the device in the view. Example: a device at (900, 700) in a
                        // 600x400 view gives (600, 500). Negative values become 0, and values
                        // above the canvas size become size minus 1.
                        scrX = devToSee.View.Position.X - Size.Width / 2;
                        scrY = devToSee.View.Position.Y - Size.Height / 2;
                        scrX = scrX < 0 ? 0 : scrX;
                        scrX = scrX > CanvasSize.Width ? CanvasSize.Width - 1 : scrX;
                        scrY = scrY < 0 ? 0 : scrY;
                        scrY = scrY > CanvasSize.Height ? CanvasSize.Height - 1 : scrY;
                        // Fixed ids 1 and 2 make a second navigation replace the running scroll
                        // animations. Each runs 15 frames, about half a second at 33 ms. The
                        // horizontal one waits one extra tick.
                        AnimationEngine.Instance.AddTask(new IntAnimationTask(1, new IntAnimationTask.SetIntDelegate(SetHorizontalScrollAnimDelegate), HorizontalScroll.Value, scrX, 15, 1));
                        AnimationEngine.Instance.AddTask(new IntAnimationTask(2, new IntAnimationTask.SetIntDelegate(SetVerticalScrolAnimDelegate), VerticalScroll.Value, scrY, 15, 0));
                    }
                }
            }
        }

        public void SetVerticalScrolAnimDelegate(int val)
        {
            // Only the vertical setter repaints, and both animations run on the same ticks.
            VerticalScroll.Value = val;
            Invalidate();
        }

        public void SetHorizontalScrollAnimDelegate(int val)
        {
            HorizontalScroll.Value = val;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            
            if (_scaleModeEnabled && (SelectedPlan != null))
            {
                // Each wheel notch changes the scale by 0.05, with the sign of Delta giving the
                // direction.
                SelectedPlan.Scale += 0.05f * (e.Delta >= 0 ? 1 : -1);
                Invalidate();
            }
            else
            {
                ScaleFactor = ScaleFactor + 0.05f * (e.Delta >= 0 ? 1 : -1);
            }
        }
    }

}
