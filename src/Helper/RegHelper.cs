/*
 * Reads product and checker-module settings from the HKEY_LOCAL_MACHINE registry hive, and returns
 * an empty string or zero when a key or value is missing. Each getter opens its subkey into the
 * shared mRegKey field, reads one named value with a default, and closes the key again, so no
 * handle stays open between calls. GetProductLicensed builds on GetProductSerial by matching the
 * stored serial against a fixed pattern.
 */
namespace AITranslate.Helper
{
    using AITranslate.Constants;
    using Microsoft.Win32;
    using System;
    using System.Text.RegularExpressions;

    public class RegHelper
    {
        #region Reg_keys

        /// <summary>
        /// Subkey path under HKEY_LOCAL_MACHINE that every product getter reads; the checker path
        /// below is a separate key used only by GetCheckerModulePath.
        /// </summary>
        private readonly string KEY_PRODUCT = "SOFTWARE\\DalleTia_Corp\\GPT\\ProductInfo";
        private readonly string KEY_CHECKER = "SOFTWARE\\DalleTia_Corp\\GalveVik";

        // open key
        RegistryKey mRegKey = null;

        #endregion

        #region functions

        public string GetProductName()
        {
            string result = "";

            mRegKey = Registry.LocalMachine.OpenSubKey(KEY_PRODUCT);
            if (mRegKey != null)
            {
                // GetValue gives back the "" default only when the value name is absent; when the
                // name exists, the cast expects a string-typed registry value.
                result = (string)mRegKey.GetValue("ProductName", "");
                mRegKey.Close();
            }

            return result;
        }

        public int GetProductVersion()
        {
            int result = 0;

            mRegKey = Registry.LocalMachine.OpenSubKey(KEY_PRODUCT);
            if (mRegKey != null)
            {
                // The int cast expects a DWORD value, and a missing name yields the default 0.
                result = (int)mRegKey.GetValue("ProductVersion", 0);
                mRegKey.Close();
            }

            return result;
        }

        public int GetProductType()
        {
            int result = 0;

            mRegKey = Registry.LocalMachine.OpenSubKey(KEY_PRODUCT);
            if (mRegKey != null)
            {
                result = (int)mRegKey.GetValue("ProductType", 0);
                mRegKey.Close();
            }

            return result;
        }

        public string GetProductInstallPath()
        {
            string result = "";

            mRegKey = Registry.LocalMachine.OpenSubKey(KEY_PRODUCT);
            if (mRegKey != null)
            {
                result = (string)mRegKey.GetValue("InstallFolder", "");
                mRegKey.Close();
            }

            return result;
        }

        public string GetProductSerial()
        {
            string result = "";

            mRegKey = Registry.LocalMachine.OpenSubKey(KEY_PRODUCT);
            if (mRegKey != null)
            {
                result = (string)mRegKey.GetValue("SerialNo", "");
                mRegKey.Close();
            }

            return result;
        }

        public bool GetProductLicensed()
        {
            bool result = false;
            string serialNo = this.GetProductSerial();
            // A null or empty serial returns false before the regex is built.
            if (String.IsNullOrEmpty(serialNo)) return result;

            // From the start of the string, the pattern needs non-hyphen characters ending in two
            // digits, a hyphen, another non-hyphen group, a hyphen, exactly seven digits and then
            // a space at the end, so "AB12-CD-1234567 " matches and "AB12-CD-1234567" does not.
            result = new Regex(@"^[^-]+?[0-9]{2}-[^-]+?-[0-9]{7} $").IsMatch((string)serialNo);
            return result;
        }

        public string GetCheckerModulePath()
        {
            string result = "";

            // Reads from the checker key, not the product key.
            mRegKey = Registry.LocalMachine.OpenSubKey(KEY_CHECKER);
            if (mRegKey != null)
            {
                result = (string)mRegKey.GetValue("InstallPath", "");
                mRegKey.Close();
            }

            return result;
        }

        #endregion
    }
    
}
