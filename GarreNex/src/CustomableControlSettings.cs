/*
 * Carries interface appearance values as raw strings on top of AppSettings. InterfaceManager.Read
 * fills each property from the XML element of the same name, and whatever applies the values
 * converts them to colors, margins or sizes.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;


namespace GarreNex
{
    public class CustomableControlSettings : AppSettings
    {
        public string MenuBackgroundColor { get; set; }
        public string VideoIntroBackgroundColor { get; set; }
        /// <summary>
        /// InterfaceManager.Read looks up elements by these exact spellings, so renaming a property
        /// means renaming the element it reads.
        /// </summary>
        public string ContactCardBackgroudColor { get; set; }
        public string CompanyBannerBackgroudColor { get; set; }
        public string ReceptionBannerBackgroudColor { get; set; }
        public string CompanyLogoMargin { get; set; }
        public string CompanyLogoGridMargin { get; set; }
        public string MainScreenTitleFontSize { get; set; }
        public string MultipleCompaniesLookUpScreenTitleFontSize { get; set; }
        public string MultipleCompaniesLookUpScreenTitleForeground { get; set; }
        public string MultipleCompaniesLookUpScreenTitleBackGround { get; set; }
        
    }
}
