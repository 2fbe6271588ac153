/*
 * Wraps one property change as an undoable command: Do passes the new value and UnDo the old value
 * to the same caller-supplied delegate for the same component, and both then repaint the main
 * view.
 */
using System.Windows.Forms;

namespace ContManager
{
	class CommandChangeProperty : ICommandBase
	{
		#region constructor(s) //---------------------------------------------
		/// <summary>
		/// The delegate does the actual assignment, so one command class serves any property of any
		/// type.
		/// </summary>
		public delegate void ChangeDelegate(object component, object v);

		public CommandChangeProperty(object old, object newS, ChangeDelegate cd, object component)
		{
			change = cd;
			oldName = old;
			newName = newS;
			this.component = component;
		}
		#endregion //constructor(s) -----------------------------------------------

		#region functions //------------------------------------------------------------

		public override void Do()
		{
			change(component, newName);
			MonitorUI.MainView.Invalidate();
		}

		public override void UnDo()
		{
			change(component, oldName);
			MonitorUI.MainView.Invalidate();			
		}
		#endregion // functions
		
		#region variables //------------------------------------------------------------
		protected ChangeDelegate change;
		
		protected object oldName;
		protected object newName;
		protected object component;
		#endregion // variables
	}
}
