/*
 * Keeps the WinForms message loop alive for the extension process and ties its lifetime to another
 * process. Construction first blocks until the UWP-to-extension connection is initialized, then
 * until the socket API is listening, so resolving this class completes only when both are up.
 * BindAppExitWithProcessExit then ends the message loop when the given process exits.
 */
using MvaNetFrameworkExtensions.Communication.AppService;
using MvaNetFrameworkExtensions.Communication.SocketApi;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace MvaNetFrameworkExtensions
{
    public class NetFrameworkExtensionsContext : ApplicationContext
    {
        private readonly IUwpToExtensionAppCommunicationService _uwpToExtensionAppCommunicationService;
        private readonly ISocketApiService _socketApiService;

        public NetFrameworkExtensionsContext(IUwpToExtensionAppCommunicationService uwpToExtensionAppCommunicationService,
            ISocketApiService socketApiService)
        {
            _uwpToExtensionAppCommunicationService = uwpToExtensionAppCommunicationService;
            _socketApiService = socketApiService;

            initializeAppServiceConnection();
            initializeSocketApiService();
        }

        private void initializeAppServiceConnection()
        {
            // Wait blocks the constructor, and a failure of the task surfaces here wrapped in an
            // AggregateException.
            _uwpToExtensionAppCommunicationService.InitializeConnectionAsync().Wait();
        }

        private void initializeSocketApiService()
        {
            _socketApiService.InitializeConnection();
        }

        public void BindAppExitWithProcessExit(int id)
        {
            Process mvaMainProcess = Process.GetProcessById(id);
            // Exited is raised only when EnableRaisingEvents is true.
            mvaMainProcess.EnableRaisingEvents = true;
            mvaMainProcess.Exited += onProcessExited;
        }

        private void onProcessExited(object sender, EventArgs e)
        {
            Process process = (Process)sender;
            process.Exited -= onProcessExited;
            // Ends the message loop started by Application.Run in Main.
            Application.Exit();
        }
    }
}
