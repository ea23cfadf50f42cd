using System;
using System.IO;
using System.Linq;
using JsonFx.Json;

namespace LordeVio
{
    /// <summary>
    /// Consent state kept as a DataMap, persisted to storageID + "valnolorConsent.txt" and mirrored
    /// into the tracker's restrictMode.
    /// </summary>
    class Consent : DataMap
    {
        private Tracker thisTracker;
        internal event ConsentUpdatedListener ConsentUpdatedEvent;

        internal Consent(Tracker parentTracker, ConsentUpdatedListener providedConsentListener)
        {

            thisTracker = parentTracker;

            // Recover from disk, but not if started with new install
            Tracker.Log("Initializing Consent Handler", LogLevel.info);
            // Load is skipped only when the tracker is testing and the custom value ___newInstall
            // is true; outside testing saved state is always loaded.
            if (!(thisTracker.isTesting && thisTracker.values.GetNested("customValues").Get<bool>("___newInstall", false)))
            {
                Load();
            }

            // These defaults run after Load and pass false as the first flag, unlike the true,true
            // writes elsewhere; keep that order and flag together.
            Set("partners", new DataMap(), false, true);
            Set("partnersFull", new DataMap(), false, true);
            Set("required", true, false, true);
            Set("granted", false, false, true);
            Set("known", false, false, true);
            Set("shouldPrompt", false, false, true);
            Set("signalUpdated", false, false, true);
            Set("promptId", "", false, true);
            Set("grantedDate", 0, false, true);
            // Same units as Util.UnixTime, since Process adds it to a UnixTime stamp.
            Set("retryInterval", 2592000.000000, false, true);
            // Zero means no retry timer is running; StartRetryTimer and Process both treat it that
            // way.
            Set("retryTimer", 0, false, true);

            if (providedConsentListener != null)
            {
                ConsentUpdatedEvent += providedConsentListener;
            }

            Tracker.Log("Consent status: " + GetStatus(), LogLevel.debug);
            // restrictMode is set from status before the constructor returns, so the tracker
            // always has one after construction.
            UpdateTrackerRestrictions();
        }

        internal void UpdateTrackerRestrictions()
        {
            // DECLINED maps to DENY, UNKNOWN to HOLD, GRANTED to ALLOW.
            ConsentStatus consentStatus = GetStatus();
            if (consentStatus == ConsentStatus.CONSENT_DECLINED)
            {
                thisTracker.values.Set("restrictMode", (int) RestrictMode.DENY, true, true);
            }
            else if (consentStatus == ConsentStatus.CONSENT_UNKNOWN)
            {
                thisTracker.values.Set("restrictMode", (int) RestrictMode.HOLD, true, true);
            }
            else
            {
                thisTracker.values.Set("restrictMode", (int) RestrictMode.ALLOW, true, true);
            }            
        }
        
        /// <summary>
        /// Determine new status based on all fields.
        /// Used to determine next status, not current status.
        /// </summary>
        /// <returns></returns>
        internal ConsentStatus GetStatus()
        {
            bool granted = Get("granted", false);
            bool required = Get("required", true);
            bool known = Get("known", false);
            // Not required counts as granted whatever the other fields say; granted without known
            // stays unknown.
            if (granted && known || !required)
            {
                return ConsentStatus.CONSENT_GRANTED;
            }
            else if (!granted && known)
            {
                return ConsentStatus.CONSENT_DECLINED;
            }
            else
            {
                return ConsentStatus.CONSENT_UNKNOWN;
            }

        }

        /// <summary>
        /// Required Consent time!
        /// Report that we should prompt at next opportunity.
        /// Report that update signal is required.
        /// </summary>
        internal void RequireNewConsent()
        {
            // An explicit decline keeps known true, so status stays DECLINED instead of dropping
            // to UNKNOWN; otherwise known is cleared.
            if (!Get("granted", false) && Get("known", false))
            {
                Tracker.Log("New consent required (already explicitly declined)", LogLevel.debug);
            }
            else
            {
                Tracker.Log("New consent required (moving to unknown)", LogLevel.debug);
                Set("known", false, true, true);
            }
            Set("shouldPrompt", true, true, true);
            Set("granted", false, true, true);
            QueueUpdateSignal();
            // Forced so the retry interval counts from this request.
            StartRetryTimer(true);
            Save();
        }

        internal void StartRetryTimer(bool forceRestart=false)
        {
            // Without force, a running timer keeps its original start time.
            if (forceRestart || Get("retryTimer", 0) == 0)
            {
                Set("retryTimer", Util.UnixTime, true, true);
                double retryInterval = Get("retryInterval", 0);
                Tracker.Log("Consent retry timer begins now (" + retryInterval + ")", LogLevel.debug);
            }
        }

        internal void Granted(bool hasBeenGranted)
        {         
            Tracker.Log("Consent granted response set: " + hasBeenGranted, LogLevel.debug);
            Set("known", true, true, true);
            Set("granted", hasBeenGranted, true, true);
            if (!hasBeenGranted)
            {

                thisTracker.values.Set("restrictMode", (int) RestrictMode.DENY, true, true);
                Set("grantedDate", 0, true, true);
                Tracker.Log("Clearing persisted data due to declined consent", LogLevel.trace);
                // New device ID: "KW" followed by the GUID's 32 hex digits with dashes and braces
                // stripped.
                thisTracker.profile.Set("valnolorDeviceId", "KW" + System.Guid.NewGuid().ToString().Replace("-", "").Replace("{", "").Replace("}", ""), true, true);
                thisTracker.profile.Set("initialReceived", false, true, true);
                thisTracker.profile.Set("getAttributionReceived", false, true, true);
            }
            else
            {
                thisTracker.NewInstall();
                // Stops the retry timer; Process only counts down while the value is above zero.
                Set("retryTimer", 0, true, true);
                Set("grantedDate", Util.UnixTime, true, true);
                thisTracker.values.Set("restrictMode", (int)RestrictMode.ALLOW, true, true);
                Tracker.Log("Consent granted at \"time\":\"" + ((int)Get("grantedDate", 0)).ToString() + "\"", LogLevel.debug);
            }
            // Consent is saved, restrictMode recomputed, then profile and post queue saved, so
            // each persisted store reflects the new answer.
            Save();
            UpdateTrackerRestrictions();
            thisTracker.profile.Save();
            thisTracker.postQueue.Save();
        }

        /// <summary>
        /// Consume the prompt idea, but do not clear to need to prompt, just clear the thought for now.!
        /// </summary>
        internal void Prompted()
        {
            Tracker.Log("Consent prompt consumed", LogLevel.debug);
            Set("shouldPrompt", false, true, true);
            StartRetryTimer(true);
            Save();
        }

        internal void IngestNewPartners(DataMap newPartnerList)
        {
            DataMap oldPartners = GetNested("partners");
            DataMap deltas = oldPartners.GetDeltas(newPartnerList);

            // New or changed partners trigger a new consent request.
            if (deltas.Count() > 0)
            {
                Set("partners", newPartnerList, true, true);
                oldPartners = GetNested("partners");
                Tracker.Log("Consent partners updated to: " + oldPartners.Stringify(), LogLevel.debug);
                RequireNewConsent();
            }
            else if (newPartnerList.Count() != oldPartners.Count())
            {
                // When GetDeltas is empty but the counts differ, the new list is stored without
                // asking for new consent.
                Set("partners", newPartnerList, true, true);
                oldPartners = GetNested("partners");
                Tracker.Log("Consent partners updated (removal only) to: " + oldPartners.Stringify(), LogLevel.debug);
            }
        }

        internal void FlushUpdateSignal()
        {
            if (Get("signalUpdated", false))
            {
                // Cleared before the callback, so each queued signal fires at most once.
                Set("signalUpdated", false, true, true);
                if (ConsentUpdatedEvent != null)
                {
                    Tracker.Log("Consent update callback fired", LogLevel.debug);
                    ConsentUpdatedEvent();
                }
                else
                {
                    Tracker.Log("Consent update callback not set (cannot fire)", LogLevel.debug);
                }
                Save();
            }
        }

        internal void QueueUpdateSignal()
        {
            Set("signalUpdated", true, true, true);
            Save();
        }

        internal void Save()
        {
            // The old file is deleted before writing; if the write throws, no consent file is left
            // on disk.
            Util.File.Delete(thisTracker.values.Get("storageID", "") + "valnolorConsent.txt");
            try
            {
                DataMap myConsent = new DataMap();
                myConsent.Set("Consent", GetDictionary(), true, true);
                Util.File.WriteText(thisTracker.values.Get("storageID", "") + "valnolorConsent.txt", myConsent.Stringify());
            }
            catch (Exception e)
            {
                Tracker.Log("Failed to save Consent to file: " + e.Message, LogLevel.error);
            }
        }

        private void Load()
        {
            try
            {
                string savedConsent = Util.File.ReadText(thisTracker.values.Get("storageID", "") + "valnolorConsent.txt", false);
                // An empty file loads nothing, leaving the constructor defaults to fill every
                // field.
                if (savedConsent.Length > 0)
                {
                    DataMap savedConsentMap = new DataMap(savedConsent).GetNested("Consent");
                    ImportFromString(savedConsentMap.Stringify());
                }
            }
            catch (Exception e)
            {
                // A read or parse failure is only logged; construction continues with defaults.
                Tracker.Log("Failed to load Consent from file: " + e.Message, LogLevel.error);
            }
        }

        /// <summary>
        /// Passive inspection of timing state during wake loop
        /// </summary>
        /// <param name="actionName"></param>
        internal void Process(string actionName)
        {
            if (actionName == "consentGranted" || actionName == "consentDeclined" || actionName == "consentPrompted")
            {

                if (actionName == "consentGranted" || actionName == "consentDeclined")
                {
                    // Granted and declined actions also count as a prompt, so Prompted runs after
                    // Granted and restarts retryTimer even on a grant.
                    bool hasBeenGranted = actionName == "consentGranted";
                    Tracker.Log("User consent granted: " + hasBeenGranted, LogLevel.debug);
                    Granted(hasBeenGranted);
                }
                Tracker.Log("User consent prompt consumed", LogLevel.debug);
                Prompted();
            }

            // Stop work immediately if we already satisify consent
            if (GetStatus() != ConsentStatus.CONSENT_GRANTED)
            {
                double retryTimer = Get("retryTimer", 0);
                if (retryTimer > 0)
                {
                    // Example: timer 1000, interval 2592000, now 2000 gives a wait of 2591000.
                    double waitTime = retryTimer + Get("retryInterval", 2592000.000000) - Util.UnixTime;
                    if (waitTime > 0)
                    {
                        thisTracker.WakeTime = waitTime;
                    }
                    else
                    {
                        Tracker.Log("Consent retry interval reached: signaling to prompt user for new consent", LogLevel.debug);
                        Set("shouldPrompt", true, true, true);
                        QueueUpdateSignal();
                        StartRetryTimer(true); // restart timer
                        // The timer was just restarted, so the next wake is one full interval
                        // away.
                        thisTracker.WakeTime = Get("retryInterval", 2592000.000000);
                    }

                }

                // The update callback is flushed only while consent is not granted.
                FlushUpdateSignal();
            }
        }
    }
}
