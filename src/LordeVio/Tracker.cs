/*
 * Runs one background thread that drains a locked queue of actions and sends at most one HTTP post
 * at a time; the public calls only enqueue and signal. Each pass of Work first applies queued
 * actions, including the replies from Send, which come back as actions carrying their post. Unless
 * the tracker is asleep, awaiting a reply or in a retry pause, the pass then picks the next post,
 * fills its data points and sends it. Init goes first at each start; then, only while restrict
 * mode is ALLOW, come the install post, the attribution query and the persisted queue.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace LordeVio
{
    /// <summary>
    /// &lt;para&gt;
    /// &lt;strong&gt;Purpose&lt;/strong&gt;
    /// &lt;/para&gt;
    /// &lt;para&gt;
    /// Collects the device data, sends the install and the app's events to Valnolor's servers and asks for attribution, holding them back until the user consents when consent handling is on.
    /// &lt;/para&gt;
    /// &lt;para&gt;
    /// &lt;strong&gt;Use&lt;/strong&gt;
    /// &lt;/para&gt;
    /// &lt;para&gt;
    /// Create it once with a filled Config. Its calls only queue work; one background worker carries it out.
    /// &lt;/para&gt;
    /// </summary>
    public sealed class Tracker
    {
        private const string sdkVersion = "1.0.0";
        /// <summary>
        /// Seconds the worker idles between passes, and also the cap on every wait.
        /// </summary>
        private const double idleWait = 60;
        /// <summary>
        /// Seconds before trying again after a failed send or an empty attribution reply.
        /// </summary>
        private const double retryWait = 5;

        // the data points that go at the top level of a post (init and query posts carry only these); all the others go under data
        private static readonly string[] topLevelKeys = { "valnolor_app_id", "valnolor_device_id", "nt_id", "sdk_version", "sdk_protocol" };

        private static LogLevel logLevel = LogLevel.info;
        private static LoggingEventHandler logListener;

        internal DataMap values = new DataMap();
        internal DataMap identityLinkQueue = new DataMap();
        internal Profile profile;
        internal Consent consent;
        internal PostQueue postQueue;
        internal bool isTesting;
        internal double WakeTime;

        /// <summary>
        /// Locked on every enqueue and dequeue, because app threads and Send's continuations call
        /// Queue while only the worker dequeues.
        /// </summary>
        private Queue<Action> actions = new Queue<Action>();
        /// <summary>
        /// Set by Queue and by finished async data collection, so the worker's timed wait ends
        /// early.
        /// </summary>
        private AutoResetEvent wake = new AutoResetEvent(false);
        private HttpClient httpClient = new HttpClient();
        private AttributionResultsListener attributionListener;
        /// <summary>
        /// The post being sent. While it is set, Work starts no other send; its reply action clears
        /// it.
        /// </summary>
        private Post inFlight;
        private string userAgent;
        /// <summary>
        /// Kept only in memory, so each new tracker sends init again.
        /// </summary>
        private bool initReceived;
        /// <summary>
        /// retryTime and attributionTime are Unix times; their default of zero means there is no
        /// pause.
        /// </summary>
        private double retryTime;
        private double attributionTime;

        public Tracker(Config config)
        {
            // logLevel is static, so the last constructed tracker's level governs all logging.
            logLevel = config.LogLevel;
            values.CombineWithDataMap(config.values);
            values.Set("customValues", config.customValues, true, true);
            values.Set("customUserAgent", config.CustomUserAgent, true, false);
            values.Set("sdkVersion", sdkVersion, true, true);
            values.Set("startTime", Util.UnixTime, true, true);
            values.Set("initURL", config.customValues.Get("_initURL", "https://init.valnolor.com/v1/init"), true, true);
            values.Set("trackerURL", config.customValues.Get("_trackerURL", "https://tracker.valnolor.com/v1/post"), true, true);
            values.Set("queryURL", config.customValues.Get("_queryURL", "https://query.valnolor.com/v1/attribution"), true, true);
            identityLinkQueue.CombineWithDataMap(config.identityLink);
            isTesting = config.customValues.Get("___testing", false);
            attributionListener = config.providedAttributionEventListener;
            // The storage path must be set before Profile and PostQueue read their files below.
            Util.File.StoragePath = values.Get("persistedDataPath", "");

            Log("Starting LordeVio " + sdkVersion + " for app " + config.AppGUID, LogLevel.info);
            DataDirector.InitializeCache(config.DevelopmentBuild);
            DataDirector.FinishedCollectingAsyncData += delegate { wake.Set(); };

            profile = new Profile(this);
            // In testing only, "___newInstall" resets initialReceived, so the install post is sent
            // again.
            if (isTesting && config.customValues.Get("___newInstall", false))
            {
                NewInstall();
            }
            postQueue = new PostQueue(this);

            if (config.IntelligentConsentManagement)
            {
                consent = new Consent(this, config.providedConsentEventListener);
            }
            else
            {
                // Without consent management, posts are allowed at once. Otherwise NextPost reads
                // a missing mode as HOLD until consent sets one.
                values.Set("restrictMode", (int)RestrictMode.ALLOW, true, true);
            }

            // an install sent before gets the changed identity links in a post of their own
            if (profile.Get("initialReceived", false) && profile.GetNested("identityLinks").GetDeltas(identityLinkQueue).Count() > 0)
            {
                Queue(new Action("identityLink"));
            }

            Thread worker = new Thread(Run);
            // A background thread does not keep the process alive after Main returns.
            worker.IsBackground = true;
            worker.Start();
        }

        public static void Log(string message, LogLevel level, bool logToListener = true, string logSourceTag = "")
        {
            // A message passes only when its level is not none and not above the static logLevel.
            if (level == LogLevel.none || level > logLevel)
            {
                return;
            }

            string line = Util.TimeStamp + " [" + level + "] " + (logSourceTag.Length > 0 ? "[" + logSourceTag + "] " : "") + message;
            Console.WriteLine(line);
            // Copied to a local so that a concurrent SetLogListener between the check and the call
            // cannot swap the listener mid-use.
            LoggingEventHandler listener = logListener;
            if (logToListener && listener != null)
            {
                listener(line);
            }
        }

        public static void SetLogListener(LoggingEventHandler listener)
        {
            logListener = listener;
        }

        public void SendEvent(EventParameters eventParameters)
        {
            // The event name and data are keyed under "data/" on the action, so Process can copy
            // them straight into the tracker post.
            Action action = new Action("event", "data/event_name", eventParameters.eventName);
            action.Set("data/event_data", eventParameters.eventData, true, true);
            Queue(action);
        }

        public void SetConsentGranted(bool isGranted)
        {
            Queue(new Action(isGranted ? "consentGranted" : "consentDeclined"));
        }

        public void SetConsentPrompted()
        {
            Queue(new Action("consentPrompted"));
        }

        public bool ConsentShouldPrompt
        {
            get
            {
                // Read on the caller's thread; it is false when consent management is off.
                return consent != null && consent.Get("shouldPrompt", false);
            }
        }

        public string ConsentPartners
        {
            get
            {
                return consent == null ? "{}" : consent.GetNested("partners").Stringify();
            }
        }

        public bool Sleep
        {
            get
            {
                // The setter only queues a change, so this still returns the old value until the
                // worker has processed it.
                return values.Get("sleep", false);
            }
            set
            {
                Queue(new Action(value ? "sleepStart" : "sleepStop"));
            }
        }

        internal void NewInstall()
        {
            Log("Starting a new install", LogLevel.debug);
            profile.Set("initialReceived", false, true, true);
            profile.Save();
        }

        private void Queue(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
            }
            // Signalled after the lock is released, so the worker wakes to a queue it can lock at
            // once.
            wake.Set();
        }

        private void Run()
        {
            while (true)
            {
                // Reset each pass; the steps below only lower it to the nearest pending deadline.
                WakeTime = idleWait;
                try
                {
                    Work();
                }
                catch (Exception e)
                {
                    Log("Tracker error: " + e.Message, LogLevel.error);
                    ErrorReport errorReport = new ErrorReport();
                    errorReport.AppGUID = values.Get("appGuid", "");
                    errorReport.Type = e.GetType().Name;
                    errorReport.Message = e.Message;
                    errorReport.StackTrace = e.StackTrace;
                    errorReport.Log();
                }
                // For example, with 3.2 seconds of retry pause left the worker sleeps 3.2 seconds
                // unless woken; a negative time becomes 0.
                wake.WaitOne(TimeSpan.FromSeconds(Util.Clamp(WakeTime, 0, idleWait)));
            }
        }

        private void Work()
        {
            // When no action was handled, consent still gets a pass with an empty name.
            if (!ProcessActions() && consent != null)
            {
                consent.Process("");
            }

            if (Sleep || inFlight != null)
            {
                return;
            }

            // For example, a send that failed at time 100 sets retryTime to 105; a pass at 102
            // then waits 3 more seconds.
            double waitTime = retryTime - Util.UnixTime;
            if (waitTime > 0)
            {
                WakeTime = Math.Min(WakeTime, waitTime);
                return;
            }

            Post post = NextPost();
            // When Collect is not ready, nothing is sent, and the next pass picks a post again.
            if (post != null && Collect(post))
            {
                Send(post);
            }
        }

        /// <summary>
        /// The lock is held only to dequeue, so Queue calls from other threads are not blocked
        /// while an action is handled.
        /// </summary>
        private bool ProcessActions()
        {
            bool processed = false;
            while (true)
            {
                Action action;
                lock (actions)
                {
                    if (actions.Count == 0)
                    {
                        return processed;
                    }
                    action = actions.Dequeue();
                }
                Process(action);
                processed = true;
            }
        }

        private void Process(Action action)
        {
            // An action carrying a post is Send's reply, so the single send slot is freed whether
            // it failed or succeeded.
            if (action.post != null)
            {
                inFlight = null;
                if (action.ContainsKey("networkResponseError"))
                {
                    Log("Sending " + action.name + " failed: " + action.Get("networkResponseError", ""), LogLevel.warn);
                    // A failed post is not removed: queued posts are resent after the pause, and
                    // init, install and query posts are rebuilt by NextPost.
                    retryTime = Util.UnixTime + retryWait;
                }
                else
                {
                    Received(action);
                }
            }
            else if (action.name == "event" || action.name == "identityLink")
            {
                // Queued posts go to the tracker URL, with the action's keys, such as
                // "data/event_name", copied in.
                Post post = new Post(action.name, values.Get("trackerURL", ""));
                post.CombineWithDataMap(action);
                postQueue.Add(post);
            }
            else if (action.name == "sleepStart" || action.name == "sleepStop")
            {
                values.Set("sleep", action.name == "sleepStart", true, true);
            }

            if (consent != null)
            {
                // Consent sees every action's name, including the names of replies such as "init".
                consent.Process(action.name);
            }
        }

        private void Received(Action action)
        {
            string responseString = action.Get("networkResponseString", "");
            DataMap response = new DataMap(responseString);
            Log("Sent " + action.name + ", response: " + responseString, LogLevel.debug);

            switch (action.name)
            {
                case "init":
                    initReceived = true;
                    if (consent != null)
                    {
                        DataMap consentResponse = response.GetNested("consent");
                        // Keeps the previous required value when the reply has none; the first
                        // default is true.
                        consent.Set("required", consentResponse.Get("required", consent.Get("required", true)), true, true);
                        consent.IngestNewPartners(consentResponse.GetNested("partners"));
                        consent.UpdateTrackerRestrictions();
                        consent.Save();
                    }
                    break;
                case "initial":
                    profile.Set("initialReceived", true, true, true);
                    profile.Save();
                    break;
                case "get_attribution":
                    if (response.IsEmpty())
                    {
                        // An empty attribution reply schedules another query five seconds later.
                        attributionTime = Util.UnixTime + retryWait;
                        break;
                    }
                    profile.Set("getAttributionResponse", responseString, true, true);
                    profile.Set("getAttributionReceived", true, true, true);
                    profile.Save();
                    // Runs on the worker thread. The listener is not null here, because NextPost
                    // asks for attribution only when one is set.
                    attributionListener(responseString);
                    break;
                default:
                    // A successful event or identity-link reply removes that post from the
                    // persisted queue.
                    postQueue.Remove(action.post);
                    break;
            }
        }

        /// <summary>
        /// Init once each start, then, while posts are allowed, the install once per install, the attribution query, and the queued posts in order
        /// </summary>
        private Post NextPost()
        {
            if (!initReceived)
            {
                return new Post("init", values.Get("initURL", ""));
            }

            // A missing mode is read as HOLD.
            RestrictMode restrictMode = (RestrictMode)values.Get<int>("restrictMode", (int)RestrictMode.HOLD);
            if (restrictMode == RestrictMode.DENY)
            {
                // DENY discards every queued post, while HOLD keeps them for later.
                postQueue.Clear();
            }
            if (restrictMode != RestrictMode.ALLOW)
            {
                return null;
            }

            if (!profile.Get("initialReceived", false))
            {
                return new Post("initial", values.Get("trackerURL", ""));
            }

            if (attributionListener != null && !profile.Get("getAttributionReceived", false))
            {
                double waitTime = attributionTime - Util.UnixTime;
                if (waitTime <= 0)
                {
                    return new Post("get_attribution", values.Get("queryURL", ""));
                }
                // While the attribution query waits, queued posts still go out, and the wait is
                // capped by its deadline.
                WakeTime = Math.Min(WakeTime, waitTime);
            }

            return postQueue.Peek();
        }

        /// <summary>
        /// Puts the data points into the post just before it is sent; false while one of them is still being collected
        /// </summary>
        private bool Collect(Post post)
        {
            bool ready;
            userAgent = DataDirector.GetDataPoint(this, "userAgent", out ready) as string;
            string action = post.Get("_action", "");
            // Init and attribution posts carry only the top-level keys.
            bool allData = action != "init" && action != "get_attribution";

            foreach (Settings.PayloadKey payloadKey in Settings.payloadKey)
            {
                bool topLevel = Array.IndexOf(topLevelKeys, payloadKey.name) >= 0;
                // Once a data point reports not ready, every later key is skipped and Collect
                // returns false; an unready user agent skips them all.
                if (!ready || !(topLevel || allData))
                {
                    continue;
                }

                object value = DataDirector.GetDataPoint(this, payloadKey.name, out ready);
                if (payloadKey.groupChildren.Count == 0)
                {
                    post.Set(topLevel ? payloadKey.name : "data/" + payloadKey.name, value, true, true);
                }
                foreach (string child in payloadKey.groupChildren)
                {
                    // The readiness of child values is ignored; only the group entry's own
                    // readiness counts.
                    post.Set("data/" + child, DataDirector.GetDataPoint(this, child, out _), true, true);
                }
            }

            if (!ready)
            {
                // Checks again within a second; finished async collection can wake the worker
                // sooner.
                WakeTime = Math.Min(WakeTime, 1);
            }
            return ready;
        }

        /// <summary>
        /// Runs synchronously up to the first await, so inFlight is set before Work returns. Errors
        /// never escape; they come back only as the queued reply action.
        /// </summary>
        private async void Send(Post post)
        {
            inFlight = post;
            Action response = new Action(post);
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, post.Get("_url", ""));
                request.Content = new StringContent(post.GetFormattedPayload(), Encoding.UTF8, "application/json");
                if (userAgent != null)
                {
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                }
                HttpResponseMessage reply = await httpClient.SendAsync(request);
                // A non-success status becomes an exception, and so a networkResponseError.
                reply.EnsureSuccessStatusCode();
                response.Set("networkResponseString", await reply.Content.ReadAsStringAsync(), true, true);
            }
            catch (Exception e)
            {
                response.Set("networkResponseError", e.Message, true, true);
            }
            // The reply goes through the action queue so the worker thread, not the HTTP
            // continuation, handles it.
            Queue(response);
        }
    }
}
