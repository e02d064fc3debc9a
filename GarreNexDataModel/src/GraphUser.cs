/*
 * Holds one user's record as string properties, plus a WPF Image control for the photo and a flag
 * for whether the photo was fetched. Only Photo and IsFetchedPhoto raise PropertyChanged, so bound
 * views see later changes to those two alone.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace GarreNex.Data.Model
{
    public class GraphUser : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members  
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Held as a WPF Image control, not as raw image data.
        /// </summary>
        private Image _photo;
        public Image Photo
        {
            get { return _photo; }
            set
            {
                _photo = value;
                OnPropertyChanged(nameof(Photo));
            }
        }

        /// <summary>
        /// These string properties are plain auto-properties that raise no PropertyChanged, so a
        /// bound view does not see later reassignments.
        /// </summary>
        public string displayName { get; set; }

        public string userPrincipalName { get; set; }

        public string mail { get; set; }

        public string id { get; set; }

        public string givenName { get; set; }

        public string surname { get; set; }

        private bool _isFetchedPhoto;
        public bool IsFetchedPhoto
        {
            get { return _isFetchedPhoto; }
            set
            {
                _isFetchedPhoto = value;
                OnPropertyChanged(nameof(IsFetchedPhoto));
            }
        }

        public string companyName { get; set; }
    }
}
