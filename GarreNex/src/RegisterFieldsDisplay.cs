/*
 * Turns the registration field settings into WPF Visibility values, one per form field, that a
 * view can bind to. FromSettings maps each string flag through SettingsManager.isTrue to Visible
 * or Collapsed.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarreNex
{
	public class RegisterFieldsDisplay
	{
		public Visibility FirstName { get; set; }
		public Visibility LastName { get; set; }
		public Visibility Email { get; set; }
		public Visibility CompanyName { get; set; }
		public Visibility LicensePlate { get; set; }

        public Visibility PersonToVisit { get; set; }

        /// <summary>
        /// Collapsed rather than Hidden, so a switched-off field also gives up its layout space.
        /// </summary>
        private static Visibility shown(string flag)
        {
            return SettingsManager.isTrue(flag) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A field the settings set to anything but "true" is not shown; without the list, all are.
        /// </summary>
        public static RegisterFieldsDisplay FromSettings(RegisterFields fields)
        {
            // A new object with no initializer keeps each property at the enum default, Visible.
            return fields == null ? new RegisterFieldsDisplay() : new RegisterFieldsDisplay
            {
                FirstName = shown(fields.FirstName),
                LastName = shown(fields.LastName),
                Email = shown(fields.Email),
                CompanyName = shown(fields.CompanyName),
                LicensePlate = shown(fields.LicensePlate),
                PersonToVisit = shown(fields.PersonToVisit)
            };
        }
    }
}
