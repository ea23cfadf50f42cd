/*
 * Builds a map of one recorded step: its name, whether it is a state, the current Unix time, the
 * current thread id and its data. Add only writes that map to the log at trace level.
 */
using System;

namespace LordeVio
{
	internal sealed class History
	{
		internal DataMap values = new DataMap();

		public History(string name, bool isState, DataMap data)
		{
			values.Set("name", name, true, true);
			values.Set("is_state", isState, true, true);
			values.Set("time_stamp", Util.UnixTime, true, true);
			values.Set("thread", Util.CurrentThreadId(), true, true);
			values.Set("data", data, true, true);
		}

		public static void Add(History history)
		{
			Tracker.Log("History: " + history.values.Stringify(), LogLevel.trace, true, "");
		}
	}
}
