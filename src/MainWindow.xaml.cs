/*
 * Drives the update wizard window, bound to the shared view model from App. The constructor picks
 * the first page: UserCredentials for an installer call, AvailableUpdates when App has a local
 * patch directory, otherwise Welcome. In silent find mode it hides the window behind a tray icon
 * with a balloon and a reminder timer, or closes when there is nothing to report. The support-site
 * password stays encrypted in the view model and is mirrored both ways with the password box
 * through PasswordUtility. Window_Closing asks for confirmation, then releases the tray icon and
 * timer.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Timers;
using System.ComponentModel;

namespace dalviLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Taken from App.VM, so page, password and timer state set here is shared with any other
        /// code holding that view model.
        /// </summary>
        ViewModel _vm = (System.Windows.Application.Current as App).VM;
        PasswordUtility _pwUtil = new PasswordUtility();
        private System.Windows.Forms.NotifyIcon iconTray;
        private Cursor _defaultCursor = Cursors.Arrow;
        Cursor _prevCursor = Cursors.Arrow;
        private ContextMenu NotificationCM;
        private bool isMouseInsideNotificationCM = false;
        private bool clickedNotificationIconTray = false;

        /// <summary>
        /// Standard Win32 values: -16 is the window-style index for Get/SetWindowLong, and
        /// 0x00080000 is the system-menu style bit.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        /// <summary>
        /// Stays true until Loaded fires, so service checkbox events raised while bindings first
        /// apply do not install or uninstall the service.
        /// </summary>
        bool isAppOpening = true;

        public MainWindow()
        {

            try
            {

                InitializeComponent();

                DataContext = _vm;

                // Lets the view model close this window; _vm_OnCloseRequest detaches this handler
                // before closing.
                this._vm.CloseRequest += new EventHandler(_vm_OnCloseRequest);

                this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

                this.Dispatcher.ShutdownFinished += new EventHandler(Dispatcher_ShutdownFinished);

                isAppOpening = true;

                // Checked in order, so an installer call wins over a local patch directory, and
                // Welcome is the fallback.
                if (Global.IsInstallerCall)
                {
                    _vm.CurPage = ViewPage.UserCredentials;
                }
                else if (System.Windows.Application.Current != null && System.Windows.Application.Current is App
                                                                    && !string.IsNullOrWhiteSpace(((App)System.Windows.Application.Current).PatchLocalDir))
                {                    
                    _vm.PatchLocalSourceDir = ((App)System.Windows.Application.Current).PatchLocalDir;
                    _vm.CurPage = ViewPage.AvailableUpdates;
                }
                else
                {
                    _vm.CurPage = ViewPage.Welcome;
                }

                // Subscribed before the stored password is decrypted, so later view-model password
                // changes are pushed back into the box.
                _vm.PasswordChanged += new EventHandler(_vm_PasswordChanged);
                try
                {
                    // A decrypt failure is only logged; startup continues with an empty password
                    // box.
                    if (_vm.SupportSitePassword != null && _vm.SupportSitePassword != "")
                    {
                        psswBox.Password = _pwUtil.Decrypt(_vm.SupportSitePassword);
                    }

                }
                catch (Exception)
                {
                    _vm._logWriter.WriteToLog("Could not get password");
                }

                // In silent mode the window never shows on its own; it is either reduced to a tray
                // icon or closed.
                if (Global.IsFindPatchesSilently)
                {
                    if (Global.WasPatchFoundsilently)
                    {
                        _vm._logWriter.WriteToLog("Patch found creating notification");

                        // Hidden and removed from the taskbar, the window can then be reached only
                        // through the tray icon or its balloon.
                        this.Visibility = Visibility.Hidden;
                        this.ShowInTaskbar = false;

                        _vm.CurPage = ViewPage.AvailableUpdates;
                        _vm.IsDownloadOnlyEnabled = true;

                        iconTray = new System.Windows.Forms.NotifyIcon();
                        // The using block disposes the resource stream once the Icon has been
                        // built from it.
                        using (Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/AspenUpdateAgent.ico")).Stream)
                            iconTray.Icon = new Icon(iconStream);
                        iconTray.Visible = true;
                        iconTray.BalloonTipTitle = Global.PatchTitleToShow;
                        iconTray.Text = Global.PatchTitleToShow + ", click for options";
                        iconTray.BalloonTipText = Global.PatchFoundName;
                        iconTray.BalloonTipClicked += new EventHandler(PatchFound_BalloonTipClicked);
                        iconTray.Click += new EventHandler(PatchFound_IconTrayClicked);
                        // The argument is the balloon timeout in milliseconds.
                        iconTray.ShowBalloonTip(5000);

                        // Elapsed re-shows the balloon periodically until Window_Closing disposes
                        // this timer; System.Timers.Timer raises Elapsed on a thread-pool thread.
                        _vm.NotificationReminderTimer = new System.Timers.Timer();
                        _vm.NotificationReminderTimer.Enabled = true;
                        _vm.NotificationReminderTimer.Interval = _vm.NotificationReminderTimerInterval;
                        _vm.NotificationReminderTimer.Elapsed += new ElapsedEventHandler(NotificationReminderTimer_Elapsed);
                        _vm._logWriter.WriteToLog("notification launched.");


                    }
                    else
                    {
                        // A failed credential check gets its own notification, which leads to the
                        // UserCredentials page instead of AvailableUpdates.
                        if (_vm.ErrorWhileValidatingUser)
                        {
                            this.Visibility = Visibility.Hidden;
                            this.ShowInTaskbar = false;

                            _vm.CurPage = ViewPage.UserCredentials;


                            _vm._logWriter.WriteToLog("Preparing to show notification");

                            iconTray = new System.Windows.Forms.NotifyIcon();
                            using (Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/AspenUpdateAgent.ico")).Stream)
                                iconTray.Icon = new Icon(iconStream);
                            iconTray.Visible = true;
                            iconTray.BalloonTipTitle = "BelneLia - could not validate user credentials";
                            iconTray.Text = "BelneLia - could not validate user credentials";
                            iconTray.BalloonTipText = "Error validating user: please check username or password in the update Agent.";
                            iconTray.BalloonTipClicked += new EventHandler(UserCredentials_BalloonTipClicked);
                            iconTray.Click += new EventHandler(UserCredentials_IconTrayClicked);
                            iconTray.ShowBalloonTip(5000);
                            _vm._logWriter.WriteToLog("notification launched.");
                            _vm.NotificationReminderTimer = new System.Timers.Timer();
                            _vm.NotificationReminderTimer.Enabled = true;
                            _vm.NotificationReminderTimer.Interval = _vm.NotificationReminderTimerInterval;
                            _vm.NotificationReminderTimer.Elapsed += new ElapsedEventHandler(NotificationReminderTimer_Elapsed);
                        }
                        else
                        {
                            // No patch and no credential error means there is nothing to report,
                            // so the silent run ends here.
                            Close();
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Any startup failure is logged and the window closes rather than showing a partly
                // set-up page.
                _vm._logWriter.WriteToLog("Error in main start up :" + ex.ToString());
                Close();
            }

        }

        /// <summary>
        /// A new delegate removes the handler because delegate equality compares target and method.
        /// </summary>
        void _vm_OnCloseRequest(object sender, EventArgs e)
        {
            if (_vm != null)
            {
                try
                {
                    _vm.CloseRequest -= new EventHandler(_vm_OnCloseRequest);
                }
                catch { }
            }
            Close();
        }

        /// <summary>
        /// After shutdown _vm is null, which is why PasswordBox_PasswordChanged checks it before
        /// use.
        /// </summary>
        void Dispatcher_ShutdownFinished(object sender, EventArgs e)
        {
            if (_vm != null)
            {
                try
                {
                    _vm.CloseRequest -= new EventHandler(_vm_OnCloseRequest);
                    _vm = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Clearing isAppOpening here re-enables the service checkbox handlers once initial binding
        /// is done.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _defaultCursor = this.Cursor;

            isAppOpening = false;
            
        }
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hwnd, int index);

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender's name must end in a digit: "txtMenu3" yields 3, which is
            // ViewPage.UserCredentials; a non-digit suffix makes Convert.ToInt32 throw
            // FormatException.
            int pageNumber = Convert.ToInt32(((System.Windows.Controls.TextBlock)sender).Name.Substring(((System.Windows.Controls.TextBlock)sender).Name.Length - 1, 1));
            if (_vm.CmdRequestGotoPage.CanExecute(pageNumber))
                _vm.CmdRequestGotoPage.Execute((ViewPage)pageNumber);

        }
        private void txtMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor is saved on every enter and restored on leave only if it is still the
            // hand, so a cursor changed in between is kept.
            _prevCursor = this.Cursor;
            this.Cursor = Cursors.Hand;
        }

        private void txtMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor == Cursors.Hand)
                this.Cursor = _prevCursor;
        }

        private void buttons_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Buttons use the same trailing-digit naming as the menu text blocks.
            int pageNumber = Convert.ToInt32(((System.Windows.Controls.Button)sender).Name.Substring(((System.Windows.Controls.Button)sender).Name.Length - 1, 1));
            if (_vm.CmdRequestGotoPage.CanExecute(pageNumber))
                _vm.CmdRequestGotoPage.Execute((ViewPage)pageNumber);
        }

        private void PatchesLink(object sender, MouseButtonEventArgs e)
        {
            if (_vm.CmdCheckDeploymentPatches.CanExecute(true))
                _vm.CmdCheckDeploymentPatches.Execute(true);

        }

        /// <summary>
        /// Every edit stores the encrypted text in the view model; the plain password is held only
        /// by the box.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_vm == null)
                return;

            _vm.SupportSitePassword = _pwUtil.Encrypt(psswBox.Password);

        }

        void _vm_PasswordChanged(object sender, EventArgs e)
        {
            // Setting Password raises PasswordBox_PasswordChanged, which writes the re-encrypted
            // text back to SupportSitePassword.
            psswBox.Password = _pwUtil.Decrypt(_vm.SupportSitePassword);
        }

        /// <summary>
        /// Clicking the credentials tray icon also makes the window Topmost; the balloon click
        /// below does not.
        /// </summary>
        void UserCredentials_IconTrayClicked(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.Visibility = Visibility.Visible;
            this.Topmost = true;
            iconTray.Dispose();
            iconTray = null;
        }

        void UserCredentials_BalloonTipClicked(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.Visibility = Visibility.Visible;
            iconTray.Dispose();
            iconTray = null;
        }

        void PatchFound_BalloonTipClicked(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.Topmost = true;
            this.Visibility = Visibility.Visible;
            if (iconTray != null)
            {
                iconTray.Dispose();
                iconTray = null;
            }
        }

        /// <summary>
        /// A tray click opens the notification context menu instead of showing the window; the two
        /// reset flags restart NotificationCM_MouseMove's tracking.
        /// </summary>
        void PatchFound_IconTrayClicked(object sender, EventArgs e)
        {

            isMouseInsideNotificationCM = false;
            NotificationCM = null;
            NotificationCM = this.FindResource("NotificationContextMenu") as ContextMenu;
            NotificationCM.IsOpen = true;
            clickedNotificationIconTray = false;
        }
        private void ViewPatchMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.ShowInTaskbar = true;
            this.Visibility = Visibility.Visible;
            this.Topmost = true;
            if (iconTray != null)
            {
                iconTray.Dispose();
                iconTray = null;
            }
        }
        private void RemindMeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal; afterwards the running timer takes whatever
            // NotificationReminderTimerInterval holds.
            var remindDialog = new PatchReminder();
            remindDialog.ShowDialog();
            if (_vm.NotificationReminderTimer != null)
            {
                _vm.NotificationReminderTimer.Interval = _vm.NotificationReminderTimerInterval;
            }
        }

        private void IgnorePatchMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The window closes after the dialog whatever the user chose in it.
            var ignorePatch = new IgnorePatch();
            ignorePatch.ShowDialog();
            Close();
        }

        /// <summary>
        /// Window_Closing removes the tray icon once the close is confirmed.
        /// </summary>
        private void ExitNotificationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The tray icon and the reminder timer are released after the prompts below, once the
        /// close goes ahead; a cancelled close keeps them, so a hidden window stays reachable.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The download prompt is asked even when Global.isCloseBtnPressed is set;
                // answering anything but Yes cancels the close.
                if (_vm.IsDownLoadingPatchesNow)
                {
                    if (System.Windows.MessageBox.Show(Global.GetString("DownloadInProcess") + "\n" + Global.GetString("CloseConfirm"),

                           Global.GetString("AppTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                if (!Global.isCloseBtnPressed)
                {
                    // True unless both IsSilentInstall and IsFindPatchesSilently are set, so
                    // either mode alone still gets the prompts.
                    if (!Global.IsSilentInstall || !Global.IsFindPatchesSilently)
                    {

                        if (_vm.IsInstallingPatchesNow)
                        {
                            if (System.Windows.MessageBox.Show(Global.GetString("InstallationInProcess") + "\n" + Global.GetString("CloseConfirm") + "\n" + "\n" + Global.GetString("NotePatches"),

                                Global.GetString("AppTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                            {
                                e.Cancel = true;
                                return;
                            }
                        }


                        // On the summary page no confirmation is asked, since the work is
                        // finished.
                        if (_vm.CurPage != ViewPage.InstallSumarry)
                        {
                            if (System.Windows.MessageBox.Show(Global.GetString("CloseConfirm"), Global.GetString("AppTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            {
                                e.Cancel = true;
                                return;
                            }
                        }

                        // Reached only after every prompt was answered Yes or skipped.
                        _vm.IsRebootRequested();
                    }

                }
            }
            catch (Exception)
            {
            }
            // An exception in the prompts leaves e.Cancel unset, so the close goes ahead and this
            // cleanup still runs.
            if (iconTray != null)
            {
                iconTray.Dispose();
                iconTray = null;
            }
            if (_vm.NotificationReminderTimer != null)
            {
                _vm.NotificationReminderTimer.Dispose();
                _vm.NotificationReminderTimer = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread; the interval is reloaded on each tick so a value changed by the
        /// reminder dialog applies from the next cycle.
        /// </summary>
        protected void NotificationReminderTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (iconTray != null)
                {
                    iconTray.ShowBalloonTip(5000);
                }
            }
            catch (Exception)
            {
            }
            if (_vm.NotificationReminderTimer != null)
            {
                _vm.NotificationReminderTimer.Interval = _vm.NotificationReminderTimerInterval;
            }
        }

        private void NotificationCM_MouseMove(object sender, MouseEventArgs e)
        {

            // Once the pointer is inside, any move beyond the menu's bounds closes it and releases
            // mouse capture.
            if (isMouseInsideNotificationCM)
            {
                double X = e.GetPosition(NotificationCM).X;
                double Y = e.GetPosition(NotificationCM).Y;
                if (X < 0 || Y < 0 || X > NotificationCM.ActualWidth || Y > NotificationCM.ActualHeight)
                {
                    NotificationCM.IsOpen = false;
                    NotificationCM.ReleaseMouseCapture();
                }
            }
            else
            {
                // The first move after opening only arms clickedNotificationIconTray; a later move
                // counts as inside when X < width or Y < height. For a 200×100 menu, a point at
                // (250, 50) counts as inside because 50 < 100, and the next move to (250, 50)
                // closes the menu because 250 > 200.
                if (clickedNotificationIconTray)
                {
                    double X = e.GetPosition(NotificationCM).X;
                    double Y = e.GetPosition(NotificationCM).Y;
                    if (X < NotificationCM.ActualWidth || Y < NotificationCM.ActualHeight)
                    {
                        isMouseInsideNotificationCM = true;
                    }

                }
                else
                {
                    clickedNotificationIconTray = true;
                }
            }

        }



        private void imgLocalUpdates_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The three workflow flags are set mutually exclusive, and only the deployment
            // workflow shows the deployment option, before moving on to the next page.
            Global.IsLocalUpdatesWorkFlow = true;
            Global.IsAllAvialableUpdatesWorkFlow = false;
            Global.IsDeploymentWorkFlow = false;
            _vm.ShowDeploymentOption = false;

            _vm.CmdGoToNextPage.Execute(true);

        }

        private void imgAllUpdates_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Global.IsAllAvialableUpdatesWorkFlow = true;
            Global.IsDeploymentWorkFlow = false;
            Global.IsLocalUpdatesWorkFlow = false;
            _vm.ShowDeploymentOption = false;
            _vm.CmdGoToNextPage.Execute(true);
        }

        private void imgDeploymentUpdates_MouseDown(object sender, MouseButtonEventArgs e)
        {

            Global.IsDeploymentWorkFlow = true;
            Global.IsAllAvialableUpdatesWorkFlow = false;
            Global.IsLocalUpdatesWorkFlow = false;
            _vm.ShowDeploymentOption = true;
            _vm.CmdGoToNextPage.Execute(true);

        }

        private void PatchKBUrlHyperLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's URI is opened through the shell's default handler; Handled stops any
            // further navigation.
            Process.Start(new ProcessStartInfo(((System.Windows.Documents.Hyperlink)sender).NavigateUri.ToString()));
            e.Handled = true;
        }

        private void InstallServiceChkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (isAppOpening)
                return;

            // Checking runs CmdInstallService only when Global.IsServiceInstalled is already true.
            if (Global.IsServiceInstalled)
            {
                _vm.CmdInstallService.Execute(true);
            }


        }

        private void InstallServiceChkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isAppOpening)
                return;

            // Unchecking runs CmdUninstallService only when Global.IsServiceInstalled is false.
            if (!Global.IsServiceInstalled)
            {
                _vm.CmdUninstallService.Execute(true);
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _vm.openHtmlHelp();
        }
    }
}
