/*
 * Shows one OutputPort as a right-facing port and drives its context menu, labels and connection
 * gestures. The constructor adds a hidden link point on the right that follows the port's
 * ConnectionChanged event, fills the menu whose item order the Opening handler depends on, and
 * sizes the view. Drawing adds status marks, a notch, the name and, when the display name differs
 * from the model name, a framed label to the right. A left-button drag past a small distance shows
 * a temporary link point; releasing it over an input port view adds this output to that input's
 * channel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
	public class OutputPortView: PortView
	{
		private Point _dragStartPosition;

		private ToolStripItem displayInMonMenuItem = null;
		private ToolStripItem hideInMonMenuItem = null;

		private OutputPort _displayedCnt = null;
		private Rectangle _precachedTextRect;
		private LinkObjectView _connectionLinkPoint = null;

		/// <summary>
		/// The base constructor has already replaced imp with a composite, so the link point can be
		/// added as a child here. Size is set last so it is measured with that child present.
		/// </summary>
		public OutputPortView(string name, OutputPort displayedCnl):base(LinkDirection.ERight, name, false)
		{
			_displayedCnt = displayedCnl;

			_connectionLinkPoint = CreateConnectionLinkPoint();

			FillContextMenu();

			_displayedCnt.ConnectionChanged += new OutputPort.OnConnectionChangedDelegate(_displayedCnt_ConnectionChanged);
			this.Size = this.CalculateGroupSize();
		}

		/// <summary>
		/// Shows the right-hand link point only while the port reports a connection.
		/// </summary>
		private void _displayedCnt_ConnectionChanged(OutputPort oc, bool isConnected)
		{
			_connectionLinkPoint.Visible = isConnected;
		}

		/// <summary>
		/// AddLinkPoint sets the direction from the port anyway and recomputes size and positions.
		/// The point starts hidden until ConnectionChanged reports a connection.
		/// </summary>
		public LinkObjectView CreateConnectionLinkPoint()
		{
			LinkObjectView connectionLinkPoint = new LinkObjectView(null);
			connectionLinkPoint.Direction = LinkDirection.ERight;
			connectionLinkPoint.SetName(string.Empty);
			connectionLinkPoint.Visible = false;
			this.AddLinkPoint(connectionLinkPoint);
			return connectionLinkPoint;
		}

		/// <summary>
		/// Shows the port's model name whenever a port is attached; assignments are ignored.
		/// </summary>
		public override string PortName {get {	return (_displayedCnt != null) ? _displayedCnt.ModelName : base.PortName;}	set	{} }

		/// <summary>
		/// The Opening handler addresses items by index 0 to 3, so adding or reordering items here
		/// changes which item it enables.
		/// </summary>
		private void FillContextMenu()
		{
			ToolStripItem mItem = this.ContextMenu.Items.Add("Переименовать");
			mItem.Click += new System.EventHandler(this.RenameMenu_Click);
			this.ContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenu_Opening);

			mItem = this.ContextMenu.Items.Add("Изменить список команд");
			mItem.Click += new System.EventHandler(this.EditCmdMenu_Click);

			displayInMonMenuItem = this.ContextMenu.Items.Add("Отображать в мониторинге");
			displayInMonMenuItem.Click += new System.EventHandler(this.DisplayInMonitor_MenuClick);

			hideInMonMenuItem = this.ContextMenu.Items.Add("Не отображать в мониторинге");
			hideInMonMenuItem.Click += new System.EventHandler(this.HideInMonitor_MenuClick);
			
			mItem = this.ContextMenu.Items.Add("Редактировать порт состояний");
			mItem.Click += new System.EventHandler(this.EditMenu_Click);
		}

		public void EditMenu_Click(object sender, EventArgs e)
		{
			SelectInputForm sif=new SelectInputForm(_displayedCnt);
			sif.ShowDialog();
		}

		private void DisplayInMonitor_MenuClick(object sender, System.EventArgs e)
		{
			ObjectsListView.GetMonitorInput().AddOutput(_displayedCnt);
			ConfiguratorUI.MainView.Invalidate();
		}


		public override bool IsConnected
		{
			get
			{
				return this._displayedCnt.IsConnected;
			}
		}
		
		private void HideInMonitor_MenuClick(object sender, System.EventArgs e)
		{
			ObjectsListView.GetMonitorInput().RemoveOutput(_displayedCnt);
			ConfiguratorUI.MainView.Invalidate();
		}

		/// <summary>
		/// Rename and command editing need a port. Both monitor items also need the port's physical
		/// view to be available. Only when they are enabled is exactly one of them shown: hide if
		/// the monitor input already lists this output, show otherwise. Item 4 is left as it is.
		/// </summary>
		private void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.ContextMenu.Items[0].Enabled = (this._displayedCnt !=null);
			this.ContextMenu.Items[1].Enabled = (this._displayedCnt !=null);

			this.ContextMenu.Items[2].Enabled = (this._displayedCnt !=null && this._displayedCnt.PhysicalViewAvailable);
			this.ContextMenu.Items[3].Enabled = ContextMenu.Items[2].Enabled;

			if (this.displayInMonMenuItem.Enabled)
			{
				if (ObjectsListView.GetMonitorInput().ContainsOutput(_displayedCnt))
				{
					this.displayInMonMenuItem.Visible = false;
					this.hideInMonMenuItem.Visible = true;
				}
				else
				{
					this.displayInMonMenuItem.Visible = true;
					this.hideInMonMenuItem.Visible = false;
				}
			}
		}

		public void EditCmdMenu_Click(object sender, System.EventArgs e)
		{
			if (this._displayedCnt == null) return;
			EditComandsForm ecf = new EditComandsForm(this._displayedCnt);
			ecf.ShowDialog();
			ConfiguratorUI.MainView.Refresh();
		}

		/// <summary>
		/// The dialog is placed at the view's position, converted from diagram to control
		/// coordinates and then to screen coordinates.
		/// </summary>
		public void RenameMenu_Click(object sender, System.EventArgs e)
		{
			RenameForm renameForm = new RenameForm();

			Point screenPoint = Position;
			ConfiguratorUI.MainView.ViewDrawParams.GlobalPointToDrawPoint(ref screenPoint);

			screenPoint  = ConfiguratorUI.MainView.PointToScreen(screenPoint);

			renameForm.Location = screenPoint;
			renameForm.TextValue = this._displayedCnt.Name;
			if (renameForm.ShowDialog() != DialogResult.OK) return;

			// The command is built before the name is assigned. It therefore captures the current
			// name as the old value and the dialog text as the new one, with SetName as the way to
			// apply either.
			CommandChange<string> command = new CommandChange<string>(this._displayedCnt.Name, renameForm.TextValue, new CommandChange<string>.ChangeDelegate(this._displayedCnt.SetName));
			ConfiguratorUI.MainManager.AddCommand(command);

			this._displayedCnt.Name = renameForm.TextValue;
			ConfiguratorUI.MainView.Refresh();
		}

		/// <summary>
		/// Paints the first third of the width yellow when the port has instructions and the second
		/// third pink when it has a physical point. It then draws the notch outline and the port
		/// name, and then, through the base, the top and bottom edges and the children such as the
		/// link point.
		/// </summary>
		public override void Draw(PaintEventArgs e, DrawParams aDrawingParams)
		{
			if (this._displayedCnt == null) return;

			int markWidth = Size.Width / 3;
			Rectangle markRect = new Rectangle(Position, new Size(markWidth, Size.Height));
			aDrawingParams.GlobalRectToDrawRect(ref markRect);

			if (this._displayedCnt.GetInstructionsCount() > 0)
				e.Graphics.FillRectangle(Brushes.Yellow, markRect);
			markRect.Offset(markWidth, 0);

			if (this._displayedCnt.PhysicalPoint != null)
				e.Graphics.FillRectangle(Brushes.Pink, markRect);
			markRect.Offset(markWidth, 0);

			Point trianglePosition = this.Position;
			aDrawingParams.GlobalPointToDrawPoint(ref trianglePosition);
			DrawTriangleSide(e.Graphics, Pens.Black, trianglePosition, this.size.Height);

			Point textPosition = this.Position;
			textPosition.Offset(TriangleSide / 2 + TextMargin, TextMargin);

			Size textSize = new Size(Size.Width - TriangleSide / 2 + TextMargin, Size.Height);
			Rectangle textRect = new Rectangle(textPosition, textSize);
			DrawText(e, aDrawingParams, textRect);

			base.Draw(e, aDrawingParams);

			// The extra label starts 2 units past the right edge, plus the link point's width if
			// that point is shown. With width 60 and a visible 10-wide link point, it starts 72
			// units right of Position.
			if (this._displayedCnt.Name != this._displayedCnt.ModelName)
			{
				Point textOffset = this.Position;
				textOffset.Offset(Size.Width + 2 + (_connectionLinkPoint.Visible ? _connectionLinkPoint.Size.Width : 0), 1);
				// The font scales with the zoom and is truncated, so a scale of 1.5 gives 15.
				int fontSize = (int) (10.0f * aDrawingParams.ScaleFactor);

				StringFormat format = new StringFormat();
				format.LineAlignment = StringAlignment.Center;

				Font f = new Font("Tahoma", fontSize);

				Rectangle textRectange = new Rectangle (textOffset, e.Graphics.MeasureString(this._displayedCnt.Name, f).ToSize());
				// Cached before conversion, so it stays in diagram coordinates.
				_precachedTextRect = textRectange;
				aDrawingParams.GlobalRectPosToDrawRectPos(ref textRectange);

				e.Graphics.FillRectangle(TextUtils.TextBgBrush, textRectange);
				e.Graphics.DrawRectangle(TextUtils.TextFramePen, textRectange);

				aDrawingParams.GlobalPointToDrawPoint(ref textOffset);
				e.Graphics.DrawString(this._displayedCnt.Name, f, TextUtils.TextBrush, textOffset);
				f.Dispose();
				format.Dispose();
			}

			// The drag link point is not a child, so it is drawn here, last, above everything
			// else.
			if (_dragLinkPoint != null)
				_dragLinkPoint.Draw(e, aDrawingParams);
		}

		public override void OnMouseDoubleClick(MouseEventArgs e, Point realPoint)
		{
			SelectInputForm sif=new SelectInputForm(_displayedCnt);
			sif.ShowDialog();
		}

		public OutputPort DisplayingChannel { get { return _displayedCnt;}}

		/// <summary>
		/// Visibility lives on the port. Setting it updates the port first and then the base flag,
		/// which raises VisibilityChanged only on a change.
		/// </summary>
		public override bool Visible
		{
			get 
			{
				return this._displayedCnt.Visible;
			}
			set 
			{
				this._displayedCnt.Visible = value; 
				base.Visible = value;
			}
		}


		/// <summary>
		/// Only records the press point. Dragging is not started, so the port itself does not move.
		/// </summary>
		public override void OnMouseDown (MouseEventArgs e, Point realPoint)
		{
			this._dragStartPosition = realPoint;
		}

		public override void OnMouseMove (MouseEventArgs e, Point realPoint)
		{
			if (e.Button != MouseButtons.Left)
				return;
			// The squared distance must exceed 100, so a drag starts only after more than 10
			// units. (6,8) gives exactly 100 and does not start one; (7,8) gives 113 and does.
			if (_dragLinkPoint == null && (System.Math.Pow(realPoint.X - _dragStartPosition.X, 2) + System.Math.Pow(realPoint.Y - _dragStartPosition.Y, 2)) > 100)
			{
				// Named after the port and facing left, and it follows the pointer until release.
				this._dragLinkPoint = new LinkObjectView(null);
				_dragLinkPoint.Direction = LinkDirection.ELeft;
				_dragLinkPoint.SetName(this._displayedCnt.Name);
				_dragLinkPoint.MoveTo(realPoint);
			}
			if (_dragLinkPoint != null)
			{
				_dragLinkPoint.MoveTo(realPoint);
			}
		}

		public override void OnMouseUp   (MouseEventArgs e, Point realPoint)
		{
			if (_dragLinkPoint != null)
			{
				// Cleared first so the temporary point disappears whatever the drop lands on.
				_dragLinkPoint = null;

				BaseObjectView topv = ConfiguratorUI.MainView.GetObjectUnderPoint(realPoint);
				// These early returns skip base.OnMouseUp; a drop on anything other than nothing
				// falls through to it.
				if (topv == null) return;

				BaseObjectView o = topv.GetTopObjectForCoords(realPoint, ConfiguratorUI.MainView.ViewDrawParams);
				if (o == null) return;

				// The type check is exact, so subclasses of InputPortView are not accepted as
				// targets.
				if (o.GetType() == typeof(InputPortView))
				{
					InputPortView input = (InputPortView) o;
					input.DisplayingChannel.AddOutput(this._displayedCnt);
				}
			}
			base.OnMouseUp(e, realPoint);
		}

		/// <summary>
		/// Non-null only between a drag passing the distance threshold and the next release.
		/// </summary>
		private LinkObjectView _dragLinkPoint = null;
	}
}
