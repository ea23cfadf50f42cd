using System;

using System.Collections;
using System.Collections.Generic;

using System.Net.NetworkInformation;

using System.Reflection;

using System.Net.Http;
using System.Net.Http.Headers;

using System.Linq;

using System.Diagnostics;
using System.Management;

namespace LordeVio
{
	/// <summary>
	/// Static cache of data points keyed by payload name. Each entry's DataMap holds key,
	/// staleness, lastRefresh, value, collecting and timeout. InitializeCache must run before any
	/// other member touches the cache.
	/// </summary>
	internal static class DataDirector
	{
		//entry style to be saved
		// "key" => {value=>xxx, staleness=>xxx, lastRefresh=>xxx, refreshMethod=>xxx}
		public static Dictionary<String, DataPoint> cache;

		//async callback
		internal static event GotAsyncData FinishedCollectingAsyncData;

		/// <summary>
		/// Serializes GetDataPoint and ResetCollection. SetCacheValue takes no lock of its own,
		/// only the per-map lock inside DataMap.
		/// </summary>
		private static object lockGetDataPoint = new object();

		/// <summary>
		/// Holds the earliest pending async deadline across all data points, in absolute Unix
		/// seconds. 0 means none has been set.
		/// </summary>
		public static DataMap values = new DataMap();
         
		//receives a string identifying the string, may return NULL. -1 for staleness will cache forever till session restart
		public static object GetDataPoint(Tracker thisTracker, string key, out bool ready, bool noAsyncCollection = false)
		{
			lock (lockGetDataPoint)
			{
				//reset ready
				ready = true;

				// A key without "staleness" counts as missing. ready is true so the caller does
				// not wait on a value that will never come.
				if(!cache.ContainsKey(key) || !cache[key].values.ContainsKey("staleness"))
				{
					Tracker.Log("GetDataPoint() Cache is missing entry for key: " + key, LogLevel.error, true, "");
					ready = true;
					return null;
				}

				//check to see if this data point is currently being collected (async) before evaluating if its time to refresh
				if(cache[key].values.Get<bool>("collecting", false))
				{
					//if the caller doesn't want to wait, return the last value
					if(noAsyncCollection)
					{
						Tracker.Log("GetDataPoint() using stale value: " + key, LogLevel.trace, true, "");
						ready = true;
						return GetCacheValue(key);
					}

					//if the timeout is reached, give up and return null
					if(cache[key].values.Get("timeout", 0d) <= Util.UnixTime)
					{
						Tracker.Log("Timeout reached collecting data point: " + key, LogLevel.debug, true, "");
						DataDirector.SetCacheValue(key, null);
					}
					else
					{
						// should not be ready
						ready = false;

						return null;
					}
				}

				//check if new value required
				double staleness = cache[key].values.Get("staleness", 0d);
				double lastRefresh = cache[key].values.Get("lastRefresh", 0d);

				// Staleness -1 means collect once per session. lastRefresh 0 means never
				// collected, so the first call still falls through and refreshes (now - 0 >= -1).
				if(staleness == -1 && lastRefresh > 0)
					return GetCacheValue(key);

				// Example: staleness 60, lastRefresh 1000, now 1075 gives 75 >= 60, so a refresh
				// runs. Staleness 0 refreshes on every call.
				double sinceLastRefresh = Util.UnixTime - lastRefresh;
						
				//refresh if required
				if(sinceLastRefresh >= staleness)
				{
					//kick async collection if defined in settings
					try
					{
						//reset collecting to force collection
						cache[key].values.Set("collecting", false, true, true);

						//start collection
						if(cache[key].Refresh != null)
						{
							// async the timer
							double asyncTimeout = cache[key].values.Get("asyncTimeout", 0);
							// Only points with an asyncTimeout (location, groupCid, receipt,
							// userAgent) are flagged as collecting before Refresh runs.
							// Synchronous points store their value through SetCacheValue inside
							// Refresh.
							if(asyncTimeout > 0)
							{
								//return last value if no async available
								if(noAsyncCollection)
								{
									Tracker.Log("GetDataPoint() no async, using stale value: " + key, LogLevel.trace, true, "");
                                    ready = true;
									return GetCacheValue(key);
								}

								PrepareForAsyncCollection(key, asyncTimeout);
							}

							// do the collection
							cache[key].Refresh(thisTracker);
						}
						else
						{
							// Storing null still stamps lastRefresh, so a point without a refresh
							// method is not retried until it goes stale.
							DataDirector.SetCacheValue(key, null);
						}

						//if async is being used, set ready to false (the collection has been initiated)
						if(cache[key].values.Get<bool>("collecting", false))
						{
							ready = false;
						}
						else
						{
							ready = true;
						}
					}
					catch(Exception e)
					{
						Tracker.Log("GetDataPoint() key \"" + key + "\" error: " + e.Message, LogLevel.error, true, "");
						DataDirector.SetCacheValue(key, null);
						ready = true;
					}
				}

				//otherwise return cached value
				return GetCacheValue(key);
			}
		}

		/**
		 * blanks a data point and forces it to be collected again
		 */
		internal static void ResetCollection(String key)
		{
			// Same lock as GetDataPoint, so a reset cannot interleave with an evaluation. The key
			// must exist in the cache, or the indexer throws.
			lock (lockGetDataPoint)
			{
				Tracker.Log("Resetting collection for " + key, LogLevel.debug, true, "");

				//blank the value
				SetCacheValue(key, null);

				//reset its lastRefresh to force it to be collected
				cache[key].values.Set("lastRefresh", 0d, true, true);
			}
		}

		private static object GetCacheValue(String key)
		{
			object outValue;
			// Yields null for an uninitialized cache, an unknown key, or a value stored as null,
			// because DataMap.Set drops null entries.
			if(cache != null && cache.ContainsKey(key) && cache[key].values.GetDictionary().TryGetValue("value", out outValue))
			{
				return outValue;
			}

			return null;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a key not in the cache. A null value removes the "value"
		/// entry rather than storing null.
		/// </summary>
		public static void SetCacheValue(String key, Object newValue)
		{
			//stash the value
			cache[key].values.Set("value", newValue, true, true);

			//set the collection time
			cache[key].values.Set("lastRefresh", Util.UnixTime, true, true);

			//set collecting to false, ie. value refreshed
			cache[key].values.Set("collecting", false, true, true);

			//trigger callback if necessary
			if(cache[key].values.Get("asyncTimeout", 0) > 0)
			{
				Tracker.Log("Async data collection finished: " + key, LogLevel.debug, true, "");
				//send callback notification
				if(FinishedCollectingAsyncData != null)
					FinishedCollectingAsyncData(key, newValue);
			}
		}

		public static void PrepareForAsyncCollection(String key, double timeoutSeconds)
		{
			// Example: now 1000 and timeoutSeconds 15 give a deadline of 1015.
			double thisAsyncTimeout = Util.UnixTime + timeoutSeconds;
			
			Tracker.Log("Async data collection begin: " + key + " < " + timeoutSeconds + "s", LogLevel.debug, true, "");
			
			//prepare for collection
			cache[key].values.Set("collecting", true, true, true);

			//set a timeout
			cache[key].values.Set("timeout", thisAsyncTimeout, true, true);
			
			// see if a higher level timout is needed
			double minTimeout = values.Get("timeout", 0);
			// Keeps only the earliest deadline. Nothing here resets it after collection ends.
			if(minTimeout == 0 || thisAsyncTimeout < minTimeout)
				values.Set("timeout", thisAsyncTimeout, true, true);

		}

		/// <summary>
		/// Only the first call builds the cache. Later calls are ignored, including their
		/// isDevelopmentBuild value.
		/// </summary>
		internal static void InitializeCache(bool isDevelopmentBuild)
		{
			// skip if already initialized
			if(cache != null)
				return;

			Tracker.Log("Initializing DataDirector Cache...", LogLevel.trace, true, "");

			cache = new Dictionary<string, DataPoint>();
			debugEnvironment = isDevelopmentBuild;

			if(debugEnvironment)
				Tracker.Log("(DEVELOPMENT BUILD) Set Config.DevelopmentBuild=false when building for the Store", LogLevel.info, true, "");

			// Create data points for each payload key, the staleness values are taken from the settings
			foreach (Settings.PayloadKey payloadKeys in Settings.payloadKey)
			{
				// Duplicate payload names are skipped. A child name that already exists makes Add
				// throw ArgumentException.
				if(!cache.ContainsKey(payloadKeys.name))
				{
					cache.Add(payloadKeys.name, new DataPoint(payloadKeys.name, payloadKeys.staleness));

					// create child data points if needed
					if(payloadKeys.groupChildren != null && payloadKeys.groupChildren.Count > 0)
					{
						foreach(string child in payloadKeys.groupChildren)
						{
							Tracker.Log("creating child data point: " + child, LogLevel.trace, true, "");
							// Children get staleness -1 and no Refresh. Their values are written
							// by the group's refresh method, e.g. groupDevice writes device and
							// device_model.
							cache.Add(child, new DataPoint(child, -1));
						}
					}
				}
			}
			// Add throws if the settings already define "userAgent".
			cache.Add("userAgent", new DataPoint("userAgent", -1)); //only computed after async collection

			//set async / method for non-fixed data points
			cache["location"].values.Set("asyncTimeout", 10d, true, true);
			cache["groupCid"].values.Set("asyncTimeout", 15d, true, true);
			cache["receipt"].values.Set("asyncTimeout", 10d, true, true);
			cache["userAgent"].values.Set("asyncTimeout", 15d, true, true);

			//custom refresh methods, so the cache data point knows how to initiate collection (similar to callback of delegates)
			cache["location"].Refresh = DataDirector.CollectAsyncLocation;
			cache["userAgent"].Refresh = DataDirector.CollectAsyncUserAgent;
			cache["language"].Refresh = DataDirector.RefreshLanguage;
			cache["locale"].Refresh = DataDirector.RefreshLocale;
			cache["timezone"].Refresh = DataDirector.RefreshTimezone;
			cache["os_version"].Refresh = DataDirector.RefreshOS;
			cache["groupDevice"].Refresh = DataDirector.RefreshDeviceInfo;
			cache["groupApp"].Refresh = DataDirector.RefreshAppInfo;
			// package, groupApp and installed_date share RefreshAppInfo. Refreshing any one of
			// them rewrites all the app fields.
			cache["package"].Refresh = DataDirector.RefreshAppInfo;
			cache["identity_link"].Refresh = DataDirector.RefreshIdentityLink;
			cache["identity_link_initial"].Refresh = DataDirector.RefreshIdentityLink;
			cache["groupBattery"].Refresh = DataDirector.RefreshBatteryStatus;
			cache["connected_devices"].Refresh = DataDirector.RefreshConnectedDevices;
			cache["groupCid"].Refresh = DataDirector.CollectAsyncCampaignId;
			cache["receipt"].Refresh = DataDirector.CollectAsyncInstallReceipt;
			cache["groupNetwork"].Refresh = DataDirector.RefreshNetworkInformation;
			cache["installed_date"].Refresh = DataDirector.RefreshAppInfo; //install date is part of appinfo

			// uncollected values come from either a tracker value or calculated using static sdk data
			cache["waid"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("waid", GetWaid());
			};
			cache["valnolor_app_id"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("valnolor_app_id", thisTracker.values.Get<string>("appGuid", ""));
			};
			cache["partner_name"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("partner_name", thisTracker.values.Get<string>("partnerName", ""));
			};
			cache["valnolor_device_id"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("valnolor_device_id", thisTracker.profile.Get<string>("valnolorDeviceId", ""));
			};
			cache["sdk_version"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("sdk_version", thisTracker.values.Get<string>("sdkVersion", ""));
			};
			cache["sdk_protocol"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("sdk_protocol", "11");
			};
			cache["platform"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("platform", "windows");
			};
			cache["usertime"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("usertime", (Int64)Util.UnixTime);
			};
			cache["uptime"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("uptime", Util.UnixTime - thisTracker.values.Get("startTime", 0d));
			};
			cache["app_limit_tracking"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("app_limit_tracking", thisTracker.values.Get<bool>("limitAdTracking", false));
			};
			cache["nt_id"].Refresh = delegate(Tracker thisTracker) {
				// Format is "<ntPrefix>-<launchCount>-<guid>", e.g. "abc-3-<guid>". Without a
				// tracker it is just the guid.
				string ntid = "";
				if(thisTracker != null)
				{
					ntid += thisTracker.values.Get<string>("ntPrefix", "") + "-";
					if(thisTracker.profile != null)
					{
						ntid += thisTracker.profile.Get("launchCount", 0) + "-";
					}
				}
				ntid += Guid.NewGuid().ToString();
				SetCacheValue("nt_id", ntid);
			};
			cache["device_limit_tracking"].Refresh = delegate(Tracker thisTracker) {
				// Uses the cached waid once it has been collected; otherwise it reads the id
				// directly. A non-empty id leaves this data point untouched.
				object waid = (cache["waid"].values.Get("lastRefresh", 0d) > 0 ? cache["waid"].values.Get<string>("value", "") : DataDirector.GetWaid());
				if(waid == null || ((string)waid).Length < 1)
					SetCacheValue("device_limit_tracking", true);
			};

			//platform preset
			cache["platform"].Refresh = delegate(Tracker thisTracker) {
				SetCacheValue("platform", "windows");
			};

			//build the consent record from the tracker's consent values
			cache["consent"].Refresh = delegate(Tracker thisTracker) {

				// The consent value is null when there is no tracker or consent handling is off.
				if(thisTracker != null && thisTracker.values.Get<bool>("consentHandling", false))
				{
					Dictionary<String, object> consentRecord = new Dictionary<String, object>();

					// The int default selects the numeric overload, so any stored number reads
					// back as a double.
					double time = thisTracker.consent.Get("grantedDate", 0);
					// "time" is added only for a positive grant date, truncated to whole seconds.
					// "required" defaults to true.
					if(time > 0)
						consentRecord.Add("time", (int)time);

					consentRecord.Add("required", thisTracker.consent.Get<bool>("required", true));

					SetCacheValue("consent", consentRecord);
				}
				else
				{
					SetCacheValue("consent", null);
				}
			};
		}

		public static void RefreshConnectedDevices(Tracker thisTracker)
		{
			SetCacheValue("connected_devices", null);
		}

		public static void RefreshIdentityLink(Tracker thisTracker)
		{
			if(thisTracker == null)
			{
				Tracker.Log("RefreshIdentityLink() failed: A tracker has not yet been initialized", LogLevel.debug, true, "");
				return;
			}

			//flush the identity link queue into the profile
			if(thisTracker.identityLinkQueue != null && thisTracker.identityLinkQueue.Count() > 0 && thisTracker.profile != null)
			{
				// The queue is merged into the profile and then cleared, so each queued link is
				// applied once.
				DataMap changes = thisTracker.profile.ApplyNewIdentityLinks(thisTracker.identityLinkQueue);
				thisTracker.identityLinkQueue.Clear();

				if(changes.Count() > 0)
				{
					SetCacheValue("identity_link", changes);
					SetCacheValue("identity_link_initial", changes);
					return;
				}
			}

			// DataMap.Set does not store an empty DataMap, so these keys read back as null.
			SetCacheValue("identity_link", new DataMap());
			SetCacheValue("identity_link_initial", new DataMap());
		}

		
		/// <summary>
		/// Fields stay null if the WMI query throws. form_factor is always null. Only the first
		/// Win32_ComputerSystem instance is used.
		/// </summary>
		public static void RefreshDeviceInfo(Tracker thisTracker)
		{
			string device = null;
			string deviceMfg = null;
			string deviceModel = null;
			string formFactor = null;

			try
			{
		        ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
		        ManagementObjectCollection moc = mc.GetInstances();
		        if (moc.Count != 0)
				{
		            foreach (ManagementObject mo in mc.GetInstances())
					{
						string model = mo["Model"].ToString();
						deviceModel = model;
						device = model;

						deviceMfg = mo["Manufacturer"].ToString();

						// just use the first
						break;
		            }
		        }

				moc.Dispose();
			}
			catch(Exception e)
			{
				Tracker.Log("RefreshDeviceInfo() error: " + e.Message, LogLevel.error, true, "");
			}

			SetCacheValue("device", device);
			SetCacheValue("device_mfg", deviceMfg);
			SetCacheValue("device_model", deviceModel);
			SetCacheValue("form_factor", formFactor);

			// set collected
			SetCacheValue("groupDevice", 1);
		}

		public static void RefreshAppInfo(Tracker thisTracker)
		{
			// Defaults survive when the try block throws, e.g. a null tracker. package and
			// installed_date are always stored as null.
			string appName = "Unknown App Name";
			string appArch = null;
			object appVersionString = "Unknown App Version";
			string package = null;
			string installed = null;
			
			try
			{
				appName = Process.GetCurrentProcess().ProcessName + " " + thisTracker.values.Get<string>("appGuid", "");

				string processorArch = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
				// Any value containing "64" (e.g. "AMD64") maps to x64, anything else to x86. A
				// missing variable throws here and leaves appArch null.
				if(processorArch.ToLower().Contains("64"))        
					appArch = "x64";
				
				else                                
					appArch = "x86";

			}
			catch(Exception e)
			{
				Tracker.Log("RefreshAppInfo() error: " + e.Message, LogLevel.error, true, "");
			}


			SetCacheValue("app_version", appName);
			SetCacheValue("app_short_string", appVersionString);
			SetCacheValue("architecture", appArch);
			SetCacheValue("package", package);
			SetCacheValue("installed_date", installed);
			
			// set collected
			SetCacheValue("groupApp", 1);
		}

		public static Object GetWaid()
		{
			object ad_id = null;
			
			//https://pinvoke.net/default.aspx/Windows.System.UserProfile.AdvertisingManager.AdvertisingId
			var advertisingManagerType = Type.GetType("Windows.System.UserProfile.AdvertisingManager, Windows, Version=255.255.255.255, Culture=neutral, PublicKeyToken=null, ContentType=WindowsRuntime");

			if (advertisingManagerType != null)
			{
				ad_id = (string)advertisingManagerType.GetProperty("AdvertisingId").GetValue(null, null);
			}

			return ad_id;
		}
		
		public static void RefreshLanguage(Tracker thisTracker)
		{
			object language = null;
			
			// it seems like this is the same format as other SDKs for devices with US and English selected, not sure about languages configured separately
			language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			
			SetCacheValue("language", language);
		}
		
		public static void RefreshLocale(Tracker thisTracker)
		{
			object locale = null;
			
			locale = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();

			SetCacheValue("locale", locale);
		}
		
		public static void RefreshTimezone(Tracker thisTracker)
		{
			object timezone = null;
			
			//http://stackoverflow.com/questions/17446917/names-of-timezones-in-various-languages
			timezone = System.TimeZone.CurrentTimeZone.StandardName;
		
			SetCacheValue("timezone", timezone);
		}

		public static string GetOS()
		{
			string os = Util.HKLMGetString("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName");
			// An empty registry value falls back to "Windows NT " followed by
			// Environment.OSVersion.Version.
			if(os.Length <= 0)
			{
				os = "Windows NT " + System.Environment.OSVersion.Version.ToString();
			}

			return os;
		}
		
		public static void RefreshOS(Tracker thisTracker)
		{
			string os = "Windows (unknown version)";
			
			//http://stackoverflow.com/questions/4398315/getting-operating-system-version
			os = GetOS();
			
			SetCacheValue("os_version", os);
		}
		
		public static void RefreshNetworkInformation(Tracker thisTracker)
		{
			object connType = null;
			object ssid = null;
			object carrier = null;

			// https://www.codeproject.com/Tips/484357/Getting-Local-IPs-in-Csharp
			IEnumerable<NetworkInterface> adapters = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up);
			// Adapters are checked in enumeration order. The first wifi or cellular adapter wins;
			// otherwise any other adapter that is up gives "wired". With none up, the value stays
			// null.
			foreach (var adapter in adapters)
			{
				// not using ethernet, no "wired" option, but wifi, wman and wwanpp both usually are
				if(adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				{
					connType = "wifi";
					break;
				}
				else if(adapter.NetworkInterfaceType == NetworkInterfaceType.Wman || 
				   adapter.NetworkInterfaceType == NetworkInterfaceType.Wwanpp ||
				   adapter.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2)
				{
					connType = "cellular";
					break;
				}

				connType = "wired";
			}

			SetCacheValue("ssid", ssid);
			SetCacheValue("network_conn_type", connType);
			SetCacheValue("carrier_name", carrier);

			SetCacheValue("groupNetwork", 1);
		}

		public static void RefreshBatteryStatus(Tracker thisTracker)
		{
			object level = null; // battery level is not collected
			object status = null; // no equivalent battery status metric to report

			SetCacheValue("battery_level", level);
			SetCacheValue("battery_status", status);
			
			// set collected
			SetCacheValue("groupBattery", 1);
		}

		/// <summary>
		/// The method contains no await, so it runs synchronously and userAgent is set before it
		/// returns. A custom agent takes precedence.
		/// </summary>
		public static async void CollectAsyncUserAgent(Tracker thisTracker)
		{
			// make sure Tracker is assigned
			string customUserAgent = thisTracker == null ? "" : thisTracker.values.Get<string>("customUserAgent", "");
			if(customUserAgent.Length > 0)
			{
				Tracker.Log("Using custom UserAgent: " + customUserAgent, LogLevel.debug, true, "");
				SetCacheValue("userAgent", customUserAgent);
				return;
			}

			string os = DataDirector.GetOS().ToLower();

			// Order matters: "10" is tested before "8.1", and "8.1" before "8", since Contains
			// matches substrings anywhere in the product name.
			if(os.Contains("10"))
			{
				SetCacheValue("userAgent", "Mozilla/5.0 (Windows NT 10.0; Trident/7.0)");
			}
			else if(os.Contains("8.1"))
			{
				SetCacheValue("userAgent", "Mozilla/5.0 (Windows NT 6.3; Trident/7.0)");
			}
			else if(os.Contains("8"))
			{
				SetCacheValue("userAgent", "Mozilla/5.0 (Windows NT 6.2; Trident/6.0)");
			}
			else if(os.Contains("7"))
			{
				SetCacheValue("userAgent", "Mozilla/5.0 (Windows NT 6.1; Trident/5.0)");
			}
			else
			{
				SetCacheValue("userAgent", "Mozilla/5.0 (Windows NT 6.0; Trident/5.0)");
			}
		}

		public static void CollectAsyncInstallReceipt(Tracker thisTracker)
		{
			Tracker.Log("Install Receipt collection skipped, only available for Windows Store apps", LogLevel.debug, true, "");
			SetCacheValue("receipt", null);
		}

		public static void CollectAsyncCampaignId(Tracker thisTracker)
		{
			Tracker.Log("Campaign ID collection skipped, only available for Windows Store apps", LogLevel.debug, true, "");

			SetCacheValue("cid_api", null);
			SetCacheValue("utm_source", null);

			// set collected
			SetCacheValue("groupCid", 1);
		}

		public static void CollectAsyncLocation(Tracker thisTracker)
		{
			Tracker.Log("Location collection skipped, only available on WinRT", LogLevel.debug, true, "");
			SetCacheValue("location", null);
		}

		// ------------------------------------------------------------------------

		internal static bool debugEnvironment = false;

		// ------------------------------------------------------------------------


		internal class DataPoint
		{
			/// <summary>
			/// Keys: key, staleness, lastRefresh, value, collecting, timeout, plus asyncTimeout for
			/// async points.
			/// </summary>
			public DataMap values;
			
			/// <summary>
			/// Refresh is a delegate to the method that collects the value for this data point
			/// </summary>
			/// <param name="thisTracker">This tracker.</param>
			public delegate void RefreshDelegate(Tracker thisTracker);
			
			public RefreshDelegate Refresh;
			
			public DataPoint(String key, double staleness)
			{
				this.values = new DataMap();

				// persisted values
				this.values.Set("key", key, true, true);
				this.values.Set("staleness", staleness, true, true);

				// created values
				this.values.Set("lastRefresh", 0d, true, true);
				// DataMap.Set drops nulls, so "value" is absent until the first non-null
				// collection.
				this.values.Set("value", null, true, true);

				// async values set in initializeCache()
				this.values.Set("collecting", false, true, true);
				this.values.Set("timeout", 0d, true, true);
			}
		}
	}
}
