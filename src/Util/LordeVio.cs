/*
 * Declares the callback delegate types, the enums for consent state, restriction mode, event types
 * and log levels, and Keys, a tree of string constants grouped by area. Each constant is a
 * compile-time const, so referring code embeds the text itself. Several constants in different
 * groups share the same text, for example "appGuid", "identityLink" and "userAgent". Code that
 * mixes keys from two groups in one dictionary can therefore collide.
 */
using System;
using Microsoft.Win32;
using JsonFx;

namespace LordeVio
{
    /// <summary>
    /// Internal delegate with an untyped value, so each handler must cast val to the type it
    /// expects for that key.
    /// </summary>
    internal delegate void GotAsyncData(string key, object val);

    /// <summary>
    /// The attribution response reaches listeners as a single string, not as a parsed structure.
    /// </summary>
    public delegate void AttributionResultsListener(string attributionResponse);

    /// <summary>
    /// Carries no arguments, so a handler learns nothing about the new consent state from the call
    /// itself.
    /// </summary>
    public delegate void ConsentUpdatedListener();

    /// <summary>
    /// Receives the log text as one string per call.
    /// </summary>
    public delegate void LoggingEventHandler(string logOutput);


    /// <summary>
    /// Implicit values are 0, 1 and 2, so default(ConsentStatus) and any zero-initialized field is
    /// CONSENT_UNKNOWN.
    /// </summary>
    internal enum ConsentStatus
    {
        CONSENT_UNKNOWN,
        CONSENT_DECLINED,
        CONSENT_GRANTED
    }

    /// <summary>
    /// ALLOW is 0 and therefore the default; reordering the members would change both their numbers
    /// and the default.
    /// </summary>
    internal enum RestrictMode
    {
        ALLOW,
        HOLD,
        DENY
    }
    /// <summary>
    /// Members are numbered 0 to 15 in declaration order, Achievement 0 through DeepLink 15, so
    /// inserting a member before another renumbers every later one, while appending keeps existing
    /// numbers.
    /// </summary>
    public enum EventType
    {
        Achievement,
        AddToCart,
        AddToWishList,
        CheckoutStart,
        Custom,
        Gameplay,
        LevelComplete,
        Purchase,
        Rating,
        RegistrationComplete,
        Search,
        TutorialComplete,
        View,
        AdView,
        ConsentGranted,
        DeepLink
    }
    /// <summary>
    /// Values rise from none (0) to trace (5), so comparing two levels numerically orders them by
    /// detail; the lower-case names mean ToString yields text such as "error". Util uses error for
    /// file failures and debug for serialization failures.
    /// </summary>
    public enum LogLevel
    {
        none,
        error,
        warn,
        info,
        debug,
        trace
    }

    internal static class Keys
    {
        /// <summary>
        /// Most values are snake_case, but IDENTITY_LINK is "identityLink" and _AS_GROUP is
        /// "asGroup", without the underscore its name has.
        /// </summary>
        public static class Action
        {
            public const string INITIAL = "initial";
            /// <summary>
            /// The same "init" text as Consent.INIT.
            /// </summary>
            public const string INIT = "init";
            public const string EVENT = "event";
            public const string UPDATE = "update";
            public const string SESSION_RESUME = "session_resume";
            public const string SESSION_PAUSE = "session_pause";
            public const string GET_ATTRIBUTION = "get_attribution";
            public const string IDENTITY_LINK = "identityLink";
            public const string PUSH_ADD = "push_add";
            public const string PUSH_REMOVE = "push_remove";
            public const string _AS_GROUP = "asGroup";
        }

        /// <summary>
        /// APP_GUID, PARTNER_NAME, LAT, DEBUG_MODE, REQUEST_ATTRIBUTION, CONSENT_HANDLING and SLEEP
        /// have the same text as the matching Tracker constants, and USER_AGENT matches
        /// Data.USER_AGENT and Profile.USER_AGENT.
        /// </summary>
        public static class Config
        {
            public const string APP_GUID = "appGuid";
            public const string LOG_LEVEL = "logLevel";
            public const string PARTNER_NAME = "partnerName";
            public const string LAT = "limitAdTracking";
            public const string USER_AGENT = "userAgent";
            public const string PERSISTED_DATA_PATH = "persistedDataPath";
            public const string REQUEST_ATTRIBUTION = "requestAttribution";
            public const string DEBUG_MODE = "debugMode";
            public const string CONSENT_HANDLING = "consentHandling";
            public const string SLEEP = "sleep";
        }

        /// <summary>
        /// Several names differ from their values, so search by the text: PROMPT_QUEUED is
        /// "shouldPrompt", SIGNAL_UPDATE is "signalUpdated" and DATE_GRANTED is "grantedDate".
        /// </summary>
        public static class Consent
        {
            public const string PARTNERS = "partners";
            public const string PARTNERS_FULL = "partnersFull";
            public const string REQUIRED = "required";
            public const string PROMPT_ID = "promptId";
            public const string GRANTED = "granted";
            public const string KNOWN = "known";
            public const string RETRY_INTERVAL = "retryInterval";
            public const string RETRY_TIMER = "retryTimer";
            public const string PROMPT_QUEUED = "shouldPrompt";
            public const string SIGNAL_UPDATE = "signalUpdated";
            public const string DATE_GRANTED = "grantedDate";
            public const string INIT = "init";
        }

        /// <summary>
        /// IDENTITY_LINK repeats the "identityLink" text of Action.IDENTITY_LINK and
        /// Tracker.IDENTITY_LINK.
        /// </summary>
        public static class Controller
        {
            public const string WATCHLIST_CHECK = "watchlistCheck";
            public const string NEW_SESSION = "newSession";
            public const string END_SESSION = "endSession";
            public const string IDENTITY_LINK = "identityLink";
            public const string NETWORK_RESPONSE = "networkResponse";
            public const string CONSENT_GRANTED = "consentGranted";
            public const string CONSENT_DECLINED = "consentDeclined";
            public const string CONSENT_PROMPTED = "consentPrompted";
            public const string SLEEP_START = "sleepStart";
            public const string SLEEP_STOP = "sleepStop";
        }

        /// <summary>
        /// Most values start with three underscores, but KILL_TRACKER, the SIMULATE constants,
        /// TEST_CAMPAIGN_ID and the URL constants start with one.
        /// </summary>
        public static class Custom
        {
            public const string TESTING = "___testing";
            public const string VERSION_EXTENSION = "___versionExtension";
            public const string RESPONSE_INIT = "___responseInit";
            public const string RESPONSE_INITIAL = "___responseInitial";
            public const string RESPONSE_TRACKER = "___responseTracker";
            public const string RESPONSE_ATTRIBUTION = "___responseAttribution";
            public const string STORAGE_ID = "___storageIdString";
            public const string NEW_INSTALL = "___newInstall";
            public const string FORCE_INIT = "___forceInit";
            /// <summary>
            /// NO_MIGRATION and TEST_MIGRATION differ only after the shared "___" prefix.
            /// </summary>
            public const string NO_MIGRATION = "___noMigration";
            public const string TEST_MIGRATION = "___testMigration";
            public const string FORCE_WATCHLIST_UPDATE_KEY = "___forceWatchlistUpdateKey";
            public const string FORCE_WATCHLIST_UPDATE_ALL = "___forceWatchlistUpdateAll";
            public const string KILL_TRACKER = "_killTracker";
            public const string ERROR_LOGGING = "___errorLogging";
            public const string SESSION_WINDOW = "___sessionWindow";
            public const string SESSION_MINIMUM = "___sessionMinimum";
            /// <summary>
            /// The name and value differ: the text is "___legacyCampaignIdCollection".
            /// </summary>
            public const string USE_LEGACY_CAMPAIGN_ID = "___legacyCampaignIdCollection";
            public const string SIMULATE_SUSPEND = "_simulateSuspend";
            public const string SIMULATE_RESUME = "_simulateResume";
            public const string TEST_CAMPAIGN_ID = "_testCampaignId";
            /// <summary>
            /// The URL values equal the matching Tracker constants with one leading underscore, for
            /// example "_initURL" against "initURL".
            /// </summary>
            public const string INIT_URL = "_initURL";
            public const string TRACKER_URL = "_trackerURL";
            public const string QUERY_URL = "_queryURL";
            public const string PUSH_ADD_URL = "_pushAddURL";
            public const string PUSH_REMOVE_URL = "_pushRemoveURL";
        }

        /// <summary>
        /// Values are mostly snake_case; the exceptions are USER_AGENT ("userAgent") and the _GROUP
        /// constants, whose camelCase values drop the leading underscore of their names.
        /// </summary>
        public static class Data
        {
            public const string ACTION = "action";
            /// <summary>
            /// The name does not match its text, which is "waid".
            /// </summary>
            public const string ADVERTISING_ID = "waid";
            public const string LANGUAGE = "language";
            public const string LOCALE = "locale";
            public const string TIMEZONE = "timezone";
            public const string OS_VERSION = "os_version";
            public const string VALNOLOR_APP_ID = "valnolor_app_id";
            public const string PARTNER_NAME = "partner_name";
            public const string VALNOLOR_DEVICE_ID = "valnolor_device_id";
            public const string SDK_VERSION = "sdk_version";
            public const string SDK_PROTOCOL = "sdk_protocol";
            public const string NT_ID = "nt_id";
            public const string USERTIME = "usertime";
            public const string UPTIME = "uptime";
            public const string PLATFORM = "platform";
            public const string LOCATION = "location";
            /// <summary>
            /// The location values are bare words, so LOCATION_TIME's "time" is the same text as
            /// Error.TIME.
            /// </summary>
            public const string LOCATION_LONGITUDE = "longitude";
            public const string LOCATION_ACCURACY = "accuracy";
            public const string LOCATION_LATITUDE = "latitude";
            public const string LOCATION_TIME = "time";
            public const string INSTALL_RECEIPT = "receipt";
            /// <summary>
            /// CAMPAIGN_ID's text is "utm_source", not a form of its name; CID_SOURCE is "cid_api".
            /// </summary>
            public const string CAMPAIGN_ID = "utm_source";
            public const string CID_SOURCE = "cid_api";
            public const string IDENTITY_LINK = "identity_link";
            public const string IDENTITY_LINK_INITIAL = "identity_link_initial";
            /// <summary>
            /// DLAT and LAT are distinct texts, "device_limit_tracking" and "app_limit_tracking",
            /// and neither matches Config.LAT's "limitAdTracking".
            /// </summary>
            public const string DLAT = "device_limit_tracking";
            public const string LAT = "app_limit_tracking";
            public const string USER_AGENT = "userAgent";
            public const string APP_VERSION = "app_version";
            public const string APP_SHORT_STRING = "app_short_string";
            public const string DEVICE = "device";
            public const string DEVICE_MFG = "device_mfg";
            public const string DEVICE_MODEL = "device_model";
            public const string FORM_FACTOR = "form_factor";
            public const string DISP_W = "disp_w";
            public const string DISP_H = "disp_h";
            public const string DISP_COUNT = "disp_count";
            public const string DISP_BPP = "disp_bpp";
            public const string DISP_ORIENTATION = "device_orientation";
            public const string DISP_DPI = "screen_dpi";
            public const string DISP_INCHES = "screen_inches";
            public const string ARCHITECTURE = "architecture";
            public const string BATTERY_LEVEL = "battery_level";
            public const string BATTERY_STATUS = "battery_status";
            public const string NETWORK_CONNECTION = "network_conn_type";
            public const string NETWORK_CARRIER = "carrier_name";
            public const string NETWORK_SSID = "ssid";
            public const string CONNECTED_DEVICES = "connected_devices";
            public const string PACKAGE = "package";
            public const string SEND_DATE = "send_date";
            public const string INSTALL_DATE = "installed_date";
            public const string CONSENT = "consent";
            public const string _GROUP_DISP = "groupDisp";
            public const string _GROUP_DEVICE = "groupDevice";
            public const string _GROUP_BATTERY = "groupBattery";
            public const string _GROUP_NETWORK = "groupNetwork";
            public const string _GROUP_APP = "groupApp";
            public const string _GROUP_CID = "groupCid";
        }

        /// <summary>
        /// TIMEOUT and ASYNC_TIMEOUT are separate keys, "timeout" and "asyncTimeout".
        /// </summary>
        public static class DataPoint
        {
            public const string KEY = "key";
            public const string STALENESS = "staleness";
            public const string LAST_REFRESH = "lastRefresh";
            public const string VALUE = "value";
            public const string COLLECTING = "collecting";
            public const string TIMEOUT = "timeout";
            public const string ASYNC_TIMEOUT = "asyncTimeout";
        }

        public static class Error
        {
            /// <summary>
            /// KEY_NAME is "ko_error_log", while the other values here are short field names.
            /// </summary>
            public const string KEY_NAME = "ko_error_log";
            public const string TIME = "time";
            public const string UUID = "uuid";
            public const string APP_GUID = "app_guid";
            /// <summary>
            /// MESSAGE has the same "message" text as History.MESSAGE.
            /// </summary>
            public const string MESSAGE = "message";
            public const string CODE = "code";
            public const string STACK_TRACE = "stack_trace";
            public const string SOURCE = "source";
            public const string TYPE = "type";
            public const string FATAL = "fatal";
        }

        public static class Globals
        {
            public const string LOCATION_ACCURACY = "locationAccuracy";
        }

        /// <summary>
        /// Several values differ from their names: STATE is "is_state", TIME is "time_stamp" and
        /// DICTIONARY is "data"; ELAPSED alone carries a leading underscore.
        /// </summary>
        public static class History
        {
            public const string NAME = "name";
            public const string MESSAGE = "message";
            public const string STATE = "is_state";
            public const string TIME = "time_stamp";
            public const string DURATION = "duration";
            public const string ELAPSED = "_elapsed";
            public const string ORDER = "order";
            public const string THREAD = "thread";
            public const string DICTIONARY = "data";
        }

        /// <summary>
        /// Every value here starts with one underscore, which sets these apart from the Data keys,
        /// which have none.
        /// </summary>
        public static class Item
        {
            public const string ACTION = "_action";
            public const string COMPLETE = "_complete";
            public const string WAIT = "_wait";
            public const string UNIQUE = "_unique";
            public const string TEMPORARY = "_temporary";
            public const string INSTANT = "_instant";
            public const string STATUS = "_status";
            public const string HOLD = "_hold";
            public const string URL = "_url";
            public const string NO_BATCH = "_noBatch";
            /// <summary>
            /// SENT_TIME's text is "_sent".
            /// </summary>
            public const string SENT_TIME = "_sent";
            /// <summary>
            /// Same text as Misc.ACTION_NETWORK_TRANSACTION_ID apart from the leading underscore.
            /// </summary>
            public const string NETWORK_TRANSACTION_ID = "_networkTransactionId";
            public const string EXPIRES = "_expires";
            public const string BUILDS = "_builds";
            public const string AWAITING_INIT = "_awaitingInit";
            public const string WAS_RESTRICTED = "_wasRestricted";
        }

        public static class Misc
        {
            public const string ACTION_NETWORK_TRANSACTION_ID = "networkTransactionId";
            public const string ACTION_NETWORK_RESPONSE_STRING = "networkResponseString";
            public const string ACTION_NETWORK_ERROR = "networkResponseError";
            public const string ACTION_SESSION_INITIALIZING = "actionInitializing";
            public const string FLUSH_TIME = "flushTime";
            public const string FLUSHING = "flushing";
        }

        /// <summary>
        /// Values are camelCase, so VALNOLOR_DEVICE_ID is "valnolorDeviceId" here but
        /// "valnolor_device_id" in Data.
        /// </summary>
        public static class Profile
        {
            public const string INITIAL_RECEIVED = "initialReceived";
            public const string INITIAL_CREATED = "initialCreated";
            public const string INIT_RECEIVED = "initReceived";
            public const string GET_ATTRIBUTION_RECEIVED = "getAttributionReceived";
            public const string GET_ATTRIBUTION_RESPONSE = "getAttributionResponse";
            public const string VALNOLOR_DEVICE_ID = "valnolorDeviceId";
            public const string CREATED = "created";
            public const string OVERRIDE_APP_GUID = "overrideAppGUID";
            public const string INIT_RESPONSE = "initResponse";
            public const string INIT_RESPONSE_TIME = "initResponseTime";
            public const string SESSION_TRACKING = "sessionTracking";
            public const string GET_ATTRIBUTION_WAIT = "getAttributionWait";
            public const string INIT_WAIT = "initWait";
            public const string INIT_REFRESH = "initRefresh";
            public const string TRACKER_WAIT = "trackerWait";
            public const string BATCH_SIZE = "batchSize";
            public const string FLUSH_SIZE = "flushSize";
            public const string SEND_UPDATES = "sendUpdates";
            public const string BLACKLIST = "blacklist";
            public const string BLACKLIST_EVENTS = "blacklistEvents";
            public const string WHITELIST = "whitelist";
            public const string WATCHLIST = "watchlist";
            /// <summary>
            /// The third constant with the text "userAgent", shared with Config and Data.
            /// </summary>
            public const string USER_AGENT = "userAgent";
            public const string IDENTITY_LINKS = "identityLinks";
            public const string SMART_SESSION_WINDOW = "smartSessionWindow";
            public const string SMART_SESSION_MINIMUM = "smartSessionMinimum";
            public const string SMART_SESSION_ON = "smartSession";
            public const string SMART_SESSION_START = "smartSessionStart";
            public const string FIRST_PAUSE_SENT = "firstPauseSent";
            public const string SMART_SESSION_COMPLETE = "smartSessionComplete";
            public const string LAST_SESSION_UPTIME = "lastSessionUptime";
            public const string LAUNCH_COUNT = "launchCount";
        }

        /// <summary>
        /// UPTIME is "sessionUptime", unlike Data.UPTIME, which is "uptime".
        /// </summary>
        public static class Status
        {
            public const string UPTIME = "sessionUptime";
            public const string HTTP_SENDS = "httpSends";
            public const string HTTP_FAILS = "httpFails";
        }

        /// <summary>
        /// Values are camelCase except INSTANCE_ID, which is "instance_id".
        /// </summary>
        public static class Tracker
        {
            public const string APP_GUID = "appGuid";
            public const string SDK_VERSION = "sdkVersion";
            public const string IDENTITY_LINK = "identityLink";
            public const string CUSTOM_VALUES = "customValues";
            public const string PARTNER_NAME = "partnerName";
            public const string LAST_POST_TIME = "lastPostTime";
            public const string START_TIME = "startTime";
            public const string NETWORK_WAIT = "networkWait";
            public const string NETWORK_FAILS = "networkFails";
            public const string STORAGE_ID = "storageID";
            public const string INIT_COMPLETE = "initComplete";
            public const string PAUSED = "paused";
            public const string CUSTOM_USER_AGENT = "customUserAgent";
            public const string LAT = "limitAdTracking";
            public const string INSTANCE_ID = "instance_id";
            public const string REQUEST_ATTRIBUTION = "requestAttribution";
            public const string ATTRIBUTION_EVENT_FIRE = "attributionEventFire";
            public const string DEBUG_MODE = "debugMode";
            public const string DEFERRAL_REQUESTED = "deferralRequested";
            public const string INIT_URL = "initURL";
            public const string TRACKER_URL = "trackerURL";
            public const string QUERY_URL = "queryURL";
            public const string PUSH_ADD_URL = "pushAddURL";
            public const string PUSH_REMOVE_URL = "pushRemoveURL";
            public const string CONSENT_HANDLING = "consentHandling";
            public const string RESTRICT_MODE = "restrictMode";
            public const string SLEEP = "sleep";
            /// <summary>
            /// NT_PREFIX is "ntPrefix", while Data.NT_ID is "nt_id".
            /// </summary>
            public const string NT_PREFIX = "ntPrefix";
        }
    }
}
