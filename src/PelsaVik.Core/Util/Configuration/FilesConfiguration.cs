using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PelsaVik.Core.Util.Configuration
{
    /// <summary>
    /// Reads and checks the configuration files of the products.
    /// </summary>
    public static class FilesConfiguration
    {
        #region DatabaseContextConfiguration

        /// <summary>
        /// One database context: the database, its server and the description the users see.
        /// </summary>
        public class DatabaseContextConfiguration
        {
            /// <summary>Gets or sets the name of the database.</summary>
            public string DatabaseName { get; set; }

            /// <summary>Gets or sets the name of the SQL server.</summary>
            public string ServerName { get; set; }

            /// <summary>Gets or sets the failover partner of the SQL server.</summary>
            public string FailoverPartner { get; set; }

            /// <summary>Gets or sets the description, the name of the connection string.</summary>
            public string Description { get; set; }

            /// <summary>
            /// Gets the connection string of the database context.
            /// </summary>
            public ConnectionStringSettings ConnectionString
            {
                get
                {
                    var builder = new SqlConnectionStringBuilder
                    {
                        DataSource = ServerName,
                        InitialCatalog = DatabaseName,
                        IntegratedSecurity = true
                    };

                    if (!string.IsNullOrEmpty(FailoverPartner))
                    {
                        builder.FailoverPartner = FailoverPartner;
                    }

                    return new ConnectionStringSettings(Description, builder.ConnectionString, "System.Data.SqlClient");
                }
            }
        }

        #endregion

        /// <summary>
        /// Maps the '\' of a path to the separator of the platform, where the file or folder is opened.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The path of the platform.</returns>
        public static string GetLocalPath(string path)
        {
            return path?.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Checks that the configuration file exists.
        /// </summary>
        /// <param name="file">The path of the file.</param>
        /// <returns>true when the file exists.</returns>
        public static bool CheckConfigurationFile(string file)
        {
            return !string.IsNullOrEmpty(file) && File.Exists(GetLocalPath(file));
        }

        /// <summary>
        /// Opens the configuration file.
        /// </summary>
        /// <param name="file">The path of the file.</param>
        /// <returns>The configuration, null when the file is absent.</returns>
        internal static System.Configuration.Configuration OpenConfiguration(string file)
        {
            return CheckConfigurationFile(file)
                ? ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = GetLocalPath(file) }, ConfigurationUserLevel.None)
                : null;
        }

        /// <summary>
        /// Checks that the installation folder holds the folders and files of the product.
        /// </summary>
        /// <param name="message">The message naming what is missing.</param>
        /// <param name="path">The installation folder.</param>
        /// <param name="configurationDirs">The folders of the product found in the installation folder.</param>
        /// <param name="count">The count of the folders the product needs.</param>
        /// <param name="configurationFilesPaths">The configuration files the product needs.</param>
        /// <returns>true when nothing is missing.</returns>
        public static bool IsPathValid(out string message, string path, string[] configurationDirs, int count, List<string> configurationFilesPaths)
        {
            message = string.Empty;

            if ((configurationDirs == null) || (configurationDirs.Length < count))
            {
                message = string.Format("The folder {0} holds {1} of the {2} folders of the product.", path, configurationDirs?.Length ?? 0, count);
                return false;
            }

            var missingFile = configurationFilesPaths?.FirstOrDefault(f => !CheckConfigurationFile(f));

            if (missingFile != null)
            {
                message = string.Format("Cannot find the configuration file {0}.", GetLocalPath(missingFile));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the host and port of the URL in the attribute of the first element of that name.
        /// </summary>
        /// <param name="file">The path of the XML file.</param>
        /// <param name="element">The local name of the element.</param>
        /// <param name="attribute">The name of the attribute that holds the URL.</param>
        /// <returns>host:port, empty when the file, element or URL is absent.</returns>
        public static string GetIPAndPortFromConfigurationFile(string file, string element, string attribute)
        {
            if (CheckConfigurationFile(file))
            {
                var url = XDocument.Load(GetLocalPath(file)).Descendants().Where(e => e.Name.LocalName == element)
                                   .Select(e => (string)e.Attribute(attribute)).FirstOrDefault(a => a != null);

                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    return string.Format("{0}:{1}", uri.Host, uri.Port);
                }
            }

            return string.Empty;
        }
    }
}
