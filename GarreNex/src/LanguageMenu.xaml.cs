/*
 * Serves as a language bar that is its own DataContext, exposing a flag command, a back-to-home
 * command and the back button's visibility. Choosing a flag changes the culture on the shared
 * TranslationSource instance, and the back command switches to the main page. Each time the
 * control loads, Switcher.currentScreen decides whether the back button shows.
 */
using System.Windows.Controls;
using System.ComponentModel;

using System.Windows;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model;
using System.Diagnostics;

using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.RightsManagement;

namespace GarreNex
{
    /// <summary>
    /// Interaction logic for LanguageMenu.xaml
    /// </summary>
    public partial class LanguageMenu : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Taken once from Switcher.pageSwitcher in the constructor and only read afterwards,
        /// through Parentwindow.
        /// </summary>
        private ParentWindow _parentWindow;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public ParentWindow Parentwindow { get { return _parentWindow; } }

        public RelayCommand<Flag> SelectLang { get; private set; }


        public NoParamCommand BackToHomeCommand { get; private set; }

        /// <summary>
        /// Visibility of the back to home button, depends on the current screen
        /// </summary>
        public Visibility BackHomeButtonVisibility
        {
            get
            {

                return _backHomeButtonVisibility;
            }
            set
            {
                _backHomeButtonVisibility = value;
                OnPropertyChanged("BackHomeButtonVisibility");

            }
        }
        /// <summary>
        /// Starts Hidden, so the back button stays hidden until Loaded matches one of the known
        /// screens.
        /// </summary>
        Visibility _backHomeButtonVisibility = Visibility.Hidden;


        public LanguageMenu()
        {

            InitializeComponent();


            _parentWindow = Switcher.pageSwitcher;



            this.DataContext = this;
            SelectLang = new RelayCommand<Flag>(SwitchLang);
            BackToHomeCommand = new NoParamCommand(BackHome);
            Loaded += LanguageMenu_Loaded;

        }

        private void LanguageMenu_Loaded(object sender, RoutedEventArgs e)
        {

            // Purge search, receptionist, registration and checkout make the button visible, and
            // the main window collapses it; any other screen keeps the previous value, which on
            // first load is Hidden.
            if (Switcher.currentScreen == ControlScreen.PurgeSearchScreen)
            {
                BackHomeButtonVisibility = Visibility.Visible;
            }
            else if (Switcher.currentScreen == ControlScreen.Receptionist)
            {
                BackHomeButtonVisibility = Visibility.Visible;
            }
            else if (Switcher.currentScreen == ControlScreen.Registration)
            {
                BackHomeButtonVisibility = Visibility.Visible;
            }
            else if (Switcher.currentScreen == ControlScreen.Checkout)
            {
                BackHomeButtonVisibility = Visibility.Visible;
            }
            else if (Switcher.currentScreen == ControlScreen.MainWindow)
            {
                BackHomeButtonVisibility = Visibility.Collapsed;
            }

        }

        private void BackHome()
        {
            Switcher.Switch(Pages.MainPage);
        }


        /// <summary>
        /// LanguageManager turns the flag's FlagName into a CultureInfo, which is assigned to the
        /// shared TranslationSource instance; a null flag makes the FlagName access throw.
        /// </summary>
        private void SwitchLang(Flag flag)
        {
            TranslationSource.Instance.CurrentCulture = LanguageManager.GetCultureInfoObject(flag.FlagName);
        }






    }
}
