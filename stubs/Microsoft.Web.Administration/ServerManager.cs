// Stand-in for IIS's Microsoft.Web.Administration, which NuGet does not serve and which needs IIS.
// It reads the sites and applications of IIS's applicationHost.config from the file that the
// environment variable IIS_APPLICATIONHOST_CONFIG names; only the members that the utility calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// The IIS configuration of applicationHost.config.
    /// </summary>
    public sealed class ServerManager : IDisposable
    {
        /// <summary>The environment variable that names the applicationHost.config file.</summary>
        public const string ApplicationHostConfigVariable = "IIS_APPLICATIONHOST_CONFIG";

        /// <summary>
        /// Reads the file that IIS_APPLICATIONHOST_CONFIG names.
        /// </summary>
        public ServerManager()
        {
            var document = XDocument.Load(Environment.GetEnvironmentVariable(ApplicationHostConfigVariable) ?? "applicationHost.config");
            Sites = document.Descendants("sites").Elements("site").Select(s => new Site(s)).ToList();
        }

        /// <summary>Gets the sites.</summary>
        public IList<Site> Sites { get; }

        /// <summary>Releases nothing: the file is read at once.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An IIS site.
    /// </summary>
    public sealed class Site
    {
        internal Site(XElement site)
        {
            Applications = new ApplicationCollection(site.Elements("application").Select(a => new Application(a)));
        }

        /// <summary>Gets the applications of the site.</summary>
        public ApplicationCollection Applications { get; }
    }

    /// <summary>
    /// The applications of a site, by path.
    /// </summary>
    public sealed class ApplicationCollection : List<Application>
    {
        internal ApplicationCollection(IEnumerable<Application> applications) : base(applications)
        {
        }

        /// <summary>Gets the application of the path, null when the site has none.</summary>
        public Application this[string path]
        {
            get { return this.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    /// <summary>
    /// An IIS application.
    /// </summary>
    public sealed class Application
    {
        internal Application(XElement application)
        {
            Path = (string)application.Attribute("path");
            ApplicationPoolName = (string)application.Attribute("applicationPool");
        }

        /// <summary>Gets the path of the application.</summary>
        public string Path { get; }

        /// <summary>Gets the name of the application pool.</summary>
        public string ApplicationPoolName { get; }
    }
}
