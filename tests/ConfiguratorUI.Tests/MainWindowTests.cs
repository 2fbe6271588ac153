using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContManager.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartsWithLibraryAndTemplate()
        {
            using (ConfiguratorUI ui = new ConfiguratorUI())
            {
                Assert.Contains("Шлейф", Names(ui.LibraryList));
                Assert.Equal(1, ConfiguratorUI.MainManager.GetObjectsCount());
                Assert.Equal("Мониторинг", ConfiguratorUI.MainManager.GetObject(0).Name);
            }
        }

        static string[] Names(ListView list)
        {
            string[] names = new string[list.Items.Count];
            for (int i = 0; i < names.Length; i++) names[i] = list.Items[i].Text;
            return names;
        }
    }
}
