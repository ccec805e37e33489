using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Xml;

namespace PelsaVik.Core.Util.Configuration
{
    /// <summary>
    /// The ClickOnce deployment and the WCF security of ProAct-Lite and the Analytics Portal.
    /// </summary>
    public abstract partial class ConfiguratorBase
    {
        #region Private constants

        private const string cClickOnceNamespace = "urn:schemas-microsoft-com:asm.v2";
        private const string cClickOnceDigestMethod = "http://www.w3.org/2000/09/xmldsig#sha256";
        private const string cBootstrapperSettingsFile = "setup.ini";

        #endregion

        #region ClickOnce files

        /// <summary>Gets the folder name of the version of the ClickOnce files: the version of the core assembly with '_' for '.'.</summary>
        protected static string GetAssemblyVersionDirectoryPath()
        {
            return typeof(ConfiguratorBase).Assembly.GetName().Version.ToString().Replace('.', '_');
        }

        /// <summary>
        /// Writes the IIS host:port and the scheme into the deploymentProvider codebase of the ClickOnce deployment manifest.
        /// </summary>
        /// <param name="file">The path of the .application file.</param>
        /// <param name="iis">The IIS host:port.</param>
        /// <param name="securityMode">The security mode: https for Transport and TransportWithMessageCredential, else http.</param>
        /// <returns>false when the file or its deploymentProvider codebase is absent.</returns>
        protected bool ReplaceIISAddressInoApplicationConfig(string file, string iis, SecurityMode securityMode)
        {
            return EditXmlFile(file, document =>
            {
                var codebase = document.GetElementsByTagName("deploymentProvider", cClickOnceNamespace).Cast<XmlElement>().FirstOrDefault()?.GetAttributeNode("codebase");

                if (codebase != null)
                {
                    codebase.Value = ReplaceUrl(codebase.Value, iis, securityMode);
                }

                return codebase != null;
            });
        }

        /// <summary>
        /// Writes the IIS host:port into the client endpoint addresses of the versioned .config.deploy.
        /// </summary>
        /// <param name="versionDirectory">The format of the version folder, {0} being the version.</param>
        /// <param name="configDeployFile">The name of the .config.deploy file.</param>
        /// <param name="iis">The IIS host:port.</param>
        /// <param name="securityMode">The security mode: https for Transport and TransportWithMessageCredential, else http.</param>
        /// <returns>false when the file or its client section is absent.</returns>
        protected bool ReplaceIISAddressInConfigDelpoy(string versionDirectory, string configDeployFile, string iis, SecurityMode securityMode)
        {
            return SaveReportingServiceIP(GetVersionFilePath(versionDirectory, configDeployFile), iis, securityMode);
        }

        /// <summary>
        /// Writes the IIS host:port into the appSettings of the versioned .config.deploy whose values are http or https URLs, the report addresses.
        /// </summary>
        /// <param name="versionDirectory">The format of the version folder, {0} being the version.</param>
        /// <param name="configDeployFile">The name of the .config.deploy file.</param>
        /// <param name="iis">The IIS host:port.</param>
        /// <param name="securityMode">The security mode: https for Transport and TransportWithMessageCredential, else http.</param>
        /// <returns>false when the file is absent.</returns>
        protected bool ReplaceIISAddressInReportConfig(string versionDirectory, string configDeployFile, string iis, SecurityMode securityMode)
        {
            var localConfiguration = FilesConfiguration.OpenConfiguration(GetVersionFilePath(versionDirectory, configDeployFile));

            if (localConfiguration == null)
            {
                return false;
            }

            foreach (KeyValueConfigurationElement setting in localConfiguration.AppSettings.Settings)
            {
                setting.Value = ReplaceUrl(setting.Value, iis, securityMode);
            }

            localConfiguration.Save(ConfigurationSaveMode.Modified);
            return true;
        }

        /// <summary>
        /// Writes the IIS host:port into the settings of the ClickOnce bootstrapper: the key=value lines of setup.ini, beside the
        /// .application of the application and of its test, whose values are http or https URLs. The setup.exe that Visual Studio
        /// publishes keeps its URL inside the program, which is not edited: without setup.ini there is nothing to update.
        /// </summary>
        /// <param name="iis">The IIS host:port.</param>
        /// <param name="securityMode">The security mode: https for Transport and TransportWithMessageCredential, else http.</param>
        /// <returns>true, also when no setup.ini is found.</returns>
        protected bool UpdateBootstrapper(string iis, SecurityMode securityMode)
        {
            var files = new[] { ClickOnceRootDirectory, ClickOnceRootDirectoryTest }.Select(d => GetClickOnceFilePath(d, cBootstrapperSettingsFile))
                                                                                      .Where(FilesConfiguration.CheckConfigurationFile)
                                                                                      .Select(FilesConfiguration.GetLocalPath);

            foreach (var file in files)
            {
                var lines = File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Select(p => p.Length == 2 ? p[0] + "=" + ReplaceUrl(p[1], iis, securityMode) : p[0]);
                File.WriteAllLines(file, lines.ToArray());
            }

            return true;
        }

        private string GetClickOnceFilePath(string directory, string file)
        {
            return string.Format("{0}\\{1}\\{2}", ConfigurationDirectoryPath, directory, file);
        }

        private string GetVersionFilePath(string versionDirectory, string file)
        {
            return GetClickOnceFilePath(string.Format(versionDirectory, GetAssemblyVersionDirectoryPath()), file);
        }

        private static string ReplaceUrl(string value, string iis, SecurityMode securityMode)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                ? ReplaceHostAndPort(uri, iis, securityMode).AbsoluteUri
                : value;
        }

        private static bool EditXmlFile(string file, Func<XmlDocument, bool> edit)
        {
            var document = LoadXml(file);

            if ((document == null) || !edit(document))
            {
                return false;
            }

            document.Save(FilesConfiguration.GetLocalPath(file));
            return true;
        }

        private static XmlDocument LoadXml(string file)
        {
            if (!FilesConfiguration.CheckConfigurationFile(file))
            {
                return null;
            }

            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(FilesConfiguration.GetLocalPath(file));
            return document;
        }

        #endregion

        #region WCF security

        /// <summary>Gets the site of the WCF service: the folder ServiceDirectory of the installation folder, which holds its web.config.</summary>
        protected string GetSiteName()
        {
            return string.Format("{0}\\{1}", ConfigurationDirectoryPath, ServiceDirectory);
        }

        /// <summary>
        /// Sets the security mode and the message algorithm suite of the wsHttpBinding / ws2007HttpBinding configurations that the
        /// endpoints of the service with that contract use, in the web.config of the site.
        /// </summary>
        /// <param name="securityMode">The security mode.</param>
        /// <param name="algorithmSuite">The algorithm suite of the message security.</param>
        /// <param name="siteName">The folder of the service's web.config.</param>
        /// <param name="behaviorService">The contract of the endpoints.</param>
        /// <param name="serviceName">The name of the service.</param>
        /// <returns>false when the web.config or such a binding configuration is absent.</returns>
        protected bool SetWCFServiceSecurityMode(SecurityMode securityMode, SecurityAlgorithmSuite algorithmSuite, string siteName, string behaviorService, string serviceName)
        {
            return EditXmlFile(siteName + "\\web.config", document =>
            {
                var endpoints = document.SelectNodes("/configuration/system.serviceModel/services/service/endpoint").Cast<XmlElement>()
                                        .Where(e => ((XmlElement)e.ParentNode).GetAttribute("name") == serviceName && e.GetAttribute("contract") == behaviorService).ToList();

                return SetBindingSecurity(document, securityMode, algorithmSuite, b => endpoints.Any(e => e.GetAttribute("binding") == b.ParentNode.Name &&
                                                                                                         e.GetAttribute("bindingConfiguration") == b.GetAttribute("name")));
            });
        }

        /// <summary>
        /// Sets the security mode and the message algorithm suite of the client binding configuration in the versioned .config.deploy.
        /// </summary>
        /// <param name="securityMode">The security mode.</param>
        /// <param name="algorithmSuite">The algorithm suite of the message security.</param>
        /// <param name="versionDirectory">The format of the version folder, {0} being the version.</param>
        /// <param name="configDeployFile">The name of the .config.deploy file.</param>
        /// <param name="bindingName">The name of the wsHttpBinding / ws2007HttpBinding configuration.</param>
        /// <param name="behaviorClient">The endpoint behavior of the client; its credentials do not depend on the mode and are left as they are.</param>
        /// <returns>false when the file or the binding configuration is absent.</returns>
        protected bool SetClientSecurityMode(SecurityMode securityMode, SecurityAlgorithmSuite algorithmSuite, string versionDirectory, string configDeployFile, string bindingName, string behaviorClient)
        {
            return EditXmlFile(GetVersionFilePath(versionDirectory, configDeployFile),
                               document => SetBindingSecurity(document, securityMode, algorithmSuite, b => b.GetAttribute("name") == bindingName));
        }

        private static bool SetBindingSecurity(XmlDocument document, SecurityMode securityMode, SecurityAlgorithmSuite algorithmSuite, Func<XmlElement, bool> isEdited)
        {
            var bindings = document.SelectNodes("/configuration/system.serviceModel/bindings/*[self::wsHttpBinding or self::ws2007HttpBinding]/binding")
                                   .Cast<XmlElement>().Where(isEdited).ToList();

            foreach (var binding in bindings)
            {
                var security = binding["security"] ?? (XmlElement)binding.AppendChild(document.CreateElement("security"));
                var message = security["message"] ?? (XmlElement)security.AppendChild(document.CreateElement("message"));
                security.SetAttribute("mode", securityMode.ToString());
                message.SetAttribute("algorithmSuite", GetSecurityAlgorithmSuiteName(algorithmSuite));
            }

            return bindings.Count > 0;
        }

        /// <summary>
        /// Gets the name of the static property of SecurityAlgorithmSuite that holds the suite, e.g. Default or Basic256.
        /// </summary>
        private static string GetSecurityAlgorithmSuiteName(SecurityAlgorithmSuite algorithmSuite)
        {
            return typeof(SecurityAlgorithmSuite).GetProperties(BindingFlags.Public | BindingFlags.Static)
                                                 .FirstOrDefault(p => ReferenceEquals(p.GetValue(null), algorithmSuite))?.Name ?? algorithmSuite?.ToString() ?? "Default";
        }

        #endregion

        #region Signing

        /// <summary>
        /// Checks whether the ClickOnce deployment manifest holds an XML signature.
        /// </summary>
        /// <param name="applicationFile">The name of the .application file in the ClickOnce folder.</param>
        /// <returns>false when the file is absent or not signed.</returns>
        protected bool IsClickOnceApplicationDeploymentManifestSigned(string applicationFile)
        {
            return LoadXml(GetClickOnceFilePath(ClickOnceRootDirectory, applicationFile))?.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Count > 0;
        }

        /// <summary>
        /// Signs the ClickOnce manifests again after their files were edited: the size and SHA256 digest of the .config in the
        /// application manifest, its signature, then the size and digest of the application manifest in the deployment manifest
        /// and its signature. The key is the certificate of the deployment manifest's signature, with its private key from the
        /// store My of the current user or else of the local machine.
        /// </summary>
        /// <param name="applicationFile">The name of the .application file.</param>
        /// <param name="versionDirectory">The format of the version folder, {0} being the version.</param>
        /// <param name="manifestFile">The name of the .exe.manifest file in the version folder.</param>
        /// <param name="clickOnceRootDirectory">The ClickOnce folder of the .application file.</param>
        /// <returns>false when a manifest, its certificate or the certificate's private key is absent.</returns>
        protected bool SignApplicationManifest(string applicationFile, string versionDirectory, string manifestFile, string clickOnceRootDirectory)
        {
            var applicationPath = FilesConfiguration.GetLocalPath(GetClickOnceFilePath(clickOnceRootDirectory, applicationFile));
            var manifestPath = FilesConfiguration.GetLocalPath(GetVersionFilePath(versionDirectory, manifestFile));
            var application = LoadXml(applicationPath);
            var manifest = LoadXml(manifestPath);

            if ((application == null) || (manifest == null))
            {
                return false;
            }

            var certificate = application.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().Take(1)
                                         .Select(e => new X509Certificate2(Convert.FromBase64String(e.InnerText)).Thumbprint)
                                         .SelectMany(t => new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine }.Select(l => FindCertificate(l, t)))
                                         .FirstOrDefault(c => c != null);

            if (certificate == null)
            {
                return false;
            }

            foreach (var file in manifest.GetElementsByTagName("file", cClickOnceNamespace).Cast<XmlElement>().Where(f => f.GetAttribute("name").EndsWith(".config", StringComparison.OrdinalIgnoreCase)))
            {
                SetFileHash(file, Path.Combine(Path.GetDirectoryName(manifestPath), FilesConfiguration.GetLocalPath(file.GetAttribute("name")) + ".deploy"));
            }

            SignXml(manifest, certificate, manifestPath);

            foreach (var dependentAssembly in application.GetElementsByTagName("dependentAssembly", cClickOnceNamespace).Cast<XmlElement>().Where(d => d.GetAttribute("codebase").EndsWith(manifestFile, StringComparison.OrdinalIgnoreCase)))
            {
                SetFileHash(dependentAssembly, manifestPath);
            }

            SignXml(application, certificate, applicationPath);
            return true;
        }

        private static X509Certificate2 FindCertificate(StoreLocation location, string thumbprint)
        {
            using (var store = new X509Store(StoreName.My, location))
            {
                store.Open(OpenFlags.ReadOnly);

                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
            }
        }

        private static void SetFileHash(XmlElement element, string path)
        {
            var hash = element.GetElementsByTagName("hash", cClickOnceNamespace).Cast<XmlElement>().First();

            using (var sha256 = SHA256.Create())
            {
                element.SetAttribute("size", new FileInfo(path).Length.ToString());
                ((XmlElement)hash.GetElementsByTagName("DigestMethod", SignedXml.XmlDsigNamespaceUrl)[0]).SetAttribute("Algorithm", cClickOnceDigestMethod);
                hash.GetElementsByTagName("DigestValue", SignedXml.XmlDsigNamespaceUrl)[0].InnerText = Convert.ToBase64String(sha256.ComputeHash(File.ReadAllBytes(path)));
            }
        }

        private static void SignXml(XmlDocument document, X509Certificate2 certificate, string path)
        {
            foreach (var signature in document.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl).ToList())
            {
                document.DocumentElement.RemoveChild(signature);
            }

            var signedXml = new SignedXml(document) { SigningKey = certificate.GetRSAPrivateKey() };
            var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.ComputeSignature();

            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            document.Save(path);
        }

        #endregion
    }
}
