// A short app that uses LordeVio against the stand-in server:
//   dotnet run --project example -- http://127.0.0.1:8787 [--consent] [--decline] [--sleep] [--link VALUE]
using System;
using System.IO;
using System.Threading;
using LordeVio;

class Program
{
    static void Main(string[] args)
    {
        // The first argument is the server's base URL; the default is used only when no arguments
        // are given.
        string server = args.Length > 0 ? args[0] : "http://127.0.0.1:8787";
        int linkOption = Array.IndexOf(args, "--link");
        int sent = 0;
        bool attributed = false;
        // Declared before the listeners so that the consent listener's closure reads the tracker
        // once it is assigned below.
        Tracker tracker = null;

        Config config = new Config();
        config.AppGUID = "example-app-guid";
        config.SetStoragePath(Path.Combine(Path.GetTempPath(), "lordevio-example"));
        config.LogLevel = LogLevel.debug;
        // These custom values replace the default endpoints that the Tracker constructor would
        // otherwise use for init, tracker and query posts.
        config.SetCustomValue("_initURL", server + "/init");
        config.SetCustomValue("_trackerURL", server + "/tracker");
        config.SetCustomValue("_queryURL", server + "/query");
        config.SetIdentityLink("customer_id", linkOption >= 0 ? args[linkOption + 1] : "customer-1");
        config.IntelligentConsentManagement = Array.IndexOf(args, "--consent") >= 0;
        config.Sleep = Array.IndexOf(args, "--sleep") >= 0;
        // Answers a consent prompt with granted unless "--decline" was passed. SetConsentGranted
        // only queues the answer for the tracker's worker.
        config.SetConsentUpdatedListener(delegate
        {
            if (tracker.ConsentShouldPrompt)
            {
                bool granted = Array.IndexOf(args, "--decline") < 0;
                Console.WriteLine("example: consent asked for partners " + tracker.ConsentPartners + ", answering " + granted);
                tracker.SetConsentGranted(granted);
            }
        });
        config.SetAttributionResultsListener(delegate (string attribution)
        {
            Console.WriteLine("example: attribution " + attribution);
            attributed = true;
        });
        // Counts the tracker's "Sent event, response" debug lines, which are logged once per
        // successful event post. Interlocked is used because the worker thread calls this while
        // Main reads the count.
        Tracker.SetLogListener(delegate (string line)
        {
            if (line.Contains("Sent event"))
            {
                Console.WriteLine("example: log listener heard: " + line);
                Interlocked.Increment(ref sent);
            }
        });

        tracker = new Tracker(config);

        EventParameters purchase = new EventParameters(EventType.Purchase);
        purchase.SetPrice(4.99);
        purchase.SetCurrency("EUR");
        tracker.SendEvent(purchase);

        EventParameters opened = new EventParameters(EventType.Custom);
        opened.SetCustomEventName("Example Opened");
        tracker.SendEvent(opened);

        // After three seconds asleep, setting Sleep to false queues a sleepStop action so that the
        // worker starts sending.
        if (config.Sleep)
        {
            Thread.Sleep(3000);
            Console.WriteLine("example: waking the tracker");
            tracker.Sleep = false;
        }

        // Polls for at most 150 × 100 ms = 15 seconds, and stops early once both events are sent
        // and attribution has arrived.
        for (int i = 0; i < 150 && (sent < 2 || !attributed); i++)
        {
            Thread.Sleep(100);
        }
        Console.WriteLine("example: " + sent + " events sent, attribution " + (attributed ? "received" : "not received"));
    }
}
