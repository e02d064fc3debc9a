/*
 * Code-behind for a WPF visitor registration page that binds to itself, collects visitor details
 * into a RegisViewModel and submits them through GraphAPIHelper. A person to visit is searched in
 * either a Skype for Business directory through the parent's LyncManager or in Graph user lists
 * held by the parent. Typing in the search box is debounced by a 50 ms timer that fires the search
 * once no key has been seen for over 300 ms. A second timer returns to the main page when no field
 * has been typed in or focused for two minutes. A valid submit switches to the main page, shows a
 * blocking popup, registers, optionally sends an IM and prints a badge, then closes the popup
 * after three seconds.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Lync.Model;
using System.Windows;
using System.Collections.ObjectModel;
using System.Configuration;
using GarreNex.Data.Model;
using System.ComponentModel;
using System.Threading.Tasks;
using GarreNex.Utilities;
using System.Globalization;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Windows.Threading;
using System.Timers;
using System.Net.Security;
using PasswordDialogDemo;

namespace GarreNex
{
    public partial class Registration : UserControl, INotifyPropertyChanged
    {
        

        /// <summary>
        /// Placeholder shown in the person-to-visit box; submit treats this exact text as an empty
        /// choice.
        /// </summary>
        private string personToVisitGUIDefaultMSG = "Please click an arrow button to search";

        private ICommand searchTextBoxButtonCmd;

        private ParentWindow thisParent;

        private System.Timers.Timer timerPersonToVisitDelaySearch;
        private System.Timers.Timer timerRegisFormNoInput;
        /// <summary>
        /// Last search-box key or focus time, compared by the debounce timer against a 300 ms quiet
        /// period.
        /// </summary>
        private DateTime _lastKeySearchDownTime;
        /// <summary>
        /// Last activity time in any field, compared by the idle timer against a 120000 ms limit.
        /// </summary>
        private DateTime _lastKeyEnterInAllTextboxTime;
        /// <summary>
        /// Identifier of the chosen host, either a SIP address or a Graph principal name or mail,
        /// used as the IM target after registration.
        /// </summary>
        private string _personToVisitSipAddress;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so bindings on this self-bound control refresh.
        /// </summary>
        public void OnPropertyChanged(String propertyName){
            if (PropertyChanged != null){
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Created lazily on first read and then reused. Executing it with a TextBox clears that
        /// box and restarts the search delay, so a cleared search box is followed by a search on
        /// empty text.
        /// </summary>
        public ICommand SearchTextBoxButtonCmd{
            get{
                if (this.searchTextBoxButtonCmd == null){
                    this.searchTextBoxButtonCmd = new SimpleCommand{
                        CanExecuteDelegate = x => true,
                        ExecuteDelegate = x =>{
                            if (x is TextBox){
                                TextBox tb = (TextBox)x;
                                tb.Text = "";
                                _lastKeySearchDownTime = DateTime.Now;
                                _lastKeyEnterInAllTextboxTime = DateTime.Now;
                                startSearchDelayTimer();
                            }
                        }

                    };
                }
                return this.searchTextBoxButtonCmd;
            }
        }

        public RelayCommand<ContactWrapper> SelectPersonToVisit { get; private set; }
        public RelayCommand<GraphUser> SelectPersonFromGraphToVisit { get; private set; }
        public RelayCommand<RegisViewModel> SubmitRegisForm { get; private set; }

        /// <summary>
        /// Default card width and font size, replaced in Registration_Loaded from the measured
        /// scroll area.
        /// </summary>
        private double _contactCardSize = 400;
        private double _contactCardFontSize = 15;

        public double ContactCardSize{
            get{
                return _contactCardSize;
            }
            set{
                _contactCardSize = value;
                OnPropertyChanged("ContactCardSize");
            }
        }

        public double ContactCardFontSize{
            get{
                return _contactCardFontSize;
            }
            set{
                _contactCardFontSize = value;
                OnPropertyChanged("ContactCardFontSize");
            }
        }

        private ObservableCollection<ContactWrapper> _personToVisitContacts = new ObservableCollection<ContactWrapper>();

        public ObservableCollection<ContactWrapper> PersonToVisitContacts{
            get{return _personToVisitContacts;}
            set{_personToVisitContacts = value; OnPropertyChanged("PersonToVisitContacts");}
        }

        private ObservableCollection<GraphUser> _personToVisitContactsGraph = new ObservableCollection<GraphUser>();

        public ObservableCollection<GraphUser> PersonToVisitContactsGraph{
            get{return _personToVisitContactsGraph;}
            set{_personToVisitContactsGraph = value; OnPropertyChanged("PersonToVisitContactsGraph");}
        }

        public ParentWindow ThisParent{
            get{return this.thisParent;}
        }

        public RegisterFieldsDisplay DisplayFields { get; private set; }

        private RegisViewModel _regisViewModel = new RegisViewModel();

        public RegisViewModel RegisViewModel{
            get{return _regisViewModel;}
            set{_regisViewModel = value; OnPropertyChanged("RegisViewModel");}
        }

        public string PersonToVisitSipAddress{
            get{return _personToVisitSipAddress;}
            set{_personToVisitSipAddress = value; OnPropertyChanged("PersonToVisitSipAddress");}
        }

        private Visibility _personToVisitContactsVisibility = Visibility.Hidden;

        public Visibility PersonToVisitContactsVisibility{
            get{return _personToVisitContactsVisibility;}
            set{_personToVisitContactsVisibility = value; OnPropertyChanged("PersonToVisitContactsVisibility");}
        }

        /// <summary>
        /// Wires the page to the shared parent window taken from Switcher.pageSwitcher. Any
        /// exception is logged and reported in a message box, and the rest of the setup after the
        /// failing step does not run.
        /// </summary>
        public Registration(){
            try{
                this.thisParent = Switcher.pageSwitcher;
                // Set before InitializeComponent so the value already exists when the XAML is
                // built.
                DisplayFields = RegisterFieldsDisplay.FromSettings(this.thisParent.Settings.RegistrationDisplayFields);
                InitializeComponent();
                DataContext = this;

                // Required-field flags are copied only when registration is switched on, otherwise
                // the view model keeps its own defaults.
                if (ThisParent.Settings.ShowRegistration){
                    RegisViewModel.IsRequiredFirstName = this.thisParent.Settings.RequiredFields.FirstName;
                    RegisViewModel.IsRequiredLastName = this.thisParent.Settings.RequiredFields.LastName;
                    RegisViewModel.IsRequiredEmail = this.thisParent.Settings.RequiredFields.Email;
                    RegisViewModel.IsRequiredLicensePlate = this.thisParent.Settings.RequiredFields.LicensePlate;
                    RegisViewModel.IsRequiredCompanyName = this.thisParent.Settings.RequiredFields.CompanyName;
                    RegisViewModel.IsRequiredPersonToVisit = this.thisParent.Settings.RequiredFields.PersonToVisit;
                }

                // Lync search results arrive through this event rather than as a return value of
                // searchContacts.
                this.thisParent._lyncManager.SearchResultContacts+=new LyncManager.SearchResultDelegate(search_resultContacts);
                timerPersonToVisitDelaySearch = new System.Timers.Timer();
                timerPersonToVisitDelaySearch.Elapsed += timerPersonToVisitDelaySearch_Elapsed;
                // A short tick so the 300 ms quiet check in the elapsed handler is evaluated
                // often; the timer stays disabled until typing or focus starts it.
                timerPersonToVisitDelaySearch.Interval = 50;
                timerPersonToVisitDelaySearch.Enabled = false;

                timerRegisFormNoInput = new System.Timers.Timer();
                timerRegisFormNoInput.Elapsed += timerRegisFormNoInput_Elapsed;
                timerRegisFormNoInput.Interval = SettingsManager.ConvertSecondsToMillSeconds("15");
                timerRegisFormNoInput.Enabled = false;

                SelectPersonToVisit = new RelayCommand<ContactWrapper>(this.SelectPersonToVisitHandler);
                SelectPersonFromGraphToVisit = new RelayCommand<GraphUser>(this.SelectPersonFromGraphToVisitHandler);
                SubmitRegisForm = new RelayCommand<RegisViewModel>(this.SubmitRegisFormHandler);
                Loaded += Registration_Loaded;
            }catch (Exception ex){
                string msg = String.Format("Could not show registration page at the moment.\r\n");
                LoggingManager.log.Error(msg + "\t--- " + ex.Message);
                MessageBox.Show(msg + "See log file for more information" , System.Configuration.ConfigurationManager.AppSettings["appName"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on submit. Nothing is shown or sent if any field fails validation. The popup is
        /// always closed after a three second delay once it has been opened, whether registration
        /// succeeded, returned false or threw.
        /// </summary>
        private async void SubmitRegisFormHandler(RegisViewModel obj){

            // Hides the contact list even when validation then fails.
            this.PersonToVisitContactsVisibility = Visibility.Hidden;

            // Null fields are turned into empty strings so that validation and registration always
            // receive strings.
            if (obj.FirstName == null){
                obj.FirstName = "";
            }

            if (obj.LastName == null){
                obj.LastName = "";
            }

            if (obj.Email == null){
                obj.Email = "";
            }

            if (obj.CompanyName == null){
                obj.CompanyName = "";
            }

            if (obj.LicensePlate == null){
                obj.LicensePlate = "";
            }

            // The placeholder text counts as no selection, so an untouched person-to-visit box is
            // submitted as empty.
            if(obj.PersonToVisit == null || obj.PersonToVisit == personToVisitGUIDefaultMSG){
                obj.PersonToVisit = "";
            }

            // The view model's indexer returns a message for an invalid field; any non-empty
            // message stops the submit here, before the page changes.
            if (obj["FirstName"] != string.Empty){
                return;
            }
            if (obj["LastName"] != string.Empty){
                return;
            }
            if (obj["Email"] != string.Empty){
                return;
            }
            if (obj["CompanyName"] != string.Empty){
                return;
            }
            if (obj["LicensePlate"] != string.Empty){
                return;
            }
            if (obj["PersonToVisit"] != string.Empty){
                return;
            }
            // The page switches before registering, so the outcome is shown only in the popup over
            // the main page.
            Switcher.Switch(Pages.MainPage);

            try{

                await thisParent.showPopupBlocker(TranslationSource.Instance["RegisteredPopupMessage"], ParentWindow.PopupBlockerType.LoadingIcon);
                if(await registerAsync(obj)){
                    
                    // The IM is sent only when a host was picked from a list, which sets
                    // PersonToVisitSipAddress, and notifications are enabled.
                    if (this.PersonToVisitSipAddress != null && this.thisParent.Settings.ShowRegistrationEnableNotification){
                        ThisParent._lyncManager.StartIMConversation(this.PersonToVisitSipAddress, TranslationSource.Instance["RegistrationPersonToVisitMessage"].Replace("{visitorName}",obj.FirstName + " " + obj.LastName));
                    }

                    if (ThisParent.Settings.printBadges && LabelPrinter.Instance.HasPrinterConnected())
                    {
                        ThisParent.PopupBlockerCustomText = "Printing Name Badge...";
                        // Printing runs on a worker thread so the UI thread is not blocked; a
                        // false result keeps the registration but turns the popup into a red alert
                        // with its own message.
                        if(!(await Task.Run(() => LabelPrinter.Instance.printBadge("Name : " + obj.FirstName, "Surname : " + obj.LastName, ThisParent.Settings.sharepointDomain.ToUpper() + " - Visitor Registration")))){
                            ThisParent.PopupBlockerCustomText = "Registration successful but could not print name badge.";
                            thisParent.switchPopupBlockerContent(ParentWindow.PopupBlockerType.RedAlertIcon);
                        }
                    }
                }
            }catch (Exception e){
                LoggingManager.log.Error("Error at registering guest : " + e.ToString());
                ThisParent.PopupBlockerCustomText = TranslationSource.Instance["RegisteredPopupErrorMessage"];
                thisParent.switchPopupBlockerContent(ParentWindow.PopupBlockerType.RedAlertIcon);
            }
            // Leaves the success or error message visible for 3000 ms before closing.
            await Task.Delay(3000);
            await thisParent.closePopupBlocker();
        }

        /// <summary>
        /// Delegates to GraphAPIHelper.registerSharepointList with the parent's settings; a false
        /// result skips the notification and printing steps.
        /// </summary>
        private async Task<Boolean> registerAsync(RegisViewModel obj){
            return await GraphAPIHelper.registerSharepointList(obj,this.ThisParent.Settings, false);
        }

        /// <summary>
        /// Fills both the visible box and the view model with the display name and keeps the SIP
        /// address for the later IM.
        /// </summary>
        private void SelectPersonToVisitHandler(ContactWrapper personToVisit){
            this.tbPersonToVisitGUI.Text = personToVisit.DisplayName;
            this.RegisViewModel.PersonToVisit = personToVisit.DisplayName;
            PersonToVisitSipAddress = personToVisit.SipAddress;
        }

        private void SelectPersonFromGraphToVisitHandler(GraphUser graphUser){
            this.tbPersonToVisitGUI.Text = graphUser.displayName;
            this.RegisViewModel.PersonToVisit = graphUser.displayName;
            string Id = "";
            // The principal name is preferred; mail is the fallback when it is null or empty, and
            // that value becomes the IM target.
            if(!String.IsNullOrEmpty(graphUser.userPrincipalName)){
                Id = graphUser.userPrincipalName;
            }else{
                Id = graphUser.mail;
            }
            PersonToVisitSipAddress = Id;
        }

        /// <summary>
        /// Runs each time the control enters the visual tree, clearing every field and the chosen
        /// host so a returning page starts empty.
        /// </summary>
        private void Registration_Loaded(object sender, RoutedEventArgs e){
            SubMenuViewModelContext.SelectionButtonVM.HostLanguageMenu(grdLangMenu);
            
            PersonToVisitSipAddress = null;
            RegisViewModel.FirstName = null;
            RegisViewModel.LastName = null;
            RegisViewModel.CompanyName = null;
            RegisViewModel.Email = null;
            RegisViewModel.LicensePlate = null;
            RegisViewModel.PersonToVisit = personToVisitGUIDefaultMSG;
            tbPersonToVisitGUI.Text = RegisViewModel.PersonToVisit;

            var _width = this.scrollPersonToVisit.ActualWidth;
            // Card width is the scroll area width less 58 and the configured scrollbar width; for
            // example 700 - 58 - 20 gives 622, which is over 560 and so raises the font to 20.
            ContactCardSize = _width - 58 - double.Parse((ControlSource.Instance["ScrollBarWidthInLookUp"]), CultureInfo.InvariantCulture);

            if (ContactCardSize > 560){
                ContactCardFontSize = 20;
            }
        }

        public void initDefaultPage()
        {
            // Focus is queued at ContextIdle so it runs after the page has been laid out.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)delegate (){
                this.tbFirstName.Focus();
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread on every interval tick. It leaves the timer running and
        /// only marshals the page switch to the UI thread once more than two minutes have passed
        /// without activity.
        /// </summary>
        void timerRegisFormNoInput_Elapsed(object sender, ElapsedEventArgs e)
        {

            if ((DateTime.Now - _lastKeyEnterInAllTextboxTime).TotalMilliseconds > 120000)
            {

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // this code is executed at the appropriate thread
                    Switcher.Switch(Pages.MainPage);
                }));
            }
        }

        /// <summary>
        /// The Enabled checks make the start and stop helpers safe to call repeatedly without
        /// restarting a running timer.
        /// </summary>
        public void stopRegisFormNoInputTimer()
        {
            if (timerRegisFormNoInput.Enabled)
            {
                timerRegisFormNoInput.Stop();
                timerRegisFormNoInput.Enabled = false;
            }
        }

        public void startRegisFormNoInputTimer()
        {
            if (!timerRegisFormNoInput.Enabled)
            {
                timerRegisFormNoInput.Enabled = true;
                timerRegisFormNoInput.Start();
            }
        }

        private void stopSearchDelayTimer()
        {
            if (timerPersonToVisitDelaySearch.Enabled)
            {
                timerPersonToVisitDelaySearch.Stop();
                timerPersonToVisitDelaySearch.Enabled = false;
            }
        }

        private void startSearchDelayTimer()
        {
            if (!timerPersonToVisitDelaySearch.Enabled)
            {
                timerPersonToVisitDelaySearch.Enabled = true;
                timerPersonToVisitDelaySearch.Start();
            }
        }

        /// <summary>
        /// Debounce check on each 50 ms tick. With keys at 0 and 200 ms, the tick at 500 ms sees
        /// exactly 300 ms and waits, and the tick at 550 ms sees 350 ms and searches. The timer is
        /// stopped on the UI thread first, so one burst of typing gives one search.
        /// </summary>
        void timerPersonToVisitDelaySearch_Elapsed(object sender, ElapsedEventArgs e)
        {
            
            if ((DateTime.Now - _lastKeySearchDownTime).TotalMilliseconds > 300)
            {
                
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // this code is executed at the appropriate thread
                    stopSearchDelayTimer();
                    this.searchFunction();
                }));
            }
        }

        /// <summary>
        /// Called by LyncManager with search results. Updates are marshalled to the UI thread
        /// because the bound collection must change there. The collection the field currently holds
        /// is emptied and refilled in place, so the list refreshes through collection notifications
        /// rather than PropertyChanged.
        /// </summary>
        private void search_resultContacts(SearchResults _searchResults)
        {

            this.Dispatcher.Invoke(new Action(() => {
                _personToVisitContacts.RemoveAll(x => true);

                foreach (var c in _searchResults.Contacts)
                {
                    // Subscribe to contact presence change.
                    thisParent.groupContactSubscription.AddContact(c);
                    var cWrapper = new ContactWrapper(c);
                    cWrapper.SipAddress = cWrapper.SipAddress.Replace("sip:", "");

                    _personToVisitContacts.Add(cWrapper);
                }
            }));   
        }

        /// <summary>
        /// Chooses the directory from the settings. A non-blank query in SFB mode only starts an
        /// asynchronous Lync search whose results come back through search_resultContacts; blank
        /// text shows a copy of the parent's default list. In Teams mode the query filters the
        /// parent's in-memory Graph users, and photos are fetched after the filtered collection is
        /// already bound.
        /// </summary>
        private async void searchFunction(){
            if (ThisParent.Settings.DirectorySourceEnum == DirectorySourceEnum.SFB){
                if (!string.IsNullOrWhiteSpace(this.tbPersonToVisit.Text)){
                    ThisParent._lyncManager.searchContacts(this.tbPersonToVisit.Text.Trim());
                }else{
                    PersonToVisitContacts = new System.Collections.ObjectModel.ObservableCollection<ContactWrapper>(ThisParent.DefaultContacts);
                }
            }else if (ThisParent.Settings.DirectorySourceEnum == DirectorySourceEnum.Teams){
                if (!string.IsNullOrWhiteSpace(this.tbPersonToVisit.Text)){
                    // Multiple directories use the combined multi-company user list, otherwise the
                    // default Graph list; the same list is passed on for fetching photos.
                    if (ThisParent.Settings.IsMultipleDirectories){
                        PersonToVisitContactsGraph = FunctionHelper.searchFromDefaultGraphContacts(this.tbPersonToVisit.Text.Trim(),ThisParent.CombineUsersMultipleCompanyForRegisPage);
                        if(PersonToVisitContactsGraph != null){
                            await FunctionHelper.fetchPhotoFromSearching(PersonToVisitContactsGraph, ThisParent.CombineUsersMultipleCompanyForRegisPage);
                        }
                    }else{
                        PersonToVisitContactsGraph = FunctionHelper.searchFromDefaultGraphContacts(this.tbPersonToVisit.Text.Trim(),ThisParent.DefaultGraphContacts);
                        if(PersonToVisitContactsGraph != null){
                            await FunctionHelper.fetchPhotoFromSearching(PersonToVisitContactsGraph, ThisParent.DefaultGraphContacts);
                        }
                    }
                    
                }else{
                    if (ThisParent.Settings.IsMultipleDirectories){
                        PersonToVisitContactsGraph = new System.Collections.ObjectModel.ObservableCollection<GraphUser>(ThisParent.CombineUsersMultipleCompanyForRegisPage);
                    }else{
                        PersonToVisitContactsGraph = new System.Collections.ObjectModel.ObservableCollection<GraphUser>(ThisParent.DefaultGraphContacts);
                    }
                }
            }
        }

        private void OtherTb_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key in the other fields counts as activity for the idle timer.
            _lastKeyEnterInAllTextboxTime = DateTime.Now;
        }

        private void TbFirstName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Points the parent's ControlToInjectInto at this box, records activity and closes the
            // contact list; the other field focus handlers below do the same for their own boxes.
            this.ThisParent.ControlToInjectInto = this.tbFirstName;
            _lastKeyEnterInAllTextboxTime = DateTime.Now;
            this.PersonToVisitContactsVisibility = Visibility.Hidden;
        }

        private void TbFirstName_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void TbLastName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ThisParent.ControlToInjectInto = this.tbLastName;
            _lastKeyEnterInAllTextboxTime = DateTime.Now;
            this.PersonToVisitContactsVisibility = Visibility.Hidden;
        }

        private void TbLastName_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void TbEmail_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ThisParent.ControlToInjectInto = this.tbEmail;
            _lastKeyEnterInAllTextboxTime = DateTime.Now;
            this.PersonToVisitContactsVisibility = Visibility.Hidden;
        }

        private void TbEmail_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void TbCompanyName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ThisParent.ControlToInjectInto = this.tbCompanyName;
            _lastKeyEnterInAllTextboxTime = DateTime.Now;
            this.PersonToVisitContactsVisibility = Visibility.Hidden;
        }

        private void TbCompanyName_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void TbLicensePlate_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ThisParent.ControlToInjectInto = this.tbLicensePlate;
            _lastKeyEnterInAllTextboxTime = DateTime.Now;
            this.PersonToVisitContactsVisibility = Visibility.Hidden;
        }

        private void TbLicensePlate_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Focusing the search box starts the delay, so a search for the current text, often empty
        /// and so showing the default list, runs about 300 ms later without any typing.
        /// </summary>
        private void TbPersonToVisit_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ThisParent.ControlToInjectInto = this.tbPersonToVisit;
            _lastKeySearchDownTime = DateTime.Now;
            _lastKeyEnterInAllTextboxTime = DateTime.Now;
            startSearchDelayTimer();
        }

        /// <summary>
        /// Each key resets the quiet period and ensures the debounce timer is running.
        /// </summary>
        private void TbPersonToVisit_KeyUp(object sender, KeyEventArgs e)
        {
            _lastKeySearchDownTime = DateTime.Now;
            _lastKeyEnterInAllTextboxTime = DateTime.Now;
            startSearchDelayTimer();
        }

        /// <summary>
        /// Leaving the box stops the timer, so a search still waiting for its quiet period is
        /// dropped.
        /// </summary>
        private void TbPersonToVisit_LostFocus(object sender, RoutedEventArgs e)
        {
            stopSearchDelayTimer();
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marks touch boundary feedback as handled so reaching the scroll limit does not move
            // the window.
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the contact list. Opening it clears the search text and focuses the box after
        /// layout, and the focus handler then starts the delayed search that fills the list.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            
            if(this.PersonToVisitContactsVisibility == Visibility.Visible){
                this.PersonToVisitContactsVisibility = Visibility.Hidden;
            }else{
                this.PersonToVisitContactsVisibility = Visibility.Visible;
                this.tbPersonToVisit.Text = "";
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)delegate (){
                    this.tbPersonToVisit.Focus();
                });
            }
            
        }
    }
}
