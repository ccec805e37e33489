/*
 * Prepares process-wide settings and then runs the configurator form in BOSS mode on the UI
 * thread. Exception handlers and the log file listener are registered first, so failures during
 * the later setup are logged. Both RSA-SHA256 signature URIs are registered and a culture is
 * chosen before the first window is created.
 */
using System;
using System.Diagnostics;
using System.Deployment.Internal.CodeSigning;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using PelsaVik.Core.Util.Configuration;
using PelsaVik.Core.CommonTypes.Properties;

namespace PelsaVik.Utils.Config
{
    /// <summary>
    /// The Program class runs the application
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(HandleError);
            CreateLogFileListener();

            // Maps both RSA-SHA256 signature URIs to the same description type, so CryptoConfig
            // resolves either identifier.
            CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2000/09/xmldsig#rsa-sha256");

            // The first assignment may replace Application.CurrentCulture, so the two later reads
            // return that culture and all three settings stay consistent.
            Application.CurrentCulture = RegionalSetting;
            Thread.CurrentThread.CurrentCulture = RegionalSetting;
            Thread.CurrentThread.CurrentUICulture = RegionalSetting;

            // These calls must come before any window is created;
            // SetCompatibleTextRenderingDefault throws if a window already exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new ConfigUtil(Configurator.Mode.BOSS));
        }

        public static CultureInfo RegionalSetting
        {
            get
            {
                CultureInfo defaultCulture;
                // The current culture is kept only when its LCID equals one of the two configured
                // regions; otherwise the BritishRegion culture is used.
                if (Application.CurrentCulture.LCID == PelsaVik.Core.CommonTypes.Properties.Settings.Default.AmericanRegion || Application.CurrentCulture.LCID == PelsaVik.Core.CommonTypes.Properties.Settings.Default.BritishRegion)
                {
                    defaultCulture = Application.CurrentCulture;
                }
                else
                {
                    defaultCulture = new CultureInfo(PelsaVik.Core.CommonTypes.Properties.Settings.Default.BritishRegion);
                }
                return defaultCulture;
            }
        }

        private static void CreateLogFileListener()
        {
            // The log file is added only when at least one listener is already registered.
            if (Trace.Listeners.Count > 0)
            {
                string TraceListenerName = "PelsaVik.Utils.Config.LogListener";

                if (Trace.Listeners[TraceListenerName] != null)
                {
                    Trace.Listeners.Remove(TraceListenerName);
                }

                // Writes to PelsaVik.Utils.Config.log in the startup folder; AutoFlush pushes each
                // trace write straight to the file.
                Trace.Listeners.Add(new TextWriterTraceListener(System.IO.Path.Combine(Application.StartupPath, string.Format("{0}.log", "PelsaVik.Utils.Config"))));
                Trace.AutoFlush = true;
            }
        }

        /// <summary>
        /// Logs exceptions that reach no handler on any thread and writes to the console whether
        /// the runtime is terminating.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Console.WriteLine("Runtime terminating: {0}", e.IsTerminating);
            ErrorHandling.LogException(null, ex);
        }

        /// <summary>
        /// Handles exceptions thrown on the Windows Forms UI thread, so they are logged instead of
        /// shown in the default error dialog.
        /// </summary>
        private static void HandleError(object sender, ThreadExceptionEventArgs e)
        {
            ErrorHandling.LogException(null, e.Exception);
        }
    }
}
