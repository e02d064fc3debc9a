/*
 * Provides the shared settings-folder helper and tests how SettingsManager and InterfaceManager
 * read the shipped XML files. SettingsFolder resolves the machine-wide folder and the shipped
 * copies in the test output folder. Each SettingsTests instance wipes that folder and copies in
 * the default settings and both language files before its test runs. The tests cover typed values,
 * case handling of flags and of the directory source, and the errors for a missing file or
 * element.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>
    /// The settings folder the installer fills (CommonApplicationData\GarreNex), emptied for each test.
    /// </summary>
    public static class SettingsFolder
    {
        /// <summary>
        /// Relative file names given to the readers are resolved against this folder, as the
        /// missing-file message shows.
        /// </summary>
        public static readonly string Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarreNex");

        public static string Shipped(string fileName)
        {
            // Shipped files sit beside the test assembly, so the base directory is where they are
            // found.
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        public static void Clean()
        {
            if (Directory.Exists(Path))
            {
                // Deleting recursively and then recreating leaves an empty folder whether or not
                // one existed. Every test constructor does this, which is why those classes share
                // a collection and never run together.
                Directory.Delete(Path, true);
            }
            Directory.CreateDirectory(Path);
        }
    }

    [Collection("Settings folder")]
    public class SettingsTests
    {
        public SettingsTests()
        {
            SettingsFolder.Clean();
            foreach (var file in new[] { "settings_default.xml", "lang_enGB.xml", "lang_deDE.xml" })
            {
                File.Copy(SettingsFolder.Shipped(file), Path.Combine(SettingsFolder.Path, file));
            }
        }

        [Fact]
        public void TheShippedSettingsAreReadIntoTheirTypedForm()
        {
            AppSettings settings = new SettingsManager().ReadSettings("settings_default.xml");

            Assert.True(settings.ShowSearchDir);
            Assert.True(settings.ShowRegistration);
            Assert.False(settings.IsMultipleDirectories);
            Assert.True(settings.ShowRegistrationEnableNotification);
            Assert.Equal(DirectorySourceEnum.SFB, settings.DirectorySourceEnum);
            Assert.Equal(30, settings.CallTimeoutInSeconds);

            Assert.Equal(2, settings.SettingContacts.Count);
            // Each contact keeps its cascade in file order. Only the last entry is flagged
            // IsLastIndexInCascadeList, and a single-entry cascade flags its only entry.
            var reception = settings.SettingContacts[0].CascadeVideoContacts;
            Assert.Equal(new[] { "reception@example.com", "frontdesk@example.com" }, reception.Select(c => c.Sipaddress));
            Assert.Equal(new[] { false, true }, reception.Select(c => c.IsLastIndexInCascadeList));
            Assert.Equal("Reception", reception[0].TextButton);
            Assert.True(settings.SettingContacts[1].CascadeVideoContacts.Single().IsLastIndexInCascadeList);

            Assert.True(settings.RequiredFields.FirstName);
            Assert.True(settings.RequiredFields.PersonToVisit);
            Assert.False(settings.RequiredFields.Email);

            Assert.Equal(new[] { "en-GB", "de-DE" }, settings.LanguageSettings.Select(l => l.code));
            // Language files are loaded as XDocuments, so a test can read their elements directly.
            Assert.Equal("Zurück", settings.LanguageSettings[1].doc.Root.Element("BackToHome").Value);
            // The company logo resolves to a path under the test output folder.
            Assert.Equal(SettingsFolder.Shipped("logos/company.png"), settings.Companies.Single().Logo);
            Assert.Equal("open door", settings.OpenRelays.Single().OpenCommands[1]);
        }

        [Fact]
        public void FlagsIgnoreCaseAndTheDirectorySourceCanBeTeams()
        {
            string file = Path.Combine(SettingsFolder.Path, "settings_default.xml");
            // Flags ignore case for true, but any other word, such as yes, reads as false. The
            // directory source name also matches regardless of case.
            File.WriteAllText(file, File.ReadAllText(file)
                .Replace("<DirectoryLookupConnection>SFB<", "<DirectoryLookupConnection>teams<")
                .Replace("<IsMultipleDirectories>false<", "<IsMultipleDirectories>TRUE<")
                .Replace("<ShowSearchDir>true<", "<ShowSearchDir>yes<"));
            AppSettings settings = new SettingsManager().ReadSettings("settings_default.xml");
            Assert.Equal(DirectorySourceEnum.Teams, settings.DirectorySourceEnum);
            Assert.True(settings.IsMultipleDirectories);
            Assert.False(settings.ShowSearchDir);
        }

        [Fact]
        public void AMissingSettingsFileFailsWithItsPath()
        {
            // A missing file throws a plain Exception naming the full path under the settings
            // folder.
            var missing = Assert.Throws<Exception>(() => new SettingsManager().ReadSettings("settings.xml"));
            Assert.Equal("Could not find : " + Path.Combine(SettingsFolder.Path, "settings.xml"), missing.Message);
        }

        [Fact]
        public void TheShippedInterfaceSettingsAreRead()
        {
            // A full path works here, just as a name relative to the settings folder does.
            CustomableControlSettings settings = new InterfaceManager(SettingsFolder.Shipped("interface.xml")).Read();
            Assert.Equal("#FF2B579A", settings.MenuBackgroundColor);
            Assert.Equal("5", settings.CompanyLogoMargin);
            Assert.Equal("#FF2B579A", settings.MultipleCompaniesLookUpScreenTitleBackGround);
        }

        [Fact]
        public void InterfaceSettingsWithoutAnElementOrWithoutAFileFail()
        {
            string file = Path.Combine(SettingsFolder.Path, "interface.xml");
            File.WriteAllText(file, File.ReadAllText(SettingsFolder.Shipped("interface.xml"))
                .Replace("<CompanyLogoMargin>5</CompanyLogoMargin>", ""));
            // A missing element surfaces as a NullReferenceException. A missing file surfaces as a
            // FileNotFoundException carrying the resolved path.
            Assert.Throws<NullReferenceException>(() => new InterfaceManager("interface.xml").Read());
            File.Delete(file);
            var missing = Assert.Throws<FileNotFoundException>(() => new InterfaceManager("interface.xml").Read());
            Assert.Equal(file, missing.FileName);
        }
    }
}
