/*
 * Runs as a Windows service that launches a program in the console user's session when a saved
 * schedule falls due. OnStart starts a one-minute timer, and each tick runs CheckSchedule.
 * CheckSchedule reads the program path and the schedule from the registry, asks IsDue about the
 * current hour, and calls StartInConsoleSession. The last launched hour is the only state kept
 * between ticks, and a failed tick is logged as a warning.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Timers;
using Microsoft.Win32;

namespace dalviLia
{
    /// <summary>
    /// The scheduled check: every minute it reads the schedule that the program saved
    /// (UserSettings.SaveServiceSettings) and, once in each due hour, starts the program with
    /// /findpatches on the desktop of the user at the console, where its tray notice shows.
    /// </summary>
    public class UpdateAgentService : ServiceBase
    {
        public const string Name = "ixreRio Update Agent Service";
        const string PathTodalviLia = @"SOFTWARE\BelneLia\ixreRio Update Agent\Settings";

        /// <summary>
        /// AutoReset is on by default, so the timer fires every 60000 ms until OnStop.
        /// </summary>
        private readonly Timer _timer = new Timer(60000);
        /// <summary>
        /// Holds the hour of the last launch attempt, which stops the minute ticks from launching
        /// again within one due hour.
        /// </summary>
        private DateTime _lastStartedHour = DateTime.MinValue;

        public UpdateAgentService()
        {
            ServiceName = Name;
            _timer.Elapsed += (sender, e) => CheckSchedule();
        }

        static void Main()
        {
            Run(new UpdateAgentService());
        }

        protected override void OnStart(string[] args)
        {
            _timer.Start();
        }

        protected override void OnStop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Due when the current hour is the hour scheduled: every day for Daily, on the day
        /// scheduled for Weekly, and on the first such day of the month (days 1 to 7) for Monthly.
        /// </summary>
        public static bool IsDue(DateTime now, string day, int hour, string interval)
        {
            // For day Tuesday and hour 14: a Tuesday at 14:05 is due for Weekly, and for Monthly
            // only on the 1st to the 7th. Daily is due at 14:xx on any day, and an unknown
            // interval is never due.
            if (now.Hour != hour)
                return false;
            if (interval == "Daily")
                return true;
            // day must be the English enum name, such as Tuesday, and is matched case-sensitively.
            if (now.DayOfWeek.ToString() != day)
                return false;
            return interval == "Weekly" || (interval == "Monthly" && now.Day <= 7);
        }

        private void CheckSchedule()
        {
            try
            {
                // Registry32 reads the 32-bit view, which is WOW6432Node on 64-bit Windows,
                // whatever the service's own bitness.
                using (RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey settings = localMachine32.OpenSubKey(PathTodalviLia))
                {
                    if (settings == null)
                        return;
                    // A missing value becomes an empty string, which File.Exists rejects below.
                    string program = Convert.ToString(settings.GetValue("ixreRioPatchDownloaderPath"));
                    DateTime now = DateTime.Now;
                    // Truncates to the hour: 14:37:12 gives 14:00:00 the same day.
                    DateTime thisHour = now.Date.AddHours(now.Hour);
                    // The short-circuit order parses Hour only after the hour and file checks
                    // pass. A missing or non-numeric Hour then makes int.Parse throw, and the
                    // catch logs it as a warning.
                    if (thisHour == _lastStartedHour || !File.Exists(program)
                        || !IsDue(now, Convert.ToString(settings.GetValue("DayScheduled")), int.Parse(Convert.ToString(settings.GetValue("Hour"))), Convert.ToString(settings.GetValue("Interval"))))
                        return;
                    // Set before launching, so a launch that throws is not retried until the next
                    // due hour.
                    _lastStartedHour = thisHour;
                    StartInConsoleSession(program, "/findpatches");
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Scheduled check failed: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// The service's own token, duplicated into the active console session, starts the
        /// program on winsta0\default.
        /// </summary>
        private static void StartInConsoleSession(string program, string arguments)
        {
            // Both stay zero until opened, so the finally block closes only handles that exist.
            IntPtr token = IntPtr.Zero, userToken = IntPtr.Zero;
            try
            {
                uint sessionId = WTSGetActiveConsoleSessionId();
                // Duplicates the service's own primary token and moves the copy into the console
                // session, which needs the TCB privilege that LocalSystem holds. Win32Exception
                // picks up the error code that SetLastError kept.
                if (!OpenProcessToken(System.Diagnostics.Process.GetCurrentProcess().Handle, TOKEN_ALL_ACCESS, out token)
                    || !DuplicateTokenEx(token, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out userToken)
                    || !SetTokenInformation(userToken, TokenSessionId, ref sessionId, sizeof(uint)))
                    throw new Win32Exception();

                // cb must carry the struct size. winsta0\default is the interactive desktop, where
                // the tray notice can be seen.
                var startup = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                PROCESS_INFORMATION process;
                // The path is quoted so that spaces in it stay one argument, and the program runs
                // in its own folder.
                if (!CreateProcessAsUser(userToken, program, "\"" + program + "\" " + arguments, IntPtr.Zero, IntPtr.Zero, false,
                    0, IntPtr.Zero, Path.GetDirectoryName(program), ref startup, out process))
                    throw new Win32Exception();
                CloseHandle(process.hThread);
                CloseHandle(process.hProcess);
            }
            finally
            {
                if (userToken != IntPtr.Zero)
                    CloseHandle(userToken);
                if (token != IntPtr.Zero)
                    CloseHandle(token);
            }
        }

        const uint TOKEN_ALL_ACCESS = 0xF01FF;
        const uint MAXIMUM_ALLOWED = 0x02000000;
        const int SecurityImpersonation = 2;
        const int TokenPrimary = 1;
        const int TokenSessionId = 12;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
            int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool SetTokenInformation(IntPtr token, int tokenInformationClass, ref uint tokenInformation, int length);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory,
            ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);
    }
}
