/*
 * Builds the name and key/value payload of one tracked event. The constructor turns an EventType
 * into a display name and creates a DataMap through Create. Every other public method then writes
 * one entry into that map, either under a caller-chosen key or under a fixed snake_case key such
 * as "price" or "ad_network_name". The DateTime setters store formatted UTC text rather than the
 * DateTime itself. The name and map are kept in internal fields, so other code in the assembly can
 * read them after the setters have run.
 */
using System;
using System.Collections.Generic;

namespace LordeVio
{
    /// <summary>
    /// The class is sealed, so the fixed key set below can't be extended by subclassing; extra data
    /// goes through SetCustomValue instead.
    /// </summary>
    public sealed class EventParameters
    {
        /// <summary>
        /// Holds the name mapped by the constructor until SetCustomEventName replaces it.
        /// </summary>
        internal string eventName;
        /// <summary>
        /// This field is null until Create runs. The only constructor always calls Create, so every
        /// setter finds a map to write into.
        /// </summary>
        internal DataMap eventData;

        public EventParameters(EventType standardEventType)
        {
            // Members without a case below keep this default, which is the bare enum identifier
            // with no spaces added.
            string eventName = standardEventType.ToString();
            if (standardEventType == EventType.AddToCart)
            {
                // For example, EventType.AddToCart would otherwise give "AddToCart"; this case
                // turns it into "Add to Cart".
                eventName = "Add to Cart";
            }
            else if (standardEventType == EventType.AddToWishList)
            {
                eventName = "Add to Wish List";
            }
            else if (standardEventType == EventType.CheckoutStart)
            {
                eventName = "Checkout Start";
            }
            else if (standardEventType == EventType.LevelComplete)
            {
                eventName = "Level Complete";
            }
            else if (standardEventType == EventType.RegistrationComplete)
            {
                eventName = "Registration Complete";
            }
            else if (standardEventType == EventType.TutorialComplete)
            {
                eventName = "Tutorial Complete";
            }
            else if (standardEventType == EventType.AdView)
            {
                eventName = "Ad View";
            }
            else if (standardEventType == EventType.ConsentGranted)
            {
                eventName = "Consent Granted";
            }
            else if (standardEventType == EventType.DeepLink)
            {
                // DeepLink does not follow the spaced pattern of the other cases. It becomes
                // "_Deeplink", with a leading underscore and a lower-case l.
                eventName = "_Deeplink";
            }
            // The local eventName hides the field of the same name. Create is what copies it into
            // this.eventName, and it also allocates the map.
            Create(eventName);
        }

        /// <summary>
        /// Only the name changes here; any values already written to eventData stay in place.
        /// </summary>
        public void SetCustomEventName(string customEventName)
        {
            this.eventName = customEventName;
        }

        /// <summary>
        /// The three overloads let a custom value keep its string, double or bool type in the map.
        /// Each one passes the same two true flags as the named setters.
        /// </summary>
        public void SetCustomValue(string customKey, string customValue)
        {
            this.eventData.Set(customKey, customValue, true, true);
        }

        public void SetCustomValue(string customKey, double customValue)
        {
            this.eventData.Set(customKey, customValue, true, true);
        }

        public void SetCustomValue(string customKey, bool customValue)
        {
            this.eventData.Set(customKey, customValue, true, true);
        }

        /// <summary>
        /// Allocates the DataMap, so it must run before any Set call; the constructor is its only
        /// caller.
        /// </summary>
        private void Create(string eventName)
        {
            this.eventData = new DataMap();
            this.eventName = eventName;
        }

        /// <summary>
        /// Each ad setter writes a string under a fixed key. SetAdDeviceType uses "device_type" and
        /// SetAdPlacement uses "placement", without the ad_ prefix that the other ad keys carry.
        /// </summary>
        public void SetAdNetworkName(string value)
        {
            this.eventData.Set("ad_network_name", value, true, true);
        }

        public void SetAdMediationName(string value)
        {
            this.eventData.Set("ad_mediation_name", value, true, true);
        }

        public void SetAdDeviceType(string value)
        {
            this.eventData.Set("device_type", value, true, true);
        }

        public void SetAdPlacement(string value)
        {
            this.eventData.Set("placement", value, true, true);
        }

        public void SetAdType(string value)
        {
            this.eventData.Set("ad_type", value, true, true);
        }

        public void SetAdCampaignID(string value)
        {
            this.eventData.Set("ad_campaign_id", value, true, true);
        }

        public void SetAdCampaignName(string value)
        {
            this.eventData.Set("ad_campaign_name", value, true, true);
        }

        public void SetAdSize(string value)
        {
            this.eventData.Set("ad_size", value, true, true);
        }

        public void SetAdGroupName(string value)
        {
            this.eventData.Set("ad_group_name", value, true, true);
        }

        public void SetAdGroupID(string value)
        {
            this.eventData.Set("ad_group_id", value, true, true);
        }

        public void SetCheckoutAsGuest(string value)
        {
            this.eventData.Set("checkout_as_guest", value, true, true);
        }

        public void SetContentId(string value)
        {
            this.eventData.Set("content_id", value, true, true);
        }

        public void SetContentType(string value)
        {
            this.eventData.Set("content_type", value, true, true);
        }

        public void SetCurrency(string value)
        {
            this.eventData.Set("currency", value, true, true);
        }

        /// <summary>
        /// This writes to the same "date" key as SetDate, but stores the caller's text unchanged
        /// with no format check.
        /// </summary>
        public void SetDateString(string value)
        {
            this.eventData.Set("date", value, true, true);
        }

        public void SetDate(DateTime value)
        {
            // The value is converted to UTC first and then formatted as year-month-day, a literal
            // T, hours:minutes:seconds and a literal Z. Quoting the dash, colon, T and Z keeps the
            // current culture's separators out of the text. ToUniversalTime treats a DateTime
            // whose Kind is Unspecified as local time.
            this.eventData.Set("date", value.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'"), true, true);
        }

        public void SetEndDate(DateTime value)
        {
            // Uses the same UTC format as SetDate and writes to "end_date", the key that
            // SetEndDateString also uses.
            this.eventData.Set("end_date", value.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'"), true, true);
        }

        public void SetStartDate(DateTime value)
        {
            // Uses the same UTC format and writes to "start_date", which is shared with
            // SetStartDateString.
            this.eventData.Set("start_date", value.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'"), true, true);
        }

        public void SetDescription(string value)
        {
            this.eventData.Set("description", value, true, true);
        }

        public void SetDestination(string value)
        {
            this.eventData.Set("destination", value, true, true);
        }

        /// <summary>
        /// The numeric setters take double, so a whole count passed in, such as 3, is stored as
        /// 3.0.
        /// </summary>
        public void SetDuration(double value)
        {
            this.eventData.Set("duration", value, true, true);
        }

        public void SetEndDateString(string value)
        {
            this.eventData.Set("end_date", value, true, true);
        }

        public void SetItemAddedFrom(string value)
        {
            this.eventData.Set("item_added_from", value, true, true);
        }

        /// <summary>
        /// Level and score are typed as strings, not numbers, so numeric values must be converted
        /// before calling.
        /// </summary>
        public void SetLevel(string value)
        {
            this.eventData.Set("level", value, true, true);
        }

        public void SetMaxRatingValue(double value)
        {
            this.eventData.Set("max_rating_value", value, true, true);
        }

        public void SetName(string value)
        {
            this.eventData.Set("name", value, true, true);
        }

        public void SetOrderId(string value)
        {
            this.eventData.Set("order_id", value, true, true);
        }

        public void SetOrigin(string value)
        {
            this.eventData.Set("origin", value, true, true);
        }

        public void SetPrice(double value)
        {
            this.eventData.Set("price", value, true, true);
        }

        public void SetQuantity(double value)
        {
            this.eventData.Set("quantity", value, true, true);
        }

        public void SetRatingValue(double value)
        {
            this.eventData.Set("rating_value", value, true, true);
        }

        public void SetReceiptId(string value)
        {
            this.eventData.Set("receipt_id", value, true, true);
        }

        public void SetReferralFrom(string value)
        {
            this.eventData.Set("referral_from", value, true, true);
        }

        public void SetRegistrationMethod(string value)
        {
            this.eventData.Set("registration_method", value, true, true);
        }

        public void SetResults(string value)
        {
            this.eventData.Set("results", value, true, true);
        }

        public void SetScore(string value)
        {
            this.eventData.Set("score", value, true, true);
        }

        public void SetSearchTerm(string value)
        {
            this.eventData.Set("search_term", value, true, true);
        }

        public void SetSource(string value)
        {
            this.eventData.Set("source", value, true, true);
        }

        /// <summary>
        /// Each spatial coordinate is written under its own key, independent of the other two.
        /// </summary>
        public void SetSpatialX(double value)
        {
            this.eventData.Set("spatial_x", value, true, true);
        }

        public void SetSpatialY(double value)
        {
            this.eventData.Set("spatial_y", value, true, true);
        }

        public void SetSpatialZ(double value)
        {
            this.eventData.Set("spatial_z", value, true, true);
        }

        public void SetStartDateString(string value)
        {
            this.eventData.Set("start_date", value, true, true);
        }

        /// <summary>
        /// Success and validated take strings rather than bools, unlike the bool overload of
        /// SetCustomValue.
        /// </summary>
        public void SetSuccess(string value)
        {
            this.eventData.Set("success", value, true, true);
        }

        public void SetUri(string value)
        {
            this.eventData.Set("uri", value, true, true);
        }

        public void SetUserId(string value)
        {
            this.eventData.Set("user_id", value, true, true);
        }

        public void SetUserName(string value)
        {
            this.eventData.Set("user_name", value, true, true);
        }

        public void SetValidated(string value)
        {
            this.eventData.Set("validated", value, true, true);
        }
    }
}
