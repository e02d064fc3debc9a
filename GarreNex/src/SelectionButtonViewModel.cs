/*
 * Backs the selection-button page. It exposes commands that switch to the contact directory,
 * register, checkout or reception pages, along with a shared language menu and a bindable button
 * height. The constructor builds the commands and takes the window from Switcher.pageSwitcher, so
 * that window must exist before the view model is created. The reception command switches pages
 * and then places a cascade of calls one after another. It awaits each call through the window's
 * CallHandler and reads the window's ActiveContact to decide whether to go on.
 */
using Microsoft.Identity.Client;
using Microsoft.Lync.Model;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace GarreNex
{
    public class SelectionButtonViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Taken from Switcher.pageSwitcher once, in the constructor.
        /// </summary>
        private ParentWindow _parentWindow;

        /// <summary>
        /// Default button height until a binding or caller sets BtnHeight.
        /// </summary>
        private double _btnHeight = 60.0;


        /// <summary>
        /// A single menu instance shared across pages; HostLanguageMenu moves this same object
        /// instead of creating new ones.
        /// </summary>
        private LanguageMenu _langMenuControl = new LanguageMenu();

        public NoParamCommand GoToContactPageCommand { get; private set; }
        public NoParamCommand GoToRegisterCommand { get; private set; }
        public NoParamCommand GoToCheckoutCommand { get; private set; }
        public RelayCommand<ButtonVideoContactWrapper> GoToReceptionPageCommand { get; private set; }

        public ParentWindow Parentwindow
        {
            get
            {
                return _parentWindow;
            }
        }

        public LanguageMenu LangMenuControl
        {
            get { return _langMenuControl; }
            set
            {
                _langMenuControl = value;
                OnPropertyChanged("LangMenuControl");
            }
        }

        /// <summary>
        /// The one language menu moves into the menu grid of the page being shown.
        /// </summary>
        public void HostLanguageMenu(System.Windows.Controls.Panel host)
        {
            (LangMenuControl.Parent as System.Windows.Controls.Panel)?.Children.Remove(LangMenuControl);
            // A WPF element can have only one parent, so it is detached from its previous panel
            // first; adding it while still attached elsewhere throws.
            host.Children.Add(LangMenuControl);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public double BtnHeight
        {
            get { return _btnHeight; }
            set { _btnHeight = value; OnPropertyChanged("BtnHeight"); }
        }

        public SelectionButtonViewModel()
        {
            GoToContactPageCommand = new NoParamCommand(GoToContactPage);
            GoToReceptionPageCommand = new RelayCommand<ButtonVideoContactWrapper>(GoToReceptionPage);
            _parentWindow = Switcher.pageSwitcher;
            GoToRegisterCommand = new NoParamCommand(GoToRegisterPage);
            GoToCheckoutCommand = new NoParamCommand(GoToCheckout);
        }

        private void GoToCheckout()
        {
            Switcher.Switch(Pages.CheckoutPage);
        }


        private void GoToRegisterPage()
        {
            Switcher.Switch(Pages.RegisterPage);
        }

        /// <summary>
        /// Index 0 is always called; each later index is called only if the previous call was
        /// neither picked up nor hung up from HelloDoor, as read from the window's ActiveContact.
        /// Example with three contacts: the first is not picked up, so the second is called; the
        /// second is picked up, so at i = 2 the else branch logs a stop at index [1] of 2 and
        /// breaks. An empty list only switches the page. Being async void, it returns no Task to
        /// the command.
        /// </summary>
        private async void GoToReceptionPage(ButtonVideoContactWrapper ButtonContact)
        {
            Switcher.Switch(Pages.ReceptionPage);

            for (int i = 0;(i < ButtonContact.CascadeVideoContacts.Count());i++)
            {
                if (i == 0)
                {
                    LoggingManager.log.Info("------------------------------------------------------------");
                    LoggingManager.log.Info("Start calling the contact list of button label = " + ButtonContact.CascadeVideoContacts[0].TextButton);
                }
                

                if (i == 0
                    || (Parentwindow.ActiveContact.IsPickedUpCall == false
                    && Parentwindow.ActiveContact.IsHungupFromHelloDoor == false)
                    )
                {
                    LoggingManager.log.Info(string.Format("***Start call {0} which is in index [{1}]/{2}",
                        ButtonContact.CascadeVideoContacts[i].Sipaddress,
                        i,
                        ButtonContact.CascadeVideoContacts.Count() - 1));

                    // Awaiting keeps the calls strictly sequential, so the ActiveContact flags
                    // tested on the next pass are read only after this call's CallHandler has
                    // finished.
                    await Parentwindow.CallHandler(ButtonContact.CascadeVideoContacts[i]);

                    LoggingManager.log.Info("***End call " + ButtonContact.CascadeVideoContacts[i].Sipaddress); 

                    // Only the last index logs completion; a cascade stopped early logs through
                    // the else branch instead.
                    if (i == ButtonContact.CascadeVideoContacts.Count() - 1)
                    {
                        LoggingManager.log.Info("Complete the contact list of button label = " + ButtonContact.CascadeVideoContacts[0].TextButton +
                                                "\n------------------------------------------------------------");
                    }
                }
                else
                {
                    // i-1 is the index of the call whose outcome stopped the cascade.
                    LoggingManager.log.Info(string.Format("Stop calling the list at index [{0}] of {1} because the previous call was picked up or hung up from HelloDoor Application side.",
                        i-1,
                        ButtonContact.CascadeVideoContacts.Count() - 1));
                    LoggingManager.log.Info("Incomplete the contact list of button label = " + ButtonContact.CascadeVideoContacts[0].TextButton +
                                                "\n------------------------------------------------------------");
                    
                    break;
                }
            }
        }

        private void GoToContactPage()
        {
            Switcher.Switch(Pages.ContactDirPage);
        }
    }
}
