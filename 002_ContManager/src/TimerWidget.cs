/*
 * Shows the current short time and date in a label, set once at construction and refreshed every
 * minute by a Windows Forms timer on the UI thread.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
  class TimerWidget
  {
    System.Windows.Forms.Timer t;
    Label label;
    public TimerWidget(Label aTimeLabel)
    {
      DateTime now = DateTime.Now;
      aTimeLabel.Text = now.ToShortTimeString() + " " + now.ToShortDateString();

      t = new System.Windows.Forms.Timer();
      t.Tick += new EventHandler(t_Tick);
      label = aTimeLabel;
      t.Interval = 60000;
      t.Start();
    }

    private void t_Tick(object sender, EventArgs e)
    {
      DateTime now = DateTime.Now;
      label.Text = now.ToShortTimeString() + " " + now.ToShortDateString();
    }
  }
}
