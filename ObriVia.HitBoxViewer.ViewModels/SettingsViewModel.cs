/*
 * Loads the user name, e-mail and error-reporting flag from the registry when the screen is built,
 * exposes them as bindable properties, and writes them back when the screen closes. The
 * constructor also reads the executing assembly's product and informational-version attributes to
 * build a Version string, which feeds into Title.
 */
using Caliburn.Micro;
using ObriVia.Common.Utilities;
using System;
using System.Reflection;
using System.Windows;

namespace ObriVia.HitBoxViewer.ViewModels
{
    public class SettingsViewModel : Screen
    {
        public string Title { get; private set; }

        public string Version { get; }

        private string _username;

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                // Returning early on an equal value means a change notification fires only on a
                // real edit; Email and IsErrorReportingEnabled use the same pattern.
                if (value == _username)
                {
                    return;
                }

                _username = value;
                NotifyOfPropertyChange(() => Username);
            }
        }

        private string _email;

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                if (value == _email)
                {
                    return;
                }

                _email = value;
                NotifyOfPropertyChange(() => Email);
            }
        }

        private bool _isErrorReportingEnabled;

        public bool IsErrorReportingEnabled
        {
            get
            {
                return _isErrorReportingEnabled;
            }
            set
            {
                if (value == _isErrorReportingEnabled)
                {
                    return;
                }

                _isErrorReportingEnabled = value;
                NotifyOfPropertyChange(() => IsErrorReportingEnabled);
            }
        }

        /// <summary>
        /// The three backing fields are saved before the base close runs, whatever dialogResult is,
        /// so closing the screen always stores its current values.
        /// </summary>
        public override void TryClose(bool? dialogResult = null)
        {
            RegistryUtility.SetUser(_username);
            RegistryUtility.SetEmail(_email);
            RegistryUtility.SetErrorReportingEnabled(_isErrorReportingEnabled);
            base.TryClose(dialogResult);
        }

        public SettingsViewModel()
        {
            DisplayName = Application.Current.TryFindResource("SettingsTitle").ToString();
            Username = RegistryUtility.GetUser();
            Email = RegistryUtility.GetEmail();

            var versionAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            var productAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            // Version is built only when the informational-version attribute is present; otherwise
            // it stays null, because a get-only property can be set only in the constructor.
            if (versionAttributes.Length != 0)
            {
                Version =
                    $"{((AssemblyProductAttribute)productAttributes[0]).Product} Revision:{((AssemblyInformationalVersionAttribute)versionAttributes[0]).InformationalVersion} {(Environment.Is64BitProcess ? "64 bit" : "32 bit")} - {Assembly.GetExecutingAssembly().ImageRuntimeVersion}";
            }
            IsErrorReportingEnabled = RegistryUtility.GetErrorReportingEnabled();
            // Title joins the literal "Settings", the "Title" resource and Version, giving
            // "Settings <title> : <version>"; when Version is null, Title ends in " : ".
            Title = $"Settings {Application.Current.TryFindResource("Title")} : {Version}";
        }
    }
}
