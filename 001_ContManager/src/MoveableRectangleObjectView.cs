/*
 * Lets a view be dragged with the mouse. A press records the starting position and the pointer's
 * offset from it. While dragging, moves reposition the view by that offset, and a release that
 * changed the position records an undoable move command.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
	/// <summary>
	/// Summary description for MoveableRectangleObjectView.
	/// </summary>
	public abstract class MoveableRectangleObjectView: BaseObjectView
	{
		private Point 		_mouseOffset = new Point(0, 0);
		private Point       _positionBeforeMove;

		public MoveableRectangleObjectView()
		{
		}

		public override void OnMouseDown (MouseEventArgs e, Point realPoint)
		{
			_positionBeforeMove = this.Position;

			// Keeping the offset stops the view from jumping to put its corner under the pointer.
			// At (100,50) clicked at (110,60), the offset is (-10,-10), so a move to (130,70)
			// places the view at (120,60).
			_mouseOffset = new Point(this.Position.X - realPoint.X, this.Position.Y - realPoint.Y);
			this.StartDragging();
		}

		public override void OnMouseMove (MouseEventArgs e, Point realPoint)
		{
			if (this.IsDragging)
			{
				realPoint.Offset(_mouseOffset);
				this.MoveTo(realPoint);
			}
		}

		public override void OnMouseUp   (MouseEventArgs e, Point realPoint)
		{
			this.StopDragging();

			// A click without movement adds no command.
			if (_positionBeforeMove != this.Position)
			{
				// A group is emptied when its selection ends; a copy of it keeps the moved members.
				BaseObjectView moved = (this is GroupObjectView) ? ((BaseObjectManager)Manager.Clone()).View : this;
				CommandChange<Point> command = new CommandChange<Point>(_positionBeforeMove, moved.Position, new CommandChange<Point>.ChangeDelegate(moved.MoveTo));
				ConfiguratorUI.MainManager.AddCommand(command);
			}

			base.OnMouseUp(e, realPoint);
		}
	}
}
