/*
 * Presents a MahApps Metro dialog for a lost network connection that binds to itself, showing a
 * message and an animated image path. The constructor prefers a caller-supplied message over the
 * built-in default text. It points the image at a configured file under the application's base
 * directory.
 */
using MahApps.Metro.Controls.Dialogs;
using System;

using System.ComponentModel;

using System.Configuration;
using System.Linq.Expressions;
using System.Net.Http;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;

namespace GarreNex
{
    public partial class NoInternetDialog : BaseMetroDialog, INotifyPropertyChanged
    {

        private string _loadingGifPath;
        public string LoadingGifPath
        {
            get
            {
                return _loadingGifPath;
            }
            set
            {
                _loadingGifPath = value;
                OnPropertyChanged("LoadingGifPath");
            }
        }


        /// <summary>
        /// INotifyPropertyChanged event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reaises PropertyChanged event
        /// This method is called by the Set accessor of each property
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        private string _noInternetText;
        public string NoInternetText
        {
            get
            {
                return _noInternetText;
            }
            set
            {
                _noInternetText = value;
                OnPropertyChanged("NoInternetText");
            }
        }


        /// <summary>
        /// Loading is numbered 1, so Error is 2.
        /// </summary>
        public enum IconEnum { Loading = 1, Error }

        /// <summary>
        /// Plain concatenation inserts no separator, so the InAcallGif setting must be a path
        /// relative to the base directory; a missing key adds nothing, leaving just the base
        /// directory.
        /// </summary>
        private string _in_a_call_gif = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["InAcallGif"];

        /// <summary>
        /// The constructor does not set this, so it starts false.
        /// </summary>
        private bool _isErrorIcon;
        public bool IsErrorIcon
        {
            get
            {
                return _isErrorIcon;
            }
            set
            {
                _isErrorIcon = value;
                OnPropertyChanged("IsErrorIcon");
            }
        }

        public string NoInternetTextDefault = "Temporary unavailable.Network connection lost.";

        public NoInternetDialog(string NoInternetTextFromFile)
        {
            InitializeComponent();
            this.DataContext = this;
            // Only null falls back to the default text; an empty string is kept and shows a blank
            // message.
            if (NoInternetTextFromFile != null) NoInternetTextDefault = NoInternetTextFromFile;
            NoInternetText = NoInternetTextDefault;
            LoadingGifPath = _in_a_call_gif;
        }
    }
}
