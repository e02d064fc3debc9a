/*
 * Defines the classes that XmlSerializer maps to and from a settings document, with
 * GarreNexSettings as the top object. Its scalar properties become child elements, while its lists
 * and RegisterFields members nest the other types declared alongside it. Many switches are typed
 * as string rather than bool, so their text is carried exactly as written and callers decide what
 * it means. Because XMLManagement<T> is generic, it can load or save this graph as a whole.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarreNex
{
    /// <summary>
    /// The document's root element must be named root rather than GarreNexSettings, or
    /// deserialization fails.
    /// </summary>
    [XmlRoot("root")]
    public class GarreNexSettings
    {
        [XmlElement]
        public LoginCredential logincredentials { get; set; }

        [XmlElement]
        public string AllowVoiceRecognition { get; set; }

        [XmlElement]
        public string WelcomeBanner { get; set; }
        [XmlElement]
        public string MainPageVideoIntro { get; set; }

        /// <summary>
        /// Because this is an int, the element must hold a whole number or the whole document fails
        /// to load.
        /// </summary>
        [XmlElement]
        public int CallTimeoutInSeconds { get; set; }

        /// <summary>
        /// With no array attribute, XmlSerializer wraps these items in a companies element, and
        /// each child is named after the item type, such as company.
        /// </summary>
        public List<InstallerModule.company> companies { get; set; }
        public List<Language> Languages { get; set; }

        [XmlElement]
        public string ShowSearchDir { get; set; }

        /// <summary>
        /// These are stored as a Contacts wrapper holding Contact elements, and OpenRelays and
        /// Languages follow the same pattern.
        /// </summary>
        public List<Contact> Contacts { get; set; }
        public List<OpenRelay> OpenRelays { get; set; }

        [XmlElement]
        public string BlinkButton { get; set; }

        [XmlElement]
        public string ShowSearchFavOnly { get; set; }

        [XmlElement]
        public string ShowRegistration { get; set; }

        [XmlElement]
        public string ShowRegistrationLogo { get; set; }

        [XmlElement]
        public string ShowContactCardDisplayNameOnly { get; set; }

        [XmlElement]
        public string DirectoryLookupConnection { get; set; }

        [XmlElement]
        public string siteName { get; set; }

        [XmlElement]
        public string listName { get; set; }

		[XmlElement]
		public string tenant { get; set; }

        [XmlElement]
        public string GarreNexSearchScope { get; set; }

        /// <summary>
        /// Both properties share one type, so only the element name decides which set a block
        /// fills, and each field keeps its value as text.
        /// </summary>
        public RegisterFields RegistrationDisplayFields { get; set; }
        public RegisterFields RegistrationRequiredFields { get; set; }

        [XmlElement]
        public string IsMultipleDirectories { get; set; }

        [XmlElement]
        public string ShowGarreNexVideo { get; set; }

        /// <summary>
        /// Unlike the string switches above, these bool elements must hold XML boolean text such as
        /// true, false, 1 or 0, or loading fails.
        /// </summary>
        [XmlElement]
        public bool ShowRegistrationEnableNotification { get; set; }

        [XmlElement]
        public bool ShowRegistrationEnableCheckout { get; set; }

        [XmlElement]
        public bool printBadges { get; set; }
        [XmlElement]
        public string labelTypeForPrintBadges { get; set; }

        [XmlElement]
        public string sharepointDomain { get; set; }
    }

    public class RegisterFields
    {
        [XmlElement]
        public string FirstName { get; set; }

        [XmlElement]
        public string LastName { get; set; }

        [XmlElement]
        public string Email { get; set; }

        [XmlElement]
        public string CompanyName { get; set; }

        [XmlElement]
        public string LicensePlate { get; set; }

        [XmlElement]
        public string PersonToVisit { get; set; }
    }

    public class WebService
    {
        /// <summary>
        /// url is read from an attribute of the webservice element, not from its content.
        /// </summary>
        [XmlAttribute]
        public string url { get; set; }
    }

    public class OpenRelay
    {
        [XmlElement]
        public WebService webservice { get; set; }

        /// <summary>
        /// These are stored as an OpenCommands wrapper whose items are opencommand elements, each
        /// holding one string.
        /// </summary>
        [XmlArray("OpenCommands")]
        [XmlArrayItem("opencommand")]
        public List<string> OpenCommands
        {
            get;
            set;
        }
    }

    public class LoginCredential
    {
        /// <summary>
        /// All three values are attributes on the logincredentials element rather than child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public string username { get; set; }

        [XmlAttribute]
        public string windowsusername { get; set; }

        [XmlAttribute]
        public string password { get; set; }
    }

    public class Reception
    {
        [XmlAttribute]
        public string sipaddress { get; set; }

        [XmlAttribute]
        public string label { get; set; }
    }

    public class ReceptionVideoIntro
    {
        [XmlElement]
        public string file { get; set; }
        [XmlElement]
        public string code { get; set; }
    }

    public class ContactDirVideoIntro
    {
        [XmlElement]
        public string file { get; set; }
        [XmlElement]
        public string code { get; set; }
    }

    public class Language
    {
        [XmlElement]
        public string file { get; set; }
        [XmlElement]
        public string code { get; set; }
        [XmlElement]
        public string flag { get; set; }
    }

    public class Contact
    {
        /// <summary>
        /// index is kept as attribute text and is never parsed as a number.
        /// </summary>
        [XmlAttribute]
        public string index { get; set; }

        /// <summary>
        /// XmlElement on a list drops the wrapper, so each sipaddress is a repeated element
        /// directly inside Contact, kept in document order.
        /// </summary>
        [XmlElement]
        public List<string> sipaddress { get; set; }
    }
}
