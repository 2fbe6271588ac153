/*
 * Keeps the ordered list of floor plans and reads and writes the physical layout as XML. SaveToXml
 * writes a PhysicalConf node with all plans and then one Element for each output connected to the
 * input tagged monIn on main-manager object 0. ObjectAddedToPlan is what makes that connection, so
 * only points added through it are saved. LoadFromXml rebuilds the plans first and then recreates
 * each element's physical point from its stored device and output indices.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ContManager
{
    public class PlanController
    {
        public static string KPhysicalConfTag="PhysicalConf";

        /// <summary>
        /// Order matters here, because an element's planIndex in the XML is its position in this
        /// list. The 30 is only an initial capacity.
        /// </summary>
        private List<Plan> _plans= new List<Plan>(30);

        string KPlansTag = "Plans";
        string KElementsTag = "Elements";
        string KElementTag = "Element";
        string KLogDevIndexAttr = "logDevIndex";
        string KLogOutIndexAttr = "logOutIndex";
        string KPlanIndexAttr = "planIndex";

        public void AddPlan(Plan obj)
        {
            _plans.Add(obj);
        }

        public bool DeletePlan(Plan obj)
        {
            // Removes the first matching plan if it is present, and the result is false whether or
            // not anything was removed.
            _plans.Remove(obj);
            return false;
        }

        public int GetPlansCount()
        {
            return _plans.Count;
        }

        public int GetPlanIndex(Plan p)
        {
            return _plans.IndexOf(p);
        }

        public void ClearPlans()
        {
            _plans.Clear();
        }

        public void ObjectAddedToPlan(PhysicalManager o)
        {
            // Object 0 of the main manager is cast to DdoManager, and its monIn input becomes a
            // consumer of the point's output. SaveToXml later walks exactly these connections.
            DdoManager mon = (DdoManager)ConfiguratorUI.MainManager.GetObject(0);
            InputPort inp = mon.Model.GetInputByTag("monIn");
            if (inp != null)
            {
                OutputPort op = o.RelatedOutput;
                if (op != null) inp.AddOutput(op);
            }
        }

        public void ObjectRemovedFromPlan(PhysicalManager o)
        {
        }

        public Plan GetPlan(int index)
        {
            return _plans[index];
        }

        public void LoadFromXml(XmlNode physicalNode)
        {
            _plans.Clear();
            foreach (XmlNode child in physicalNode.ChildNodes)
            {
                // Children are handled in document order, and SaveToXml writes Plans before
                // Elements, so the plans exist by the time GetPlan resolves an element's
                // planIndex.
                if (child.Name.Equals(KPlansTag))
                {
                    foreach (XmlNode item in child)
                    {
                        Plan p = new Plan();
                        p.LoadFromXml(item);
                        AddPlan(p);
                    }
                }
                else if (child.Name.Equals(KElementsTag))
                {
                    foreach (XmlNode item in child.ChildNodes)
                    {
                        if (item.Name.Equals(KElementTag))
                        {
                            OutputPort op = null;
                            // Elements written for outputs without a physical point carry only
                            // planIndex. Both indices are then missing, op stays null and the
                            // element is skipped.
                            if (item.Attributes[KLogDevIndexAttr] != null
                                && item.Attributes[KLogOutIndexAttr] != null)
                            {
                                int logDevIndex = Int32.Parse(item.Attributes[KLogDevIndexAttr].Value);
                                int logOutIndex = Int32.Parse(item.Attributes[KLogOutIndexAttr].Value);
                                // Indices are positions taken at save time. For example,
                                // logDevIndex 2 with logOutIndex 0 means the first output of the
                                // third main-manager object.
                                op = ((DdoManager)ConfiguratorUI.MainManager.GetObject(logDevIndex)).Model.GetOutputByGlobalIndex(logOutIndex);
                            }
                            if (op != null)
                            {
                                op.CreatePhysicalPoint();
                                PhysicalManager pm = op.PhysicalPoint;
                                pm.Load(item);
                                // planIndex -1 means the point exists but is on no plan. Any other
                                // value must be a valid position in the plan list just loaded.
                                int planIndex = Int32.Parse(item.Attributes[KPlanIndexAttr].Value);
                                if (planIndex >= 0) GetPlan(planIndex).AddObject(pm);
                            }
                        }
                    }
                }
            }
            ConfiguratorUI.PlanListViewStatic.Update();
        }

        public void SaveToXml(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode top = doc.CreateNode(XmlNodeType.Element, KPhysicalConfTag, null);
            XmlNode plans = doc.CreateNode(XmlNodeType.Element, KPlansTag, null);
            foreach (Plan p in _plans)
            {
                p.SaveToXml(plans, doc);
            }
            top.AppendChild(plans);
            XmlNode elems = doc.CreateNode(XmlNodeType.Element, KElementsTag, null);
            DdoManager mon = (DdoManager)ConfiguratorUI.MainManager.GetObject(0);
            InputPort inp = mon.Model.GetInputByTag("monIn");
            if (inp != null)
            {
                for (int i = 0; i < inp.OutputsCount(); i++)
                {
                    PhysicalManager pm = inp.Output(i).PhysicalPoint;
                    if (pm == null)
                    {
                        XmlNode node = doc.CreateNode(XmlNodeType.Element, KElementTag, null);
                        node.Attributes.Append(doc.CreateAttribute(KPlanIndexAttr));
                        // Written for outputs that have no physical point. The loader skips it
                        // because no device or output index is present.
                        node.Attributes[KPlanIndexAttr].Value = "-1";
                        elems.AppendChild(node);
                    }
                    else
                    {
                        XmlNode node = doc.CreateNode(XmlNodeType.Element, KElementTag, null);
                        node.Attributes.Append(doc.CreateAttribute(KLogDevIndexAttr));
                        node.Attributes[KLogDevIndexAttr].Value = ConfiguratorUI.MainManager.GetObjectIndex(pm.RelatedOutput.ElementModel.Manager).ToString();
                        node.Attributes.Append(doc.CreateAttribute(KLogOutIndexAttr));
                        node.Attributes[KLogOutIndexAttr].Value = pm.RelatedOutput.GetChannelIndex().ToString();
                        node.Attributes.Append(doc.CreateAttribute(KPlanIndexAttr));
                        // GetPlanIndex yields -1 when the point's plan is not in the list, and the
                        // loader reads that back as not placed.
                        node.Attributes[KPlanIndexAttr].Value = GetPlanIndex(pm.ParrentPlan).ToString();
                        pm.Save(node, doc);
                        elems.AppendChild(node);
                    }
                }
                // When object 0 has no monIn input, nothing is appended to listRoot, so the
                // document then has no PhysicalConf node.
                top.AppendChild(elems);
                listRoot.AppendChild(top);
            }
        }


        internal bool ObjectIsOnPlan(PhysicalManager pm)
        {
            // Scans every object of every plan, comparing with ==, and returns true as soon as the
            // point is found on any plan.
            for (int i=0;i<GetPlansCount();i++)
                for (int j = 0; j < GetPlan(i).GetObjectsCount(); j++)
                {
                    if (GetPlan(i).GetObject(j) == pm) return true;
                }
            return false;
        }
    }
}
