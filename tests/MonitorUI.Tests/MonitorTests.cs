/*
 * Tests the Monitor window against a saved Configurator project, and each test gets a fresh window
 * and a private temporary folder. The base class constructor builds that folder, writes a blank
 * plan image and a copy of the project that points at the image, then opens the project in a shown
 * window. Dispose closes the window, stops the device link and deletes the folder. WaitFor pumps
 * the message loop while it polls, so work queued on the UI thread can finish before a check runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContManager.Tests
{
    /// <summary>
    /// Each test starts the Monitor's main window as Program does and opens a project saved by the
    /// Configurator: two devices, a plan with two points and one monitored output with no point.
    /// </summary>
    public abstract class MonitorWindow : IDisposable
    {
        protected MonitorUI ui = new MonitorUI();
        /// <summary>
        /// A new GUID in the folder name keeps the files of one test apart from those of any other
        /// test.
        /// </summary>
        protected string dir = Path.Combine(Path.GetTempPath(), "cm-tests-" + Guid.NewGuid().ToString("N"));

        static MonitorWindow()
        {
            // The stand-in registry lists COM3, before the Monitor first looks for ports.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.GetFullPath("registry"));
        }

        protected MonitorWindow()
        {
            Directory.CreateDirectory(dir);
            ui.Show();
            string plan = Path.Combine(dir, "plan.png");
            new Bitmap(400, 300).Save(plan);
            // The saved project holds a placeholder for its plan image path, and it is replaced
            // with the path of the blank 400x300 bitmap written just above.
            File.WriteAllText(Path.Combine(dir, "p.pr3"), File.ReadAllText("configurator.pr3").Replace("%PLAN%", plan));
            ui.OpenProject(Path.Combine(dir, "p.pr3"));
        }

        public virtual void Dispose()
        {
            ui.Close();
            StopLink();
            Directory.Delete(dir, true);
        }


        /// <summary>
        /// Stops the device link and waits until its thread ended; a stop that comes while the
        /// thread is starting is lost, so it is repeated.
        /// </summary>
        protected static void StopLink()
        {
            FieldInfo thread = typeof(DeviceConnector).GetField("_readingThread", BindingFlags.NonPublic | BindingFlags.Instance);
            // The stop is sent again on each poll until the reading thread is null or no longer
            // alive, and the assertion fails if that takes more than 20 seconds.
            Assert.True(WaitFor(delegate
            {
                DeviceConnector.Static.StopConnection();
                Thread t = (Thread)thread.GetValue(DeviceConnector.Static);
                return t == null || !t.IsAlive;
            }));
        }

        /// <summary>
        /// A top menu that is not found does nothing. A missing item under a matching top menu
        /// makes Ui.Click throw ArgumentException.
        /// </summary>
        protected void Menu(string top, string item)
        {
            foreach (ToolStripMenuItem m in ui.MainMenuStrip.Items)
                if (m.Text == top) Ui.Click(m.DropDown, item);
        }

        /// <summary>
        /// Checks every 50 ms for up to 20 seconds and returns false on timeout. DoEvents runs
        /// before each check so that timers and other UI-thread work can make done true.
        /// </summary>
        protected static bool WaitFor(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(50))
            {
                Application.DoEvents();
                if (done()) return true;
            }
            return false;
        }
    }

    public class MonitorTests : MonitorWindow
    {
        [Fact]
        public void OpensConfiguratorProject()
        {
            ObjController doc = MonitorUI.MainManager;
            Assert.Equal(3, doc.GetObjectsCount());
            Assert.Equal("Шлейф 2 этаж", doc.GetObject(2).Name);
            DdoManager b = (DdoManager)doc.GetObject(2);
            // Requires the input's linked output to be the very instance held by device 1, not an
            // equal copy.
            Assert.Same(((DdoManager)doc.GetObject(1)).Model.Outputs[1], b.Model.Inputs[0].Output(0));
            Assert.Equal("Сброс 2 этаж", b.Model.Inputs[0].Name);
            PlanController plans = MonitorUI.PlanControllerStatic;
            Assert.Equal(1, plans.GetPlansCount());
            Assert.Equal("Этаж 1", plans.GetPlan(0).Name);
            Assert.Equal(new[] { "Пожар 1", "Пожар 2" }, new[] { plans.GetPlan(0).GetObject(0).RelatedOutput.Name, plans.GetPlan(0).GetObject(1).RelatedOutput.Name });
            Assert.Equal(new Point(150, 160), plans.GetPlan(0).GetObject(1).View.Position);
            Assert.Same(plans.GetPlan(0), MonitorUI.MainPhysicalView.SelectedPlan);
            // Any exception thrown while drawing the loaded project fails the test.
            MonitorUI.MainView.Refresh();
        }

        [Fact]
        public void ConfDataReadsHexValuesWithSeparators()
        {
            string descr = Path.Combine(dir, "d.xml");
            // The confdata values are hex literals separated by commas and spaces.
            File.WriteAllText(descr, "<Device><StaticSection><Name>Д</Name><Type>Д</Type><ID>3</ID></StaticSection><Channels><Inputs/><Outputs/></Channels>"
                + "<SpecificSection><confdata size=\"4\">0x01, 0x02, 0x03, 0x04</confdata></SpecificSection></Device>");
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, DdoManager.Create(new Point(0, 0), descr).Model.ConfigurationData);
        }

        [Fact]
        public void RemovedPointsNoLongerMoveThePlanAndSortedEventsNavigate()
        {
            Plan plan = MonitorUI.PlanControllerStatic.GetPlan(0);
            PhysicalManager p0 = plan.GetObject(0), p1 = plan.GetObject(1);
            MonitorUI.EvtLogStatic.AddEvent(p0, EventType.EFire);
            MonitorUI.EvtLogStatic.AddEvent(p1, EventType.EWarning);
            // After the descending sort, p1's event must come first, because selecting that row
            // has to select p1 on the plan.
            ui.EventsGrid.Sort(ui.EventsGrid.Columns[2], System.ComponentModel.ListSortDirection.Descending);
            ui.EventsGrid.ClearSelection();
            ui.EventsGrid.Rows[0].Selected = true;
            Assert.Contains(p1, MonitorUI.MainPhysicalView.GroupSelection.Components);

            Ui.Click(p0.View.ContextMenu, "Удалить элемент");
            Ui.Click(p1.View.ContextMenu, "Удалить элемент");
            Assert.Equal(0, plan.GetObjectsCount());
            // The plan state is reset after the removals, so the state change that follows would
            // show up only if the removed point still reached the plan.
            plan.State = 0;
            p1.RelatedOutput.State = 3;
            p1.RelatedOutput.State = 0;
            Assert.Equal(0, plan.State);
        }

        [Fact]
        public void ReportAndCompileRunOnIt()
        {
            string report = Path.Combine(dir, "r.html");
            new HtmlReportMaker().MakeHTMLReport(report);
            Assert.Contains("Шлейф 2 этаж", File.ReadAllText(report));
            string conf = Path.Combine(dir, "c.txt");
            new TextCompiler().Compile(conf);
            Assert.Contains("END", File.ReadAllText(conf));
            // The sensor's 4 configuration bytes, 2 of padding, then the CRC from its crcStart FFFF.
            ushort crc = new TextCompiler().GetCRC16(new byte[] { 1, 0, 0, 0, 0, 0 }, 6, 0xFFFF);
            // The CRC fills the upper 16 bits and is written as eight hex digits, so a CRC of
            // 0x1234 appears as 12340000.
            Assert.Contains(((uint)crc << 16).ToString("X8"), File.ReadAllText(conf));
        }
    }
}
