/*
 * Applies a deployment's settings to configuration files, IIS-hosted service configs, ClickOnce
 * deployment files and registry values for one of four application modes, which the constructor
 * fixes in _mode. The parameterless SaveConfiguration reads the stored values from the
 * configuration-utility registry key and passes them to the detailed overload. That overload
 * validates its input and runs a chain of steps for the mode: connection strings, host and port
 * rewriting, optional registry writes, WCF service and client security, bootstrapper update,
 * manifest re-signing and authentication switches. Each step runs only when the earlier ones
 * reported success, so a failure leaves later files untouched and the result is false. For
 * Mode.BOSS, web.config is first reset to a non-OWIN state and then, for MS_EntraID, given OWIN,
 * authorization and Entra settings, which are also mirrored into the registry.
 */
#region using

using PelsaVik.Core.CommonTypes;
using PelsaVik.Core.CommonTypes.Extentions;
using PelsaVik.Core.Util.Configuration;
using PelsaVik.Utils.Config.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web.Configuration;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using System.Web.Security;

using Microsoft.Win32;
using System.ServiceModel.Security;
using System.ServiceModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security;
using Microsoft.Web.Administration;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;
#endregion

namespace PelsaVik.Utils.Config
{
    /// <summary>
    /// Every public operation branches on _mode rather than on subclasses, so a mode added to the
    /// Mode enum falls into the default or else branches of each method unless each switch and
    /// if-chain is extended.
    /// </summary>
    public sealed class Configurator : ConfiguratorBase
    {
        #region  Private constant config files names and directories relative to ConfigurationDirectory

        /// <summary>
        /// The production and _Test file names are kept in pairs because ProActLite mode rewrites
        /// both ClickOnce deployments with the same host, port and security settings, one after the
        /// other.
        /// </summary>
        private const string cPL_FileApplication                = "ProAct-Lite.application";
        private const string cPL_FileApplication_Test           = "ProAct-Lite_Test.application";
        private const string cPL_FileConfigDeploy               = "ProAct-Lite.exe.config.deploy";
        private const string cPL_FileConfigDeploy_Test          = "ProAct-Lite_Test.exe.config.deploy";
        private const string cPL_FileApplicationManifest            = "ProAct-Lite.exe.manifest";
        private const string cPL_FileApplicationManifest_Test       = "ProAct-Lite_Test.exe.manifest";

        //------------------------------------------
        private const string cGlobalizationSection = "system.web/globalization";
        /// <summary>
        /// Used both to look up the AuthorizationSection by its full path and, split on the slash,
        /// as the bare section name "authorization" passed to Sections.Remove.
        /// </summary>
        private const string cAuthorizationSection = "system.web/authorization";
        /// <summary>
        /// Directory of the ProActLite reporting service, resolved under
        /// ConfigurationDirectoryPath; its config is passed to UpdateServiceConfiguration and it is
        /// one of the directories IsPathValid expects to find.
        /// </summary>
        private const string cDirReportingServer    = "PL_ReportingService";
        /// <summary>
        /// The {0} placeholder is filled with GetAssemblyVersionDirectoryPath() in IsPathValid,
        /// giving one versioned folder under the ClickOnce "Application Files" directory; the
        /// replace and sign helpers receive this format string unformatted.
        /// </summary>
        private const string cDirClickOnceVersion   = @"ProAct-Lite\Application Files\ProAct-Lite_{0}";
        private const string cDirClickOnceVersion_Test   = @"ProAct-Lite_Test\Application Files\ProAct-Lite_Test_{0}";
        //------------------------------------------ 
        internal const string cBOSSApplicationName  = "BOSS";
        private const string cPLApplicationName     = "ProAct-Lite";
        private const string cKPIApplicationName = "KPI";
        /// <summary>
        /// Reporting service directory for Mode.BOSS; its bin\app.config receives connection
        /// strings without a configuration element, and IsPathValid expects it beside the service
        /// directory.
        /// </summary>
        private const string cDirBOSSReportingServer= "BOSS_ReportingService";
        //------------------------------------------
        private const string cPAPApplicationName = "AnalyticsPortal";
        /// <summary>
        /// Passed to the base constructor as the application name only in Mode.PAP; every other
        /// mode passes cPLApplicationName.
        /// </summary>
        private const string cPAPDesignerApplicationName = "AnalyticsPortalDesigner";
        private const string cPAP_FileApplication = "AnalyticsPortalDesigner.application";
        private const string cPAP_FileConfigDeploy = "AnalyticsPortalDesigner.exe.config.deploy";
        private const string cPAP_FileApplicationManifest = "AnalyticsPortalDesigner.exe.manifest";
        private const string cDirPAPViewer = "AnalyticsPortal";
        /// <summary>
        /// Same {0} version placeholder as cDirClickOnceVersion, for the single PAP designer
        /// deployment, which has no _Test counterpart.
        /// </summary>
        private const string cPAP_DirClickOnceVersion = @"AnalyticsPortalDesigner\Application Files\AnalyticsPortalDesigner_{0}";

        /// <summary>
        /// Behavior, service and binding names that PAP passes to SetWCFServiceSecurityMode and
        /// SetClientSecurityMode, mirroring the ProActLite trio declared just below.
        /// </summary>
        private const string cPAPBehaviorService = "PelsaVik.KPIPortal.Service.IKPIPortalService";
        private const string cPAPServiceName = "PelsaVik.KPIPortal.Service.KPIPortalService";
        private const string cPAPBindingSecureClient = "WSHttpBinding_IKPIPortalService";

        /// <summary>
        /// ProActLite WCF service contract name, passed to SetWCFServiceSecurityMode together with
        /// cServiceName and the site name.
        /// </summary>
        private const string cBehaviorService = "PelsaVik.Services.IProActLiteService";
        private const string cBehaviorClient = "clientBehave";

        private const string cServiceName = "PelsaVik.Services.ProActLiteService";
        private const string cBindingSecureClient = "WS2007HttpBinding_IProActLiteService";

        /// <summary>
        /// These appSettings keys are used both as web.config keys and as value names under the
        /// configuration-utility registry key, so the same name reaches either store.
        /// </summary>
        private const string cOwinAuthEnable = "owin:AutomaticAppStartup";
        private const string cOwinAppStartUp = "owin:appStartup";
        private const string cOwinBossStartUp = "BOSSAppStartup";
        private const string cOwinAADInstance = "ida:AADInstance";
        /// <summary>
        /// Default instance written to the registry and to web.config only when no instance value
        /// is stored yet or none is supplied by the caller.
        /// </summary>
        private const string cOwinAADValue = "https://login.microsoftonline.com/";
        private const string cOwinClientId = "ida:ClientId";
        private const string cOwinTenantId = "ida:TenantId";
        private const string cOwinRedirectUri = "ida:RedirectUri";

        /// <summary>
        /// Stored as its integer value under the "AuthType" registry value, so reordering or
        /// renumbering members would change how existing installations are read back; 0 means
        /// nothing was stored.
        /// </summary>
        public enum BOSSAuthType
        {
            NotSet = 0,
            BOSS = 1,
            ActiveDirectory = 2,
            MS_EntraID = 3,
        }
        #endregion

        /// <summary>
        /// Initialised to ProActLite, but the constructor always overwrites it with the mode passed
        /// in; every branch in this class reads it.
        /// </summary>
        private readonly Mode _mode = Mode.ProActLite;

        /// <summary>
        /// Configurator
        /// </summary>
        /// <param name="path"></param>
        public Configurator(string path, Mode mode)
            : base(path, mode == Mode.PAP ? cPAPDesignerApplicationName : cPLApplicationName, GetServiceDirectory(mode), GetAppRegistryRoot(mode))
        {
            // The base class receives the application name (the designer name for PAP,
            // cPLApplicationName for all others), the service directory from GetServiceDirectory
            // and the registry root from GetAppRegistryRoot; all of them are computed by static
            // helpers because they must exist before this assignment runs.
            _mode = mode;
        }

        /// <summary>
        /// Values start at 1, so default(Mode), which is 0, matches no member and takes the default
        /// branches, for example "PL_WCF" as the service directory.
        /// </summary>
        public enum Mode 
        { 
            ProActLite =1,
            BOSS = 2,
            KPI = 3,
            PAP = 4
        }

        /// <summary>
        /// Maps a mode to the folder under ConfigurationDirectoryPath that holds its service; BOSS
        /// and KPI reuse their application name constants, while ProActLite and any unnamed value
        /// get "PL_WCF".
        /// </summary>
        private static string GetServiceDirectory(Mode mode)
        {
            switch (mode)
            {
                case Mode.BOSS:
                    return cBOSSApplicationName;
                case Mode.KPI:
                    return cKPIApplicationName;
                case Mode.PAP:
                    return @"AnalyticsPortalWCF";
                default:
                    return @"PL_WCF";
            }
        }

        /// <summary>
        /// Builds the registry path under SOFTWARE for the mode; for example Mode.KPI yields the
        /// vendor key followed by "\KPI", and any unnamed value falls back to the ProActLite
        /// application name.
        /// </summary>
        private static string GetAppRegistryRoot(Mode mode)
        {
            switch (mode)
            {
                case Mode.BOSS:
                    return @"SOFTWARE\PelsaVik\" + cBOSSApplicationName;
                case Mode.KPI:
                    return @"SOFTWARE\PelsaVik\" + cKPIApplicationName;
                case Mode.PAP:
                    return @"SOFTWARE\PelsaVik\" + cPAPApplicationName;
                default:
                    return @"SOFTWARE\PelsaVik\" + cPLApplicationName;
            }
        }

        #region Configurator Members
        /// <summary>
        /// Delegates to RegistryConfiguration with the given guid and version.
        /// </summary>
        public override bool WriteDisplayVersion(string guid, string version)
        {
            return RegistryConfiguration.WriteDisplayVersion(guid, version);
        }

      
        /// <summary>
        /// Checks the base-class ConfigurationDirectoryPath by calling the internal overload, which
        /// applies this mode's expected directories and files.
        /// </summary>
        public override bool IsPathValid(out string message)
        {
            return IsPathValid(ConfigurationDirectoryPath, out message);
        }

      

        /// <summary>
        /// Reapplies the configuration already held in the registry: it opens the utility key
        /// read-only, gathers every setting through the base-class getters and calls the detailed
        /// SaveConfiguration with isNeedWriteRegistry set to false, so values read from the
        /// registry are not written back to it.
        /// </summary>
        public override bool SaveConfiguration()
        {
            var isSave = false;

            // A missing key, or a key with no values, leaves isSave false without any exception.
            using (var root = GetApplicationConfigurationUtilityRegistryKey(false))
            {
                if (root != null)
                {
                    var valueNames = root.GetValueNames();

                    if (!valueNames.IsNullOrEmpty())
                    {
                        // Despite the variable name, this holds the host-and-port string that
                        // later goes to SaveIIS; for example "host:8080".
                        var portNumber = GetHostName(root, valueNames);
                        
                        // KPI mode proceeds even with no host, because its detailed save path only
                        // writes connection strings and never needs a host or port.
                        if (!string.IsNullOrEmpty(portNumber) || this._mode == Mode.KPI)
                        {
                            // Builds the database context list from the registry; an empty or null
                            // list ends the method with false.
                            var configuration = CreateConfigurationFromDatabaseContext(root);

                            if (!configuration.IsNullOrEmpty())
                            {
                                // Security mode, algorithm suite, configuration element and auth
                                // type are read in this order from the same open key; authMode is
                                // an integer that is cast to BOSSAuthType below.
                                var securityMode = GetSecurityMode(root, valueNames);
                                var algorithmSuite = GetSecurityAlgorithm(root, valueNames);
                                var configElemet = GetConfigurationElement(root, valueNames);
                                var authMode = GetAuthType(root, valueNames);
                                if (configuration.Any())
                                {
                                    // The trailing false stops the detailed overload from
                                    // rewriting registry values; the Entra tenant, client,
                                    // redirect, instance and OWIN startup values are also taken
                                    // from the registry so the web.config can be rebuilt from
                                    // them.
                                    isSave = SaveConfiguration(configuration, portNumber, securityMode, algorithmSuite, configElemet, (BOSSAuthType)authMode, 
                                                                GetTenantID(root, valueNames),
                                                                GetClientID(root, valueNames),
                                                                GetPostBackUrl(root, valueNames),
                                                                GetADInstance(root, valueNames),
                                                                GetAutomaticAppStartup(root, valueNames),
                                                                GetAppStartUp(root, valueNames),
                                                                false);
                                }
                            }
                        }
                    }
                }
            }

            return isSave;
        }

        /// <summary>
        /// Rewrites the service address in the deployment files for the current mode: PAP delegates
        /// to SavePAP_IIS, BOSS updates its web.config, ProActLite updates both ClickOnce
        /// deployments, and any other mode returns true without touching files.
        /// </summary>
        private bool SaveIIS(string hostAndPortInfo, SecurityMode securityMode)
        {
            var isSaved = false;

            // For BOSS the web.config must pass CheckConfigurationFile first; if it does not, the
            // method returns false.
            if (this._mode == Mode.PAP)
            {
                isSaved = SavePAP_IIS(hostAndPortInfo, securityMode);
            }
            else if (this._mode == Mode.BOSS)
            {
                var configFile = Path.Combine(Path.Combine(ConfigurationDirectoryPath, ServiceDirectory), "web.config");

                if (FilesConfiguration.CheckConfigurationFile(configFile))
                {
                    isSaved = SaveReportingServiceIP(configFile, hostAndPortInfo, securityMode);
                }
            }
            else if (this._mode == Mode.ProActLite)
            {
                // An empty host leaves isSaved false, which stops SaveConfiguration from running
                // the later WCF and signing steps.
                if (!string.IsNullOrEmpty(hostAndPortInfo))
                {
                    hostAndPortInfo = hostAndPortInfo.Trim();

                    // The IP pattern matches four dot-separated groups of one to three digits; the
                    // port pattern matches a colon followed by one to five digits, so "host:8080"
                    // matches ":8080" and a bare "host" fails the port check.
                    Regex tRegexIP = new Regex(@"([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3})", RegexOptions.IgnoreCase);
                    Regex tRegexPort = new Regex(@"[:][0-9]{1,5}", RegexOptions.IgnoreCase);

                    // A missing port raises an ArgumentException naming the application, so
                    // callers see an exception rather than a false return.
                    if (!tRegexPort.IsMatch(hostAndPortInfo))
                    {
                        throw new ArgumentException(string.Format(Resources.IDS_PORTNUMBER_IS_EMPTY, GetApplicationName()));
                    }

                    // Steps run in a fixed order: production .application, test .application,
                    // production config.deploy, production report config, test config.deploy, test
                    // report config; each runs only if all earlier ones succeeded.
                    if ((tRegexIP.IsMatch(hostAndPortInfo)) || (tRegexPort.IsMatch(hostAndPortInfo)))
                    {
                        // Production=====================================
                        var file = Path.Combine(Path.Combine(ConfigurationDirectoryPath, ClickOnceRootDirectory), cPL_FileApplication);
                        var fileTest = Path.Combine(Path.Combine(ConfigurationDirectoryPath, ClickOnceRootDirectoryTest), cPL_FileApplication_Test);

                        // Only the production .application file is checked before the chain
                        // starts; if it fails the check, none of the six files is rewritten.
                        if (FilesConfiguration.CheckConfigurationFile(file))
                        {
                            isSaved = ReplaceIISAddressInoApplicationConfig(file, hostAndPortInfo, securityMode);

                            if (isSaved)
                            {
                                // The test .application file is rewritten with the same host, port
                                // and security mode as production.
                                isSaved = ReplaceIISAddressInoApplicationConfig(fileTest, hostAndPortInfo, securityMode);
                            }

                            // The deploy and report helpers take the versioned directory format
                            // and the deploy file name rather than a full path, so they resolve
                            // the version folder themselves.
                            if (isSaved)
                            {
                                //PROD
                                isSaved = ReplaceIISAddressInConfigDelpoy(cDirClickOnceVersion, cPL_FileConfigDeploy, hostAndPortInfo, securityMode);
                            }

                            if (isSaved)
                            {
                                //PROD Report
                                isSaved = ReplaceIISAddressInReportConfig(cDirClickOnceVersion, cPL_FileConfigDeploy, hostAndPortInfo, securityMode);
                            }
                            //-----------------------------------------------------------------
                            if (isSaved)
                            {
                                //TEST
                                isSaved = ReplaceIISAddressInConfigDelpoy(cDirClickOnceVersion_Test, cPL_FileConfigDeploy_Test, hostAndPortInfo, securityMode);
                            }

                            if (isSaved)
                            {
                                //TEST Report
                                isSaved = ReplaceIISAddressInReportConfig(cDirClickOnceVersion_Test, cPL_FileConfigDeploy_Test, hostAndPortInfo, securityMode);
                            }
                        }
                    }
                }
            }
            else
            {
                // Modes with no deployment address, such as KPI, report success so that callers
                // chaining on isSaved carry on.
                isSaved = true;
            }

            return isSaved;
        }

        /// <summary>
        /// The PAP counterpart of the ProActLite branch of SaveIIS, with one designer deployment
        /// and no test or report files: it validates the port the same way, then rewrites the
        /// .application file and, if that succeeds, the versioned config.deploy.
        /// </summary>
        private bool SavePAP_IIS(string hostAndPortInfo, SecurityMode securityMode)
        {
            bool isSaved = false;

            // An empty or null host returns false without throwing, unlike the missing-port case
            // below.
            if (!string.IsNullOrEmpty(hostAndPortInfo))
            {
                hostAndPortInfo = hostAndPortInfo.Trim();

                var tRegexIP = new Regex(@"([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3})", RegexOptions.IgnoreCase);
                var tRegexPort = new Regex(@"[:][0-9]{1,5}", RegexOptions.IgnoreCase);

                if (!tRegexPort.IsMatch(hostAndPortInfo))
                {
                    throw new ArgumentException(string.Format(Resources.IDS_PORTNUMBER_IS_EMPTY, GetApplicationName()));
                }

                if ((tRegexIP.IsMatch(hostAndPortInfo)) || (tRegexPort.IsMatch(hostAndPortInfo)))
                {
                    // Production=====================================
                    var file = Path.Combine(Path.Combine(ConfigurationDirectoryPath, ClickOnceRootDirectory), cPAP_FileApplication);

                    // When the designer .application file fails the check, isSaved stays false and
                    // the config.deploy is not touched.
                    if (FilesConfiguration.CheckConfigurationFile(file))
                    {
                        isSaved = ReplaceIISAddressInoApplicationConfig(file, hostAndPortInfo, securityMode);

                        if (isSaved)
                        {
                            isSaved = ReplaceIISAddressInConfigDelpoy(cPAP_DirClickOnceVersion, cPAP_FileConfigDeploy, hostAndPortInfo, securityMode);
                        }
                    }
                }
            }

          
            return isSaved;
        }

        /// <summary>
        /// Writes connection strings to every config the mode owns and treats the save as
        /// successful only when a count of 3 is reached, except for KPI, which returns its single
        /// result directly.
        /// </summary>
        private bool SaveConfigurationList(List<FilesConfiguration.DatabaseContextConfiguration> configuration, DatabaseContextConfig.ElementsConfig configElement)
        {
            // Tally of successful writes that is compared with 3 at the end of the PAP and shared
            // paths.
            var count = 0;

            if (this._mode == Mode.PAP)
            {
                // For PAP the service update is called with an empty reporting directory; its
                // returned count plus one for the viewer app.config must total 3.
                count = UpdateServiceConfiguration(configuration, configElement, string.Empty);

                var appConfig = string.Format("{0}\\{1}\\bin\\{2}", ConfigurationDirectoryPath, cDirPAPViewer, "app.config");

                if (SaveConnectionStrings(appConfig, configuration, configElement))
                {
                    count++;
                }

                // Example: a service update returning 2 and a successful viewer save give 3 and
                // true; a failed viewer save leaves 2 and false.
                return count == 3;
            }
            else if (this._mode == Mode.ProActLite)
            {
                // ProActLite relies entirely on UpdateServiceConfiguration returning exactly 3 for
                // the service and reporting configs.
                count = UpdateServiceConfiguration(configuration, configElement, cDirReportingServer);
            }
            else if (this._mode == Mode.KPI)
            {
                // KPI writes only its own bin\app.config and passes no configuration element.
                return SaveConnectionStrings(string.Format("{0}\\{1}\\bin\\{2}", ConfigurationDirectoryPath, cKPIApplicationName, "app.config"), configuration, null);
            }
            else
            {
                // BOSS writes the reporting-service config without the configuration element and
                // the service config with it; each success adds one.
                var reportingServerAppConfig = string.Format("{0}\\{1}\\bin\\{2}", ConfigurationDirectoryPath, cDirBOSSReportingServer, "app.config");

                if (SaveConnectionStrings(reportingServerAppConfig, configuration, null))
                {
                    count++;
                }

                var appConfig = string.Format("{0}\\{1}\\bin\\{2}", ConfigurationDirectoryPath, ServiceDirectory, "app.config");

                if (SaveConnectionStrings(appConfig, configuration, configElement))
                {
                    count++;
                }

                // This unconditional increment makes 3 reachable for BOSS only when both saves
                // above succeeded; for example, one success gives 1 + 1 = 2, which returns false.
                count++;
            }


            return count == 3;
        }

        /// <summary>
        /// Stores the database order as one string joined with semicolons, so ["A", "B"] becomes
        /// "A;B"; an empty list gives an empty string.
        /// </summary>
        internal bool SaveDataBaseOrder(List<string> configuration)
        {
            string configString = string.Join(";", configuration);

            if (this._mode == Mode.PAP)
            {
                // With &&, the service config is written only if the viewer config was written,
                // and the result is true only when both succeed.
                return SaveDataBaseOrder(Path.Combine(ConfigurationDirectoryPath, cDirPAPViewer, "bin", "app.config"), configString)
                       && SaveDataBaseOrder(Path.Combine(ConfigurationDirectoryPath, ServiceDirectory, "bin", "app.config"), configString);
            }
            else
            {
                string configPath;

                // For KPI the path is built from cKPIApplicationName, which equals
                // ServiceDirectory in that mode, so both branches point at the same service
                // bin\app.config.
                if (this._mode == Mode.KPI)
                {
                    configPath = string.Format("{0}\\{1}\\bin\\{2}", ConfigurationDirectoryPath, cKPIApplicationName, "app.config");
                }
                else
                {
                    configPath = string.Format("{0}\\{1}\\bin\\{2}", ConfigurationDirectoryPath, ServiceDirectory, "app.config");
                }
                return SaveDataBaseOrder(configPath, configString);
            }
        }

        /// <summary>
        /// Reads the stored security mode for any mode despite its name, returning
        /// SecurityMode.None when the key or the value is missing or does not parse as an integer.
        /// </summary>
        internal SecurityMode GetBossSecurityMode()
        {
            var securityMode = SecurityMode.None;

            using (var root = GetApplicationConfigurationUtilityRegistryKey(false))
            {
                if (root != null)
                {
                    // The value is parsed through ToString, so it works whether it was stored as a
                    // string or as a DWORD; an integer outside the enum is cast without a range
                    // check.
                    var value = root.GetValue("SecurityMode");
                    if (value != null)
                    {
                        int intValue = 0;
                        if (Int32.TryParse(value.ToString(), out intValue))
                        {
                            securityMode = (SecurityMode)intValue;
                        }
                    }
                }
            }

            return securityMode;
        }

        /// <summary>
        /// Main entry for saving settings. An empty configuration throws, a configuration that
        /// fails ValidateDatabaseContextConfiguration returns false, and otherwise the work is
        /// routed by mode. When isNeedWriteRegistry is true the given values are also stored in the
        /// registry so that the parameterless SaveConfiguration can reapply them later.
        /// </summary>
        internal bool SaveConfiguration(List<FilesConfiguration.DatabaseContextConfiguration> configuration,  string iis ,
                                        SecurityMode securityMode, SecurityAlgorithmSuite algorithmSuite,
                                        DatabaseContextConfig.ElementsConfig configElement,
                                        BOSSAuthType owinAuthType,
                                        string tenantId, string clientId, string postBackUrl, string adInst, 
                                        string automaticStartUp, string appStartApp, bool isNeedWriteRegistry)                                
        {
            var isSaved = false;

            if (!configuration.IsNullOrEmpty())
            {
                // Failing validation returns false silently, with no exception and no file
                // changes.
                if (ValidateDatabaseContextConfiguration(configuration))
                {

                    if (this._mode == Mode.PAP)
                    {
                        isSaved = SavePAPConfiguration(configuration, iis, securityMode, algorithmSuite, configElement, isNeedWriteRegistry);
                    }
                    else if (this._mode == Mode.BOSS || this._mode == Mode.ProActLite)
                    {
                        // BOSS and ProActLite need a host; an empty one throws
                        // IDS_HOSTNAME_IS_EMPTY from the else branch below.
                        if (!string.IsNullOrEmpty(iis))
                        {
                            iis = iis.Trim();
                            bool isManifestSigned = false;

                            // If IsPortExceedsMaximum reports the port as too large, nothing is
                            // written and the method returns false.
                            if (!IsPortExceedsMaximum(iis))
                            {
                                if (this._mode == Mode.ProActLite)
                                {
                                    // The signed state of the manifest is read before any file is
                                    // rewritten, and is used at the end to decide whether both
                                    // manifests must be signed again.
                                    isManifestSigned = IsClickOnceApplicationDeploymentManifestSigned(cPL_FileApplication);
                                }
                                
                                // Connection strings come first; the address rewrite, registry
                                // writes and security steps below all depend on this succeeding.
                                isSaved = SaveConfigurationList(configuration, configElement);

                                if (isSaved)
                                {
                                    isSaved &= SaveIIS(iis, securityMode);
                                }

                                // Registry writes happen only when the caller asks; the language
                                // and AD write is combined with &=, so a false from either write
                                // turns isSaved false.
                                if (isSaved && isNeedWriteRegistry)
                                {
                                    isSaved &= WriteConfiguratinRegistryKeys(configuration, iis, securityMode, algorithmSuite, configElement, owinAuthType, clientId, tenantId, postBackUrl);

                                    isSaved &= WriteConfigurationLanguageAndADRegistryKeys(configElement);
                                }

                                // ProActLite then sets WCF service security, client security for
                                // production and test deploys, and the bootstrapper, in that order
                                // and each only after the previous step succeeded.
                                if (this._mode == Mode.ProActLite)
                                {
                                    if (isSaved)
                                    {
                                        isSaved = SetWCFServiceSecurityMode(securityMode, algorithmSuite, GetSiteName(), cBehaviorService, cServiceName);
                                    }

                                    if (isSaved)
                                    {
                                        // The same binding and client behavior names are used for
                                        // the production and test config.deploy files; only the
                                        // versioned directory and file name differ.
                                        isSaved = SetClientSecurityMode(securityMode, algorithmSuite, cDirClickOnceVersion, cPL_FileConfigDeploy, cBindingSecureClient, cBehaviorClient);

                                        if (isSaved)
                                        {
                                            isSaved = SetClientSecurityMode(securityMode, algorithmSuite, cDirClickOnceVersion_Test, cPL_FileConfigDeploy_Test, cBindingSecureClient, cBehaviorClient);
                                        }
                                    }

                                    // Re-signing comes after every file change, so the signatures
                                    // cover the final content; it runs only when the manifest was
                                    // signed to begin with.
                                    if (isSaved)
                                    {
                                        isSaved &= UpdateBootstrapper(iis, securityMode);
                                    }

                                    if (isSaved && isManifestSigned)
                                    {
                                        isSaved = SignApplicationManifest(cPL_FileApplication, cDirClickOnceVersion, cPL_FileApplicationManifest, ClickOnceRootDirectory);

                                        if (isSaved)
                                        {
                                            isSaved = SignApplicationManifest(cPL_FileApplication_Test, cDirClickOnceVersion_Test, cPL_FileApplicationManifest_Test, ClickOnceRootDirectoryTest);
                                        }
                                    }
                                }

                                // For BOSS the authentication switches run only after a successful
                                // save.
                                if (this._mode == Mode.BOSS && isSaved)
                                {
                                    SwitchAuthenticationMode(configElement, securityMode, owinAuthType == BOSSAuthType.MS_EntraID);
                                    SetReportsAuthenticationMode(configElement, cDirBOSSReportingServer);

                                    // The web.config is reset to the non-OWIN state before Entra
                                    // settings are applied, so switching away from MS_EntraID
                                    // leaves no OWIN flag, redirect URI, 401 custom error or
                                    // authorization rules behind.
                                    ConfigureSystemForNotUseOwinAuth();
                                    if (owinAuthType == BOSSAuthType.MS_EntraID)
                                    {
                                        ConfigureSystemForUseOwinAuth(owinAuthType, tenantId, clientId, postBackUrl, adInst, 
                                            automaticStartUp, appStartApp, isNeedWriteRegistry);
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new ArgumentException(string.Format(Resources.IDS_HOSTNAME_IS_EMPTY, GetApplicationName()));
                        }
                    }
                    else if (this._mode == Mode.KPI)
                    {
                        // KPI writes only connection strings, to its service bin\app.config, and
                        // does not need a host or port.
                        isSaved = SaveConnectionStrings(string.Format("{0}\\{1}\\bin\\{2}", ConfigurationDirectoryPath, ServiceDirectory, "app.config"), configuration, configElement);

                        if (isSaved)
                        {
                            // KPI switches authentication with Entra always off, and only after
                            // the connection strings were saved.
                            SwitchAuthenticationMode(configElement, securityMode, false);
                        }

                        if (isSaved && isNeedWriteRegistry)
                        {
                            isSaved &= WriteConfiguratinElementToRegistry(configuration, configElement, securityMode);

                            if (isSaved)
                            {
                                isSaved &= WriteConfigurationLanguageAndADRegistryKeys(configElement);
                            }
                        }
                    }
                }
            }
            else
            {
                // Thrown for a null or empty configuration in every mode, before any mode-specific
                // work.
                throw new ArgumentException(string.Format(Resources.IDS_CONFIGURATION_IS_EMPTY, GetApplicationName()));
            }

            return isSaved;
        }

        /// <summary>
        /// The PAP path of SaveConfiguration: it follows the same order as ProActLite but with one
        /// designer deployment and the PAP WCF names, then switches the viewer's authentication
        /// mode and writes its UI language. It throws when the host is empty.
        /// </summary>
        private bool SavePAPConfiguration(List<FilesConfiguration.DatabaseContextConfiguration> configuration, string iis,
                                        SecurityMode securityMode, SecurityAlgorithmSuite algorithmSuite,
                                        DatabaseContextConfig.ElementsConfig configElement, bool isNeedWriteRegistry)
        {
            var isSaved = false;

            if (!string.IsNullOrEmpty(iis))
            {
                iis = iis.Trim();
                bool isManifestSigned = false;

                if (!IsPortExceedsMaximum(iis))
                {
                    // Unlike the ProActLite path, the signed check here runs for every call, and
                    // it happens before any file changes.
                    isManifestSigned = IsClickOnceApplicationDeploymentManifestSigned(cPAP_FileApplication);

                    isSaved = SaveConfigurationList(configuration, configElement);

                    if (isSaved)
                    {
                        isSaved &= SaveIIS(iis, securityMode);
                    }

                    if (isSaved && isNeedWriteRegistry)
                    {
                        isSaved &= WriteConfiguratinRegistryKeys(configuration, iis, securityMode, algorithmSuite, configElement);

                        isSaved &= WriteConfigurationLanguageAndADRegistryKeys(configElement);
                    }

                    // Service security, client security, bootstrapper and signing each run only
                    // after every earlier step succeeded.
                    if (isSaved)
                    {
                        isSaved = SetWCFServiceSecurityMode(securityMode, algorithmSuite, GetSiteName(), cPAPBehaviorService, cPAPServiceName);
                    }

                    if (isSaved)
                    {
                        isSaved = SetClientSecurityMode(securityMode, algorithmSuite, cPAP_DirClickOnceVersion, cPAP_FileConfigDeploy, cPAPBindingSecureClient, cBehaviorClient);
                    }

                    if (isSaved)
                    {
                        isSaved &= UpdateBootstrapper(iis, securityMode);
                    }

                    if (isSaved && isManifestSigned)
                    {
                        isSaved = SignApplicationManifest(cPAP_FileApplication, cPAP_DirClickOnceVersion, cPAP_FileApplicationManifest, ClickOnceRootDirectory);
                    }

                    if (isSaved)
                    {
                        // Authentication is switched on the viewer directory with Entra off; the
                        // results of this call and of SavePAPLanguage below do not change isSaved.
                        SwitchAuthenticationMode(configElement, securityMode, cDirPAPViewer, false);
                    }

                    // The language is taken from configElement with a null-conditional, so a null
                    // element writes nothing.
                    if (isSaved)
                    {
                        // Save language of PAP to the web config
                        SavePAPLanguage(configElement?.Language);
                    }
                }
            }
            else
            {
                throw new ArgumentException(string.Format(Resources.IDS_HOSTNAME_IS_EMPTY, GetApplicationName()));
            }

            return isSaved;
        }

        /// <summary>
        /// Sets both culture and UI culture in the viewer's web.config; a blank language, a file
        /// that fails the check, or a missing globalization section leaves the file unchanged.
        /// </summary>
        private void SavePAPLanguage(string language)
        {
            if (!string.IsNullOrWhiteSpace(language))
            {
                var fileName = Path.Combine(Path.Combine(ConfigurationDirectoryPath, cDirPAPViewer), "web.config");
                if (FilesConfiguration.CheckConfigurationFile(fileName))
                {
                    // The web.config is opened as a mapped exe configuration so it can be edited
                    // outside a running web host.
                    var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = fileName }, ConfigurationUserLevel.None);
                    if (configuration != null)
                    {
                        // Saving with ConfigurationSaveMode.Modified writes only the changed
                        // globalization attributes back to the file.
                        if (configuration.GetSection(cGlobalizationSection) is GlobalizationSection globalizationConfig)
                        {
                            globalizationConfig.Culture = language;
                            globalizationConfig.UICulture = language;
                            configuration.Save(ConfigurationSaveMode.Modified);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Supplies the localized product name used in exception messages; an unnamed mode yields
        /// an empty string.
        /// </summary>
        private string GetApplicationName()
        {
            switch (this._mode)
            {
                case Mode.ProActLite:
                    return Resources.IDS_PL;
                case Mode.BOSS:
                    return Resources.IDS_BOSS;
                case Mode.KPI:
                    return Resources.IDS_KPI;
                case Mode.PAP:
                    return Resources.IDS_PAP;
                default:
                    return string.Empty;
            }
        }

        #region WriteConfiguratinRegistryKeys

        /// <summary>
        /// Validates the host and configuration for PAP, BOSS and ProActLite, writes the shared
        /// registry keys, and for BOSS also writes the BOSS and OWIN keys. The optional OWIN
        /// arguments let the PAP caller leave them out.
        /// </summary>
        internal bool WriteConfiguratinRegistryKeys(List<FilesConfiguration.DatabaseContextConfiguration> configuration,
                                                    string iis,
                                                    SecurityMode securityMode,
                                                    SecurityAlgorithmSuite algorithmSuite,
                                                    DatabaseContextConfig.ElementsConfig configElement,
                                                    BOSSAuthType owinAuthType = BOSSAuthType.NotSet,
                                                    string owinClientID = null, 
                                                    string owinTenantID = null,
                                                    string owinRedirectUri = null)
        {

            bool isSuccessed = false;

            // KPI skips these checks, so it may pass an empty host and configuration to the common
            // writer.
            if ((this._mode == Mode.PAP) || (this._mode == Mode.BOSS) || (this._mode == Mode.ProActLite))
            {
                if (string.IsNullOrEmpty(iis))
                {
                    throw new ArgumentException(string.Format(Resources.IDS_PORTNUMBER_IS_EMPTY, GetApplicationName()));
                }

                if ((configuration == null) || (configuration.Count == 0))
                {
                    throw new ArgumentException(string.Format(Resources.IDS_CONFIGURATION_IS_EMPTY, GetApplicationName()));
                }
            }

           
            // The same colon-plus-digits pattern used in SaveIIS; it is also passed to
            // WriteConfiguratinCommonRegistryKeys.
            var hostAndPortRegex = new Regex(@"[:][0-9]{1,5}", RegexOptions.IgnoreCase);

            if ((this._mode == Mode.BOSS) || (this._mode == Mode.ProActLite) || (this._mode == Mode.PAP))
            {
                if (!hostAndPortRegex.IsMatch(iis))
                {
                    throw new ArgumentException(string.Format(Resources.IDS_PORTNUMBER_IS_EMPTY, GetApplicationName()));
                }
            }

            // BOSS keys are written only after the common keys succeed, so a failed common write
            // leaves the BOSS and OWIN values unchanged.
            isSuccessed = WriteConfiguratinCommonRegistryKeys(configuration, iis, securityMode,algorithmSuite, configElement, hostAndPortRegex);

            if (isSuccessed && this._mode == Mode.BOSS)
            {
                isSuccessed = WriteConfiguratinBOSSRegistryKeys(configElement, owinAuthType, owinClientID, owinTenantID, owinRedirectUri);
            }

            return isSuccessed;
        }

        /// <summary>
        /// Writes the language only when it is non-blank, so an empty language keeps the previous
        /// value, while the two boolean flags are always overwritten. It returns false for a null
        /// element or a missing key.
        /// </summary>
        internal bool WriteConfigurationLanguageAndADRegistryKeys(DatabaseContextConfig.ElementsConfig configElement)
        {
            if (configElement != null)
            {
                using (RegistryKey root = this.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    if (root != null)
                    {
                        // Skipping a blank language here means an earlier stored language is not
                        // cleared.
                        if (!string.IsNullOrWhiteSpace(configElement.Language))
                        {
                            root.SetValue("Language", configElement.Language);
                        }
 
                        // The booleans are passed to SetValue as objects, so the registry stores
                        // their string form.
                        root.SetValue("ActiveDirectoryAuthentication", configElement.ActiveDirectoryAuthentication);
                        root.SetValue("BypassLogin", configElement.BypassLogin);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the user-count and time-track flags, the auth type, the OWIN startup values and,
        /// if not yet set, the default Entra instance; client, tenant and redirect values are
        /// written only when non-null, so null keeps the stored value.
        /// </summary>
        private bool WriteConfiguratinBOSSRegistryKeys(DatabaseContextConfig.ElementsConfig configElemet, BOSSAuthType authType, 
                                                        string owinClientID, string owinTenantID, string owinRedirectUri)
        {
            // Local helper that opens the key for writing on its own, separate from root, and
            // stores the enum as an integer.
            void SetBOSSAuthenticationType()
            {
                // Write level of authentication type
                using (var regAuthType = this.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    regAuthType.SetValue("AuthType", (int)authType);
                }
            }

            if (configElemet != null)
            {
                using (RegistryKey root = this.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    if (root != null)
                    {
                        root.SetValue("ShowBOSSUserCount", configElemet.ShowUserCount);
                        root.SetValue("TimeTrackModule", configElemet.TimeTrackModule);

                        SetBOSSAuthenticationType();
                        //================
                        WriteOwinSettingString(cOwinAuthEnable, authType == BOSSAuthType.MS_EntraID ? bool.TrueString : bool.FalseString);
                        // The startup class name is always written, whatever the auth type.
                        WriteOwinSettingString(cOwinAppStartUp, cOwinBossStartUp);
                        // The instance is written only when the registry has none, so a custom
                        // instance set earlier is preserved.
                        var tADInst = GetOwinSettingFromRegistry(cOwinAADInstance);
                        if (tADInst == null || tADInst.IsNullOrEmpty())
                        {
                            WriteOwinSettingString(cOwinAADInstance, cOwinAADValue);
                        }

                        //================
                        
                        if (owinClientID != null)
                        {
                            // Assigning through the property writes the registry value directly in
                            // its setter.
                            OwinClientID = owinClientID;
                        }

                        if (owinTenantID != null)
                        {
                            OwinTenantID = owinTenantID;
                        }

                        if (owinRedirectUri != null)
                        {
                            OwinRedirectUri = owinRedirectUri;
                        }

                        return true;
                    }
                }
            }

            return false;
        }
        #endregion WriteConfiguratinRegistryKeys

        #region others
        /// <summary>
        /// Reads the current host and port: ProActLite and PAP parse the codebase attribute of the
        /// deploymentProvider element in their .application file, BOSS reads its web.config, and
        /// KPI gets an empty string.
        /// </summary>
        internal string GetIISAddress()
        {
            if (this._mode == Mode.ProActLite)
            {
                return FilesConfiguration.GetIPAndPortFromConfigurationFile(Path.Combine(Path.Combine(ConfigurationDirectoryPath, ClickOnceRootDirectory), cPL_FileApplication),
                                                                            "deploymentProvider", "codebase");
            }
            else if (this._mode == Mode.BOSS)
            {
                return GetIPAndPortFromWebConfigurationFile(Path.Combine(Path.Combine(ConfigurationDirectoryPath, ServiceDirectory), "web.config"));
            }
            else if (this._mode == Mode.PAP)
            {
                return FilesConfiguration.GetIPAndPortFromConfigurationFile(Path.Combine(Path.Combine(ConfigurationDirectoryPath, ClickOnceRootDirectory), cPAP_FileApplication),
                                                                            "deploymentProvider", "codebase");
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks that the normalized path exists, selects the subdirectories this mode needs,
        /// builds the list of config files it expects, and leaves the final decision to
        /// FilesConfiguration.IsPathValid, which receives the expected directory count.
        /// </summary>
        internal bool IsPathValid(string path, out string message)
        {
            // The path is normalized before it is checked, so the message for a missing directory
            // shows the normalized form.
            path = GetNormailzedPath(path);
            var count = 0;

            if (Directory.Exists(path) == false)
            {
                message = string.Format(Resources.IDS_CANNOT_FIND_DIRECTORY, path);
                return false;
            }

            // Only the immediate subdirectories are listed; the filters below match by
            // case-insensitive name ending, so a folder whose name merely ends with the same text
            // also counts.
            var configurationDirs = Directory.GetDirectories(path);

            if (this._mode == Mode.BOSS)
            {
                configurationDirs = configurationDirs.Where(d =>
                d.EndsWith(ServiceDirectory, StringComparison.OrdinalIgnoreCase) ||
                d.EndsWith(cDirBOSSReportingServer, StringComparison.OrdinalIgnoreCase)).ToArray();
                // The count is the number of directories this mode expects: 2 for BOSS, 4 for
                // ProActLite, 1 for KPI, 3 for PAP; for an unnamed mode it stays 0 and the file
                // list stays null.
                count = 2;
            }
            else if (this._mode == Mode.ProActLite)
            {
                configurationDirs = configurationDirs.Where(d =>
                d.EndsWith(ServiceDirectory, StringComparison.OrdinalIgnoreCase) ||
                d.EndsWith(cDirReportingServer, StringComparison.OrdinalIgnoreCase) ||
                d.EndsWith(ClickOnceRootDirectory, StringComparison.OrdinalIgnoreCase) ||
                d.EndsWith(ClickOnceRootDirectoryTest, StringComparison.OrdinalIgnoreCase)).ToArray();
                count = 4;
            }
            else if (this._mode == Mode.KPI)
            {
                configurationDirs = configurationDirs.Where(d => d.EndsWith(ServiceDirectory, StringComparison.OrdinalIgnoreCase)).ToArray();
                count = 1;
            }
            else if (this._mode == Mode.PAP)
            {
                configurationDirs = configurationDirs.Where(d =>
                d.EndsWith(ServiceDirectory, StringComparison.OrdinalIgnoreCase) ||
                d.EndsWith(cDirPAPViewer, StringComparison.OrdinalIgnoreCase) ||
                d.EndsWith(ClickOnceRootDirectory, StringComparison.OrdinalIgnoreCase)).ToArray();
                count = 3;
            }

            // The expected files are filled in from the version-formatted ClickOnce folder names,
            // so a deployment of another version fails the file check.
            List<string> configurationFilesPaths = null;

            if (this._mode == Mode.BOSS)
            {
                configurationFilesPaths = new List<string>(3) 
                { 
                    string.Format("{0}\\{1}\\{2}", path, ServiceDirectory, "web.config"),
                    string.Format("{0}\\{1}\\bin\\{2}", path, ServiceDirectory, "app.config"),
                    string.Format("{0}\\{1}\\bin\\{2}", path, cDirBOSSReportingServer, "app.config")
                };
            }
            else if (this._mode == Mode.ProActLite)
            {
                configurationFilesPaths = new List<string>(7) 
                {
                    string.Format("{0}\\{1}\\bin\\{2}", path, ServiceDirectory, "app.config"),
                    string.Format("{0}\\{1}\\{2}", path, ServiceDirectory, "web.config"),
                    string.Format("{0}\\{1}\\bin\\{2}", path, cDirReportingServer, "app.config"),
                    string.Format("{0}\\{1}\\{2}", path, ClickOnceRootDirectory, cPL_FileApplication),
                    string.Format("{0}\\{1}\\{2}", path, (string.Format(cDirClickOnceVersion, GetAssemblyVersionDirectoryPath())), cPL_FileConfigDeploy),
                    string.Format("{0}\\{1}\\{2}", path, ClickOnceRootDirectoryTest, cPL_FileApplication_Test),
                    string.Format("{0}\\{1}\\{2}", path, (string.Format(cDirClickOnceVersion_Test, GetAssemblyVersionDirectoryPath())), cPL_FileConfigDeploy_Test)
                };
            }
            else if (this._mode == Mode.KPI)
            {
                configurationFilesPaths = new List<string>(2) 
                {
                    string.Format("{0}\\{1}\\{2}", path, ServiceDirectory, "web.config"),
                    string.Format("{0}\\{1}\\bin\\{2}", path, ServiceDirectory, "app.config")
                };
            }
            else if (this._mode == Mode.PAP)
            {
                configurationFilesPaths = new List<string>(6)
                {
                    string.Format("{0}\\{1}\\bin\\{2}", path, ServiceDirectory, "app.config"),
                    string.Format("{0}\\{1}\\{2}", path, ServiceDirectory, "web.config"),

                    string.Format("{0}\\{1}\\{2}", path, ClickOnceRootDirectory, cPAP_FileApplication),
                    string.Format("{0}\\{1}\\{2}", path, (string.Format(cPAP_DirClickOnceVersion, GetAssemblyVersionDirectoryPath())), cPAP_FileConfigDeploy),

                    string.Format("{0}\\{1}\\{2}", path, cDirPAPViewer, "web.config"),
                    string.Format("{0}\\{1}\\bin\\{2}", path, cDirPAPViewer, "app.config")
                };
            }

            // The message is set by the helper on both success and failure.
            return FilesConfiguration.IsPathValid(out message, path, configurationDirs, count, configurationFilesPaths);
        }

        /// <summary>
        /// Returns NotSet for every mode except BOSS. For BOSS it starts from BOSSAuthType.BOSS and
        /// uses a stored "AuthType" integer when one is present. When none is stored, it derives
        /// ActiveDirectory or BOSS from the ActiveDirectoryAuthentication flag and writes the
        /// result, so later calls read it back.
        /// </summary>
        internal BOSSAuthType GetBOSSAuthenticationType()
        {
            BOSSAuthType authType = BOSSAuthType.NotSet;

            void SetBOSSAuthenticationType()
            {
                // Write level of authentication type
                using (var regAuthType = this.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    regAuthType.SetValue("AuthType", (int)authType);
                }
            }

            if (this._mode == Mode.BOSS)
            {
                // This default covers both a missing key and a stored value that does not parse.
                authType = BOSSAuthType.BOSS;
                using (RegistryKey root = this.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    if (root != null)
                    {
                        // Example: a stored 3 is returned as MS_EntraID; a stored "abc" fails to
                        // parse and the result stays BOSS.
                        var tAuthTypeOb = root.GetValue("AuthType");

                        int tAuthTypeInt;
                        if (tAuthTypeOb != null)
                        {
                            if (int.TryParse(tAuthTypeOb.ToString(), out tAuthTypeInt))
                            {
                                authType = (BOSSAuthType)tAuthTypeInt;
                            }
                        }
                        else
                        {
                            // With no values under the key at all, the helper below still writes
                            // BOSS as the default.
                            var valueNames = root.GetValueNames();

                            if (!valueNames.IsNullOrEmpty())
                            {
                                authType = GetConfigurationElement(root, valueNames).ActiveDirectoryAuthentication ? BOSSAuthType.ActiveDirectory : BOSSAuthType.BOSS;
                                root.SetValue("AuthType", (int)authType);
                            }

                            SetBOSSAuthenticationType();
                        }
                    }
                }
            }

            return authType;
        }

        /// <summary>
        /// Puts the BOSS web.config into the non-OWIN state: the OWIN flag is set to "False", the
        /// redirect URI is emptied, the 401 custom error is removed and the authorization rules are
        /// cleared. Keys that are missing are added, so later reads find them. Other modes, or a
        /// file that fails the check, return true with nothing changed.
        /// </summary>
        internal bool ConfigureSystemForNotUseOwinAuth()
        {
            bool isSaved = true;

            if (this._mode == Mode.BOSS)
            {
                var file = Path.Combine(Path.Combine(ConfigurationDirectoryPath, ServiceDirectory), "web.config");

                if (!String.IsNullOrEmpty(file) && FilesConfiguration.CheckConfigurationFile(file))
                {
                    var LocalConfiguration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
                    if (LocalConfiguration != null)
                    {
                        // Set owin enabled flag as "disabled" in the web.config
                        if (!LocalConfiguration.AppSettings.Settings.AllKeys.Contains(cOwinAuthEnable))
                        {
                            // The key is added when missing and overwritten otherwise, so repeated
                            // calls leave exactly one entry.
                            LocalConfiguration.AppSettings.Settings.Add(cOwinAuthEnable, bool.FalseString);
                        }
                        else
                        {
                            LocalConfiguration.AppSettings.Settings[cOwinAuthEnable].Value = bool.FalseString;
                        }

                        // Clear the redirect url in the web.config
                        if (!LocalConfiguration.AppSettings.Settings.AllKeys.Contains(cOwinRedirectUri))
                        {
                            LocalConfiguration.AppSettings.Settings.Add(cOwinRedirectUri, String.Empty);
                        }
                        else
                        {
                            LocalConfiguration.AppSettings.Settings[cOwinRedirectUri].Value = String.Empty;
                        }

                        var customErrorsSection = LocalConfiguration.GetSection("system.web/customErrors") as CustomErrorsSection;
                        if (customErrorsSection != null)
                        {
                            // Removes the 401 entry that ConfigureSystemForUseOwinAuth adds.
                            customErrorsSection.Errors.Remove("401");
                        }

                        var authSection = LocalConfiguration.GetSection(cAuthorizationSection) as AuthorizationSection;
                        if (authSection != null)
                        {
                            authSection.Rules.Clear();
                        }

                        LocalConfiguration.Sections.Remove(cAuthorizationSection.Split('/').Last());

                        // Only the modified sections are written back to the file.
                        LocalConfiguration.Save(ConfigurationSaveMode.Modified);
                    }
                }
            }

            return isSaved;
        }

        /// <summary>
        /// For BOSS with MS_EntraID: adds a 401 custom error that points to the login page,
        /// replaces the authorization rules with a single deny for anonymous users, and sets the
        /// OWIN flag, startup class, redirect URI, client ID, tenant ID and instance in web.config.
        /// When isNeedWeiteRegistry is true it mirrors them into the registry.
        /// </summary>
        internal bool ConfigureSystemForUseOwinAuth(BOSSAuthType authMode, string tenantID, 
                                                        string clientID, string redirectUrl, string adInst, 
                                                        string automaticStartUp, string appStartUp, 
                                                        bool isNeedWeiteRegistry)
        {
            bool isSaved = true;

            // Any other mode or auth type returns true with nothing written.
            if ((this._mode == Mode.BOSS) && (authMode == BOSSAuthType.MS_EntraID))
            {
                var file = Path.Combine(Path.Combine(ConfigurationDirectoryPath, ServiceDirectory), "web.config");

                // Configure Owin enable + AD Entra parameters 
                if (!String.IsNullOrEmpty(file) && FilesConfiguration.CheckConfigurationFile(file))
                {
                    var LocalConfiguration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
                    if (LocalConfiguration != null)
                    {
                        // Configure <customErrors> section
                        var csSection = LocalConfiguration.GetSection("system.web/customErrors") as CustomErrorsSection;
                        if (csSection != null)
                        {
                            // 401 responses are sent to the login page, which works together with
                            // the deny rule below.
                            csSection.Errors.Add(new CustomError(401, "~/login.aspx"));
                        }

                        var authSection = LocalConfiguration.GetSection(cAuthorizationSection) as AuthorizationSection;
                        if (authSection != null)
                        {
                            // Clear the rules
                            authSection.Rules.Clear();

                            // Add a new rule - anonymous users are denied
                            System.Web.Configuration.AuthorizationRule denyAnonymousRule = new System.Web.Configuration.AuthorizationRule(AuthorizationRuleAction.Deny);
                            // In ASP.NET authorization rules "?" stands for anonymous users, so
                            // only signed-in users are allowed through.
                            denyAnonymousRule.Users.Add("?");
                            authSection.Rules.Add(denyAnonymousRule);
                        }

                        // Set owin enabled falg as "enabled" in the web.config
                        if (!LocalConfiguration.AppSettings.Settings.AllKeys.Contains(cOwinAuthEnable))
                        {
                            LocalConfiguration.AppSettings.Settings.Add(cOwinAuthEnable,
                                                                        authMode == BOSSAuthType.MS_EntraID ? bool.TrueString : bool.FalseString);
                        }
                        else
                        {
                            LocalConfiguration.AppSettings.Settings[cOwinAuthEnable].Value = authMode == BOSSAuthType.MS_EntraID ? bool.TrueString : bool.FalseString;
                        }

                        // An existing startup class is kept; only a missing one is set to the BOSS
                        // startup.
                        if (!LocalConfiguration.AppSettings.Settings.AllKeys.Contains(cOwinAppStartUp))
                        {
                            LocalConfiguration.AppSettings.Settings.Add(cOwinAppStartUp, cOwinBossStartUp);
                        }

                        // Set the redirect url in the web.config
                        if (!LocalConfiguration.AppSettings.Settings.AllKeys.Contains(cOwinRedirectUri))
                        {
                            LocalConfiguration.AppSettings.Settings.Add(cOwinRedirectUri, redirectUrl);
                        }
                        else
                        {
                            LocalConfiguration.AppSettings.Settings[cOwinRedirectUri].Value = redirectUrl;
                        }

                        // Store the Entra directory client/tenant ID/call back Url to the web.config setup
                        // Set client ID
                        if (!LocalConfiguration.AppSettings.Settings.AllKeys.Contains(cOwinClientId))
                        {
                            LocalConfiguration.AppSettings.Settings.Add(cOwinClientId, clientID);
                        }
                        else
                        {
                            LocalConfiguration.AppSettings.Settings[cOwinClientId].Value = clientID;
                        }

                        // Set tenant ID
                        if (!LocalConfiguration.AppSettings.Settings.AllKeys.Contains(cOwinTenantId))
                        {
                            LocalConfiguration.AppSettings.Settings.Add(cOwinTenantId, tenantID);
                        }
                        else
                        {
                            LocalConfiguration.AppSettings.Settings[cOwinTenantId].Value = tenantID;
                        }

                        // An existing instance value in web.config is never overwritten here.
                        if (!LocalConfiguration.AppSettings.Settings.AllKeys.Contains(cOwinAADInstance))
                        {
                            LocalConfiguration.AppSettings.Settings.Add(cOwinAADInstance, cOwinAADValue);
                        }

                        isSaved = true;
                    }

                    LocalConfiguration.Save(ConfigurationSaveMode.Modified);
                }

                // The registry copy lets the parameterless SaveConfiguration rebuild these
                // web.config settings later.
                if (isNeedWeiteRegistry)
                {
                    OwinClientID = clientID;
                    OwinTenantID = tenantID;
                    OwinRedirectUri = redirectUrl;
                    // A null automaticStartUp is replaced by "True", since this block runs only
                    // for MS_EntraID; a non-null value is stored as given.
                    WriteOwinSettingString(cOwinAuthEnable, (automaticStartUp == null) ? (authMode == BOSSAuthType.MS_EntraID ? bool.TrueString : bool.FalseString) : automaticStartUp);
                    WriteOwinSettingString(cOwinAppStartUp, (appStartUp == null) ? cOwinBossStartUp : appStartUp);
                    var tADInst = GetOwinSettingFromRegistry(cOwinAADInstance);
                    // The instance is written when the caller gave one or the registry has none;
                    // example: adInst null with an empty stored value writes the default, while
                    // adInst null with a stored value keeps it.
                    if (adInst != null || tADInst == null || tADInst.IsNullOrEmpty())
                    {
                        WriteOwinSettingString(cOwinAADInstance, adInst ?? cOwinAADValue);
                    }
                }
            }

            return isSaved;
        }

        // Support for ASP.Net OWIN features
        internal string OwinClientID
        {
            // The registry value wins; the web.config is read only when the registry has none, and
            // outside BOSS both readers return null.
            get
            {
                return GetOwinSettingFromRegistry(cOwinClientId) ?? GetOwinSettingFromFile(cOwinClientId);
            }
            // The setter writes to the registry in every mode, although the getter reads only in
            // BOSS mode.
            set
            {
                using (var regAuthType = this.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    regAuthType.SetValue(cOwinClientId, value);
                }
            }
        }

        /// <summary>
        /// Opens the utility key for writing on each call, so every value is written straight away.
        /// </summary>
        private void WriteOwinSettingString(string settingName, string value)
        {
            using (var regAuthType = this.GetApplicationConfigurationUtilityRegistryKey(true))
            {
                regAuthType.SetValue(settingName, value);
            }
        }

        /// <summary>
        /// Reads an appSettings value from the BOSS web.config; a missing key gives null through
        /// the null-conditional, and other modes always get null.
        /// </summary>
        private string GetOwinSettingFromFile(string settingName)
        {
            string retStr = null;
            if (this._mode == Mode.BOSS)
            {
                var webConfigFile = Path.Combine(Path.Combine(ConfigurationDirectoryPath, ServiceDirectory), "web.config");
                if (!String.IsNullOrEmpty(webConfigFile) && FilesConfiguration.CheckConfigurationFile(webConfigFile))
                {
                    var webLocalConfiguration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = webConfigFile }, ConfigurationUserLevel.None);
                    if (webLocalConfiguration != null)
                    {
                        retStr = webLocalConfiguration.AppSettings.Settings[settingName]?.Value;
                    }
                }
            }

            return retStr;
        }

        /// <summary>
        /// Returns the value as a string whatever its registry type, or null when the mode is not
        /// BOSS or when the key or value is missing.
        /// </summary>
        private string GetOwinSettingFromRegistry(string settingName)
        {
            string retStr = null;
            if (this._mode == Mode.BOSS)
            {
                using (RegistryKey root = this.GetApplicationConfigurationUtilityRegistryKey(false))
                {
                    if (root != null)
                    {
                        var rObj = root.GetValue(settingName);
                        if (rObj != null)
                        {
                            retStr = rObj.ToString();
                        }
                    }
                }
            }

            return retStr;
        }

        /// <summary>
        /// Same registry-first lookup as OwinClientID, for the tenant ID.
        /// </summary>
        internal string OwinTenantID
        {
            get
            {
                return GetOwinSettingFromRegistry(cOwinTenantId) ?? GetOwinSettingFromFile(cOwinTenantId);
            }
            set
            {
                using (var regAuthType = this.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    regAuthType.SetValue(cOwinTenantId, value);
                }
            }
        }

        /// <summary>
        /// Same registry-first lookup, for the redirect URI; ConfigureSystemForNotUseOwinAuth
        /// empties the web.config copy but leaves this registry value in place.
        /// </summary>
        internal string OwinRedirectUri
        {   
            get
            {
                return GetOwinSettingFromRegistry(cOwinRedirectUri) ?? GetOwinSettingFromFile(cOwinRedirectUri);
            }
            set
            {
                using (var regAuthType = this.GetApplicationConfigurationUtilityRegistryKey(true))
                {
                    regAuthType.SetValue(cOwinRedirectUri, value);
                }
            }
        }

        #endregion others
        #endregion Configurator Members
    }

}
