using System;
using System.Windows;
using System.Windows.Controls;
using GarreNex.Data;

namespace GarreNex
{
    /// <summary>
    /// Interaction logic for VideoFrame.xaml
    /// </summary>
    public partial class VideoFrame : UserControl
    {
        public delegate void IntroVideoEndedEventHandler(object sender, RoutedEventArgs e);
        public delegate void HangupEventHandler(object sender, RoutedEventArgs e);

        //Declare event with name IntroVideoEnded so Parent can subscribe
        public event IntroVideoEndedEventHandler IntroVideoEnded;
        // Event to hang
        public event HangupEventHandler HangupCallEvent;



        /// <summary>
        /// The shared VideoFrameVM becomes the data context of every VideoFrame.
        /// </summary>
        public VideoFrame()
        {
            InitializeComponent();
            DataContext = SubMenuViewModelContext.VideoFrameVM;

        }

        private void videoIntroControl_MediaEnded(object sender, RoutedEventArgs e)
        {
            IntroVideoEnded?.Invoke(this, e);


            // Replay the intro video while the main screen is shown
            if (Switcher.currentScreen == ControlScreen.MainWindow)
            {
                // Seeking to 1 ms rather than zero restarts the loop; the manual LoadedBehavior
                // means Play must be called explicitly.
                videoIntroControl.Position = TimeSpan.FromMilliseconds(1);
                videoIntroControl.Play(); // ...play!
            }
        }

        /// <summary>
        /// Forwards the hang-up click to whoever subscribed; with no subscriber the click does
        /// nothing.
        /// </summary>
        private void Hangup(object sender, RoutedEventArgs e)
        {
               
            if (HangupCallEvent != null)
            {
                HangupCallEvent(sender, e);

            }

        }
    }
}
