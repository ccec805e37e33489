/*
 * Creates a throw-away BOSS installation under the temp folder for each test, writing template
 * web.config and app.config files. It points Mono's registry at a fixed temp directory and clears
 * the product's subtree on each construction. Tests address files through the indexer, which turns
 * the backslash paths into the platform's separator, and parse them with LINQ to XML; Dispose
 * deletes the folder but leaves the registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace PelsaVik.Utils.Config.Tests
{
    /// <summary>
    /// A BOSS installation folder made for one test, with an empty registry under MONO_REGISTRY_PATH.
    /// </summary>
    internal sealed class InstallationFolder : IDisposable
    {
        internal const string WebConfig = @"<configuration>
  <appSettings />
  <connectionStrings />
  <system.web>
    <authentication mode=""Forms"" />
    <authorization />
    <customErrors mode=""Off"" />
  </system.web>
  <system.serviceModel>
    <client>
      <endpoint address=""http://oldhost:80/BOSS_ReportingService/Reporting.svc"" binding=""basicHttpBinding"" contract=""IReportingService"" name=""Reporting"" />
    </client>
  </system.serviceModel>
</configuration>";

        internal const string AppConfig = "<configuration><appSettings /><connectionStrings /></configuration>";

        static InstallationFolder()
        {
            // The static constructor runs before the first folder is made, so registry calls from
            // then on go to this directory under Mono.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PelsaVik.Utils.Config.Tests.Registry"));
        }

        internal InstallationFolder(params string[] files)
        {
            // A fresh GUID name keeps each test's folder separate; the directory itself is only
            // created by the first Write.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Clears registry state left by any earlier test so each starts empty; false means a
            // missing key is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\PelsaVik", false);

            // With no files named, the three standard files are made; naming files replaces that
            // set.
            foreach (var file in files.Length == 0 ? new[] { @"BOSS\web.config", @"BOSS\bin\app.config", @"BOSS_ReportingService\bin\app.config" } : files)
            {
                // Files ending in web.config get the web template, and all others get the app
                // template.
                Write(file, file.EndsWith("web.config") ? WebConfig : AppConfig);
            }
        }

        internal string Path { get; }

        internal string this[string file]
        {
            get { return System.IO.Path.Combine(Path, file.Replace('\\', System.IO.Path.DirectorySeparatorChar)); }
        }

        internal void Write(string file, string text)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this[file]));
            File.WriteAllText(this[file], text);
        }

        internal XDocument Read(string file)
        {
            return XDocument.Load(this[file]);
        }

        internal string AppSetting(string file, string key)
        {
            // Returns null when no add element has the key; more than one match makes
            // SingleOrDefault throw.
            return Read(file).Descendants("add").Where(a => (string)a.Attribute("key") == key).Select(a => (string)a.Attribute("value")).SingleOrDefault();
        }

        internal string[] ConnectionStringNames(string file)
        {
            // Names in document order, or an empty array when the section has no add elements.
            return Read(file).Descendants("connectionStrings").Elements("add").Select(a => (string)a.Attribute("name")).ToArray();
        }

        public void Dispose()
        {
            // Removes the folder and everything in it; the registry stays as it is until the next
            // constructor clears it.
            Directory.Delete(Path, true);
        }
    }
}
