/*
 * Each test gets its own freshly shown ConfiguratorUI and a unique temporary directory, and
 * Dispose releases both. The helpers reach the static document (ConfiguratorUI.MainManager), drop
 * library devices, look up tagged ports and run the text compiler into that directory.
 * MainWindowTests drives the window's menu handlers, order list and property grid, then checks the
 * document's object list, the saved project, the compiled text and the HTML report. The document,
 * view and library all live in statics on ConfiguratorUI, so every test touches the same objects,
 * and the assembly attribute stops tests from running in parallel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContManager.Tests
{
    /// <summary>
    /// Each test starts the main window as Program does and drives the document through it.
    /// </summary>
    public abstract class ConfiguratorWindow : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each Fact, so each test gets its own
        /// window.
        /// </summary>
        protected ConfiguratorUI ui = new ConfiguratorUI();
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no dashes) gives each test its own folder, so
        /// saved projects and compiled files from different tests stay apart.
        /// </summary>
        protected string dir = Path.Combine(Path.GetTempPath(), "cm-tests-" + Guid.NewGuid().ToString("N"));

        protected ConfiguratorWindow()
        {
            // Show raises the form's Load event before the test body runs.
            ui.Show();
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            ui.Dispose();
            // Recursive delete removes the folder together with every file the test wrote into it.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// MainManager is read on every use, so Doc also follows the document after NewDocument or
        /// OpenDocument.
        /// </summary>
        protected static ObjController Doc { get { return ConfiguratorUI.MainManager; } }

        /// <summary>
        /// Drops a library device on the logical view, as GenericView's drop does.
        /// </summary>
        protected static DdoManager Drop(string name, int x, int y)
        {
            // Drop relies on CreateNewObject appending the new object to the end of the document.
            // With only the template present, the count becomes 2 and index 1 is returned. The
            // cast assumes the library item yields a DdoManager.
            ConfiguratorUI.Library.CreateNewObject(name, new Point(x, y));
            return (DdoManager)Doc.GetObject(Doc.GetObjectsCount() - 1);
        }

        protected static InputPort MonitorInput { get { return ObjectsListView.GetMonitorInput(); } }

        /// <summary>
        /// The port tagged so, in folders too.
        /// </summary>
        protected static Port Find(Port root, string tag)
        {
            // Port is enumerable over its children. The search is depth first: a folder is
            // searched completely before its later siblings, so the first tagged port in that
            // order wins, and null comes back if none matches.
            foreach (Port p in root)
            {
                Port found = p.IsFolder ? Find(p, tag) : p.IsTagged(tag) ? p : null;
                if (found != null) return found;
            }
            return null;
        }

        protected static OutputPort Out(DdoManager m, string tag)
        {
            // If the tag is missing, null passes through the cast unchanged; a tagged port that is
            // not an OutputPort makes the cast throw.
            return (OutputPort)Find(m.Model.Outputs, tag);
        }

        protected string Compile()
        {
            // The whole current document is compiled into conf.txt in the test folder. The file is
            // read back with code page 1251, so the Cyrillic parts compare as the asserts write
            // them.
            string path = Path.Combine(dir, "conf.txt");
            new TextCompiler().Compile(path, true);
            return File.ReadAllText(path, System.Text.Encoding.GetEncoding(1251));
        }

    }

    public class MainWindowTests : ConfiguratorWindow
    {
        /// <summary>
        /// Names keeps the list's display order; callers sort the result when the order does not
        /// matter.
        /// </summary>
        static string[] Names(ListView list)
        {
            string[] names = new string[list.Items.Count];
            for (int i = 0; i < names.Length; i++) names[i] = list.Items[i].Text;
            return names;
        }

        [Fact]
        public void StartsWithLibraryAndTemplate()
        {
            // Sorting before comparing makes the check independent of the list's own order. A
            // fresh window holds exactly one object, the template.
            Assert.Equal(new[] { "Модуль", "Шлейф" }, Names(ui.LibraryList).OrderBy(n => n));
            Assert.Equal(1, Doc.GetObjectsCount());
            Assert.NotNull(MonitorInput);
        }

        [Fact]
        public void NewDropsTheDocument()
        {
            Drop("Шлейф", 200, 100);
            ui.NewDocument();
            // Before NewDocument the count is 2 (template plus the drop). Afterwards only the
            // "Мониторинг" object must remain, and the order list must shrink to match.
            Assert.Equal(1, Doc.GetObjectsCount());
            Assert.Equal("Мониторинг", Doc.GetObject(0).Name);
            Assert.Equal(1, ui.OrderList.Items.Count);
        }

        [Fact]
        public void SaveThenOpenKeepsElementsConnectionsAndProperties()
        {
            DdoManager a = Drop("Шлейф", 200, 100);
            DdoManager b = Drop("Шлейф", 200, 300);
            // This links a's "fire" output into b's "reset" input, so the reload can check that
            // the link survives.
            b.Model.GetInputByTag("reset").AddOutput(a.Model.GetOutputByTag("fire"));
            ((IntegerFlag)a.Model.Properties.FindByName("Порог")).Value = 0x1234;
            a.Model.Comment = "Коридор";
            string path = Path.Combine(dir, "p.pr3");
            ui.SaveDocument(path);
            // The backslash is escaped in the C# literal. The file text must contain the relative
            // description path description\sensor.xml.
            Assert.Contains("path=\"description\\sensor.xml\"", File.ReadAllText(path));

            ui.OpenDocument(path);
            // After reopening, the document holds the template plus the two devices, in their
            // saved order. The second device with the same library name carries the suffix " 1".
            Assert.Equal(3, Doc.GetObjectsCount());
            DdoManager a2 = (DdoManager)Doc.GetObject(1), b2 = (DdoManager)Doc.GetObject(2);
            Assert.Equal(new[] { "Шлейф", "Шлейф 1" }, new[] { a2.Name, b2.Name });
            // Assert.Same requires the reloaded input to hold the very output object of the
            // reloaded a, not an equal copy.
            Assert.Same(a2.Model.GetOutputByTag("fire"), b2.Model.GetInputByTag("reset").Output(0));
            Assert.Equal(0x1234, ((IntegerFlag)a2.Model.Properties.FindByName("Порог")).Value);
            Assert.Equal("Коридор", a2.Model.Comment);
            Assert.Equal(3, ui.OrderList.Items.Count);
        }

        [Fact]
        public void OrderListShowsElementOfOpenedDocument()
        {
            // The first device sits far down at (560, 600), so bringing it into view has to move
            // the vertical scroll off 0.
            Drop("Шлейф", 560, 600);
            Drop("Модуль", 100, 100);
            string path = Path.Combine(dir, "n.pr3");
            ui.SaveDocument(path);
            ui.OpenDocument(path);
            // In the reopened order list, index 0 is the template, so index 1 is the first dropped
            // device.
            ui.OrderList.SelectedIndex = 1;
            // Ui.Raise calls the protected OnDoubleClick, which is the path a real double click
            // takes.
            Ui.Raise(ui.OrderList, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(new[] { Doc.GetObject(1) }, ConfiguratorUI.MainView.GroupSelection.Components);
            Assert.NotEqual(0, ConfiguratorUI.MainView.VerticalScroll.Value);
        }

        [Fact]
        public void UndoRedoOfCreateAndOfGroupDelete()
        {
            DdoManager a = Drop("Шлейф", 200, 100);
            DdoManager b = Drop("Шлейф", 200, 300);
            // Undo removes only the last creation (b), leaving 2 objects; redo brings b back,
            // giving 3.
            ui.UndoMenu_Click(null, null);
            Assert.Equal(2, Doc.GetObjectsCount());
            ui.RedoMenu_Click(null, null);
            Assert.Equal(3, Doc.GetObjectsCount());

            ConfiguratorUI.MainView.AppendSelectedObject(a.View);
            ConfiguratorUI.MainView.AppendSelectedObject(b.View);
            // Both selected devices go in one delete action, so a single undo brings both back.
            ui.DeleteMenu_Click(null, null);
            Assert.Equal(1, Doc.GetObjectsCount());
            ui.UndoMenu_Click(null, null);
            // The arrays are compared element by element: the same instances return, in their
            // original order after the template.
            Assert.Equal(new BaseObjectManager[] { Doc.GetObject(0), a, b }, Doc.Controllers.ToArray());
            // Compiling the restored document checks that it still compiles; the result is not
            // inspected.
            Compile();
            ui.RedoMenu_Click(null, null);
            Assert.Equal(1, Doc.GetObjectsCount());
        }

        [Fact]
        public void CopyPasteGivesRenamedCopy()
        {
            DdoManager a = Drop("Шлейф", 200, 100);
            ConfiguratorUI.MainView.AppendSelectedObject(a.View);
            ui.CopyMenu_Click(null, null);
            ui.PasteMenu_Click(null, null);
            Assert.Equal(3, Doc.GetObjectsCount());
            // The copy gets the next free name and an offset of (20, 20) from the original: (200,
            // 100) becomes (220, 120).
            Assert.Equal("Шлейф 1", Doc.GetObject(2).Name);
            Assert.Equal(new Point(220, 120), Doc.GetObject(2).View.Position);

            // AppendSelectedObject adds to the existing selection. The count then going from 3 to
            // 5 shows two objects are copied, and one undo takes both out again.
            ConfiguratorUI.MainView.AppendSelectedObject(Doc.GetObject(2).View);
            ui.CopyMenu_Click(null, null);
            ui.PasteMenu_Click(null, null);
            Assert.Equal(5, Doc.GetObjectsCount());
            ui.UndoMenu_Click(null, null);
            Assert.Equal(3, Doc.GetObjectsCount());
            ui.RedoMenu_Click(null, null);
            Assert.Equal(5, Doc.GetObjectsCount());
        }

        [Fact]
        public void CompileWritesConfigurationThroughScript()
        {
            DdoManager a = Drop("Шлейф", 200, 100);
            ((IntegerFlag)a.Model.Properties.FindByName("Задержка")).Value = 7;
            ((IntegerFlag)a.Model.Properties.FindByName("Порог")).Value = 0x0203;
            string text = Compile();
            Assert.Contains("Unit", text);
            // conf[0] = Задержка, conf[1] = Режим, conf[2..3] = Порог, then the CRC, little-endian words
            Assert.Contains("03020007", text);
            Assert.EndsWith("END", text.TrimEnd());

            // A folder that a property hides is left out, with the links into and out of it.
            DdoManager m1 = Drop("Модуль", 100, 400), m2 = Drop("Модуль", 500, 400);
            ((OutputFolderView)m1.View.OutputFolder.GetViewByName("Управление")).MutualConnect((InputFolderView)m2.View.InputFolder.GetViewByName("Управление"));
            // NavigateTo(m2) is what puts m2's properties in the grid for the typed "Режим" edit.
            ConfiguratorUI.MainView.NavigateTo(m2);
            Ui.Type(ui.PropGrid, "Ручной", "Режим");
            // Compilation must still reach its END line after "Ручной" hides the connected folder.
            Assert.EndsWith("END", Compile().TrimEnd());
        }

        [Fact]
        public void DescriptionReadsUnderAnyLocale()
        {
            string descr = Path.Combine(dir, "own.xml");
            // The description writes its decimals with a point. Under ru-RU the culture's decimal
            // separator is a comma, so this checks that reading does not depend on the current
            // culture.
            File.WriteAllText(descr, "<Device><StaticSection><Name>Свой</Name><Type>Свой</Type><ID>3</ID><MaxCount>2</MaxCount><Mask>1</Mask><UnitInfo>1</UnitInfo></StaticSection>"
                + "<Channels><Inputs/><Outputs/></Channels><SpecificSection><ParamGroup name=\"Доп\" cathegory=\"Доп\" visible=\"true\">"
                + "<Param type=\"DOUBLE\" name=\"Коэф\" min=\"0.5\" max=\"2.5\" default=\"1.5\"/><Param name=\"Без типа\"/></ParamGroup></SpecificSection></Device>");
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            // A description that fails to read is shown in a message box; this closes it.
            Timer t = new Timer();
            t.Tick += delegate { foreach (Form f in Application.OpenForms) if (f != ui) { f.Close(); return; } };
            t.Start();
            DdoManager a;
            try
            {
                a = DdoManager.Create(new Point(100, 100), descr);
            }
            finally
            {
                // The finally block stops the timer and restores the culture even if Create
                // throws.
                t.Dispose();
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            DoubleFlag k = (DoubleFlag)a.Model.Properties.FindByName("Коэф");
            // 0.5, 2.5 and 1.5 are exact binary doubles, so comparing them for exact equality is
            // sound.
            Assert.Equal(new[] { 0.5, 2.5, 1.5 }, new[] { k.MinValue, k.MaxValue, k.Value });
            Assert.Equal("Доп", k.Category);
        }

        [Fact]
        public void ReportListsElements()
        {
            Drop("Шлейф", 200, 100).Model.Comment = "Коридор";
            string path = Path.Combine(dir, "r.html");
            new HtmlReportMaker().MakeHTMLReport(path);
            string html = File.ReadAllText(path);
            // The report must name the template, the dropped device and its comment.
            Assert.Contains("Мониторинг", html);
            Assert.Contains("Шлейф", html);
            Assert.Contains("Коридор", html);
        }

        [Fact]
        public void MovingElementChangesCompiledOrder()
        {
            DdoManager a = Drop("Шлейф", 200, 100);
            DdoManager b = Drop("Шлейф", 200, 300);
            // Index 2 is b: the template is 0, a is 1 and b is 2.
            ui.OrderList.SelectedIndex = 2;
            ui.OrderControl.MoveElementUp();
            // Moving up swaps b with a in Controllers itself, and the list selection follows b to
            // index 1; moving down undoes both.
            Assert.Equal(new BaseObjectManager[] { Doc.GetObject(0), b, a }, Doc.Controllers.ToArray());
            Assert.Equal(1, ui.OrderList.SelectedIndex);
            ui.OrderControl.MoveElementDown();
            Assert.Equal(2, ui.OrderList.SelectedIndex);
            Assert.Same(b, Doc.GetObject(2));
        }
    }
}
