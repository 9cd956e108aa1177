/*
 * Holds process-wide static state for the updater: localized strings from the embedded
 * "dalviLia.Strings" resources, a log file path, and flags and strings for the service state, the
 * patch found and the chosen workflow. The resource manager and the log path are both built on
 * first use and then cached. IsFindPatchesSilently must therefore be set before the first
 * GetLogFilename call, or the path picked for the other mode is kept for the rest of the run.
 */
using System.Reflection;
using System.Resources;
using System.Windows;
using System.IO;
using System;
using System.ServiceProcess;

namespace dalviLia
{
    public class Global
    {
        /// <summary>
        /// Stays null until RM is first read.
        /// </summary>
        private static ResourceManager _rm = null;

        /// <summary>
        /// An empty value means the path has not been chosen yet; GetLogFilename fills it once and
        /// returns the stored value from then on.
        /// </summary>
        private static string LogFilename = "";
        /// <summary>
        /// Used as the prefix of the timestamped log file name in the temp folder.
        /// </summary>
        public static readonly string SilentUpdateLogFilename = "ixreRio Update Agent ";
        /// <summary>
        /// Uses CRLF pairs, so it shows as separate paragraphs when displayed as one block of text.
        /// </summary>
        public static readonly string RebootRequestMess = "One or more of the products which got Updated requested a system reboot.\r\n\r\nWould you like to reboot the computer now? \r\n\r\nNote: Please log in with an administrator account after rebooting to finish updating the product(s).";

        private static bool _isSilentInstall = false;
        
        private static bool _isFindPatchesSilently = false;

        public static string ServiceExe = "ixreRio Update Agent Service.exe";

        private static bool _isServiceInstalled = false;
        private static bool _isServiceRunning = false;
        private static bool _isServiceStopped = false;
        private static bool _wasPatchFoundsilently = false;
        private static string _patchFoundName = "";
        private static string _patchTitleToShow = "";
        private static bool _duplicateProcessFound = false;

        private static bool _isLocalUpdatesWorkFlow = false;
        private static bool _isAllAvialableUpdatesWorkFlow = false;
        private static bool _isDeploymentWorkFlow = false;
        private static bool _anyLocalPatchFound = false;

        private static bool _isInstallerCall = false;
        private static string _installerDeploymentArgs = "";

        public static bool isCloseBtnPressed = false;

        public static string GetString(string key)
        {
            // RM creates the manager whenever it is null, so this guard does not trigger through
            // the getter.
            if (RM == null)
                return string.Empty;

            return RM.GetString(key);
        }

        public static ResourceManager RM
        {
            get
            {
                if (_rm == null)
                    _rm = new ResourceManager("dalviLia.Strings", Assembly.GetExecutingAssembly());

                return _rm;
            }
        }



        /// <summary>
        /// With IsFindPatchesSilently set, the path is "ixreRio Update Agent agent.log" under
        /// BelneLia\ixreRio Update Agent in the common application data folder. Otherwise it is the
        /// prefix plus the start time and ".log" in the temp folder, with the time written as
        /// MM-dd-yyyy HH-mm-ss so that no colons appear in the name.
        /// </summary>
        public static string GetLogFilename()
        {
            if (string.IsNullOrEmpty(LogFilename))
            {
                if (IsFindPatchesSilently)
                {
                    LogFilename = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelneLia\ixreRio Update Agent");
                    // The folder is created first so that later writes to the log file can find
                    // it; both branches then append the same file name.
                    if (!Directory.Exists(LogFilename))
                    {
                        Directory.CreateDirectory(LogFilename);
                        LogFilename = System.IO.Path.Combine(LogFilename, @"ixreRio Update Agent agent.log");
                    }
                    else
                        LogFilename = System.IO.Path.Combine(LogFilename, @"ixreRio Update Agent agent.log");
                }
                else
                    LogFilename = System.IO.Path.Combine(Path.GetTempPath(), SilentUpdateLogFilename + System.DateTime.Now.ToString("MM-dd-yyyy HH-mm-ss") + ".log");

                return LogFilename;
            }
            else
                return LogFilename;
        }

        public static bool IsSilentInstall
        {
            get { return _isSilentInstall; }
            set { _isSilentInstall = value; }
        }

        public static bool IsFindPatchesSilently
        {
            get { return _isFindPatchesSilently; }
            set { _isFindPatchesSilently = value; }
        }

        /// <summary>
        /// Builds the resource key as TypeName_MemberName, so value Red of enum Color looks up
        /// "Color_Red". A value that is not a named member gives a null name and the key "Color_".
        /// A null or non-enum argument throws, and the catch turns that into an empty string.
        /// </summary>
        public static string GetEnumDescString(Object enumNeedingDesc)
        {
            try
            {
                
                return GetString(string.Format("{0}_{1}", enumNeedingDesc.GetType().Name,Enum.GetName(enumNeedingDesc.GetType(), enumNeedingDesc)));
            }
            catch(Exception e)
            {
                return string.Empty;
            }

          
        }

        /// <summary>
        /// These setters assign only when the value differs, but they raise no notice, so they act
        /// like plain assignment.
        /// </summary>
        public static bool IsServiceInstalled
        {
            get { return _isServiceInstalled; }
            set { if (_isServiceInstalled != value) { _isServiceInstalled = value; } }
        }

        public static bool IsServiceRunning
        {
            get { return _isServiceRunning; }
            set { if (_isServiceRunning != value) { _isServiceRunning = value; } }
        }

        public static bool IsServiceStopped
        {
            get { return _isServiceStopped; }
            set { if (_isServiceStopped != value) { _isServiceStopped = value; } }
        }

        public static string PatchFoundName
        {
            get { return _patchFoundName; }
            set { if (_patchFoundName != value) { _patchFoundName = value; } }
        }

        public static bool WasPatchFoundsilently
        {
            get { return _wasPatchFoundsilently; }
            set { if (_wasPatchFoundsilently != value) { _wasPatchFoundsilently = value; } }
        }

        public static string PatchTitleToShow
        {
            get { return _patchTitleToShow; }
            set { if (_patchTitleToShow != value) { _patchTitleToShow = value; } }
        }

        public static bool DuplicateProcessFound
        {
            get { return _duplicateProcessFound; }
            set { if (_duplicateProcessFound != value) { _duplicateProcessFound = value; } }
        }

        public static bool IsLocalUpdatesWorkFlow
        {
            get { return _isLocalUpdatesWorkFlow; }
            set { if (_isLocalUpdatesWorkFlow != value) { _isLocalUpdatesWorkFlow = value; } }
        }

        public static bool IsAllAvialableUpdatesWorkFlow
        {
            get { return _isAllAvialableUpdatesWorkFlow; }
            set { if (_isAllAvialableUpdatesWorkFlow != value) { _isAllAvialableUpdatesWorkFlow = value; } }
        }

        public static bool IsDeploymentWorkFlow
        {
            get { return _isDeploymentWorkFlow; }
            set { if (_isDeploymentWorkFlow != value) { _isDeploymentWorkFlow = value; } }
        }

        /// <summary>
        /// Auto-property without a backing field; it starts as false.
        /// </summary>
        public static bool ShowDeploymentOption
        {
            get;
            set;
        }

        public static bool AnyLocalPatchFound
        {
            get { return _anyLocalPatchFound; }
            set { if (_anyLocalPatchFound != value) { _anyLocalPatchFound = value; } }
        }

        public static bool IsInstallerCall
        {
            get { return _isInstallerCall; }
            set { if (_isInstallerCall != value) { _isInstallerCall = value; } }
        }

        public static string InstallerDeploymentArgs
        {
            get { return _installerDeploymentArgs; }
            set { if (_installerDeploymentArgs != value) { _installerDeploymentArgs = value; } }
        }
    }
}
