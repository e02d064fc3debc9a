// Stand-in for the Skype for Business client SDK's audio and video (Microsoft.Lync.Model.Conversation.AudioVideo),
// part of the plain simulation in LyncClient.cs. It renders nothing: its video windows only keep
// the owner and style they are given.
using System;

namespace Microsoft.Lync.Model.Conversation.AudioVideo
{
    public enum ChannelState
    {
        None,
        Connecting,
        Send,
        Receive,
        SendReceive,
        Inactive,
        TransferInit
    }

    public enum ChannelAction
    {
        Start
    }

    public class ChannelStateChangedEventArgs : EventArgs
    {
        internal ChannelStateChangedEventArgs(ChannelState oldState, ChannelState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ChannelState OldState { get; private set; }
        public ChannelState NewState { get; private set; }
    }

    public class VideoWindow
    {
        public int WindowStyle { get; set; }
        public int Owner { get; set; }
        public int Visible { get; set; }

        /// <summary>
        /// The body is empty in this stub, so the video window neither moves nor resizes, whereas
        /// the SDK's SetWindowPosition places the video window at the given bounds.
        /// </summary>
        public void SetWindowPosition(int left, int top, int width, int height)
        {
        }
    }

    public class AVModality : Modality
    {
        internal AVModality(LyncClient client, Conversation conversation) : base(client, conversation)
        {
            VideoChannel = new VideoChannel(client, this);
        }

        public VideoChannel VideoChannel { get; private set; }

        public void EndConnect(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }

        public void EndHold(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }

        public void EndRetrieve(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }

        public void EndForward(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }
    }

    public class VideoChannel
    {
        private readonly LyncClient client;
        private readonly AVModality modality;
        private ChannelState state = ChannelState.None;

        internal VideoChannel(LyncClient client, AVModality modality)
        {
            this.client = client;
            this.modality = modality;
        }

        public event EventHandler<ChannelStateChangedEventArgs> StateChanged;

        /// <summary>
        /// The windows exist while video flows.
        /// </summary>
        public VideoWindow CaptureVideoWindow { get; private set; }
        public VideoWindow RenderVideoWindow { get; private set; }

        internal void SetState(ChannelState newState)
        {
            var oldState = state;
            state = newState;
            bool flowing = newState == ChannelState.Send || newState == ChannelState.Receive || newState == ChannelState.SendReceive;
            CaptureVideoWindow = flowing ? CaptureVideoWindow ?? new VideoWindow() : null;
            RenderVideoWindow = flowing ? RenderVideoWindow ?? new VideoWindow() : null;
            StateChanged?.Invoke(this, new ChannelStateChangedEventArgs(oldState, newState));
        }

        /// <summary>
        /// This stub ignores the action and lets only the channel state decide, so Start counts as
        /// possible while the channel is None or Inactive; the SDK answers for the action given.
        /// </summary>
        public bool CanInvoke(ChannelAction action)
        {
            return state == ChannelState.None || state == ChannelState.Inactive;
        }

        /// <summary>
        /// Calls the other participants: the call rings until one answers, hangs up or it is ended.
        /// </summary>
        public IAsyncResult BeginStart(AsyncCallback callback, object asyncState)
        {
            return client.Begin(() =>
            {
                if (!CanInvoke(ChannelAction.Start))
                {
                    throw new LyncClientException("The video is already started");
                }
                // The server takes a moment to set the call up before it rings.
                System.Threading.Thread.Sleep(LyncClient.SetupDelayMilliseconds);
                modality.SetState(ModalityState.Connecting);
                SetState(ChannelState.Connecting);
                return null;
            }, callback, asyncState);
        }

        public void EndStart(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }

        public void EndStop(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }
    }
}
