// Stand-in for the Skype for Business client SDK (Microsoft.Lync.Model): a plain simulation of the
// client, with only the members GarreNex calls. It keeps its state in memory, raises its events and
// completes its Begin/End calls on one thread of its own, as the client does, and talks to no server.
// Members marked "stand-in only" let a caller set up the directory or play the far end of a call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model
{
    public enum ClientState
    {
        Uninitialized,
        Initializing,
        SignedOut,
        SigningIn,
        SignedIn,
        SigningOut,
        ShuttingDown
    }

    public enum CredentialRequestedType
    {
        IncorrectLogon,
        CalendarAuthentication
    }

    public enum ContactInformationType
    {
        DisplayName,
        FirstName,
        LastName
    }

    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message)
        {
        }
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        public ClientState OldState { get; internal set; }
        public ClientState NewState { get; internal set; }
        public int StatusCode { get; internal set; }
    }

    public class SignInDelayedEventArgs : EventArgs
    {
        public int StatusCode { get; internal set; }
        /// <summary>
        /// Milliseconds until the client retries.
        /// </summary>
        public int EstimatedStartDelay { get; internal set; }
    }

    public class CredentialRequestedEventArgs : EventArgs
    {
        public CredentialRequestedType Type { get; internal set; }
        public string UserName { get; internal set; }
    }

    /// <summary>
    /// The result of a Begin call; End waits for it and rethrows what the call threw.
    /// </summary>
    internal class LyncAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        internal Exception Error;
        internal object Result;

        public LyncAsyncResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        internal void Complete()
        {
            IsCompleted = true;
            done.Set();
        }

        internal static object End(IAsyncResult ar)
        {
            var result = (LyncAsyncResult)ar;
            result.AsyncWaitHandle.WaitOne();
            if (result.Error != null)
            {
                throw result.Error;
            }
            return result.Result;
        }
    }

    public class LyncClient
    {
        /// <summary>
        /// The time the server takes to set up a call or add a participant.
        /// </summary>
        internal const int SetupDelayMilliseconds = 20;
        private static LyncClient current;
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private ClientState state = ClientState.Uninitialized;

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
        public event EventHandler<SignInDelayedEventArgs> SignInDelayed;
        public event EventHandler<CredentialRequestedEventArgs> CredentialRequested;

        public ConversationManager ConversationManager { get; private set; }
        public ContactManager ContactManager { get; private set; }
        public ClientState State { get { return state; } }
        /// <summary>
        /// The client runs without its own window, driven by this process.
        /// </summary>
        public bool InSuppressedMode { get { return true; } }
        /// <summary>
        /// The signed-in account, "sip:user@domain"; empty while signed out.
        /// </summary>
        public string Uri { get; private set; }

        private LyncClient()
        {
            Uri = "";
            ConversationManager = new ConversationManager(this);
            ContactManager = new ContactManager(this);
            var thread = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine("Lync client event handler failed: " + e);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "Lync client";
            thread.Start();
        }

        /// <summary>
        /// This stub ignores sideBySide and creates a client whenever none exists, whereas the
        /// SDK's GetClient attaches to the running client and throws ClientNotFoundException when
        /// none is running.
        /// </summary>
        public static LyncClient GetClient(bool sideBySide)
        {
            if (current == null)
            {
                current = new LyncClient();
            }
            return current;
        }

        /// <summary>
        /// Stand-in only: ends this process's client, so that the next GetClient starts a new one.
        /// </summary>
        public static void Reset()
        {
            if (current != null)
            {
                current.queue.CompleteAdding();
                current = null;
            }
        }

        /// <summary>
        /// Runs an action on the client's own thread, after what is already queued.
        /// </summary>
        internal void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
            {
                queue.Add(action);
            }
        }

        internal IAsyncResult Begin(Func<object> work, AsyncCallback callback, object asyncState)
        {
            var result = new LyncAsyncResult(asyncState);
            Post(() =>
            {
                try
                {
                    result.Result = work();
                }
                catch (Exception e)
                {
                    result.Error = e;
                }
                result.Complete();
                if (callback != null)
                {
                    callback(result);
                }
            });
            return result;
        }

        private void SetState(ClientState newState)
        {
            var args = new ClientStateChangedEventArgs { OldState = state, NewState = newState };
            state = newState;
            StateChanged?.Invoke(this, args);
        }

        private void Expect(ClientState expected, string operation)
        {
            if (state != expected)
            {
                throw new LyncClientException(operation + " is not possible while the client is " + state);
            }
        }

        public IAsyncResult BeginInitialize(AsyncCallback callback, object asyncState)
        {
            return Begin(() =>
            {
                Expect(ClientState.Uninitialized, "Initialize");
                SetState(ClientState.Initializing);
                SetState(ClientState.SignedOut);
                return null;
            }, callback, asyncState);
        }

        public void EndInitialize(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }

        public IAsyncResult BeginSignIn(string userUri, string domainAndUser, string password, AsyncCallback callback, object asyncState)
        {
            return Begin(() =>
            {
                Expect(ClientState.SignedOut, "Sign-in");
                SetState(ClientState.SigningIn);
                if (string.IsNullOrEmpty(password))
                {
                    CredentialRequested?.Invoke(this, new CredentialRequestedEventArgs { Type = CredentialRequestedType.IncorrectLogon, UserName = domainAndUser });
                    return null;
                }
                Uri = userUri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) ? userUri : "sip:" + userUri;
                SetState(ClientState.SignedIn);
                return null;
            }, callback, asyncState);
        }

        public void EndSignIn(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }

        public IAsyncResult BeginSignOut(AsyncCallback callback, object asyncState)
        {
            return Begin(() =>
            {
                if (state == ClientState.SignedOut)
                {
                    return null;
                }
                foreach (var conversation in ConversationManager.Conversations.ToList())
                {
                    conversation.End();
                }
                SetState(ClientState.SigningOut);
                Uri = "";
                SetState(ClientState.SignedOut);
                return null;
            }, callback, asyncState);
        }

        public void EndSignOut(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }

        public IAsyncResult BeginShutdown(AsyncCallback callback, object asyncState)
        {
            return Begin(() =>
            {
                SetState(ClientState.ShuttingDown);
                SetState(ClientState.Uninitialized);
                return null;
            }, callback, asyncState);
        }

        public void EndShutdown(IAsyncResult ar)
        {
            LyncAsyncResult.End(ar);
        }

        /// <summary>
        /// Stand-in only: the connection to the server is lost and the client retries after the delay.
        /// </summary>
        public void LoseNetwork(int statusCode, int estimatedStartDelay)
        {
            Post(() => SignInDelayed?.Invoke(this, new SignInDelayedEventArgs { StatusCode = statusCode, EstimatedStartDelay = estimatedStartDelay }));
        }
    }

    public class Contact
    {
        private readonly Dictionary<ContactInformationType, object> information = new Dictionary<ContactInformationType, object>();

        internal Contact(string uri, string displayName)
        {
            Uri = uri;
            string name = displayName ?? uri.Substring(4);
            information[ContactInformationType.DisplayName] = name;
            int space = name.IndexOf(' ');
            information[ContactInformationType.FirstName] = space < 0 ? name : name.Substring(0, space);
            information[ContactInformationType.LastName] = space < 0 ? "" : name.Substring(space + 1);
        }

        public string Uri { get; private set; }

        public object GetContactInformation(ContactInformationType type)
        {
            return information[type];
        }
    }

    public class SearchResults
    {
        internal SearchResults(IList<Contact> contacts)
        {
            Contacts = contacts;
        }

        public IList<Contact> Contacts { get; private set; }
    }

    public class ContactSubscription
    {
        /// <summary>
        /// Presence is not simulated, so a subscription brings no updates.
        /// </summary>
        public void AddContact(Contact contact)
        {
        }
    }

    public class ContactManager
    {
        private readonly LyncClient client;
        private readonly Dictionary<string, Contact> known = new Dictionary<string, Contact>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Group.Group> groups = new List<Group.Group>();

        internal ContactManager(LyncClient client)
        {
            this.client = client;
        }

        private static string Normalize(string uri)
        {
            return uri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) ? uri : "sip:" + uri;
        }

        public IList<Group.Group> Groups { get { return groups.AsReadOnly(); } }

        public Contact GetContactByUri(string contactUri)
        {
            if (string.IsNullOrWhiteSpace(contactUri) || contactUri.Trim() == "sip:")
            {
                throw new ArgumentException("Not a contact address: " + contactUri);
            }
            string uri = Normalize(contactUri.Trim());
            Contact contact;
            if (!known.TryGetValue(uri, out contact))
            {
                contact = new Contact(uri, null);
                known[uri] = contact;
            }
            return contact;
        }

        /// <summary>
        /// Stand-in only: a person in the company directory that searches find.
        /// </summary>
        public Contact AddDirectoryContact(string contactUri, string displayName)
        {
            var contact = new Contact(Normalize(contactUri), displayName);
            known[contact.Uri] = contact;
            return contact;
        }

        /// <summary>
        /// Stand-in only: a group of the signed-in user's contact list.
        /// </summary>
        public Group.Group AddGroup(string name, Group.GroupType type, params Contact[] members)
        {
            var group = type == Group.GroupType.DistributionGroup ? new Group.DistributionGroup(name) : new Group.Group(name, type);
            foreach (var member in members)
            {
                group.Add(member);
            }
            groups.Add(group);
            return group;
        }

        public ContactSubscription CreateSubscription()
        {
            return new ContactSubscription();
        }

        /// <summary>
        /// Finds the known contacts whose display name or address contains the text, ignoring case.
        /// </summary>
        public IAsyncResult BeginSearch(string searchString, AsyncCallback callback, object asyncState)
        {
            // The SDK searches the directory through the server; this stub searches only the
            // contacts it holds in memory. These are the directory contacts added here and every
            // address passed to GetContactByUri, such as the signed-in user's own once a
            // conversation has been added.
            return client.Begin(() =>
            {
                string key = searchString.ToLower();
                return new SearchResults(known.Values
                    .Where(c => c.Uri.ToLower().Contains(key) || c.GetContactInformation(ContactInformationType.DisplayName).ToString().ToLower().Contains(key))
                    .ToList());
            }, callback, asyncState);
        }

        public SearchResults EndSearch(IAsyncResult ar)
        {
            return (SearchResults)LyncAsyncResult.End(ar);
        }
    }
}
