/*
 * Reads and writes per-user preferences as named values under one current-user registry subkey,
 * which is opened on first use and kept open. String getters return the stored value as text, or
 * null when it is absent. The error-reporting getter writes a default of true first, so it never
 * sees a missing value.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace ObriVia.Common.Utilities
{
    public static class RegistryUtility
    {
        #region Variables

        private const string RootSubkey = @"SOFTWARE\Northwind Studio\Northwind Tool";

        private const string UserKeyName = "User";
        private const string EmailKeyName = "Email";
        private const string LatestVersionPopupKeyName = "LatestVersionPopup";
        private const string ErrorReportingEnabledKeyName = "ErrorReportingEnabled";
        /// <summary>
        /// Null until SubKey is first read, then reused by every later call.
        /// </summary>
        private static RegistryKey _subKey;

        #endregion

        #region Properties

        private static RegistryKey SubKey
        {
            // CreateSubKey opens the key if it exists and creates it otherwise, and returns it
            // writable, so the Set methods also work on a first run.
            get { return _subKey ?? (_subKey = Registry.CurrentUser.CreateSubKey(RootSubkey)); }
        }

        #endregion

        #region Functions

        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        public static string GetUser()
        {
            // The null-conditional turns a missing value into null instead of throwing on
            // ToString.
            return SubKey.GetValue(UserKeyName)?.ToString();
        }

        public static void SetUser(string value)
        {
            SubKey.SetValue(UserKeyName, value);
        }

        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        public static string GetEmail()
        {
            return SubKey.GetValue(EmailKeyName)?.ToString();
        }

        public static void SetEmail(string value)
        {
            SubKey.SetValue(EmailKeyName, value);
        }

        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        public static string GetLatestVersionPopup()
        {
            return SubKey.GetValue(LatestVersionPopupKeyName)?.ToString();
        }

        public static void SetLatestVersionPopup(string value)
        {
            SubKey.SetValue(LatestVersionPopupKeyName, value);
        }

        public static bool GetErrorReportingEnabled()
        {
            if (SubKey.GetValue(ErrorReportingEnabledKeyName) == null)
            {
                // Stores true on first read, so reporting defaults to on and the second GetValue
                // below is not null.
                SetErrorReportingEnabled(true);
            }

            return bool.Parse(SubKey.GetValue(ErrorReportingEnabledKeyName).ToString());
        }

        public static void SetErrorReportingEnabled(bool value)
        {
            // SetValue stores a bool as its ToString text, such as "True", which bool.Parse in the
            // getter reads back.
            SubKey.SetValue(ErrorReportingEnabledKeyName, value);
        }

        #endregion
    }
}
