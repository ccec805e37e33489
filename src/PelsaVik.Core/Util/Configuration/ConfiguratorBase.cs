using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.ServiceModel.Configuration;
using System.Text.RegularExpressions;
using System.Web.Configuration;
using Microsoft.Win32;
using AuthenticationMode = System.Web.Configuration.AuthenticationMode;

namespace PelsaVik.Core.Util.Configuration
{
    /// <summary>
    /// Writes the configuration of a product into its configuration files and keeps it in the registry.
    /// </summary>
    public abstract partial class ConfiguratorBase
    {
        #region Private constants

        private const string cConfigurationUtilityRegistryKey = "ConfigurationUtility";
        private const string cDatabaseContextsRegistryKey = "DatabaseContexts";
        private const string cAuthenticationSection = "system.web/authentication";
        private const string cClientSection = "system.serviceModel/client";

        #endregion

        #region Fields

        private readonly string _applicationName;
        private readonly string _appRegistryRoot;

        #endregion

        #region __ ctor __

        /// <summary>
        /// Initializes a new instance of the ConfiguratorBase class.
        /// </summary>
        /// <param name="configurationDirectoryPath">The installation folder of the product.</param>
        /// <param name="applicationName">The name of the ClickOnce application.</param>
        /// <param name="serviceDirectory">The folder of the service, relative to the installation folder.</param>
        /// <param name="appRegistryRoot">The registry key of the product under HKEY_LOCAL_MACHINE.</param>
        protected ConfiguratorBase(string configurationDirectoryPath, string applicationName, string serviceDirectory, string appRegistryRoot)
        {
            ConfigurationDirectoryPath = configurationDirectoryPath;
            ServiceDirectory = serviceDirectory;
            _applicationName = applicationName;
            _appRegistryRoot = appRegistryRoot;
        }

        #endregion

        #region Properties

        /// <summary>Gets the installation folder of the product.</summary>
        public string ConfigurationDirectoryPath { get; }

        /// <summary>Gets the folder of the service, relative to the installation folder.</summary>
        public string ServiceDirectory { get; }

        /// <summary>Gets the folder of the ClickOnce application, relative to the installation folder.</summary>
        public string ClickOnceRootDirectory
        {
            get { return _applicationName; }
        }

        /// <summary>Gets the folder of the test ClickOnce application, relative to the installation folder.</summary>
        public string ClickOnceRootDirectoryTest
        {
            // "App" gives "App_Test".
            get { return _applicationName + "_Test"; }
        }

        #endregion

        #region Abstract members

        /// <summary>Writes the version that Programs and Features shows for the installed product.</summary>
        public abstract bool WriteDisplayVersion(string guid, string version);

        /// <summary>Checks that the installation folder holds the folders and files of the product.</summary>
        public abstract bool IsPathValid(out string message);

        /// <summary>Writes the configuration kept in the registry into the configuration files again.</summary>
        public abstract bool SaveConfiguration();

        #endregion

        #region Registry

        /// <summary>
        /// Gets the registry key of the configuration utility, {appRegistryRoot}\ConfigurationUtility.
        /// </summary>
        /// <param name="writable">true to open it for writing, creating it when absent.</param>
        /// <returns>The key, null when it is absent and not writable.</returns>
        public RegistryKey GetApplicationConfigurationUtilityRegistryKey(bool writable)
        {
            var name = string.Format("{0}\\{1}", _appRegistryRoot, cConfigurationUtilityRegistryKey);

            // Writing under HKEY_LOCAL_MACHINE needs administrative rights. The caller owns the
            // returned key and must dispose it.
            return writable ? Registry.LocalMachine.CreateSubKey(name) : Registry.LocalMachine.OpenSubKey(name, false);
        }

        /// <summary>Gets the IIS host:port.</summary>
        protected string GetHostName(RegistryKey root, string[] valueNames)
        {
            return GetRegistryString(root, valueNames, "IIS");
        }

        /// <summary>Gets the security mode of the WCF services.</summary>
        protected SecurityMode GetSecurityMode(RegistryKey root, string[] valueNames)
        {
            // Any int is cast, including values that SecurityMode does not define.
            return (SecurityMode)GetRegistryInt(root, valueNames, "SecurityMode");
        }

        /// <summary>Gets the algorithm suite of the message security of the WCF services.</summary>
        public SecurityAlgorithmSuite GetSecurityAlgorithm(RegistryKey root, string[] valueNames)
        {
            var name = GetRegistryString(root, valueNames, "SecurityAlgorithmSuite") ?? "Default";
            // The stored name selects a public static property of SecurityAlgorithmSuite, so
            // "Basic256" gives SecurityAlgorithmSuite.Basic256. An unknown name, or a name whose
            // case differs, falls back to Default.
            var property = typeof(SecurityAlgorithmSuite).GetProperty(name, BindingFlags.Public | BindingFlags.Static) ?? typeof(SecurityAlgorithmSuite).GetProperty("Default");

            return (SecurityAlgorithmSuite)property.GetValue(null);
        }

        /// <summary>Gets the options of the product.</summary>
        public DatabaseContextConfig.ElementsConfig GetConfigurationElement(RegistryKey root, string[] valueNames)
        {
            // ShowUserCount is read from the registry value ShowBOSSUserCount.
            return new DatabaseContextConfig.ElementsConfig
            {
                Language = GetRegistryString(root, valueNames, "Language"),
                ActiveDirectoryAuthentication = GetRegistryBool(root, valueNames, "ActiveDirectoryAuthentication"),
                BypassLogin = GetRegistryBool(root, valueNames, "BypassLogin"),
                ShowUserCount = GetRegistryBool(root, valueNames, "ShowBOSSUserCount"),
                TimeTrackModule = GetRegistryBool(root, valueNames, "TimeTrackModule")
            };
        }

        /// <summary>Gets the sign-in type of BOSS.</summary>
        protected int GetAuthType(RegistryKey root, string[] valueNames)
        {
            return GetRegistryInt(root, valueNames, "AuthType");
        }

        /// <summary>Gets the tenant ID of Microsoft Entra ID.</summary>
        protected string GetTenantID(RegistryKey root, string[] valueNames)
        {
            return GetRegistryString(root, valueNames, "ida:TenantId");
        }

        /// <summary>Gets the client ID of Microsoft Entra ID.</summary>
        protected string GetClientID(RegistryKey root, string[] valueNames)
        {
            return GetRegistryString(root, valueNames, "ida:ClientId");
        }

        /// <summary>Gets the redirect URI of Microsoft Entra ID.</summary>
        protected string GetPostBackUrl(RegistryKey root, string[] valueNames)
        {
            return GetRegistryString(root, valueNames, "ida:RedirectUri");
        }

        /// <summary>Gets the instance of Microsoft Entra ID.</summary>
        protected string GetADInstance(RegistryKey root, string[] valueNames)
        {
            return GetRegistryString(root, valueNames, "ida:AADInstance");
        }

        /// <summary>Gets whether the OWIN start-up runs.</summary>
        protected string GetAutomaticAppStartup(RegistryKey root, string[] valueNames)
        {
            return GetRegistryString(root, valueNames, "owin:AutomaticAppStartup");
        }

        /// <summary>Gets the OWIN start-up class.</summary>
        protected string GetAppStartUp(RegistryKey root, string[] valueNames)
        {
            return GetRegistryString(root, valueNames, "owin:appStartup");
        }

        /// <summary>
        /// Reads the database contexts, in list order.
        /// </summary>
        /// <param name="root">The key of the configuration utility.</param>
        /// <returns>The database contexts, empty when none is kept.</returns>
        public List<FilesConfiguration.DatabaseContextConfiguration> CreateConfigurationFromDatabaseContext(RegistryKey root)
        {
            var configuration = new List<FilesConfiguration.DatabaseContextConfiguration>();

            // A null root or absent key yields an empty list.
            using (var contexts = root?.OpenSubKey(cDatabaseContextsRegistryKey, false))
            {
                if (contexts != null)
                {
                    // Subkeys are named by list index, so they are sorted as numbers rather than
                    // as text: "0", "1", "10", "2" come back as 0, 1, 2, 10. Names that are not
                    // numbers go last and keep their enumeration order, because OrderBy is stable.
                    foreach (var name in contexts.GetSubKeyNames().OrderBy(n => int.TryParse(n, out int index) ? index : int.MaxValue))
                    {
                        using (var context = contexts.OpenSubKey(name, false))
                        {
                            // Values that are absent or not strings become null.
                            configuration.Add(new FilesConfiguration.DatabaseContextConfiguration
                            {
                                DatabaseName = context.GetValue("DatabaseName") as string,
                                ServerName = context.GetValue("ServerName") as string,
                                FailoverPartner = context.GetValue("FailoverPartner") as string,
                                Description = context.GetValue("Description") as string
                            });
                        }
                    }
                }
            }

            return configuration;
        }

        /// <summary>
        /// Writes the IIS host:port, the security and the database contexts into the registry.
        /// </summary>
        protected bool WriteConfiguratinCommonRegistryKeys(List<FilesConfiguration.DatabaseContextConfiguration> configuration, string iis,
                                                          SecurityMode securityMode, SecurityAlgorithmSuite algorithmSuite,
                                                          DatabaseContextConfig.ElementsConfig configElement, Regex hostAndPortRegex)
        {
            // The security mode, options and contexts are written first. When that returns false,
            // IIS and the algorithm suite are not touched.
            if (!WriteConfiguratinElementToRegistry(configuration, configElement, securityMode))
            {
                return false;
            }

            using (var root = GetApplicationConfigurationUtilityRegistryKey(true))
            {
                // IIS is written only when it matches; otherwise the value already kept stays. The
                // algorithm suite is written either way.
                if (hostAndPortRegex.IsMatch(iis))
                {
                    root.SetValue("IIS", iis);
                }

                root.SetValue("SecurityAlgorithmSuite", GetSecurityAlgorithmSuiteName(algorithmSuite));
            }

            return true;
        }

        /// <summary>
        /// Writes the security mode, the options and the database contexts into the registry.
        /// </summary>
        protected bool WriteConfiguratinElementToRegistry(List<FilesConfiguration.DatabaseContextConfiguration> configuration,
                                                         DatabaseContextConfig.ElementsConfig configElement, SecurityMode securityMode)
        {
            using (var root = GetApplicationConfigurationUtilityRegistryKey(true))
            {
                root.SetValue("SecurityMode", (int)securityMode);

                if (configElement != null)
                {
                    // A null language is stored as empty and reads back as "".
                    root.SetValue("Language", configElement.Language ?? string.Empty);
                    // SetValue stores a bool as the string "True" or "False", which
                    // GetRegistryBool parses back with bool.TryParse.
                    root.SetValue("ActiveDirectoryAuthentication", configElement.ActiveDirectoryAuthentication);
                    root.SetValue("BypassLogin", configElement.BypassLogin);
                    root.SetValue("ShowBOSSUserCount", configElement.ShowUserCount);
                    root.SetValue("TimeTrackModule", configElement.TimeTrackModule);
                }

                // The old tree is removed before writing, so a shorter list leaves no stale
                // subkeys. Without this, saving 2 contexts after 3 would leave "2" to be read
                // back. Passing false tolerates the first run, when the key is absent.
                root.DeleteSubKeyTree(cDatabaseContextsRegistryKey, false);

                using (var contexts = root.CreateSubKey(cDatabaseContextsRegistryKey))
                {
                    for (int i = 0; i < configuration.Count; i++)
                    {
                        // The subkey name is the list index, which is the numeric order that
                        // CreateConfigurationFromDatabaseContext sorts by.
                        using (var context = contexts.CreateSubKey(i.ToString()))
                        {
                            // RegistryKey.SetValue throws on a null value, so nulls are stored as
                            // empty strings. They read back as "", not null.
                            context.SetValue("DatabaseName", configuration[i].DatabaseName ?? string.Empty);
                            context.SetValue("ServerName", configuration[i].ServerName ?? string.Empty);
                            context.SetValue("FailoverPartner", configuration[i].FailoverPartner ?? string.Empty);
                            context.SetValue("Description", configuration[i].Description ?? string.Empty);
                        }
                    }
                }
            }

            return true;
        }

        private static string GetRegistryString(RegistryKey root, string[] valueNames, string name)
        {
            // valueNames.Contains compares with case, while registry names do not. A value whose
            // name differs only in case reads as absent, and absent gives null.
            return valueNames.Contains(name) ? root.GetValue(name)?.ToString() : null;
        }

        private static int GetRegistryInt(RegistryKey root, string[] valueNames, string name)
        {
            // An absent or unparsable value gives 0, which for SecurityMode is SecurityMode.None.
            return int.TryParse(GetRegistryString(root, valueNames, name), out int value) ? value : 0;
        }

        private static bool GetRegistryBool(RegistryKey root, string[] valueNames, string name)
        {
            // An absent or unparsable value gives false.
            return bool.TryParse(GetRegistryString(root, valueNames, name), out bool value) && value;
        }

        #endregion

        #region Checks

        /// <summary>
        /// Maps the path to the platform and removes its trailing separator.
        /// </summary>
        protected static string GetNormailzedPath(string path)
        {
            // TrimEnd removes every trailing separator, so "C:\App\\" gives "C:\App". A null path
            // stays null.
            return FilesConfiguration.GetLocalPath(path)?.TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Checks that each database context has a database, a server and a description, and that no two descriptions are the same.
        /// </summary>
        protected bool ValidateDatabaseContextConfiguration(List<FilesConfiguration.DatabaseContextConfiguration> configuration)
        {
            // The name checks run first, so Trim never sees a null Description. Descriptions
            // collide after trimming and ignoring case, so "Main" and " main " count as
            // duplicates. An empty list passes.
            return configuration.All(c => !string.IsNullOrWhiteSpace(c.DatabaseName) && !string.IsNullOrWhiteSpace(c.ServerName) && !string.IsNullOrWhiteSpace(c.Description))
                && configuration.Select(c => c.Description.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count() == configuration.Count;
        }

        /// <summary>
        /// Checks whether the port after ':' is above 65535.
        /// </summary>
        protected static bool IsPortExceedsMaximum(string iis)
        {
            var index = iis.LastIndexOf(':');

            // This parses as long, so "srv:99999999999" still counts as above the maximum. "srv",
            // "srv:abc" and "srv:-1" give false. Only the text after the last ':' is read.
            return index >= 0 && long.TryParse(iis.Substring(index + 1), out long port) && port > ushort.MaxValue;
        }

        #endregion

        #region Configuration files

        /// <summary>
        /// Replaces the connection strings of the file with the database contexts, and writes the options as appSettings.
        /// </summary>
        /// <param name="file">The configuration file.</param>
        /// <param name="configuration">The database contexts.</param>
        /// <param name="configElement">The options, null to leave the appSettings.</param>
        /// <returns>false when the file is absent.</returns>
        protected bool SaveConnectionStrings(string file, List<FilesConfiguration.DatabaseContextConfiguration> configuration, DatabaseContextConfig.ElementsConfig configElement)
        {
            var localConfiguration = FilesConfiguration.OpenConfiguration(file);

            if (localConfiguration == null)
            {
                return false;
            }

            // Clearing first leaves the file with exactly these contexts, in list order.
            localConfiguration.ConnectionStrings.ConnectionStrings.Clear();

            foreach (var context in configuration)
            {
                localConfiguration.ConnectionStrings.ConnectionStrings.Add(context.ConnectionString);
            }

            if (configElement != null)
            {
                SetAppSetting(localConfiguration, "Language", configElement.Language ?? string.Empty);
                SetAppSetting(localConfiguration, "ActiveDirectoryAuthentication", configElement.ActiveDirectoryAuthentication.ToString());
                SetAppSetting(localConfiguration, "BypassLogin", configElement.BypassLogin.ToString());
                // The appSetting is named ShowUserCount, while the registry value is named
                // ShowBOSSUserCount.
                SetAppSetting(localConfiguration, "ShowUserCount", configElement.ShowUserCount.ToString());
                SetAppSetting(localConfiguration, "TimeTrackModule", configElement.TimeTrackModule.ToString());
            }

            // Modified writes only the settings that changed.
            localConfiguration.Save(ConfigurationSaveMode.Modified);
            return true;
        }

        /// <summary>
        /// Writes the order of the databases as the appSetting DataBaseOrder.
        /// </summary>
        protected bool SaveDataBaseOrder(string file, string value)
        {
            var localConfiguration = FilesConfiguration.OpenConfiguration(file);

            if (localConfiguration == null)
            {
                return false;
            }

            SetAppSetting(localConfiguration, "DataBaseOrder", value);
            localConfiguration.Save(ConfigurationSaveMode.Modified);
            return true;
        }

        /// <summary>
        /// Writes the connection strings into the service's bin\app.config and web.config and the reporting service's bin\app.config.
        /// </summary>
        /// <returns>The count of the files saved.</returns>
        protected int UpdateServiceConfiguration(List<FilesConfiguration.DatabaseContextConfiguration> configuration, DatabaseContextConfig.ElementsConfig configElement, string reportingDirectory)
        {
            var files = new List<string>
            {
                string.Format("{0}\\{1}\\bin\\app.config", ConfigurationDirectoryPath, ServiceDirectory),
                string.Format("{0}\\{1}\\web.config", ConfigurationDirectoryPath, ServiceDirectory)
            };

            // Count runs the save for each file, so the second file is still written when the
            // first is absent. The total is 0 to 3.
            var count = files.Count(f => SaveConnectionStrings(f, configuration, configElement));

            // The reporting file gets the connection strings but never the options, because
            // configElement is passed as null.
            if (!string.IsNullOrEmpty(reportingDirectory) &&
                SaveConnectionStrings(string.Format("{0}\\{1}\\bin\\app.config", ConfigurationDirectoryPath, reportingDirectory), configuration, null))
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// Writes the IIS host:port into the addresses of the client endpoints of the web.config.
        /// </summary>
        protected bool SaveReportingServiceIP(string webConfig, string iis, SecurityMode securityMode)
        {
            var localConfiguration = FilesConfiguration.OpenConfiguration(webConfig);

            // false when the file is absent or has no client section.
            if (!(localConfiguration?.GetSection(cClientSection) is ClientSection clientSection))
            {
                return false;
            }

            foreach (ChannelEndpointElement endpoint in clientSection.Endpoints)
            {
                // Every endpoint gets the same host, port and scheme.
                endpoint.Address = ReplaceHostAndPort(endpoint.Address, iis, securityMode);
            }

            localConfiguration.Save(ConfigurationSaveMode.Modified);
            return true;
        }

        /// <summary>
        /// Gets the IIS host:port from the address of the first client endpoint of the web.config.
        /// </summary>
        protected string GetIPAndPortFromWebConfigurationFile(string webConfig)
        {
            var clientSection = FilesConfiguration.OpenConfiguration(webConfig)?.GetSection(cClientSection) as ClientSection;
            // Endpoints without an address are skipped, and only the first address is used.
            var address = clientSection?.Endpoints.Cast<ChannelEndpointElement>().Select(e => e.Address).FirstOrDefault(a => a != null);

            return address == null ? string.Empty : string.Format("{0}:{1}", address.Host, address.Port);
        }

        /// <summary>
        /// Sets the authentication mode of the service's web.config.
        /// </summary>
        protected bool SwitchAuthenticationMode(DatabaseContextConfig.ElementsConfig configElement, SecurityMode securityMode, bool isOwin)
        {
            return SwitchAuthenticationMode(configElement, securityMode, ServiceDirectory, isOwin);
        }

        /// <summary>
        /// Sets the authentication mode of the web.config in the folder: None with OWIN, Windows with Active Directory, else Forms.
        /// </summary>
        protected bool SwitchAuthenticationMode(DatabaseContextConfig.ElementsConfig configElement, SecurityMode securityMode, string directory, bool isOwin)
        {
            var localConfiguration = FilesConfiguration.OpenConfiguration(string.Format("{0}\\{1}\\web.config", ConfigurationDirectoryPath, directory));

            if (!(localConfiguration?.GetSection(cAuthenticationSection) is AuthenticationSection authenticationSection))
            {
                return false;
            }

            // OWIN takes precedence over Active Directory. A null configElement gives Forms.
            authenticationSection.Mode = isOwin ? AuthenticationMode.None
                                       : configElement != null && configElement.ActiveDirectoryAuthentication ? AuthenticationMode.Windows
                                       : AuthenticationMode.Forms;
            localConfiguration.Save(ConfigurationSaveMode.Modified);
            return true;
        }

        /// <summary>
        /// Writes whether the reports sign in with Active Directory into the reporting service's bin\app.config.
        /// </summary>
        protected bool SetReportsAuthenticationMode(DatabaseContextConfig.ElementsConfig configElement, string reportingDirectory)
        {
            var localConfiguration = FilesConfiguration.OpenConfiguration(string.Format("{0}\\{1}\\bin\\app.config", ConfigurationDirectoryPath, reportingDirectory));

            // Without options nothing is saved and false is returned.
            if ((localConfiguration == null) || (configElement == null))
            {
                return false;
            }

            SetAppSetting(localConfiguration, "ActiveDirectoryAuthentication", configElement.ActiveDirectoryAuthentication.ToString());
            localConfiguration.Save(ConfigurationSaveMode.Modified);
            return true;
        }

        private static void SetAppSetting(System.Configuration.Configuration configuration, string key, string value)
        {
            // The indexer gives null for an absent key. This branch adds new keys and replaces the
            // value of existing ones.
            if (configuration.AppSettings.Settings[key] == null)
            {
                configuration.AppSettings.Settings.Add(key, value);
            }
            else
            {
                configuration.AppSettings.Settings[key].Value = value;
            }
        }

        /// <summary>
        /// Replaces the host and port of the URL, keeping the port where iis names none; the scheme is https for Transport and
        /// TransportWithMessageCredential, else http.
        /// </summary>
        protected static Uri ReplaceHostAndPort(Uri address, string iis, SecurityMode securityMode)
        {
            var hostAndPort = iis.Split(':');
            var builder = new UriBuilder(address)
            {
                Scheme = (securityMode == SecurityMode.Transport || securityMode == SecurityMode.TransportWithMessageCredential) ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                Host = hostAndPort[0]
            };

            // When iis has no port or an unparsable one, the address keeps its own port.
            // UriBuilder.Port throws for values outside -1..65535.
            if ((hostAndPort.Length > 1) && int.TryParse(hostAndPort[1], out int port))
            {
                builder.Port = port;
            }

            return builder.Uri;
        }

        #endregion
    }
}
