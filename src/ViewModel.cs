/*
 * Backs the wizard's bindings and commands. Field initializers create the settings, install
 * helper, service manager and log writer, and the constructor loads the user and service settings
 * before it builds the commands. Page moves go through CurPage and GoToNextPage: entering the
 * updates page with an empty patch list starts the search chosen by the Global workflow flags, and
 * leaving it hands the selected patches to the install helper. The helper's StatusChanged event
 * drives InstallProgress, and each changed schedule value is saved at once. Several properties
 * read and write Global or App.PatchLocalDir instead of fields, so that state is shared with the
 * rest of the program.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace dalviLia
{
    /// <summary>
    /// The DataContext of MainWindow and IgnorePatch. Holds the one install helper, service
    /// manager, settings and log of the run, the page flow and the commands of the wizard.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these objects exist when it loads
        /// the settings and subscribes to StatusChanged. App also calls _installHelper and
        /// _UserSettings directly.
        /// </summary>
        public ILogWriter _logWriter = new LogWriter();
        public IUserSettings _UserSettings = new UserSettings();
        public IInstallHelper _installHelper = new InstallHelper();
        private IServiceManager _serviceManager = new ServiceManager();

        /// <summary>
        /// A folder on the drive the products install to; InstallHelper takes its first two
        /// characters as the drive.
        /// </summary>
        public string _currentDriveFromAspenRoots = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        /// <summary>
        /// Free bytes on that drive, -1 when unknown.
        /// </summary>
        public long _currentDiskSpace;

        private ViewPage _curPage = ViewPage.Undefined;
        private string _downloadlblMsg = "";
        private string _serviceMsg = "";
        private string _testConnectionMsg = "";
        private string _cancelButtonText = "Cancel";
        /// <summary>
        /// The default download folder, e.g. Documents\ixreRio Updates, until the window sets
        /// another.
        /// </summary>
        private string _patchesDestination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ixreRio Updates");
        private string _deploymentProducts = "";
        private bool _serviceMsgError;
        private bool _isInstallingPatchesNow;
        private bool _isDownLoadingPatchesNow;
        private bool _isParentCheckBoxEnable = true;
        private bool _anyPatchUpdateFailed;
        private bool _disableButtons;
        private bool _isDownloadOnly;
        private bool _isDownloadOnlyEnabled;
        private bool _isPachVerboseLoggingEnable;
        private bool _errorWhileValidatingUser;
        private bool _allIxreRioUpdatesSelected;
        private double _installProgress;

        public ViewModel()
        {
            // Settings are loaded before anything reads them: the schedule properties and the
            // credentials pass straight through to _UserSettings.
            _UserSettings.GetUserSettings();
            _UserSettings.GetServiceSettings();
            // Gets -1 when the drive cannot be read.
            _currentDiskSpace = GetDiskFreeSpace(_currentDriveFromAspenRoots);
            _installHelper.StatusChanged += InstallHelper_StatusChanged;

            // The parameter must be a boxed ViewPage, or the cast throws InvalidCastException.
            // Page jumps are refused while a download or install runs.
            CmdRequestGotoPage = new Command(p => CurPage = (ViewPage)p, p => !IsBusy);
            // Disabled on the summary page, since GoToNextPage has no page after it.
            CmdGoToNextPage = new Command(p => GoToNextPage(), p => !IsBusy && CurPage != ViewPage.InstallSumarry);
            CmdCheckDeploymentPatches = new Command(p => _installHelper.FindDeploymentPatchesFromWeb(DeploymentProducts), p => !IsBusy);
            // The schedule is written before the service is installed, so the service finds
            // settings to read on its first ticks.
            CmdInstallService = new Command(p => { _UserSettings.SaveServiceSettings(); _serviceManager.InstallService(); });
            CmdUninstallService = new Command(p => _serviceManager.UninstallService());
            CmdStartService = new Command(p => _serviceManager.StartService());
            CmdStopService = new Command(p => _serviceManager.StopService());
            CmdRestartService = new Command(p => _serviceManager.RestartService());
            // Only raises CloseRequest; the window decides whether and how to close.
            CmdCancel = new Command(p => CloseRequest?.Invoke(this, EventArgs.Empty));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler CloseRequest;

        /// <summary>
        /// Raised only where the view model itself replaces the password, never from the setter
        /// the window calls.
        /// </summary>
        public event EventHandler PasswordChanged;

        public ICommand CmdRequestGotoPage { get; private set; }
        public ICommand CmdGoToNextPage { get; private set; }
        public ICommand CmdCheckDeploymentPatches { get; private set; }
        public ICommand CmdInstallService { get; private set; }
        public ICommand CmdUninstallService { get; private set; }
        public ICommand CmdStartService { get; private set; }
        public ICommand CmdStopService { get; private set; }
        public ICommand CmdRestartService { get; private set; }
        public ICommand CmdCancel { get; private set; }

        public System.Timers.Timer NotificationReminderTimer { get; set; }
        /// <summary>
        /// 900000 ms is 15 minutes. Only the default interval is set here; this class does not
        /// create the timer.
        /// </summary>
        public double NotificationReminderTimerInterval { get; set; } = 900000;

        private bool IsBusy
        {
            // Gates the page and search commands, which WPF re-checks when CommandManager
            // requeries.
            get { return IsInstallingPatchesNow || IsDownLoadingPatchesNow; }
        }

        /// <summary>
        /// Entering AvailableUpdates with no patch listed starts the search of the workflow; a typed
        /// deployment list waits for CmdCheckDeploymentPatches.
        /// </summary>
        public ViewPage CurPage
        {
            get { return _curPage; }
            set
            {
                // Re-selecting the current page does nothing, so it neither notifies nor starts a
                // second search.
                if (_curPage == value)
                    return;
                _curPage = value;
                OnPropChanged("CurPage");
                // A search starts only on entering AvailableUpdates with an empty list, so going
                // back and forward keeps the patches already found.
                if (value != ViewPage.AvailableUpdates || ColCurIxreRioPatches.Count > 0)
                    return;
                // The order matters: App sets IsDeploymentWorkFlow together with IsInstallerCall,
                // so the installer call is tested first. A deployment workflow without an
                // installer call searches nothing here.
                if (Global.IsInstallerCall)
                    _installHelper.FindDeploymentPatchesFromWeb(Global.InstallerDeploymentArgs);
                else if (Global.IsLocalUpdatesWorkFlow)
                    _installHelper.FindPatchesInCurrentDir();
                else if (!Global.IsDeploymentWorkFlow)
                    _installHelper.FindUpdatesFromWeb();
            }
        }

        /// <summary>
        /// Each of these setters notifies only when the value really changes, through Set below.
        /// </summary>
        public string DownloadlblMsg { get { return _downloadlblMsg; } set { Set(ref _downloadlblMsg, value, "DownloadlblMsg"); } }
        public string ServiceMsg { get { return _serviceMsg; } set { Set(ref _serviceMsg, value, "ServiceMsg"); } }
        public string TestConnectionMsg { get { return _testConnectionMsg; } set { Set(ref _testConnectionMsg, value, "TestConnectionMsg"); } }
        public string CancelButtonText { get { return _cancelButtonText; } set { Set(ref _cancelButtonText, value, "CancelButtonText"); } }
        public string PatchesDestination { get { return _patchesDestination; } set { Set(ref _patchesDestination, value, "PatchesDestination"); } }
        public string DeploymentProducts { get { return _deploymentProducts; } set { Set(ref _deploymentProducts, value, "DeploymentProducts"); } }
        public bool ServiceMsgError { get { return _serviceMsgError; } set { Set(ref _serviceMsgError, value, "ServiceMsgError"); } }
        public bool IsInstallingPatchesNow { get { return _isInstallingPatchesNow; } set { Set(ref _isInstallingPatchesNow, value, "IsInstallingPatchesNow"); } }
        public bool IsDownLoadingPatchesNow { get { return _isDownLoadingPatchesNow; } set { Set(ref _isDownLoadingPatchesNow, value, "IsDownLoadingPatchesNow"); } }
        public bool IsParentCheckBoxEnable { get { return _isParentCheckBoxEnable; } set { Set(ref _isParentCheckBoxEnable, value, "IsParentCheckBoxEnable"); } }
        public bool AnyPatchUpdateFailed { get { return _anyPatchUpdateFailed; } set { Set(ref _anyPatchUpdateFailed, value, "AnyPatchUpdateFailed"); } }
        public bool disableButtons { get { return _disableButtons; } set { Set(ref _disableButtons, value, "disableButtons"); } }
        public bool IsDownloadOnly { get { return _isDownloadOnly; } set { Set(ref _isDownloadOnly, value, "IsDownloadOnly"); } }
        public bool IsDownloadOnlyEnabled { get { return _isDownloadOnlyEnabled; } set { Set(ref _isDownloadOnlyEnabled, value, "IsDownloadOnlyEnabled"); } }
        public bool IsPachVerboseLoggingEnable { get { return _isPachVerboseLoggingEnable; } set { Set(ref _isPachVerboseLoggingEnable, value, "IsPachVerboseLoggingEnable"); } }
        public bool ErrorWhileValidatingUser { get { return _errorWhileValidatingUser; } set { Set(ref _errorWhileValidatingUser, value, "ErrorWhileValidatingUser"); } }

        /// <summary>
        /// The share, in percent, of the selected patches that reached a final state.
        /// </summary>
        public double InstallProgress { get { return _installProgress; } set { Set(ref _installProgress, value, "InstallProgress"); } }

        public bool ShowDeploymentOption
        {
            get { return Global.ShowDeploymentOption; }
            // These Global-backed setters notify on every write, even when the value is unchanged.
            set { Global.ShowDeploymentOption = value; OnPropChanged("ShowDeploymentOption"); }
        }

        public bool IsServiceInstalled
        {
            get { return Global.IsServiceInstalled; }
            set { Global.IsServiceInstalled = value; OnPropChanged("IsServiceInstalled"); }
        }

        public bool IsServiceRunning
        {
            get { return Global.IsServiceRunning; }
            set { Global.IsServiceRunning = value; OnPropChanged("IsServiceRunning"); }
        }

        public bool IsServiceStopped
        {
            get { return Global.IsServiceStopped; }
            set { Global.IsServiceStopped = value; OnPropChanged("IsServiceStopped"); }
        }

        /// <summary>
        /// Download only is for patches from the web: a local patch found turns it off.
        /// </summary>
        public bool AnyLocalPatchFound
        {
            get { return Global.AnyLocalPatchFound; }
            set
            {
                // Global is written first. Setting false leaves IsDownloadOnlyEnabled as it is, so
                // it is not turned back on here.
                Global.AnyLocalPatchFound = value;
                if (value)
                {
                    IsDownloadOnly = false;
                    IsDownloadOnlyEnabled = false;
                }
                OnPropChanged("AnyLocalPatchFound");
            }
        }

        public bool AllIxreRioUpdatesSelected
        {
            get { return _allIxreRioUpdatesSelected; }
            set
            {
                _allIxreRioUpdatesSelected = value;
                // Pushes the value onto every listed patch. With an empty list only the flag is
                // stored.
                foreach (IxreRioPatch patch in ColCurIxreRioPatches)
                    patch.IsSelected = value;
                OnPropChanged("AllIxreRioUpdatesSelected");
            }
        }

        /// <summary>
        /// Stored in App.PatchLocalDir, which the install helper reads.
        /// </summary>
        public string PatchLocalSourceDir
        {
            // Needs Application.Current to be an App; the cast throws otherwise.
            get { return ((App)Application.Current).PatchLocalDir; }
            set { ((App)Application.Current).PatchLocalDir = value; OnPropChanged("PatchLocalSourceDir"); }
        }

        public string SupportSiteUserName
        {
            get { return _UserSettings.UserName; }
            set { _UserSettings.UserName = value; OnPropChanged("SupportSiteUserName"); }
        }

        /// <summary>
        /// The encrypted password; the window encrypts and decrypts.
        /// </summary>
        public string SupportSitePassword
        {
            get { return _UserSettings.UserPassword; }
            // Stored exactly as given. GetDecPassword decrypts it when a plain password is needed.
            set { _UserSettings.UserPassword = value; OnPropChanged("SupportSitePassword"); }
        }

        public string DaySchedule
        {
            get { return _UserSettings.DaySchedule; }
            // The change test uses the old value before the lambda assigns the new one, so
            // SaveSchedule can skip saving when nothing changed.
            set { SaveSchedule(_UserSettings.DaySchedule != value, () => _UserSettings.DaySchedule = value, "DaySchedule"); }
        }

        public int Hour
        {
            get { return _UserSettings.Hour; }
            set { SaveSchedule(_UserSettings.Hour != value, () => _UserSettings.Hour = value, "Hour"); }
        }

        public string Interval
        {
            get { return _UserSettings.Interval; }
            set { SaveSchedule(_UserSettings.Interval != value, () => _UserSettings.Interval = value, "Interval"); }
        }

        public ObservableCollection<ixreRioproduct> ColAspenProducts
        {
            get { return _installHelper.ColAspenProducts; }
        }

        public ObservableCollection<IxreRioPatch> ColCurIxreRioPatches
        {
            get { return _installHelper.ColCurIxreRioPatches; }
        }

        /// <summary>
        /// One row of the ignore window for each listed patch.
        /// </summary>
        public ObservableCollection<ixreRioCPSFromCD> ColIgnorePatches
        {
            get
            {
                // Builds a fresh copy on each read, so edits to its rows do not reach
                // ColCurIxreRioPatches. This class never raises a change for ColIgnorePatches, so
                // a binding reads it when it is first evaluated.
                return new ObservableCollection<ixreRioCPSFromCD>(ColCurIxreRioPatches.Select(p => new ixreRioCPSFromCD
                {
                    cPName = p.cPName,
                    productName = p.productName,
                    productCode = p.productCode,
                    ixreRioVersionCP = p.ixreRioVersionCP,
                    cPEXE = p.cPEXE
                }));
            }
        }

        /// <summary>
        /// Welcome, InstalledProducts, UserCredentials (skipped by the local workflow),
        /// AvailableUpdates, InstallSumarry. The credentials are validated and saved before the
        /// updates page; leaving it downloads or installs the selected patches.
        /// </summary>
        private void GoToNextPage()
        {
            switch (CurPage)
            {
                case ViewPage.Welcome:
                    CurPage = ViewPage.InstalledProducts;
                    break;
                case ViewPage.InstalledProducts:
                    // The local workflow needs no support site login, so it goes straight to the
                    // updates page, which starts the folder search.
                    CurPage = Global.IsLocalUpdatesWorkFlow ? ViewPage.AvailableUpdates : ViewPage.UserCredentials;
                    break;
                case ViewPage.UserCredentials:
                    // Cleared before the check. A message set while ValidateUserCredentials runs
                    // is kept; if none was set and the check fails, the generic text is shown.
                    TestConnectionMsg = "";
                    if (!_installHelper.ValidateUserCredentials(SupportSiteUserName, GetDecPassword()))
                    {
                        if (TestConnectionMsg == "")
                            TestConnectionMsg = "Could not validate the user credentials.";
                        return;
                    }
                    TestConnectionMsg = "User credentials validated.";
                    // The settings are saved only after the credentials pass, so rejected
                    // credentials are not persisted.
                    _UserSettings.SaveUserSettings();
                    CurPage = ViewPage.AvailableUpdates;
                    break;
                case ViewPage.AvailableUpdates:
                    // Only the start call is made here; the page moves to the summary right after,
                    // whatever the outcome. Progress arrives through StatusChanged.
                    if (IsDownloadOnly)
                        _installHelper.StartDownloadingUpdates();
                    else
                        _installHelper.StartInstallingUpdates();
                    CurPage = ViewPage.InstallSumarry;
                    break;
            }
        }

        private void InstallHelper_StatusChanged(object sender, EventArgs e)
        {
            // Only selected patches count. Example: 4 selected, one InstallOk, one DownloadFailed
            // and two still running gives 2 of 4 done, so InstallProgress is 50.
            var selected = ColCurIxreRioPatches.Where(p => p.IsSelected).ToList();
            int done = selected.Count(p => p.CurrentUpdateState == IxreRioPatch.UpdateState.InstallOk
                || p.CurrentUpdateState == IxreRioPatch.UpdateState.InstallFailed
                || p.CurrentUpdateState == IxreRioPatch.UpdateState.DownloadFailed);
            // With no patch selected the result is 0 rather than 0/0.
            InstallProgress = selected.Count == 0 ? 0 : 100.0 * done / selected.Count;
        }

        /// <summary>
        /// Called on close after the window's questions: offers a restart when a patch was
        /// installed in this run and Windows has a reboot pending.
        /// </summary>
        public void IsRebootRequested()
        {
            // Without a patch installed in this run, no restart is offered, even when Windows has
            // one pending.
            if (!ColCurIxreRioPatches.Any(p => p.CurrentUpdateState == IxreRioPatch.UpdateState.InstallOk))
                return;
            using (RegistryKey sessionManager = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
            {
                // A missing key or a missing PendingFileRenameOperations value means no pending
                // file renames, so no restart is offered.
                if (sessionManager == null || sessionManager.GetValue("PendingFileRenameOperations") == null)
                    return;
            }
            if (MessageBox.Show(Global.RebootRequestMess, Global.GetString("AppTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Process.Start("shutdown.exe", "/r /t 0");
        }

        public void openHtmlHelp()
        {
            // Help.html is expected next to the program's executable.
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help.html"));
        }

        /// <summary>
        /// True when the folder exists and no file can be made in it.
        /// </summary>
        public bool checkReadOnlyDir(string dir)
        {
            // A folder that does not exist is reported as not read-only, so callers must check
            // existence on their own.
            if (!Directory.Exists(dir))
                return false;
            try
            {
                // Creates a probe file with a random name, a 1-byte buffer and DeleteOnClose, so
                // disposing it removes the file again.
                using (File.Create(Path.Combine(dir, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }
                return false;
            }
            catch (Exception)
            {
                // Any failure to create the probe counts as read-only, whether it is denied
                // access, a full disk or a bad path.
                return true;
            }
        }

        /// <summary>
        /// Free bytes on the drive of the path, -1 when unknown.
        /// </summary>
        public long GetDiskFreeSpace(string path)
        {
            try
            {
                // Example: "C:\Program Files" has the root "C:\". A relative or null path gives no
                // usable root, DriveInfo throws, and the result is -1.
                return new DriveInfo(Path.GetPathRoot(path)).AvailableFreeSpace;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The stored password decrypted, "" when none is stored or it cannot be decrypted, as the
        /// window leaves the password box empty then.
        /// </summary>
        public string GetDecPassword()
        {
            try
            {
                // Only CryptographicException is turned into ""; any other exception from Decrypt
                // reaches the caller.
                return string.IsNullOrEmpty(SupportSitePassword) ? "" : new PasswordUtility().Decrypt(SupportSitePassword);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return "";
            }
        }

        /// <summary>
        /// A changed schedule is saved at once for the scheduled check service.
        /// </summary>
        private void SaveSchedule(bool changed, Action set, string propName)
        {
            // An unchanged value returns here, with no save and no notification.
            if (!changed)
                return;
            set();
            // Runs after set, so the saved schedule already holds the new value.
            _UserSettings.SaveServiceSettings();
            OnPropChanged(propName);
        }

        private void Set<T>(ref T field, T value, string propName)
        {
            // The static object.Equals handles a null field or value; value types are boxed for
            // the comparison.
            if (!Equals(field, value))
            {
                field = value;
                OnPropChanged(propName);
            }
        }

        private void OnPropChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// One command of the view model: what it does and whether it may run now. WPF asks again
    /// whenever CommandManager suggests it.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public Command(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Passes the handler straight to CommandManager.RequerySuggested. WPF then re-asks
            // CanExecute on its own requeries, and the view model never raises this event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Commands built without a predicate, such as the service commands, can always run.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
