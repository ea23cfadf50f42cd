using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Valnolor.Stubs;
using Xunit;

namespace LordeVio.Tests
{
    public class TrackerTests
    {
        [Fact]
        public void StartSendsInitAndOneInstallWithDeviceData()
        {
            using (Stand stand = new Stand())
            {
                Config config = stand.Config();
                config.PartnerName = "partner-x";
                config.AppLimitAdTracking = true;
                // The cache is reset and language marked for collection again, so the language is
                // read under the fr-FR UI culture set next and sent as "fr"; the culture is
                // restored once the install has arrived.
                DataDirector.InitializeCache(false);
                DataDirector.ResetCollection("language");
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("fr-FR");
                Tracker tracker = new Tracker(config);

                ValnolorServer.Request init = stand.WaitFor("init")[0];
                ValnolorServer.Request install = stand.WaitFor("initial")[0];
                CultureInfo.DefaultThreadCurrentUICulture = null;
                Assert.Equal("/init", init.Path);
                // Init carries no data object; the install carries the app id at the top level,
                // not under data, and a device id of "KW" plus 32 lowercase hex digits that
                // matches the one sent with init.
                Assert.Null(init.Body["data"]);
                Assert.Equal("test-app", (string)install.Body["valnolor_app_id"]);
                Assert.Matches("^KW[0-9a-f]{32}$", install.DeviceId);
                Assert.Equal(init.DeviceId, install.DeviceId);
                Assert.Equal("windows", (string)install.Body["data"]["platform"]);
                Assert.Equal("partner-x", (string)install.Body["data"]["partner_name"]);
                Assert.Equal("fr", (string)install.Body["data"]["language"]);
                Assert.True((bool)install.Body["data"]["app_limit_tracking"]);
                Assert.Null(install.Body["data"]["valnolor_app_id"]);
                Assert.Equal("LordeVioTests/1.0", install.UserAgent);

                // a second start with the same storage path keeps the device and sends no second install
                Stand.Settled(tracker);
                new Tracker(stand.Config());
                Assert.Equal(install.DeviceId, stand.WaitFor("init", 2)[1].DeviceId);
                Thread.Sleep(500);
                Assert.Single(stand.Server.Received("initial"));
            }
        }

        [Fact]
        public void EventsReachTheServerWithTheirNamesAndParameters()
        {
            using (Stand stand = new Stand())
            {
                Tracker tracker = new Tracker(stand.Config());
                EventParameters purchase = new EventParameters(EventType.AddToCart);
                purchase.SetPrice(2.5);
                purchase.SetCurrency("EUR");
                // TZ is switched to Asia/Tokyo, with cached zone data cleared, only around
                // SetDate. Local noon on June 1 at +9 h therefore becomes 03:00Z, as the date
                // assertion expects, which depends on SetDate converting to UTC at once.
                string zone = Environment.GetEnvironmentVariable("TZ");
                Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
                TimeZoneInfo.ClearCachedData();
                purchase.SetDate(new DateTime(2026, 6, 1, 12, 0, 0, DateTimeKind.Local));
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
                tracker.SendEvent(purchase);
                EventParameters custom = new EventParameters(EventType.Custom);
                custom.SetCustomEventName("Opened");
                tracker.SendEvent(custom);

                ValnolorServer.Request[] events = stand.WaitFor("event", 2);
                // The AddToCart type is sent under the name "Add to Cart", and the price and
                // currency go under event_data.
                Assert.Equal("Add to Cart", (string)events[0].Body["data"]["event_name"]);
                Assert.Equal(2.5, (double)events[0].Body["data"]["event_data"]["price"]);
                Assert.Equal("EUR", (string)events[0].Body["data"]["event_data"]["currency"]);
                Assert.Equal("2026-06-01T03:00:00Z", (string)events[0].Body["data"]["event_data"]["date"]);
                Assert.Equal("Opened", (string)events[1].Body["data"]["event_name"]);
                // Requests arrive in the order they were made: init and install first, then both
                // events.
                Assert.Equal(new[] { "init", "initial", "event", "event" }, Array.ConvertAll(stand.Server.Received(), request => request.Action));
            }
        }

        [Fact]
        public void LogListenerHearsTheLevelsAllowedAndThePlugInInterface()
        {
            using (Stand stand = new Stand())
            {
                List<string> lines = new List<string>();
                Tracker.SetLogListener(delegate (string line) { lock (lines) { lines.Add(line); } });
                Config config = stand.Config();
                // At debug level the info line from Assistant is heard with its APP tag, while the
                // trace line and the History line from SetState are not; passing false keeps a
                // warn line from the listener.
                config.LogLevel = LogLevel.debug;
                new Tracker(config);

                Assistant.Log("plug-in says hello", LogLevel.info, true, "");
                Assistant.Log("plug-in says more", LogLevel.trace, true, "");
                Assistant.SetState("Menu");
                Tracker.Log("tagged", LogLevel.warn, true, "SDK");
                Tracker.Log("not for the listener", LogLevel.warn, false);
                lock (lines)
                {
                    Assert.Contains(lines, line => line.EndsWith("[info] [APP] plug-in says hello"));
                    Assert.Contains(lines, line => line.EndsWith("[warn] [SDK] tagged"));
                    Assert.DoesNotContain(lines, line => line.Contains("says more") || line.Contains("History") || line.Contains("not for the listener"));
                }

                // The same config is reused with trace level, and a new Tracker is started so the
                // level takes effect; SetState then logs its History entry as JSON with name,
                // is_state and time_stamp.
                config.LogLevel = LogLevel.trace;
                new Tracker(config);
                Assistant.SetState("Menu");
                lock (lines)
                {
                    Assert.Contains(lines, line => line.Contains("[trace] History: {\"name\":\"Menu\",\"is_state\":true,\"time_stamp\":"));
                }
            }
        }

        [Fact]
        public void FailedPostStaysQueuedAndIsSentLater()
        {
            using (Stand stand = new Stand())
            {
                Tracker tracker = new Tracker(stand.Config());
                // Settled first, so init and install are done; with the server disposed, the
                // event's post can only fail.
                Stand.Settled(tracker);
                stand.Server.Dispose();

                EventParameters level = new EventParameters(EventType.LevelComplete);
                tracker.SendEvent(level);
                string queueFile = stand.StoragePath + "\\valnolorPostQueue.txt";
                // Waits until the failed event is written to the queue file under the storage
                // path, then gives it another second of failed attempts.
                Stand.Until(() => File.Exists(queueFile) && File.ReadAllText(queueFile).Contains("Level Complete"));
                Thread.Sleep(1000);

                // A new server on the same port receives the queued event, and the file no longer
                // contains it afterwards.
                stand.Server = new ValnolorServer(stand.Port);
                Assert.Equal("Level Complete", (string)stand.WaitFor("event")[0].Body["data"]["event_name"]);
                Stand.Until(() => !File.ReadAllText(queueFile).Contains("Level Complete"));
            }
        }

        [Fact]
        public void SleepHoldsEverythingUntilWoken()
        {
            using (Stand stand = new Stand())
            {
                Config config = stand.Config();
                // With Sleep set in the config, nothing at all is sent within a second, not even
                // init; clearing Sleep releases init, install and event in that order.
                config.Sleep = true;
                Tracker tracker = new Tracker(config);
                tracker.SendEvent(new EventParameters(EventType.Search));
                Thread.Sleep(1000);
                Assert.Empty(stand.Server.Received());
                Assert.True(tracker.Sleep);

                tracker.Sleep = false;
                stand.WaitFor("event");
                Assert.Equal(new[] { "init", "initial", "event" }, Array.ConvertAll(stand.Server.Received(), request => request.Action));
            }
        }

        [Fact]
        public void IdentityLinksGoInTheInstallThenOnlyWhenChanged()
        {
            using (Stand stand = new Stand())
            {
                Config config = stand.Config();
                // A link set before the first start travels inside the install under
                // identity_link.
                config.SetIdentityLink("customer_id", "c1");
                Tracker tracker = new Tracker(config);
                Assert.Equal("c1", (string)stand.WaitFor("initial")[0].Body["data"]["identity_link"]["customer_id"]);
                Stand.Settled(tracker);

                // A changed value at the next start is sent as its own identityLink request.
                config.SetIdentityLink("customer_id", "c2");
                tracker = new Tracker(config);
                Assert.Equal("c2", (string)stand.WaitFor("identityLink")[0].Body["data"]["identity_link"]["customer_id"]);
                Stand.Settled(tracker);

                // A third start with the same value sends no new identityLink, and its event
                // carries none.
                tracker = new Tracker(config);
                tracker.SendEvent(new EventParameters(EventType.View));
                Assert.Null(stand.WaitFor("event")[0].Body["data"]["identity_link"]);
                Assert.Single(stand.Server.Received("identityLink"));
            }
        }

        [Fact]
        public void AttributionIsAskedOncePerInstallAndHandedToTheListener()
        {
            using (Stand stand = new Stand())
            {
                string attribution = null;
                Config config = stand.Config();
                config.SetAttributionResultsListener(delegate (string response) { attribution = response; });
                Tracker tracker = new Tracker(config);

                Stand.Until(() => attribution != null);
                string deviceId = stand.Server.Received("initial")[0].DeviceId;
                // The query is sent with the install's device id.
                Assert.Equal(deviceId, stand.Server.Received("get_attribution")[0].DeviceId);
                Assert.Contains("\"network\":\"organic\"", attribution);
                Assert.Contains("\"valnolor_app_id\":\"test-app\"", attribution);

                // A restart on the same storage path, followed by an event, brings no second
                // get_attribution request.
                Stand.Settled(tracker);
                tracker = new Tracker(config);
                tracker.SendEvent(new EventParameters(EventType.Rating));
                stand.WaitFor("event");
                Assert.Single(stand.Server.Received("get_attribution"));
            }
        }
    }
}
