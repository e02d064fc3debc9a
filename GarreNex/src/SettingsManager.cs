/*
 * Builds the kiosk's AppSettings from the XML settings file in the shared settings folder. It also
 * turns text flags into booleans, resolves media paths against the program folder, loads each
 * language document and groups staff addresses into call cascades. ReadSettings does all of this
 * in one pass and is the only method that uses the private helpers. getSettingDir is also used to
 * find every language file, so those files must sit beside settings.xml.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GarreNex
{
    /// <summary>
    /// Finds the kiosk's settings files in the folder the installer fills, and reads settings.xml.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// A file name resolves to CommonApplicationData\&lt;appName&gt;; a full path stays as it is.
        /// </summary>
        public string getSettingDir(string fileName)
        {
            // The appName key must exist in the application config. Path.Combine does not accept a
            // null part.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                         ConfigurationManager.AppSettings["appName"]);
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Converts a text value to milliseconds, so "30" gives 30000. Text that is not a number
        /// makes int.Parse throw. Values up to 2147483 seconds fit in an int.
        /// </summary>
        public static int ConvertSecondsToMillSeconds(string seconds)
        {
            return int.Parse(seconds) * 1000;
        }

        /// <summary>
        /// Compares after trimming and ignoring case, so " TRUE " counts as true. Null, "1" and
        /// "yes" all count as false.
        /// </summary>
        internal static bool isTrue(string flag)
        {
            return string.Equals(flag?.Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Leading slashes are stripped so that Path.Combine does not treat "\videos\intro.mp4" as
        /// rooted; it becomes BaseDirectory\videos\intro.mp4. Blank input gives null.
        /// </summary>
        private static string fromAppDirectory(string path)
        {
            return string.IsNullOrWhiteSpace(path) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('\\', '/'));
        }

        public AppSettings ReadSettings(string fileName)
        {
            GarreNexSettings file = XMLManagement<GarreNexSettings>.ReadFromXML(getSettingDir(fileName));
            // Text flags go through isTrue, and other values are copied unchanged.
            // DirectorySourceEnum is Teams only for "Teams", ignoring case and whitespace.
            // Anything else, including null, gives SFB.
            var settings = new AppSettings
            {
                LoginCredentials = file.logincredentials,
                WelcomeBanner = file.WelcomeBanner,
                MainPageVideoIntro = fromAppDirectory(file.MainPageVideoIntro),
                CallTimeoutInSeconds = file.CallTimeoutInSeconds,
                OpenRelays = file.OpenRelays ?? new List<OpenRelay>(),
                IsMultipleDirectories = isTrue(file.IsMultipleDirectories),
                ShowSearchDir = isTrue(file.ShowSearchDir),
                ShowRegistration = isTrue(file.ShowRegistration),
                ShowGarreNexVideo = isTrue(file.ShowGarreNexVideo),
                ShowRegistrationEnableNotification = file.ShowRegistrationEnableNotification,
                printBadges = file.printBadges,
                labelTypeForPrintBadges = file.labelTypeForPrintBadges,
                sharepointDomain = file.sharepointDomain,
                siteName = file.siteName,
                listName = file.listName,
                tenant = file.tenant,
                RegistrationDisplayFields = file.RegistrationDisplayFields,
                DirectorySourceEnum = string.Equals(file.DirectoryLookupConnection?.Trim(), "Teams", StringComparison.OrdinalIgnoreCase)
                    ? DirectorySourceEnum.Teams : DirectorySourceEnum.SFB
            };

            // Each language file resolves through getSettingDir, so it lives in the settings
            // folder. ToList loads every document now, so one missing or malformed file makes
            // ReadSettings throw.
            settings.LanguageSettings = (file.Languages ?? new List<Language>()).Select(l => new LanguageSettingItem
            {
                code = l.code,
                flag = l.flag,
                doc = XDocument.Load(getSettingDir(l.file))
            }).ToList();

            // Logos resolve against the program folder, not the settings folder.
            settings.Companies = (file.companies ?? new List<InstallerModule.company>()).Select(c => new CompanyContact
            {
                Name = c.name,
                Logo = fromAppDirectory(c.logo),
                AzureADGroup = c.AzureADGroup
            }).ToList();

            // Each contact is one staff button; its addresses are called in file order, and the
            // last one ends the cascade.
            settings.SettingContacts = new List<ButtonVideoContactWrapper>();
            foreach (Contact contact in file.Contacts ?? new List<Contact>())
            {
                var button = new ButtonVideoContactWrapper
                {
                    CascadeVideoContacts = (contact.sipaddress ?? new List<string>())
                        .Select(sip => new VideoContact { Sipaddress = sip.Trim(), TextButton = contact.index }).ToList()
                };
                // A contact without addresses still adds a button, with an empty cascade.
                if (button.CascadeVideoContacts.Count > 0)
                {
                    // With addresses a, b and c, only c gets the flag.
                    button.CascadeVideoContacts.Last().IsLastIndexInCascadeList = true;
                }
                settings.SettingContacts.Add(button);
            }

            // When the section is missing, an empty RegisterFields stands in so the reads below
            // never dereference null.
            RegisterFields required = file.RegistrationRequiredFields ?? new RegisterFields();
            settings.RequiredFields = new RegisterFieldsRequired
            {
                FirstName = isTrue(required.FirstName),
                LastName = isTrue(required.LastName),
                Email = isTrue(required.Email),
                CompanyName = isTrue(required.CompanyName),
                LicensePlate = isTrue(required.LicensePlate),
                PersonToVisit = isTrue(required.PersonToVisit)
            };
            return settings;
        }
    }
}
