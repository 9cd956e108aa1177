/*
 * Finds, downloads and installs patches for installed products. Most of the work runs on
 * BackgroundWorker threads, and their completion handlers reset view-model flags and the cursor.
 * Candidates come from two places: a SOAP update service queried once per product, and UpdateKit
 * XML files under a local folder. Each candidate is checked against versions read through msi.dll.
 * Every search adds entries to the shared _colPatches collection through the dispatcher. Download
 * and install then walk its selected entries: they fetch web packages, write a sidecar XML,
 * extract each package, run its InstallPatch.vbs with CScript and re-read the installed version to
 * judge success. StartSilentUpdate and FindPatchesFromWebSilently do similar work synchronously.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;

namespace dalviLia
{
    /// <summary>
    /// Keeps one BackgroundWorker per operation. The public methods check that worker's IsBusy
    /// before calling RunWorkerAsync, because a BackgroundWorker throws InvalidOperationException
    /// if it is started while it is still running.
    /// </summary>
    public class InstallHelper : IInstallHelper
    {
        /// <summary>
        /// Windows Installer enumeration. Every loop in this class calls it with index 0, 1, 2 and
        /// so on, incrementing after each call. While an entry exists at that index it writes the
        /// product code into the preallocated buffer and returns zero; any other return value ends
        /// the loop.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true)]
        static extern int MsiEnumProducts(int iProductIndex, StringBuilder lpProductBuf);

        /// <summary>
        /// Reads one named property of a product code into valueBuf; this class asks for
        /// VersionString and ProductName. len passes the buffer capacity in and is changed by the
        /// call, which is why each loop resets it before every call. The return code is not
        /// examined, so a failed read leaves the buffer empty, and an empty version later makes new
        /// Version(...) throw.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        static extern int MsiGetProductInfo(string product, string property,
                    [Out] StringBuilder valueBuf, ref int len);

        //bgw to install patches
        BackgroundWorker InstallPatchesbw = new BackgroundWorker();

        /// <summary>
        /// The patch list shared by every search and by download and install. It is exposed as
        /// ColCurIxreRioPatches, whose setter can swap the instance. Worker threads add and remove
        /// entries through Application.Current.Dispatcher.Invoke. The IsSelected flag on each entry
        /// decides what the interactive download and install process.
        /// </summary>
        private ObservableCollection<IxreRioPatch> _colPatches = new ObservableCollection<IxreRioPatch>();
        /// <summary>
        /// Every operation reports progress and errors here; most catch blocks in this class only
        /// log and carry on or return.
        /// </summary>
        private readonly ILogWriter _logWriter = new LogWriter();

        //backgroundworkers to find patches
        BackgroundWorker FindPatchesFromWebBgw = new BackgroundWorker();
        /// <summary>
        /// Scans local XML sidecars for patches that fit installed products; it is started by
        /// FindPatchesInCurrentDir.
        /// </summary>
        BackgroundWorker FindLocalPatchesBgw = new BackgroundWorker();

        //bgw to Validate User Credentials
        BackgroundWorker ValidateUserCredentialsBgw = new BackgroundWorker();

        //bgw to download patches
        BackgroundWorker DownloadPatchesFromWebBgw = new BackgroundWorker();

        /// <summary>
        /// Looks up patches for an explicit list of product codes and versions passed to
        /// FindDeploymentPatchesFromWeb, instead of the products enumerated on this machine.
        /// </summary>
        BackgroundWorker FindDeploymentPatchesFromWebBgw = new BackgroundWorker();
        /// <summary>
        /// Product list for the deployment search. FindDeploymentPatchesFromWeb writes it just
        /// before starting the worker, and the worker's DoWork reads it, drops the first four
        /// characters and parses colon-separated {code}version entries.
        /// </summary>
        string StringOfProducts = string.Empty;

        /// <summary>
        /// Only wires handlers; no work starts until one of the public Start or Find methods calls
        /// RunWorkerAsync. Each DoWork handler runs on a thread-pool thread. RunWorkerCompleted is
        /// raised back on the thread that started the worker when that thread has a synchronization
        /// context, which is what lets those handlers touch Mouse and CommandManager.
        /// </summary>
        public InstallHelper()
        {

            InstallPatchesbw.DoWork += InstallPatchesbw_DoWork;
            InstallPatchesbw.RunWorkerCompleted += InstallPatchesbw_RunWorkerCompleted;


            FindPatchesFromWebBgw.DoWork += FindPatchesFromWebBgw_DoWork;
            FindPatchesFromWebBgw.RunWorkerCompleted += FindPatchesFromWebBgw_RunWorkerCompleted;


            FindLocalPatchesBgw.DoWork += FindLocalPatchesBgw_DoWork;
            FindLocalPatchesBgw.RunWorkerCompleted += FindLocalPatchesBgw_RunWorkerCompleted;


            ValidateUserCredentialsBgw.DoWork += ValidateUserCredentialsBgw_DoWork;
            ValidateUserCredentialsBgw.RunWorkerCompleted += ValidateUserCredentialsBgw_RunWorkerCompleted;


            DownloadPatchesFromWebBgw.DoWork += DownloadPatchesFromWebBgw_DoWork;
            DownloadPatchesFromWebBgw.RunWorkerCompleted += DownloadPatchesFromWebBgw_RunWorkerCompleted;

            FindDeploymentPatchesFromWebBgw.DoWork += FindDeploymentPatchesFromWebBgw_DoWork;

            FindDeploymentPatchesFromWebBgw.RunWorkerCompleted += FindDeploymentPatchesFromWebBgw_RunWorkerCompleted;
        }

        /// <summary>
        /// Raised during installation after a patch's CurrentUpdateState changes, so listeners can
        /// refresh progress. It is raised from the install worker thread, not from the UI thread.
        /// </summary>
        public event EventHandler StatusChanged;

        #region Handlers of RunWorkerCompleted events in BGWs
        /// <summary>
        /// Runs after InstallPatchesbw_DoWork returns by any path, including its early returns for
        /// low disk space or a read-only folder, so the busy flags set in StartInstallingUpdates
        /// are cleared every time. e.Error is not read, because DoWork catches its own exceptions
        /// and only logs them.
        /// </summary>
        public void InstallPatchesbw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //notify that patches are installed now
            ((App)Application.Current).VM.IsInstallingPatchesNow = false;
            ((App)Application.Current).VM.IsParentCheckBoxEnable = true;

            // Force requery on the CanExecute, which disables the buttons
            CommandManager.InvalidateRequerySuggested();

            // IsDownloadOnly only changes the status text here; the install worker itself does not
            // branch on it.
            if (((App)Application.Current).VM.IsDownloadOnly)
            {
                //notify that patches are downloaded now
                ((App)Application.Current).VM.DownloadlblMsg = "Updates Downloaded";
            }

            // StartInstallingUpdates set OverrideCursor to Wait, and an override takes precedence
            // over SetCursor, so it must be cleared first for the arrow to show.
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Processes every selected entry of _colPatches in list order. Web entries are downloaded
        /// under PatchLocalDir, or PatchesDestination when that is null, and get a sidecar XML;
        /// local entries use PatchPath. Any file that then exists is extracted, installed and
        /// verified against the Windows Installer version. A failed download skips only that patch.
        /// A read-only folder, a failed per-patch disk check or any exception ends the whole run,
        /// and exceptions are only logged.
        /// </summary>
        private void InstallPatchesbw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                IxreRioPatch curPatch = null;
                string patchFile = "";
                string patchFilePath = "";
                // Path.GetTempPath ends with a separator, so plain concatenation yields a folder
                // directly under the temp directory. Each patch extracts into a subfolder of it
                // named after cPName. The whole folder is deleted only when the loop finishes
                // without returning early or throwing.
                string tempExtractPath = Path.GetTempPath() + "TempUpdateAgent";
                string patchDirectory = ((App)Application.Current).PatchLocalDir;

                StringBuilder sbProduct = null;
                StringBuilder sbCurVersion = null;
                string productRootFolder = ((App)Application.Current).VM._currentDriveFromAspenRoots;
                Version curVersionAspen = null;
                //check if all patches were installed
                int nPatches = 0;
                // Total FileSize of the selected entries, in bytes. It is compared with the cached
                // view-model disk figure before anything is downloaded.
                long sizeOfPatches = 0;
                // Drive prefix for the messages: the first two characters of the product root, for
                // example "C:" from "C:\Program Files". A root shorter than two characters throws
                // here, and the outer catch ends the run.
                string fixDiskname = productRootFolder.Substring(0, 2);
                String strPatchDestination = "";

                bool IsPatchVerboseLogging = ((App)Application.Current).VM.IsPachVerboseLoggingEnable;

                ((App)Application.Current).VM.CancelButtonText = "Finish";

                //##########################
                //check if disk have enough space to performe the install
                for (int i = 0; i < _colPatches.Count; i++)
                {
                    if (_colPatches[i].IsSelected)
                    {
                        sizeOfPatches += _colPatches[i].FileSize;
                    }
                }

                // _currentDiskSpace comes from the view model and is not refreshed here; the
                // per-patch check further down queries GetDiskFreeSpace again.
                long currDiskSpace = ((App)Application.Current).VM._currentDiskSpace;

                //disk space -1 it means the disk have unlimite space
                if (currDiskSpace != -1)
                {
                    // An equal size also fails the check. Example: selected patches of 100, 150
                    // and 50 MB sum to 314572800 bytes. With exactly that much free space, the run
                    // stops and the message asks for 300 MB. The MB figure uses integer division,
                    // so 1.9 MB would show as 1.
                    if (sizeOfPatches >= currDiskSpace)
                    {
                        long totalSizeNeededMB = (sizeOfPatches / 1024) / 1024;
                        MessageBox.Show("Drive '" + fixDiskname.ToUpper() + "' does not have enough free space available to continue with all the selected patches. \n" +
                                  "The installer needs a minimum of " + totalSizeNeededMB.ToString() + " MB to process the patches. \n\n" +
                                  "The installer cannot continue."
                                  , "ixreRio Update Agent", MessageBoxButton.OK, MessageBoxImage.Hand);
                        // do not exit, so they can press the cancel button
                        return;
                    }
                }

                // PatchLocalDir is used when set; otherwise the user-chosen PatchesDestination is
                // used. Both the read-only check and the download target use the result.
                if (patchDirectory == null)
                {
                    patchDirectory = ((App)Application.Current).VM.PatchesDestination;
                }

                // The count is taken once and entries are read by index, so the collection must
                // stay unchanged while this loop runs.
                int totalOfPatches = _colPatches.Count();
                for (int nPatch = 0; nPatch < totalOfPatches; nPatch++)
                {
                    if (_colPatches[nPatch].IsSelected)
                    {
                        // nShowPatch is one-based for the log, so index 2 of 5 logs as "3 of 5".
                        // The denominator counts all entries, selected or not.
                        int nShowPatch = nPatch + 1;
                        _logWriter.WriteToLog(Global.GetString("ProcessingPatch") + nShowPatch + " of " + totalOfPatches);
                        curPatch = _colPatches[nPatch];

                        ((App)Application.Current).VM.DownloadlblMsg = "Processing Patch " + curPatch.cPName;

                        string tempEXEpatchFullPath = string.Empty;

                        //always download the file from the web
                        //make sure that the directory for the patches is there
                        if (curPatch.IsPatchFromWeb)
                        {
                            // Checked for each web patch, before the Patches folder is created. A
                            // read-only destination returns from DoWork, which skips the remaining
                            // patches, the final Done message and the temp cleanup;
                            // RunWorkerCompleted still resets the UI.
                            if (((App)Application.Current).VM.checkReadOnlyDir(patchDirectory))
                            {
                                _logWriter.WriteToLog(Global.GetString("ReadOnlyError") + Environment.NewLine + "Current directory: " + Environment.NewLine + "'" + patchDirectory + "'");
                                return;
                            }

                            // Downloads land in a Patches subfolder here, while
                            // DownloadPatchesFromWebBgw_DoWork writes straight into the patch
                            // directory. The local scans search all subdirectories, so both
                            // layouts are found later.
                            strPatchDestination = System.IO.Path.Combine(patchDirectory, "Patches");
                            if (!Directory.Exists(strPatchDestination))
                                Directory.CreateDirectory(strPatchDestination);

                            curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.Downloading;
                            ((App)Application.Current).VM.DownloadlblMsg = "Downloading " + curPatch.cPName;

                            string downloadURL = curPatch.DownloadUrl;

                            //create patch dir
                            //used to keep the patch - even after install
                            string patchFolder = System.IO.Path.Combine(strPatchDestination, curPatch.PatchName);
                            if (!Directory.Exists(patchFolder))
                                Directory.CreateDirectory(patchFolder);

                            //create final path
                            tempEXEpatchFullPath = System.IO.Path.Combine(patchFolder, curPatch.cPEXE);

                            // Streams the response to disk block by block instead of buffering the
                            // whole package in memory. FileMode.Create overwrites an earlier
                            // download with the same name.
                            using (WebClient client = new WebClient())
                            {
                                try
                                {
                                    using (Stream downloadStream = client.OpenRead(new Uri(downloadURL)))
                                    {
                                        using (Stream patchFileStream = new FileStream(tempEXEpatchFullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                                        {
                                            int count = 0;
                                            byte[] buffer = new byte[1024];
                                            // Read returns zero only at the end of the stream.
                                            // Each pass writes exactly the count that was read,
                                            // because the last block is usually shorter than the
                                            // buffer.
                                            while ((count = downloadStream.Read(buffer, 0, buffer.Length)) > 0)
                                            {
                                                patchFileStream.Write(buffer, 0, count);
                                            }
                                            patchFileStream.Close();
                                        }
                                        downloadStream.Close();
                                    }
                                }
                                catch (Exception err)
                                {
                                    ((App)Application.Current).VM.AnyPatchUpdateFailed = true;
                                    // continue moves on to the next selected patch. A partly
                                    // written file may remain at tempEXEpatchFullPath, and no XML
                                    // is written for it.
                                    curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.DownloadFailed;
                                    _logWriter.WriteToLog("Error Downloading Patch: " + curPatch.cPName + Environment.NewLine + "Error Msg: " + err.Message.ToString());
                                    continue;
                                }
                                curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.DownloadedOk;
                            }

                            //download and create the XML
                            CreatePatchXML(curPatch, tempEXEpatchFullPath);
                        }
                        else
                        {
                            // Local entries come from a sidecar scan, which set PatchPath to the
                            // XML's folder combined with CPEXE.
                            tempEXEpatchFullPath = curPatch.PatchPath;
                        }

                        // A missing file, for example a local entry whose package was moved, is
                        // skipped with no log line and no state change.
                        if (System.IO.File.Exists(tempEXEpatchFullPath))
                        {

                            patchFilePath = tempEXEpatchFullPath;
                            patchFile = curPatch.cPName;


                            long freeDiskSpace = ((App)Application.Current).VM.GetDiskFreeSpace(productRootFolder);
                            // Twice the package size must be free. Example: a 200 MB patch
                            // (209715200 bytes) needs more than 419430400 bytes free, and an
                            // exactly equal amount also fails.
                            long freeSpaceNeeded = curPatch.FileSize * 2;
                            //write debug log 
                            _logWriter.WriteToLog("Checking disk space");
                            _logWriter.WriteToLog("Disk space available: " + freeDiskSpace);
                            _logWriter.WriteToLog("Disk space needed for patch: " + freeSpaceNeeded);
                            // if  the disk is full - abort the patch install
                            if (currDiskSpace != -1)
                            {
                                // The check is skipped when the cached view-model figure is -1,
                                // even though it compares against the freshly queried
                                // freeDiskSpace. Returning here ends the whole run, not just this
                                // patch.
                                if (freeSpaceNeeded >= freeDiskSpace)
                                {
                                    MessageBox.Show("Disk is out of space. \n" +
                                        "There is not enough space on '" + fixDiskname + "' to extract the patch: " + patchFile + "\n\n" +
                                    "The install cannot proceed.", patchFile, MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return;
                                }
                            }

                            //granted, check installed version first as a last check
                            //also get count of succesfull install                            
                            //check total of patches installed
                            sbProduct = new StringBuilder(39);
                            // Records the installed version before installing; it is used only in
                            // the success log line. The loop walks every installed product and
                            // keeps the version of the last one whose code equals productCode
                            // exactly, case included. If nothing matches, curVersionAspen keeps
                            // its value from an earlier patch or stays null.
                            int iProduct = 0;
                            while (MsiEnumProducts(iProduct++, sbProduct) == 0)
                            {
                                // The capacity is reset on every pass because MsiGetProductInfo
                                // overwrites versionLength.
                                int versionLength = 11512;
                                sbCurVersion = new StringBuilder(versionLength);

                                MsiGetProductInfo(sbProduct.ToString(), "VersionString", sbCurVersion, ref versionLength);
                                if (sbProduct.ToString().Equals(curPatch.productCode))
                                {
                                    //has product, get current version
                                    curVersionAspen = new Version(sbCurVersion.ToString());
                                }
                            }

                            //extract info from exe						


                            //create temp sub folder to extract it
                            ProcessStartInfo startInfoEXE = new ProcessStartInfo("cmd.exe");
                            // Setting FileName replaces the cmd.exe passed to the constructor, so
                            // the downloaded or local package itself is the process that starts.
                            startInfoEXE.FileName = patchFilePath;

                            // The extraction folder is named after cPName, the trimmed display
                            // name. CreateDirectory does nothing when the folder already exists,
                            // so files left by an interrupted earlier run are not removed first.
                            string patchSubFolderTemp = System.IO.Path.Combine(tempExtractPath, patchFile);
                            Directory.CreateDirectory(patchSubFolderTemp);

                            // The package receives the target folder among its switches. The
                            // script path built below expects InstallPatch.vbs to sit directly in
                            // that folder after extraction.
                            startInfoEXE.Arguments = " -s -f \"" + patchSubFolderTemp + "\" -e";
                            Process
                                exeProcess = new Process { StartInfo = startInfoEXE };
                            exeProcess.Start();

                            //write into the log
                            curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.Processing;
                            // Listeners see the Processing state while extraction is still
                            // running.
                            StatusChanged(this, new EventArgs());
                            _logWriter.WriteToLog(Global.GetString("ExtractingPatch") + curPatch.cPName);
                            ((App)Application.Current).VM.DownloadlblMsg = "Extracting Patch " + curPatch.cPName;
                            // Blocks this worker thread until extraction ends. The exit code is
                            // not examined, and the install below runs regardless.
                            exeProcess.WaitForExit();
                            exeProcess.Dispose();
                            _logWriter.WriteToLog(Global.GetString("DoneExtractingPatch"));

                            //start cmd line to install patch
                            string installArguments;

                            // install patch using RBA UILevel=2 REBOOT=ReallySuppress
                            if (IsPatchVerboseLogging)
                            {
                                // Verbose logging only appends -VL. Both variants run the
                                // extracted InstallPatch.vbs with the installpatch command and the
                                // same UILevel and REBOOT properties; //NoLogo is a CScript host
                                // option, not a script argument.
                                installArguments = " //NoLogo \"" + patchSubFolderTemp + "\\InstallPatch.vbs\" installpatch UILevel=2 REBOOT=ReallySuppress -VL";
                            }
                            else
                            {
                                installArguments = " //NoLogo \"" + patchSubFolderTemp + "\\InstallPatch.vbs\" installpatch UILevel=2 REBOOT=ReallySuppress";
                            }

                            ProcessStartInfo startInfoScript = new ProcessStartInfo();
                            startInfoScript.FileName = "CScript.exe";
                            startInfoScript.Arguments = installArguments;

                            //hide the windows behind
                            startInfoScript.UseShellExecute = false;
                            // CreateNoWindow only takes effect when UseShellExecute is false, as
                            // set just above. Output is not redirected here, unlike in
                            // StartSilentUpdate.
                            startInfoScript.CreateNoWindow = true;
                            startInfoScript.WindowStyle = ProcessWindowStyle.Hidden;

                            Process
                                scriptProcess = new Process { StartInfo = startInfoScript };
                            _logWriter.WriteToLog(Global.GetString("InstallingPatch"));
                            ((App)Application.Current).VM.DownloadlblMsg = "Installing Patch " + curPatch.cPName;
                            scriptProcess.Start();
                            curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.Installing;
                            StatusChanged(this, new EventArgs());
                            // Waits for the script to finish. Its exit code is ignored, because
                            // success is judged by the Windows Installer version check that
                            // follows.
                            scriptProcess.WaitForExit();
                            scriptProcess.Dispose();
                            _logWriter.WriteToLog(Global.GetString("DoneInstallingPatch"));

                            ((App)Application.Current).VM.DownloadlblMsg = "Done installing Patch.";
                            //then - double check if it was install (regardless of 0 code)
                            //also get count of succesfull install

                            //check total of patches installed
                            StringBuilder sbProduct2 = new StringBuilder(39);
                            int iProduct2 = 0;
                            // Second enumeration after the install. Only a product whose code
                            // equals productCode is judged. If that product is not listed at all,
                            // the patch keeps the Installing state and is counted neither as
                            // installed nor as failed.
                            while (MsiEnumProducts(iProduct2++, sbProduct2) == 0)
                            {
                                int versionLength = 11512;
                                sbCurVersion = new StringBuilder(versionLength);

                                MsiGetProductInfo(sbProduct2.ToString(), "VersionString", sbCurVersion, ref versionLength);
                                if (sbProduct2.ToString().Equals(curPatch.productCode))
                                {
                                    //has product, get current version
                                    string curVersionProductInstalled = sbCurVersion.ToString();
                                    curPatch.FinalVersion.ToString();

                                    //check the state of the product to see if it is installed or not
                                    Version curVersion = new Version(sbCurVersion.ToString());
                                    Version desirVersion = new Version(curPatch.FinalVersion.ToString());

                                    if (curVersion >= desirVersion)
                                    {
                                        curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.InstallOk;
                                        StatusChanged(this, new EventArgs());
                                        _logWriter.WriteToLog(Global.GetString("PatchInstalledSuccessfully"));
                                        // curVersionAspen is the version found before the install;
                                        // if no product matched then, it is null and logs as empty
                                        // text.
                                        _logWriter.WriteToLog(Global.GetString("VersionFound") + curVersionAspen + " " + Global.GetString("VersionUpgradedTo") + curVersionProductInstalled);
                                        nPatches++;
                                    }
                                    else
                                    {
                                        // A failure sets AnyPatchUpdateFailed for the whole run,
                                        // but the loop continues with the next selected patch.
                                        curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.InstallFailed;
                                        ((App)Application.Current).VM.AnyPatchUpdateFailed = true;
                                        StatusChanged(this, new EventArgs());

                                        _logWriter.WriteToLog("*************************");
                                        _logWriter.WriteToLog(Global.GetString("PatchInstallFailed") + patchFile.ToString());
                                        _logWriter.WriteToLog(Global.GetString("TempFolder") + patchFile.ToString());
                                        _logWriter.WriteToLog("*************************");
                                    }
                                }
                            }

                            //update the the progress bar to be done
                            if (StatusChanged != null)
                            {
                                StatusChanged(this, new EventArgs());
                            }
                        }
                    }
                }

                // nPatches counts only patches that passed the version check; failed downloads and
                // missing files do not add to it.
                _logWriter.WriteToLog(Global.GetString("TotalPatchInstalledSuccessfully") + nPatches);

                ((App)Application.Current).VM.CancelButtonText = "Finish";
                ((App)Application.Current).VM.DownloadlblMsg = "Done.";


                // Deletes all extracted content recursively. This runs only when the loop
                // completes, so early returns leave the folder in place for the next run.
                if (Directory.Exists(tempExtractPath))
                {
                    Directory.Delete(tempExtractPath, true);
                }
            }
            catch (Exception err)
            {
                //show error in teh log window and output box
                _logWriter.WriteToLog("Error: " + err.Message);
                ((App)Application.Current).VM.DownloadlblMsg = "";
            }
        }



        /// <summary>
        /// Clears the installing and downloading flags set in FindUpdatesFromWeb and requeries
        /// commands so their buttons re-evaluate CanExecute. When the list is not empty,
        /// AllIxreRioUpdatesSelected is set to true; it is read back and set again if it does not
        /// read true.
        /// </summary>
        public void FindPatchesFromWebBgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((App)Application.Current).VM.DownloadlblMsg = "";
            ((App)Application.Current).VM.IsDownLoadingPatchesNow = false;
            ((App)Application.Current).VM.IsInstallingPatchesNow = false;
            ((App)Application.Current).VM.IsParentCheckBoxEnable = true;

            // Force requery on the CanExecute, which disables the buttons
            CommandManager.InvalidateRequerySuggested();

            // The search sets WasPatchFoundsilently when it added or replaced at least one entry.
            // Here it only clears the status text, which the count check below may then replace.
            if (Global.WasPatchFoundsilently)
            {
                ((App)Application.Current).VM.DownloadlblMsg = "";
            }

            // The count includes entries from earlier searches, because DoWork never clears the
            // collection. An empty list after the search shows the no-updates text.
            if (this.ColCurIxreRioPatches.Count <= 0)
            {
                ((App)Application.Current).VM.DownloadlblMsg = "No updates were found.";
            }
            else
            {
                ((App)Application.Current).VM.AllIxreRioUpdatesSelected = true;
                if (((App)Application.Current).VM.AllIxreRioUpdatesSelected != true)
                    ((App)Application.Current).VM.AllIxreRioUpdatesSelected = true;
            }
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Queries the update service once per product from ColAspenProducts, keyed by
        /// InstalledProductCode and ProductVersion. A response is used only when GetUpdatesResult
        /// converts to zero and a Title is present. Its fields become a candidate, which is added
        /// when its Version is newer than the product's. If an entry for the same product code
        /// already exists (compared ignoring case), the candidate replaces it only when it is newer
        /// than that entry. Parse errors skip one product; anything else thrown ends the search.
        /// </summary>
        private void FindPatchesFromWebBgw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Global.WasPatchFoundsilently = false;
                //find patch
                foreach (ixreRioproduct currProduct in ColAspenProducts)
                {
                    //update status bar
                    ((App)Application.Current).VM.DownloadlblMsg = "Searching for patch for " + currProduct.AspenTitle;

                    // GetPatchFromWeb returns an empty string when the response fails;
                    // XDocument.Parse rejects that, so the catch below logs and moves to the next
                    // product. Failures while sending the request are not caught inside
                    // GetPatchFromWeb and end the whole search through the outer catch.
                    string xmlDoc = GetPatchFromWeb(currProduct.InstalledProductCode, currProduct.ProductVersion);
                    XDocument xmlParsed = null;
                    string updatesResult = string.Empty;
                    try
                    {
                        xmlParsed = XDocument.Parse(xmlDoc);


                        // Matches on the end of the full expanded name, such as
                        // {namespace}GetUpdatesResult, so any namespace is accepted. The first
                        // such element in document order is used, and the result stays null when
                        // there is none.
                        updatesResult = xmlParsed.Root.Descendants().Where(s =>
                        s.Name.ToString().EndsWith("GetUpdatesResult"))
                           .Select(s => s.Value)
                           .FirstOrDefault();
                    }
                    catch (Exception ex)
                    {
                        _logWriter.WriteToLog("Error: " + ex.Message);
                        continue;
                    }

                    // Convert.ToInt32(null) returns 0, so a response without GetUpdatesResult
                    // passes as success. A non-numeric value throws and ends the whole search
                    // through the outer catch.
                    if (Convert.ToInt32(updatesResult) != 0)
                    {
                        _logWriter.WriteToLog("Error: Unable To Read Update Info From Web.");
                    }
                    else
                    {
                        string patchName = null;
                        // The last element whose name ends in Title is used, so names such as
                        // SubTitle also match. The fields below instead take the last element with
                        // exactly their local name.
                        patchName = xmlParsed.Root.Descendants().Where(s =>
                        s.Name.ToString().EndsWith("Title"))
                           .Select(s => s.Value)
                           .LastOrDefault();


                        if (!string.IsNullOrEmpty(patchName))
                        {
                            //get patch info
                            IxreRioPatch patchesFromWeb = new IxreRioPatch();


                            patchesFromWeb.productName = currProduct.AspenTitle;

                            // Each value is the last matching element in document order, or null
                            // when there is none. A missing Version makes new Version(null) throw
                            // further down, which ends the search.
                            patchesFromWeb.FinalVersion = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "Version")
                                .Select(s => s.Value)
                                .LastOrDefault();

                            patchesFromWeb.DownloadUrl = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "PackageURL")
                                .Select(s => s.Value)
                                .LastOrDefault();

                            // Convert.ToInt64 turns a missing PackageSize into 0 and throws
                            // FormatException for non-numeric text, which ends the search.
                            patchesFromWeb.FileSize = Convert.ToInt64(xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "PackageSize")
                                .Select(s => s.Value)
                                .LastOrDefault());
                            //grab productCode from passed parameter
                            patchesFromWeb.productCode = currProduct.InstalledProductCode;

                            //grab minimum version from passed parameter
                            patchesFromWeb.MinimunVersion = currProduct.ProductVersion;


                            //get additional information about the patch
                            //version
                            patchesFromWeb.ixreRioVersionCP = xmlParsed.Root.Descendants().Where(s =>
                               s.Name.LocalName == "ixreRioVersion")
                               .Select(s => s.Value)
                               .LastOrDefault();

                            //log of changes from KBS
                            patchesFromWeb.PatchKBUrl = xmlParsed.Root.Descendants().Where(s =>
                               s.Name.LocalName == "PatchKBURL")
                               .Select(s => s.Value)
                               .LastOrDefault();


                            //process patch name
                            //get the patch file name from url
                            string patchurl = patchesFromWeb.DownloadUrl;
                            try
                            {
                                // Takes the text between "filename=" and "&sig=", dropping one
                                // character at each end. Example: in a?filename='P.exe'&sig=1,
                                // "filename=" starts at 2, so the start is 2+9+1=12. "&sig=" is at
                                // 18, so the length is 18-1-12=5, which gives P.exe.
                                int indexofinitialpatchname = patchurl.IndexOf("filename=") + "filename=".Length + 1;
                                int indexofendpatchname = patchurl.IndexOf("&sig=") - 1 - indexofinitialpatchname;
                                // Substring throws when the computed length is negative, which
                                // happens when "&sig=" is absent, or when the URL is null. The
                                // catch then names the file after the title plus .exe. A missing
                                // "filename=" alone gives a start of 9 and need not throw.
                                string extractedEXEname = patchurl.Substring(indexofinitialpatchname, indexofendpatchname);
                                patchesFromWeb.cPEXE = extractedEXEname;

                            }
                            catch (Exception error)
                            {
                                //avoid crash if name cannot be extracted from url
                                //fallback in order to avoid crash
                                patchesFromWeb.cPEXE = (patchName + ".exe");
                                _logWriter.WriteToLog("Error: " + error.Message);
                                _logWriter.WriteToLog("URL " + patchurl);
                            }


                            //split it in order to properly display the patch name in the application
                            string displayName = "";
                            // Trims the title for display: cut at the first " -", otherwise just
                            // after the first ")", otherwise keep it whole. For example, "Patch 3
                            // (x64) - Fixes" and "Patch 3 (x64) build" both become "Patch 3
                            // (x64)".
                            int nameEnd = patchName.IndexOf(" -");
                            if (nameEnd == -1)
                            {
                                nameEnd = patchName.IndexOf(")");
                                if (nameEnd != -1)
                                {
                                    nameEnd = nameEnd + 1;
                                    displayName = patchName.Substring(0, nameEnd);
                                }
                                else
                                {
                                    displayName = patchName;
                                }
                            }
                            else
                            {
                                displayName = patchName.Substring(0, nameEnd);
                            }
                            // A title that begins with " -" leaves an empty cut, so the full title
                            // is kept instead.
                            if (string.IsNullOrWhiteSpace(displayName))
                            {
                                displayName = patchName;
                            }
                            // PatchName and cPName get the same display text. PatchName later
                            // names the download folder and cPName the extraction folder.
                            patchesFromWeb.PatchName = displayName;
                            patchesFromWeb.cPName = displayName;

                            Version minVersion = new Version(currProduct.ProductVersion);

                            if (new Version(patchesFromWeb.FinalVersion) > minVersion)
                            {
                                // Product codes are compared ignoring case here, so the else
                                // branch always finds the existing entry for the same product.
                                if (!ColCurIxreRioPatches.Any(p => p.productCode.ToLower() == patchesFromWeb.productCode.ToLower()))
                                {
                                    // Invoke blocks this worker until the UI thread has added the
                                    // entry. The ObservableCollection therefore changes only on
                                    // the dispatcher thread, and the next product's Any sees the
                                    // addition.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // A new object is added instead of patchesFromWeb. It is
                                        // marked as a web patch in the DownloadAvailable state and
                                        // starts unselected.
                                        ColCurIxreRioPatches.Add(new IxreRioPatch
                                        {
                                            PatchName = patchesFromWeb.cPName,
                                            cPName = patchesFromWeb.cPName,
                                            productName = patchesFromWeb.productName,
                                            productCode = patchesFromWeb.productCode,
                                            ixreRioVersionCP = patchesFromWeb.ixreRioVersionCP,
                                            FinalVersion = patchesFromWeb.FinalVersion,
                                            MinimunVersion = currProduct.ProductVersion,
                                            cPEXE = patchesFromWeb.cPEXE,
                                            DownloadUrl = patchesFromWeb.DownloadUrl,
                                            FileSize = patchesFromWeb.FileSize,
                                            CurrentUpdateState = IxreRioPatch.UpdateState.DownloadAvailable,
                                            IsPatchFromWeb = true,
                                            IsSelected = false,
                                            PatchKBUrl = patchesFromWeb.PatchKBUrl
                                        });
                                    }));
                                    _logWriter.WriteToLog("New Patch Found: " + patchesFromWeb.cPName);
                                    ((App)Application.Current).VM.IsDownloadOnlyEnabled = true;

                                    // Tells the completion handler that this search added
                                    // something.
                                    Global.WasPatchFoundsilently = true;
                                }
                                else
                                {
                                    if (ColCurIxreRioPatches.Any(p => p.productCode.ToLower() == patchesFromWeb.productCode.ToLower()))
                                    {
                                        // Finds the position of the first entry with the same
                                        // product code. The loop breaks at that entry whether or
                                        // not the new version is newer, so indexToRemove is its
                                        // position and removeold says whether to replace it.
                                        // Example: with entries [A 1.0, B 2.0], a new B 2.1 gives
                                        // index 1 and removeold true.
                                        bool removeold = false;
                                        int indexToRemove = 0;
                                        foreach (IxreRioPatch item in ColCurIxreRioPatches)
                                        {
                                            if (string.Compare(item.productCode, patchesFromWeb.productCode, StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                Version listedVersion = new Version(item.FinalVersion);
                                                if (new Version(patchesFromWeb.FinalVersion) > listedVersion)
                                                {
                                                    removeold = true;
                                                    break;
                                                }
                                                break;
                                            }
                                            indexToRemove++;
                                        }

                                        if (removeold)
                                        {
                                            // Removal and addition are two separate dispatcher
                                            // calls, so the replacement goes to the end of the
                                            // list. For example, [B 2.0, A] becomes [A, B 2.1].
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                ColCurIxreRioPatches.RemoveAt(indexToRemove);
                                            }));

                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                ColCurIxreRioPatches.Add(new IxreRioPatch
                                                {
                                                    PatchName = patchesFromWeb.cPName,
                                                    cPName = patchesFromWeb.cPName,
                                                    productName = patchesFromWeb.productName,
                                                    productCode = patchesFromWeb.productCode,
                                                    ixreRioVersionCP = patchesFromWeb.ixreRioVersionCP,
                                                    FinalVersion = patchesFromWeb.FinalVersion,
                                                    MinimunVersion = currProduct.ProductVersion,
                                                    cPEXE = patchesFromWeb.cPEXE,
                                                    DownloadUrl = patchesFromWeb.DownloadUrl,
                                                    FileSize = patchesFromWeb.FileSize,
                                                    CurrentUpdateState = IxreRioPatch.UpdateState.DownloadAvailable,
                                                    IsPatchFromWeb = true,
                                                    IsSelected = false,
                                                    PatchKBUrl = patchesFromWeb.PatchKBUrl
                                                });
                                            }));

                                            ((App)Application.Current).VM.IsDownloadOnlyEnabled = true;
                                            Global.WasPatchFoundsilently = true;
                                            _logWriter.WriteToLog("New Patch Found: " + patchesFromWeb.cPName);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                ((App)Application.Current).VM.DownloadlblMsg = "";


            }
            catch (Exception errr)
            {
                // Logs the full exception text including the stack. RunWorkerCompleted still runs
                // afterwards and resets the UI.
                _logWriter.WriteToLog("error " + errr.ToString());
            }
        }



        /// <summary>
        /// Neither clears OverrideCursor nor resets busy flags; FindPatchesInCurrentDir sets
        /// neither and only calls SetCursor.
        /// </summary>
        public void FindLocalPatchesBgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (ColCurIxreRioPatches.Count <= 0)
            {
                ((App)Application.Current).VM.DownloadlblMsg = "";
            }
            else
            {
                ((App)Application.Current).VM.AllIxreRioUpdatesSelected = true;
                if (((App)Application.Current).VM.AllIxreRioUpdatesSelected != true)
                    ((App)Application.Current).VM.AllIxreRioUpdatesSelected = true;
            }
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Loads every *.xml file under PatchLocalDir, or under the running assembly's folder when
        /// that is null, including subfolders. Each file whose root element is UpdateKit describes
        /// one package beside it. The package is listed when an installed product with the same
        /// code has a version at or above MinimumVersion and below FinalVersion. An existing entry
        /// for that product is replaced only by a higher FinalVersion. A malformed file, a missing
        /// required attribute or a missing package throws and ends the whole scan.
        /// </summary>
        private void FindLocalPatchesBgw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                _logWriter.WriteToLog(Global.GetString("FindPatches"));
                //tag names
                string UpdateKitTag = "UpdateKit";
                string ApplicableVersionsTag = "ApplicableVersions";
                string cPNameTag = "CPName";
                string productNameTag = "ProductName";
                string productCodeTag = "ProductCode";
                string ixreRioVersionTag = "ixreRioVersion";
                string cPEXETag = "CPEXE";
                string minimumVersionTag = "MinimumVersion";
                string finalVersionTag = "FinalVersion";
                string patchKBUrlTag = "PatchKBUrl";

                // Same directory rule as StartSilentUpdate uses: PatchLocalDir when set, otherwise
                // the folder holding the running assembly.
                string xmlFilePath = ((App)Application.Current).PatchLocalDir;

                if (xmlFilePath == null)
                {
                    //application start path                    
                    xmlFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                if (!Directory.Exists(xmlFilePath))
                {
                    // A missing directory replaces the shared collection through the setter with a
                    // new empty one, dropping earlier entries, before returning.
                    this.ColCurIxreRioPatches = new ObservableCollection<IxreRioPatch>();
                    _logWriter.WriteToLog(Global.GetString("DirectoryNotFound") + xmlFilePath);
                    return;
                }

                _logWriter.WriteToLog("Working directory: " + xmlFilePath);
                // AllDirectories makes nested folders such as Patches\<PatchName> visible, so
                // sidecars written by CreatePatchXML are found.
                string[] xmlFiles = System.IO.Directory.GetFiles(xmlFilePath, "*.xml", System.IO.SearchOption.AllDirectories);

                //check if any file was found
                if (xmlFiles.Length != 0)
                {
                    StringBuilder sbProductName = null;
                    StringBuilder sbCurVersion = null;

                    foreach (string xmlFile in xmlFiles)
                    {
                        //load the xml from a file

                        XmlDocument updateKitXml = new XmlDocument();
                        // With XmlResolver set to null, the loader does not fetch external
                        // entities or DTDs that the file refers to.
                        updateKitXml.XmlResolver = null;
                        updateKitXml.Load(xmlFile);

                        string patchPath = Path.GetDirectoryName(xmlFile);

                        // SelectNodes with a bare name, run from the document node, returns only
                        // the root element, and only when it is named UpdateKit, so each file
                        // yields zero or one node. GetElementsByTagName instead gathers
                        // ApplicableVersions elements at any depth, and every one of them is
                        // applied to that node.
                        XmlNodeList xnList = updateKitXml.SelectNodes(UpdateKitTag);
                        XmlNodeList xnVersionsList = updateKitXml.GetElementsByTagName(ApplicableVersionsTag);

                        foreach (XmlNode node in xnList)
                        {
                            IxreRioPatch _patchInfo = new IxreRioPatch();


                            // GetNamedItem returns null for a missing attribute, so .Value throws
                            // and the outer catch ends the scan. Only PatchKBUrl below is
                            // optional.
                            _patchInfo.productName = node.Attributes.GetNamedItem(productNameTag).Value;
                            _patchInfo.cPName = node.Attributes.GetNamedItem(cPNameTag).Value;
                            _patchInfo.productCode = node.Attributes.GetNamedItem(productCodeTag).Value;
                            _patchInfo.ixreRioVersionCP = node.Attributes.GetNamedItem(ixreRioVersionTag).Value;
                            _patchInfo.cPEXE = node.Attributes.GetNamedItem(cPEXETag).Value;

                            //add path to patch
                            patchPath = Path.Combine(patchPath, _patchInfo.cPEXE);

                            // The package is expected beside its XML: for fix.xml with CPEXE
                            // fix.exe, the package path is fix.exe in the same folder.
                            _patchInfo.PatchPath = patchPath;

                            //copy size
                            System.IO.FileInfo fi = new System.IO.FileInfo(patchPath);
                            // FileInfo.Length throws FileNotFoundException when that package is
                            // missing, which ends the whole scan rather than skipping the file.
                            _patchInfo.FileSize = fi.Length;

                            //try to get PatchKBUrl if not set it to empty (just in order to avoid crash if the value does not exist)
                            try
                            {
                                // CreatePatchXML does not write this attribute, so sidecars
                                // written after a download reach the catch and get an empty URL.
                                _patchInfo.PatchKBUrl = node.Attributes.GetNamedItem(patchKBUrlTag).Value;
                            }
                            catch (Exception)
                            {
                                _patchInfo.PatchKBUrl = "";
                            }
                            //go deep
                            foreach (XmlNode nodeVersions in xnVersionsList)
                            {
                                // Each ApplicableVersions element overwrites MinimunVersion and
                                // FinalVersion on the same _patchInfo, then runs its own full
                                // enumeration of installed products.
                                _patchInfo.MinimunVersion = nodeVersions.Attributes.GetNamedItem(minimumVersionTag).Value;
                                _patchInfo.FinalVersion = nodeVersions.Attributes.GetNamedItem(finalVersionTag).Value;


                                string cMinimumVersion = _patchInfo.MinimunVersion;
                                string cFinalVersion = _patchInfo.FinalVersion;

                                StringBuilder sbProductCode = new StringBuilder(39);

                                int iProduct = 0;
                                // Walks every installed product, reading both ProductName and
                                // VersionString for each; only the version is used in the checks
                                // below.
                                while (MsiEnumProducts(iProduct++, sbProductCode) == 0)
                                {
                                    int length = 256 * 2;
                                    sbProductName = new StringBuilder(length);

                                    int versionLength = 11512;
                                    sbCurVersion = new StringBuilder(versionLength);

                                    MsiGetProductInfo(sbProductCode.ToString(), "ProductName", sbProductName, ref length);
                                    MsiGetProductInfo(sbProductCode.ToString(), "VersionString", sbCurVersion, ref versionLength);

                                    // Case-sensitive match against the XML's ProductCode, so a
                                    // code that differs only in casing is never listed.
                                    if (sbProductCode.ToString().Equals(_patchInfo.productCode))
                                    {
                                        // Range example: MinimumVersion 10.0, FinalVersion 10.2
                                        // and installed 10.1 qualifies. Installed 9.9 is below the
                                        // range, and installed 10.2 has already reached the
                                        // target. An installed version string that is empty or not
                                        // a version throws and ends the scan.
                                        Version regProductVersion = new Version(sbCurVersion.ToString());
                                        Version regFinalVersion = new Version(cFinalVersion.ToString());
                                        Version regMinimumVersion = new Version(cMinimumVersion.ToString());

                                        //check if it is in the running version range
                                        if (regProductVersion >= regMinimumVersion)
                                        {
                                            //check if finalversion is bigger than the installed version
                                            if (regFinalVersion > regProductVersion)
                                            {
                                                // This lookup compares codes case-sensitively, while
                                                // the replacement branch below ignores case. An
                                                // existing entry that differs only in casing is
                                                // therefore handled as a possible replacement.
                                                if (!ColCurIxreRioPatches.Any(p => p.productCode == _patchInfo.productCode))
                                                {
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        // Local entries carry PatchPath instead of
                                                        // DownloadUrl and don't set IsPatchFromWeb. They
                                                        // record the installed version as MinimunVersion
                                                        // rather than the XML minimum.
                                                        ColCurIxreRioPatches.Add(new IxreRioPatch
                                                        {
                                                            productName = _patchInfo.productName,
                                                            cPName = _patchInfo.cPName,
                                                            productCode = _patchInfo.productCode,
                                                            ixreRioVersionCP = _patchInfo.ixreRioVersionCP,
                                                            FinalVersion = _patchInfo.FinalVersion,
                                                            MinimunVersion = regProductVersion.ToString(),
                                                            cPEXE = _patchInfo.cPEXE,
                                                            FileSize = _patchInfo.FileSize,
                                                            PatchPath = _patchInfo.PatchPath,
                                                            IsSelected = false
                                                        });
                                                    }));

                                                    _logWriter.WriteToLog("New Patch Found: " + _patchInfo.cPName);

                                                    // Both the global flag and the view-model flag are
                                                    // raised. The view-model assignment is wrapped so
                                                    // that a failure there does not end the scan.
                                                    Global.AnyLocalPatchFound = true;
                                                    //this item is used in MainWindow to enable disable Download only
                                                    try
                                                    {
                                                        ((App)Application.Current).VM.AnyLocalPatchFound = true;
                                                    }
                                                    catch (System.Exception)
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    //update that patch? - there is diferent of the same patch?
                                                    if (ColCurIxreRioPatches.Any(p => p.productCode.ToLower() == _patchInfo.productCode.ToLower()))
                                                    {
                                                        // Same positional replacement as the web search: the
                                                        // first entry with an equal code (ignoring case) is
                                                        // removed, and the new one appended, only when its
                                                        // FinalVersion is higher.
                                                        bool removeold = false;
                                                        int indexToRemove = 0;
                                                        foreach (IxreRioPatch item in ColCurIxreRioPatches)
                                                        {
                                                            if (string.Compare(item.productCode, _patchInfo.productCode, StringComparison.InvariantCultureIgnoreCase) == 0)
                                                            {
                                                                Version listedVersion = new Version(item.FinalVersion);
                                                                if (new Version(_patchInfo.FinalVersion) > listedVersion)
                                                                {
                                                                    removeold = true;
                                                                    break;
                                                                }
                                                                break;
                                                            }
                                                            indexToRemove++;
                                                        }

                                                        if (removeold)
                                                        {

                                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                                            {
                                                                ColCurIxreRioPatches.RemoveAt(indexToRemove);
                                                            }));

                                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                                            {
                                                                ColCurIxreRioPatches.Add(new IxreRioPatch
                                                                {
                                                                    productName = _patchInfo.productName,
                                                                    cPName = _patchInfo.cPName,
                                                                    productCode = _patchInfo.productCode,
                                                                    ixreRioVersionCP = _patchInfo.ixreRioVersionCP,
                                                                    FinalVersion = _patchInfo.FinalVersion,
                                                                    MinimunVersion = regProductVersion.ToString(),
                                                                    cPEXE = _patchInfo.cPEXE,
                                                                    FileSize = _patchInfo.FileSize,
                                                                    PatchPath = _patchInfo.PatchPath,
                                                                    IsSelected = false
                                                                });
                                                            }));

                                                            Global.AnyLocalPatchFound = true;
                                                            //this item is used in MainWindow to enable disable Download only
                                                            try
                                                            {
                                                                ((App)Application.Current).VM.AnyLocalPatchFound = true;
                                                            }
                                                            catch (System.Exception)
                                                            {
                                                            }

                                                            _logWriter.WriteToLog("New Patch Found: " + _patchInfo.cPName);
                                                        }
                                                    }

                                                }

                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }

                // Reached only when the scan finishes; an error skips this line and logs the
                // exception instead.
                _logWriter.WriteToLog("Done " + Global.GetString("FindPatches"));
            }
            catch (Exception errr)
            {
                _logWriter.WriteToLog("error " + errr.ToString());
            }
        }


        /// <summary>
        /// Clears the wait-cursor override and restores the arrow.
        /// </summary>
        public void ValidateUserCredentialsBgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }

        private void ValidateUserCredentialsBgw_DoWork(object sender, DoWorkEventArgs e)
        {
        }



        /// <summary>
        /// Clears the flags set in StartDownloadingUpdates and requeries commands so buttons bound
        /// to them re-evaluate CanExecute.
        /// </summary>
        public void DownloadPatchesFromWebBgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //notify that patches are installed now
            ((App)Application.Current).VM.IsInstallingPatchesNow = false;
            ((App)Application.Current).VM.IsParentCheckBoxEnable = true;
            ((App)Application.Current).VM.IsDownLoadingPatchesNow = false;

            // Force requery on the CanExecute, which disables the buttons
            CommandManager.InvalidateRequerySuggested();
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Downloads each selected web entry of _colPatches into patchDirectory\PatchName and
        /// writes its sidecar XML, without extracting or installing. It first runs the same total
        /// disk check as install, then a read-only check on the folder; failing either ends the
        /// run. A failed download marks that entry DownloadFailed and continues. Local entries are
        /// skipped.
        /// </summary>
        private void DownloadPatchesFromWebBgw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                IxreRioPatch curPatch = null;

                string patchDirectory = ((App)Application.Current).PatchLocalDir;
                string productRootFolder = ((App)Application.Current).VM._currentDriveFromAspenRoots;
                String fixDiskname = "";

                // Derives the drive prefix for the message, for example "C:" from "C:\Program
                // Files"; an empty root leaves it empty.
                if (productRootFolder.Length > 0)
                {
                    fixDiskname = productRootFolder.Substring(0, 2);
                }

                long sizeOfPatches = 0;
                //##########################
                //sum all the patch size
                //first check how many patches were selected
                //simple solution
                for (int i = 0; i < _colPatches.Count; i++)
                {
                    //it is a checkbox
                    if (_colPatches[i].IsSelected)
                    {
                        sizeOfPatches += _colPatches[i].FileSize;
                    }
                }
                //##########################

                long currDiskSpace = ((App)Application.Current).VM._currentDiskSpace;

                //disk space -1 it means the disk have unlimite space
                if (currDiskSpace != -1)
                {
                    // Same rule as the install path: a cached figure of -1 skips the check, and a
                    // total equal to the free space already fails.
                    if (sizeOfPatches >= currDiskSpace)
                    {
                        long totalSizeNeededMB = (sizeOfPatches / 1024) / 1024;
                        MessageBox.Show("Drive '" + fixDiskname.ToUpper() + "' does not have enough free space available to continue with all the selected patches. \n" +
                                  "The installer needs a minimum of " + totalSizeNeededMB.ToString() + " MB to process the patches. \n\n" +
                                  "The installer cannot continue."
                                  , "ixreRio Update Agent", MessageBoxButton.OK, MessageBoxImage.Hand);

                        return;
                    }
                }

                if (patchDirectory == null)
                {
                    patchDirectory = ((App)Application.Current).VM.PatchesDestination;
                }

                _logWriter.WriteToLog("Working Directory: " + patchDirectory);
                //check if folder is Read Only
                if (((App)Application.Current).VM.checkReadOnlyDir(patchDirectory))
                {
                    // Unlike the install worker, this resets IsInstallingPatchesNow and
                    // disableButtons itself before returning; the completion handler then clears
                    // the remaining flags.
                    _logWriter.WriteToLog(Global.GetString("ReadOnlyError") + Environment.NewLine + "Current directory: " + Environment.NewLine + "'" + patchDirectory + "'");
                    ((App)Application.Current).VM.IsInstallingPatchesNow = false;
                    ((App)Application.Current).VM.disableButtons = false;
                    return;
                }

                //downloading patches one by one
                int totalOfPatches = _colPatches.Count();
                for (int nPatch = 0; nPatch < totalOfPatches; nPatch++)
                {
                    if (_colPatches[nPatch].IsSelected)
                    {

                        int nShowPatch = nPatch + 1;
                        _logWriter.WriteToLog(Global.GetString("ProcessingPatch") + nShowPatch + " of " + totalOfPatches);
                        curPatch = _colPatches[nPatch];

                        ((App)Application.Current).VM.DownloadlblMsg = "Processing Patch " + curPatch.cPName;

                        //always download the file from the web
                        //make sure that the directory for the patches is there
                        string tempEXEpatchFullPath = string.Empty;

                        // Entries that are not from the web need no download and are skipped
                        // without a log line.
                        if (curPatch.IsPatchFromWeb)
                        {
                            //verify/create first level patch dir
                            if (!Directory.Exists(patchDirectory))
                                Directory.CreateDirectory(patchDirectory);
                            try
                            {
                                ((App)Application.Current).VM.DownloadlblMsg = "Creating directory for: " + curPatch.cPName;

                                curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.Downloading;

                                string downloadURL = curPatch.DownloadUrl;

                                //create patch dir
                                string patchFolder = System.IO.Path.Combine(patchDirectory, curPatch.PatchName);
                                // One folder per patch directly under patchDirectory, named by
                                // PatchName, the trimmed title.
                                if (!Directory.Exists(patchFolder))
                                    Directory.CreateDirectory(patchFolder);

                                //create final path
                                tempEXEpatchFullPath = System.IO.Path.Combine(patchFolder, curPatch.cPEXE);

                                int bytesSum = 0;
                                ((App)Application.Current).VM.DownloadlblMsg = "Downloading " + curPatch.cPName;

                                using (WebClient client = new WebClient())
                                {
                                    using (Stream downloadStream = client.OpenRead(new Uri(downloadURL)))
                                    {
                                        using (Stream patchFileStream = new FileStream(tempEXEpatchFullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                                        {
                                            int count = 0;
                                            byte[] buffer = new byte[1024];
                                            // The status text shows the bytes written before the
                                            // current block, so it trails the file by up to one
                                            // buffer. It is updated from the worker thread on
                                            // every block.
                                            while ((count = downloadStream.Read(buffer, 0, buffer.Length)) > 0)
                                            {
                                                ((App)Application.Current).VM.DownloadlblMsg = "Downloading " + bytesSum.ToString() + " bytes.";
                                                patchFileStream.Write(buffer, 0, count);
                                                bytesSum += count;
                                            }
                                            patchFileStream.Close();
                                        }
                                        downloadStream.Close();
                                    }
                                }
                                ((App)Application.Current).VM.DownloadlblMsg = "Download completed.";

                                //once it finishes to download the file, mark it as DownloadedOK
                                curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.DownloadedOk;

                                //yes, also create xml for it
                                CreatePatchXML(curPatch, tempEXEpatchFullPath);
                            }
                            catch (Exception err)
                            {
                                ((App)Application.Current).VM.AnyPatchUpdateFailed = true;
                                // The same catch covers folder creation, the download and the XML
                                // step, so a failure in any of them marks this entry failed and
                                // moves on to the next.
                                curPatch.CurrentUpdateState = IxreRioPatch.UpdateState.DownloadFailed;
                                _logWriter.WriteToLog("Error Downloading Patch: " + curPatch.cPName + Environment.NewLine + "Error Msg: " + err.Message.ToString());
                                ((App)Application.Current).VM.DownloadlblMsg = "Error Downloading Patch, Error Msg: " + err.Message.ToString();
                                continue;
                            }
                        }
                    }
                }
                ((App)Application.Current).VM.DownloadlblMsg = "Done.";
                ((App)Application.Current).VM.CancelButtonText = "Finish";

            }
            catch (Exception err)
            {
                //show error in teh log window and output box
                _logWriter.WriteToLog("Error: " + err.Message);
                ((App)Application.Current).VM.DownloadlblMsg = "Error: " + err.Message;
            }
        }

        /// <summary>
        /// Same ending as the machine-wide web search: clears the flags set in
        /// FindDeploymentPatchesFromWeb, requeries commands and reports when the list is empty.
        /// </summary>
        public void FindDeploymentPatchesFromWebBgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((App)Application.Current).VM.IsDownLoadingPatchesNow = false;
            ((App)Application.Current).VM.IsInstallingPatchesNow = false;
            ((App)Application.Current).VM.IsParentCheckBoxEnable = true;

            // Force requery on the CanExecute, which disables the buttons
            CommandManager.InvalidateRequerySuggested();

            if (ColCurIxreRioPatches.Count <= 0)
            {
                ((App)Application.Current).VM.DownloadlblMsg = "No updates were found.";
            }
            else
            {
                ((App)Application.Current).VM.AllIxreRioUpdatesSelected = true;
                if (((App)Application.Current).VM.AllIxreRioUpdatesSelected != true)
                    ((App)Application.Current).VM.AllIxreRioUpdatesSelected = true;
            }
            Mouse.OverrideCursor = null;
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Queries the update service for an explicit list of product code and version pairs. The
        /// list is Global.InstallerDeploymentArgs when Global.IsInstallerCall is set, and
        /// StringOfProducts otherwise. Candidates listed in the user's IgnorePatchesList are
        /// skipped, and a candidate is added only when no entry with the same product code exists;
        /// nothing is replaced. Response checks and name parsing follow
        /// FindPatchesFromWebBgw_DoWork.
        /// </summary>
        private void FindDeploymentPatchesFromWebBgw_DoWork(object sender, DoWorkEventArgs e)
        {

            try
            {
                string sourceText = string.Empty;
                StringOfProducts.Remove(0, 4);

                //when installer is calling this, it contains the patches between Installer Code 2@
                if (Global.IsInstallerCall)
                {
                    sourceText = Global.InstallerDeploymentArgs;
                }
                else
                {
                    // Drops the first four characters of the stored list before parsing;
                    // InstallerDeploymentArgs is used as it is.
                    sourceText = StringOfProducts.Remove(0, 4);
                }
                // Entries are separated by colons, so "{AB}1.0:{CD}2.5" gives "{AB}1.0" and
                // "{CD}2.5". List.Remove deletes only the first empty string, such as one from a
                // trailing colon. A second empty entry reaches the split below and throws.
                List<string> productEntries = sourceText.Split(':').ToList();
                productEntries.Remove("");

                _logWriter.WriteToLog("searching for patches for deployment");

                List<string> patchNamesFound = new List<string>();
                //find patch
                foreach (string prod in productEntries)
                {
                    // Splits at '}' and puts it back on the code, so "{AB}1.0" gives code "{AB}"
                    // and version "1.0". An entry without '}' has no second part; indexing it
                    // throws and ends the whole search.
                    var codeAndVersion = prod.Split('}').ToList();
                    string codeP = codeAndVersion[0] + "}";
                    string versionP = codeAndVersion[1];
                    ((App)Application.Current).VM.DownloadlblMsg = "Searching for updates.";


                    // Same service call as the machine search, keyed by the listed code and
                    // version instead of an installed product.
                    string xmlDoc = GetPatchFromWeb(codeP, versionP);
                    XDocument xmlParsed = null;
                    string updatesResult = string.Empty;
                    try
                    {                        
                        xmlParsed = XDocument.Parse(xmlDoc);

                        updatesResult = xmlParsed.Root.Descendants().Where(s =>
                        s.Name.ToString().EndsWith("GetUpdatesResult"))
                           .Select(s => s.Value)
                           .FirstOrDefault();
                    }
                    catch (Exception ex)
                    {
                        ((App)Application.Current).VM.DownloadlblMsg = "Error: " + ex.Message;
                        _logWriter.WriteToLog("Error: " + ex.Message);
                        continue;
                    }
                    // Same zero-means-success test; a missing GetUpdatesResult converts to 0 and
                    // passes.
                    if (Convert.ToInt32(updatesResult) != 0)
                    {
                        ((App)Application.Current).VM.DownloadlblMsg = "Error: Unable To Read Update Info From Web.";
                        _logWriter.WriteToLog("Error: Unable To Read Update Info From Web.");
                    }
                    else
                    {
                        string title = xmlParsed.Root.Descendants().Where(s =>
                        s.Name.ToString().EndsWith("Title"))
                           .Select(s => s.Value)
                           .LastOrDefault();

                        if (!string.IsNullOrEmpty(title))
                        {
                            IxreRioPatch patchesFromWeb = new IxreRioPatch();


                            // The product name comes from the response's ProductName element,
                            // because there is no installed-product record to take it from.
                            patchesFromWeb.productName = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "ProductName")
                                .Select(s => s.Value)
                                .LastOrDefault();

                            patchesFromWeb.FinalVersion = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "Version")
                                .Select(s => s.Value)
                                .LastOrDefault();

                            patchesFromWeb.DownloadUrl = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "PackageURL")
                                .Select(s => s.Value)
                                .LastOrDefault();

                            patchesFromWeb.FileSize = Convert.ToInt64(xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "PackageSize")
                                .Select(s => s.Value)
                                .LastOrDefault());
                            //grab productCode from passed parameter
                            patchesFromWeb.productCode = codeP;

                            //grab minimum version from passed parameter
                            patchesFromWeb.MinimunVersion = versionP;

                            patchesFromWeb.PatchKBUrl = xmlParsed.Root.Descendants().Where(s =>
                               s.Name.LocalName == "PatchKBURL")
                               .Select(s => s.Value)
                               .LastOrDefault();
                            //get additional information about the patch
                            //version
                            patchesFromWeb.ixreRioVersionCP = xmlParsed.Root.Descendants().Where(s =>
                               s.Name.LocalName == "ixreRioVersion")
                               .Select(s => s.Value)
                               .LastOrDefault();

                            //process patch name
                            //get the patch file name from url
                            string patchurl = patchesFromWeb.DownloadUrl;
                            try
                            {
                                int indexofinitialpatchname = patchurl.IndexOf("filename=") + "filename=".Length + 1;
                                int indexofendpatchname = patchurl.IndexOf("&sig=") - 1 - indexofinitialpatchname;
                                string extractedEXEname = patchurl.Substring(indexofinitialpatchname, indexofendpatchname);
                                patchesFromWeb.cPEXE = extractedEXEname;

                            }
                            catch (Exception error)
                            {
                                patchesFromWeb.cPEXE = (title + ".exe");
                                _logWriter.WriteToLog("Error: " + error.Message);
                                _logWriter.WriteToLog("URL " + patchurl);
                            }

                            //split it in order to properly display the patch name in the application
                            string displayName = "";
                            int nameEnd = title.IndexOf(" -");
                            if (nameEnd == -1)
                            {
                                nameEnd = title.IndexOf(")");
                                if (nameEnd != -1)
                                {
                                    nameEnd = nameEnd + 1;
                                    displayName = title.Substring(0, nameEnd);
                                }
                                else
                                {
                                    displayName = title;
                                }
                            }
                            else
                            {
                                displayName = title.Substring(0, nameEnd);
                            }
                            if (string.IsNullOrWhiteSpace(displayName))
                            {
                                displayName = title;
                            }
                            patchesFromWeb.PatchName = displayName;
                            patchesFromWeb.cPName = displayName;

                            // The version from the list is the lower bound; the service Version
                            // must be strictly higher.
                            Version minVersion = new Version(versionP);

                            if (new Version(patchesFromWeb.FinalVersion) > minVersion)
                            {

                                // Ignore entries take the form productCode:FinalVersion, for
                                // example {AB}:1.2, so ignoring one release still lets a later
                                // release through.
                                string ignoreEntry = patchesFromWeb.productCode + ":" + patchesFromWeb.FinalVersion;
                                if (!((App)Application.Current).VM._UserSettings.IgnorePatchesList.Contains(ignoreEntry))
                                {
                                    // An existing entry for the same code (compared
                                    // case-sensitively) is kept and the new one dropped. The log
                                    // line, IsDownloadOnlyEnabled and patchNamesFound below still
                                    // run in that case.
                                    if (!ColCurIxreRioPatches.Any(p => p.productCode == patchesFromWeb.productCode))
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            ColCurIxreRioPatches.Add(new IxreRioPatch
                                            {
                                                PatchName = patchesFromWeb.cPName,
                                                cPName = patchesFromWeb.cPName,
                                                productName = patchesFromWeb.productName,
                                                productCode = patchesFromWeb.productCode,
                                                ixreRioVersionCP = patchesFromWeb.ixreRioVersionCP,
                                                FinalVersion = patchesFromWeb.FinalVersion,
                                                MinimunVersion = patchesFromWeb.MinimunVersion,
                                                cPEXE = patchesFromWeb.cPEXE,
                                                DownloadUrl = patchesFromWeb.DownloadUrl,
                                                FileSize = patchesFromWeb.FileSize,
                                                CurrentUpdateState = IxreRioPatch.UpdateState.DownloadAvailable,
                                                IsPatchFromWeb = true,
                                                PatchKBUrl = patchesFromWeb.PatchKBUrl,
                                                IsSelected = false
                                            });
                                        }));
                                    }


                                    _logWriter.WriteToLog("New patch Found: " + patchesFromWeb.cPName);
                                    ((App)Application.Current).VM.IsDownloadOnlyEnabled = true;
                                    if (!patchNamesFound.Contains(patchesFromWeb.cPName))
                                    {
                                        patchNamesFound.Add(patchesFromWeb.cPName);
                                    }
                                }
                            }
                        }
                    }
                }
                ((App)Application.Current).VM.DownloadlblMsg = "Done.";

            }
            catch (Exception errr)
            {
                _logWriter.WriteToLog("error " + errr.ToString());
                ((App)Application.Current).VM.DownloadlblMsg = "Error: " + errr.ToString();
            }

        }

        #endregion

        #region Exposed Methods and Properties
        /// <summary>
        /// Creates a new findProducts on every read and returns its Lst32ixreRioproductss
        /// collection, so each foreach over this property works on a fresh instance.
        /// </summary>
        public ObservableCollection<ixreRioproduct> ColAspenProducts
        {
            get
            {
                var fs = new findProducts();
                return fs.Lst32ixreRioproductss;
            }
        }

        /// <summary>
        /// The setter replaces the backing _colPatches instance itself; the local scans use it to
        /// reset to an empty collection when their directory is missing.
        /// </summary>
        public ObservableCollection<IxreRioPatch> ColCurIxreRioPatches
        {
            get { return _colPatches; }
            set { _colPatches = value; }
        }

        /// <summary>
        /// Sets busy flags, clears AnyPatchUpdateFailed and shows the wait cursor before starting
        /// the worker; DownloadPatchesFromWebBgw_RunWorkerCompleted undoes them. A call while a
        /// download runs only shows a message. It guards only its own worker, not InstallPatchesbw.
        /// </summary>
        public void StartDownloadingUpdates()
        {
            if (!DownloadPatchesFromWebBgw.IsBusy)
            {
                ((App)Application.Current).VM.IsDownLoadingPatchesNow = true;
                ((App)Application.Current).VM.IsParentCheckBoxEnable = false;
                ((App)Application.Current).VM.AnyPatchUpdateFailed = false;
                ((App)Application.Current).VM.disableButtons = true;

                Mouse.OverrideCursor = Cursors.Wait;
                DownloadPatchesFromWebBgw.RunWorkerAsync();
            }
            else
            {
                MessageBox.Show(Global.GetString("UpdatesAreInstalling"), Global.GetString("AppTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Same pattern as StartDownloadingUpdates for InstallPatchesbw;
        /// InstallPatchesbw_RunWorkerCompleted clears these flags and the cursor override.
        /// </summary>
        public void StartInstallingUpdates()
        {
            if (!InstallPatchesbw.IsBusy)
            {
                ((App)Application.Current).VM.IsInstallingPatchesNow = true;
                ((App)Application.Current).VM.IsParentCheckBoxEnable = false;
                ((App)Application.Current).VM.AnyPatchUpdateFailed = false;
                ((App)Application.Current).VM.disableButtons = true;
                ((App)Application.Current).VM.DownloadlblMsg = Global.GetString("InstallingUpdates");
                Mouse.OverrideCursor = Cursors.Wait;
                InstallPatchesbw.RunWorkerAsync();
            }
            else
            {
                MessageBox.Show(Global.GetString("UpdatesAreInstalling"), Global.GetString("AppTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Sets both the installing and downloading flags so the UI treats the search as busy;
        /// FindPatchesFromWebBgw_RunWorkerCompleted clears them.
        /// </summary>
        public void FindUpdatesFromWeb()
        {
            if (!FindPatchesFromWebBgw.IsBusy)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ((App)Application.Current).VM.IsInstallingPatchesNow = true;
                ((App)Application.Current).VM.IsDownLoadingPatchesNow = true;
                ((App)Application.Current).VM.IsParentCheckBoxEnable = false;
                ((App)Application.Current).VM.AnyPatchUpdateFailed = false;
                ((App)Application.Current).VM.DownloadlblMsg = Global.GetString("FindingUpdates");
                // Force requery on the CanExecute, which disables the buttons
                CommandManager.InvalidateRequerySuggested();
                FindPatchesFromWebBgw.RunWorkerAsync();
            }
            else
            {
                MessageBox.Show(Global.GetString("FindingUpdates"), Global.GetString("AppTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Synchronous, so it blocks the caller for the whole SOAP round trip. It returns true for
        /// any non-empty response body and false for an empty one. On HTTP failure
        /// ValidateConnectionFromWeb has already shown a message box. Errors while sending the
        /// request land in the outer catch, which also sets TestConnectionMsg.
        /// </summary>
        public bool ValidateUserCredentials(string supportSiteUsername, string supportSitePassword)
        {
            try
            {
                _logWriter.WriteToLog("Validating User Credentials");
                string ws_respond = ValidateConnectionFromWeb(supportSiteUsername, supportSitePassword);

                //if invalid usernam and or password - returns ""
                try
                {
                    if (ws_respond == string.Empty)
                    {
                        _logWriter.WriteToLog("Could not validate user credentials");
                        return false;
                    }
                }
                catch (Exception err)
                {
                    _logWriter.WriteToLog("Error: " + err.Message);
                    return false;
                }


                //if it comes here - the username and pass are OK
                return true;
            }
            catch (Exception err)
            {
                ((App)Application.Current).VM.TestConnectionMsg = "Error: " + err.Message.ToString();

                //show error in teh log window and output box
                _logWriter.WriteToLog("Error: " + err.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// A call while the scan is already running is ignored without any message.
        /// </summary>
        public void FindPatchesInCurrentDir()
        {
            try
            {
                if (!FindLocalPatchesBgw.IsBusy)
                {
                    FindLocalPatchesBgw.RunWorkerAsync();
                    Mouse.SetCursor(Cursors.Wait);
                }
            }
            catch (Exception error)
            {
                _logWriter.WriteToLog(error.ToString());
            }
        }

        /// <summary>
        /// Runs synchronously in two phases. The first repeats the local sidecar scan, but marks
        /// every listed entry selected and keeps the XML's MinimumVersion. The second handles every
        /// entry in _colPatches: it finds the package by file name under the patch directory,
        /// extracts and installs it, and checks the installed version. Returns false when either
        /// phase throws, the directory is missing, or an installed version stays below its target.
        /// The second phase runs even after the first fails.
        /// </summary>
        public bool StartSilentUpdate()
        {
            bool success = true;
            try
            {
                _logWriter.WriteToLog(Global.GetString("FindPatches"));
                //tag names
                string UpdateKitTag = "UpdateKit";
                string ApplicableVersionsTag = "ApplicableVersions";
                string cPNameTag = "CPName";
                string productNameTag = "ProductName";
                string productCodeTag = "ProductCode";
                string ixreRioVersionTag = "ixreRioVersion";
                string cPEXETag = "CPEXE";
                string minimumVersionTag = "MinimumVersion";
                string finalVersionTag = "FinalVersion";
                string patchKBUrlTag = "PatchKBUrl";

                string xmlFilePath = ((App)Application.Current).PatchLocalDir;

                if (xmlFilePath == null)
                {
                    //application start path                    
                    xmlFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                if (!Directory.Exists(xmlFilePath))
                {
                    this.ColCurIxreRioPatches = new ObservableCollection<IxreRioPatch>();
                    _logWriter.WriteToLog(Global.GetString("DirectoryNotFound") + xmlFilePath);
                    // Returns before the install phase, after resetting the collection to empty.
                    return false;
                }

                _logWriter.WriteToLog("Working directory: " + xmlFilePath);
                string[] xmlFiles = System.IO.Directory.GetFiles(xmlFilePath, "*.xml", System.IO.SearchOption.AllDirectories);

                //check if any file was found
                if (xmlFiles.Length != 0)
                {
                    StringBuilder sbProductName = null;
                    StringBuilder sbCurVersion = null;

                    foreach (string xmlFile in xmlFiles)
                    {
                        //load the xml from a file

                        XmlDocument updateKitXml = new XmlDocument();
                        updateKitXml.XmlResolver = null;
                        updateKitXml.Load(xmlFile);

                        string patchPath = Path.GetDirectoryName(xmlFile);

                        XmlNodeList xnList = updateKitXml.SelectNodes(UpdateKitTag);
                        XmlNodeList xnVersionsList = updateKitXml.GetElementsByTagName(ApplicableVersionsTag);

                        foreach (XmlNode node in xnList)
                        {
                            IxreRioPatch _patchInfo = new IxreRioPatch();


                            _patchInfo.productName = node.Attributes.GetNamedItem(productNameTag).Value;
                            _patchInfo.cPName = node.Attributes.GetNamedItem(cPNameTag).Value;
                            _patchInfo.productCode = node.Attributes.GetNamedItem(productCodeTag).Value;
                            _patchInfo.ixreRioVersionCP = node.Attributes.GetNamedItem(ixreRioVersionTag).Value;
                            _patchInfo.cPEXE = node.Attributes.GetNamedItem(cPEXETag).Value;

                            //add path to patch
                            patchPath = Path.Combine(patchPath, _patchInfo.cPEXE);

                            _patchInfo.PatchPath = patchPath;

                            //copy size
                            System.IO.FileInfo fi = new System.IO.FileInfo(patchPath);
                            _patchInfo.FileSize = fi.Length;

                            //try to get PatchKBUrl if not set it to empty (just in order to avoid crash if the value does not exist)
                            try
                            {
                                _patchInfo.PatchKBUrl = node.Attributes.GetNamedItem(patchKBUrlTag).Value;
                            }
                            catch (Exception)
                            {
                                _patchInfo.PatchKBUrl = "";
                            }
                            //go deep
                            foreach (XmlNode nodeVersions in xnVersionsList)
                            {
                                _patchInfo.MinimunVersion = nodeVersions.Attributes.GetNamedItem(minimumVersionTag).Value;
                                _patchInfo.FinalVersion = nodeVersions.Attributes.GetNamedItem(finalVersionTag).Value;


                                string cMinimumVersion = _patchInfo.MinimunVersion;
                                string cFinalVersion = _patchInfo.FinalVersion;

                                StringBuilder sbProductCode = new StringBuilder(39);

                                int iProduct = 0;
                                while (MsiEnumProducts(iProduct++, sbProductCode) == 0)
                                {
                                    int length = 256 * 2;
                                    sbProductName = new StringBuilder(length);

                                    int versionLength = 11512;
                                    sbCurVersion = new StringBuilder(versionLength);

                                    MsiGetProductInfo(sbProductCode.ToString(), "ProductName", sbProductName, ref length);
                                    MsiGetProductInfo(sbProductCode.ToString(), "VersionString", sbCurVersion, ref versionLength);

                                    if (sbProductCode.ToString().Equals(_patchInfo.productCode))
                                    {
                                        Version regProductVersion = new Version(sbCurVersion.ToString());
                                        Version regFinalVersion = new Version(cFinalVersion.ToString());
                                        Version regMinimumVersion = new Version(cMinimumVersion.ToString());

                                        //check if it is in the running version range
                                        if (regProductVersion >= regMinimumVersion)
                                        {
                                            //check if finalversion is bigger than the installed version
                                            if (regFinalVersion > regProductVersion)
                                            {
                                                // Entries added here start selected, unlike in the
                                                // interactive scan; the install phase below
                                                // processes every entry either way.
                                                if (!ColCurIxreRioPatches.Any(p => p.productCode == _patchInfo.productCode))
                                                {
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        ColCurIxreRioPatches.Add(new IxreRioPatch
                                                        {
                                                            productName = _patchInfo.productName,
                                                            cPName = _patchInfo.cPName,
                                                            productCode = _patchInfo.productCode,
                                                            ixreRioVersionCP = _patchInfo.ixreRioVersionCP,
                                                            FinalVersion = _patchInfo.FinalVersion,
                                                            MinimunVersion = _patchInfo.MinimunVersion,
                                                            cPEXE = _patchInfo.cPEXE,
                                                            FileSize = _patchInfo.FileSize,
                                                            PatchPath = _patchInfo.PatchPath,
                                                            IsSelected = true
                                                        });

                                                    }));

                                                    _logWriter.WriteToLog("New Patch Found: " + _patchInfo.cPName);

                                                }
                                                else
                                                {
                                                    //update that patch? - there is diferent of the same patch?
                                                    if (ColCurIxreRioPatches.Any(p => p.productCode.ToLower() == _patchInfo.productCode.ToLower()))
                                                    {
                                                        bool removeold = false;
                                                        int indexToRemove = 0;
                                                        foreach (IxreRioPatch item in ColCurIxreRioPatches)
                                                        {
                                                            if (string.Compare(item.productCode, _patchInfo.productCode, StringComparison.InvariantCultureIgnoreCase) == 0)
                                                            {
                                                                Version listedVersion = new Version(item.FinalVersion);
                                                                if (new Version(_patchInfo.FinalVersion) > listedVersion)
                                                                {
                                                                    removeold = true;
                                                                    break;
                                                                }
                                                                break;
                                                            }
                                                            indexToRemove++;
                                                        }

                                                        if (removeold)
                                                        {

                                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                                            {
                                                                ColCurIxreRioPatches.RemoveAt(indexToRemove);
                                                            }));

                                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                                            {
                                                                ColCurIxreRioPatches.Add(new IxreRioPatch
                                                                {
                                                                    productName = _patchInfo.productName,
                                                                    cPName = _patchInfo.cPName,
                                                                    productCode = _patchInfo.productCode,
                                                                    ixreRioVersionCP = _patchInfo.ixreRioVersionCP,
                                                                    FinalVersion = _patchInfo.FinalVersion,
                                                                    MinimunVersion = _patchInfo.MinimunVersion,
                                                                    cPEXE = _patchInfo.cPEXE,
                                                                    FileSize = _patchInfo.FileSize,
                                                                    PatchPath = _patchInfo.PatchPath,
                                                                    IsSelected = true
                                                                });

                                                            }));

                                                            // In this method only the replacement path sets
                                                            // AnyLocalPatchFound.
                                                            Global.AnyLocalPatchFound = true;
                                                            _logWriter.WriteToLog("New Patch Found: " + _patchInfo.cPName);
                                                        }

                                                    }

                                                }

                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }

                _logWriter.WriteToLog("Done " + Global.GetString("FindPatches"));
            }
            catch (Exception errr)
            {
                _logWriter.WriteToLog("error " + errr.ToString());
                // The install phase still runs on whatever entries were listed before the error.
                success = false;
            }

            //silent process
            try
            {
             
                IxreRioPatch curPatch = null;
                string patchFile = "";
                string patchFilePath = "";
                // A separate temp folder from the one the interactive install uses. Each package
                // extracts into a subfolder named after its exe file without the extension.
                string tempExtractPath = Path.GetTempPath() + "TempUpdateCenter";
                string patchDirectory = "";

                // Verbose script logging comes from the App setting here, not from the view-model
                // flag that the interactive install reads.
                bool IsPatchVerboseLogging = ((App)Application.Current).EnableVerboseLogging;

                if (!string.IsNullOrEmpty(((App)Application.Current).PatchLocalDir))
                {
                    patchDirectory = ((App)Application.Current).PatchLocalDir;
                }

                StringBuilder sbProduct = null;
                StringBuilder sbCurVersion = null;

                Version curVersionAspen = null;
                //check if all patches were installed
                int nPatches = 0;



                _logWriter.WriteToLog(Global.GetString("TotalOfPatch") + _colPatches.Count());



                // Falls back to the running assembly's folder, the same default the scan phase
                // used.
                if (string.IsNullOrEmpty(patchDirectory))
                {
                    //application start path                    
                    patchDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                // Walks every entry, selected or not. A missing directory returns false from
                // inside the loop, so with an empty collection the directory is never checked.
                for (int i = 0; i < _colPatches.Count; i++)
                {
                    curPatch = _colPatches[i];
                    patchFile = curPatch.cPEXE.ToString();
                    int nShowPatch = i + 1;

                    if (!Directory.Exists(patchDirectory))
                    {
                        _logWriter.WriteToLog(Global.GetString("DirectoryNotFound") + "\r\n" + patchDirectory);
                        return false;
                    }
                    // The package's file name serves as the search pattern across all
                    // subdirectories, so a copy in each of several folders gets installed once per
                    // copy. The equality check below skips matches whose name differs.
                    string[] exeFiles = System.IO.Directory.GetFiles(patchDirectory, patchFile, System.IO.SearchOption.AllDirectories);


                    //check if any exe file was found
                    if (exeFiles.Length == 0)
                    {
                        _logWriter.WriteToLog(Global.GetString("ExeNotFound") + patchFile);
                        continue;
                    }

                    //go through all  searches and then check by the file name

                    foreach (string exeFile in exeFiles)
                    {
                        //find only one patch with this name

                        patchFilePath = Path.GetFullPath(exeFile);
                        patchFile = Path.GetFileName(exeFile);
                        string exeFilename = Path.GetFileNameWithoutExtension(exeFile);
                        // Equals is case-sensitive, so a file that the file system matched with
                        // different casing is skipped.
                        if (patchFile.ToString().Equals(curPatch.cPEXE))
                        {
                            _logWriter.WriteToLog(Global.GetString("ProcessingPatch") + nShowPatch + " of " + _colPatches.Count());

                            //granted, check installed version first as a last check
                            //also get count of succesfull install                            
                            //check total of patches installed
                            sbProduct = new StringBuilder(39);
                            int iProduct = 0;
                            // As in the interactive install, this only captures the pre-install
                            // version for the log line.
                            while (MsiEnumProducts(iProduct++, sbProduct) == 0)
                            {
                                int versionLength = 11512;
                                sbCurVersion = new StringBuilder(versionLength);

                                MsiGetProductInfo(sbProduct.ToString(), "VersionString", sbCurVersion, ref versionLength);
                                if (sbProduct.ToString().Equals(curPatch.productCode))
                                {
                                    //has product, get current version
                                    curVersionAspen = new Version(sbCurVersion.ToString());
                                }
                            }

                            //extract info from exe

                            //create temp sub folder to extract it
                            ProcessStartInfo
                                startInfoEXE = new ProcessStartInfo("cmd.exe")
                                {
                                    FileName = patchFilePath
                                };

                            // For fix.exe the folder is fix under TempUpdateCenter. The same
                            // package found twice reuses that folder.
                            string patchSubFolderTemp = System.IO.Path.Combine(tempExtractPath, exeFilename);
                            Directory.CreateDirectory(patchSubFolderTemp);

                            startInfoEXE.Arguments = " -s -f \"" + patchSubFolderTemp + "\" -e";
                            Process
                                exeProcess = new Process { StartInfo = startInfoEXE };
                            exeProcess.Start();
                            //write into the log
                            _logWriter.WriteToLog(Global.GetString("ExtractingPatch") + curPatch.cPName);
                            exeProcess.WaitForExit();
                            exeProcess.Dispose();
                            _logWriter.WriteToLog(Global.GetString("DoneExtractingPatch"));

                            //start cmd line to install patch

                            string installArguments;

                            // install patch using RBA UILevel=2 REBOOT=ReallySuppress
                            if (IsPatchVerboseLogging)
                            {
                                installArguments = " //NoLogo \"" + patchSubFolderTemp + "\\InstallPatch.vbs\" installpatch UILevel=2 REBOOT=ReallySuppress -VL";
                            }
                            else
                            {
                                installArguments = " //NoLogo \"" + patchSubFolderTemp + "\\InstallPatch.vbs\" installpatch UILevel=2 REBOOT=ReallySuppress";
                            }

                            // Unlike the interactive install, standard output and error are
                            // redirected. No data handlers are attached, so the lines are read and
                            // discarded.
                            Process
                                scriptProcess = new Process()
                                {
                                    StartInfo = new ProcessStartInfo
                                    {
                                        FileName = "CScript.exe",
                                        Arguments = installArguments,
                                        UseShellExecute = false,
                                        CreateNoWindow = true,
                                        WindowStyle = ProcessWindowStyle.Hidden,
                                        RedirectStandardError = true,
                                        RedirectStandardOutput = true
                                    }
                                };
                            _logWriter.WriteToLog(Global.GetString("InstallingPatch"));
                            scriptProcess.Start();
                            // Both redirected pipes are drained, so a long script output cannot
                            // block the script before it exits.
                            scriptProcess.BeginOutputReadLine();
                            scriptProcess.BeginErrorReadLine();
                            scriptProcess.WaitForExit();
                            scriptProcess.Dispose();
                            _logWriter.WriteToLog(Global.GetString("DoneInstallingPatch"));

                            //then - double check if it was install (regardless of 0 code)
                            //also get count of succesfull install

                            //check total of patches installed
                            StringBuilder sbProduct2 = new StringBuilder(39);
                            int iProduct2 = 0;
                            // A product missing after the install leaves success unchanged and is
                            // not counted. Only a listed product below FinalVersion sets success
                            // to false.
                            while (MsiEnumProducts(iProduct2++, sbProduct2) == 0)
                            {
                                int versionLength = 11512;
                                sbCurVersion = new StringBuilder(versionLength);

                                MsiGetProductInfo(sbProduct2.ToString(), "VersionString", sbCurVersion, ref versionLength);
                                if (sbProduct2.ToString().Equals(curPatch.productCode))
                                {
                                    //has product, get current version
                                    string curVersionProductInstalled = sbCurVersion.ToString();
                                    curPatch.FinalVersion.ToString();

                                    //check the state of the product to see if it is installed or not
                                    Version curVersion = new Version(sbCurVersion.ToString());
                                    Version desirVersion = new Version(curPatch.FinalVersion.ToString());

                                    if (curVersion >= desirVersion)
                                    {
                                        _logWriter.WriteToLog(Global.GetString("PatchInstalledSuccessfully"));
                                        _logWriter.WriteToLog(Global.GetString("VersionFound") + curVersionAspen + " " + Global.GetString("VersionUpgradedTo") + curVersionProductInstalled);
                                        nPatches++;
                                    }
                                    else
                                    {
                                        _logWriter.WriteToLog("*************************");
                                        _logWriter.WriteToLog(Global.GetString("PatchInstallFailed") + patchFile.ToString());
                                        _logWriter.WriteToLog(Global.GetString("TempFolder") + patchFile.ToString());
                                        _logWriter.WriteToLog("*************************");
                                        success = false;
                                    }
                                }
                            }
                        }
                    }
                }

                _logWriter.WriteToLog(Global.GetString("TotalPatchInstalledSuccessfully") + nPatches);

                // Cleanup happens only when the phase completes; the early return for a missing
                // directory leaves the folder in place.
                if (System.IO.Directory.Exists(tempExtractPath))
                {
                    Directory.Delete(tempExtractPath, true);
                }
            }
            catch (Exception errr)
            {
                _logWriter.WriteToLog(errr.ToString());
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Synchronous web search on the caller's thread, with the same per-product query and
        /// parsing as the background search. Unlike that search, it honours IgnorePatchesList,
        /// never replaces an existing entry, and reads productName from the response. Added entries
        /// get no IsSelected or PatchKBUrl value. When at least one new name is found, it fills
        /// Global.PatchTitleToShow and PatchFoundName afterwards.
        /// </summary>
        public void FindPatchesFromWebSilently()
        {
            try
            {
                _logWriter.WriteToLog("searching for patches online");
                bool find1Patch = false;
                List<string> patchNamesFound = new List<string>();
                //find patch
                foreach (ixreRioproduct currProduct in ColAspenProducts)
                {
                    _logWriter.WriteToLog("Searching for" + currProduct.AspenTitle + " version " + currProduct.AspenVersion);

                    string xmlDoc = GetPatchFromWeb(currProduct.InstalledProductCode, currProduct.ProductVersion);
                    XDocument xmlParsed = null;
                    string updatesResult = string.Empty;
                    try
                    {
                        xmlParsed = XDocument.Parse(xmlDoc);


                        updatesResult = xmlParsed.Root.Descendants().Where(s =>
                        s.Name.ToString().EndsWith("GetUpdatesResult"))
                           .Select(s => s.Value)
                           .FirstOrDefault();
                    }
                    catch (Exception ex)
                    {
                        _logWriter.WriteToLog("Error: " + ex.Message);
                        continue;
                    }

                    if (Convert.ToInt32(updatesResult) != 0)
                    {
                        _logWriter.WriteToLog("Error: Unable To Read Update Info From Web.");
                    }
                    else
                    {
                        string patchName = null;
                        patchName = xmlParsed.Root.Descendants().Where(s =>
                        s.Name.ToString().EndsWith("Title"))
                           .Select(s => s.Value)
                           .LastOrDefault();


                        if (!string.IsNullOrEmpty(patchName))
                        {
                            //get patch info
                            IxreRioPatch patchesFromWeb = new IxreRioPatch();


                            patchesFromWeb.productName = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "ProductName")
                                .Select(s => s.Value)
                                .LastOrDefault();

                            patchesFromWeb.FinalVersion = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "Version")
                                .Select(s => s.Value)
                                .LastOrDefault();

                            patchesFromWeb.DownloadUrl = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "PackageURL")
                                .Select(s => s.Value)
                                .LastOrDefault();

                            patchesFromWeb.FileSize = Convert.ToInt64(xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "PackageSize")
                                .Select(s => s.Value)
                                .LastOrDefault());
                            //grab productCode from passed parameter
                            patchesFromWeb.productCode = currProduct.InstalledProductCode;

                            //grab minimum version from passed parameter
                            patchesFromWeb.MinimunVersion = currProduct.ProductVersion;



                            patchesFromWeb.PatchKBUrl = xmlParsed.Root.Descendants().Where(s =>
                                s.Name.LocalName == "PatchKBURL")
                                .Select(s => s.Value)
                                .LastOrDefault();
                            //get additional information about the patch
                            //version
                            patchesFromWeb.ixreRioVersionCP = xmlParsed.Root.Descendants().Where(s =>
                               s.Name.LocalName == "ixreRioVersion")
                               .Select(s => s.Value)
                               .LastOrDefault();



                            //process patch name
                            //get the patch file name from url
                            string patchurl = patchesFromWeb.DownloadUrl;
                            try
                            {
                                int indexofinitialpatchname = patchurl.IndexOf("filename=") + "filename=".Length + 1;
                                int indexofendpatchname = patchurl.IndexOf("&sig=") - 1 - indexofinitialpatchname;
                                string extractedEXEname = patchurl.Substring(indexofinitialpatchname, indexofendpatchname);
                                patchesFromWeb.cPEXE = extractedEXEname;

                            }
                            catch (Exception error)
                            {
                                patchesFromWeb.cPEXE = (patchName + ".exe");
                                _logWriter.WriteToLog("Error: " + error.Message);
                                _logWriter.WriteToLog("URL " + patchurl);
                            }


                            //split it in order to properly display the patch name in the application
                            string displayName = "";
                            int nameEnd = patchName.IndexOf(" -");
                            if (nameEnd == -1)
                            {
                                nameEnd = patchName.IndexOf(")");
                                if (nameEnd != -1)
                                {
                                    nameEnd = nameEnd + 1;
                                    displayName = patchName.Substring(0, nameEnd);
                                }
                                else
                                {
                                    displayName = patchName;
                                }
                            }
                            else
                            {
                                displayName = patchName.Substring(0, nameEnd);
                            }
                            patchesFromWeb.PatchName = displayName;
                            patchesFromWeb.cPName = displayName;

                            Version minVersion = new Version(currProduct.ProductVersion);

                            if (new Version(patchesFromWeb.FinalVersion) > minVersion)
                            {


                                string ignoreEntry = patchesFromWeb.productCode + ":" + patchesFromWeb.FinalVersion;
                                if (!((App)Application.Current).VM._UserSettings.IgnorePatchesList.Contains(ignoreEntry))
                                {
                                    // An existing entry for the product blocks the addition, yet
                                    // the name is still collected below, so the summary can
                                    // include patches already in the list.
                                    if (!ColCurIxreRioPatches.Any(p => p.productCode == patchesFromWeb.productCode))
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            ColCurIxreRioPatches.Add(new IxreRioPatch
                                            {
                                                PatchName = patchesFromWeb.cPName,
                                                cPName = patchesFromWeb.cPName,
                                                productName = patchesFromWeb.productName,
                                                productCode = patchesFromWeb.productCode,
                                                ixreRioVersionCP = patchesFromWeb.ixreRioVersionCP,
                                                FinalVersion = patchesFromWeb.FinalVersion,
                                                MinimunVersion = patchesFromWeb.MinimunVersion,
                                                cPEXE = patchesFromWeb.cPEXE,
                                                DownloadUrl = patchesFromWeb.DownloadUrl,
                                                FileSize = patchesFromWeb.FileSize,
                                                CurrentUpdateState = IxreRioPatch.UpdateState.DownloadAvailable,
                                                IsPatchFromWeb = true
                                            });
                                        }));
                                    }

                                    _logWriter.WriteToLog("New patch Found: " + patchesFromWeb.cPName);
                                    if (!patchNamesFound.Contains(patchesFromWeb.cPName))
                                    {
                                        patchNamesFound.Add(patchesFromWeb.cPName);
                                        find1Patch = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (find1Patch)
                {
                    Global.WasPatchFoundsilently = true;
                    // With one name, PatchFoundName is that name. With more, the title carries the
                    // count and PatchFoundName holds only the first two names, each followed by
                    // Environment.NewLine. Example: names A, B and C give a count of 3 and the
                    // text A and B on separate lines.
                    if (patchNamesFound.Count == 1)
                    {
                        Global.PatchTitleToShow = "BelneLia - new patch found";
                        foreach (string item in patchNamesFound)
                        {
                            _logWriter.WriteToLog(" New Patch Found: " + item);
                            Global.PatchFoundName = item;
                            break;
                        }
                    }
                    else
                    {
                        _logWriter.WriteToLog("Patches Found");
                        Global.PatchTitleToShow = "BelneLia - found " + patchNamesFound.Count + " new patches";
                        string patchNamesShown = "";
                        int nWrite = 1;
                        foreach (string item in patchNamesFound)
                        {
                            _logWriter.WriteToLog(" New Patch Found: " + item);
                            if (nWrite <= 2)
                            {
                                patchNamesShown = patchNamesShown + item + Environment.NewLine;
                            }
                            nWrite = nWrite + 1;
                        }
                        Global.PatchFoundName = patchNamesShown;
                    }
                }

            }
            catch (Exception errr)
            {
                _logWriter.WriteToLog("error " + errr.ToString());
            }
        }

        public void FindDeploymentPatchesFromWeb(string products)
        {
            try
            {
                if (!FindDeploymentPatchesFromWebBgw.IsBusy)
                {

                    Mouse.OverrideCursor = Cursors.Wait;
                    ((App)Application.Current).VM.IsInstallingPatchesNow = true;
                    ((App)Application.Current).VM.IsDownLoadingPatchesNow = true;
                    ((App)Application.Current).VM.IsParentCheckBoxEnable = false;
                    StringOfProducts = products;
                    FindDeploymentPatchesFromWebBgw.RunWorkerAsync();
                }
            }
            catch (Exception error)
            {
                _logWriter.WriteToLog(error.ToString());
            }
        }
        #endregion

        #region Auxiliary Methods
        /// <summary>
        /// Posts a SOAP GetUpdates request to the UpdateServiceUrl app setting, with productCode
        /// and productVersion as child elements and the stored user name with GetDecPassword as
        /// credentials. Returns the HTML-decoded response body. Failures while creating the request
        /// or writing the body throw to the caller. A failed response is logged, shown in
        /// DownloadlblMsg and turned into an empty string.
        /// </summary>
        private string GetPatchFromWeb(string productCode, string productVersion)
        {
            WebRequest request = WebRequest.Create(ConfigurationManager.AppSettings["UpdateServiceUrl"]);

            var proxy = WebRequest.DefaultWebProxy;
            // The system default proxy gets the process's Windows credentials, while the request
            // itself uses the site credentials set below.
            proxy.Credentials = CredentialCache.DefaultCredentials;
            request.Proxy = proxy;

            // The cast holds for http and https URLs; for any other scheme WebRequest.Create
            // returns a different request type and the cast throws.
            HttpWebRequest http_request = (HttpWebRequest)request;

            string supportSiteUsername = ((App)Application.Current).VM._UserSettings.UserName;
            string supportSitePassword = ((App)Application.Current).VM.GetDecPassword();

            http_request.Credentials = new NetworkCredential(supportSiteUsername, supportSitePassword);

            http_request.Method = "POST";
            http_request.ContentType = "text/xml; charset=utf-8";
            http_request.Headers.Add(@"SOAPAction: http://www.BelneLia.example/UpdateCenter/UpdatesAction/GetUpdates");

            // setup a stream writer
            StreamWriter writer = new StreamWriter(http_request.GetRequestStream(), Encoding.ASCII);

            // HtmlEncode escapes characters such as <, > and & in the code and version, so those
            // values cannot break the envelope.
            StringBuilder xmlToSend = new StringBuilder(@"<soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""");

            xmlToSend.Append(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ");
            xmlToSend.Append("xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>");
            // In the format string, {0} is the operation name, {3} and {4} are the element names,
            // and {1} and {2} are the encoded values. The result looks like <GetUpdates
            // ...><productCode>{AB}</productCode><productVersion>1.0</productVersion></GetUpdates>.
            xmlToSend.Append(String.Format(@"<{0} xmlns=""http://www.BelneLia.example/UpdateCenter/UpdatesAction""><{3}>{1}</{3}><{4}>{2}</{4}></{0}>", @"GetUpdates",
                HttpUtility.HtmlEncode(productCode), HttpUtility.HtmlEncode(productVersion), "productCode", "productVersion"));
            xmlToSend.Append("</soap:Body></soap:Envelope>");
            // Closing the writer also closes the request stream, which must be finished before
            // GetResponse is called.
            writer.Write(xmlToSend);
            writer.Close();

            // the output of the web service call.
            string wsresponse = string.Empty;
            try
            {
                // HtmlDecode turns entities such as &lt; back into characters, so markup that the
                // service returns escaped inside an element becomes real elements when the caller
                // parses the text.
                wsresponse = HttpUtility.HtmlDecode(new StreamReader(http_request.GetResponse().GetResponseStream()).ReadToEnd());
                return wsresponse;
            }
            catch (Exception err)
            {
                _logWriter.WriteToLog("Error: " + err.Message);
                ((App)Application.Current).VM.DownloadlblMsg = "Error: " + err.Message.ToString();
            }
            return wsresponse;
        }

        /// <summary>
        /// Sends a ValidateConnection SOAP call with no parameters using the given credentials. It
        /// returns the decoded body, or an empty string after showing a message box on failure.
        /// Message boxes appear on whichever thread calls it.
        /// </summary>
        private string ValidateConnectionFromWeb(string supportSiteUsername, string supportSitePassword)
        {
            WebRequest request = WebRequest.Create(ConfigurationManager.AppSettings["UpdateServiceUrl"]);
            var proxy = WebRequest.DefaultWebProxy;
            proxy.Credentials = CredentialCache.DefaultCredentials;
            request.Proxy = proxy;

            HttpWebRequest http_request = (HttpWebRequest)request;
            http_request.Credentials = new NetworkCredential(supportSiteUsername, supportSitePassword);
            http_request.Method = "POST";
            http_request.ContentType = "text/xml; charset=utf-8";
            http_request.Headers.Add(@"SOAPAction: http://www.BelneLia.example/UpdateCenter/UpdatesAction/ValidateConnection");

            // setup a stream writer
            StreamWriter writer = new StreamWriter(http_request.GetRequestStream(), Encoding.ASCII);

            StringBuilder xmlToSend = new StringBuilder(@"<soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""");
            xmlToSend.Append(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ");
            xmlToSend.Append("xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>");
            xmlToSend.Append(@"<ValidateConnection xmlns=""http://www.BelneLia.example/UpdateCenter/UpdatesAction"" />");
            xmlToSend.Append("</soap:Body></soap:Envelope>");
            writer.Write(xmlToSend);
            writer.Close();

            // the output of the web service call.
            string wsresponse = string.Empty;
            try
            {
                wsresponse = HttpUtility.HtmlDecode(new StreamReader(http_request.GetResponse().GetResponseStream()).ReadToEnd());
            }
            catch (Exception httErr)
            {
                string msgError = httErr.Message.ToString();
                // A failure is reported as bad credentials only when the exception message text
                // contains 401; every other failure shows the raw message.
                if(msgError.Contains("401"))
                {
                    //invalid user name / password
                    MessageBox.Show("Could not validate user credentials. Invalid username or password.", Global.GetString("AppTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MessageBox.Show("Unexpected Error: " + msgError, Global.GetString("AppTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }

            }

            return wsresponse;
        }

        /// <summary>
        /// Writes the sidecar that the local scans read back: an UpdateKit root with CPName,
        /// ProductName, ProductCode, ixreRioVersion and CPEXE attributes, plus one
        /// ApplicableVersions child with MinimumVersion and FinalVersion. PatchKBUrl is not
        /// written. Errors are logged and swallowed.
        /// </summary>
        private void CreatePatchXML(IxreRioPatch curPatch, string xmlFilePath)
        {
            try
            {
                //create xml
                string UpdateKitTag = "UpdateKit";
                string ApplicableVersionsTag = "ApplicableVersions";
                string cPNameTag = "CPName";
                string productNameTag = "ProductName";
                string productCodeTag = "ProductCode";
                string ixreRioVersionTag = "ixreRioVersion";
                string cPEXETag = "CPEXE";
                string minimumVersionTag = "MinimumVersion";
                string finalVersionTag = "FinalVersion";

                // The target is the package path with ".exe" replaced by ".xml", so fix.exe
                // becomes fix.xml in the same folder. Replace is case-sensitive and changes every
                // occurrence in the path.
                using (XmlWriter writer = XmlWriter.Create(xmlFilePath.Replace(".exe", ".xml")))
                {
                    writer.WriteStartElement(UpdateKitTag);
                    writer.WriteAttributeString(cPNameTag, curPatch.cPName);
                    writer.WriteAttributeString(productNameTag, curPatch.productName);
                    writer.WriteAttributeString(productCodeTag, curPatch.productCode);
                    writer.WriteAttributeString(ixreRioVersionTag, curPatch.ixreRioVersionCP);
                    writer.WriteAttributeString(cPEXETag, curPatch.cPEXE);

                    writer.WriteStartElement(ApplicableVersionsTag);
                    // For web patches MinimunVersion holds the product version seen at search
                    // time, so a later local scan accepts this package only for installs at or
                    // above that version.
                    writer.WriteAttributeString(minimumVersionTag, curPatch.MinimunVersion);
                    writer.WriteAttributeString(finalVersionTag, curPatch.FinalVersion);
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    writer.Flush();
                }
            }
            catch (Exception error)
            {
                _logWriter.WriteToLog("Error while creating patch xml: " + error.ToString());
            }

        }

        #endregion

    }
}
