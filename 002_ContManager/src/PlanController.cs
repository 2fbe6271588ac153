/*
 * Keeps the list of plans and forwards their events: AddPlan raises PlanCreated and relays each
 * plan's StateChanged through the controller's own StateChanged. LoadFromXml rebuilds the plans
 * from a "Plans" element, then creates a physical device for each "Element", registers it with
 * DeviceConnector for monitoring and puts it on the plan given by its planIndex. At the end the
 * first plan, if there is one, is selected in the plans view.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

namespace ContManager
{
    public class PlanController
    {
        public delegate void PlanPassDelegate(Plan newPlan);
        public delegate void PlanStateChangeDelegate(Plan mod);

        private List<Plan> _plans = new List<Plan>(30);
        private PlanPassDelegate planCreatedHandlers;
        private PlanStateChangeDelegate stateChangedHandlers;

        string KPlansTag = "Plans";
        string KElementsTag = "Elements";
        string KElementTag = "Element";
        string KPlanIndexAttr = "planIndex";
        public static string KPhysicalConfTag = "PhysicalConf";

        public PlanController()
        {
            
        }
        public event PlanPassDelegate PlanCreated
        {
            add
            {
                lock (this)
                    planCreatedHandlers += value;
            }
            remove
            {
                lock (this)
                    planCreatedHandlers -= value;
            }
        }
        /// <summary>
        /// The controller subscribes to the plan's state changes before telling listeners about the
        /// new plan.
        /// </summary>
        public void AddPlan(Plan obj)
        {
            _plans.Add(obj);
            obj.StateChanged += new Plan.StateChangeDelegate(obj_StateChanged);
            if (planCreatedHandlers != null)
                planCreatedHandlers(obj);
        }
        /// <summary>
        /// Relays one plan's state change to the controller's subscribers, passing that plan along.
        /// </summary>
        void obj_StateChanged(Plan mod)
        {
            if (stateChangedHandlers != null)
            {
                stateChangedHandlers(mod);
            }
        }
        public event PlanStateChangeDelegate StateChanged
        {
            add
            {
                lock (this)
                    stateChangedHandlers += value;
            }
            remove
            {
                lock (this)
                    stateChangedHandlers -= value;
            }
        }

        /// <summary>
        /// Removes the plan from the list only.
        /// </summary>
        public bool DeletePlan(Plan obj)
        {
            _plans.Remove(obj);
            return false;
        }
        public int GetPlansCount()
        {
            return _plans.Count;
        }
        /// <summary>
        /// index is the position in the order plans were added, and an out-of-range index throws.
        /// </summary>
        public Plan GetPlan(int index)
        {
            return _plans[index];
        }

        public void LoadFromXml(XmlNode physicalNode)
        {
            // Only the list is cleared here.
            _plans.Clear();
            foreach (XmlNode xn in physicalNode.ChildNodes)
            {
                if (xn.Name.Equals(KPlansTag))
                {
                    // Plans are appended in document order, so the planIndex of each element
                    // refers to this order.
                    foreach (XmlNode plan in xn)
                    {
                        Plan newP = new Plan();
                        newP.LoadFromXml(plan);
                        AddPlan(newP);
                    }
                    continue;
                }
                if (xn.Name.Equals(KElementsTag))
                {
                    foreach (XmlNode element in xn.ChildNodes)
                    {
                        if (element.Name.Equals(KElementTag))
                        {
                            // A missing name attribute gives the channel an empty name.
                            OutputChannel oc = new OutputChannel(element.Attributes["name"] != null ? element.Attributes["name"].Value : string.Empty);
                            oc.CreatePhysicalPoint();
                            PhysicalManager pm = oc.PhysicalPoint;
                            if (element.Attributes["path"] != null)
                            {
                                // If loading the description from the path fails, the saved
                                // last-loaded data setting is cleared and the element is still
                                // loaded below.
                                try
                                {
                                    pm.InitFromXml(element.Attributes["path"].Value);
                                }
                                catch
                                {
                                    ContManager.Properties.Settings.Default.LastLoadedData = "";
                                    ContManager.Properties.Settings.Default.Save();
                                }
                            }
                            pm.Load(element);
                            // The planIndex attribute is required; a plan with that index must
                            // already be loaded, so "Plans" has to come before "Elements" in the
                            // document.
                            int planIndex = int.Parse(element.Attributes[KPlanIndexAttr].Value);
                            // A negative index registers the device for monitoring without placing
                            // it on any plan.
                            if (planIndex >= 0)
                            {
                                GetPlan(planIndex).AddObject(pm);
                                DeviceConnector.Static.AddMonitoredDevice(pm);
                            }
                            else
                            {
                                DeviceConnector.Static.AddMonitoredDevice(pm);
                            }
                        }
                    }

                }
            }

            // Selecting the first plan after loading shows it in the plans view.
            if (GetPlansCount() > 0)
                MonitorUI.PlansView.SelectPlan(0);
        }
    }
}
