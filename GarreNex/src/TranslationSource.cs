using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace GarreNex
{
    /// <summary>
    /// The texts of the current language, bound through LocExtension as "[key]". Each key is an
    /// element of the language file's root; a key the file lacks shows as itself.
    /// </summary>
    public class TranslationSource : INotifyPropertyChanged
    {
        private static readonly TranslationSource instance = new TranslationSource();
        private CultureInfo _currentCulture;

        public static TranslationSource Instance
        {
            get { return instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string this[string key]
        {
            get
            {
                var text = LanguageManager.CurrentLangDoc?.Root?.Element(key);
                return text != null ? text.Value : key;
            }
        }

        /// <summary>
        /// Setting it refreshes every bound text, since LanguageManager has switched the document.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
            set
            {
                _currentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                OnPropertyChanged(string.Empty);
            }
        }
    }
}
