using System;
using System.Drawing;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContManager.Tests
{
    /// <summary>
    /// Each test starts the Monitor's main window as Program does and opens a project saved by the
    /// Configurator: two devices, a plan with two points and one monitored output with no point.
    /// </summary>
    public class MonitorTests : IDisposable
    {
        protected MonitorUI ui = new MonitorUI();
        protected string dir = Path.Combine(Path.GetTempPath(), "cm-tests-" + Guid.NewGuid().ToString("N"));

        public MonitorTests()
        {
            Directory.CreateDirectory(dir);
            ui.Show();
            string plan = Path.Combine(dir, "plan.png");
            new Bitmap(400, 300).Save(plan);
            File.WriteAllText(Path.Combine(dir, "p.pr3"), File.ReadAllText("configurator.pr3").Replace("%PLAN%", plan));
            ui.OpenProject(Path.Combine(dir, "p.pr3"));
        }

        public void Dispose()
        {
            DeviceConnector.Static.StopConnection();
            ui.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void OpensConfiguratorProject()
        {
            ObjController doc = MonitorUI.MainManager;
            Assert.Equal(3, doc.GetObjectsCount());
            Assert.Equal("Шлейф 2 этаж", doc.GetObject(2).Name);
            DdoManager b = (DdoManager)doc.GetObject(2);
            Assert.Same(((DdoManager)doc.GetObject(1)).Model.Outputs[1], b.Model.Inputs[0].Output(0));
            PlanController plans = MonitorUI.PlanControllerStatic;
            Assert.Equal(1, plans.GetPlansCount());
            Assert.Equal("Этаж 1", plans.GetPlan(0).Name);
            Assert.Equal(new[] { "Пожар 1", "Пожар 2" }, new[] { plans.GetPlan(0).GetObject(0).RelatedOutput.Name, plans.GetPlan(0).GetObject(1).RelatedOutput.Name });
            Assert.Equal(new Point(150, 160), plans.GetPlan(0).GetObject(1).View.Position);
            Assert.Same(plans.GetPlan(0), MonitorUI.MainPhysicalView.SelectedPlan);
            MonitorUI.MainView.Refresh();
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
        }
    }
}
