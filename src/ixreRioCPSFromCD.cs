/*
 * Plain data holders with no logic. IgnorePatch binds ixreRioCPSFromCD rows to its list, and
 * findProducts fills ixreRioproduct from the registry values of each installed product.
 */
using System;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Forms;

namespace dalviLia
{
    public class ixreRioCPSFromCD
        {

            public String cPName { get; set; }

            public String productName { get; set; }

            public String productCode { get; set; }

            public String ixreRioVersionCP { get; set; }

            public String cPEXE { get; set; }

            /// <summary>
            /// Set by the list's check boxes and by IgnorePatch's header box; it raises no change
            /// notice.
            /// </summary>
            public bool isSelected { get; set; }

            public String patchDirectory { get; set; }

        }

        public class ixreRioproduct
        {
            public String AspenTitle { get; set; }
            public String AspenVersion { get; set; }
            public String InstalledProductCode { get; set; }
            public String AspenInstallDate { get; set; }
            public string ProductVersion { get; set; }

        }
}
