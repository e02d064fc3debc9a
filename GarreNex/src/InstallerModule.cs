/*
 * Runs as an installer action that, after the standard install steps, unpacks zip archives found
 * in the install's x64 folder, copies data files into a GarreNex folder under common application
 * data, merges the shipped settings and interface XML into any copies already there so earlier
 * values survive an upgrade, and places a shortcut on the shared desktop. OnAfterInstall drives
 * all of this and sets targetDir and localAppdata first; the copy helpers read both fields, so
 * they depend on that order. Each lifecycle override appends a line to logsuccesstext, and errors
 * go to per-step log files through createLog. The nested classes define the XML shape that
 * XMLManagement reads and writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;

namespace GarreNex
{
    [RunInstaller(true)]
    public partial class InstallerModule : Installer
    {
        /// <summary>
        /// Created by InitializeComponent and released in Dispose.
        /// </summary>
        private IContainer components;
        #region "Variables"
        /// <summary>
        /// Set in OnAfterInstall to the GarreNex folder under common application data, which is
        /// machine-wide rather than per user. Until then it is empty, and Path.Combine with it
        /// would yield the bare file name.
        /// </summary>
        private string localAppdata = "";
        /// <summary>
        /// Install folder taken from the INSTALLDIR context parameter. It is set in OnAfterInstall
        /// and read again in CreateShortcut.
        /// </summary>
        private string targetDir = "";
        /// <summary>
        /// Progress text collected across the lifecycle overrides. It is written to
        /// successInstall.log only when OnAfterInstall finishes without an exception; the error
        /// branches write only the exception text.
        /// </summary>
        private string logsuccesstext = "";
        #endregion
        #region "Constructor"
        public InstallerModule()
        {
            InitializeComponent();
            // Seeds the progress text so every success log starts with the same first line.
            logsuccesstext = logsuccesstext + "start log.." + Environment.NewLine;
        }
        #endregion
        #region "XML Classes"
        /// <summary>
        /// Root element of settings.xml. Most flags are plain strings, so the merge below compares
        /// them as text. A List property with no array attributes is written with XmlSerializer's
        /// default layout: a wrapper element named after the property, holding items named after
        /// the item type.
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

            [XmlElement]
            public int CallTimeoutInSeconds { get; set; }

            /// <summary>
            /// Serialized as a companies wrapper holding company elements, following the default
            /// list layout.
            /// </summary>
            public List<company> companies { get; set; }
            public List<Language> Languages { get; set; }

            [XmlElement]
            public string ShowSearchDir { get; set; }

            public List<Contact> Contacts { get; set; }

            [XmlElement]
            public WebService webservice { get; set; }
            /// <summary>
            /// XmlSerializer checks a ShouldSerialize method named after the property, so
            /// webservice is read from existing files but never written back. The merge copies its
            /// url into OpenRelays before saving, so the value is kept in the new structure.
            /// </summary>
            [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            public bool ShouldSerializewebservice() { return false; }

            [XmlArray("OpenCommands")]
            [XmlArrayItem("opencommand")]
            public List<string> OpenCommands { get; set; }
            /// <summary>
            /// Same pattern as webservice: old OpenCommands are read, used to build an OpenRelay
            /// during the merge, and then left out of the saved file.
            /// </summary>
            [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            public bool ShouldSerializeOpenCommands() { return false; }

            /// <summary>
            /// Each relay pairs its own web service url with its own command list. It takes the
            /// place of the top-level webservice and OpenCommands pair, which are no longer saved.
            /// </summary>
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
            /// Display and required registration fields share the RegisterFields shape. The merge
            /// fills them from the shipped file only when ShowRegistration already reads "true".
            /// </summary>
            public RegisterFields RegistrationDisplayFields { get; set; }
            public RegisterFields RegistrationRequiredFields { get; set; }

            [XmlElement]
            public string IsMultipleDirectories { get; set; }

            [XmlElement]
            public string ShowGarreNexVideo { get; set; }

            [XmlElement]
            public string ShowRegistrationEnableNotification { get; set; }

            [XmlElement]
            public string ShowRegistrationEnableCheckout { get; set; }

            [XmlElement]
            public string printBadges { get; set; }

            [XmlElement]
            public string labelTypeForPrintBadges { get; set; }

            [XmlElement]
            public string sharepointDomain { get; set; }
        }
        /// <summary>
        /// One string per registration field, each written as a child element of the same name.
        /// </summary>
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
        /// <summary>
        /// The merge sets a missing AzureADGroup or sipAddress to an empty string so that the
        /// element still appears when the file is saved.
        /// </summary>
        public class company
        {
            [XmlElement]
            public string name { get; set; }
            [XmlElement]
            public string logo { get; set; }
            [XmlElement]
            public string AzureADGroup { get; set; }
            [XmlElement]
            public string sipAddress { get; set; }
        }
        /// <summary>
        /// Stored as an attribute, so it appears as a webservice element with a url attribute.
        /// </summary>
        public class WebService
        {
            [XmlAttribute]
            public string url { get; set; }
        }
        public class OpenRelay
        {
            [XmlElement]
            public WebService webservice { get; set; }

            [XmlArray("OpenCommands")]
            [XmlArrayItem("opencommand")]
            public List<string> OpenCommands { get; set; }
        }
        public class LoginCredential
        {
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

        /// <summary>
        /// Two layouts map onto one class. A sipaddress attribute in an older file lands in
        /// sipaddressOld, while sipaddress child elements in a newer file fill the list. The merge
        /// moves the attribute value into the list and nulls sipaddressOld, and XmlSerializer omits
        /// a null attribute on save.
        /// </summary>
        public class Contact
        {
            [XmlAttribute]
            public string index { get; set; }

            [XmlElement]
            public List<string> sipaddress { get; set; }

            [XmlAttribute("sipaddress")]
            public string sipaddressOld { get; set; }
        }
        public class OldContactReception //added to migrate data from old version to new version
        {
            [XmlAttribute]
            public string index { get; set; }
            [XmlAttribute]
            public string sipaddress { get; set; }
        }

        /// <summary>
        /// Static load and save helpers for any XML-serializable type. Each call builds its own
        /// XmlSerializer for T.
        /// </summary>
        public class XMLManagement<T>
        {
            /// <summary>
            /// Returns the deserialized object or throws. A missing file or folder becomes a "Could
            /// not find" exception; any other failure, such as malformed XML, becomes a "Could not
            /// read" exception carrying the inner message. Callers in this class do not catch it,
            /// so a bad file stops the merge before anything is deleted.
            /// </summary>
            public static T ReadFromXML(string iPath)
            {
                T vOut = default(T);
                try
                {
                    using (StreamReader vReader = new StreamReader(iPath, Encoding.UTF8))
                    {
                        XmlSerializer vSerializer = new XmlSerializer(typeof(T));
                        vOut = (T)vSerializer.Deserialize(vReader);
                    }
                }
                catch (FileNotFoundException ex)
                {
                    throw new Exception("Could not find : " + iPath, ex);
                }
                catch (DirectoryNotFoundException ex)
                {
                    throw new Exception("Could not find : " + iPath, ex);
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not read XML file : " + iPath + "\n" + ex.Message, ex);
                }

                return vOut;
            }
            /// <summary>
            /// Writes the whole object to iPath, replacing any existing content because append is
            /// false. Encoding.UTF8 emits a byte order mark. A failure is reported through
            /// LoggingManager.log and then rethrown unchanged.
            /// </summary>
            public static void SaveToXML(string iPath, T val)
            {
                try
                {
                    using (StreamWriter fs = new StreamWriter(iPath, false, Encoding.UTF8))
                    {
                        XmlSerializer s = new XmlSerializer(typeof(T));
                        s.Serialize(fs, val);
                        fs.Close();
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.log.Error("Could not save XML file : " + iPath + "\n" + ex.Message, ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Root element of interface.xml. Every value is a string, and the merge copies each one
        /// only when it is missing from the existing file.
        /// </summary>
        [XmlRoot("root")]
        public class HelloInterfaceSetting
        {
            [XmlElement]
            public string MenuBackgroundColor { get; set; }

            [XmlElement]
            public string VideoIntroBackgroundColor { get; set; }

            [XmlElement]
            public string ContactCardBackgroudColor { get; set; }

            [XmlElement]
            public string CompanyBannerBackgroudColor { get; set; }

            [XmlElement]
            public string ReceptionBannerBackgroudColor { get; set; }

            [XmlElement]
            public string CompanyLogoMargin { get; set; }

            [XmlElement]
            public string CompanyLogoGridMargin { get; set; }

            [XmlElement]
            public string MainScreenTitleFontSize { get; set; }

            [XmlElement]
            public string MultipleCompaniesLookUpScreenTitleFontSize { get; set; }

            [XmlElement]
            public string MultipleCompaniesLookUpScreenTitleForeground { get; set; }

            [XmlElement]
            public string MultipleCompaniesLookUpScreenTitleBackGround { get; set; }
        }
        #endregion
        #region "Methods"
        /// <summary>
        /// For each .zip directly in the folder (subfolders are not searched), extracts every entry
        /// relative to that folder and then deletes the archive. A missing folder does nothing. If
        /// a throw happens partway, the entries already extracted stay on disk and the archive is
        /// not deleted. The exception propagates to OnAfterInstall, which fails the install.
        /// </summary>
        public void extractX64DLL(string destDirectoryName)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(destDirectoryName);
            if (dirInfo.Exists)
            {
                foreach (FileInfo zippedFile in dirInfo.GetFiles("*.zip"))
                {
                    // Files left by an earlier install are overwritten, each kept inside the folder.
                    string folder = dirInfo.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    using (ZipArchive archive = ZipFile.OpenRead(zippedFile.FullName))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // The prefix ends with a separator so that a sibling folder cannot
                            // pass the check. For example, with folder C:\App\x64\ an entry
                            // ..\a.dll resolves to C:\App\a.dll and fails the check; without the
                            // separator, C:\App\x64other\a.dll would also match C:\App\x64.
                            string entryPath = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                            if (!entryPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException("Extracting " + entry.FullName + " would leave " + destDirectoryName);
                            }
                            // Creates the entry's parent folders first, because ExtractToFile does
                            // not create them.
                            Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                            // An entry with an empty Name is a directory entry whose FullName ends
                            // in a slash. The line above has already created its folder, so there
                            // is nothing to extract.
                            if (entry.Name != "")
                            {
                                entry.ExtractToFile(entryPath, true);
                            }
                        }
                    }
                    File.Delete(zippedFile.FullName);
                }
            }
        }
        /// <summary>
        /// Errors here are written to beforeinstall.log and not rethrown, so the install continues.
        /// </summary>
        protected override void OnBeforeInstall(System.Collections.IDictionary savedState)
        {
            try
            {
                base.OnBeforeInstall(savedState);
                logsuccesstext = logsuccesstext + "finish OnBeforeInstall method" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                string errMessage = ex.ToString() + Environment.NewLine;
                createLog(errMessage, "beforeinstall.log");
            }
        }
        /// <summary>
        /// The only lifecycle override besides OnAfterInstall that rethrows. An exception here logs
        /// to install.log and then fails the install, which lets the installer framework run its
        /// rollback.
        /// </summary>
        public override void Install(System.Collections.IDictionary savedState)
        {
            try
            {
                base.Install(savedState);
                logsuccesstext = logsuccesstext + "finish install method" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                string errMessage = ex.ToString() + Environment.NewLine;
                createLog(errMessage, "install.log");
                throw;
            }
        }
        /// <summary>
        /// Errors are logged to commit.log and swallowed, so commit completes from the installer's
        /// point of view.
        /// </summary>
        public override void Commit(System.Collections.IDictionary savedState)
        {
            try
            {
                base.Commit(savedState);
                logsuccesstext = logsuccesstext + "finish commit method" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                string errMessage = ex.ToString() + Environment.NewLine;
                createLog(errMessage, "commit.log");
            }
        }
        /// <summary>
        /// Errors are logged to rollback.log and swallowed.
        /// </summary>
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            try
            {
                base.Rollback(savedState);
                logsuccesstext = logsuccesstext + "finish rollback method" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                string errMessage = ex.ToString() + Environment.NewLine;
                createLog(errMessage, "rollback.log");
            }
        }
        /// <summary>
        /// Only runs the base uninstall. Errors are logged to uninstall.log and swallowed, and
        /// nothing here touches the files copied into common application data.
        /// </summary>
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            try
            {
                base.Uninstall(savedState);
                logsuccesstext = logsuccesstext + "finish uninstall method" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                string errMessage = ex.ToString() + Environment.NewLine;
                createLog(errMessage, "uninstall.log");
            }
        }
        /// <summary>
        /// The step order matters. The two folder fields must be set before any copy helper reads
        /// them. settings_default.xml must be renamed to settings.xml before the settings merge
        /// reads it. Only if every step succeeds is the progress text written. Any exception is
        /// logged to afterinstall.log and rethrown, which fails the install.
        /// </summary>
        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            try
            {
                base.OnAfterInstall(savedState);
                // Reads the INSTALLDIR parameter passed to this action. If it is absent the value
                // is null, and the Path.Combine calls below throw ArgumentNullException.
                targetDir = Context.Parameters["INSTALLDIR"];
                localAppdata = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                localAppdata = System.IO.Path.Combine(localAppdata, "GarreNex");
                if (!Directory.Exists(localAppdata))
                {
                    Directory.CreateDirectory(localAppdata);
                }

                // Unpacks the x64 archives before the data files are copied.
                extractX64DLL(System.IO.Path.Combine(targetDir, "x64"));

                //Data files----------------------------------------
                copyFileToProgramData("DoorNoconnection.txt");
                // Each data file replaces the existing copy in common application data; the
                // previous copy is kept as a single .bak file.
                copyFileToProgramData("lang_deDE.xml");
                copyFileToProgramData("lang_enGB.xml");
                copyFileToProgramData("LocalDirectory.txt", true);
                copyFileToProgramData("DoorCommandAnnounce_sample.txt");
                copyFileToProgramData("DoorCommandAnswer_sample.txt");
                // interface.xml is moved rather than copied, so after this step it no longer
                // remains in the install folder.
                copyInterfaceFileWithNewFieldsInProgramData("interface.xml");

                //Setting file--------------------------------------
                if (File.Exists(System.IO.Path.Combine(targetDir, "settings.xml")))
                {
                    // File.Move throws if the destination already exists, so a settings.xml left
                    // from a previous install is removed first.
                    File.Delete(System.IO.Path.Combine(targetDir, "settings.xml"));
                }

                // Requires settings_default.xml in the install folder; if it is missing, File.Move
                // throws and the install fails.
                File.Move(System.IO.Path.Combine(targetDir, "settings_default.xml"), System.IO.Path.Combine(targetDir, "settings.xml"));
                // On a first install, settings.xml is copied and also stays in the install folder.
                // When an older copy exists, the merge deletes the install-folder file after
                // saving.
                copySettingFileWithNewFieldsInProgramData("settings.xml");

                // Runs last, after all files are in place.
                CreateShortcut();

                logsuccesstext = logsuccesstext + "finish onAfterInstall method" + Environment.NewLine;
                createLog(logsuccesstext, "successInstall.log");
            }
            catch (Exception ex)
            {
                string errMessage = ex.ToString() + Environment.NewLine;
                createLog(errMessage, "afterinstall.log");
                throw;
            }

        }
        #region "local Logs"
        /// <summary>
        /// Builds its path from common application data directly instead of using localAppdata, so
        /// it also works before OnAfterInstall sets that field. WriteAllText replaces the file, so
        /// each log holds only the text from the latest call with that name.
        /// </summary>
        private void createLog(string text, string logName)
        {
            // This local variable hides the targetDir field, so logging never changes the install
            // folder used elsewhere.
            string targetDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarreNex");
            targetDir = Path.Combine(targetDir, "logs");
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }
            targetDir = Path.Combine(targetDir, logName);
            File.WriteAllText(targetDir, text);
        }
        #endregion

        #region "Copy files"
        /// <summary>
        /// When there is no existing copy, the shipped file is moved into place. Otherwise both
        /// files are read, and each element that is null in the existing copy is taken from the
        /// shipped one. For example, an old file without MainScreenTitleFontSize gains the shipped
        /// size, while a color already set keeps its old value. Because the checks are for null, a
        /// value that is present but empty stays empty.
        /// </summary>
        private void copyInterfaceFileWithNewFieldsInProgramData(string fileName)
        {
            string sourceFullPath = Path.Combine(targetDir, fileName);
            string targetFullPath = Path.Combine(localAppdata, fileName);
            if (!File.Exists(targetFullPath))
            {
                File.Move(sourceFullPath, targetFullPath);
            }
            else
            {
                // get data from old setting(exist in program data folder)
                HelloInterfaceSetting hiolSetting = XMLManagement<HelloInterfaceSetting>.ReadFromXML(targetFullPath);

                // get data from setting before update(exist in program files folder)
                HelloInterfaceSetting hinsSetting = XMLManagement<HelloInterfaceSetting>.ReadFromXML(sourceFullPath);

                // assign new data to the setting after update
                if (hiolSetting.MenuBackgroundColor == null)
                {
                    hiolSetting.MenuBackgroundColor = hinsSetting.MenuBackgroundColor;
                }
                if (hiolSetting.VideoIntroBackgroundColor == null)
                {
                    hiolSetting.VideoIntroBackgroundColor = hinsSetting.VideoIntroBackgroundColor;
                }
                if (hiolSetting.ContactCardBackgroudColor == null)
                {
                    hiolSetting.ContactCardBackgroudColor = hinsSetting.ContactCardBackgroudColor;
                }
                if (hiolSetting.CompanyBannerBackgroudColor == null)
                {
                    hiolSetting.CompanyBannerBackgroudColor = hinsSetting.CompanyBannerBackgroudColor;
                }
                if (hiolSetting.ReceptionBannerBackgroudColor == null)
                {
                    hiolSetting.ReceptionBannerBackgroudColor = hinsSetting.ReceptionBannerBackgroudColor;
                }
                if (hiolSetting.CompanyLogoGridMargin == null)
                {
                    hiolSetting.CompanyLogoGridMargin = hinsSetting.CompanyLogoGridMargin;
                }
                if (hiolSetting.CompanyLogoMargin == null)
                {
                    hiolSetting.CompanyLogoMargin = hinsSetting.CompanyLogoMargin;
                }
                if (hiolSetting.MainScreenTitleFontSize == null)
                {
                    hiolSetting.MainScreenTitleFontSize = hinsSetting.MainScreenTitleFontSize;
                }
                if (hiolSetting.MultipleCompaniesLookUpScreenTitleFontSize == null)
                {
                    hiolSetting.MultipleCompaniesLookUpScreenTitleFontSize = hinsSetting.MultipleCompaniesLookUpScreenTitleFontSize;
                }
                if (hiolSetting.MultipleCompaniesLookUpScreenTitleForeground == null)
                {
                    hiolSetting.MultipleCompaniesLookUpScreenTitleForeground = hinsSetting.MultipleCompaniesLookUpScreenTitleForeground;
                }
                if (hiolSetting.MultipleCompaniesLookUpScreenTitleBackGround == null)
                {
                    hiolSetting.MultipleCompaniesLookUpScreenTitleBackGround = hinsSetting.MultipleCompaniesLookUpScreenTitleBackGround;
                }

                // The merged file is saved over a freshly deleted file rather than edited in
                // place. The shipped copy is then removed from the install folder.
                File.Delete(targetFullPath);
                //save the new interface setting in localappdata
                XMLManagement<HelloInterfaceSetting>.SaveToXML(targetFullPath, hiolSetting);
                // delete the setting before update
                File.Delete(sourceFullPath);
            }
        }
        /// <summary>
        /// Same shape as the interface merge, with extra steps. The existing file is first copied
        /// to a backup named with a fourteen-digit local timestamp. Missing values are filled from
        /// the shipped settings. Old fields are migrated into their newer structures: webservice
        /// into OpenRelays, and attribute-style contacts into sipaddress lists. A read error throws
        /// before anything is deleted, leaving the backup beside the original.
        /// </summary>
        private void copySettingFileWithNewFieldsInProgramData(string fileName)
        {
            string sourceFullPath = Path.Combine(targetDir, fileName);
            string targetFullPath = Path.Combine(localAppdata, fileName);
            if (!File.Exists(targetFullPath))
            {
                File.Copy(sourceFullPath, targetFullPath);
            }
            else
            {
                // create backup for old settings
                File.Copy(targetFullPath, targetFullPath + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak", true);

                // get data from old setting(exist in program data folder)
                GarreNexSettings hioldSetting = XMLManagement<GarreNexSettings>.ReadFromXML(targetFullPath);

                // get data from setting before update(exist in program files folder)
                GarreNexSettings hinsSetting = XMLManagement<GarreNexSettings>.ReadFromXML(sourceFullPath);

                // assign new data to the setting after update
                if (hioldSetting.AllowVoiceRecognition == null)
                {
                    hioldSetting.AllowVoiceRecognition = hinsSetting.AllowVoiceRecognition;
                }

                // An empty list counts as missing, the same as null.
                if (hioldSetting.Languages == null || hioldSetting.Languages.Count == 0)
                {
                    hioldSetting.Languages = hinsSetting.Languages;
                }

                if (hioldSetting.ShowSearchDir == null)
                {
                    hioldSetting.ShowSearchDir = hinsSetting.ShowSearchDir;
                }

                if (hioldSetting.webservice == null)
                {
                    // This may fill webservice from the shipped file even though it is never
                    // saved. If the shipped file has a url, the OpenRelays step below then builds
                    // a relay from it.
                    hioldSetting.webservice = hinsSetting.webservice;
                }

                // As with webservice, a value taken here only matters as input to the OpenRelays
                // migration.
                if (hioldSetting.OpenCommands == null)
                {
                    hioldSetting.OpenCommands = hinsSetting.OpenCommands;
                }

                if (hioldSetting.BlinkButton == null)
                {
                    hioldSetting.BlinkButton = hinsSetting.BlinkButton;
                }

                if (hioldSetting.ShowSearchFavOnly == null)
                {
                    hioldSetting.ShowSearchFavOnly = hinsSetting.ShowSearchFavOnly;
                }

                // A missing ShowRegistration takes the shipped value, but the registration field
                // lists are filled only when the existing value was already there and reads "true"
                // in any letter case. For example, an old "True" with no RegistrationDisplayFields
                // gains the shipped fields, while an old "false" leaves both lists null and
                // unwritten.
                if (hioldSetting.ShowRegistration == null)
                {
                    hioldSetting.ShowRegistration = hinsSetting.ShowRegistration;
                }
                else
                {
                    if (hioldSetting.ShowRegistration.ToLower() == "true")
                    {
                        if (hioldSetting.RegistrationDisplayFields == null)
                        {
                            hioldSetting.RegistrationDisplayFields = hinsSetting.RegistrationDisplayFields;
                        }

                        if (hioldSetting.RegistrationRequiredFields == null)
                        {
                            hioldSetting.RegistrationRequiredFields = hinsSetting.RegistrationRequiredFields;
                        }
                    }
                }

                if (hioldSetting.ShowContactCardDisplayNameOnly == null)
                {
                    hioldSetting.ShowContactCardDisplayNameOnly = hinsSetting.ShowContactCardDisplayNameOnly;
                }

                if (hioldSetting.DirectoryLookupConnection == null)
                {
                    hioldSetting.DirectoryLookupConnection = hinsSetting.DirectoryLookupConnection;
                }

                if (hioldSetting.siteName == null)
                {
                    hioldSetting.siteName = hinsSetting.siteName;
                }

                if (hioldSetting.listName == null)
                {
                    hioldSetting.listName = hinsSetting.listName;
                }

                if (hioldSetting.tenant == null)
                {
                    hioldSetting.tenant = hinsSetting.tenant;
                }

                if (hioldSetting.ShowRegistrationLogo == null)
                {
                    hioldSetting.ShowRegistrationLogo = hinsSetting.ShowRegistrationLogo;
                }

                if (hioldSetting.IsMultipleDirectories == null)
                {
                    hioldSetting.IsMultipleDirectories = hinsSetting.IsMultipleDirectories;
                }

                if (hioldSetting.ShowGarreNexVideo == null)
                {
                    hioldSetting.ShowGarreNexVideo = hinsSetting.ShowGarreNexVideo;
                }
                if (hioldSetting.ShowRegistrationEnableCheckout == null)
                {
                    hioldSetting.ShowRegistrationEnableCheckout = hinsSetting.ShowRegistrationEnableCheckout;
                }
                if (hioldSetting.ShowRegistrationEnableNotification == null)
                {
                    hioldSetting.ShowRegistrationEnableNotification = hinsSetting.ShowRegistrationEnableNotification;
                }
                if (hioldSetting.printBadges == null)
                {
                    hioldSetting.printBadges = hinsSetting.printBadges;
                }
                if (hioldSetting.labelTypeForPrintBadges == null)
                {
                    hioldSetting.labelTypeForPrintBadges = hinsSetting.labelTypeForPrintBadges;
                }
                if (hioldSetting.sharepointDomain == null)
                {
                    hioldSetting.sharepointDomain = hinsSetting.sharepointDomain;
                }

                // Migrates the old single web service into the relay list. For example, an old
                // file with a webservice url U and two opencommand entries, but no OpenRelays,
                // gets one relay with url U and those two commands. Without a usable url, the
                // shipped relays are used instead.
                if (hioldSetting.OpenRelays == null || hioldSetting.OpenRelays.Count == 0)
                {
                    if (hioldSetting.webservice != null && !String.IsNullOrEmpty(hioldSetting.webservice.url))
                    {
                        hioldSetting.OpenRelays = new List<OpenRelay>();
                        OpenRelay hioldOpenRelay = new OpenRelay();
                        // Builds a new WebService holding only the url, so the relay does not
                        // share the old instance.
                        hioldOpenRelay.webservice = new WebService { url = hioldSetting.webservice.url };
                        hioldOpenRelay.OpenCommands = hioldSetting.OpenCommands;
                        hioldSetting.OpenRelays.Add(hioldOpenRelay);
                    }
                    else
                    {
                        hioldSetting.OpenRelays = hinsSetting.OpenRelays;
                    }
                }

                // Existing companies are kept. A null or empty AzureADGroup or sipAddress is set
                // to an empty string, because XmlSerializer omits null string elements but writes
                // empty ones.
                if (hioldSetting.companies == null || hioldSetting.companies.Count == 0)
                {
                    hioldSetting.companies = hinsSetting.companies;
                }
                else
                {
                    foreach (company hioldComp in hioldSetting.companies)
                    {
                        if (string.IsNullOrEmpty(hioldComp.AzureADGroup))
                        {
                            hioldComp.AzureADGroup = "";
                        }

                        if (string.IsNullOrEmpty(hioldComp.sipAddress))
                        {
                            hioldComp.sipAddress = "";
                        }
                    }
                }
                // Collects a trace of the contact migration for
                // rewriteSettingsForMultipleCall.log.
                string contactString = "";
                // With no contacts, the shipped contacts replace the list, and a marker log
                // records that the default was used.
                if (hioldSetting.Contacts == null || hioldSetting.Contacts.Count == 0)
                {
                    hioldSetting.Contacts = hinsSetting.Contacts;
                    createLog("replace with new default setting", "rewriteSettingsForMultipleCall_withDefault.log");
                }
                else
                {
                    // Each contact that has the old sipaddress attribute gets a new list holding
                    // just that value, and the attribute is cleared so that it is not written
                    // again. For example, a contact with index 1 and the attribute X is saved with
                    // one sipaddress element X. Any list entries read for the same contact are
                    // replaced by this new list.
                    for (int indexContact = 0; indexContact < hioldSetting.Contacts.Count; indexContact++)
                    {
                        contactString += string.Format("old sip = {0}, !=null is {1}", hioldSetting.Contacts[indexContact].sipaddressOld, (!string.IsNullOrEmpty(hioldSetting.Contacts[indexContact].sipaddressOld)));
                        if (!string.IsNullOrEmpty(hioldSetting.Contacts[indexContact].sipaddressOld))
                        {
                            contactString += "\n Enter loop to rewrite new structure";
                            hioldSetting.Contacts[indexContact].sipaddress = new List<string>();
                            hioldSetting.Contacts[indexContact].sipaddress.Add(hioldSetting.Contacts[indexContact].sipaddressOld);
                            hioldSetting.Contacts[indexContact].sipaddressOld = null;
                            contactString += "\n new sip structure = " + hioldSetting.Contacts[indexContact].sipaddress[0];
                            contactString += "\n old sip structure = " + hioldSetting.Contacts[indexContact].sipaddressOld;
                        }
                    }
                    // Written whenever at least one contact exists, even when none needed
                    // migrating.
                    createLog(contactString, "rewriteSettingsForMultipleCall.log");
                }

                //delete file
                File.Delete(targetFullPath);
                //save the new setting in localappdata
                XMLManagement<GarreNexSettings>.SaveToXML(targetFullPath, hioldSetting);
                // delete the setting before update
                File.Delete(sourceFullPath);
            }

            // Applied on both paths, so a first install and an upgrade leave the same access rule
            // on the settings file. Failures are only logged, so they do not stop the install.
            GrantAccess(targetFullPath);
        }

        /// <summary>
        /// On a first install, the shipped file is copied. Otherwise the existing copy is saved to
        /// one .bak file, replacing any earlier backup, and the shipped file then overwrites it.
        /// Local edits therefore survive only in the most recent .bak.
        /// </summary>
        private void copyFileToProgramData(string fileName, bool isAddedDayForBackup = false)
        {
            string sourceFullPath = Path.Combine(targetDir, fileName);
            string targetFullPath = Path.Combine(localAppdata, fileName);

            if (!File.Exists(targetFullPath))
            {
                File.Copy(sourceFullPath, targetFullPath);
            }
            else
            {
                File.Copy(targetFullPath, targetFullPath + ".bak", true);

                File.Copy(sourceFullPath, targetFullPath, true);
            }
        }

        /// <summary>
        /// Adds an allow rule for the built-in Users group to the item's access list. Any error is
        /// written to grantaccess.log with the path and is not rethrown.
        /// </summary>
        private void GrantAccess(string fullPath)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(fullPath);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // The kiosk's users may read the settings it runs on; changing them stays with administrators.
                dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.ReadAndExecute, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex)
            {
                string errMessage = "Grant access to " + fullPath + ex.ToString() + Environment.NewLine;
                createLog(errMessage, "grantaccess.log");
            }
        }
        #endregion

        #region "create icon sortcut"
        /// <summary>
        /// Builds a .lnk through the shell's COM link object and saves it to the common desktop, so
        /// it appears for all users. INSTALLDIR is read again here rather than reusing the earlier
        /// value.
        /// </summary>
        private void CreateShortcut()
        {
            // Creating the ComImport class instantiates the shell COM object, and the cast queries
            // it for IShellLink.
            IShellLink link = (IShellLink)new ShellLink();

            // setup shortcut information
            targetDir = Context.Parameters["INSTALLDIR"];

            link.SetDescription("Shortcut of GarreNex");
            link.SetPath(System.IO.Path.Combine(targetDir, "GarreNex.exe"));
            string workin_directory = targetDir;
            // Removes one trailing backslash before setting the working directory. For example,
            // C:\Program Files\GarreNex\ becomes C:\Program Files\GarreNex, while a path without
            // the backslash is left as is.
            workin_directory = (workin_directory.EndsWith("\\") ? workin_directory.Remove(workin_directory.Length - 1, 1) : workin_directory);
            link.SetWorkingDirectory(workin_directory);

            // The same COM object is queried for IPersistFile, which writes the link to disk. The
            // false argument keeps the object from treating the saved file as its current file.
            IPersistFile file = (IPersistFile)link;
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);

            file.Save(System.IO.Path.Combine(desktopPath, "GarreNex.lnk"), false);
        }

        /// <summary>
        /// The shell's COM class that implements IShellLink and IPersistFile.
        /// </summary>
        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        internal class ShellLink
        {
        }

        /// <summary>
        /// With an IUnknown-based interface, calls are dispatched by slot position. These methods
        /// must therefore keep the native interface's exact order, including the ones never called
        /// here; removing or reordering any of them would send SetDescription, SetPath or
        /// SetWorkingDirectory to the wrong native method.
        /// </summary>
        [ComImport]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellLink
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, out IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }

        #endregion
        /// <summary>
        /// Disposes the component container only on an explicit dispose, then lets the base
        /// installer release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the container that Dispose releases; the constructor calls it first.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
