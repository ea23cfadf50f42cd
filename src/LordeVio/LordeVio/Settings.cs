/*
 * Lists the data points that a post gathers, in the order that Tracker.Collect reads them. Each
 * entry has a staleness and, for group entries, the child data points that are written along with
 * it.
 */
using System;
using System.Collections.Generic;

namespace LordeVio
{
	internal static class Settings
	{
		/// <summary>
		/// For a group entry, Collect never writes the group's own value. It writes only each
		/// child, under "data/".
		/// </summary>
		internal sealed class PayloadKey
		{
			/// <summary>
			/// Collect stores the value at the top level of the post under this name for the keys
			/// in Tracker.topLevelKeys, and under "data/" plus the name for all other keys.
			/// </summary>
			public string name;
			public double staleness;
			public List<string> groupChildren;

			// staleness in seconds: -1 collects once a session, 0 every time
			public PayloadKey(string name, double staleness, params string[] groupChildren)
			{
				this.name = name;
				this.staleness = staleness;
				// With no children the list is empty, and Collect then treats the entry as a
				// single data point.
				this.groupChildren = new List<string>(groupChildren);
			}
		}

		//every data point collected for a post, in the order it is collected
		internal static readonly PayloadKey[] payloadKey = {
			new PayloadKey("valnolor_app_id", 0),
			new PayloadKey("valnolor_device_id", 0),
			new PayloadKey("nt_id", 0),
			new PayloadKey("sdk_version", 0),
			new PayloadKey("sdk_protocol", -1),
			new PayloadKey("partner_name", 0),
			new PayloadKey("platform", -1),
			new PayloadKey("waid", -1),
			new PayloadKey("device_limit_tracking", -1),
			new PayloadKey("app_limit_tracking", 0),
			new PayloadKey("usertime", 0),
			new PayloadKey("uptime", 0),
			new PayloadKey("language", -1),
			new PayloadKey("locale", -1),
			new PayloadKey("timezone", -1),
			new PayloadKey("os_version", -1),
			new PayloadKey("location", -1),
			new PayloadKey("receipt", -1),
			new PayloadKey("groupDevice", -1, "device", "device_mfg", "device_model", "form_factor"),
			new PayloadKey("groupApp", -1, "app_version", "app_short_string", "architecture"),
			new PayloadKey("package", -1),
			new PayloadKey("installed_date", -1),
			new PayloadKey("groupBattery", 0, "battery_level", "battery_status"),
			new PayloadKey("groupNetwork", 0, "ssid", "network_conn_type", "carrier_name"),
			new PayloadKey("groupCid", -1, "cid_api", "utm_source"),
			new PayloadKey("connected_devices", 0),
			new PayloadKey("identity_link", 0),
			new PayloadKey("identity_link_initial", -1),
			new PayloadKey("consent", 0)
		};
	}
}
