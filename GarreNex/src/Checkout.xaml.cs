/*
 * Searches registered guests by the typed text, lets the user pick one and passes the pick to
 * GraphAPIHelper.registerSharepointList, with the parent window's popup blocker up while that
 * runs. CheckoutViewModel.IsValidCheckoutVisitor moves from SearchNotFound to FoundButNotSelected
 * when a search returns guests, and to Selected when one is picked. Guests and SelectedGuest feed
 * the bound list. initDefaultPage must run before each showing, as ParentWindow.Navigate does, so
 * the last visitor's text and results are cleared.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using GarreNex.Data.Model;
using GarreNex.Utilities;

namespace GarreNex
{
    /// <summary>
    /// Check-out of a registered guest: search by first name or e-mail, pick the guest, record
    /// the departure in the SharePoint list.
    /// </summary>
    public partial class Checkout : UserControl, INotifyPropertyChanged
    {
        private ParentWindow thisParent;
        private RegisViewModel _selectedGuest;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ParentWindow ThisParent { get { return thisParent; } }
        public CheckoutViewModel CheckoutViewModel { get; private set; } = new CheckoutViewModel();
        public ObservableCollection<RegisViewModel> Guests { get; private set; } = new ObservableCollection<RegisViewModel>();
        public NoParamCommand SearchGuestsCommand { get; private set; }
        public NoParamCommand CheckoutGuestCommand { get; private set; }
        public RelayCommand<RegisViewModel> SelectGuest { get; private set; }

        public RegisViewModel SelectedGuest
        {
            get { return _selectedGuest; }
            set { _selectedGuest = value; OnPropertyChanged("SelectedGuest"); }
        }

        public Checkout()
        {
            // Taken before InitializeComponent, so the page must be built only after ParentWindow
            // has set Switcher.pageSwitcher.
            thisParent = Switcher.pageSwitcher;
            InitializeComponent();
            DataContext = this;
            SearchGuestsCommand = new NoParamCommand(SearchGuests);
            CheckoutGuestCommand = new NoParamCommand(CheckoutGuest);
            SelectGuest = new RelayCommand<RegisViewModel>(SelectGuestHandler);
            Loaded += (s, e) => SubMenuViewModelContext.SelectionButtonVM.HostLanguageMenu(grdLangMenu);
        }

        /// <summary>
        /// Resets text, state, results and selection so the next visitor starts with an empty page.
        /// </summary>
        public void initDefaultPage()
        {
            CheckoutViewModel.EnterText = null;
            CheckoutViewModel.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.SearchNotFound;
            Guests.Clear();
            SelectedGuest = null;
        }

        private void tbEnterText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SearchGuests();
            }
        }

        /// <summary>
        /// Each search starts from a cleared list and SearchNotFound, so a failed or empty search
        /// leaves nothing to pick. Text that is blank or longer than 200 characters is not sent;
        /// other text is trimmed first, so "  ann " searches for "ann".
        /// </summary>
        private async void SearchGuests()
        {
            SelectedGuest = null;
            Guests.Clear();
            CheckoutViewModel.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.SearchNotFound;
            string text = CheckoutViewModel.EnterText;
            if (!string.IsNullOrWhiteSpace(text) && text.Length <= 200)
            {
                try
                {
                    foreach (RegisViewModel guest in await GraphAPIHelper.searchRegisteredGuests(text.Trim(), thisParent.Settings))
                    {
                        Guests.Add(guest);
                    }
                    // With no results the state stays SearchNotFound.
                    if (Guests.Count > 0)
                    {
                        CheckoutViewModel.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.FoundButNotSelected;
                    }
                }
                catch (Exception e)
                {
                    // Search errors are only logged; the list stays empty.
                    LoggingManager.log.Error("Error at searching guests : " + e.ToString());
                }
            }
            // Raised on every path so bindings on EnterText read the view model again after the
            // state has changed.
            CheckoutViewModel.OnPropertyChanged("EnterText");
        }

        private void SelectGuestHandler(RegisViewModel guest)
        {
            SelectedGuest = guest;
            // Picking a guest is what moves the state to Selected.
            CheckoutViewModel.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.Selected;
            CheckoutViewModel.OnPropertyChanged("EnterText");
        }

        private async void CheckoutGuest()
        {
            // Goes on only when a guest is picked and the view model's EnterText indexer gives an
            // empty string.
            if (SelectedGuest == null || CheckoutViewModel["EnterText"] != string.Empty)
            {
                return;
            }
            // The local keeps the same guest for the rest of the method, across the page switch
            // and the awaits.
            RegisViewModel guest = SelectedGuest;
            Switcher.Switch(Pages.MainPage);
            try
            {
                await thisParent.showPopupBlocker(TranslationSource.Instance["CheckedOutPopupMessage"], ParentWindow.PopupBlockerType.LoadingIcon);
                // A false result and an exception both turn the popup into the error text with the
                // alert icon.
                if (!await GraphAPIHelper.registerSharepointList(guest, thisParent.Settings, true))
                {
                    thisParent.PopupBlockerCustomText = TranslationSource.Instance["CheckedOutPopupErrorMessage"];
                    thisParent.switchPopupBlockerContent(ParentWindow.PopupBlockerType.RedAlertIcon);
                }
            }
            catch (Exception e)
            {
                LoggingManager.log.Error("Error at checking out guest : " + e.ToString());
                thisParent.PopupBlockerCustomText = TranslationSource.Instance["CheckedOutPopupErrorMessage"];
                thisParent.switchPopupBlockerContent(ParentWindow.PopupBlockerType.RedAlertIcon);
            }
            // Either way the popup stays for three seconds and then closes.
            await Task.Delay(3000);
            await thisParent.closePopupBlocker();
        }
    }
}
