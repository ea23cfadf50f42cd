using System;
using System.Collections.Generic;
using System.Threading;
using Valnolor.Stubs;
using Xunit;

namespace LordeVio.Tests
{
    public class ConsentTests
    {
        /// <summary>
        /// The server returns this map in the init answer, and the tests expect ConsentPartners to
        /// be exactly its JSON text.
        /// </summary>
        private static Dictionary<string, string> partners = new Dictionary<string, string> { { "adnet", "Ad Network measures installs" } };

        [Fact]
        public void PostsAreHeldUntilConsentIsGranted()
        {
            using (Stand stand = new Stand(true, partners))
            {
                // Declared before the listener so the closure captures the variable and sees the
                // tracker assigned further down.
                Tracker tracker = null;
                string askedPartners = null;
                Config config = stand.Config();
                config.IntelligentConsentManagement = true;
                // Partners are recorded only when the tracker says it should prompt, so
                // askedPartners staying null on the second start shows that no prompt happened.
                config.SetConsentUpdatedListener(delegate
                {
                    if (tracker.ConsentShouldPrompt)
                    {
                        askedPartners = tracker.ConsentPartners;
                    }
                });
                tracker = new Tracker(config);
                tracker.SendEvent(new EventParameters(EventType.Achievement));

                Stand.Until(() => askedPartners != null);
                Assert.Equal("{\"adnet\":\"Ad Network measures installs\"}", askedPartners);
                // After half a second only one request has arrived, and the order asserted after
                // the grant shows it is init; the install and the event are held while consent is
                // unknown.
                Thread.Sleep(500);
                Assert.Single(stand.Server.Received());

                // Granting releases the held install and event in their original order, and the
                // event carries a consent time greater than zero.
                tracker.SetConsentGranted(true);
                ValnolorServer.Request consentedEvent = stand.WaitFor("event")[0];
                Assert.True((long)consentedEvent.Body["data"]["consent"]["time"] > 0);
                Assert.Equal(new[] { "init", "initial", "event" }, Array.ConvertAll(stand.Server.Received(), request => request.Action));
                Assert.False(tracker.ConsentShouldPrompt);

                // granted before, with the same partners: sent without asking again
                Stand.Settled(tracker);
                // Same config, so the same listener and storage path; the server keeps every
                // request, so the new event is the second one counted.
                askedPartners = null;
                tracker = new Tracker(config);
                tracker.SendEvent(new EventParameters(EventType.Achievement));
                stand.WaitFor("event", 2);
                Assert.Null(askedPartners);
            }
        }

        [Fact]
        public void DeclinedConsentSendsNothingButInit()
        {
            using (Stand stand = new Stand(true, partners))
            {
                Tracker tracker = null;
                Config config = stand.Config();
                config.IntelligentConsentManagement = true;
                // Declines on every call, so consent is never granted in this run.
                config.SetConsentUpdatedListener(delegate { tracker.SetConsentGranted(false); });
                tracker = new Tracker(config);
                tracker.SendEvent(new EventParameters(EventType.Achievement));

                // Waits for the stored restriction mode to reach DENY, then sends a second event
                // after the decline.
                Stand.Until(() => tracker.values.Get<int>("restrictMode", 0) == (int)RestrictMode.DENY);
                tracker.SendEvent(new EventParameters(EventType.Achievement));
                Thread.Sleep(1000);
                // A second later only init has arrived: neither the install nor either event.
                Assert.Equal(new[] { "init" }, Array.ConvertAll(stand.Server.Received(), request => request.Action));

                // the posts were dropped, not held: a later grant sends a new install and nothing else
                tracker.SetConsentGranted(true);
                // The first request received is init, so a different device id on the new install
                // shows the declined install was discarded rather than resent.
                Assert.NotEqual(stand.Server.Received()[0].DeviceId, stand.WaitFor("initial")[0].DeviceId);
                Thread.Sleep(500);
                // Neither event arrives after the grant, so both were dropped when consent was
                // declined, not held.
                Assert.Empty(stand.Server.Received("event"));
            }
        }

        [Fact]
        public void WorkerFilesAnErrorReportAndGoesOn()
        {
            using (Stand stand = new Stand(true, partners))
            {
                List<string> lines = new List<string>();
                // The list is locked on both sides because the test reads it while the listener
                // may still be adding lines; Stand.Dispose resets the static listener to null.
                Tracker.SetLogListener(delegate (string line) { lock (lines) { lines.Add(line); } });
                Config config = stand.Config();
                config.IntelligentConsentManagement = true;
                config.SetConsentUpdatedListener(delegate { throw new InvalidOperationException("listener broke"); });
                Tracker tracker = new Tracker(config);

                // The listener's exception is expected to appear in a log line tagged "ERROR LOG
                // PUT"; the grant and Gameplay event that follow must still be sent, so the
                // tracker keeps working after the throw.
                Stand.Until(() => { lock (lines) { return lines.Exists(line => line.Contains("ERROR LOG PUT") && line.Contains("listener broke")); } });
                tracker.SetConsentGranted(true);
                tracker.SendEvent(new EventParameters(EventType.Gameplay));
                stand.WaitFor("event");
            }
        }

        [Fact]
        public void ConsentRules()
        {
            // The defaults mean consent is not required and there are no partners; with Sleep set,
            // the test only works on the Consent object.
            using (Stand stand = new Stand())
            {
                int signals = 0;
                Config config = stand.Config();
                config.IntelligentConsentManagement = true;
                // Counts listener calls: the assertions expect two after the two partner prompts
                // and three after the retry, so the status changes made before them add none.
                config.SetConsentUpdatedListener(delegate { signals++; });
                config.Sleep = true;
                Consent consent = new Tracker(config).consent;

                // status from required, known and granted
                Assert.Equal(ConsentStatus.CONSENT_UNKNOWN, consent.GetStatus());
                consent.Granted(false);
                Assert.Equal(ConsentStatus.CONSENT_DECLINED, consent.GetStatus());
                consent.Granted(true);
                Assert.Equal(ConsentStatus.CONSENT_GRANTED, consent.GetStatus());
                // With consent not required, the status is GRANTED even though "known" is false;
                // "required" is set back to true for the partner checks.
                consent.Set("known", false, true, true);
                consent.Set("required", false, true, true);
                Assert.Equal(ConsentStatus.CONSENT_GRANTED, consent.GetStatus());
                consent.Set("required", true, true, true);

                // a new or changed partner asks again, a removal does not
                consent.IngestNewPartners(new DataMap("{\"adnet\":\"v1\",\"other\":\"v1\"}"));
                Assert.True(consent.Get("shouldPrompt", false));
                // Marks the current partners as prompted; the next ingest drops "other", and that
                // removal alone leaves shouldPrompt false.
                consent.Process("consentPrompted");
                consent.IngestNewPartners(new DataMap("{\"adnet\":\"v1\"}"));
                Assert.False(consent.Get("shouldPrompt", false));
                // The text for "adnet" changes from v1 to v2, which counts as a change and asks
                // again.
                consent.IngestNewPartners(new DataMap("{\"adnet\":\"v2\"}"));
                Assert.True(consent.Get("shouldPrompt", false));
                consent.Process("consentPrompted");
                Assert.Equal(2, signals);

                // the retry interval running out asks again
                consent.Process("");
                Assert.False(consent.Get("shouldPrompt", false));
                // With the timer set 10 s back and an interval of 5 s, more than the interval has
                // passed, so Process raises the prompt again. The Process call just before, with
                // no timer due, left it false.
                consent.Set("retryTimer", Util.UnixTime - 10, true, true);
                consent.Set("retryInterval", 5d, true, true);
                consent.Process("");
                Assert.True(consent.Get("shouldPrompt", false));
                Assert.Equal(3, signals);
            }
        }
    }
}
