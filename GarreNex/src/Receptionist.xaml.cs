/*
 * Shows the receptionist screen, bound to itself, with a welcome banner read from the shared
 * parent's settings. A construction failure is logged and shown in a message box, but unlike
 * MainWindow the process keeps running. When the video call ends the control switches back to the
 * main page; the end of the intro video does nothing.
 */
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model;
using System.Diagnostics;

using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Security.RightsManagement;
using System.Configuration;
using System.Windows.Threading;

using System.Windows.Forms;

using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;

namespace GarreNex
{
    /// <summary>
    /// Interaction logic for Receptionist.xaml
    /// </summary>
    public partial class Receptionist : System.Windows.Controls.UserControl, INotifyPropertyChanged, ISwitchable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Taken from Switcher.pageSwitcher in the constructor and exposed read-only as ThisParent.
        /// </summary>
        private ParentWindow parent;
        public ParentWindow ThisParent
        {
            get { return parent; }
        }

        private string _welcomeBanner;
        public string WelcomeBanner
        {
            get
            {
                return _welcomeBanner;
            }
            set
            {
                _welcomeBanner = value;
                OnPropertyChanged("WelcomeBanner");
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public Receptionist()
        {
            try
            {


                parent = Switcher.pageSwitcher;

                InitializeComponent();

                this.DataContext = this;

                // The banner is read through parent, so a null pageSwitcher or Settings throws
                // here and lands in the catch below.
                WelcomeBanner = parent.Settings.WelcomeBanner;
            }
            catch (Exception ex)
            {
                // The format string has no placeholders, so Format returns the text unchanged.
                string temp = string.Format("Could not call Receptionist.\r\n"
                    );

                LoggingManager.log.Error(temp + "\t--- " + ex.Message);
                System.Windows.MessageBox.Show(temp + "See log file for more information",
                                                ConfigurationManager.AppSettings["appName"],
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error);
            }

        }

        private void VidFrame_IntroVideoEnded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns to the main page whenever the call ends.
        /// </summary>
        private void VidFrame_VideoCallEnded()
        {
            Switcher.Switch(Pages.MainPage);
        }
        /// <summary>
        /// ISwitchable member; the passed state is ignored.
        /// </summary>
        public void UtilizeState(object state)
        {
        }
    }
}
