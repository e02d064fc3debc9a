/*
 * Runs the installer's custom action against a temporary install folder that holds the shipped
 * data files, then checks what ends up in the shared settings folder. The constructor empties that
 * folder and stages the files. Install drives the nested host through before-install, install and
 * after-install with INSTALLDIR set, and expects an exception at the end. One test covers a first
 * install. The other covers an upgrade where an old settings.xml, an old interface.xml and an
 * extracted native library already exist.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>
    /// The installer's custom action, run as its host runs it, on a folder holding what the kiosk ships.
    /// </summary>
    [Collection("Settings folder")]
    public class InstallerTests
    {
        /// <summary>
        /// A new GUID-named folder per test instance, since xUnit constructs the class once for
        /// each test.
        /// </summary>
        private readonly string installDir = Path.Combine(Path.GetTempPath(), "GarreNexInstall" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// settings_default.xml is staged but is not expected among the installed files. The first
        /// test reads the generated settings.xml instead.
        /// </summary>
        private static readonly string[] dataFiles =
        {
            "DoorNoconnection.txt", "lang_deDE.xml", "lang_enGB.xml", "LocalDirectory.txt",
            "DoorCommandAnnounce_sample.txt", "DoorCommandAnswer_sample.txt", "interface.xml", "settings_default.xml"
        };

        public InstallerTests()
        {
            SettingsFolder.Clean();
            Directory.CreateDirectory(installDir);
            foreach (var file in dataFiles)
            {
                File.Copy(SettingsFolder.Shipped(file), Path.Combine(installDir, file));
            }
        }

        /// <summary>
        /// .NET Framework's Installer.Install raises OnBeforeInstall and OnAfterInstall around the
        /// install; Mono's raises neither, so this host does it as .NET's does.
        /// </summary>
        private class Host : InstallerModule
        {
            /// <summary>
            /// The host subclasses InstallerModule so that it can call the protected hooks, in this
            /// order, around Install.
            /// </summary>
            public void RunInstall(IDictionary savedState)
            {
                OnBeforeInstall(savedState);
                Install(savedState);
                OnAfterInstall(savedState);
            }
        }

        private void Install()
        {
            var installer = new Host();
            // INSTALLDIR is the parameter the custom action uses to find the staged files.
            installer.Context = new InstallContext();
            installer.Context.Parameters["INSTALLDIR"] = installDir;
            // No COM here for the desktop shortcut, the last step: the custom action logs it and fails the setup.
            Assert.ThrowsAny<Exception>(() => installer.RunInstall(new Hashtable()));
        }

        /// <summary>
        /// Returns null instead of throwing when a log was never written, so a test can assert that
        /// a step never ran.
        /// </summary>
        private static string Log(string name)
        {
            string file = Path.Combine(SettingsFolder.Path, "logs", name);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        [Fact]
        public void AFirstInstallPutsTheDataFilesAndSettingsInPlace()
        {
            Install();

            foreach (var file in dataFiles.Where(f => f != "settings_default.xml"))
            {
                Assert.True(File.Exists(Path.Combine(SettingsFolder.Path, file)), file);
            }
            var settings = XMLManagement<GarreNexSettings>.ReadFromXML(Path.Combine(SettingsFolder.Path, "settings.xml"));
            // Two SIP addresses on the first contact and two languages match the shipped defaults
            // that SettingsTests reads.
            Assert.Equal(2, settings.Contacts[0].sipaddress.Count);
            Assert.Equal(2, settings.Languages.Count);
            Assert.Contains("CreateShortcut", Log("afterinstall.log"));
            Assert.Null(Log("successInstall.log"));
        }

        [Fact]
        public void AnUpgradeMergesOldSettingsWithTheNewFieldsAndKeepsABackup()
        {
            // An older flat layout: a single contact with one address, with webservice and
            // OpenCommands at the root. The install has to rewrite this into the newer structure.
            File.WriteAllText(Path.Combine(SettingsFolder.Path, "settings.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><root>" +
                "<logincredentials username=\"kiosk@example.com\" windowsusername=\"EXAMPLE\\kiosk\" password=\"secret\" />" +
                "<WelcomeBanner>Hello</WelcomeBanner><CallTimeoutInSeconds>45</CallTimeoutInSeconds>" +
                "<Contacts><Contact index=\"Front desk\" sipaddress=\"desk@example.com\" /></Contacts>" +
                "<webservice url=\"http://old-relay.example/open\" /><OpenCommands><opencommand>open</opencommand></OpenCommands>" +
                "<ShowRegistration>true</ShowRegistration></root>");
            File.WriteAllText(Path.Combine(SettingsFolder.Path, "interface.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><MenuBackgroundColor>#FF112233</MenuBackgroundColor></root>");
            // The earlier install's extracted library is still in the program folder beside the new archive.
            string x64 = Path.Combine(installDir, "x64");
            Directory.CreateDirectory(x64);
            File.WriteAllText(Path.Combine(x64, "native.dll"), "old");
            // The archive's native.dll has text that differs from the old file's, so the assertion
            // can tell which copy survived.
            using (ZipArchive archive = ZipFile.Open(Path.Combine(x64, "native.zip"), ZipArchiveMode.Create))
            using (StreamWriter entry = new StreamWriter(archive.CreateEntry("native.dll").Open()))
            {
                entry.Write("new");
            }

            Install();

            Assert.Equal("new", File.ReadAllText(Path.Combine(x64, "native.dll")));
            // After extraction the archive itself is removed.
            Assert.False(File.Exists(Path.Combine(x64, "native.zip")));

            var settings = XMLManagement<GarreNexSettings>.ReadFromXML(Path.Combine(SettingsFolder.Path, "settings.xml"));
            // Old values win over the defaults. The relay is rebuilt from the root-level
            // webservice and commands, and Languages and the required-field flags are present
            // after the merge.
            Assert.Equal("Hello", settings.WelcomeBanner);
            Assert.Equal(45, settings.CallTimeoutInSeconds);
            Assert.Equal(new[] { "desk@example.com" }, settings.Contacts.Single().sipaddress);
            Assert.Equal(new[] { "en-GB", "de-DE" }, settings.Languages.Select(l => l.code));
            Assert.Equal("http://old-relay.example/open", settings.OpenRelays.Single().webservice.url);
            Assert.Equal(new[] { "open" }, settings.OpenRelays.Single().OpenCommands);
            Assert.True(settings.RegistrationRequiredFields.FirstName == "true");
            // Exactly one backup matching settings.xml_*.bak is left beside the rewritten file.
            Assert.Single(Directory.GetFiles(SettingsFolder.Path, "settings.xml_*.bak"));
            Assert.Contains("Enter loop to rewrite new structure", Log("rewriteSettingsForMultipleCall.log"));

            // The old menu colour survives, a margin missing from the old interface.xml reads as
            // 10, and the staged interface.xml is no longer in the install folder.
            CustomableControlSettings look = new InterfaceManager("interface.xml").Read();
            Assert.Equal("#FF112233", look.MenuBackgroundColor);
            Assert.Equal("10", look.CompanyLogoGridMargin);
            Assert.False(File.Exists(Path.Combine(installDir, "interface.xml")));
        }
    }
}
