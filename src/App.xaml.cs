/*
 * Starts the WPF application with a splash window that runs on its own STA thread and message
 * pump, so the splash stays responsive while the main UI thread loads. OnStartup blocks until the
 * splash has been created and stored in the static splashScreen field. The helpers find the
 * executable's folder and a per-user application-data folder. On first use that folder gets
 * Settings and Logs subfolders, and three XML files copied from embedded pack resources. Unhandled
 * dispatcher exceptions are appended to a log file under that folder, shown in a message box, and
 * then end the application.
 */
using PSADTPackageWizard.View;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace PSADTPackageWizard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application
    {
        /// <summary>
        /// Set on the splash thread before ResetSplashCreated is signalled, so code returning from
        /// StartSplash sees it non-null. The window it refers to belongs to the splash thread's
        /// dispatcher, not the main UI thread.
        /// </summary>
        public static ISplashScreen splashScreen;

        // Thread synchronization
        static ManualResetEvent ResetSplashCreated;
        static Thread SplashThread;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The splash is shown before base.OnStartup raises the Startup event. This call blocks
            // until the splash window exists.
            StartSplash();
            base.OnStartup(e);
        }

        public static void StartSplash()
        {
            ResetSplashCreated = new ManualResetEvent(false);
            SplashThread = new Thread(new ThreadStart(ShowSplash));
            // WPF windows need a single-threaded apartment thread.
            SplashThread.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the process alive once the foreground threads have
            // ended.
            SplashThread.IsBackground = true;
            SplashThread.Name = "Splash Screen";
            SplashThread.Start();

            // Blocks the caller until ShowSplash has shown the window and set the event.
            ResetSplashCreated.WaitOne();
        }

        public static void ShowSplash()
        {
            SplashScreenWindow splash = new SplashScreenWindow();
            splashScreen = splash;
            splash.Show();
            ResetSplashCreated.Set();
            // Blocks this thread until its dispatcher is shut down. Without this loop the splash
            // window would neither render nor respond.
            System.Windows.Threading.Dispatcher.Run(); // Start the thread's message pump
        }

        /// <summary>
        /// The CodeBase is a file URI. UriBuilder extracts its escaped path, and UnescapeDataString
        /// turns sequences such as %20 back into spaces before the directory name is taken.
        /// </summary>
        public static string GetFolderPath()
        {
            // Use assembly CodeBase path
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().GetName().CodeBase);
            string curAssemblyPath = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(curAssemblyPath);
        }

        public static string GetAppDataFolderPath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZalriRo\\PackageWizard";
            // Subfolders and seed files are created only when the root folder is missing. An
            // existing folder is returned as is, even if Settings or Logs inside it are gone.
            if (!Directory.Exists(appDataPath))
            {
                DirectoryInfo userData = Directory.CreateDirectory(appDataPath);
                DirectoryInfo subdir = userData.CreateSubdirectory("Settings");

                // Settings.xml, Cache.xml and Runbooks.xml are read from resources built into the
                // application and written byte for byte into the new Settings folder.
                Uri xmlEmbedded = new Uri("pack://application:,,,/Settings/Settings.xml", UriKind.Absolute);
                StreamResourceInfo sri = Application.GetResourceStream(xmlEmbedded);
                using (Stream stream = sri.Stream)
                {
                    byte[] buf = new byte[stream.Length];
                    stream.Read(buf, 0, buf.Length);

                    string filePath = Path.Combine(subdir.FullName, "Settings.xml");
                    File.WriteAllBytes(filePath, buf);
                }

                xmlEmbedded = new Uri("pack://application:,,,/Settings/Cache.xml", UriKind.Absolute);
                sri = Application.GetResourceStream(xmlEmbedded);
                using (Stream stream = sri.Stream)
                {
                    byte[] buf = new byte[stream.Length];
                    stream.Read(buf, 0, buf.Length);

                    string filePath = Path.Combine(subdir.FullName, "Cache.xml");
                    File.WriteAllBytes(filePath, buf);
                }

                xmlEmbedded = new Uri("pack://application:,,,/Settings/Runbooks.xml", UriKind.Absolute);
                sri = Application.GetResourceStream(xmlEmbedded);
                using (Stream stream = sri.Stream)
                {
                    byte[] buf = new byte[stream.Length];
                    stream.Read(buf, 0, buf.Length);

                    string filePath = Path.Combine(subdir.FullName, "Runbooks.xml");
                    File.WriteAllBytes(filePath, buf);
                }


                userData.CreateSubdirectory("Logs");
            }

            return appDataPath;
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Builds one log entry: a line starting with # and the current time, then the message
            // text (the inner message followed by the outer one when there is an inner exception),
            // then the full exception text.
            string errorMessage = "";
            string exMessage = "";
            string exceptions = "";
            if (e.Exception.InnerException != null)
            {
                exMessage = e.Exception.InnerException.Message + "\r\n" + e.Exception.Message;
                exceptions = "InnerException: " + e.Exception.InnerException.ToString() + "\r\nException: " + e.Exception.ToString();
            }
            else
            {
                exMessage = e.Exception.Message;
                exceptions = "Exception: " + e.Exception.ToString();
            }
            errorMessage = string.Format("#{0}\r\n{1}\r\n{2}\r\n", DateTime.Now.ToString(), exMessage, exceptions);

            // This call may create and seed the whole application-data folder if it does not exist
            // yet. Logs is still checked separately because an existing root folder is not
            // repaired.
            string logDirectoryPath = Path.Combine(GetAppDataFolderPath(), "Logs");
            if (!Directory.Exists(logDirectoryPath)) Directory.CreateDirectory(logDirectoryPath);
            string logFilePath = Path.Combine(logDirectoryPath, "Exceptions.txt");

            File.AppendAllText(logFilePath, "\r\n" + errorMessage);

            // Marking the exception handled stops the runtime's default crash handling. The
            // application is then shut down explicitly after the dialog.
            e.Handled = true;
            MessageBoxResult messageBoxResult = MessageBox.Show("An error occurred:\r\n" + e.Exception.Message + "\r\n\r\nThe error details are saved to the Exceptions.txt file located in the Appdata folder of the Software. \r\n\r\nIt would be nice if you could get in contact with us and send us the Exceptions.txt with a short description when or how the error occurred. \r\n\r\nDo you want to open the Exception.txt before the Software gets closed?", "Error occurred", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error);
            // OK opens the log file with its associated program. Cancel skips that, and both
            // choices end in Shutdown.
            if (messageBoxResult == System.Windows.MessageBoxResult.OK) Process.Start(logFilePath);
            Application.Current.Shutdown();
        }
    }
}
