using System.Windows.Forms;

namespace ContManager
{
	class CommandChangeProperty : ICommandBase
	{
		#region constructor(s) //---------------------------------------------
		public delegate void ChangeDelegate(object component, object v);

		public CommandChangeProperty(object old, object newS, ChangeDelegate cd, object component)
		{
			change = cd;
			oldName = old;
			newName = newS;
			c = component;
		}
		#endregion //constructor(s) -----------------------------------------------

		#region functions //------------------------------------------------------------

		public override void Do()
		{
			change(c, newName);
			MonitorUI.MainView.Invalidate();
		}

		public override void UnDo()
		{
			change(c, oldName);
			MonitorUI.MainView.Invalidate();			
		}
		#endregion // functions
		
		#region variables //------------------------------------------------------------
		protected ChangeDelegate change;
		
		protected object oldName;
		protected object newName;
		protected object c;
		#endregion // variables
	}
}
