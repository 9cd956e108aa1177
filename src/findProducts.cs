/*  
	Finds all of the product names from the registry
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace dalviLia
{
    /// <summary>
    /// Reads installed product entries under the Setup\Products registry key, once for the 32-bit
    /// view and, on a 64-bit OS, again for the 64-bit view.
    /// </summary>
    public class findProducts
    {
        //store the list of keys for 32 bit
        private ObservableCollection<string> _lst32ixreRioproductsKeysCollection = new ObservableCollection<string>();
        //store the list of BelneLia installed products for 32 bit
        private ObservableCollection<ixreRioproduct> _lst32ixreRioproducts = new ObservableCollection<ixreRioproduct>();
        //store the list of keys for 64 bit
        private ObservableCollection<string> _lst64ixreRioproductsKeysCollection = new ObservableCollection<string>();
        //store the list of BelneLia installed products for 64 bit
        private ObservableCollection<ixreRioproduct> _lst64ixreRioproducts = new ObservableCollection<ixreRioproduct>();

        private bool flag64bit;

        public findProducts()
        {
            InitializefindProducts();
        }

        /// <summary>
        /// A list of ixreRio products installed on the system for 32 bit
        /// </summary>
        public ObservableCollection<ixreRioproduct> Lst32ixreRioproductss
        {
            get { if (_lst32ixreRioproducts == null) InitializefindProducts(); return _lst32ixreRioproducts; }

        }
        /// <summary>
        /// A list of ixreRio products installed on the system for 64 bit
        /// </summary>
        public ObservableCollection<ixreRioproduct> Lst64ixreRioproductss
        {
            get { if (_lst64ixreRioproducts == null) InitializefindProducts(); return _lst64ixreRioproducts; }
        }

        /// <summary>
        /// A missing key or a failed enumeration leaves the matching list as the empty collection
        /// it started with.
        /// </summary>
        private void InitializefindProducts()
        {
            string aspenProdReg32bit = @"SOFTWARE\BelneLia\Setup\Products";//registry location for ixreRio products in 32 bit Operating system
            _lst32ixreRioproductsKeysCollection = GetRegKeysCollection(aspenProdReg32bit);
            if (_lst32ixreRioproductsKeysCollection != null)
            {
                _lst32ixreRioproducts = GetEachAspenProdInfo(_lst32ixreRioproductsKeysCollection, aspenProdReg32bit);

            }

            if (bool64BitOs())
            {
                // Must be set before GetRegKeysCollection, which picks the 64-bit registry view
                // from this flag; the first call above ran with it false and so read the 32-bit
                // view.
                flag64bit = true;
                string aspenProdReg64bit = @"SOFTWARE\BelneLia\Setup\Products";//registry location for ixreRio products in 64 bit Operating system
                _lst64ixreRioproductsKeysCollection = GetRegKeysCollection(aspenProdReg64bit);
                if (_lst64ixreRioproductsKeysCollection != null)
                {
                    _lst64ixreRioproducts = GetEachAspenProdInfo(_lst64ixreRioproductsKeysCollection, aspenProdReg64bit);

                }

            }
        }

        /// <summary>
        /// To check if the current OS is 64 bit Operating System
        /// </summary>
        /// <returns>true if 64 bit OS, else false</returns>
        private bool bool64BitOs()
        {
            return Environment.Is64BitOperatingSystem;
        }


        /// <summary>
        /// Will find BelneLia Product keys from the registry and return them as a collection
        /// </summary>
        /// <param name="prodRegistry">Registry path to BelneLia Products</param>
        /// <returns>The List of BelneLia Product keys installed on the client system</returns>
        private ObservableCollection<string>GetRegKeysCollection(string prodRegistry)
        {
            ObservableCollection<string> lstProd = new ObservableCollection<string>();
            RegistryKey localMachineRegestryRoot = null;
            // The view decides whether WOW6432Node redirection applies on a 64-bit OS.
            if (!flag64bit)
            {
                localMachineRegestryRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            else
            {
                localMachineRegestryRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }

            RegistryKey subkeyContainsProd = localMachineRegestryRoot.OpenSubKey(prodRegistry);
            
            lstProd = GetProductList(subkeyContainsProd, lstProd);
            if (subkeyContainsProd != null)
                subkeyContainsProd.Close();
            return lstProd;

        }

        /// <summary>
        /// Returns the list of product keys
        /// </summary>
        /// <param name="subkeyContainsProd">the registry key which contains list of products</param>
        /// <param name="lstProd">collection to update</param>
        /// <returns>the list of product keys</returns>
        private ObservableCollection<string> GetProductList(RegistryKey subkeyContainsProd,ObservableCollection<string> lstProd )
        {
            if (subkeyContainsProd == null)
            {
                return null;
            }
            try
            {
                foreach (string key in subkeyContainsProd.GetSubKeyNames())
                {
                    lstProd.Add(key);
                }
                return lstProd;
            }
            catch (Exception)
            {

                return null;
            }
           
        }

        /// <summary>
        /// Returns the collection for the product title from the registry
        /// </summary>
        /// <param name="lstAspenProd">List of registry keys containing BelneLia products</param>
        /// <param name="aspenProdRegistry">Registry key to BelneLia product</param>
        /// <returns>the list of BelneLia products installed on the client</returns>
        private ObservableCollection<ixreRioproduct> GetEachAspenProdInfo( ObservableCollection<string> lstAspenProd, string aspenProdRegistry)
        {
            ObservableCollection<ixreRioproduct> lstAspenProds= new ObservableCollection<ixreRioproduct>();
            foreach (string aspenRegKey in lstAspenProd)
            {
                ixreRioproduct aspenProd = new ixreRioproduct();
                aspenProd.AspenTitle= GetEachProdValue(aspenProdRegistry + @"\" + aspenRegKey, "ATProductTitle");
                aspenProd.AspenVersion= GetEachProdValue(aspenProdRegistry + @"\" + aspenRegKey, "ATProductVersion");
                aspenProd.ProductVersion = GetEachProdValue(aspenProdRegistry + @"\" + aspenRegKey, "ProductVersion");
                aspenProd.InstalledProductCode= GetEachProdValue(aspenProdRegistry+ @"\" + aspenRegKey, "ProductCode");
                aspenProd.AspenInstallDate= GetEachProdValue(aspenProdRegistry + @"\" + aspenRegKey, "AspenInstallDate");
                if (!string.IsNullOrEmpty(aspenProd.AspenTitle))
                {
                    lstAspenProds.Add(aspenProd);
                }
            }           
            return new ObservableCollection<ixreRioproduct>(lstAspenProds.OrderBy(product => product.AspenTitle));
        }

        /// <summary>
        /// Get the PRoduct title from the product code registry
        /// </summary>
        /// <param name="pathToSpecificProd">Path to the product registry</param>
        /// <param name="KeyName">key of the product</param>
        /// <returns>the product name</returns>
        private string GetEachProdValue(string pathToSpecificProd, string KeyName)
        {

            // The values are read from the same registry view as the product keys were listed.
            RegistryKey localMachineRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, flag64bit ? RegistryView.Registry64 : RegistryView.Registry32);
            RegistryKey specificProduct = localMachineRoot.OpenSubKey(pathToSpecificProd);
            try
            {
                return Convert.ToString(specificProduct.GetValue(KeyName));
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (specificProduct != null)
                    specificProduct.Close();
            }
        }
    }

}
