/*
 * Shows or hides one property flag when the action runs. The flag is found by name anywhere in the
 * element's flag folder tree; if no flag has that name, nothing changes.
 */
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
            CustomFlag flag = Find(Element.Properties.Folder);
            if (flag != null) flag.Visible = _vis;
        }

        /// <summary>
        /// Hidden flags included, unlike FindByName, so that a hidden flag can be shown again.
        /// </summary>
        private CustomFlag Find(FlagFolder folder)
        {
            // Searches depth-first: flags in this folder are checked before its subfolders, and
            // the first flag with the name wins.
            for (int i = 0; i < folder.FlagsCount; i++)
                if (folder.GetFlag(i).Name == _propName)
                    return folder.GetFlag(i);
            for (int j = 0; j < folder.FolderCount; j++)
            {
                CustomFlag flag = Find(folder.GetFolder(j));
                if (flag != null) return flag;
            }
            return null;
        }
    }
}
