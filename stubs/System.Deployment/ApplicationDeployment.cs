// Stand-in for ClickOnce's System.Deployment.Application.ApplicationDeployment, which Mono lacks.
// The program counts as network deployed when a deployment manifest named after it
// (FL7_GUI.application) lies in its folder. The first start after that is its first run, and a
// mark left beside the manifest makes every later start an ordinary one.
using System.IO;
using System.Reflection;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private static ApplicationDeployment currentDeployment;
        private readonly bool isFirstRun;

        private ApplicationDeployment()
        {
            string mark = ManifestPath + ".firstrun";
            isFirstRun = !File.Exists(mark);
            if (isFirstRun)
            {
                File.WriteAllText(mark, "");
            }
        }

        private static string ManifestPath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    Assembly.GetEntryAssembly().GetName().Name + ".application");
            }
        }

        public static bool IsNetworkDeployed
        {
            get { return File.Exists(ManifestPath); }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                if (currentDeployment == null)
                {
                    currentDeployment = new ApplicationDeployment();
                }
                return currentDeployment;
            }
        }

        public bool IsFirstRun
        {
            get { return isFirstRun; }
        }
    }
}
