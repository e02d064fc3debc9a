/*
 * Reacts to Lync call events for the video frame. When a video channel connects, it embeds the
 * Lync capture and render windows in WinForms panels. When a call completes, it resets the
 * window's call UI and decides which page to show. The constructor subscribes both handlers on the
 * window's _lyncManager and reads a horizontal border setting that sets the left offset and
 * reduces the width of the embedded video. State lives on the shared ParentWindow (ActiveContact
 * flags, visibility properties and the end-of-call handle), and work that touches the UI goes
 * through the application dispatcher when the handler is not on the UI thread.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows.Forms;
using log = log4net;
using MessageBox = System.Windows.MessageBox;
using ListBox = System.Windows.Controls.ListBox;
using TextBox = System.Windows.Controls.TextBox;
using Application = System.Windows.Application;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Media;

namespace GarreNex
{
  public  class VideoFrameViewModel : INotifyPropertyChanged
   {
     public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private ParentWindow _parentWindow;
        public ParentWindow ParentWindow 
        {
            get
            {
                return _parentWindow;
            }

        }

        private double _vidFrameLeft;
        private double _vidFrameTop;
        private double borderHorizon;  //this should be zero because right now we always set the video panel to maximize the window frame
                            //if want to have the border horizon at left and right set the value like 24 or change the video panel size
        private string _in_a_call_gif = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["InAcallGif"];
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

        public VideoFrameViewModel()
        {
            // Taken from Switcher.pageSwitcher, so that window and its _lyncManager must exist
            // before this view model is built.
            _parentWindow = Switcher.pageSwitcher;
            //add events handler to detect various event in call (Call connect, Call Complete)
            //when _lyncManager event occured then this class will do something bound to VideoFrameControl to see what happens in that control depend on the event
            _parentWindow._lyncManager.VideoCallConnected += _lyncManager_VideoCallConnected;
            _parentWindow._lyncManager.CallCompleted += _lyncManager_CallCompleted;
            var borderX = ControlSource.Instance["HorizontalBorder"];
            // TryParse writes 0 to borderHorizon when it fails, so a missing or non-numeric
            // HorizontalBorder setting leaves the border at 0.
            borderHorizon = double.TryParse(borderX, out borderHorizon) ? borderHorizon : 0;
            LoadingGifPath = _in_a_call_gif;
            // Half the border goes on the left so the video sits centred: with a border of 24 the
            // window starts at x = 12 and is 24 narrower than its panel, leaving 12 on each side.
            _vidFrameLeft = borderHorizon == 0 ? 0 : borderHorizon / 2;
            _vidFrameTop = 0;

        }

        
        private void _lyncManager_CallCompleted()
        {
            LoggingManager.log.Info(
                string.Format("*******End Calling - {0}, IsPickedUp = {1}, IsHungUpFromHelloDoor = {2}",
                    _parentWindow.ActiveContact.Sipaddress,
                    _parentWindow.ActiveContact.IsPickedUpCall,
                    _parentWindow.ActiveContact.IsHungupFromHelloDoor));


            // Signals the window's end-of-call handle so code blocked on it can continue.
            _parentWindow.autoResetEventEndedCall.Set();

            // Returns the window to its idle look: function buttons enabled again and the in-call,
            // video and hang-up elements hidden.
            _parentWindow.IsEnableLyncFunctionButton = true;
            _parentWindow.CallInProgressVisibility = Visibility.Hidden;
            _parentWindow.RenderVideoVisibility = Visibility.Hidden;
            _parentWindow.HangupVisibility = Visibility.Collapsed;
            
            // On the receptionist screen the app goes back to MainPage only when the cascade
            // should end, meaning the call was picked up, it was the last contact in the list, or
            // it was hung up from HelloDoor. Otherwise the reception page stays, so the cascade
            // loop in SelectionButtonViewModel can place the next call.
            if (Switcher.currentScreen == ControlScreen.Receptionist)
            {
                if (_parentWindow.ActiveContact.IsPickedUpCall == true ||
                    _parentWindow.ActiveContact.IsLastIndexInCascadeList == true ||
                    _parentWindow.ActiveContact.IsHungupFromHelloDoor == true)
                {
                    if (Application.Current.Dispatcher.CheckAccess()) // if the current thread is the UI thread Invoke will crash
                    {
                        Switcher.Switch(Pages.MainPage);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            Switcher.Switch(Pages.MainPage);
                        });
                    }
                }
                
            }

            else if (Switcher.currentScreen == ControlScreen.Default)
            {

                // On the default screen the contact card is shown again and the video frame
                // hidden. The directory page is fetched without switching to it, reset to its
                // default listing, and its no-input search timer restarted. The null-conditional
                // calls skip both steps when that page is null.
                if (Application.Current.Dispatcher.CheckAccess()) // if the current thread is the UI thread Invoke will crash
                {
                    _parentWindow.ContactCardVisibility = Visibility.Visible;
                    _parentWindow.VideoFrameVisibility = Visibility.Hidden;
                    ContactDirectory contactDirectoryPage = (ContactDirectory)Pages.GetContactDirPageNotSwitch;
                    contactDirectoryPage?.initDefaultDir();

                    contactDirectoryPage?.startSearchNoInputTimer();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() => {
                        _parentWindow.ContactCardVisibility = Visibility.Visible;
                        _parentWindow.VideoFrameVisibility = Visibility.Hidden;
                        ContactDirectory contactDirectoryPage = (ContactDirectory)Pages.GetContactDirPageNotSwitch;
                        contactDirectoryPage?.initDefaultDir();

                        contactDirectoryPage?.startSearchNoInputTimer();
                    });

                }

            }            

        }

        private void _lyncManager_VideoCallConnected(object sender, ChannelStateChangedEventArgs e)
        {
            // Every channel state change marks the active contact as picked up, before the state
            // is checked; only Receive, SendReceive or Inactive go on to embed the video windows.
            this.ParentWindow.ActiveContact.IsPickedUpCall = true;
            if (e.NewState == ChannelState.Receive ||
            e.NewState == ChannelState.SendReceive ||
            e.NewState == ChannelState.Inactive)
            {
                _parentWindow.CallInProgressVisibility = Visibility.Hidden;

                if (Application.Current.Dispatcher.CheckAccess()) // if the current thread is the UI thread Invoke will crash
                {
                    UpdateFormControl(
                    UIDelegateAction.UpdateVideoControl, 
                    _parentWindow.CurrentVideoFrame.videoPanel, 
                    _parentWindow.CurrentVideoFrame.videoPanelCapture, 
                    (VideoChannel)sender);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() => {
                        UpdateFormControl(
                    UIDelegateAction.UpdateVideoControl,
                    _parentWindow.CurrentVideoFrame.videoPanel,
                    _parentWindow.CurrentVideoFrame.videoPanelCapture,
                    (VideoChannel)sender);
                    });
                }

                

            }
        }
        /// <summary>
        /// Moves the Lync video windows into the WinForms panels. The capture window is shown only
        /// when ShowGarreNexVideo is set; the render window is shown whenever it exists.
        /// </summary>
        private void UpdateFormControl(UIDelegateAction action, Panel vidPanel, Panel vidPanelCapture, object updateValue)
        {
            if (action == UIDelegateAction.ShowPreRecordedVideo)
            {

            }
            else if (action == UIDelegateAction.UpdateVideoControl)
            {
                // The update value must be a VideoChannel; the cast throws otherwise.
                Microsoft.Lync.Model.Conversation.AudioVideo.VideoChannel videoChannel = (VideoChannel)updateValue;
                    _parentWindow.RenderVideoVisibility = Visibility.Visible;
                    if (videoChannel.CaptureVideoWindow != null && this.ParentWindow.Settings.ShowGarreNexVideo)
                    {
                        // The style is changed as a long: bits in the 0x80C40000 mask are cleared
                        // and the 0x46000000 bits set, and the result is written back as an int
                        // below.
                        long WindowStyle = videoChannel.CaptureVideoWindow.WindowStyle;
                        WindowStyle &= ~0x80C40000L;
                        WindowStyle |= 0x46000000L;
                        // Owner takes the panel's window handle as a 32-bit integer, which places
                        // the Lync window inside the WinForms panel.
                        videoChannel.CaptureVideoWindow.Owner = vidPanelCapture.Handle.ToInt32();
                        // Coordinates are relative to the panel: x is the half-border offset, y is
                        // 0, width is the panel width less the whole border and height is the full
                        // panel height.
                        videoChannel.CaptureVideoWindow.SetWindowPosition(
                            (int) _vidFrameLeft, 
                            (int) _vidFrameTop,
                            (int) (vidPanelCapture.Width - borderHorizon),
                            vidPanelCapture.Height);

                        videoChannel.CaptureVideoWindow.WindowStyle = (int)WindowStyle;
                        // -1 is the COM value for true, so the window is made visible.
                        videoChannel.CaptureVideoWindow.Visible = -1;
                    }

                    // The render window has no settings check; whenever the channel provides one,
                    // it gets the same style change and layout as the capture window, but inside
                    // vidPanel.
                    if (videoChannel.RenderVideoWindow != null)
                    {
                        long WindowStyle = videoChannel.RenderVideoWindow.WindowStyle;
                        WindowStyle &= ~0x80C40000L;
                        WindowStyle |= 0x46000000L;
                        videoChannel.RenderVideoWindow.Owner = vidPanel.Handle.ToInt32();
                        
                        videoChannel.RenderVideoWindow.SetWindowPosition(
                                (int) _vidFrameLeft,
                            (int) _vidFrameTop,
                            (int) (vidPanel.Width - borderHorizon),
                            vidPanel.Height
                            );

                        videoChannel.RenderVideoWindow.WindowStyle = (int)WindowStyle;
                        videoChannel.RenderVideoWindow.Visible = -1;
                    }
            }

        }
    }
}
