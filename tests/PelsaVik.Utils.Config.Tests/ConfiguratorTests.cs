/*
 * Tests Configurator's save, read-back and validation paths against a throw-away installation
 * folder and the registry. Most tests build an InstallationFolder, call Save or one of the
 * getters, then parse the written app.config and web.config files as XML and read the registry key
 * the configurator hands back. The tests share one registry location and each folder constructor
 * wipes the product's subtree, so parallel runs are switched off at the assembly level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Xml.Linq;
using Microsoft.Win32;
using PelsaVik.Core.Util.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelsaVik.Utils.Config.Tests
{
    public class ConfiguratorTests
    {
        /// <summary>
        /// Builds one entry per description, with the database name formed by appending "Db" and
        /// the same server and failover partner for each; Databases("Live") gives LiveDb on sql01
        /// with failover sql02, which the Failover Partner assertion relies on.
        /// </summary>
        private static List<FilesConfiguration.DatabaseContextConfiguration> Databases(params string[] descriptions)
        {
            return descriptions.Select(d => new FilesConfiguration.DatabaseContextConfiguration { Description = d, DatabaseName = d + "Db", ServerName = "sql01", FailoverPartner = "sql02" }).ToList();
        }

        /// <summary>
        /// ShowUserCount set to true is the flag the BOSS app.config and registry read-backs check.
        /// </summary>
        private static readonly DatabaseContextConfig.ElementsConfig Options = new DatabaseContextConfig.ElementsConfig { Language = "en-GB", ShowUserCount = true };

        /// <summary>
        /// Wraps the long SaveConfiguration call with fixed tenant, client and redirect values and
        /// Basic128, so tests vary only the databases, host, sign-in type and security mode; the
        /// three nulls and the final true are the same on every call through this helper.
        /// </summary>
        private static bool Save(Configurator configurator, List<FilesConfiguration.DatabaseContextConfiguration> databases, string iis,
                                 Configurator.BOSSAuthType authType = Configurator.BOSSAuthType.BOSS, SecurityMode securityMode = SecurityMode.Transport)
        {
            return configurator.SaveConfiguration(databases, iis, securityMode, SecurityAlgorithmSuite.Basic128, Options, authType,
                                                  "tenant-1", "client-1", "https://boss.example/", null, null, null, true);
        }

        [Fact]
        public void BossSaveWritesTheFilesAndTheRegistry()
        {
            using (var folder = new InstallationFolder())
            {
                var configurator = new Configurator(folder.Path, Configurator.Mode.BOSS);

                // The host is padded with spaces on purpose; the registry assertion below expects
                // them trimmed to bosshost:8443.
                Assert.True(Save(configurator, Databases("Live", "Test"), " bosshost:8443 "));

                Assert.Equal(new[] { "Live", "Test" }, folder.ConnectionStringNames(@"BOSS\bin\app.config"));
                Assert.Equal(new[] { "Live", "Test" }, folder.ConnectionStringNames(@"BOSS_ReportingService\bin\app.config"));
                // The first connection string must carry the failover server the helper sets.
                Assert.Contains("Failover Partner=sql02", folder.Read(@"BOSS\bin\app.config").Descendants("connectionStrings").Elements("add").First().Attribute("connectionString").Value);
                Assert.Equal("True", folder.AppSetting(@"BOSS\bin\app.config", "ShowUserCount"));
                // ShowUserCount goes only to the BOSS app.config; the reporting service's file has
                // no such key, so AppSetting returns null.
                Assert.Null(folder.AppSetting(@"BOSS_ReportingService\bin\app.config", "ShowUserCount"));
                Assert.Equal("False", folder.AppSetting(@"BOSS_ReportingService\bin\app.config", "ActiveDirectoryAuthentication"));
                Assert.Equal("https://bosshost:8443/BOSS_ReportingService/Reporting.svc", folder.Read(@"BOSS\web.config").Descendants("endpoint").Single().Attribute("address").Value);
                Assert.Equal("Forms", folder.Read(@"BOSS\web.config").Descendants("authentication").Single().Attribute("mode").Value);
                // BOSS sign-in keeps Forms authentication and leaves OWIN startup off.
                Assert.Equal("False", folder.AppSetting(@"BOSS\web.config", "owin:AutomaticAppStartup"));

                using (var root = configurator.GetApplicationConfigurationUtilityRegistryKey(false))
                {
                    Assert.Equal("bosshost:8443", root.GetValue("IIS"));
                    Assert.Equal((int)SecurityMode.Transport, root.GetValue("SecurityMode"));
                    Assert.Equal("Basic128", root.GetValue("SecurityAlgorithmSuite"));
                    // The registry must round-trip: the database list comes back in saved order,
                    // and the option flags are rebuilt from the key's value names.
                    Assert.Equal(new[] { "Live", "Test" }, configurator.CreateConfigurationFromDatabaseContext(root).Select(d => d.Description));
                    Assert.True(configurator.GetConfigurationElement(root, root.GetValueNames()).ShowUserCount);
                }
            }
        }

        [Fact]
        public void EntraIdSaveSwitchesTheWebConfigToOwin()
        {
            using (var folder = new InstallationFolder())
            {
                var configurator = new Configurator(folder.Path, Configurator.Mode.BOSS);

                // Entra ID with SecurityMode.None: the endpoint becomes http and port 80 is
                // dropped from the address, as asserted below.
                Assert.True(Save(configurator, Databases("Live"), "bosshost:80", Configurator.BOSSAuthType.MS_EntraID, SecurityMode.None));

                var webConfig = folder.Read(@"BOSS\web.config");
                Assert.Equal("None", webConfig.Descendants("authentication").Single().Attribute("mode").Value);
                // Entra ID sign-in turns Forms off and adds a deny rule for anonymous users ("?").
                Assert.Equal("?", webConfig.Descendants("authorization").Elements("deny").Single().Attribute("users").Value);
                Assert.Equal("http://bosshost/BOSS_ReportingService/Reporting.svc", webConfig.Descendants("endpoint").Single().Attribute("address").Value);
                Assert.Equal("True", folder.AppSetting(@"BOSS\web.config", "owin:AutomaticAppStartup"));
                Assert.Equal("tenant-1", folder.AppSetting(@"BOSS\web.config", "ida:TenantId"));
                Assert.Equal("https://boss.example/", folder.AppSetting(@"BOSS\web.config", "ida:RedirectUri"));
                Assert.Equal(Configurator.BOSSAuthType.MS_EntraID, configurator.GetBOSSAuthenticationType());
                // The client id is read back through the configurator as well as written to
                // web.config.
                Assert.Equal("client-1", configurator.OwinClientID);

                // A given Entra ID instance is kept in the registry.
                Assert.True(configurator.SaveConfiguration(Databases("Live"), "bosshost:80", SecurityMode.None, SecurityAlgorithmSuite.Basic128, Options, Configurator.BOSSAuthType.MS_EntraID,
                                                           "tenant-1", "client-1", "https://boss.example/", "https://login.example/", null, null, true));
                // Unlike the Save helper, the last save passed a non-null fourth string, and it is
                // stored under ida:AADInstance.
                using (var root = configurator.GetApplicationConfigurationUtilityRegistryKey(false))
                {
                    Assert.Equal("https://login.example/", root.GetValue("ida:AADInstance"));
                }

                // Back to BOSS sign-in: the OWIN settings are switched off again.
                Assert.True(Save(configurator, Databases("Live"), "bosshost:80"));
                // Switching back to BOSS restores Forms and removes the deny element entirely.
                Assert.Equal("Forms", folder.Read(@"BOSS\web.config").Descendants("authentication").Single().Attribute("mode").Value);
                Assert.Empty(folder.Read(@"BOSS\web.config").Descendants("deny"));
                Assert.Equal("False", folder.AppSetting(@"BOSS\web.config", "owin:AutomaticAppStartup"));
            }
        }

        [Fact]
        public void SaveConfigurationReappliesTheRegistryToTheFiles()
        {
            using (var folder = new InstallationFolder())
            {
                var configurator = new Configurator(folder.Path, Configurator.Mode.BOSS);
                // With no registry state yet, the parameterless SaveConfiguration has nothing to
                // apply and returns false.
                Assert.False(configurator.SaveConfiguration());
                Assert.True(Save(configurator, Databases("Live", "Test"), "bosshost:8443", Configurator.BOSSAuthType.MS_EntraID));

                // Both files are overwritten with the blank templates so the next save must
                // rebuild them from the registry alone.
                folder.Write(@"BOSS\bin\app.config", InstallationFolder.AppConfig);
                folder.Write(@"BOSS\web.config", InstallationFolder.WebConfig);

                // A fresh Configurator is used, so the restored values can only come from the
                // registry, not from the first instance.
                Assert.True(new Configurator(folder.Path, Configurator.Mode.BOSS).SaveConfiguration());
                Assert.Equal(new[] { "Live", "Test" }, folder.ConnectionStringNames(@"BOSS\bin\app.config"));
                Assert.Equal("https://bosshost:8443/BOSS_ReportingService/Reporting.svc", folder.Read(@"BOSS\web.config").Descendants("endpoint").Single().Attribute("address").Value);
                Assert.Equal("client-1", folder.AppSetting(@"BOSS\web.config", "ida:ClientId"));
            }
        }

        [Fact]
        public void IsPathValidNamesWhatIsMissing()
        {
            using (var folder = new InstallationFolder())
            {
                string message;
                // The default folder has all three template files, so the check passes.
                Assert.True(new Configurator(folder.Path, Configurator.Mode.BOSS).IsPathValid(out message));

                // A folder that does not exist fails, and the message names its path.
                Assert.False(new Configurator(folder.Path + "-absent", Configurator.Mode.BOSS).IsPathValid(out message));
                Assert.Contains(folder.Path + "-absent", message);

                System.IO.File.Delete(folder[@"BOSS\bin\app.config"]);
                Assert.False(new Configurator(folder.Path, Configurator.Mode.BOSS).IsPathValid(out message));
                Assert.Contains("app.config", message);

                // Removing the reporting service folder also fails; the message is not checked in
                // this case.
                System.IO.Directory.Delete(folder["BOSS_ReportingService"], true);
                Assert.False(new Configurator(folder.Path, Configurator.Mode.BOSS).IsPathValid(out message));
            }
        }

        [Fact]
        public void SaveDataBaseOrderWritesTheDescriptionsInOrder()
        {
            using (var folder = new InstallationFolder())
            {
                // The given order is kept, not sorted: Test before Live gives "Test;Live".
                Assert.True(new Configurator(folder.Path, Configurator.Mode.BOSS).SaveDataBaseOrder(new List<string> { "Test", "Live" }));
                Assert.Equal("Test;Live", folder.AppSetting(@"BOSS\bin\app.config", "DataBaseOrder"));
            }
        }

        [Fact]
        public void IISAddressAndAuthTypeAreReadBack()
        {
            using (var folder = new InstallationFolder())
            {
                var configurator = new Configurator(folder.Path, Configurator.Mode.BOSS);
                Assert.Equal("oldhost:80", configurator.GetIISAddress());
                Assert.Equal(SecurityMode.None, configurator.GetBossSecurityMode());

                using (var root = configurator.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    // Setting only this registry flag is enough to change the reported sign-in
                    // type.
                    root.SetValue("ActiveDirectoryAuthentication", true);
                }

                Assert.Equal(Configurator.BOSSAuthType.ActiveDirectory, configurator.GetBOSSAuthenticationType());

                // A BOSS save with Transport then replaces the address, the mode and the sign-in
                // type.
                Assert.True(Save(configurator, Databases("Live"), "newhost:81"));
                Assert.Equal("newhost:81", configurator.GetIISAddress());
                Assert.Equal(SecurityMode.Transport, configurator.GetBossSecurityMode());
                Assert.Equal(Configurator.BOSSAuthType.BOSS, configurator.GetBOSSAuthenticationType());
            }
        }

        [Fact]
        public void WriteDisplayVersionNeedsTheInstalledProduct()
        {
            // Fixed product code, used only as the name of an Uninstall subkey.
            const string guid = "{0F5A1C2E-0000-4000-8000-000000000001}";
            // No installation folder is made; the test touches only the Uninstall key.
            var configurator = new Configurator(string.Empty, Configurator.Mode.BOSS);
            var uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + guid;
            // Deleted first so a key left by an earlier run cannot make the first assertion pass.
            Registry.LocalMachine.DeleteSubKeyTree(uninstall, false);

            // Without the product's Uninstall key the write returns false.
            Assert.False(configurator.WriteDisplayVersion(guid, "5.1.0"));

            Registry.LocalMachine.CreateSubKey(uninstall).Dispose();
            Assert.True(configurator.WriteDisplayVersion(guid, "5.1.0"));
            using (var key = Registry.LocalMachine.OpenSubKey(uninstall))
            {
                Assert.Equal("5.1.0", key.GetValue("DisplayVersion"));
            }
        }

        [Fact]
        public void SaveRefusesWhatTheChecksCatch()
        {
            using (var folder = new InstallationFolder())
            {
                var configurator = new Configurator(folder.Path, Configurator.Mode.BOSS);

                // An empty host and an empty database list throw, while the next three inputs
                // return false: port 65536 is above the 65535 maximum, a description repeated in
                // another case, and an entry with only a description.
                Assert.Throws<ArgumentException>(() => Save(configurator, Databases("Live"), string.Empty));
                Assert.Throws<ArgumentException>(() => Save(configurator, Databases(), "bosshost:80"));
                Assert.False(Save(configurator, Databases("Live"), "bosshost:65536"));
                Assert.False(Save(configurator, Databases("Live", "live"), "bosshost:80"));
                Assert.False(Save(configurator, new List<FilesConfiguration.DatabaseContextConfiguration> { new FilesConfiguration.DatabaseContextConfiguration { Description = "Live" } }, "bosshost:80"));
                // None of the refused saves wrote a connection string.
                Assert.Empty(folder.ConnectionStringNames(@"BOSS\bin\app.config"));
                // A host with no port throws.
                Assert.Throws<ArgumentException>(() => Save(configurator, Databases("Live"), "bosshost"));
                // No failed save created the registry key, so opening it without create returns
                // null.
                Assert.Null(configurator.GetApplicationConfigurationUtilityRegistryKey(false));

                System.IO.File.Delete(folder[@"BOSS_ReportingService\bin\app.config"]);
                // An otherwise valid save fails once one of the target files is gone.
                Assert.False(Save(configurator, Databases("Live"), "bosshost:80"));
            }
        }
    }
}
