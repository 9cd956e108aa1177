/*
 * A bindable record for one patch entry. It holds product identity strings, minimum and final
 * versions, download and local paths, a selection flag and an update state. Most bound properties
 * compare the old and new value and raise PropertyChanged through OnPropChanged only when the
 * value really changes. IsSelected works differently: it first checks the running App's VM, and
 * when that allows the change it notifies and raises IsSelectedChanged on every assignment. The
 * lowercase auto-properties never notify.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;

namespace dalviLia
{
    public class IxreRioPatch : INotifyPropertyChanged
    {
        #region Properties
        public string cPName { get; set; }
        public string productName { get; set; }
        public string productCode { get; set; }
        public string ixreRioVersionCP { get; set; }
        public string cPEXE { get; set; }
        /// <summary>
        /// These backing members are auto-properties, not fields. _downloadUrl is public, so
        /// writing it directly skips DownloadUrl's notification.
        /// </summary>
        private long _fileSize { get; set; }
        public string _downloadUrl { get; set; }
        private string _patchPath { get; set; }
        private string _patchKBUrl { get; set; }
        private string _currentProductVersion { get; set; }
        public long FileSize
        {
            get { return this._fileSize; }
            set
            {
                // Setting FileSize to 500 and then to 500 again raises only one FileSize event.
                if (this._fileSize != value)
                {
                    this._fileSize = value;
                    OnPropChanged("FileSize");
                }
            }
        }
        public string FinalVersion
        {
            get { return this._finalVersion; }
            set
            {
                // CompareOrdinal treats two nulls as equal, so null to null stays silent, while
                // null to "" counts as a change and notifies.
                if (String.CompareOrdinal(this._finalVersion, value) != 0)
                {
                    this._finalVersion = value;
                    OnPropChanged("FinalVersion");
                }
            }
        }
        /// <summary>
        /// The backing field _minimunVersion is public, as is _finalVersion. Assigning either one
        /// directly bypasses the notification.
        /// </summary>
        public string MinimunVersion
        {
            get { return this._minimunVersion; }
            set
            {
                if (String.CompareOrdinal(this._minimunVersion, value) != 0)
                {
                    this._minimunVersion = value;
                    OnPropChanged("MinimunVersion");
                }
            }
        }
        public string PatchName
        {
            get { return this._patchName; }
            set
            {
                if (String.CompareOrdinal(this._patchName, value) != 0)
                {
                    this._patchName = value;
                    OnPropChanged("PatchName");
                }
            }
        }
        public string PatchStatus
        {
            get { return this._patchStatus; }
            set
            {
                if (String.CompareOrdinal(this._patchStatus, value) != 0)
                {
                    this._patchStatus = value;
                    OnPropChanged("PatchStatus");
                }
            }
        }
        public UpdateState CurrentUpdateState
        {
            get
            {
                return this._currentUpdateState;
            }

            set
            {
                if (this._currentUpdateState != value)
                {
                    this._currentUpdateState = value;
                    OnPropChanged("CurrentUpdateState");
                }
            }
        }
        public ixreRioproduct Product
        {
            get
            {
                return this._product;
            }

            set
            {
                // Uses the != of ixreRioproduct, so whether a different instance with equal
                // content notifies depends on that type.
                if (this._product != value)
                {
                    this._product = value;
                    OnPropChanged("Product");
                }
            }
        }
        /// <summary>
        /// Despite its name, this holds an ixreRioproduct and uses the same != comparison as
        /// Product.
        /// </summary>
        public ixreRioproduct ProductVersion
        {
            get
            {
                return this._productVersion;
            }

            set
            {
                if (this._productVersion != value)
                {
                    this._productVersion = value;
                    OnPropChanged("ProductVersion");
                }
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // Application.Current must be an App with a VM, or the member access throws. The
                // assignment goes ahead when no install is running, or whenever a download is
                // running. For example, installing true and downloading false means the whole
                // assignment is ignored, with no events. Installing true and downloading true lets
                // it through.
                if (!(System.Windows.Application.Current as App).VM.IsInstallingPatchesNow || (System.Windows.Application.Current as App).VM.IsDownLoadingPatchesNow)
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                    }
                    OnPropChanged("IsSelected");
                    // Fire notify event regardless of change value
                    if (IsSelectedChanged != null)
                    {
                        // The sender is this patch and the args are empty, so handlers must read
                        // IsSelected to learn the new state.
                        IsSelectedChanged(this, new EventArgs());
                    }
                }
                
            }
        }
        public bool IsCheckBoxEnable
        {
            get
            {
                return _isCheckBoxEnable;
            }

            set
            {
                if (_isCheckBoxEnable != value)
                {
                    _isCheckBoxEnable = value;
                    OnPropChanged("IsCheckBoxEnable");
                }
            }
        }

        /// <summary>
        /// Exposes the public _downloadUrl field and notifies only on an ordinal difference.
        /// </summary>
        public string DownloadUrl
        {
            get
            {
                return _downloadUrl;
            }

            set
            {
                if (String.CompareOrdinal(this._downloadUrl, value) != 0)
                {
                    this._downloadUrl = value;
                    OnPropChanged("DownloadUrl");
                }
            }
        }
        /// <summary>
        /// Starts false because of the field initializer.
        /// </summary>
        public bool IsPatchFromWeb
        {
            get
            {
                return _isPatchFromWeb;
            }

            set
            {
                if (_isPatchFromWeb != value)
                {
                    _isPatchFromWeb = value;
                    OnPropChanged("IsPatchFromWeb");
                }
            }
        }
        public string PatchPath
        {
            get
            {
                return this._patchPath;
            }
            set
            {
                if (String.CompareOrdinal(this._patchPath, value) != 0)
                {
                    this._patchPath = value;
                    OnPropChanged("PatchPath");
                }
            }
        }
        public string PatchKBUrl
        {
            get
            {
                return this._patchKBUrl;
            }
            set
            {
                if (String.CompareOrdinal(this._patchKBUrl, value) != 0)
                {
                    this._patchKBUrl = value;
                    OnPropChanged("PatchKBUrl");
                }
            }
        }
        public string CurrentProductVersion
        {
            get
            {
                return this._currentProductVersion;
            }
            set
            {
                if (String.CompareOrdinal(this._currentProductVersion, value) != 0)
                {
                    this._currentProductVersion = value;
                    OnPropChanged("CurrentProductVersion");
                }
            }
        }
        #endregion Properties
        #region Fields
        /// <summary>
        /// CurrentUpdateState starts as Idle, because Idle is the first enum member and therefore
        /// the default value.
        /// </summary>
        public enum UpdateState { Idle, Processing, DownloadedOk, DownloadFailed, Installing, InstallOk, InstallFailed,UpToDate, Downloading, DownloadAvailable }
        private string _patchName;
        private string _patchStatus;
        private ixreRioproduct _product;
        private ixreRioproduct _productVersion;
        /// <summary>
        /// These start true, so a new patch is selected and its checkbox enabled before any setter
        /// runs.
        /// </summary>
        private bool _isSelected = true;
        private bool _isCheckBoxEnable = true;
        public string _minimunVersion;
        public string _finalVersion;
        private bool _isPatchFromWeb = false;
        /// <summary>
        /// Never initialized explicitly, so it holds Idle until CurrentUpdateState is set.
        /// </summary>
        private IxreRioPatch.UpdateState _currentUpdateState;
        #endregion Fields

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only from the IsSelected setter, and also when the new value equals the old one.
        /// </summary>
        public event EventHandler IsSelectedChanged;
        private void OnPropChanged(string propName)
        {
            // With no subscribers this does nothing. Callers pass the property names as literal
            // strings, so a rename must update the string too.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion Events

    }
}
