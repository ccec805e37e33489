/*
 * xUnit tests that build throwaway installation folders, run Configurator saves in the
 * ProAct-Lite, KPI and Analytics Portal modes, and read the written files back. The string helpers
 * produce manifests, deploy configs and service web.configs whose addresses point at oldhost:80,
 * whose bindings use security mode None and whose authentication is Forms, so each assertion can
 * see that a save rewrote the value. Every save goes through Save with the one shared database
 * list and option set, so expected values such as Live, en-US, Message and Basic128 all come from
 * those fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using PelsaVik.Core.Util.Configuration;
using Xunit;

namespace PelsaVik.Utils.Config.Tests
{
    /// <summary>
    /// Saves in the ProAct-Lite, KPI and Analytics Portal modes.
    /// </summary>
    public class ClickOnceModeTests
    {
        /// <summary>
        /// Forms the versioned Application Files folder name, for example ProAct-Lite_1_0_0_0 for
        /// the ProAct-Lite client.
        /// </summary>
        private const string Version = "1_0_0_0";

        private static string Application(string name)
        {
            // A deployment manifest whose codebase points at oldhost:80; a save is expected to
            // move it to the new IIS address while keeping the name.application file name.
            return @"<asmv1:assembly xmlns=""urn:schemas-microsoft-com:asm.v2"" xmlns:asmv1=""urn:schemas-microsoft-com:asm.v1"">
  <deployment install=""true""><deploymentProvider codebase=""http://oldhost:80/" + name + @".application"" /></deployment>
</asmv1:assembly>";
        }

        private static string Bindings(string binding, string name)
        {
            // A single binding with security mode None, which the tests expect a save to change to
            // Message.
            return "<bindings><" + binding + "><binding name=\"" + name + "\"><security mode=\"None\" /></binding></" + binding + "></bindings>";
        }

        private static string ConfigDeploy(string binding, string name)
        {
            // The Theme setting shows that unrelated settings survive, while the ReportServer and
            // endpoint addresses must take the new host and port.
            return @"<configuration><appSettings><add key=""ReportServer"" value=""http://oldhost:80/Reports"" /><add key=""Theme"" value=""Blue"" /></appSettings>
  <system.serviceModel>" + Bindings(binding, name) + @"
    <client><endpoint address=""http://oldhost:80/Service.svc"" binding=""" + binding + @""" bindingConfiguration=""" + name + @""" contract=""IService"" name=""Service"" /></client>
  </system.serviceModel>
</configuration>";
        }

        private static string ServiceWebConfig(string binding, string service, string contract)
        {
            // Forms authentication and an empty globalization element let the KPI and Analytics
            // Portal tests see the Windows mode and en-US culture that a save writes.
            return @"<configuration><appSettings /><connectionStrings />
  <system.web><authentication mode=""Forms"" /><globalization /></system.web>
  <system.serviceModel>" + Bindings(binding, "Secure") + @"
    <services><service name=""" + service + @"""><endpoint address="""" binding=""" + binding + @""" bindingConfiguration=""Secure"" contract=""" + contract + @""" /></service></services>
  </system.serviceModel>
</configuration>";
        }

        /// <summary>
        /// The only database saved, so every connection string list is expected to equal the single
        /// name Live and the registry read-back to give LiveDb.
        /// </summary>
        private static readonly List<FilesConfiguration.DatabaseContextConfiguration> Databases = new List<FilesConfiguration.DatabaseContextConfiguration>
        {
            new FilesConfiguration.DatabaseContextConfiguration { Description = "Live", DatabaseName = "LiveDb", ServerName = "sql01" }
        };

        /// <summary>
        /// The ActiveDirectoryAuthentication set here is what the web.config assertions see as
        /// Windows authentication, even though Save passes the NotSet type.
        /// </summary>
        private static readonly DatabaseContextConfig.ElementsConfig Options = new DatabaseContextConfig.ElementsConfig { Language = "en-US", ActiveDirectoryAuthentication = true };

        private static bool Save(Configurator configurator, string iis)
        {
            // Message mode and Basic128 are the values the tests then look for in the web.config
            // and deploy files.
            return configurator.SaveConfiguration(Databases, iis, SecurityMode.Message, SecurityAlgorithmSuite.Basic128, Options,
                                                  Configurator.BOSSAuthType.NotSet, null, null, null, null, null, null, true);
        }

        private static InstallationFolder ProActLiteFolder()
        {
            // Besides the two files named to the constructor, this writes the service web.config
            // and, for the live client and the test client, a manifest and a deploy config under
            // the versioned folder.
            var folder = new InstallationFolder(@"PL_WCF\bin\app.config", @"PL_ReportingService\bin\app.config");
            folder.Write(@"PL_WCF\web.config", ServiceWebConfig("ws2007HttpBinding", "PelsaVik.Services.ProActLiteService", "PelsaVik.Services.IProActLiteService"));

            foreach (var name in new[] { "ProAct-Lite", "ProAct-Lite_Test" })
            {
                folder.Write(name + "\\" + name + ".application", Application(name));
                folder.Write(name + "\\Application Files\\" + name + "_" + Version + "\\" + name + ".exe.config.deploy", ConfigDeploy("ws2007HttpBinding", "WS2007HttpBinding_IProActLiteService"));
            }

            return folder;
        }

        [Fact]
        public void ProActLiteSaveWritesTheServiceAndTheClickOnceFiles()
        {
            using (var folder = ProActLiteFolder())
            {
                var configurator = new Configurator(folder.Path, Configurator.Mode.ProActLite);
                // The message is passed as the assertion text, so a failed validation shows why.
                Assert.True(configurator.IsPathValid(out string message), message);

                Assert.True(Save(configurator, "plhost:8080"));

                Assert.Equal("plhost:8080", configurator.GetIISAddress());
                Assert.Equal(new[] { "Live" }, folder.ConnectionStringNames(@"PL_WCF\web.config"));
                Assert.Equal(new[] { "Live" }, folder.ConnectionStringNames(@"PL_ReportingService\bin\app.config"));
                Assert.Equal("Message", folder.Read(@"PL_WCF\web.config").Descendants("security").Single().Attribute("mode").Value);

                foreach (var name in new[] { "ProAct-Lite", "ProAct-Lite_Test" })
                {
                    var deploy = name + "\\Application Files\\" + name + "_" + Version + "\\" + name + ".exe.config.deploy";
                    // The manifest codebase now uses plhost:8080 in place of oldhost:80.
                    Assert.Contains("http://plhost:8080/" + name + ".application", File.ReadAllText(folder[name + "\\" + name + ".application"]));
                    Assert.Equal("http://plhost:8080/Service.svc", folder.Read(deploy).Descendants("endpoint").Single().Attribute("address").Value);
                    Assert.Equal("http://plhost:8080/Reports", folder.AppSetting(deploy, "ReportServer"));
                    // Theme is not an address, so it keeps its old value.
                    Assert.Equal("Blue", folder.AppSetting(deploy, "Theme"));
                    Assert.Equal("Basic128", folder.Read(deploy).Descendants("message").Single().Attribute("algorithmSuite").Value);
                }
            }
        }

        [Fact]
        public void ProActLiteSaveStopsWhereAFileOrTheSigningCertificateIsMissing()
        {
            using (var folder = ProActLiteFolder())
            {
                var configurator = new Configurator(folder.Path, Configurator.Mode.ProActLite);
                // An IIS address without a port is rejected with ArgumentException.
                Assert.Throws<System.ArgumentException>(() => Save(configurator, "plhost"));

                // With a Signature element in the manifest and no signing certificate given, the
                // save returns false instead of throwing.
                folder.Write(@"ProAct-Lite\ProAct-Lite.application", Application("ProAct-Lite").Replace("</asmv1:assembly>", @"<Signature xmlns=""http://www.w3.org/2000/09/xmldsig#"" /></asmv1:assembly>"));
                Assert.False(Save(configurator, "plhost:8080"));

                File.Delete(folder[@"ProAct-Lite_Test\ProAct-Lite_Test.application"]);
                // Removing one client's manifest makes the folder invalid, and the message names
                // the missing file.
                Assert.False(configurator.IsPathValid(out string message));
                Assert.Contains("ProAct-Lite_Test.application", message);
            }
        }

        [Fact]
        public void KpiSaveWritesTheConnectionStringsAndTheRegistryWithoutIIS()
        {
            using (var folder = new InstallationFolder(@"KPI\web.config", @"KPI\bin\app.config"))
            {
                var configurator = new Configurator(folder.Path, Configurator.Mode.KPI);

                // A KPI save accepts a null IIS address; no IIS value is then written to the
                // registry, and GetIISAddress returns an empty string.
                Assert.True(Save(configurator, null));
                Assert.True(configurator.SaveDataBaseOrder(new List<string> { "Live" }));

                Assert.Equal(new[] { "Live" }, folder.ConnectionStringNames(@"KPI\bin\app.config"));
                Assert.Equal("Live", folder.AppSetting(@"KPI\bin\app.config", "DataBaseOrder"));
                Assert.Equal("Windows", folder.Read(@"KPI\web.config").Descendants("authentication").Single().Attribute("mode").Value);
                Assert.Equal(string.Empty, configurator.GetIISAddress());

                // The registry key holds the saved language and the database list, which
                // CreateConfigurationFromDatabaseContext reads back.
                using (var root = configurator.GetApplicationConfigurationUtilityRegistryKey(false))
                {
                    Assert.Null(root.GetValue("IIS"));
                    Assert.Equal("en-US", root.GetValue("Language"));
                    Assert.Equal("LiveDb", configurator.CreateConfigurationFromDatabaseContext(root).Single().DatabaseName);
                }

                // The parameterless SaveConfiguration overload is expected to succeed as well.
                Assert.True(configurator.SaveConfiguration());
            }
        }

        [Fact]
        public void AnalyticsPortalSaveWritesTheServiceTheViewerAndTheDesigner()
        {
            // In this mode only the designer client has a deploy file; it is checked for the
            // rewritten endpoint and the security mode.
            const string deploy = @"AnalyticsPortalDesigner\Application Files\AnalyticsPortalDesigner_" + Version + @"\AnalyticsPortalDesigner.exe.config.deploy";

            using (var folder = new InstallationFolder(@"AnalyticsPortalWCF\bin\app.config", @"AnalyticsPortal\bin\app.config"))
            {
                folder.Write(@"AnalyticsPortalWCF\web.config", ServiceWebConfig("wsHttpBinding", "PelsaVik.KPIPortal.Service.KPIPortalService", "PelsaVik.KPIPortal.Service.IKPIPortalService"));
                folder.Write(@"AnalyticsPortal\web.config", ServiceWebConfig("wsHttpBinding", "Viewer", "IViewer"));
                folder.Write(@"AnalyticsPortalDesigner\AnalyticsPortalDesigner.application", Application("AnalyticsPortalDesigner"));
                folder.Write(deploy, ConfigDeploy("wsHttpBinding", "WSHttpBinding_IKPIPortalService"));
                var configurator = new Configurator(folder.Path, Configurator.Mode.PAP);
                Assert.True(configurator.IsPathValid(out string message), message);

                Assert.True(Save(configurator, "paphost:9090"));
                Assert.True(configurator.SaveDataBaseOrder(new List<string> { "Live" }));

                Assert.Equal("paphost:9090", configurator.GetIISAddress());
                Assert.Equal(new[] { "Live" }, folder.ConnectionStringNames(@"AnalyticsPortal\bin\app.config"));
                // The database order is written as an app setting of the service's app.config, not
                // the viewer's.
                Assert.Equal("Live", folder.AppSetting(@"AnalyticsPortalWCF\bin\app.config", "DataBaseOrder"));
                Assert.Equal("Windows", folder.Read(@"AnalyticsPortal\web.config").Descendants("authentication").Single().Attribute("mode").Value);
                Assert.Equal("en-US", folder.Read(@"AnalyticsPortal\web.config").Descendants("globalization").Single().Attribute("culture").Value);
                Assert.Equal("Message", folder.Read(@"AnalyticsPortalWCF\web.config").Descendants("security").Single().Attribute("mode").Value);
                Assert.Equal("http://paphost:9090/Service.svc", folder.Read(deploy).Descendants("endpoint").Single().Attribute("address").Value);
                Assert.Equal("Message", folder.Read(deploy).Descendants("security").Single().Attribute("mode").Value);
            }
        }
    }
}
