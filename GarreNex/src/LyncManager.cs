/*
 * Wraps one Skype for Business client from the Lync SDK to sign in with stored credentials, place
 * a video call or an IM-only conversation to a single contact, and turn client, conversation,
 * modality and channel callbacks into this class's events. An outgoing request records the target
 * address and adds a conversation. The ConversationAdded handler then either adds that contact as
 * a participant or, for an inbound notified conversation that cannot take participants, adopts it
 * as the call-queue conversation. While CallQueueConversation is set, IMs go to it and its
 * modality handler ends the call. Each video call is bounded by a repeating timer, and
 * stopCallTimer is the one place that raises CallCompleted. IMs received during a call are matched
 * against the relays' open commands, and a match reports that relay's web service URL.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Timers;
using log4net; // log4net
using Microsoft.Lync.Model; // Import Microsoft Skype for Business SDK 2015
using Microsoft.Lync.Model.Conversation; // Import Microsoft Skype for Business SDK 2015
using Microsoft.Lync.Model.Conversation.AudioVideo; // Import Microsoft Skype for Business SDK 2015
using Microsoft.Lync.Model.Group;


namespace GarreNex
{
    public class LyncManager
    {
        /// <summary>
        /// The single SDK client, fetched once in the constructor; every client-level handler in
        /// this class is attached to it there.
        /// </summary>
        private LyncClient _LyncClient;
        /// <summary>
        /// Kept so that the StateChanged handler can call IsLoggedIn again with the same
        /// credentials once initialization has finished.
        /// </summary>
        private string userName, windowsUserName, password;       
        /// <summary>
        /// Static, so it is shared by every LyncManager instance; it counts SignInDelayed events
        /// and is reset to zero each time it reaches a multiple of two.
        /// </summary>
        private static int count_retry_login = 0;
        public bool ActiveCall = false;
        /// <summary>
        /// Set to true only in the BeginInitialize callback; ShutClientDown shuts the client down
        /// only when this is true.
        /// </summary>
        private bool _thisProcessInitializedLync = false;
        /// <summary>
        /// Created on the first startCallTimer call and reused afterwards. Its Enabled flag doubles
        /// as the "call still running" marker that stopCallTimer checks.
        /// </summary>
        private Timer callTimer;
        /// <summary>
        /// Holds the most recently started video channel and is overwritten by each direct or
        /// call-queue connection.
        /// </summary>
        private VideoChannel _VideoChannel;
        /// <summary>
        /// Set by StartVideoCall. startCallTimer and stopCallTimer both dereference it, so a video
        /// call must have been started before either runs.
        /// </summary>
        private VideoContact activeContact;
        /// <summary>
        /// The outgoing conversation created by StartVideoCall or StartIMConversation, replaced on
        /// each new request.
        /// </summary>
        private Conversation ActiveConversation;
        private List<OpenRelay> OpenRelays;
        /// <summary>
        /// Set only by ConversationAdded for a call-queue conversation and cleared at the start of
        /// each new call or IM. While it is non-null, IM sending and receiving and call completion
        /// use it instead of ActiveConversation.
        /// </summary>
        private Conversation CallQueueConversation;
        /// <summary>
        /// When true, a newly added remote participant is sent msgToSendFromRegistration and no
        /// video is started.
        /// </summary>
        private bool sendIMOnly = false;
        /// <summary>
        /// Makes sure the announce text is sent once per video call; StartVideoCall resets it.
        /// </summary>
        private bool isSentTextToStaff = false;


        public Conversation LyncActiveConversation
        {
            get { return ActiveConversation; }
        }

        /// <summary>
        /// The string argument carries the web service URL of the relay whose open command matched
        /// the received IM.
        /// </summary>
        public delegate void LyncEventHandler(object sender, EventArgs e, string webserviceURL);
        public event LyncEventHandler IMReceived;

        /// <summary>
        /// The bool is true for a successful sign-in, with one exception: the
        /// calendar-authentication credential request also passes true.
        /// </summary>
        public delegate void SignInEventHandler(bool arg, LyncConnectEventArgs e);
        public event SignInEventHandler SignInCompleted;

        public delegate void LostNetworkEventHandler(LyncConnectEventArgs e);
        public event LostNetworkEventHandler LostNetworkConnection;

        /// <summary>
        /// Raised only from stopCallTimer and invoked there without a null check, so a handler
        /// should be attached before any call is started.
        /// </summary>
        public delegate void CallCompletedEventHandler();
        public event CallCompletedEventHandler CallCompleted;

        public delegate void VideoCallConnectedEventHandler(object sender, ChannelStateChangedEventArgs e);
        public event VideoCallConnectedEventHandler VideoCallConnected;

        public delegate void ParticipantAddedEventHandler();
        public event ParticipantAddedEventHandler ParticipantAdded;

        /// <summary>
        /// Raised when the direct call's audio/video modality first leaves Disconnected for
        /// Notified or Connecting.
        /// </summary>
        public delegate void CanClickHangupHandler();
        public event CanClickHangupHandler CanClickHangup;


        /// <summary>
        /// Like the other Raise helpers, this does nothing when no handler is attached.
        /// </summary>
        protected virtual void RaiseIMReceived(string url, EventArgs e)
        {
            if (IMReceived != null)
            {
                IMReceived(this, e, url);
            }
        }

        protected virtual void RaiseSignInCompleted(bool arg,LyncConnectEventArgs e)
        {
            if(SignInCompleted != null)
            {
                SignInCompleted.Invoke(arg, e);
            }
        }

        protected virtual void RaiseLostNetworkConnection(LyncConnectEventArgs e)
        {
            if (LostNetworkConnection != null)
            {
                LostNetworkConnection.Invoke(e);
            }
        }
        
        protected virtual void RaiseVideoCallConnected(object sender, ChannelStateChangedEventArgs e)
        {
            if (VideoCallConnected != null)
            {
                VideoCallConnected.Invoke(sender, e);
            }
        }

        protected virtual void RaiseParticipantAdded()
        {
            if (ParticipantAdded != null)
            {
                ParticipantAdded.Invoke();
            }
        }


        /// <summary>
        /// Read by ConversationAdded when it adds the participant, so it must be set before
        /// AddConversation is called.
        /// </summary>
        private string contactToCall = String.Empty;
        private string msgToSendFromRegistration = String.Empty;
        /// <summary>
        /// Only a default; the constructor always overwrites it with the caller's timeout.
        /// </summary>
        private int CallTimeoutInMilliSeconds = 60000;       
        
        public Conversation LyncCallQueueConversation { get { return CallQueueConversation; } }
        public bool ThisProcessInitializedLync { get { return _thisProcessInitializedLync; } }

        /// <summary>
        /// Handlers are attached here, before any sign-in, so that the state changes triggered by
        /// IsLoggedIn are observed from the start.
        /// </summary>
        public LyncManager(List<OpenRelay> OpenRelays, int callTimeoutInMilliSeconds)
        {
            userName = windowsUserName = password = "";
            this.OpenRelays = OpenRelays;
            CallTimeoutInMilliSeconds = callTimeoutInMilliSeconds;
            _LyncClient = LyncClient.GetClient(false);
            _LyncClient.ConversationManager.ConversationAdded += new System.EventHandler<ConversationManagerEventArgs>(this.ConversationManager_ConversationAdded);
            _LyncClient.StateChanged += new EventHandler<ClientStateChangedEventArgs>(_LyncClient_StateChanged);
            _LyncClient.SignInDelayed += new EventHandler<SignInDelayedEventArgs>(_LyncClient_SignInDelayed);
            _LyncClient.CredentialRequested += new EventHandler<CredentialRequestedEventArgs>(_LyncClient_CredentialRequested);
       }

        /// <summary>
        /// StateChanged is detached first so that the SignedOut transition caused by this sign-out
        /// does not raise a second sign-in failure. ShuttingDown is raised at the end without
        /// waiting for the asynchronous sign-out to finish.
        /// </summary>
        public void ShutClientDown()
        {
            _LyncClient.StateChanged -= new EventHandler<ClientStateChangedEventArgs>(_LyncClient_StateChanged);

            // Sign out and it will also shut down (closed)
            if (_LyncClient.State == ClientState.SignedIn)
            {
                // Shutdown is chained inside the sign-out callback, so it is attempted only after
                // EndSignOut returns, and only for a suppressed-mode client this process
                // initialized.
                _LyncClient.BeginSignOut((ar) =>
                {
                    _LyncClient.EndSignOut(ar);
                    if (_LyncClient.InSuppressedMode) // Shuts down only if this process initialized the client running in suppressed mode.
                    {
                        if (_thisProcessInitializedLync)
                            _LyncClient.BeginShutdown((ar2) => _LyncClient.EndShutdown(ar2), null);
                    }
                }, null);
            }
            // Shuts down only if this process initialized the client running in suppressed mode
            else if ((_LyncClient.State == ClientState.Uninitialized) && (_LyncClient.InSuppressedMode))
            {
                // The client was never initialized, so there is nothing to sign out of; only the
                // ownership check stands between this branch and shutdown.
                if (_thisProcessInitializedLync)
                    _LyncClient.BeginShutdown((ar2) => _LyncClient.EndShutdown(ar2), null);
            }
            // Raised in every client state, including when neither branch above ran.
            RaiseSignInCompleted(false, new LyncConnectEventArgs(true, "GarreNex is closed, Skype For Business is signed out. ", LyncEventCode.ShuttingDown));
        }

        /// <summary>
        /// Maps a credential request to one of three outcomes: sign out and then report failure,
        /// report calendar success, or report failure straight away.
        /// </summary>
        private void _LyncClient_CredentialRequested(object sender, CredentialRequestedEventArgs e)
        {
            LoggingManager.log.Info(string.Format("Enter _LyncClient_CredentialRequested CredentialRequestedType = {0}",e.Type));
            // Built before the branch; only the calendar case changes its code.
            LyncConnectEventArgs errorArgs = new LyncConnectEventArgs(true);
            errorArgs.LyncEventMsg = "Incorrect user credentials are submitted. " + e.UserName;
            errorArgs.Code = LyncEventCode.IncorrectCredential;

            if (e.Type == CredentialRequestedType.IncorrectLogon)
            {
                try
                {
                    // For an incorrect logon, failure is reported only after EndSignOut, so the
                    // client is already signed out when handlers run.
                    _LyncClient.BeginSignOut(new AsyncCallback((ar) =>
                    {
                        _LyncClient.EndSignOut(ar);
                        RaiseSignInCompleted(false, errorArgs);
                    }), null); // signs out and ends any existing call event
                }
                catch (Exception err)
                {
                    // Catches only exceptions thrown by BeginSignOut itself; one thrown inside the
                    // callback is not caught here.
                    throw new CustomException("Exception on attempt to sign in, abandoning sign in => " + err.Message, err);
                }
            }
            else if (e.Type == CredentialRequestedType.CalendarAuthentication)
            {
                errorArgs.Code = LyncEventCode.IncorrectCredentialRequestCalendarData;
                RaiseSignInCompleted(true, errorArgs); // report success to benefit the login (validate password to get past firewall)                
            }
            else 
            {
                // Any other credential request type is reported as a failed sign-in with the
                // IncorrectCredential code.
                RaiseSignInCompleted(false, errorArgs);
            }
        }

        /// <summary>
        /// Sign-in success is reported here, on the transition to SignedIn, not in the BeginSignIn
        /// callback, which only reports failures.
        /// </summary>
        protected void _LyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                case ClientState.SignedOut:
                    // Initializing to SignedOut means BeginInitialize has finished. Calling
                    // IsLoggedIn again now takes its SignedOut branch and starts the actual
                    // sign-in, so signing in from Uninitialized takes two passes.
                    if (e.OldState == ClientState.Initializing)
                    {
                        IsLoggedIn(userName, windowsUserName, password);
                    }
                    else if (e.OldState == ClientState.SigningIn)
                    {
                        RaiseSignInCompleted(false, new LyncConnectEventArgs(true, 
                            string.Format("Skype For Business is signed out. Status code: {0} , Old state ={1}", e.StatusCode, e.OldState),
                            LyncEventCode.UnableToSignIn));
                    }
                    else
                    {
                        // A SignedOut reached from any state other than Initializing or SigningIn,
                        // such as after a sign-out, is reported with the LogoffAndUnableToSignIn
                        // code.
                        RaiseSignInCompleted(false, new LyncConnectEventArgs(true, 
                            string.Format("Skype For Business is signed out. Status code: {0} , Old state ={1}", e.StatusCode, e.OldState),
                            LyncEventCode.LogoffAndUnableToSignIn));
                    }
                    break;

                case ClientState.SignedIn:
                    RaiseSignInCompleted(true, new LyncConnectEventArgs(true, "User: " + this.userName));
                    break;

                default:
                    // All other states are only logged and raise no event.
                    LoggingManager.log.Info(string.Format("Skype for business StateChanged status {0}, old state = {1}", e.NewState, e.OldState));
                    break;
            }
        }

        /// <summary>
        /// The SDK raises this once per automatic sign-in retry. Every occurrence raises
        /// SignInCompleted, but LostNetworkConnection is raised only on every second one.
        /// </summary>
        private void _LyncClient_SignInDelayed(object sender, SignInDelayedEventArgs e)
        {
            // ToString("X") gives uppercase hex without a prefix, and a negative int yields all
            // eight digits, so the result can be compared with the eight-digit literals below.
            string hexStatusCode = "0x" + e.StatusCode.ToString("X");

            if (hexStatusCode.Equals("0x80EE0065"))
            {
                RaiseSignInCompleted(false, new LyncConnectEventArgs(false, LyncEventCode.CertificateNotTrusted));
            }
            else
            {
                RaiseSignInCompleted(false, new LyncConnectEventArgs(false, LyncEventCode.LostNetwork));
            }


            // logic to reduce the calls to UI to about 4 seconds, 
            // while sign in retry dealy continues to be 2 seconds, which we cannot change as it's implemented by SDK.
            LyncManager.count_retry_login++;
            int modulo_by = 2;
            // Trace: the first delay makes the counter 1 and nothing is raised. The second makes
            // it 2; 2 % 2 == 0, so the counter resets to 0 and the event fires.
            if (LyncManager.count_retry_login % modulo_by == 0)
            {
                LyncManager.count_retry_login = 0;
                LyncConnectEventArgs errorArgs = new LyncConnectEventArgs();
                // Converts milliseconds to seconds and scales by the two retries this report
                // covers. For example, an EstimatedStartDelay of 2500 gives 2.5 × 2 = 5 seconds.
                double estimatedDelay = (e.EstimatedStartDelay * 0.001) * modulo_by;
                // The status code only selects the message prefix; both branches raise the same
                // event.
                if (hexStatusCode.Equals("0x80EE00BD"))
                {
                    errorArgs.LyncEventMsg = string.Format("Lost Network Connectivity : Retrying sign-in (Delay started at {0} secs.), Status Code: {1}", estimatedDelay.ToString(), hexStatusCode);
                }
                else
                {
                    errorArgs.LyncEventMsg = string.Format("Auto Recovery : Retrying sign-in (Delay started at {0} secs.), Status Code: {1}", estimatedDelay.ToString(), hexStatusCode);
                }
                RaiseLostNetworkConnection(errorArgs);
            }
        }

        /// <summary>
        /// Returns true only when the client is already signed in. Otherwise it returns false while
        /// asynchronous work continues, and the real outcome arrives later through SignInCompleted.
        /// Arguments that are empty or only whitespace fail at once; a null argument throws at
        /// Trim.
        /// </summary>
        public bool IsLoggedIn(string userName, string windowsUserName, string password)
        {
            if (userName.Trim().Length == 0 || windowsUserName.Trim().Length == 0 || password.Trim().Length == 0)
            {
                LyncConnectEventArgs errorArgs = new LyncConnectEventArgs(true);
                errorArgs.LyncEventMsg = "None of log in credential arguments can be empty, Please verify it via web interface.";
                RaiseSignInCompleted(false, errorArgs);
                return false; // unable to process sign in due to empty parameter.
            }

            // Stored before branching on state so that the StateChanged handler can repeat this
            // call with the same values after initialization.
            this.userName = userName;
            this.windowsUserName = windowsUserName;
            this.password = password;
            
            bool result = false;
            if (_LyncClient.State == ClientState.Uninitialized)
            {
                // Only initializes here; sign-in follows from the StateChanged handler when the
                // client moves from Initializing to SignedOut.
                _LyncClient.BeginInitialize((ar) =>
                {
                    _LyncClient.EndInitialize(ar);
                    // The same process that uses Microsoft.Lync.Model to programmatically control Lync supports graceful shut down.
                    // The process successfully calls the Client.Shutdown() method at the point where it has finished using Lync efficiently.
                    _thisProcessInitializedLync = true;
                }, null);
            }
            else if (_LyncClient.State == ClientState.SignedOut)
            {
                // Starts sign-in. Success is announced by the StateChanged handler on SignedIn;
                // this callback only raises failures, including exceptions from EndSignIn.
                _LyncClient.BeginSignIn(userName, windowsUserName, password, new AsyncCallback(resultSignIn =>
                {
                    try
                    {
                        if (resultSignIn.IsCompleted)
                        {
                            _LyncClient.EndSignIn(resultSignIn);
                        }
                        else
                        {
                            RaiseSignInCompleted(false, new LyncConnectEventArgs(true, "Unable to sign in : " + userName, LyncEventCode.UnableToSignIn));
                        }
                    }
                    catch (Exception err)
                    {
                        RaiseSignInCompleted(false, new LyncConnectEventArgs(true, "Exception on attempt to sign in : " + userName + ". " + err.Message, LyncEventCode.UnableToSignIn));
                    }
                }), null);
            }
            else if (_LyncClient.State == ClientState.SignedIn)
            {
               
                // Already signed in: no event is raised, and the caller relies on the return
                // value.
                result = true; // report sign success
            }
            else
            {
                // Any other state, such as SigningIn or SigningOut, is reported as a failure with
                // the current state in the message.
                RaiseSignInCompleted(false, new LyncConnectEventArgs(true, string.Format("IsLoggedIn = false. Status code: {0}", _LyncClient.State), LyncEventCode.UnableToSignIn));
            }
            return result;
        }

        public bool CanMakeCall(string sipAddress)
        {
            if (_LyncClient.State != ClientState.SignedIn)
            {
                // not signed in, no access in Lync - fail
                throw new Exception("Skype for business is not sign in. Current status is " + _LyncClient.State.ToString());
            }
            else if (_LyncClient.Uri.ToLower() == "sip:" + sipAddress.ToLower())
            {
                // trying to call own Lync account - fail
                throw new Exception("Could not make call to the logged in account => " + sipAddress.ToLower());
            }
            return true;
        }

        /// <summary>
        /// Creates the timer once, using the constructor's timeout. System.Timers.Timer repeats by
        /// default, so Elapsed keeps firing every interval until stopCallTimer stops it.
        /// </summary>
        public void startCallTimer()
        {
            activeContact.ActiveCall = true;
            if (callTimer == null)
            {
                callTimer = new System.Timers.Timer();
                callTimer.Elapsed += new ElapsedEventHandler(CallTimer_Elapsed);
                callTimer.Interval = CallTimeoutInMilliSeconds;
            }
            callTimer.Enabled = true;
            callTimer.Start();
        }

        public void stopCallTimer()
        {
            if (callTimer != null)
            {
                // A call completes once: the timeout and the Disconnected state that follows it
                // both come here, and only the first finds the timer running. The timer stops
                // before CallCompleted, which may already start the next call's timer.
                lock (callTimer)
                {
                    if (!callTimer.Enabled)
                        return;
                    callTimer.Stop();
                }
                try
                {
                    // The contact is marked inactive before CallCompleted so that handlers already
                    // see the call as over.
                    activeContact.ActiveCall = false;
                    CallCompleted();
                }
                catch (Exception err)
                {
                    // Wraps any exception from the CallCompleted handlers, including the case
                    // where none is attached.
                    throw new CustomException("Error while ending conversation.", err);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once per interval. It does nothing when no conversation
        /// exists, when the conversation is in the Active state, or when a call-queue conversation
        /// is set; in that last case the call-queue modality handler ends the call.
        /// </summary>
        private void CallTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (ActiveConversation != null && ActiveConversation.State != ConversationState.Active)
            {
                try
                {
                    if (CallQueueConversation == null)
                    {
                        // The timeout completes this call itself; the Disconnected that End() causes
                        // may come after the next call has started and must not end that one.
                        ActiveConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged -= LyncManager_ModalityStateChanged;
                        ActiveConversation.End();
                        stopCallTimer();
                    }
                }
                catch (Exception) { } // do not want to break since next attempt is guaranteed to occur after configured second.
            }

        }

        /// <summary>
        /// No CanMakeCall check and no timer. AddConversation triggers ConversationAdded, which
        /// adds contactToCall, and the participant-added handler then sends the message.
        /// </summary>
        public void StartIMConversation(string participantUri, string msg)
        {
            // sendIMOnly makes the participant-added handler send this message instead of starting
            // video; a previous call's queue conversation is dropped so the message goes to this one.
            sendIMOnly = true;
            CallQueueConversation = null;
            msgToSendFromRegistration = msg;
            contactToCall = participantUri;
            

            // Every field above is set first, because the ConversationAdded handler this triggers
            // reads contactToCall, and the participant handler reads sendIMOnly and the message.
            this.ActiveConversation = _LyncClient.ConversationManager.AddConversation();
        }

        /// <summary>
        /// Call sequence: reset per-call state, validate the target, add the conversation
        /// (participant and video follow through events), watch its audio/video modality, then
        /// start the timeout.
        /// </summary>
        public bool StartVideoCall(VideoContact contact)
        {
            sendIMOnly = false;
            CallQueueConversation = null;
            isSentTextToStaff = false;
            this.activeContact = contact;

            // CanMakeCall throws instead of returning false, so a failed check reaches the caller
            // as an exception.
            if (!CanMakeCall(contact.Sipaddress))
            {
                return false;
            }

            contactToCall = contact.Sipaddress;             // we need to call this number once the conversation has added.                        
            ActiveConversation = _LyncClient.ConversationManager.AddConversation();
            // This handler is what ends the direct call and completes it when the modality
            // disconnects.
            ActiveConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(LyncManager_ModalityStateChanged);

            startCallTimer();
            return true;
        }

        /// <summary>
        /// Handles the direct call's audio/video modality: it enables hang-up when the call starts
        /// ringing or connecting, and completes the call on disconnect.
        /// </summary>
        private void LyncManager_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            if (e.OldState == ModalityState.Disconnected)
            {
                if (e.NewState == ModalityState.Notified || e.NewState == ModalityState.Connecting)
                {
                    if (CanClickHangup != null)
                        CanClickHangup();
                }
            }

            // The conversation is ended only if it is not already terminated. Completion is left
            // to the call-queue handler when a queue conversation exists.
            if (e.NewState == ModalityState.Disconnected)
            {
                if (ActiveConversation.State != ConversationState.Terminated)
                    ActiveConversation.End();

                if (CallQueueConversation == null)
                    stopCallTimer();
            }
        }

        /// <summary>
        /// Handles the call-queue conversation's audio/video modality: on disconnect it ends that
        /// conversation and completes the call; on connect it starts video and watches the remote
        /// side's IMs.
        /// </summary>
        private void LyncManager_CallQueue_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            LoggingManager.log.Debug(string.Format("enter LyncManager_CallQueue_ModalityStateChanged e.old={0}, e.new={1}", e.OldState, e.NewState));
            if (e.NewState == ModalityState.Disconnected) // this point | Call is NOT going through CQ
            {
                if (CallQueueConversation.State != ConversationState.Terminated)
                    CallQueueConversation.End();
                
                // Called without the call-queue check, because this handler is only attached while
                // a call-queue conversation exists.
                stopCallTimer();
            }

            if (e.NewState == ModalityState.Connected) // most likely to reach this after agent answers       
            {
                // The sender is the call-queue AV modality, so video starts on the queue
                // conversation instead of ActiveConversation.
                _VideoChannel = (sender as AVModality).VideoChannel;
                _VideoChannel.StateChanged += new EventHandler<ChannelStateChangedEventArgs>(_VideoChannel_StateChanged);

                if (_VideoChannel.CanInvoke(ChannelAction.Start)) // Determine whether the operation can be executed in the current state
                {
                    _VideoChannel.BeginStart(new AsyncCallback(this.MediaChannelCallback), _VideoChannel);
                }

                LoggingManager.log.Info("Before Adding Callqueue IM handler");
                // The handler is removed before it is added so that repeated Connected transitions
                // leave a single subscription. Participants[1] must exist here.
                if (CallQueueConversation.Modalities.ContainsKey(ModalityTypes.InstantMessage))
                {
                    ((InstantMessageModality)CallQueueConversation.Participants[1].Modalities[ModalityTypes.InstantMessage]).InstantMessageReceived -= 
                        new EventHandler<MessageSentEventArgs>(this.LyncManager_InstantMessageReceived);
                    ((InstantMessageModality)CallQueueConversation.Participants[1].Modalities[ModalityTypes.InstantMessage]).InstantMessageReceived +=
                        new EventHandler<MessageSentEventArgs>(this.LyncManager_InstantMessageReceived);
                    LoggingManager.log.Info("Add Callqueue IM handler participant : " + CallQueueConversation.Participants[1].Contact.Uri);
                }                
            }
        }

        /// <summary>
        /// Fires for every added conversation, including the ones created by AddConversation in
        /// StartVideoCall and StartIMConversation.
        /// </summary>
        private void ConversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            // A notified audio/video conversation that cannot take participants is treated as
            // call-queue routing; this class does not add participants to it.
            if (e.Conversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified && e.Conversation.CanInvoke(ConversationAction.AddParticipant) == false)
            {
                // Call Queue used: AddParticipant cannot be invoked.

                if (e.Conversation != null)
                {
                    LoggingManager.log.Info("Call queue conversation added - call queue overflow after reaching maximum number of call queue agent(s).");

                    // Detaches the previous call-queue conversation's handler so that only the
                    // newest one can end the call.
                    if (CallQueueConversation != null)
                    {
                        CallQueueConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged -= new EventHandler<ModalityStateChangedEventArgs>(this.LyncManager_CallQueue_ModalityStateChanged);
                    }

                    CallQueueConversation = e.Conversation;
                    CallQueueConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(this.LyncManager_CallQueue_ModalityStateChanged);

                    // Logging the participant in this conversation.
                    for (int i = 0; i < CallQueueConversation.Participants.Count; i++)
                    {
                        LoggingManager.log.Info(string.Format("Participants[{0}].Contact.Uri: ", i) + CallQueueConversation.Participants[i].Contact.Uri);
                    }
                }
            }
            else if (e.Conversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Connecting && e.Conversation.CanInvoke(ConversationAction.AddParticipant))
            {
                // Normal conversation request. No calll queue.
                e.Conversation.ParticipantAdded += new EventHandler<Microsoft.Lync.Model.Conversation.ParticipantCollectionChangedEventArgs>(this.Conversation_ParticipantAdded);
                // The participant comes from whatever contactToCall holds at this moment.
                // Conversations that are Connecting, or that match neither branch, are ignored.
                e.Conversation.AddParticipant(_LyncClient.ContactManager.GetContactByUri(this.contactToCall));
            }
        }

        /// <summary>
        /// Ignores the local participant. For the remote one it either starts video or sends the
        /// pending IM, and then watches that participant's incoming IMs.
        /// </summary>
        private void Conversation_ParticipantAdded(object source, ParticipantCollectionChangedEventArgs data) // configured in ConversationManager_ConversationAdded
        {           
            if (false == data.Participant.IsSelf)
            {                
                LoggingManager.log.Info("Conversation_ParticipantAdded (direct call/call queue agent), data.Participant.IsSelf is false ; data.Participant: " + data.Participant.Contact.Uri);

                if (!sendIMOnly)
                {
                    // Video is started only when Connect can be invoked on the AV modality;
                    // starting the video channel then drives the rest through
                    // _VideoChannel_StateChanged.
                    Modality modality = (source as Conversation).Modalities[ModalityTypes.AudioVideo];
                    if (modality.CanInvoke(ModalityAction.Connect))
                    {
                        try
                        {
                            _VideoChannel = (modality as AVModality).VideoChannel;
                            _VideoChannel.StateChanged += new EventHandler<ChannelStateChangedEventArgs>(_VideoChannel_StateChanged);

                            if (_VideoChannel.CanInvoke(ChannelAction.Start)) // Determine whether the operation can be executed in the current state
                                _VideoChannel.BeginStart(new AsyncCallback(this.MediaChannelCallback), _VideoChannel);
                        }
                        catch (Exception err)
                        {
                            throw new CustomException("Lync Platform Exception on BeginConnect: " + err.Message, err);
                        }
                    }
                }
                else
                {
                    // IM-only path: sends the message given to StartIMConversation.
                    SendIMMessageToStaff(msgToSendFromRegistration);
                }

                // IM - one instance of the program can sends IM to another 
                if ((source as Conversation).Modalities.ContainsKey(ModalityTypes.InstantMessage))
                {
                    ((InstantMessageModality)data.Participant.Modalities[ModalityTypes.InstantMessage]).InstantMessageReceived += new EventHandler<MessageSentEventArgs>(this.LyncManager_InstantMessageReceived);
                }
            }
        }

        /// <summary>
        /// Compares the whole string exactly, case and whitespace included, against every command
        /// of every relay.
        /// </summary>
        bool IsOpenCommand(string message)
        {
            return OpenRelays.Any(x => x.OpenCommands.Any(y => y == message));
        }

        /// <summary>
        /// Acts only while a call is up: on the call-queue conversation's AV modality when one
        /// exists, otherwise on ActiveConversation's.
        /// </summary>
        private void LyncManager_InstantMessageReceived(object sender, MessageSentEventArgs e)
        {
            LoggingManager.log.Info("GarreNex IM Received : " + e.Text);
            if (     CallQueueConversation != null && (CallQueueConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected)
                ||  (CallQueueConversation == null && ActiveConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected) )
            {
                LoggingManager.log.Info("GarreNex IM Received during the call, sending IM confirmation");

                // The answer text is sent for every IM received during the call, before and
                // regardless of command matching; a missing file sends nothing.
                string answerText = getTextToIMStaff("DoorCommandAnswer.txt");
                if (answerText != null)
                    SendIMMessageToStaff(answerText);

                // Matching ignores case and surrounding whitespace, so " Open " matches the
                // command "open". Only the first matching relay is reported.
                string text = e.Text.ToLower().Trim();
                foreach(var or in OpenRelays)
                {
                    if (or.OpenCommands.Any(x => x.ToLower().Trim() == text))
                    {
                        RaiseIMReceived(or.webservice.url, EventArgs.Empty);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// AsyncState must be an object array holding the AV modality and an operation name. The
        /// name selects which End method completes the call, and exceptions are written to the
        /// console.
        /// </summary>
        private void ModalityCallback(IAsyncResult ar)
        {
            object[] args = (object[])ar.AsyncState;
            try
            {
                if (ar.IsCompleted)
                {
                    System.Console.WriteLine("Modality"+args[1].ToString());
                    if (args[1].ToString() == "RETRIEVE")
                    {
                        (args[0] as AVModality).EndRetrieve(ar);
                    }
                    if (args[1].ToString() == "HOLD")
                    {
                        (args[0] as AVModality).EndHold(ar);
                    }
                    if (args[1].ToString() == "CONNECT")
                    {
                        (args[0] as AVModality).EndConnect(ar);
                    }
                    if (args[1].ToString() == "FORWARD")
                    {
                        (args[0] as AVModality).EndForward(ar);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception in Modality callback" + e.Message);
            }
        }

       


        private void _AVModality_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// AsyncState must be the VideoChannel passed when the stop was begun.
        /// </summary>
        private void MediaChannelEndCallback(IAsyncResult ar)
        {
            (ar.AsyncState as VideoChannel).EndStop(ar);
        }

        /// <summary>
        /// Completes BeginStart; both callers pass the channel itself as the state object.
        /// </summary>
        private void MediaChannelCallback(IAsyncResult ar)
        {
            (ar.AsyncState as VideoChannel).EndStart(ar);
        }

        /// <summary>
        /// Receive raises ParticipantAdded. Send, SendReceive and TransferInit send the announce
        /// text once per call and raise VideoCallConnected on every such transition.
        /// </summary>
        private void _VideoChannel_StateChanged(object sender, ChannelStateChangedEventArgs e)
        {
            if (e.NewState == ChannelState.Receive)
            {
                RaiseParticipantAdded();
            }

            else if (e.NewState == ChannelState.Send || e.NewState == ChannelState.SendReceive || e.NewState == ChannelState.TransferInit)
            {
                if(!isSentTextToStaff)
                {
                    string announceText = getTextToIMStaff("DoorCommandAnnounce.txt");
                    if (announceText != null)
                        SendIMMessageToStaff(announceText);
                    // Set even when no announce file exists, so the file is not looked up again
                    // during this call.
                    isSentTextToStaff = true;
                }

                LoggingManager.log.Debug(string.Format("enter _VideoChannel_StateChanged e.oldState = {0}, e.NewState = {1}", e.OldState, e.NewState));
                RaiseVideoCallConnected(sender, e);
            }
        }


        /// <summary>
        /// Reads CommonApplicationData\&lt;appName&gt;\fileName, where appName comes from the
        /// appSettings key "appName", and returns its whole text. Returns null when the file is
        /// missing or cannot be read, and logs either case.
        /// </summary>
        private string getTextToIMStaff(string fileName)
        {  
            fileName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                        ConfigurationManager.AppSettings["appName"]), fileName);
            if (File.Exists(fileName))
            {
                string value;
                try
                {
                    using (StreamReader sr = new StreamReader(fileName))
                    {
                        value = sr.ReadToEnd();
                    }
                }
                catch(Exception e)
                {
                    LoggingManager.log.Error("Can't read " + fileName + " " + e.ToString());
                    value = null;
                }
                return value;
            }
            
            LoggingManager.log.Info("Can't find " + fileName +" ");
                return null;
        }

        /// <summary>
        /// Sends plain text to the call-queue conversation when one exists, otherwise to
        /// ActiveConversation, and only if sending can be invoked. Every exception is logged
        /// instead of thrown, so failures do not reach the caller.
        /// </summary>
        private void SendIMMessageToStaff(String messageToSend)
        {
            try
            {
                IDictionary<InstantMessageContentType, string> Contents = new Dictionary<InstantMessageContentType, string>();
                Contents.Add(InstantMessageContentType.PlainText, messageToSend);

                //trigger the send message        
                if (CallQueueConversation == null)
                {
                    if ((ActiveConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).CanInvoke(ModalityAction.SendInstantMessage))
                    {
                        (ActiveConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).BeginSendMessage(Contents, new AsyncCallback(this.SendMessageCallback), Contents);
                        LoggingManager.log.Info("GarreNex sent IM to " + ActiveConversation.Participants[1].Contact.Uri + ", Text = " + messageToSend);
                    }
                }
                else
                {
                    if ((CallQueueConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).CanInvoke(ModalityAction.SendInstantMessage))
                    {
                        (CallQueueConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).BeginSendMessage(Contents, new AsyncCallback(this.SendMessageCallback), Contents);
                        LoggingManager.log.Info("GarreNex sent IM to " + CallQueueConversation.Participants[1].Contact.Uri + ", Text = " + messageToSend);
                    }
                }
            }
            catch (Exception err)
            {
                LoggingManager.log.Info("Cannot send IM to staff" + err.ToString());
            }

        }
        /// <summary>
        /// Completes the send, choosing the conversation by the same CallQueueConversation check
        /// used when sending; an SDK exception is only logged.
        /// </summary>
        private void SendMessageCallback(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    if (CallQueueConversation == null)
                        (ActiveConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).EndSendMessage(ar);
                    else
                        (CallQueueConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).EndSendMessage(ar);
                }
                catch (LyncClientException e)
                {
                    LoggingManager.log.Error("SendMessageCallback :" + e.ToString());
                }
            }
        }

        private void myInstantMessageModality_ComposingChanged(object source, IsTypingChangedEventArgs data)
        {
            
        }

        /// <summary>
        /// Looks the contact up by URI through the signed-in client's contact manager.
        /// </summary>
        public Microsoft.Lync.Model.Contact fetchContactCard(string searchName)
        {
              return _LyncClient.ContactManager.GetContactByUri(searchName);
        }
        /// <summary>
        /// Builds a new list on each call, with one wrapper per group in the order the client lists
        /// them.
        /// </summary>
        public List<ContactGroupWrapper> LoadContactGroup()
        {
            List<ContactGroupWrapper> ContactGrouping = new List<ContactGroupWrapper>();
            ContactGroupWrapper ctg = null;
            
            foreach (Group group in _LyncClient.ContactManager.Groups)
            {
                ctg = new ContactGroupWrapper(group);
                ContactGrouping.Add(ctg);
            }
            return ContactGrouping;
        }

        /// <summary>
        /// Returns a new subscription on every call.
        /// </summary>
        public ContactSubscription getContactSubscription()
        {
            return _LyncClient.ContactManager.CreateSubscription();
        }
        public delegate void SearchResultDelegate(SearchResults searchResults);
        public event SearchResultDelegate SearchResultContacts;
        
        /// <summary>
        /// The search runs asynchronously; results arrive through SearchResultContacts on the SDK
        /// callback, and nothing is raised when no handler is attached.
        /// </summary>
        public void searchContacts(string searchKey)
        {
            SearchResults results = null;
            // to fetch contacts from Microsoft Lync Server
            _LyncClient.ContactManager.BeginSearch(searchKey, (ar) =>
            {
                results = _LyncClient.ContactManager.EndSearch(ar);
                if (SearchResultContacts != null)
                    SearchResultContacts(results);
            }, null);
        }

        public delegate void SearchResultDefaultDelegate(IEnumerable<ContactWrapper> searchResults);
        public event SearchResultDefaultDelegate SearchResultDefaultContacts;
        /// <summary>
        /// Matches case-insensitive substrings of display name, full name or SIP address; for
        /// example, "ann" matches "Joanna". The Where is deferred, so filtering happens when the
        /// handler enumerates the results.
        /// </summary>
        public void searchFromDefaultContacts(string searchKey, IEnumerable<ContactWrapper> DefaultContacts)
        {
            //here fetching contacts from default group contacts.
            string searchKeyToLower = searchKey.ToLower();
            IEnumerable<ContactWrapper> results = DefaultContacts.Where(d => (d.DisplayName.ToLower().Contains(searchKeyToLower))              
                                                                           || (d.FullName.ToLower().Contains(searchKeyToLower))
                                                                           || (d.SipAddress.ToLower().Contains(searchKeyToLower))); 
            if (SearchResultDefaultContacts != null)
                SearchResultDefaultContacts(results);
        }

    }
}
