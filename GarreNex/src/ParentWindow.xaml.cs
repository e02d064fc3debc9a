/*
 * Builds the kiosk's shared state and hosts every page. The constructor reads settings.xml and
 * interface.xml, sets the first configured language, creates the LyncManager and hooks its events,
 * then shows the main page. Sign-in results enable calling and load the Skype for Business
 * contacts, or bring up the no-connection dialog; Graph group members load once the window has
 * loaded. Pages reach this window through Switcher.pageSwitcher and change its bound properties to
 * drive the video area, popup blocker and buttons. CallHandler holds its caller until
 * autoResetEventEndedCall is set, and Navigate resets each page and its idle timer as it is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GarreNex.Data.Model;
using GarreNex.Utilities;
using Microsoft.Lync.Model;

namespace GarreNex
{
    /// <summary>
    /// The kiosk window: reads the settings, signs in to Skype for Business, shows the pages, the
    /// footer, the popup blocker and the no-connection dialog, and places the staff calls.
    /// </summary>
    public partial class ParentWindow : Window, INotifyPropertyChanged
    {
        public enum PopupBlockerType { LoadingIcon, RedAlertIcon }

        #region Members
        public LyncManager _lyncManager;
        /// <summary>
        /// Starts unset; CallHandler resets it before each call and waits for it to be set when the
        /// call ends.
        /// </summary>
        public AutoResetEvent autoResetEventEndedCall = new AutoResetEvent(false);
        public ContactSubscription groupContactSubscription;
        /// <summary>
        /// One client shared by every door-relay request.
        /// </summary>
        private static readonly HttpClient relayClient = new HttpClient();
        private NoInternetDialog _noInternetDialog;
        private VideoFrame _currentVideoFrame;

        public AppSettings Settings { get; private set; }
        public CustomableControlSettings InterfaceSettings { get; private set; }
        public double FooterTabRealPx { get; private set; }
        public VideoContact ActiveContact { get; set; }
        public Control ControlToInjectInto { get; set; }
        /// <summary>
        /// Every Lync contact of the signed-in account's groups, each SIP address once; the
        /// directory shows it when no company is chosen.
        /// </summary>
        public ObservableCollection<ContactWrapper> DefaultContacts { get; private set; } = new ObservableCollection<ContactWrapper>();
        public List<GraphUser> DefaultGraphContacts { get; private set; } = new List<GraphUser>();
        /// <summary>
        /// The Graph users of every company with an Azure AD group, each tagged with its company
        /// name.
        /// </summary>
        public List<GraphUser> CombineUsersMultipleCompanyForRegisPage { get; private set; } = new List<GraphUser>();
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Bound state
        private bool _isEnableLyncFunctionButton;
        public bool IsEnableLyncFunctionButton
        {
            get { return _isEnableLyncFunctionButton; }
            set { _isEnableLyncFunctionButton = value; OnPropertyChanged("IsEnableLyncFunctionButton"); }
        }

        private bool _canMakeCalls;
        public bool CanMakeCalls
        {
            get { return _canMakeCalls; }
            set { _canMakeCalls = value; OnPropertyChanged("CanMakeCalls"); }
        }

        private bool _canClickSearch;
        public bool CanClickSearch
        {
            get { return _canClickSearch; }
            set { _canClickSearch = value; OnPropertyChanged("CanClickSearch"); }
        }

        private bool _canAccessGraph;
        public bool CanAccessGraph
        {
            get { return _canAccessGraph; }
            set { _canAccessGraph = value; OnPropertyChanged("CanAccessGraph"); }
        }

        private Visibility _callInProgressVisibility = Visibility.Hidden;
        public Visibility CallInProgressVisibility
        {
            get { return _callInProgressVisibility; }
            set { _callInProgressVisibility = value; OnPropertyChanged("CallInProgressVisibility"); }
        }

        private Visibility _renderVideoVisibility = Visibility.Hidden;
        public Visibility RenderVideoVisibility
        {
            get { return _renderVideoVisibility; }
            set { _renderVideoVisibility = value; OnPropertyChanged("RenderVideoVisibility"); }
        }

        private Visibility _hangupVisibility = Visibility.Collapsed;
        public Visibility HangupVisibility
        {
            get { return _hangupVisibility; }
            set { _hangupVisibility = value; OnPropertyChanged("HangupVisibility"); }
        }

        private Visibility _contactCardVisibility = Visibility.Visible;
        public Visibility ContactCardVisibility
        {
            get { return _contactCardVisibility; }
            set { _contactCardVisibility = value; OnPropertyChanged("ContactCardVisibility"); }
        }

        private Visibility _videoFrameVisibility = Visibility.Hidden;
        public Visibility VideoFrameVisibility
        {
            get { return _videoFrameVisibility; }
            set { _videoFrameVisibility = value; OnPropertyChanged("VideoFrameVisibility"); }
        }

        private Visibility _popupBlockerVisibility = Visibility.Collapsed;
        public Visibility PopupBlockerVisibility
        {
            get { return _popupBlockerVisibility; }
            set { _popupBlockerVisibility = value; OnPropertyChanged("PopupBlockerVisibility"); }
        }

        private string _popupBlockerIcon;
        public string PopupBlockerIcon
        {
            get { return _popupBlockerIcon; }
            set { _popupBlockerIcon = value; OnPropertyChanged("PopupBlockerIcon"); }
        }

        private string _popupBlockerCustomText;
        public string PopupBlockerCustomText
        {
            get { return _popupBlockerCustomText; }
            set { _popupBlockerCustomText = value; OnPropertyChanged("PopupBlockerCustomText"); }
        }

        private CompanyContact _currentCompanyForMultipleCompaniesLookup;
        /// <summary>
        /// Null makes the directory use DefaultContacts and DefaultGraphContacts; Navigate clears
        /// it when the main page is shown.
        /// </summary>
        public CompanyContact CurrentCompanyForMultipleCompaniesLookup
        {
            get { return _currentCompanyForMultipleCompaniesLookup; }
            set { _currentCompanyForMultipleCompaniesLookup = value; OnPropertyChanged("CurrentCompanyForMultipleCompaniesLookup"); }
        }

        /// <summary>
        /// The video frame of the page that places the call; its hang-up button ends the call.
        /// </summary>
        public VideoFrame CurrentVideoFrame
        {
            get { return _currentVideoFrame; }
            set
            {
                // The old frame is unhooked first, so only the current frame's hang-up button ends
                // the active conversation.
                if (_currentVideoFrame != null)
                    _currentVideoFrame.HangupCallEvent -= VideoFrame_HangupCallEvent;
                _currentVideoFrame = value;
                if (_currentVideoFrame != null)
                    _currentVideoFrame.HangupCallEvent += VideoFrame_HangupCallEvent;
            }
        }
        #endregion

        public ParentWindow()
        {
            // Set first, since page constructors such as Checkout's and ContactDirectory's read
            // Switcher.pageSwitcher.
            Switcher.pageSwitcher = this;
            var settingsManager = new SettingsManager();
            Settings = settingsManager.ReadSettings("settings.xml");
            InterfaceSettings = new InterfaceManager("interface.xml").Read();
            // A FooterHeight that is not a number throws out of the constructor, where App_Startup
            // logs it and shuts down.
            FooterTabRealPx = double.Parse(ControlSource.Instance["FooterHeight"]);
            // The first configured language is the starting culture; with none the current culture
            // stays.
            if (Settings.LanguageSettings.Count > 0)
            {
                TranslationSource.Instance.CurrentCulture = LanguageManager.GetCultureInfoObject(Settings.LanguageSettings[0].code);
            }

            // Made before any page, because the directory page subscribes to its search events in
            // its constructor.
            _lyncManager = new LyncManager(Settings.OpenRelays, SettingsManager.ConvertSecondsToMillSeconds(Settings.CallTimeoutInSeconds.ToString()));
            _lyncManager.SignInCompleted += _lyncManager_SignInCompleted;
            _lyncManager.LostNetworkConnection += _lyncManager_LostNetworkConnection;
            _lyncManager.IMReceived += _lyncManager_IMReceived;
            _lyncManager.CanClickHangup += () => Dispatcher.Invoke(() => HangupVisibility = Visibility.Visible);
            groupContactSubscription = _lyncManager.getContactSubscription();

            InitializeComponent();
            DataContext = this;

            Switcher.Switch(Pages.MainPage);
            // A client that is already signed in raises no SignInCompleted: its true return takes that path.
            if (_lyncManager.IsLoggedIn(Settings.LoginCredentials.username, Settings.LoginCredentials.windowsusername, Settings.LoginCredentials.password))
            {
                _lyncManager_SignInCompleted(true, new LyncConnectEventArgs(true, "User: " + Settings.LoginCredentials.username));
            }
            // Graph loading waits for Loaded, after the constructor returns; until it finishes
            // CanAccessGraph is false and the Graph lists are empty.
            Loaded += async (s, e) => await loadGraphContacts();
        }

        /// <summary>
        /// Shows a page: the page it leaves stops its idle timer, the page it shows starts fresh.
        /// </summary>
        public void Navigate(UserControl nextPage)
        {
            // The page being left stops its idle timer so it cannot switch pages while hidden.
            if (pageContent.Content is Registration)
                ((Registration)Pages.GetRegisterPageNotSwitch).stopRegisFormNoInputTimer();
            if (pageContent.Content is ContactDirectory)
                ((ContactDirectory)Pages.GetContactDirPageNotSwitch).stopSearchNoInputTimer();

            if (nextPage is Registration)
            {
                ((Registration)nextPage).initDefaultPage();
                ((Registration)nextPage).startRegisFormNoInputTimer();
            }
            else if (nextPage is ContactDirectory)
            {
                ((ContactDirectory)nextPage).initDefaultDir();
                ((ContactDirectory)nextPage).startSearchNoInputTimer();
            }
            else if (nextPage is Checkout)
            {
                ((Checkout)Pages.GetCheckoutPageNotSwitch).initDefaultPage();
            }
            else if (nextPage is MainWindow)
            {
                // Back on the main page no company is chosen, so the directory falls back to the
                // default contacts.
                CurrentCompanyForMultipleCompaniesLookup = null;
                MediaElement intro = ((MainWindow)Pages.GetMainWindowPageNotSwitch).VidFrame.videoIntroControl;
                // The intro source is set once, and only if the configured file exists; the video
                // plays each time the main page is shown.
                if (intro.Source == null && File.Exists(Settings.MainPageVideoIntro))
                {
                    intro.Source = new Uri(Settings.MainPageVideoIntro);
                }
                intro.Play();
            }
            // The content is set after the reset, so the page never shows with the last visitor's
            // state.
            pageContent.Content = nextPage;
        }

        #region Calls
        /// <summary>
        /// Calls one staff member and completes when that call has ended.
        /// </summary>
        public async Task CallHandler(VideoContact contact)
        {
            ActiveContact = contact;
            // Cleared for each attempt, so a contact called again does not carry the last call's
            // answer or hang-up.
            contact.IsPickedUpCall = false;
            contact.IsHungupFromHelloDoor = false;
            // On the reception screen the call shows in that page's frame; the directory sets
            // CurrentVideoFrame itself before calling.
            if (Switcher.currentScreen == ControlScreen.Receptionist)
            {
                CurrentVideoFrame = ((Receptionist)Pages.GetReceptionPageNotSwitch).VidFrame;
            }
            IsEnableLyncFunctionButton = false;
            CallInProgressVisibility = Visibility.Visible;
            RenderVideoVisibility = Visibility.Hidden;
            HangupVisibility = Visibility.Collapsed;
            // Reset before the call so a signal left from an earlier call cannot end this wait at
            // once.
            autoResetEventEndedCall.Reset();
            try
            {
                _lyncManager.StartVideoCall(contact);
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Could not call " + contact.Sipaddress + " : " + ex.Message);
                IsEnableLyncFunctionButton = true;
                CallInProgressVisibility = Visibility.Hidden;
                // On the reception screen a failure at the last contact of the cascade ends at the
                // main page, while earlier ones just return; on the directory's Default screen the
                // list comes back with a fresh idle timer.
                if (Switcher.currentScreen == ControlScreen.Receptionist && contact.IsLastIndexInCascadeList)
                {
                    Switcher.Switch(Pages.MainPage);
                }
                else if (Switcher.currentScreen == ControlScreen.Default)
                {
                    ContactDirectory directory = (ContactDirectory)Pages.GetContactDirPageNotSwitch;
                    directory.initDefaultDir();
                    directory.startSearchNoInputTimer();
                }
                return;
            }
            // The wait runs on a pool thread, so the UI thread stays free during the call while
            // the caller's await holds until the call ends.
            await Task.Run(() => autoResetEventEndedCall.WaitOne());
        }

        private void VideoFrame_HangupCallEvent(object sender, RoutedEventArgs e)
        {
            if (ActiveContact != null)
            {
                // Marks that the kiosk side ended the call, then ends the active conversation if
                // there is one.
                ActiveContact.IsHungupFromHelloDoor = true;
            }
            _lyncManager.LyncActiveConversation?.End();
        }

        /// <summary>
        /// An open command from the called staff member: calling the relay's web service opens the door.
        /// </summary>
        private async void _lyncManager_IMReceived(object sender, EventArgs e, string webserviceURL)
        {
            try
            {
                // A GET to the URL is the whole open request; the status code is logged but not
                // checked.
                HttpResponseMessage response = await relayClient.GetAsync(webserviceURL);
                LoggingManager.log.Info("Door relay " + webserviceURL + " answered " + (int)response.StatusCode);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the catch also keeps the exception from leaving this
                // async void handler.
                LoggingManager.log.Error("Could not reach door relay " + webserviceURL + " : " + ex.Message);
            }
        }
        #endregion

        #region Sign-in
        private void _lyncManager_SignInCompleted(bool arg, LyncConnectEventArgs e)
        {
            if (e.IsLog)
            {
                LoggingManager.log.Info(string.Format("Sign-in {0}: {1} ({2})", arg, e.LyncEventMsg, e.Code));
            }
            // A shutting-down client changes nothing on screen.
            if (e.Code == LyncEventCode.ShuttingDown)
            {
                return;
            }
            // The rest runs on the window's dispatcher, which owns the bound properties and the
            // dialog host.
            Dispatcher.Invoke(() =>
            {
                // Calling, search and the Lync buttons all follow the sign-in result.
                CanMakeCalls = arg;
                CanClickSearch = arg;
                IsEnableLyncFunctionButton = arg;
                if (arg)
                {
                    closeNoInternetDialog();
                    loadDefaultContacts();
                }
                else
                {
                    showNoInternetDialog();
                }
            });
        }

        private void _lyncManager_LostNetworkConnection(LyncConnectEventArgs e)
        {
            LoggingManager.log.Warn(e.LyncEventMsg);
            Dispatcher.Invoke(showNoInternetDialog);
        }

        private void showNoInternetDialog()
        {
            // Built once, with the text of DoorNoconnection.txt from the settings directory or
            // null when that file is missing, and reused on each later loss.
            if (_noInternetDialog == null)
            {
                string textFile = new SettingsManager().getSettingDir("DoorNoconnection.txt");
                _noInternetDialog = new NoInternetDialog(File.Exists(textFile) ? File.ReadAllText(textFile) : null);
            }
            dialogHost.Content = _noInternetDialog;
        }

        private void closeNoInternetDialog()
        {
            // Clearing the host content hides the dialog.
            dialogHost.Content = null;
        }

        /// <summary>
        /// The contacts of the signed-in account's groups; a company's directory is the group of its name.
        /// </summary>
        private void loadDefaultContacts()
        {
            // Rebuilt on each successful sign-in.
            DefaultContacts.Clear();
            foreach (ContactGroupWrapper group in _lyncManager.LoadContactGroup())
            {
                // A group whose name matches a company's, ignoring case, fills that company's
                // list, which is cleared first; other groups feed only the defaults.
                var company = Settings.Companies.FirstOrDefault(c => string.Equals(c.Name, group.ToString(), StringComparison.OrdinalIgnoreCase));
                company?.Contacts.Clear();
                foreach (Microsoft.Lync.Model.Contact contact in group.LyncGroup)
                {
                    // Every contact is added to the subscription, whether or not it belongs to a
                    // company.
                    groupContactSubscription.AddContact(contact);
                    var wrapper = new ContactWrapper(contact);
                    company?.Contacts.Add(wrapper);
                    // A person in two groups appears in each matching company but once in the
                    // defaults, compared by SIP address.
                    if (!DefaultContacts.Any(c => c.SipAddress == wrapper.SipAddress))
                    {
                        DefaultContacts.Add(wrapper);
                    }
                }
            }
        }

        /// <summary>
        /// The members of each company's Azure AD group; CanAccessGraph tells whether Graph answered.
        /// </summary>
        private async Task loadGraphContacts()
        {
            try
            {
                var all = new List<GraphUser>();
                // Companies without an Azure AD group are skipped and get no Graph users here.
                foreach (CompanyContact company in Settings.Companies.Where(c => !string.IsNullOrWhiteSpace(c.AzureADGroup)))
                {
                    company.GraphUsers = await GraphAPIHelper.getGroupMembers(company.AzureADGroup, Settings);
                    company.GraphUsers.ForEach(u => u.companyName = company.Name);
                    all.AddRange(company.GraphUsers);
                }
                CombineUsersMultipleCompanyForRegisPage = all;
                // The defaults are the first company's users; when that company has none loaded,
                // or there are no companies, all users are used. With company A without a group
                // and B with one, the defaults are B's users.
                DefaultGraphContacts = Settings.Companies.FirstOrDefault()?.GraphUsers ?? all;
                await GraphAPIHelper.getAccessToken(Settings);
                // True only after every group and the access token succeeded; a failure anywhere
                // sets it false and leaves the two combined lists as they were.
                CanAccessGraph = true;
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Microsoft Graph is not reachable : " + ex.Message);
                CanAccessGraph = false;
            }
        }
        #endregion

        #region Popup blocker
        public Task showPopupBlocker(string text, PopupBlockerType type)
        {
            PopupBlockerCustomText = text;
            switchPopupBlockerContent(type);
            PopupBlockerVisibility = Visibility.Visible;
            // A short delay task; awaiting it yields the caller to the dispatcher before its next
            // step.
            return Task.Delay(1);
        }

        public void switchPopupBlockerContent(PopupBlockerType type)
        {
            // LoadingIcon shows one glyph and RedAlertIcon another.
            PopupBlockerIcon = type == PopupBlockerType.LoadingIcon ? "\u231B" : "\u26A0";
        }

        public Task closePopupBlocker()
        {
            PopupBlockerVisibility = Visibility.Collapsed;
            return Task.Delay(1);
        }
        #endregion

        private void ParentWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing the window shuts the Skype for Business client down.
            _lyncManager.ShutClientDown();
        }
    }
}
