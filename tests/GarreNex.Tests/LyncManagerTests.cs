/*
 * Tests LyncManager against the Lync client model. Each test plays the far-end staff member by
 * answering, hanging up or sending instant messages through participant objects. The constructor
 * resets the shared client and builds a manager with two open relays and a 60000 ms call timeout.
 * It also routes each manager event into a blocking collection. Because results arrive as events,
 * tests block on those collections with a five-second limit or poll state through WaitFor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Microsoft.Lync.Model.Group;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>
    /// LyncManager's jobs through the Skype for Business client stand-in; the tests play the
    /// staff member at the far end of each call.
    /// </summary>
    [Collection("Lync client")]
    public class LyncManagerTests
    {
        private readonly LyncManager manager;
        private readonly LyncClient client;
        /// <summary>
        /// Item1 is the success flag the event reports, and Item2 holds its details.
        /// </summary>
        private readonly BlockingCollection<Tuple<bool, LyncConnectEventArgs>> signIns = new BlockingCollection<Tuple<bool, LyncConnectEventArgs>>();
        private readonly BlockingCollection<string> callsCompleted = new BlockingCollection<string>();
        private readonly BlockingCollection<ChannelState> videoConnected = new BlockingCollection<ChannelState>();
        private readonly BlockingCollection<string> doorUrls = new BlockingCollection<string>();

        public LyncManagerTests()
        {
            // Reset clears the client that GetClient hands out, so state from an earlier test does
            // not carry over.
            LyncClient.Reset();
            var relays = new List<OpenRelay>
            {
                new OpenRelay { webservice = new WebService { url = "http://relay-a.example/open" }, OpenCommands = new List<string> { "Open" } },
                new OpenRelay { webservice = new WebService { url = "http://relay-b.example/open" }, OpenCommands = new List<string> { "garage" } }
            };
            // The command "Open" belongs to relay-a and "garage" to relay-b. The 60000 ms call
            // timeout is long enough that answered calls are never cut off.
            manager = new LyncManager(relays, 60000);
            client = LyncClient.GetClient(false);
            manager.SignInCompleted += (ok, e) => signIns.Add(Tuple.Create(ok, e));
            manager.CallCompleted += () => callsCompleted.Add("completed");
            manager.VideoCallConnected += (sender, e) => videoConnected.Add(e.NewState);
            manager.IMReceived += (sender, e, url) => doorUrls.Add(url);
        }

        private static T Take<T>(BlockingCollection<T> events)
        {
            T item;
            // TryTake waits up to five seconds, so an event that never comes fails the test
            // instead of hanging the run.
            Assert.True(events.TryTake(out item, 5000), "the event did not come");
            return item;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(5);
            // Polls every 10 ms for up to five seconds, then checks once more so that a condition
            // met right at the deadline still passes.
            while (!condition() && DateTime.Now < until)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition(), "the state was not reached");
        }

        private void SignIn()
        {
            manager.IsLoggedIn("kiosk@example.com", "EXAMPLE\\kiosk", "secret");
            Assert.True(Take(signIns).Item1);
        }

        private Participant CallAndWaitForRinging(VideoContact contact)
        {
            Assert.True(manager.StartVideoCall(contact));
            // A Connecting audio-video modality means the call is ringing. The one participant
            // that is not self is the callee.
            WaitFor(() => manager.LyncActiveConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting);
            return manager.LyncActiveConversation.Participants.Single(p => !p.IsSelf);
        }

        [Fact]
        public void SignInInitializesTheClientAndSignsInWithTheStoredCredentials()
        {
            // Signing in completes asynchronously, so the first call returns false and the result
            // arrives through SignInCompleted. A later call returns true once
            // ThisProcessInitializedLync is set.
            Assert.False(manager.IsLoggedIn("kiosk@example.com", "EXAMPLE\\kiosk", "secret"));
            var result = Take(signIns);
            Assert.True(result.Item1);
            Assert.Equal("User: kiosk@example.com", result.Item2.LyncEventMsg);
            Assert.Equal(ClientState.SignedIn, client.State);
            WaitFor(() => manager.ThisProcessInitializedLync);
            Assert.True(manager.IsLoggedIn("kiosk@example.com", "EXAMPLE\\kiosk", "secret"));
        }

        [Fact]
        public void ABlankCredentialIsRefusedWithoutTouchingTheClient()
        {
            // A Windows user name of only spaces counts as empty. The refusal still comes through
            // SignInCompleted, and the client stays Uninitialized.
            Assert.False(manager.IsLoggedIn("kiosk@example.com", " ", "secret"));
            var result = Take(signIns);
            Assert.False(result.Item1);
            Assert.StartsWith("None of log in credential arguments can be empty", result.Item2.LyncEventMsg);
            Assert.Equal(ClientState.Uninitialized, client.State);
        }

        [Fact]
        public void ALostNetworkIsReportedOnEverySecondRetry()
        {
            var lost = new BlockingCollection<LyncConnectEventArgs>();
            manager.LostNetworkConnection += e => lost.Add(e);
            // Each loss of network raises a LostNetwork sign-in notice. LostNetworkConnection
            // stays silent after the first loss and fires on the second, carrying the status code
            // formatted in hex.
            client.LoseNetwork(unchecked((int)0x80EE00BD), 2000);
            Assert.Equal(LyncEventCode.LostNetwork, Take(signIns).Item2.Code);
            LyncConnectEventArgs early;
            Assert.False(lost.TryTake(out early, 300));
            client.LoseNetwork(unchecked((int)0x80EE00BD), 2000);
            Assert.Equal(LyncEventCode.LostNetwork, Take(signIns).Item2.Code);
            Assert.Equal("Lost Network Connectivity : Retrying sign-in (Delay started at 4 secs.), Status Code: 0x80EE00BD", Take(lost).LyncEventMsg);
        }

        [Fact]
        public void AnAnsweredVideoCallConnectsAndEndsWhenTheStaffHangsUp()
        {
            SignIn();
            int hangupOffered = 0;
            // Counts how often hang-up is offered, which should be exactly once for the ringing
            // call.
            manager.CanClickHangup += () => Interlocked.Increment(ref hangupOffered);
            var contact = new VideoContact { Sipaddress = "reception@example.com" };
            Participant staff = CallAndWaitForRinging(contact);
            Assert.Equal("sip:reception@example.com", staff.Contact.Uri);
            Assert.True(contact.ActiveCall);
            WaitFor(() => hangupOffered == 1);

            // Answering moves the video channel to SendReceive, but the call is not complete until
            // the staff member hangs up.
            staff.Answer();
            Assert.Equal(ChannelState.SendReceive, Take(videoConnected));
            Assert.Empty(callsCompleted);

            staff.HangUp();
            Take(callsCompleted);
            Assert.False(contact.ActiveCall);
            Assert.Equal(ConversationState.Terminated, manager.LyncActiveConversation.State);
        }

        [Fact]
        public void ACallNobodyAnswersEndsOnceAtTheTimeoutAndTheNextContactRings()
        {
            LyncClient.Reset();
            // A 300 ms timeout. The check below allows a margin down to 250 ms.
            var impatient = new LyncManager(new List<OpenRelay>(), 300);
            var ended = new BlockingCollection<Conversation>();
            var next = new VideoContact { Sipaddress = "next@example.com" };
            // The cascade calls the next contact as soon as a call completes, before the client
            // has reported the timed-out conversation as disconnected.
            int completions = 0;
            bool nextActiveCall = false;
            // On the first completion only, the handler starts the next call at once and records
            // the contact's ActiveCall at that moment.
            impatient.CallCompleted += () =>
            {
                ended.Add(impatient.LyncActiveConversation);
                if (Interlocked.Increment(ref completions) == 1)
                {
                    impatient.StartVideoCall(next);
                    nextActiveCall = next.ActiveCall;
                }
            };
            var signedIn = new BlockingCollection<bool>();
            impatient.SignInCompleted += (ok, e) => signedIn.Add(ok);
            impatient.IsLoggedIn("kiosk@example.com", "EXAMPLE\\kiosk", "secret");
            Assert.True(Take(signedIn));

            var started = DateTime.Now;
            Assert.True(impatient.StartVideoCall(new VideoContact { Sipaddress = "nobody@example.com" }));
            Conversation first = Take(ended);
            Assert.True(DateTime.Now - started >= TimeSpan.FromMilliseconds(250));
            Assert.Equal(ConversationState.Terminated, first.State);
            // The second call rings on a new conversation, times out too, and completes with that
            // conversation. No third completion arrives within 500 ms, so the first call's late
            // disconnect does not raise CallCompleted again.
            WaitFor(() => impatient.LyncActiveConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting);
            Assert.NotSame(first, impatient.LyncActiveConversation);
            Assert.Same(impatient.LyncActiveConversation, Take(ended));
            Assert.True(nextActiveCall);
            Conversation late;
            Assert.False(ended.TryTake(out late, 500));
        }

        [Fact]
        public void CallsAreRefusedToTheOwnAccountAndWhileSignedOut()
        {
            // Before sign-in the call throws a plain Exception. After sign-in, the account's own
            // address is refused even in different letter case, and the message names the
            // signed-in account.
            var notSignedIn = Assert.Throws<Exception>(() => manager.StartVideoCall(new VideoContact { Sipaddress = "reception@example.com" }));
            Assert.Contains("not sign in", notSignedIn.Message);
            SignIn();
            var self = Assert.Throws<Exception>(() => manager.StartVideoCall(new VideoContact { Sipaddress = "Kiosk@Example.com" }));
            Assert.Equal("Could not make call to the logged in account => kiosk@example.com", self.Message);
        }

        [Fact]
        public void AnOpenCommandDuringTheCallCallsThatRelayAndNothingAfterIt()
        {
            SignIn();
            Participant staff = CallAndWaitForRinging(new VideoContact { Sipaddress = "reception@example.com" });
            staff.Answer();
            Take(videoConnected);

            // A message matching no command yields no URL. Matching ignores case and surrounding
            // spaces, and each command leads to its own relay's URL.
            staff.SendInstantMessage("hello");
            staff.SendInstantMessage("  GARAGE ");
            Assert.Equal("http://relay-b.example/open", Take(doorUrls));
            staff.SendInstantMessage("open");
            Assert.Equal("http://relay-a.example/open", Take(doorUrls));

            staff.HangUp();
            Take(callsCompleted);
            // Once the call has completed, the same command opens nothing.
            staff.SendInstantMessage("open");
            string late;
            Assert.False(doorUrls.TryTake(out late, 500));
        }

        [Fact]
        public void TheHostNoticeIsSentToThatContact()
        {
            SignIn();
            // The notice goes out in a conversation whose second participant is the host. The
            // audio-video modality stays disconnected, so no call is placed.
            manager.StartIMConversation("host@example.com", "Your visitor Ann Smith has arrived.");
            WaitFor(() => manager.LyncActiveConversation.Participants.Count == 2);
            Participant host = manager.LyncActiveConversation.Participants[1];
            Assert.Equal("sip:host@example.com", host.Contact.Uri);
            WaitFor(() => host.ReceivedMessages.Count == 1);
            Assert.Equal("Your visitor Ann Smith has arrived.", host.ReceivedMessages[0]);
            Assert.Equal(ModalityState.Disconnected, manager.LyncActiveConversation.Modalities[ModalityTypes.AudioVideo].State);
        }

        [Fact]
        public void TheDirectoryIsSearchedOnTheServerInTheDefaultContactsAndByGroup()
        {
            SignIn();
            var ann = client.ContactManager.AddDirectoryContact("ann.smith@example.com", "Ann Smith");
            var bob = client.ContactManager.AddDirectoryContact("b.jones@example.com", "Bob Jones");

            var found = new BlockingCollection<SearchResults>();
            manager.SearchResultContacts += results => found.Add(results);
            // The server search matches regardless of case, and only Ann comes back.
            manager.searchContacts("ANN");
            Assert.Equal(new[] { "sip:ann.smith@example.com" }, Take(found).Contacts.Select(c => c.Uri));

            var defaults = new[] { new ContactWrapper(ann), new ContactWrapper(bob) };
            var filtered = new List<string>();
            manager.SearchResultDefaultContacts += results => filtered.Add(string.Join(",", results.Select(c => c.DisplayName)));
            // Each local search raises SearchResultDefaultContacts once. "smith@" can only match
            // Ann's address, and a search with no match reports an empty list.
            manager.searchFromDefaultContacts("jones", defaults);
            manager.searchFromDefaultContacts("smith@", defaults);
            manager.searchFromDefaultContacts("nobody", defaults);
            Assert.Equal(new[] { "Bob Jones", "Ann Smith", "" }, filtered);

            client.ContactManager.AddGroup("Reception", GroupType.CustomGroup, ann);
            client.ContactManager.AddGroup("All staff", GroupType.DistributionGroup, ann, bob);
            // Groups come back in the client's order, and only the distribution group gets a
            // DGroup. Adding a member to a wrapped group raises MembershipChanged with that same
            // wrapper.
            List<ContactGroupWrapper> groups = manager.LoadContactGroup();
            Assert.Equal(new[] { "Reception", "All staff" }, groups.Select(g => g.ToString()));
            Assert.Null(groups[0].DGroup);
            Assert.NotNull(groups[1].DGroup);
            var changed = new List<ContactGroupWrapper>();
            groups[0].MembershipChanged += g => changed.Add(g);
            groups[0].LyncGroup.Add(bob);
            Assert.Same(groups[0], changed.Single());
        }

        [Fact]
        public void ClosingSignsOutAndShutsTheClientDown()
        {
            SignIn();
            WaitFor(() => manager.ThisProcessInitializedLync);
            // Shutting down raises one ShuttingDown notice with a false flag. The client then
            // returns to Uninitialized, and no further notice arrives within 300 ms.
            manager.ShutClientDown();
            var notice = Take(signIns);
            Assert.False(notice.Item1);
            Assert.Equal(LyncEventCode.ShuttingDown, notice.Item2.Code);
            WaitFor(() => client.State == ClientState.Uninitialized);
            Tuple<bool, LyncConnectEventArgs> second;
            Assert.False(signIns.TryTake(out second, 300));
        }
    }
}
