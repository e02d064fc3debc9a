using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using GarreNex.Data.Model;

namespace GarreNex
{
    /// <summary>
    /// Where the directory and the person-to-visit search look people up.
    /// </summary>
    public enum DirectorySourceEnum
    {
        SFB,
        Teams
    }

    /// <summary>
    /// The kiosk settings in the form the screens read them, made from settings.xml by
    /// SettingsManager.ReadSettings: flags are bools and paths are full paths.
    /// </summary>
    public class AppSettings
    {
        public LoginCredential LoginCredentials { get; set; }
        public string WelcomeBanner { get; set; }
        public string MainPageVideoIntro { get; set; }
        public int CallTimeoutInSeconds { get; set; }
        public List<OpenRelay> OpenRelays { get; set; }
        public List<LanguageSettingItem> LanguageSettings { get; set; }
        public List<CompanyContact> Companies { get; set; }
        public List<ButtonVideoContactWrapper> SettingContacts { get; set; }
        public bool IsMultipleDirectories { get; set; }
        public bool ShowSearchDir { get; set; }
        public bool ShowRegistration { get; set; }
        public bool ShowGarreNexVideo { get; set; }
        public bool ShowRegistrationEnableNotification { get; set; }
        public bool printBadges { get; set; }
        public string labelTypeForPrintBadges { get; set; }
        public string sharepointDomain { get; set; }
        public string siteName { get; set; }
        public string listName { get; set; }
        public string tenant { get; set; }
        public RegisterFieldsRequired RequiredFields { get; set; }
        /// <summary>
        /// As the file has them; the registration page turns them into visibilities.
        /// </summary>
        public RegisterFields RegistrationDisplayFields { get; set; }
        public DirectorySourceEnum DirectorySourceEnum { get; set; }
    }

    /// <summary>
    /// One language of the kiosk, with its texts loaded.
    /// </summary>
    public class LanguageSettingItem
    {
        public string code { get; set; }
        public string flag { get; set; }
        public XDocument doc { get; set; }
    }

    /// <summary>
    /// Which registration fields must be filled.
    /// </summary>
    public class RegisterFieldsRequired
    {
        public bool FirstName { get; set; }
        public bool LastName { get; set; }
        public bool Email { get; set; }
        public bool CompanyName { get; set; }
        public bool LicensePlate { get; set; }
        public bool PersonToVisit { get; set; }
    }

    /// <summary>
    /// A company of the building: its logo and the people of its directory, from Skype for
    /// Business (the contact group named after the company) or from Teams (its Azure AD group).
    /// </summary>
    public class CompanyContact
    {
        public string Name { get; set; }
        public string Logo { get; set; }
        public string AzureADGroup { get; set; }
        public ObservableCollection<ContactWrapper> Contacts { get; set; } = new ObservableCollection<ContactWrapper>();
        public List<GraphUser> GraphUsers { get; set; }
    }
}
