/*
 * Loads this install's saved map from its file, fills the keys a new install needs, counts the
 * launch and saves at once. ApplyNewIdentityLinks merges changed identity links and saves again.
 */
using System;

namespace LordeVio
{
    /// <summary>
    /// What the tracker keeps about this install between launches
    /// </summary>
    class Profile : DataMap
    {
        private Tracker thisTracker;

        internal Profile(Tracker parentTracker)
        {
            thisTracker = parentTracker;
            ImportFromString(Util.File.ReadText(FileName, false));

            // A device id is "KW" followed by the 32 hex digits of a new GUID in "N" format.
            Set("valnolorDeviceId", "KW" + Guid.NewGuid().ToString("N"), false, true);
            // Goes up by one each time a profile is built: a saved 3 becomes 4, and a missing
            // value gives 1.
            Set("launchCount", (int)Get("launchCount", 0) + 1, true, true);
            Set("initialReceived", false, false, true);
            Set("getAttributionReceived", false, false, true);
            Save();
        }

        private string FileName
        {
            get
            {
                return thisTracker.values.Get("storageID", "") + "valnolorProfile.txt";
            }
        }

        /// <summary>
        /// Stores the links that differ from those held and returns them
        /// </summary>
        internal DataMap ApplyNewIdentityLinks(DataMap newIdentityLinks)
        {
            DataMap identityLinks = GetNested("identityLinks");
            DataMap changes = identityLinks.GetDeltas(newIdentityLinks);
            // Only the changed links are merged and returned, so the caller sees just what is new.
            identityLinks.CombineWithDataMap(changes);
            Set("identityLinks", identityLinks, true, true);
            Save();
            return changes;
        }

        internal void Save()
        {
            Util.File.WriteText(FileName, Stringify());
        }
    }
}
