// Stand-in for the Skype for Business client SDK's conversations (Microsoft.Lync.Model.Conversation),
// part of the plain simulation in LyncClient.cs. The far end of a call is a person: the stand-in-only
// members of Participant let a caller answer, send an IM or hang up in that person's place.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Lync.Model.Conversation.AudioVideo;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ConversationState
    {
        Inactive,
        Active,
        Terminated
    }

    public enum ConversationAction
    {
        AddParticipant
    }

    public enum ModalityTypes
    {
        AudioVideo,
        InstantMessage
    }

    public enum ModalityState
    {
        Disconnected,
        Connecting,
        Notified,
        Connected
    }

    public enum ModalityAction
    {
        Connect,
        SendInstantMessage
    }

    public enum InstantMessageContentType
    {
        PlainText
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; private set; }
    }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        internal ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ModalityState OldState { get; private set; }
        public ModalityState NewState { get; private set; }
    }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        internal ParticipantCollectionChangedEventArgs(Participant participant)
        {
            Participant = participant;
        }

        public Participant Participant { get; private set; }
    }

    public class MessageSentEventArgs : EventArgs
    {
        internal MessageSentEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class IsTypingChangedEventArgs : EventArgs
    {
    }

    public class ConversationManager
    {
        private readonly LyncClient client;
        private readonly List<Conversation> conversations = new List<Conversation>();

        internal ConversationManager(LyncClient client)
        {
            this.client = client;
        }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        public IList<Conversation> Conversations { get { lock (conversations) { return conversations.ToList(); } } }

        /// <summary>
        /// Starts a conversation with only this client in it; ConversationAdded follows on the
        /// client's thread.
        /// </summary>
        public Conversation AddConversation()
        {
            if (client.State != ClientState.SignedIn)
            {
                throw new LyncClientException("Not signed in");
            }
            var conversation = new Conversation(client, client.ContactManager.GetContactByUri(client.Uri));
            lock (conversations)
            {
                conversations.Add(conversation);
            }
            client.Post(() => ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(conversation)));
            return conversation;
        }
    }

    public class Conversation
    {
        private readonly LyncClient client;
        private readonly List<Participant> participants = new List<Participant>();

        internal Conversation(LyncClient client, Contact self)
        {
            this.client = client;
            State = ConversationState.Inactive;
            Modalities = new Dictionary<ModalityTypes, Modality>
            {
                { ModalityTypes.AudioVideo, new AVModality(client, this) },
                { ModalityTypes.InstantMessage, new InstantMessageModality(client, this) }
            };
            participants.Add(new Participant(client, this, self, true));
        }

        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;

        public ConversationState State { get; internal set; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
        public IList<Participant> Participants { get { lock (participants) { return participants.ToList(); } } }

        /// <summary>
        /// This stub ignores the action, so anything counts as possible until the conversation is
        /// terminated; the SDK answers for the action given.
        /// </summary>
        public bool CanInvoke(ConversationAction action)
        {
            return State != ConversationState.Terminated;
        }

        public Participant AddParticipant(Contact contact)
        {
            if (!CanInvoke(ConversationAction.AddParticipant))
            {
                throw new LyncClientException("The conversation has ended");
            }
            var participant = new Participant(client, this, contact, false);
            lock (participants)
            {
                participants.Add(participant);
            }
            client.Post(() =>
            {
                // The server takes a moment to add the participant, as it does to ring a contact.
                System.Threading.Thread.Sleep(LyncClient.SetupDelayMilliseconds);
                ParticipantAdded?.Invoke(this, new ParticipantCollectionChangedEventArgs(participant));
            });
            return participant;
        }

        /// <summary>
        /// Ends the conversation; its modalities disconnect.
        /// </summary>
        public void End()
        {
            if (State == ConversationState.Terminated)
            {
                return;
            }
            State = ConversationState.Terminated;
            foreach (var modality in Modalities.Values)
            {
                modality.SetState(ModalityState.Disconnected);
            }
        }

        internal IEnumerable<Participant> Remote { get { return Participants.Where(p => !p.IsSelf); } }
    }

    public class Participant
    {
        private readonly LyncClient client;
        private readonly Conversation conversation;
        private readonly List<string> receivedMessages = new List<string>();

        internal Participant(LyncClient client, Conversation conversation, Contact contact, bool isSelf)
        {
            this.client = client;
            this.conversation = conversation;
            Contact = contact;
            IsSelf = isSelf;
            Modalities = new Dictionary<ModalityTypes, Modality>
            {
                { ModalityTypes.InstantMessage, new InstantMessageModality(client, conversation) }
            };
        }

        public Contact Contact { get; private set; }
        public bool IsSelf { get; private set; }
        /// <summary>
        /// Each participant's own modalities: what it sends arrives through them.
        /// </summary>
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }

        /// <summary>
        /// Stand-in only: the texts this participant has received by IM.
        /// </summary>
        public IList<string> ReceivedMessages { get { lock (receivedMessages) { return receivedMessages.ToList(); } } }

        internal void Receive(string text)
        {
            lock (receivedMessages)
            {
                receivedMessages.Add(text);
            }
        }

        /// <summary>
        /// Stand-in only: the person answers the call; audio and video connect both ways.
        /// </summary>
        public void Answer()
        {
            client.Post(() =>
            {
                var av = (AVModality)conversation.Modalities[ModalityTypes.AudioVideo];
                if (av.State != ModalityState.Connecting)
                {
                    return;
                }
                conversation.State = ConversationState.Active;
                av.SetState(ModalityState.Connected);
                av.VideoChannel.SetState(ChannelState.SendReceive);
            });
        }

        /// <summary>
        /// Stand-in only: the person sends an instant message to the conversation.
        /// </summary>
        public void SendInstantMessage(string text)
        {
            client.Post(() => ((InstantMessageModality)Modalities[ModalityTypes.InstantMessage]).Raise(text));
        }

        /// <summary>
        /// Stand-in only: the person hangs up; the call's audio and video disconnect.
        /// </summary>
        public void HangUp()
        {
            client.Post(() => conversation.Modalities[ModalityTypes.AudioVideo].SetState(ModalityState.Disconnected));
        }
    }

    public class Modality
    {
        internal readonly LyncClient client;
        internal readonly Conversation conversation;

        internal Modality(LyncClient client, Conversation conversation)
        {
            this.client = client;
            this.conversation = conversation;
            State = ModalityState.Disconnected;
        }

        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;

        public ModalityState State { get; private set; }

        internal void SetState(ModalityState newState)
        {
            var oldState = State;
            if (oldState == newState)
            {
                return;
            }
            State = newState;
            client.Post(() => ModalityStateChanged?.Invoke(this, new ModalityStateChangedEventArgs(oldState, newState)));
        }

        public virtual bool CanInvoke(ModalityAction action)
        {
            return action == ModalityAction.Connect && State == ModalityState.Disconnected && conversation.State != ConversationState.Terminated;
        }
    }

    public class InstantMessageModality : Modality
    {
        internal InstantMessageModality(LyncClient client, Conversation conversation) : base(client, conversation)
        {
        }

        public event EventHandler<MessageSentEventArgs> InstantMessageReceived;

        internal void Raise(string text)
        {
            InstantMessageReceived?.Invoke(this, new MessageSentEventArgs(text));
        }

        /// <summary>
        /// A message can go out while someone else is in the conversation.
        /// </summary>
        public override bool CanInvoke(ModalityAction action)
        {
            if (action == ModalityAction.SendInstantMessage)
            {
                return conversation.State != ConversationState.Terminated && conversation.Remote.Any();
            }
            return base.CanInvoke(action);
        }

        /// <summary>
        /// Delivers the plain text to every other participant.
        /// </summary>
        public IAsyncResult BeginSendMessage(IDictionary<InstantMessageContentType, string> contents, AsyncCallback callback, object asyncState)
        {
            return client.Begin(() =>
            {
                if (!CanInvoke(ModalityAction.SendInstantMessage))
                {
                    throw new LyncClientException("Nobody to send the message to");
                }
                string text = contents[InstantMessageContentType.PlainText];
                foreach (var participant in conversation.Remote)
                {
                    participant.Receive(text);
                }
                SetState(ModalityState.Connected);
                return null;
            }, callback, asyncState);
        }

        public void EndSendMessage(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }
    }
}
