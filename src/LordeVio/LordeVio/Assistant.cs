/*
 * Forwards log messages to Tracker.Log, replacing an empty source tag with "APP", and records a
 * named state by adding a new History entry.
 */
using System;


using System.Net.Http;
using System.Net.Http.Headers;



namespace LordeVio
{
    internal static class Assistant
    {
		//Logging Interface 
		public static void Log(String logMessage, LogLevel logLevel, bool logToListener, string logSourceTag)
		{
			if(logSourceTag.Length < 1)
				logSourceTag = "APP";
			
			Tracker.Log(logMessage, logLevel, logToListener, logSourceTag);
		}

		//Plugin State Interface
		public static void SetState(String stateName)
		{
			History.Add(new History(stateName, true, null));
		}
    }
}
