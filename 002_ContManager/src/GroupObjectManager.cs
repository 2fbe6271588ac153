/*
 * Holds a set of element managers as one group, so they can be arranged, copied, cut or deleted
 * together. Create links a new manager and a GroupObjectView to each other, then fills the group
 * menu, which has arrange entries in place of rename. Each arrange handler leaves the first member
 * where it is and places every following member relative to the one before. It moves members
 * through MoveTo, so their child views follow, and then repaints the main view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ContManager
{
	/// <summary>
	/// Облегчает группировку однотипных объектов, полученных при копировании или вырезании
	/// </summary>
	public class GroupObjectManager : BaseObjectManager
	{
		public GroupObjectManager()
		{
		}

        /// <summary>
        /// Вместо new, используется статический стандартный конструктор, позволяет разруливать графическую составляющую объекта
        /// </summary>
        /// <param name="position">Положение группы</param>
        /// <returns></returns>
        public static GroupObjectManager Create(Point position)
        {
            GroupObjectManager o = new GroupObjectManager();

            GroupObjectView view = new GroupObjectView();
            view.Manager = o;
            o.View = view;

            // Must come after View is set, because each menu entry is added to View.ContextMenu.
            o.FillBaseMenu();

            return o;
        }

		protected List<BaseObjectManager> selObjects = new List<BaseObjectManager>(100);

		public override void FillBaseMenu()
		{
			AddMenuItem("Расположить в столбик",
				new EventHandler(this.ArrangeInColumnMenu_Click));

			AddMenuItem("Расположить в компактный столбик",
				new EventHandler(this.ArrangeInColumn2Menu_Click));

			AddMenuItem("Расположить в ряд",
				new EventHandler(this.ArrangeInRowMenu_Click));

			AddMenuItem("Копировать",
				new EventHandler(this.CopyMenu_Click));

			AddMenuItem("Вырезать",
				new EventHandler(this.CutMenu_Click));

			AddMenuItem("Удалить",
				new EventHandler(this.DeleteMenu_Click));
		}

		const int KYSpacingForColumn = 25;

		/// <summary>
		/// Each member is placed below the previous one by that one's height plus 25. A first
		/// member at (0, 0) with height 40 puts the second at (0, 65).
		/// </summary>
		public void ArrangeInColumnMenu_Click(Object sender, EventArgs e)
		{
			if (Components.Count == 0)
				return;

			Point tempPos = Components[0].View.Position;

			for (int i = 1; i < Components.Count; i++)
			{
				tempPos.Y = tempPos.Y + KYSpacingForColumn + Components[i - 1].View.Size.Height;
				Components[i].View.MoveTo(tempPos);
			}

			MonitorUI.MainView.Refresh();
		}

		public void ArrangeInColumn2Menu_Click(Object sender, EventArgs e)
		{
			if (Components.Count == 0)
				return;

			Point tempPos = Components[0].View.Position;

			for (int i = 1; i < Components.Count; i++)
			{
				// Heights are ignored here: each member goes 25 below the one before, whatever its
				// size.
				tempPos.Y += KYSpacingForColumn;
				Components[i].View.MoveTo(tempPos);
			}

			MonitorUI.MainView.Refresh();
		}

		const int KXSpacingForRow = 30;

		public void ArrangeInRowMenu_Click(Object sender, EventArgs e)
		{
			if (Components.Count == 0)
				return;

			Point tempPos = Components[0].View.Position;

			for (int i = 1; i < Components.Count; i++)
			{
				// A first member at (0, 0) with width 50 puts the second at (80, 0).
				tempPos.X = tempPos.X + KXSpacingForRow + Components[i - 1].View.Size.Width;
				Components[i].View.MoveTo(tempPos);
			}

			MonitorUI.MainView.Refresh();
		}

		#region Property
		public List<BaseObjectManager> Components
		{
			get { return selObjects; }
		}
		#endregion

		#region Functions
		public void AddObject(BaseObjectManager o)
		{
			// A manager is added only once; repeated adds are ignored.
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
			this.Components.Clear();
		}

		public override object Clone()
		{
			// The new group holds the same member managers, not copies of them.
			GroupObjectManager newGroup = Create(View.Position);

			for (int i = 0; i < Components.Count; i++)
			{
				newGroup.AddObject(Components[i]);
			}

			return newGroup;
		}

		public override void Delete()
		{
			// Members are deleted through the main manager first, and then the list is emptied.
			MonitorUI.MainManager.DeleteObjects(selObjects.ToArray());
			this.RemoveAllObjects();
		}
		#endregion
	}
}
