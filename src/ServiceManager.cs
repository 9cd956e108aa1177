/*
 * Installs, starts, stops, restarts and uninstalls one Windows service for the UI, keeping the
 * service exe's path in a registry value. Each public operation sets a wait cursor and a status
 * message, then runs the matching private ...Now method on its own BackgroundWorker, and that
 * worker's completed handler restores the arrow cursor. Results reach the UI only through the App
 * view model's message, error flag and state flags, while the constructor fills the Global flags
 * from the registry and the service's current status. The shared ServiceController field is
 * created in the constructor or after an install and cleared after an uninstall, so start, stop
 * and restart depend on one of those having run first. No public method lets an exception reach
 * its caller.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace dalviLia
{
    /// <summary>
    /// All work targets the single service named in _serviceName, located through the registry
    /// value named by REGKEY_ServicePath under PathTodalviLia.
    /// </summary>
    public class ServiceManager : IServiceManager, INotifyPropertyChanged
    {
        #region Member Data
        /// <summary>
        /// The service path is a value of the settings key. DeleteServicePathFromReg removes only
        /// that value, so the stored credentials, schedule and ignored patches stay.
        /// </summary>
        private const string PathTodalviLia = @"SOFTWARE\BelneLia\ixreRio Update Agent\Settings";
        /// <summary>
        /// Name of the value under the settings key that holds the full path of the installed
        /// service exe; an absent or empty value means "not installed" everywhere in this class.
        /// </summary>
        private const string REGKEY_ServicePath = @"ServicePath";

         /// <summary>
         /// Controller for the service named by _serviceName; its status is cached, and
         /// WaitForStatus and Refresh update it. It stays null until a path is registered or an
         /// install runs, and is set to null again after an uninstall.
         /// </summary>
         private ServiceController SrvCtrl;
        /// <summary>
        /// Full path of the service exe, set by an install or, when still empty at uninstall time,
        /// read back from the registry.
        /// </summary>
        private string _serviceLoaction = string.Empty;
        /// <summary>
        /// Used to open the controller, so it must equal the service name the embedded installers
        /// register.
        /// </summary>
        private string _serviceName = "ixreRio Update Agent Service";
         /// <summary>
         /// One worker per operation; a worker still running throws on a second RunWorkerAsync, so
         /// an operation cannot overlap itself, though different operations can run at once on the
         /// shared controller.
         /// </summary>
         BackgroundWorker bwInstall = new BackgroundWorker();
         BackgroundWorker bwStartSvc = new BackgroundWorker();
         BackgroundWorker bwStopSvc = new BackgroundWorker();
         BackgroundWorker bwUninstall = new BackgroundWorker();
         BackgroundWorker bwReStartSvc = new BackgroundWorker();
        #endregion

        //Gets called only once when object is created
        public ServiceManager()
        {
            // Handlers are attached here, before any public method can start a worker, then the
            // install state is read.
            try
            {
                 //Creating BackGroundWorker Threads for Service operation
                 this.bwInstall.DoWork += new DoWorkEventHandler(OnBwInstallDoWork);
                 this.bwInstall.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBwInstallRunWorkerCompleted);

                 this.bwStartSvc.DoWork += new DoWorkEventHandler(OnBwStartSvcDoWork);
                 this.bwStartSvc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBwStartSvcRunWorkerCompleted);

                 this.bwStopSvc.DoWork += new DoWorkEventHandler(OnBwStopSvcDoWork);
                 this.bwStopSvc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBwStopSvcRunWorkerCompleted);

                 this.bwUninstall.DoWork += new DoWorkEventHandler(OnBwUninstallDoWork);
                 this.bwUninstall.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBwUninstallRunWorkerCompleted);

                 this.bwReStartSvc.DoWork += new DoWorkEventHandler(OnBwReStartSvcDoWork);
                 this.bwReStartSvc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBwReStartSvcRunWorkerCompleted);

                //Check if Service is installed
                if (GetServicePathFromReg() != "")
                {
                    // Installed state is judged only by the registry value, not by asking the
                    // service manager; Running or StartPending counts as running, and every other
                    // status, for example Paused, counts as stopped.
                    SrvCtrl = new ServiceController(this._serviceName);
                    if (null != SrvCtrl)
                    {
                        if (SrvCtrl.Status == ServiceControllerStatus.Running || SrvCtrl.Status == ServiceControllerStatus.StartPending)
                        {
                            Global.IsServiceInstalled = true;
                            Global.IsServiceRunning = true;
                            Global.IsServiceStopped = false;
                        }
                        else if (SrvCtrl.Status != ServiceControllerStatus.Running)
                        {
                            Global.IsServiceInstalled = true;
                            Global.IsServiceRunning = false;
                            Global.IsServiceStopped = true;
                        }
                    }
                }
                else
                {
                    // Only the installed flag is written on this path; the running and stopped
                    // flags keep whatever values they had.
                    Global.IsServiceInstalled = false;
                }
            }
            catch (Exception ex)
            {

            }
        }
        #region Public Methods
        /// <summary>
        /// Install the service.
        /// </summary>
        public void InstallService()
        {
            try
            {
                 // The override is cleared in OnBwInstallRunWorkerCompleted, which runs back on
                 // the UI thread because the worker is started from it.
                 Mouse.OverrideCursor = Cursors.Wait;
                 (Application.Current as App).VM.ServiceMsg = "Installing service please wait.";
                 // If the install worker is still busy this throws InvalidOperationException and
                 // the catch below shows the error message.
                 bwInstall.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                 (Application.Current as App).VM.ServiceMsg = "Error while installing the service";
            }
        }

        /// <summary>
        /// Extract embeded service exe from Assembly into Local folder
        /// </summary>
        private static void ExtractEmbeddedResource(string outputDir, string file, string serviceExe = null)
        {
            // Copies exactly stream.Length bytes, one at a time. A missing resource or a null
            // serviceExe throws, no file is written, and the install reports the error.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(file))
            {
                // FileMode.Create overwrites an exe left in place by an earlier install.
                using (FileStream serviceFile = new System.IO.FileStream(Path.Combine(outputDir, serviceExe), FileMode.Create))
                {
                    for (int i = 0; i < stream.Length; i++)
                    {
                        // While the index stays below Length, ReadByte returns a value from 0 to
                        // 255, so the cast to byte loses nothing.
                        serviceFile.WriteByte((byte)stream.ReadByte());
                    }
                    serviceFile.Close();
                }
            }
        }

        /// <summary>
        /// Calling InstallHelper to install the service
        /// </summary>
        private void InstallServiceNow()
        {
            try
            {
                (Application.Current as App).VM.ServiceMsgError = false;
                // A registered path means the exe is already on disk: the service is installed
                // from there and nothing is extracted.
                string regSvcPath = GetServicePathFromReg();
                if (regSvcPath == "")
                {
                    string svcExe = string.Empty;
                    string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                    // Takes the first manifest resource whose name ends in .exe, in the order the
                    // assembly lists them; any further .exe resources are ignored.
                    foreach (string res in resources)
                    {
                        if (res.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        {
                            svcExe = res;
                            break;
                        }
                    }
                    // The exe goes in a Service folder beside the running assembly, for example
                    // C:\App\app.exe gives C:\App\Service; UninstallServiceNow later deletes the
                    // folder holding the exe.
                    string svcLoc = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Service");
                    if (!Directory.Exists(svcLoc))
                    {
                        Directory.CreateDirectory(svcLoc);
                    }
                    // The file is written under the name in Global.ServiceExe, whatever the
                    // resource was called.
                    ExtractEmbeddedResource(svcLoc, svcExe, Global.ServiceExe);
                    ServiceLoaction = Path.Combine(svcLoc, Global.ServiceExe);
                }
                else
                {
                    ServiceLoaction = regSvcPath;
                }
                // The log goes beside the service exe. For example, C:\App\Service\x.exe gives
                // "/LogFile=C:\App\Service\ixreRio Update Agent Service.InstallLog".
                string log = "/LogFile=" + Path.GetDirectoryName(ServiceLoaction) + @"\ixreRio Update Agent Service.InstallLog";
                // InstallHelper runs the installers in the exe at ServiceLoaction and logs to the
                // file named by the option before it. It throws on failure, so the registry value
                // is written only after a successful install.
                ManagedInstallerClass.InstallHelper(new string[] { log, ServiceLoaction });
                SaveServicePathToReg(ServiceLoaction);
                // The old controller is dropped and a new one opened, so the status read next
                // belongs to the freshly registered service.
                if (null != SrvCtrl)
                {
                    SrvCtrl = null;
                }
                SrvCtrl = new ServiceController(this._serviceName);
                (Application.Current as App).VM.IsServiceInstalled = true;
                // Only the running flag is set here; if the installers did not start the service,
                // the running flag keeps its previous value.
                if (SrvCtrl.Status == ServiceControllerStatus.Running || SrvCtrl.Status == ServiceControllerStatus.StartPending)
                {
                    (Application.Current as App).VM.IsServiceRunning = true;
                }
                (Application.Current as App).VM.ServiceMsg = "Service Installed.";
            }
            catch (Exception ex)
            {
                (Application.Current as App).VM.ServiceMsgError = true;
                (Application.Current as App).VM.ServiceMsg = "Error while installing the service: " + ex.Message.ToString();
            }
        }

        /// <summary>
        /// Calling Service controller to start the service
        /// </summary>
        public void StartService()
        {
            try
            {
                (Application.Current as App).VM.ServiceMsgError = false;
                Mouse.OverrideCursor = Cursors.Wait;
                (Application.Current as App).VM.ServiceMsg = "Starting service please wait.";
                // A busy start worker makes this throw; the empty catch leaves the message just
                // set in place.
                bwStartSvc.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Start service
        /// </summary>
        private void StartServiceNow()
        {
            // Acts only when the service is fully Stopped; any other state just clears the
            // message. A service that is not Running within 30 seconds is reported as an error.
            if (SrvCtrl.Status == ServiceControllerStatus.Stopped)
            {
                try
                {
                    // Start only sends the request; WaitForStatus then refreshes the cached status
                    // until it reads Running.
                    SrvCtrl.Start();
                    SrvCtrl.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                    // This reads the status WaitForStatus last fetched, not a new query.
                    if (ServiceControllerStatus.Running == SrvCtrl.Status)
                    {
                        (Application.Current as App).VM.IsServiceRunning = true;
                        (Application.Current as App).VM.IsServiceStopped = false;
                        (Application.Current as App).VM.ServiceMsg = "Service Started.";
                    }
                    else
                    {
                        (Application.Current as App).VM.ServiceMsg = "Service not Started.";
                    }
                }
                catch (InvalidOperationException ex)
                {
                    (Application.Current as App).VM.ServiceMsgError = true;
                    (Application.Current as App).VM.ServiceMsg = "Error while starting the service: " + ex.Message.ToString();
                }
                catch (Exception ex)
                {
                    (Application.Current as App).VM.ServiceMsgError = true;
                    (Application.Current as App).VM.ServiceMsg = "Error while starting the service: " + ex.Message.ToString();
                }
            }
            else
            {
                (Application.Current as App).VM.ServiceMsg = "";
            }
        }

        /// <summary>
        /// Calling Service controller to Stop the service
        /// </summary>
        public void StopService()
        {
            try 
            {
                 (Application.Current as App).VM.ServiceMsgError = false;
                 Mouse.OverrideCursor = Cursors.Wait;
                 (Application.Current as App).VM.ServiceMsg = "Stopping service please wait.";
                 // The stop worker runs StopServiceNow, and its completed handler restores the
                 // cursor.
                 bwStopSvc.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stop Service
        /// </summary>
        private void StopServiceNow()
        {
            // Acts unless the service is already Stopped or on its way there; in those cases only
            // the message is cleared.
            if (SrvCtrl.Status != ServiceControllerStatus.Stopped && SrvCtrl.Status != ServiceControllerStatus.StopPending)
            {
                try
                {
                    SrvCtrl.Stop();
                    // No timeout is given, so this call blocks the worker until the service
                    // reports Stopped.
                    SrvCtrl.WaitForStatus(ServiceControllerStatus.Stopped);
                    if (SrvCtrl.Status == ServiceControllerStatus.Stopped)
                    {
                        (Application.Current as App).VM.IsServiceRunning = false;
                        (Application.Current as App).VM.IsServiceStopped = true;
                    }
                    (Application.Current as App).VM.ServiceMsg = "Service Stopped.";
                }
                catch (Exception ex)
                {
                    (Application.Current as App).VM.ServiceMsgError = true;
                    (Application.Current as App).VM.ServiceMsg = "Error while Stopping the service: " + ex.Message.ToString();
                }
                // Refresh has its own try, so a failure here cannot replace the stop result
                // already shown.
                try
                {
                    SrvCtrl.Refresh();
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                (Application.Current as App).VM.ServiceMsg = "";
            }
        }

        /// <summary>
        /// Calling Service controller to Uninstall the service
        /// </summary>
        public void UninstallService()
        {
            try
            {
                 (Application.Current as App).VM.ServiceMsgError = false;
                 (Application.Current as App).VM.ServiceMsg = "Uninstalling service please wait.";
                 Mouse.OverrideCursor = Cursors.Wait;
                 // The uninstall worker runs UninstallServiceNow; a busy worker throws here and
                 // the catch shows the message.
                 bwUninstall.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                 (Application.Current as App).VM.ServiceMsgError = true;
                 (Application.Current as App).VM.ServiceMsg = "Errror while Uninstalling Service" + ex.Message.ToString();
            }
        }

        /// <summary>
        /// Uninstall service
        /// </summary>
        private void UninstallServiceNow()
        {
            // The service is stopped first, then uninstalled with /u, then the registry entry and
            // the files are removed. If InstallHelper throws, the registry entry and VM flags stay
            // as they were and the error is shown.
            if (!SrvCtrl.Status.Equals(ServiceControllerStatus.Stopped) || !SrvCtrl.Status.Equals(ServiceControllerStatus.StopPending))
            {
                try
                {
                    // StopServiceNow sets its own flags and messages and catches errors from Stop
                    // and the wait, so uninstall goes on even if stopping failed. It needs a
                    // non-null controller, which requires a registered path or an install in this
                    // session.
                    StopServiceNow();
                    // The location is empty when the service was installed in an earlier run of
                    // the app, so the registered path is used instead.
                    if (ServiceLoaction == "")
                    {
                        ServiceLoaction = GetServicePathFromReg();
                    }
                    string log = "/LogFile=" + Path.GetDirectoryName(ServiceLoaction) + @"\ixreRio Update Agent Service.InstallLog";
                    // The /u option makes InstallHelper run the uninstall side of the same
                    // installers, logging to the same file used at install.
                    ManagedInstallerClass.InstallHelper(new string[] { "/u", log, ServiceLoaction });
                    DeleteServicePathFromReg();
                    SrvCtrl.Dispose();
                    SrvCtrl = null;
                    (Application.Current as App).VM.IsServiceInstalled = false;
                    (Application.Current as App).VM.IsServiceRunning = false;
                    (Application.Current as App).VM.IsServiceStopped = false;
                    (Application.Current as App).VM.ServiceMsg = "Service Uninstalled.";
                    // Deletes the whole directory holding the exe, with everything in it, for
                    // example C:\App\Service for C:\App\Service\x.exe. A failure here comes after
                    // the Uninstalled message and replaces it with an error.
                    if (File.Exists(ServiceLoaction))
                    {
                        Directory.Delete(Path.GetDirectoryName(ServiceLoaction), true);
                    }
                }
                catch (Exception ex)
                {
                    (Application.Current as App).VM.ServiceMsgError = true;
                    (Application.Current as App).VM.ServiceMsg = "Error while uninstalling the service: " + ex.Message.ToString();
                }
            }
        }

        /// <summary>
        /// Calling Service controller to Re-Start the service
        /// </summary>
        public void RestartService()
        {
            try
            {
                (Application.Current as App).VM.ServiceMsgError = false;
                Mouse.OverrideCursor = Cursors.Wait;
                (Application.Current as App).VM.ServiceMsg = "Restarting service please wait.";
                // Same pattern on the restart worker, which runs RestartServiceNow.
                bwReStartSvc.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Re-Start service
        /// </summary>
        private void RestartServiceNow()
        {
            // Restart needs a service that is neither Stopped nor StopPending; otherwise the
            // service is left alone and only the message is cleared.
            if (SrvCtrl.Status != ServiceControllerStatus.Stopped && SrvCtrl.Status != ServiceControllerStatus.StopPending)
            {
                try
                {
                    SrvCtrl.Stop();
                    // Waits without a time limit until Stopped, so Start is sent only to a fully
                    // stopped service.
                    SrvCtrl.WaitForStatus(ServiceControllerStatus.Stopped);
                    if (SrvCtrl.Status == ServiceControllerStatus.Stopped)
                    {
                        (Application.Current as App).VM.IsServiceRunning = false;
                        (Application.Current as App).VM.IsServiceStopped = true;
                        (Application.Current as App).VM.ServiceMsg = "Service Stopped.";
                    }
                    SrvCtrl.Start();
                    // Waits up to 30 seconds; a timeout throws, and the catch below shows its
                    // message while the stopped flags set above remain.
                    SrvCtrl.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    if (ServiceControllerStatus.Running == SrvCtrl.Status)
                    {
                        (Application.Current as App).VM.IsServiceRunning = true;
                        (Application.Current as App).VM.IsServiceStopped = false;
                        (Application.Current as App).VM.ServiceMsg = "Service Restarted.";
                    }
                    else
                    {
                        (Application.Current as App).VM.ServiceMsg = "Service not Started.";
                    }
                }
                catch (Exception ex)
                {
                    (Application.Current as App).VM.ServiceMsg = "Error while Stopping the service: " + ex.Message.ToString();
                }
                try
                {
                    // Refresh has its own try, so a failure here cannot replace the restart result
                    // already shown.
                    SrvCtrl.Refresh();
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                (Application.Current as App).VM.ServiceMsg = "";
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Service Location
        /// </summary>
        public string ServiceLoaction
        {
            get { return _serviceLoaction; }
            set
            {
                // Only a changed value is stored, and no PropertyChanged event is raised.
                if (_serviceLoaction != value)
                {
                    _serviceLoaction = value;
                }
            }
        }       
        #endregion

        #region Private Methods
        /// <summary>
        /// Stores Service Location in Register
        /// </summary>
        private void SaveServicePathToReg(string path)
        {
            try
            {
                // Registry32 selects the 32-bit registry view on 64-bit Windows whatever the
                // process bitness, so save, read and delete all reach the same value.
                RegistryKey _hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey _AgentKey = null;
                _AgentKey = _hklm.OpenSubKey(ServiceManager.PathTodalviLia, true);
                if (null == _AgentKey)
                {
                    // CreateSubKey also creates any missing parent keys along the path.
                    _AgentKey = _hklm.CreateSubKey(ServiceManager.PathTodalviLia, RegistryKeyPermissionCheck.Default);
                }
                // The path is stored as a string. Writing under HKLM needs administrator rights,
                // and a failure here is not reported to the user.
                _AgentKey.SetValue(ServiceManager.REGKEY_ServicePath, path);
                _AgentKey.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Gets Service Location from Register
        /// </summary>
        private string GetServicePathFromReg()
        {
            try
            {
                string path = "";
                RegistryKey _hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey _AgentKey = null;
                // The key is opened read-only. Any failure returns "" and reads as not installed.
                _AgentKey = _hklm.OpenSubKey(ServiceManager.PathTodalviLia);
                if (null != _AgentKey)
                {
                    // A value of another registry type is turned into text by ToString.
                    Object storedPath = _AgentKey.GetValue(ServiceManager.REGKEY_ServicePath);
                    if (null != storedPath)
                    {
                        path = storedPath.ToString();
                    }
                    _AgentKey.Close();
                }
                return path;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Deletes Service Location from Register
        /// </summary>
        private void DeleteServicePathFromReg()
        {
            try
            {
                RegistryKey _hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey _aspenKey = null;
                // The key is opened writable; if it is missing there is nothing to delete.
                _aspenKey = _hklm.OpenSubKey(ServiceManager.PathTodalviLia, true);
                if (null != _aspenKey)
                {
                    // Removes the service path alone; an absent value is no error.
                    _aspenKey.DeleteValue(REGKEY_ServicePath, false);
                    _aspenKey.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        #region BackGround Worker Threads For Service Operationg (Install, Start, Stop, Uninstall & Restart)
        /// <summary>
        /// Install Service Thread Do_Work Event
        /// </summary>
        private void OnBwInstallDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread, so InstallServiceNow sets view-model properties off
            // the UI thread.
            InstallServiceNow();
        }
        /// <summary>
        /// Install Service Thread Run_Worker_Completed Event
        /// </summary>
        private void OnBwInstallRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing OverrideCursor gives control back to the elements' own cursors, and
            // SetCursor shows the arrow at once.
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }
        /// <summary>
        /// Start Service Thread Do_Work Event
        /// </summary>
        private void OnBwStartSvcDoWork(object sender, DoWorkEventArgs e)
        {
            // An exception escaping StartServiceNow, such as from reading the status of a null
            // controller, ends the worker; RunWorkerCompleted still fires and resets the cursor.
            StartServiceNow();
        }
        /// <summary>
        /// Start Service Thread Run_Worker_Completed Event
        /// </summary>
        private void OnBwStartSvcRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }
        /// <summary>
        /// Stop Service Thread Do_Work Event
        /// </summary>
        private void OnBwStopSvcDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Exceptions from StopServiceNow that its own try does not cover are caught here,
                // so the worker always completes normally.
                StopServiceNow();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Stop Service Thread Run_Worker_Completed Event
        /// </summary>
        private void OnBwStopSvcRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }
        /// <summary>
        /// Uninstall Service Thread Do_Work Event
        /// </summary>
        private void OnBwUninstallDoWork(object sender, DoWorkEventArgs e)
        {
            // An exception escaping UninstallServiceNow ends the worker; the completed handler
            // still resets the cursor.
            UninstallServiceNow();
        }
        /// <summary>
        /// Uninstall Service Thread Run_Worker_Completed Event
        /// </summary>
        private void OnBwUninstallRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }
        /// <summary>
        /// Re-Start Service Thread Do_Work Event
        /// </summary>
        private void OnBwReStartSvcDoWork(object sender, DoWorkEventArgs e)
        {
            // An exception escaping RestartServiceNow ends the worker; the completed handler still
            // resets the cursor.
            RestartServiceNow();
        }
        /// <summary>
        /// Re-Start Service Thread Run_Worker_Completed Event
        /// </summary>
        private void OnBwReStartSvcRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }
        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name only when at least one handler is attached.
        /// </summary>
        private void OnPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion        
    }
}
