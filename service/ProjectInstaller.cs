using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace dalviLia
{
    /// <summary>
    /// Registers the service when ServiceManager runs ManagedInstallerClass.InstallHelper on this
    /// exe, and removes it with /u: LocalSystem, started automatically.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = UpdateAgentService.Name,
                DisplayName = UpdateAgentService.Name,
                Description = "Starts the ixreRio Update Agent on schedule to look for new patches.",
                StartType = ServiceStartMode.Automatic
            });
        }
    }
}
