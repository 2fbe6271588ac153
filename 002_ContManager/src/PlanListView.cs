/*
 * Ties a PlanController to a tree of plans and to a list box showing the selected plan's objects,
 * and draws both itself. Each plan becomes a node tagged with its Plan, at construction for
 * existing plans and later through PlanCreated. A plan's StateChanged repaints the tree and
 * refreshes the details when that plan is selected. Selecting a node raises SelectionChanged and
 * fills the details with the plan's objects in a nonzero state. If the plan itself is in a nonzero
 * state, it also moves the physical view to the first such object.
 */
namespace ContManager
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    public class PlanListView
    {
        TreeView _list;
        PlanController _ctrl;
        GroupBox _planGroupBox;
        ListBox _planDetailsList;

        public delegate void PlanPassDelegate(Plan selected);
        event PlanPassDelegate OnSelectionChanged;

        public PlanListView(PlanController plc, TreeView list, ListBox statedetails, GroupBox planGroupBox)
        {
            _ctrl = plc;
            _planGroupBox = planGroupBox;
            _planDetailsList = statedetails;
            _planDetailsList.MouseDoubleClick+=new MouseEventHandler(_planDetailsList_MouseDoubleClick);
            _planDetailsList.DrawItem += new DrawItemEventHandler(_planDetailsList_DrawItem);
            // Owner drawing must be on for DrawItem to be raised for this list.
            _planDetailsList.DrawMode = DrawMode.OwnerDrawFixed;
            _ctrl.PlanCreated += new PlanController.PlanPassDelegate(_ctrl_PlanCreated);

            _list = list;
            _list.DrawMode = TreeViewDrawMode.OwnerDrawText;
            _list.DrawNode += new DrawTreeNodeEventHandler(_list_DrawNode);
            _list.AfterSelect += new TreeViewEventHandler(_list_AfterSelect);
            // Handlers are attached first, so adding the existing plans subscribes to their state
            // changes and selecting the first node runs AfterSelect to fill the details.
            for (int i=0;i<_ctrl.GetPlansCount();i++)
                _ctrl_PlanCreated(_ctrl.GetPlan(i));
            if (_list.Nodes.Count > 0)
                _list.SelectedNode = _list.Nodes[0];
        }

        public void ClearPlans()
        {
            _list.Nodes.Clear();
        }

        void _planDetailsList_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The background is painted even when e.Index is -1, which is the case when there is
            // no item to draw.
            e.DrawBackground();
            if (e.Index < 0)
                return;
            Brush txtBrush=Brushes.Black;
            PhysicalManager obj = (PhysicalManager)_planDetailsList.Items[e.Index];
            string txt = obj.RelatedOutput.Name;
            StateDisplayStyle style = null;
            // A state with no style entry, or any failure in the lookup, leaves style null, and
            // the text is then drawn in purple without the state name.
            try { style = obj.StateStyles[obj.RelatedOutput.State]; }
            catch { style = null; };
            if (style != null)
            {
                txt += " - " + style.Name;
                e.Graphics.FillRectangle(new SolidBrush(style.TextBgColor), e.Bounds);
                txtBrush = new SolidBrush(style.TextColor);
            }
            else txtBrush = Brushes.Purple;
            e.Graphics.DrawString(txt, e.Font, txtBrush, e.Bounds, StringFormat.GenericDefault);
            e.DrawFocusRectangle();
        }

        void _planDetailsList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            PhysicalManager selected = (PhysicalManager)_planDetailsList.SelectedItem;
            if (selected != null)
                MonitorUI.MainPhysicalView.NavigateTo(selected);
        }
        
        void _list_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node.Tag == null)
                return;
            Plan p = (Plan)e.Node.Tag;
            Brush bgBrush, txtBrush;
            // Plan state is compared with EventType values cast to int; any other state draws
            // black text on white.
            switch (p.State)
            {
                case (int)EventType.EMalfunction:
                    bgBrush = Brushes.Yellow;
                    txtBrush = Brushes.Black;
                    break;
                case (int)EventType.EWarning:
                    bgBrush = Brushes.Orange;
                    txtBrush = Brushes.Black;
                    break;
                case (int)EventType.EFire:
                    bgBrush = Brushes.Red;
                    txtBrush = Brushes.White;
                    break;
                default:
                    bgBrush = Brushes.White;
                    txtBrush = Brushes.Black;
                    break;
            }
            // Falls back to the tree's font when the node has none of its own.
            Font f = e.Node.NodeFont;
            if (f == null)
                f = ((TreeView)sender).Font;
            e.Graphics.FillRectangle(bgBrush, e.Bounds);
            e.Graphics.DrawString(p.Name, f, txtBrush, Rectangle.Inflate(e.Bounds,0,0));
            if ((e.State & TreeNodeStates.Selected) != 0)
            {
                Rectangle indicatorRect = e.Bounds;
                // The selection marker is a circle 10 px right of the node text, half the row
                // height across, moved down by a quarter of the row; a 16 px row gives an 8 by 8
                // circle 4 px lower.
                indicatorRect.X = indicatorRect.Right+10;
                indicatorRect.Size = new Size(indicatorRect.Height / 2, indicatorRect.Height / 2);
                indicatorRect.Y += indicatorRect.Height / 2;
                e.Graphics.FillEllipse(Brushes.BlueViolet, indicatorRect);
                Rectangle frameRect=e.Bounds;
                // One pixel less height keeps the frame's bottom edge inside the node bounds.
                frameRect.Height -= 1;
                e.Graphics.DrawRectangle(System.Drawing.Pens.Blue, frameRect);
            }
        }

        void _list_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_list.SelectedNode != null)
            {
                // Listeners hear about the new plan before the details list and group box are
                // updated.
                Plan p = (Plan)_list.SelectedNode.Tag;
                if (OnSelectionChanged != null)
                    OnSelectionChanged(p);
                UpdatePlanDetails(p);
                _planGroupBox.Text = p.Name;
                // For a plan in a nonzero state, the physical view jumps to its first object whose
                // output state is nonzero, and the loop stops there.
                if (p.State != 0)
                {
                    for (int i = 0; i < p.GetObjectsCount(); i++)
                    {
                        if (p.GetObject(i).RelatedOutput.State != 0)
                        {
                            MonitorUI.MainPhysicalView.NavigateTo(p.GetObject(i));
                            return;
                        }
                    }
                }
                
            }
            else
            {
                // With no node selected, listeners get null and the details list and caption are
                // reset.
                if (OnSelectionChanged != null)
                    OnSelectionChanged(null);
                _planDetailsList.Items.Clear();
                _planGroupBox.Text = "План:";
            }
        }

        /// <summary>
        /// Lists only the plan's objects whose related output state is nonzero, so a quiet plan
        /// shows an empty list.
        /// </summary>
        protected void UpdatePlanDetails(Plan newPlan)
        {
            _planDetailsList.Items.Clear();
            for (int i = 0; i < newPlan.GetObjectsCount(); i++)
            {
                if (newPlan.GetObject(i).RelatedOutput.State != 0)
                    _planDetailsList.Items.Add(newPlan.GetObject(i));
            }
        }

        void _ctrl_PlanCreated(Plan newPlan)
        {
            TreeNode tn = _list.Nodes.Add(newPlan.Name);
            tn.Tag = newPlan;
            newPlan.StateChanged += new Plan.StateChangeDelegate(newPlan_StateChanged);
        }

        void newPlan_StateChanged(Plan mod)
        {
            // Repaints so node colours follow the new state; the details are rebuilt only when the
            // changed plan is the selected one.
            _list.Invalidate();
            
            if (_list.SelectedNode != null)
            {
                Plan p = (Plan)_list.SelectedNode.Tag;
                if (p == mod)
                    UpdatePlanDetails(p);
            }
            
        }

        public event PlanPassDelegate SelectionChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnSelectionChanged += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnSelectionChanged -= value; }
        }

        /// <summary>
        /// An index outside the node range is ignored, and the selection stays as it was.
        /// </summary>
        public void SelectPlan(int idx)
        {
            if (_list.Nodes.Count > idx && idx >= 0)
                _list.SelectedNode = _list.Nodes[idx];
        }
    }
}
