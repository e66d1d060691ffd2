/*
 * Starts the extension only when no other instance has created the named mutex for this package
 * family. It resolves the application context, ties its exit to the main process and runs the
 * message loop until that process exits. A startup exception is shown in a message box instead.
 */
using System;
using Windows.ApplicationModel;
using Windows.Storage;

namespace MvaNetFrameworkExtensions
{
    using MvaNetFrameworkExtensions;
    using MvaNetFrameworkExtensions.DependencyInjection;
    using System.Threading;
    using System.Windows.Forms;

    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Mutex mutex = null;
            string mutexName = $@"MvaApplicationMutex_{Package.Current.Id.FamilyName}";

            // If the mutex already exists, another instance is running and Main returns without
            // doing anything.
            if (!Mutex.TryOpenExisting(mutexName, out _))
            {
                mutex = new Mutex(false, mutexName);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                try
                {
                    var mvaNetFrameworkExtensionsContext = DependencyResolver.GetInstance().Get<NetFrameworkExtensionsContext>();
                    // The main process id comes from local settings; a missing or non-numeric
                    // value throws, and the catch below reports it.
                    mvaNetFrameworkExtensionsContext.BindAppExitWithProcessExit(int.Parse(ApplicationData.Current.LocalSettings.Values["MainProcessId"].ToString()));
                    Application.Run(mvaNetFrameworkExtensionsContext);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($@"Exception: {ex}", $@"{Package.Current.Id.FamilyName} - MvaNetFrameworkExtensions problem");
                    Console.Write(ex.ToString());
                }
                mutex.Close();
            }
        }
    }
}
