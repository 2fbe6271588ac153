/*
 * Sets the visibility of any view with the given name in both the input and output folders of the
 * element's view. It then invalidates the main view so the change is redrawn.
 */
using System;

namespace ContManager
{
    class ViewVisibilityAction:Action
    {
        private String _viewName;
        private bool _vis;
        public ViewVisibilityAction(String viewName, bool visibility)
        {
            _viewName = viewName;
            _vis = visibility;
        }

        #region Action Members

        public override void Execute()
        {
            ElementView ev = Element.Manager.View;

            BaseObjectView v = ev.InputFolder.GetViewByName(_viewName);
            if (v != null) v.Visible = _vis;
            v = ev.OutputFolder.GetViewByName(_viewName);
            if (v != null) v.Visible = _vis;

            ConfiguratorUI.MainView.Invalidate();
        }

        #endregion
    }
}
