/*
 * Starts the GUI. On the first run of a ClickOnce network deployment it only shows an install
 * message and exits; otherwise it runs MainForm, shows any exception that escapes and rethrows it.
 */
using System;
using System.Windows.Forms;
using System.Deployment.Application;

namespace FL7_GUI
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if ((ApplicationDeployment.IsNetworkDeployed)
                && (ApplicationDeployment.CurrentDeployment.IsFirstRun))
            {
                // body of first run logic.
                MessageBox.Show("FlashLoaderGUI Install Completed!");
            }
            else
            {
                try
                {
                    Application.EnableVisualStyles();
                    // This must run before any window is created, or it throws.
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new MainForm());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Main exception: " + ex.ToString());
                    // Rethrows with the original stack trace, so the process still ends.
                    throw;
                }
            }
        }
    }
}
