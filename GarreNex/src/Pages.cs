/*
 * Holds one lazily created instance of each page control and hands it out through static
 * properties. The switching properties also record the target in Switcher.currentScreen and,
 * except MainPage, stop the intro video on the main window, creating that window first if needed
 * so the stop call has a target. The NotSwitch properties return the same cached instances without
 * touching screen state or the video. Because instances are cached, a page keeps its state between
 * visits.
 */
using System.Windows.Controls;

namespace GarreNex
{
    public static class Pages
    {
        /// <summary>
        /// Each cached control is created on first request and reused afterwards; the switching and
        /// NotSwitch getters for a page share the same field.
        /// </summary>
        private static MainWindow _main;
        private static ContactDirectory _contact;
        private static Receptionist _reception;
        private static Registration _regis;
        private static Checkout _checkout;

        public static UserControl MainPage //store & handle our MainWindow UserControl
        {
            get
            {
                // Reading this property is itself a state change: currentScreen becomes
                // MainWindow, which lets the VideoFrame MediaEnded handler loop the intro video.
                // Unlike the other switching getters it does not stop the video.
                Switcher.currentScreen = ControlScreen.MainWindow;
                if (_main == null)
                {
                    _main = new MainWindow();
                }

                return _main;
            }
        }

        public static UserControl ContactDirPage // store & handle ContactDirectory UserControl
        {
            get
            {
                Switcher.currentScreen = ControlScreen.ContactDirectory;
                if (_contact == null)
                {
                    _contact = new ContactDirectory();
                }
                // The main window is built here if no earlier getter created it, because the next
                // statement reaches into its VidFrame and would throw a NullReferenceException on
                // a null _main.
                if (_main == null)
                {
                    _main = new MainWindow();
                }
                //stop video
                _main.VidFrame.videoIntroControl.Stop();


                return _contact;
            }
        }
        /// <summary>
        /// Returns the cached page without setting currentScreen or stopping the video, for callers
        /// that need the instance without navigating to it.
        /// </summary>
        public static UserControl GetContactDirPageNotSwitch // store & handle ContactDirectory UserControl, but not switch it
        {
            get
            {

                if (_contact == null)
                {
                    _contact = new ContactDirectory();
                }
                return _contact;
            }
        }
        public static UserControl GetRegisterPageNotSwitch // store & handle Register UserControl, but not switch it
        {
            get
            {

                if (_regis == null)
                {
                    _regis = new Registration();
                }
                return _regis;
            }
        }
        public static UserControl GetMainWindowPageNotSwitch // store & handle MainWindow UserControl, but not switch it
        {
            get
            {

                if (_main == null)
                {
                    _main = new MainWindow();
                }
                return _main;
            }
        }
        public static UserControl GetReceptionPageNotSwitch // store & handle Receptionist UserControl, but not switch it
        {
            get
            {

                if (_reception == null)
                {
                    _reception = new Receptionist();
                }
                return _reception;
            }
        }
        public static UserControl GetCheckoutPageNotSwitch // store & handle Checkout UserControl, but not switch it
        {
            get
            {

                if (_checkout == null)
                {
                    _checkout = new Checkout();
                }
                return _checkout;
            }
        }
        public static UserControl ReceptionPage  // store & handle Receptionist UserControl
        {
            get
            {
                // Once currentScreen is no longer MainWindow, the VideoFrame MediaEnded handler
                // stops restarting the intro video, and the Stop call below halts the current
                // playback.
                Switcher.currentScreen = ControlScreen.Receptionist;
                if (_reception == null)
                {
                    _reception = new Receptionist();
                }
                if (_main == null)
                {
                    _main = new MainWindow();
                }
                //stop video
                _main.VidFrame.videoIntroControl.Stop();
                return _reception;
            }
        }

        public static UserControl RegisterPage  // store & handle Registration UserControl
        {
            get
            {
                Switcher.currentScreen = ControlScreen.Registration;
                if (_regis == null)
                {
                    _regis = new Registration();
                }
                if (_main == null)
                {
                    _main = new MainWindow();
                }
                //stop video
                _main.VidFrame.videoIntroControl.Stop();
                return _regis;
            }
        }

        public static UserControl CheckoutPage  // store & handle Checkout UserControl
        {
            get
            {
                // Same sequence as the other switching getters: record the screen, build the page
                // and main window on demand, then stop the video.
                Switcher.currentScreen = ControlScreen.Checkout;
                if (_checkout == null)
                {
                    _checkout = new Checkout();
                }
                if (_main == null)
                {
                    _main = new MainWindow();
                }
                //stop video
                _main.VidFrame.videoIntroControl.Stop();
                return _checkout;
            }
        }

    }
}
