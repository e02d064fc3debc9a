/*
 * Loads interface appearance settings from an XML file into a new CustomableControlSettings
 * object. The constructor only stores a path. Read resolves that path through the base class,
 * loads the document and copies each known child of the root element, trimmed, into the matching
 * property. Each call returns a fresh object, re-reading the file.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media.Effects;

namespace GarreNex
{
    public class InterfaceManager : SettingsManager
    {
        private string interfacePath;
        public InterfaceManager(string InterfacePath)
        {
            this.interfacePath = InterfacePath;
        }
        /// <summary>
        /// Passes the stored path to the base class overload that takes a path.
        /// </summary>
        private string getSettingDir()
        {
            return getSettingDir(interfacePath);
        }
        public CustomableControlSettings Read()
        {
            CustomableControlSettings Settings = new CustomableControlSettings();
            // The resolved path replaces the stored one, so a later Read hands the already
            // resolved value to getSettingDir again.
            interfacePath = getSettingDir();
            // XDocument.Load throws on a missing or malformed file, and nothing here catches it,
            // so the exception reaches the caller.
            XDocument ifaceDoc = XDocument.Load(interfacePath);

            // Element returns null for an absent element, so el.Value would then throw; all eleven
            // elements must be present under the root.
            var el = ifaceDoc.Root.Element("MenuBackgroundColor");
            Settings.MenuBackgroundColor = el.Value.Trim();

            el = ifaceDoc.Root.Element("VideoIntroBackgroundColor");
            Settings.VideoIntroBackgroundColor = el.Value.Trim();

            el = ifaceDoc.Root.Element("ContactCardBackgroudColor");
            Settings.ContactCardBackgroudColor = el.Value.Trim();

            el = ifaceDoc.Root.Element("CompanyBannerBackgroudColor");
            Settings.CompanyBannerBackgroudColor = el.Value.Trim();

            el = ifaceDoc.Root.Element("ReceptionBannerBackgroudColor");
            Settings.ReceptionBannerBackgroudColor = el.Value.Trim();

            el = ifaceDoc.Root.Element("CompanyLogoMargin");
            Settings.CompanyLogoMargin = el.Value.Trim();

            el = ifaceDoc.Root.Element("CompanyLogoGridMargin");
            Settings.CompanyLogoGridMargin = el.Value.Trim();

            el = ifaceDoc.Root.Element("MainScreenTitleFontSize");
            Settings.MainScreenTitleFontSize= el.Value.Trim();

            el = ifaceDoc.Root.Element("MultipleCompaniesLookUpScreenTitleFontSize");
            Settings.MultipleCompaniesLookUpScreenTitleFontSize = el.Value.Trim();

            el = ifaceDoc.Root.Element("MultipleCompaniesLookUpScreenTitleForeground");
            Settings.MultipleCompaniesLookUpScreenTitleForeground = el.Value.Trim();

            el = ifaceDoc.Root.Element("MultipleCompaniesLookUpScreenTitleBackGround");
            Settings.MultipleCompaniesLookUpScreenTitleBackGround = el.Value.Trim();


            return Settings;
        }

    }
}
