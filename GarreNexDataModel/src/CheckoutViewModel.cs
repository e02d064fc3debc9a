/*
 * Backs a checkout search box: EnterText holds the typed query and IsValidCheckoutVisitor records
 * how far the lookup got, and both raise PropertyChanged when set. Through IDataErrorInfo, a
 * binding asks the indexer for EnterText's message, which depends on both values; an empty string
 * means no error.
 */
using System.ComponentModel;

namespace GarreNex.Data.Model
{
    public class CheckoutViewModel : IDataErrorInfo, INotifyPropertyChanged
    {
        public enum ResultQuery
        {
            SearchNotFound = 1,
            FoundButNotSelected = 2,
            Selected = 3
        }

        private string _enterText;
        /// <summary>
        /// Starts at SearchNotFound, so any non-blank query of up to 200 characters reports the
        /// select-from-list message until this is set to Selected.
        /// </summary>
        private ResultQuery _isValidCheckoutVisitor = ResultQuery.SearchNotFound;

        public string EnterText
        {
            get { return _enterText; }
            set
            {
                _enterText = value;
                OnPropertyChanged(nameof(EnterText));
            }
        }

        public ResultQuery IsValidCheckoutVisitor
        {
            get { return _isValidCheckoutVisitor; }
            set
            {
                _isValidCheckoutVisitor = value;
                OnPropertyChanged(nameof(IsValidCheckoutVisitor));
            }
        }

        #region INotifyPropertyChanged Members  
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null when nothing has subscribed, so this check avoids invoking a
            // null delegate.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region IDataErrorInfo Members  
        public string Error
        {
            // Null means no object-level error; all messages come from the indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                // A null EnterText, or any other column name, skips every check and returns the
                // empty string.
                if (columnName == nameof(EnterText) && EnterText != null)
                {
                    // Checks run in order and the first match wins; e.g. 250 spaces trim to empty
                    // and report the required message, not the length one.
                    if (EnterText.Trim() == "")
                    {
                        result = "First Name or Email is required";
                    }
                    else if (EnterText.Length > 200)
                    {
                        result = "Query must be less than 200 characters";
                    }
                    else if (IsValidCheckoutVisitor == ResultQuery.FoundButNotSelected ||
                        IsValidCheckoutVisitor == ResultQuery.SearchNotFound)
                    {
                        result = "Please select from below guest list.";
                    }
                }

                return result;
            }
        }
        #endregion
    }
}
