/*
 * Shows the selected plan's image with its placed points drawn on top. The user can drop points
 * from the physical objects list onto the plan, and the mouse wheel zooms either the view or the
 * plan's scale. Selecting a point shows its state styles in the property grid, and a successful
 * drop is reported through DroppedSucessfully.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
	public class PhysicalView : GenericView
	{
        public delegate void DdoManagerPassDelegate(PhysicalManager selected);
        private DdoManagerPassDelegate DroppedSucessfullyHandler;
        
        private Plan _curPlan = null;
        protected bool _scaleModeEnabled = false;

		public PhysicalView()
		{
            viewDrawParams = new DrawParams(ViewType.EPhysicalView);
		}

        public Plan SelectedPlan
        {
            get { return _curPlan; }
            // A plan with an image resizes the canvas to that image; clearing the plan only
            // repaints.
            set 
            {
                _curPlan = value;
                if (_curPlan != null)
                {
                  if ( _curPlan.PlanImage != null )
                  CanvasSize = _curPlan.PlanImage.Size;
                }
                else Invalidate();
            }
        }

        /// <summary>
        /// With no main manager loaded, nothing is counted, even if a plan is selected.
        /// </summary>
        public override int GetObjectsCount() {
            if ( _curPlan == null || ConfiguratorUI.MainManager == null)
                return 0;
            return _curPlan.GetObjectsCount();
        }

        public override BaseObjectView GetObject(int i) {
            if (_curPlan == null)
                return null;
            return _curPlan.GetObject(i).View;
        }

        /// <summary>
        /// Clears the selection only when a different plan arrives, so reselecting the same plan
        /// keeps it.
        /// </summary>
        public void OnPlanChanged(Plan selected)
        {
            if (SelectedPlan != selected)
            {
                Deselect();
                SelectedPlan = selected;
            }
        }       

        /// <summary>
        /// The plan image is drawn at the global origin through the same transform as the objects,
        /// and before base painting, so the points appear over it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            viewDrawParams.ScrollExtent = AutoScrollPosition;
            viewDrawParams.ScaleFactor = ScaleFactor;

            if ( SelectedPlan != null )
              if (SelectedPlan.PlanImage != null)
              {
              Rectangle bgImgDrawRect = new Rectangle(new Point(0, 0), SelectedPlan.PlanImage.Size);
              viewDrawParams.GlobalRectToDrawRect(ref bgImgDrawRect);
              e.Graphics.DrawImage(SelectedPlan.PlanImage, bgImgDrawRect);
              }

            base.OnPaint(e);
        }

        //Исключительно для врапания обработчиков
        public event DdoManagerPassDelegate DroppedSucessfully
        {
            add { DroppedSucessfullyHandler += value; }
            remove { DroppedSucessfullyHandler -= value; }
        }

        /// <summary>
        /// The dropped text must be an index into the physical objects list; text that is not a
        /// number is ignored without repainting. The drop point is converted from screen to client
        /// to global coordinates before the object is moved and added.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if ( SelectedPlan != null )
            {
                String selected_item_idx = drgevent.Data.GetData(DataFormats.Text).ToString();
                Point point = PointToClient(new Point(drgevent.X, drgevent.Y));
                ClickToGlobalCoords( ref point );
                lastUsedPoint = point;

                int idx;
                if (!Int32.TryParse(selected_item_idx, out idx)) return;
                PhysicalManager newObject = ConfiguratorUI.PhysObjectsList.GetPointManager(idx);

                if (newObject != null)
                {
                    newObject.View.MoveTo(point);
                    SelectedPlan.AddObject(newObject);
                    if (DroppedSucessfullyHandler != null) 
                        DroppedSucessfullyHandler(newObject);
                }

                Invalidate();
            }
        }
        protected override void OnDragEnter(DragEventArgs drgevent)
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

        /// <summary>
        /// Only the wheel direction counts: a delta of 120 or 240 both add 0.05. The change goes to
        /// the plan's Scale in scale mode, or to the view's zoom otherwise.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (_scaleModeEnabled && SelectedPlan != null)
            {
                SelectedPlan.Scale += 0.05f * (e.Delta >= 0 ? 1 : -1);
                Invalidate();
            }
            else
            {
                ScaleFactor += 0.05f * (e.Delta >= 0 ? 1 : -1);
            }
        }

        /// <summary>
        /// The grid is given the manager's StateStyles collection rather than the manager itself,
        /// and the label names the related port, which must be set.
        /// </summary>
        protected override void SetSelectForPropertyGrid(BaseObjectView o)
        {
            PhysicalManager manager = (PhysicalManager)o.Manager;
            if (manager == null) return;
            PropGrid.SelectedObject = manager.StateStyles;
            PropGridLabel.Text = "Свойства элемента " + manager.RelatedOutput.Name + ":";
        }
    }
}
