/*
 * Backs a form with six string fields that each raise PropertyChanged when set, and validates them
 * through IDataErrorInfo. The indexer checks only the field a binding names, and the first failing
 * check sets the message: blank while its IsRequired flag is on, then an untrimmed length limit,
 * and for Email also a Helper.isValidEmailFormat check. Raising PropertyChanged for a field
 * prompts a binding to query the indexer again for that field's message.
 */
using System.ComponentModel;

namespace GarreNex.Data.Model
{
    public class RegisViewModel : IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Each flag only decides whether a blank value is reported as missing; the flags raise no
        /// notification, so a changed setting shows up only when the indexer is next queried for
        /// that field.
        /// </summary>
        public bool IsRequiredFirstName { get; set; }
        public bool IsRequiredLastName { get; set; }
        public bool IsRequiredEmail { get; set; }
        public bool IsRequiredCompanyName { get; set; }
        public bool IsRequiredLicensePlate { get; set; }
        public bool IsRequiredPersonToVisit { get; set; }

        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }

        private string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                OnPropertyChanged(nameof(LastName));
            }
        }

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        private string _companyName;
        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                _companyName = value;
                OnPropertyChanged(nameof(CompanyName));
            }
        }

        private string _licensePlate;
        public string LicensePlate
        {
            get { return _licensePlate; }
            set
            {
                _licensePlate = value;
                OnPropertyChanged(nameof(LicensePlate));
            }
        }

        private string _personToVisit;
        public string PersonToVisit
        {
            get { return _personToVisit; }
            set
            {
                _personToVisit = value;
                OnPropertyChanged(nameof(PersonToVisit));
            }
        }
        #region INotifyPropertyChanged Members  
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // Null when there are no subscribers.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region IDataErrorInfo Members  
        public string Error
        {
            // No object-level error; every message comes from the per-field indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // Empty string means no error, and it is also what an unknown column name gets.
                string result = string.Empty;

                // A null field skips validation entirely, so a field never assigned reports
                // nothing even when its IsRequired flag is set; only an assigned blank or
                // whitespace value triggers the required message.
                if (columnName == nameof(FirstName) && FirstName != null)
                {
                    // When blank but not required, control falls to the length check; e.g. 120
                    // spaces with IsRequiredFirstName false report the 100-character message,
                    // since Length counts untrimmed characters.
                    if (FirstName.Trim() == "" && IsRequiredFirstName)
                    {
                        result = "First Name is required";
                    }
                    else if (FirstName.Length > 100)
                    {
                        result = "First Name must be less than 100 characters";
                    }
                }
                else if (columnName == nameof(LastName) && LastName != null)
                {
                    if (LastName.Trim() == "" && IsRequiredLastName)
                    {
                        result = "Last Name is required";
                    }
                    else if (LastName.Length > 100)
                    {
                        result = "Last Name must be less than 100 characters";
                    }
                }
                else if (columnName == nameof(Email) && Email != null)
                {
                    if (Email.Trim() == "" && IsRequiredEmail)
                    {
                        result = "Email is required";
                    }
                    else if (Email.Length > 100)
                    {
                        result = "Email must be less than 100 characters";
                    }
                    else if (!Helper.isValidEmailFormat(Email) && Email.Trim().Length > 0)
                    {
                        result = "Invalid Email";
                    }
                }
                else if (columnName == nameof(CompanyName) && CompanyName != null)
                {
                    if (CompanyName.Trim() == "" && IsRequiredCompanyName)
                    {
                        result = "Company is required";
                    }
                    else if (CompanyName.Length > 200)
                    {
                        result = "Company must be less than 200 characters";
                    }
                }
                else if (columnName == nameof(LicensePlate) && LicensePlate != null)
                {
                    if (LicensePlate.Trim() == "" && IsRequiredLicensePlate)
                    {
                        result = "License Plate is required";
                    }
                    else if (LicensePlate.Length > 100)
                    {
                        result = "License Plate must be less than 100 characters";
                    }
                }
                else if (columnName == nameof(PersonToVisit) && PersonToVisit != null)
                {
                    if (PersonToVisit.Trim() == "" && IsRequiredPersonToVisit)
                    {
                        result = "Person To Visit is required";
                    }
                    else if (PersonToVisit.Length > 200)
                    {
                        result = "Person To Visit must be less than 200 characters";
                    }
                }

                return result;
            }
        }
        #endregion
    }
}
