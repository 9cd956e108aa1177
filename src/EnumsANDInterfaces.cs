/*
 * Declares the shared enums and interfaces for the update program. Page identifiers drive wizard
 * navigation, and service-state and message-severity codes describe status. The interfaces cover
 * finding, downloading and installing patches, writing log lines, controlling the service, and
 * loading and saving user settings. Day and interval enums carry Description attributes with their
 * display text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel; 
using System.ComponentModel;

namespace dalviLia
{
    /// <summary>
    /// MainWindow casts a single trailing digit of a control's name to this enum, so the order
    /// matters: Welcome is 1, InstallSumarry is 5, and a control named with suffix 3 opens
    /// UserCredentials.
    /// </summary>
    public enum ViewPage
    {
        Undefined,
        Welcome,
        InstalledProducts,
        UserCredentials,
        AvailableUpdates,

        InstallSumarry
    }

    public enum ServiceStatus
    {
        Undefined,
        NotInstalled,
        InstallingNow,
        NotRunning,
        Starting,
        Stopping,
        Uninstalling,

        /// <summary>
        /// Transitional states take 0–6; Running is set apart at 100, and the error states start at
        /// 1000, making ErrorRunningService 1001 and ErrorStoppingService 1002.
        /// </summary>
        Running = 100,

        ErrorInstallingService = 1000,
        ErrorRunningService,
        ErrorStoppingService
    }

    public enum MainMsgType
    {
        None = 0,
        Info,
        Warning,
        Error
    }


    /// <summary>
    /// Patches can come from the web, the current directory or a silent web check; StatusChanged is
    /// the only event consumers can subscribe to.
    /// </summary>
    public interface IInstallHelper
    {

        ObservableCollection<ixreRioproduct> ColAspenProducts { get; }
        ObservableCollection<IxreRioPatch> ColCurIxreRioPatches
        {
            get;
            set;
        }

        void StartInstallingUpdates();
        event EventHandler StatusChanged;
        void FindUpdatesFromWeb();
        void FindPatchesInCurrentDir();
        bool StartSilentUpdate();
        bool ValidateUserCredentials(string supportSiteUsername, string supportSitePassword);
        void FindPatchesFromWebSilently();

        void StartDownloadingUpdates();

        void FindDeploymentPatchesFromWeb(string products);
    }


    public interface ILogWriter
    {
        void WriteToLog(string msg);
    }


    public interface IServiceManager
    {
        void InstallService();
        void StartService();

        void StopService();
        void UninstallService();
        void RestartService();
    }

    /// <summary>
    /// Each group of settings has its own Get/Save pair: credentials, service schedule
    /// (DaySchedule, Hour, Interval) and the ignored-patch list.
    /// </summary>
    public interface IUserSettings
    {
        void GetUserSettings();
        void SaveUserSettings();


        string UserName { get; set; }
        string UserPassword { get; set; }
        string DaySchedule { get; set; }
        int Hour { get; set; }
        string Interval { get; set; }

        void SaveServiceSettings();
        void GetServiceSettings();

        void SaveIngnoredPatchesList();

        void GetIngnoredPatchesList();

        List<string> IgnorePatchesList { get; set; }


    }


    /// <summary>
    /// Sunday is 0 through Saturday 6, the same numbering as System.DayOfWeek.
    /// </summary>
    public enum Days
    {
        [Description("Sunday")]
        Sunday = 0,

        [Description("Monday")]
        Monday = 1,

        [Description("Tuesday")]
        Tuesday = 2,

        [Description("Wednesday")]
        Wednesday = 3,

        [Description("Thursday")]
        Thursday = 4,

        [Description("Friday")]
        Friday = 5,

        [Description("Saturday")]
        Saturday = 6
    }

    /// <summary>
    /// Values start at 1, so the default value 0 matches no member; the descriptions are unit nouns
    /// rather than adverbs.
    /// </summary>
    public enum IntervalFreqs
    {
        [Description("Month")]
        Monthly = 1,

        [Description("Week")]
        Weekly = 2,

        [Description("Day")]
        Daily = 3
    }
}
