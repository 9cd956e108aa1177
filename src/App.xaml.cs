using System;
using System.Windows;

namespace dalviLia
{
    /// <summary>
    /// Interaction logic for App.xaml: reads the command line, makes the view model, then runs the
    /// silent install, the scheduled check or the wizard.
    /// </summary>
    public partial class App : Application
    {
        public ViewModel VM { get; private set; }

        /// <summary>
        /// The patch folder given on the command line; null when none is given.
        /// </summary>
        public string PatchLocalDir { get; set; }

        public bool IsSilentUpdate { get; set; }

        public bool EnableVerboseLogging { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The switches are read before the view model is made, since the log path is fixed on
            // first use.
            foreach (string arg in e.Args)
            {
                if (arg.Equals("/silent", StringComparison.OrdinalIgnoreCase))
                {
                    IsSilentUpdate = true;
                    Global.IsSilentInstall = true;
                }
                else if (arg.Equals("/verbose", StringComparison.OrdinalIgnoreCase))
                {
                    EnableVerboseLogging = true;
                }
                else if (arg.Equals("/findpatches", StringComparison.OrdinalIgnoreCase))
                {
                    Global.IsFindPatchesSilently = true;
                }
                else if (arg.StartsWith("/installer:", StringComparison.OrdinalIgnoreCase))
                {
                    Global.IsInstallerCall = true;
                    Global.InstallerDeploymentArgs = arg.Substring("/installer:".Length);
                    Global.IsDeploymentWorkFlow = true;
                    Global.ShowDeploymentOption = true;
                }
                else
                {
                    PatchLocalDir = arg;
                    Global.IsLocalUpdatesWorkFlow = true;
                }
            }

            VM = new ViewModel();

            if (IsSilentUpdate)
            {
                Shutdown(VM._installHelper.StartSilentUpdate() ? 0 : 1);
                return;
            }

            if (Global.IsFindPatchesSilently)
            {
                if (VM._installHelper.ValidateUserCredentials(VM._UserSettings.UserName, VM.GetDecPassword()))
                    VM._installHelper.FindPatchesFromWebSilently();
                else
                    VM.ErrorWhileValidatingUser = true;

                if (!Global.WasPatchFoundsilently && !VM.ErrorWhileValidatingUser)
                {
                    Shutdown();
                    return;
                }

                // The window hides itself and shows the tray notice.
                new MainWindow();
                return;
            }

            new MainWindow().Show();
        }
    }
}
