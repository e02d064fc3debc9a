/*
 * Shows a searchable list of people and calls the one picked. With the Skype for Business source,
 * searches go to the LyncManager and its results come back through its events into Contacts; with
 * Teams, GraphContacts is filtered locally from the Graph users the parent window loaded. The list
 * starts from the chosen company's people, or the window's defaults when none is chosen. Two
 * timers run on pool threads: one waits for typing to pause, the other returns the kiosk to the
 * main page after two idle minutes. Switcher.currentScreen decides whether late search results are
 * still shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarreNex.Data.Model;
using GarreNex.Utilities;
using Microsoft.Lync.Model;

namespace GarreNex
{
    /// <summary>
    /// The directory of the chosen company, or the default contacts: search, pick and call.
    /// </summary>
    public partial class ContactDirectory : UserControl, INotifyPropertyChanged
    {
        private ParentWindow thisParent;
        private Timer timerSearchDelay;
        private Timer timerSearchNoInput;
        private DateTime _lastKeySearchDownTime;
        private DateTime _lastInputTime;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ParentWindow ThisParent { get { return thisParent; } }
        public RelayCommand<ContactWrapper> CallContact { get; private set; }
        public RelayCommand<GraphUser> CallGraphUser { get; private set; }

        private ObservableCollection<ContactWrapper> _contacts = new ObservableCollection<ContactWrapper>();
        public ObservableCollection<ContactWrapper> Contacts
        {
            get { return _contacts; }
            set { _contacts = value; OnPropertyChanged("Contacts"); }
        }

        private ObservableCollection<GraphUser> _graphContacts = new ObservableCollection<GraphUser>();
        public ObservableCollection<GraphUser> GraphContacts
        {
            get { return _graphContacts; }
            set { _graphContacts = value; OnPropertyChanged("GraphContacts"); }
        }

        public ContactDirectory()
        {
            // Read first: the LyncManager events subscribed below belong to the parent window,
            // which must exist and be registered before this page is made.
            thisParent = Switcher.pageSwitcher;
            InitializeComponent();
            DataContext = this;
            CallContact = new RelayCommand<ContactWrapper>(c => callContact(c.SipAddress, c.DisplayName));
            // Teams users are called by their user principal name, or by mail when that is empty.
            CallGraphUser = new RelayCommand<GraphUser>(u => callContact(string.IsNullOrEmpty(u.userPrincipalName) ? u.mail : u.userPrincipalName, u.displayName));
            // Both search events end in showResults; Lync contacts are wrapped first.
            thisParent._lyncManager.SearchResultContacts += results => showResults(results.Contacts.Select(c => new ContactWrapper(c)));
            thisParent._lyncManager.SearchResultDefaultContacts += showResults;

            timerSearchDelay = new Timer(50);
            timerSearchDelay.Elapsed += timerSearchDelay_Elapsed;
            // This interval only sets how often idleness is checked; the two-minute limit is in
            // timerSearchNoInput_Elapsed.
            timerSearchNoInput = new Timer(SettingsManager.ConvertSecondsToMillSeconds("15"));
            timerSearchNoInput.Elapsed += timerSearchNoInput_Elapsed;
        }

        private ObservableCollection<ContactWrapper> defaultContacts
        {
            // The chosen company's people, or the window's default contacts when no company is
            // chosen.
            get { return thisParent.CurrentCompanyForMultipleCompaniesLookup?.Contacts ?? thisParent.DefaultContacts; }
        }

        private List<GraphUser> defaultGraphContacts
        {
            get { return thisParent.CurrentCompanyForMultipleCompaniesLookup?.GraphUsers ?? thisParent.DefaultGraphContacts; }
        }

        /// <summary>
        /// Back to the unsearched list of the current company, shown in place of the video frame.
        /// </summary>
        public void initDefaultDir()
        {
            // PurgeSearchScreen lets showResults accept results again.
            Switcher.currentScreen = ControlScreen.PurgeSearchScreen;
            thisParent.ContactCardVisibility = Visibility.Visible;
            thisParent.VideoFrameVisibility = Visibility.Hidden;
            tbSearch.Text = "";
            _lastInputTime = DateTime.Now;
            if (thisParent.Settings.DirectorySourceEnum == DirectorySourceEnum.SFB)
            {
                // A copy, so later searches replace this list and not the defaults; only the list
                // of the configured source is reset.
                Contacts = new ObservableCollection<ContactWrapper>(defaultContacts);
            }
            else
            {
                GraphContacts = new ObservableCollection<GraphUser>(defaultGraphContacts);
            }
        }

        private void showResults(IEnumerable<ContactWrapper> results)
        {
            Dispatcher.Invoke(() =>
            {
                // Results that arrive after a call has moved the screen to Default are dropped, so
                // they cannot replace the list behind the video.
                if (Switcher.currentScreen == ControlScreen.PurgeSearchScreen)
                {
                    Contacts = new ObservableCollection<ContactWrapper>(results);
                }
            });
        }

        private async void searchFunction()
        {
            string key = tbSearch.Text.Trim();
            // An empty or all-space box brings back the unsearched list.
            if (key.Length == 0)
            {
                initDefaultDir();
            }
            else if (thisParent.Settings.DirectorySourceEnum == DirectorySourceEnum.SFB)
            {
                // With a company chosen only its contacts are searched; without one the search
                // goes to the whole Lync directory.
                if (thisParent.CurrentCompanyForMultipleCompaniesLookup != null)
                    thisParent._lyncManager.searchFromDefaultContacts(key, defaultContacts);
                else
                    thisParent._lyncManager.searchContacts(key);
            }
            else
            {
                GraphContacts = FunctionHelper.searchFromDefaultGraphContacts(key, defaultGraphContacts);
                // When no list comes back, no photos are fetched.
                if (GraphContacts != null)
                {
                    await FunctionHelper.fetchPhotoFromSearching(GraphContacts, defaultGraphContacts);
                }
            }
        }

        /// <summary>
        /// Calls the picked person; the list comes back when the call ends or cannot start, or when the page is shown again.
        /// </summary>
        private async void callContact(string sipAddress, string name)
        {
            // Stopped so the idle timer cannot send the kiosk to the main page during the call.
            stopSearchNoInputTimer();
            // The Default screen makes showResults drop late results, and is the screen on which a
            // failed CallHandler restores this list.
            Switcher.currentScreen = ControlScreen.Default;
            thisParent.ContactCardVisibility = Visibility.Hidden;
            thisParent.VideoFrameVisibility = Visibility.Visible;
            thisParent.CurrentVideoFrame = VidFrame;
            // The "sip:" prefix is removed, so "sip:abc" is called as "abc".
            await thisParent.CallHandler(new VideoContact
            {
                Sipaddress = sipAddress.Replace("sip:", ""),
                TextButton = name,
                IsLastIndexInCascadeList = true
            });
        }

        private void tbSearch_KeyUp(object sender, KeyEventArgs e)
        {
            _lastKeySearchDownTime = DateTime.Now;
            _lastInputTime = DateTime.Now;
            // Each key moves the pause start; the 50 ms timer searches on its first tick more than
            // 300 ms after the last key, so keys at 0 and 200 ms search at the first tick after
            // 500 ms.
            timerSearchDelay.Start();
        }

        private void timerSearchDelay_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Searches once typing has paused for 300 ms.
            if ((DateTime.Now - _lastKeySearchDownTime).TotalMilliseconds > 300)
            {
                timerSearchDelay.Stop();
                // Elapsed runs on a pool thread; Dispatcher.Invoke runs the search on the UI
                // thread, which owns tbSearch.
                Dispatcher.Invoke(searchFunction);
            }
        }

        private void timerSearchNoInput_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Two minutes without input return the kiosk to the main page.
            if ((DateTime.Now - _lastInputTime).TotalMilliseconds > 120000)
            {
                stopSearchNoInputTimer();
                // The switch goes through the dispatcher for the same reason.
                Dispatcher.Invoke(() => Switcher.Switch(Pages.MainPage));
            }
        }

        public void startSearchNoInputTimer()
        {
            // Counting idleness from now keeps an old input time from ending the page at once.
            _lastInputTime = DateTime.Now;
            timerSearchNoInput.Start();
        }

        public void stopSearchNoInputTimer()
        {
            timerSearchNoInput.Stop();
        }
    }
}
