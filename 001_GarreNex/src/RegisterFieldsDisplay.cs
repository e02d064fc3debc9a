using System.Windows;
using System.Windows.Controls;

namespace GarreNex
{
	/// <summary>
	/// Fields left unset stay Visible, the enum's default value.
	/// </summary>
	public class RegisterFieldsDisplay
	{
		public Visibility FirstName { get; set; }
		public Visibility LastName { get; set; }
		public Visibility Email { get; set; }
		public Visibility CompanyName { get; set; }
		public Visibility LicensePlate { get; set; }

        public Visibility PersonToVisit { get; set; }
    }
}
