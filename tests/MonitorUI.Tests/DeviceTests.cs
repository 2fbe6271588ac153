/*
 * Runs the Monitor window against a device.py process started with python3, linked through the
 * path stored in CONTMANAGER_COM3. The tests check device identification, event rows, plan state,
 * disconnect, reconnect and wheel zoom. The constructor starts the process, waits for its ready
 * line, clears the saved device id and address, restarts the link and waits until an id is stored.
 * Tests then write commands to the process through Send and poll the window with WaitFor, since
 * updates arrive from the link's thread. Dispose sends "quit" to the process and kills it if it
 * has not exited after 5 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ContManager.Properties;
using Xunit;

namespace ContManager.Tests
{
    /// <summary>
    /// The Monitor against the device stand-in (stubs/device.py) on a pseudo-terminal.
    /// </summary>
    public class DeviceTests : MonitorWindow
    {
        Process device;

        public DeviceTests()
        {
            string link = Path.Combine(dir, "com3");
            // The same path goes to the script as --link and into CONTMANAGER_COM3 for this
            // process.
            Environment.SetEnvironmentVariable("CONTMANAGER_COM3", link);
            // --addr 1 and --id 0x1234 are the values ConnectIdentifiesDevice expects back in
            // LastDeviceAddr and LastDeviceId.
            ProcessStartInfo psi = new ProcessStartInfo("python3", "device.py --addr 1 --id 0x1234 --points 3 --link " + link);
            // Redirecting stdin and stdout requires UseShellExecute to be false.
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            device = Process.Start(psi);
            // Blocks until the script writes its first line, which must start with "ready" before
            // any connect is attempted.
            Assert.StartsWith("ready", device.StandardOutput.ReadLine());
            ui.Activate();
            // Zeroing the saved id turns the wait below into proof that this connect identified
            // the device: any nonzero id ends it.
            Settings.Default.LastDeviceId = 0;
            Settings.Default.LastDeviceAddr = 0;
            // The window's link started before the stand-in; connect again once it ended.
            StopLink();
            ui.Connect();
            Assert.True(WaitFor(delegate { return Settings.Default.LastDeviceId != 0; }));
        }

        public override void Dispose()
        {
            device.StandardInput.WriteLine("quit");
            if (!device.WaitForExit(5000)) device.Kill();
            base.Dispose();
        }

        void Send(string line)
        {
            device.StandardInput.WriteLine(line);
            // Flushing pushes the line to the script at once instead of leaving it in the writer's
            // buffer.
            device.StandardInput.Flush();
        }

        [Fact]
        public void ConnectIdentifiesDevice()
        {
            Assert.Equal(0x1234, Settings.Default.LastDeviceId);
            Assert.Equal(1, Settings.Default.LastDeviceAddr);
            Assert.True(WaitFor(delegate { return ui.Text.Contains("1234") && ui.LinkLabel.Text == "Соединение активно..."; }));
        }

        [Fact]
        public void StatusAndFireReachTheWindow()
        {
            Send("status 1");
            Send("point 2 3");
            // The link's thread adds the row and then fills it.
            Assert.True(WaitFor(delegate { return ui.EventsGrid.Rows.Count == 1 && "ПОЖАР".Equals(ui.EventsGrid.Rows[0].Cells[3].Value); }));
            // "point 2 3" shows up as an event row whose third cell reads "Пожар 2", and it sets
            // plan object state 3.
            Assert.Equal("Пожар 2", ui.EventsGrid.Rows[0].Cells[2].Value);
            Assert.Equal(3, MonitorUI.PlanControllerStatic.GetPlan(0).State);
            Assert.Equal(1, ui.PointsList.Items.Count);
            Assert.True(WaitFor(delegate { return ui.StatusLabel.Text != "..."; }));

            PhysicalManager fire = MonitorUI.PlanControllerStatic.GetPlan(0).GetObject(1);
            ui.EventsGrid.ClearSelection();
            // Selecting the event row must select the matching object on the physical plan view.
            ui.EventsGrid.Rows[0].Selected = true;
            Assert.Contains(fire, MonitorUI.MainPhysicalView.GroupSelection.Components);

            // Setting point 2 back to 0 adds a second row and empties the points list.
            Send("point 2 0");
            Assert.True(WaitFor(delegate { return ui.EventsGrid.Rows.Count == 2; }));
            Assert.Equal(0, ui.PointsList.Items.Count);
        }

        [Fact]
        public void EventsComeWhileTheWindowIsNotActive()
        {
            ui.WindowState = FormWindowState.Minimized;
            // Minimizing the window drops the active form to null, so the event below arrives
            // while the window is inactive.
            Assert.True(WaitFor(delegate { return Form.ActiveForm == null; }));
            Send("point 2 3");
            Assert.True(WaitFor(delegate { return ui.EventsGrid.Rows.Count == 1; }));
        }

        [Fact]
        public void DisconnectStopsPolling()
        {
            Assert.True(WaitFor(delegate { return ui.LinkLabel.Text == "Соединение активно..."; }));
            DeviceConnector.Static.StopConnection();
            Assert.True(WaitFor(delegate { return ui.LinkLabel.Text == "Бездействие."; }));
            Send("point 0 1");
            // After 1.5 s, DoEvents runs any queued UI work, so a row caused by the point would
            // show up here if polling had gone on.
            Thread.Sleep(1500);
            Application.DoEvents();
            Assert.Equal(0, ui.EventsGrid.Rows.Count);
        }

        [Fact]
        public void ReconnectAndOpenGoOnMonitoring()
        {
            Assert.True(WaitFor(delegate { return ui.LinkLabel.Text == "Соединение активно..."; }));
            Menu("Устройство", "Отключить");
            Menu("Устройство", "Подключить");
            // The 2.5 s pauses let the reconnect and the project load settle before the event is
            // sent.
            Thread.Sleep(2500);
            ui.OpenProject(Path.Combine(dir, "p.pr3"));
            Thread.Sleep(2500);
            Send("point 0 1");
            Assert.True(WaitFor(delegate { return ui.EventsGrid.Rows.Count == 1; }));
            Assert.Equal("Соединение активно...", ui.LinkLabel.Text);
        }

        [Fact]
        public void WheelZoomsPlanView()
        {
            float before = MonitorUI.MainPhysicalView.ScaleFactor;
            // The wheel goes to the focused control; a click gives the plan view the focus.
            Ui.Mouse(MonitorUI.MainPhysicalView, "OnMouseDown", 10, 10);
            Assert.True(MonitorUI.MainPhysicalView.Focused);
            // OnMouseWheel is protected, so it is called through reflection. A delta of 120 is one
            // wheel notch and must raise the scale by 0.05, compared to 3 decimal places.
            typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(MonitorUI.MainPhysicalView, new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 10, 120) });
            Assert.Equal(before + 0.05f, MonitorUI.MainPhysicalView.ScaleFactor, 3);
        }
    }
}
