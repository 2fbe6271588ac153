using System;

namespace ContManager
{
    class PropVisibilityAction : Action
    {
        string _propName;
        bool _vis;
        public PropVisibilityAction(string propName, bool visibility)
        {
            _propName = propName;
            _vis = visibility;
        }
        public override void Execute()
        {
            CustomFlag db = Element.Properties.FindByName(_propName);
            if (db != null) db.Visible = _vis;
        }
    }
}
