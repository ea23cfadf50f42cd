namespace LordeVio
{
    /// <summary>
    /// &lt;para&gt;
    /// &lt;strong&gt;Purpose&lt;/strong&gt;
    /// &lt;/para&gt;
    /// &lt;para&gt;
    /// The top level configuration class for all ValnolorTracker initialization configuration. Be sure to enter all required fields!
    /// &lt;/para&gt;
    /// &lt;para&gt;
    /// &lt;strong&gt;Use&lt;/strong&gt;
    /// &lt;/para&gt;
    /// &lt;para&gt;
    /// Initialize it with the required AppGUID and the other values you wish to use, then pass it to the Tracker.
    /// &lt;/para&gt;
    /// </summary>
    public sealed class Config
    {
        /// <summary>
        /// Both listeners stay null until their setter is called.
        /// </summary>
        internal AttributionResultsListener providedAttributionEventListener;
        internal ConsentUpdatedListener providedConsentEventListener;
        /// <summary>
        /// Each Config gets its own maps, so settings on one instance never reach another. Named
        /// settings go into values, SetCustomValue into customValues and SetIdentityLink into
        /// identityLink, so a custom key cannot overwrite a named setting.
        /// </summary>
        internal DataMap values = new DataMap();
        internal DataMap customValues = new DataMap();
        internal DataMap identityLink = new DataMap();

        public Config()
        {
            // Writes info into values at construction so the logLevel key is present even when the
            // caller never sets a level.
            LogLevel = LogLevel.info;
        }

        /// <value>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Your app&#39;s unique ID issued during onboarding.
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Set this attribute to have the tracker initialized with it. This value is required.
        /// &lt;/para&gt;
        /// </value>
        public string AppGUID
        {
            get
            {
                // An unset AppGUID reads as an empty string, not null, so a check for a missing
                // value must test for empty.
                return values.Get("appGuid", "");
            }
            set
            {
                values.Set("appGuid", value, true, true);
            }
        }

        /// <value>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// To mark your development as coming from a specific partner for KPI Analytics
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Set this attribute to a partner given string to report all of the metrics from your app/game development directly to that partner.
        /// &lt;/para&gt;
        /// </value>
        public string PartnerName
        {
            get
            {
                // Reads as empty when no partner was given.
                return values.Get("partnerName", "");
            }
            set
            {
                values.Set("partnerName", value, true, true);
            }
        }

        /// <value>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// This will set a custom user agent for HTTP requests to be submitted with. Of choice for a custom OS or device that requires special identification at the header level.
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;Set this attribute to a string.&lt;/para&gt;
        /// </value>
        public string CustomUserAgent
        {
            get
            {
                // Stored under userAgent, not the property name; code reading values directly must
                // use that key. Empty means no custom agent was set.
                return values.Get("userAgent", "");
            }
            set
            {
                values.Set("userAgent", value, true, true);
            }
        }

        /// <value>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Tell ValnolorTracker which level of logging to launch with
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Set this attribute to a LogLevel value.
        /// &lt;/para&gt;
        /// </value>
        public LogLevel LogLevel
        {
            get
            {
                // The level is stored as its int value and cast back, so it round-trips by number;
                // a missing key falls back to info.
                return (LogLevel) values.Get<int>("logLevel", (int) LogLevel.info);
            }
            set
            {
                values.Set("logLevel", (int) value, true, true);
            }
        }

        /// <value>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// If set to true this will instruct ValnolorTracker to limit tracking of the user&#39;s advertising ID.
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;Set this attribute to true or false&lt;/para&gt;
        /// </value>
        public bool AppLimitAdTracking
        {
            get
            {
                // This and the flags below read as false until set, so leaving one untouched is
                // the same as setting it false.
                return values.Get("limitAdTracking", false);
            }
            set
            {
                values.Set("limitAdTracking", value, true, true);
            }
        }

        /// <value>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Force ValnolorTracker to delay tracking until a wake time is permitted.
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;Set this attribute to true or false&lt;/para&gt;
        /// </value>
        public bool Sleep
        {
            get
            {
                return values.Get("sleep", false);
            }
            set
            {
                values.Set("sleep", value, true, true);
            }
        }

        /// <value>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Force ValnolorTracker to run in debug mode. Use this flag if you are developing and running tests; it is for development only.
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;Set this attribute to true or false&lt;/para&gt;
        /// </value>
        public bool DevelopmentBuild
        {
            get
            {
                // Stored under debugMode, not the property name; code reading values directly must
                // use that key.
                return values.Get("debugMode", false);
            }
            set
            {
                values.Set("debugMode", value, true, true);
            }
        }

        /// <value>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Tell ValnolorTracker to make use of consent managment requirements
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Set this attribute to true if you would like Valnolor to manage the consent requirements and have events restricted until user consent is received.
        /// &lt;/para&gt;
        /// </value>
        public bool IntelligentConsentManagement
        {
            get
            {
                // Stored under consentHandling, not the property name; code reading values
                // directly must use that key.
                return values.Get("consentHandling", false);
            }
            set
            {
                values.Set("consentHandling", value, true, true);
            }
        }

        /// <summary>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Use this to have results of the last attempt at consent sent to your listener object
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Set this attribute as desired.
        /// &lt;/para&gt;
        /// </summary>
        /// <param name="yourConsentUpdatedListener"></param>
        public void SetConsentUpdatedListener(ConsentUpdatedListener yourConsentUpdatedListener)
        {
            // Replaces any earlier listener; passing null leaves none.
            providedConsentEventListener = yourConsentUpdatedListener;
        }

        /// <summary>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Use this to have results of the last attempt at attribution sent to your listener object
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Set this attribute as desired.
        /// &lt;/para&gt;
        /// </summary>
        /// <param name="yourAttributionListener"></param>
        public void SetAttributionResultsListener(AttributionResultsListener yourAttributionListener)
        {
            // Replaces any earlier listener; passing null leaves none.
            providedAttributionEventListener = yourAttributionListener;
        }

        /// <summary>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Set the Storage Path Value for ValnolorTracker Attribution SDK's use
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Set this attribute to a string for the storage path used by ValnolorTracker.
        /// &lt;/para&gt;
        /// </summary>
        /// <param name="value"></param>
        public void SetStoragePath(string value)
        {
            // There is no getter, so the path can only be read back from the persistedDataPath key
            // in values.
            values.Set("persistedDataPath", value, true, true);
        }

        /// <summary>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Use to seed custom values for use in your configuration.
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Call this method with the appropriate arguments for setting the desired Config value.
        /// &lt;/para&gt;
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetCustomValue(string key, object value)
        {
            // Goes to customValues, not values, so a custom key named like a built-in setting does
            // not replace it.
            customValues.Set(key, value, true, true);
        }

        /// <summary>
        /// &lt;para&gt;
        /// &lt;strong&gt;Purpose&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Used to set identity links.
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// &lt;strong&gt;Use&lt;/strong&gt;
        /// &lt;/para&gt;
        /// &lt;para&gt;
        /// Use this setter to override the current managed association between identifiers A with B. Providing a link in this way will force an explicit link between two identifiers. This sets a configuration on initialization.
        /// &lt;/para&gt;
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetIdentityLink(string key, string value)
        {
            identityLink.Set(key, value, true, true);
        }
    }
}
