/*
 * Exercises the configuration window against a temporary installation folder. A registry state is
 * seeded with Configurator, the window loads the folder and saves, and the test reads back the
 * written app.config files and registry values. A second test calls the database list's drag-enter
 * handler through reflection, with no real mouse drag, and counts the events it raises.
 */
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Windows.Forms;
using PelsaVik.Core.Util.Configuration;
using Xunit;

namespace PelsaVik.Utils.Config.Tests
{
    /// <summary>
    /// The save and reorder jobs of the main window as Program creates it; under Mono it needs an X display (xvfb-run).
    /// </summary>
    public class ConfigUtilTests
    {
        [Fact]
        public void SaveWritesTheLoadedConfigurationThroughTheWindow()
        {
            using (var folder = new InstallationFolder())
            {
                var databases = new List<FilesConfiguration.DatabaseContextConfiguration>
                {
                    new FilesConfiguration.DatabaseContextConfiguration { Description = "Live", DatabaseName = "LiveDb", ServerName = "sql01" },
                    new FilesConfiguration.DatabaseContextConfiguration { Description = "Test", DatabaseName = "TestDb", ServerName = "sql01" }
                };
                // Only the registry is seeded here, not the files, so the connection strings and
                // settings asserted below can only come from the window's save reapplying this
                // state; the Basic128 suite is not shown by the window, which is why the last
                // assertion checks it survived.
                new Configurator(folder.Path, Configurator.Mode.BOSS).WriteConfiguratinRegistryKeys(databases, "oldhost:80", SecurityMode.None, SecurityAlgorithmSuite.Basic128,
                                                                                                  new DatabaseContextConfig.ElementsConfig { TimeTrackModule = true }, Configurator.BOSSAuthType.BOSS);

                using (var window = new ConfigUtil(Configurator.Mode.BOSS))
                {
                    // The window is loaded from the folder before it saves, and both calls report
                    // success as a bool.
                    Assert.True(window.LoadFolder(folder.Path));
                    Assert.True(window.SaveConfiguration());
                }

                Assert.Equal(new[] { "Live", "Test" }, folder.ConnectionStringNames(@"BOSS\bin\app.config"));
                Assert.Equal(new[] { "Live", "Test" }, folder.ConnectionStringNames(@"BOSS_ReportingService\bin\app.config"));
                // DataBaseOrder joins the descriptions with semicolons in list order, so Live then
                // Test gives "Live;Test".
                Assert.Equal("Live;Test", folder.AppSetting(@"BOSS\bin\app.config", "DataBaseOrder"));
                Assert.Equal("True", folder.AppSetting(@"BOSS\bin\app.config", "TimeTrackModule"));

                // The algorithm suite that the window does not show is kept.
                using (var root = new Configurator(folder.Path, Configurator.Mode.BOSS).GetApplicationConfigurationUtilityRegistryKey(false))
                {
                    Assert.Equal("Basic128", root.GetValue("SecurityAlgorithmSuite"));
                }
            }
        }

        [Fact]
        public void DraggingARowIntoTheDatabaseListRaisesDragEnterOnce()
        {
            using (var list = new ListViewEx())
            {
                var entered = 0;
                list.DragEnter += (sender, e) => entered++;
                // Move is the allowed effect and None the starting effect, so the Move asserted
                // below must have been set by the handler.
                var drag = new DragEventArgs(new DataObject("Reorder"), 0, 0, 0, DragDropEffects.Move, DragDropEffects.None);

                // OnDragEnter is not public, so it is found and invoked through reflection in
                // place of a real drag; the counter then shows how many DragEnter events one call
                // raises.
                typeof(ListViewEx).GetMethod("OnDragEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { drag });

                // Exactly one event per call, not a repeated raise.
                Assert.Equal(1, entered);
                Assert.Equal(DragDropEffects.Move, drag.Effect);
            }
        }
    }
}
