/*
 * Groups several object managers so they can be arranged, copied, cut or deleted together from one
 * context menu. Create wires the manager and its view to each other before the menu is filled. The
 * arrange handlers move each member relative to the first one, which stays in place, and then
 * refresh the main view. Delete removes all members through MainManager and then empties the
 * group.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ContManager
{
    public class GroupObjectManager : BaseObjectManager
    {
        /// <summary>
        /// Members are kept in the order they were added; that order decides which member anchors
        /// the layout and how the others follow.
        /// </summary>
        protected List<BaseObjectManager> selObjects = new System.Collections.Generic.List<BaseObjectManager>(100);
        private const int KYSpacingForColumn = 25;
        private const int KXSpacingForRow = 30;
        public GroupObjectManager()
            : base()
        {
        }

        public static GroupObjectManager Create(Point position)
        {
            GroupObjectManager obj = new GroupObjectManager();
            GroupObjectView objV = new GroupObjectView();
            objV.Manager = obj;
            obj.View = objV;
            obj.FillBaseMenu();
            return obj;
        }

        public override void FillBaseMenu()
        {
            AddMenuItem("Расположить в столбик", ArrangeInColumnMenu_Click);
            AddMenuItem("Расположить в компактный столбик", ArrangeInColumn2Menu_Click);
            AddMenuItem("Расположить в ряд", ArrangeInRowMenu_Click);
            AddMenuItem("Копировать", CopyMenu_Click);
            AddMenuItem("Вырезать", CutMenu_Click);
            AddMenuItem("Удалить", DeleteMenu_Click);
        }

        public void ArrangeInColumnMenu_Click(Object sender, EventArgs e)
        {
            if (Components.Count == 0) return;
            // Each member goes below the previous one by that member's height plus 25, keeping the
            // first member's X. For example, a first member at Y 100 with height 40 puts the
            // second at Y 165.
            Point p = Components[0].View.Position;
            for (int i = 1; i < Components.Count; i++)
            {
                p.Y += KYSpacingForColumn + Components[i - 1].View.Size.Height;
                Components[i].View.MoveTo(p);
            }
            ConfiguratorUI.MainView.Refresh();
        }
        public void ArrangeInColumn2Menu_Click(Object sender, EventArgs e)
        {
            if (Components.Count == 0) return;
            Point p = Components[0].View.Position;
            for (int i = 1; i < Components.Count; i++)
            {
                // Steps a fixed 25 pixels whatever the heights, e.g. Y 100, 125, 150.
                p.Y += KYSpacingForColumn;
                Components[i].View.MoveTo(p);
            }
            ConfiguratorUI.MainView.Refresh();
        }

        public void ArrangeInRowMenu_Click(Object sender, EventArgs e)
        {
            if (Components.Count == 0) return;
            Point p = Components[0].View.Position;
            for (int i = 1; i < Components.Count; i++)
            {
                // Horizontal form of the column layout: steps by the previous width plus 30 and
                // keeps the first member's Y.
                p.X += KXSpacingForRow + Components[i - 1].View.Size.Width;
                Components[i].View.MoveTo(p);
            }
            ConfiguratorUI.MainView.Refresh();
        }
        public List<BaseObjectManager> Components
        {
            get
            {
                return selObjects;
            }
        }

        public void AddObject(BaseObjectManager o)
        {
            // Adding a member twice has no effect.
            if (!selObjects.Contains(o))
                selObjects.Add(o);
        }

        public void RemoveObject(BaseObjectManager o)
        {
            if (!selObjects.Contains(o))
                return;
            selObjects.Remove(o);
        }

        public void RemoveAllObjects()
        {
            Components.Clear();
        }

        public override object Clone()
        {
            // The copy holds the same member objects; the members themselves are not cloned.
            GroupObjectManager newObj = GroupObjectManager.Create(this.View.Position);
            for (int i = 0; i < this.Components.Count; i++)
            {
                newObj.AddObject(this.Components[i]);
            }
            return newObj;
        }
        public override void Delete()
        {
            // Members are removed from the main manager first, then dropped from the group.
            ConfiguratorUI.MainManager.DeleteObjects(selObjects.ToArray());
            RemoveAllObjects();
        }

    }
}
