/*
 * Keeps an ordered list of actions bound to one DdoModel and runs them in that order. QuickSetVals
 * stores property name and value strings as two parallel lists that are read back by index.
 */
using System;
using System.Collections.Generic;

namespace ContManager
{
    class ActionContainter
    {
        private DdoModel _parent = null;
        List<Action> actions = new List<Action>(20);

        public ActionContainter(DdoModel parent)
        {
            _parent = parent;
        }

        public void AddAction(Action a)
        {
            // Each added action is pointed at the owning model before it is stored, so Execute
            // runs against that model.
            a.Element = _parent;
            actions.Add(a);
        }

        public void ClearActions()
        {
            actions.Clear();
        }

        /// <summary>
        /// Runs the actions in the order they were added. The list is kept, so a second call runs
        /// them all again until ClearActions empties it.
        /// </summary>
        public void PerformActions()
        {
            foreach (Action a in actions)
            {
                a.Execute();
            }
        }
    }
  
    class QuickSetVals
    {
        List<string> propNames = new List<string>();
        List<string> propVals = new List<string>();

        public QuickSetVals() { }

        internal void AddPropertyData(string propName, string propVal)
        {
            // Both lists grow together, so index i of each refers to the same pair; Count reads
            // the names list.
            propVals.Add(propVal);
            propNames.Add(propName);
        }

        public int Count
        {
            get
            {
                return propNames.Count;
            }
        }

        public string GetPropertyName(int idx)
        {
            return propNames[idx];
        }

        public string GetPropertyValue(int idx)
        {
            return propVals[idx];
        }

    }
}
