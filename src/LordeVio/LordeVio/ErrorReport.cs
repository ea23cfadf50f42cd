using System;

using System.Diagnostics;

namespace LordeVio
{
	/// <summary>
	/// One error report. Its values are stringified into the persisted list, which is capped at 25
	/// entries.
	/// </summary>
	internal sealed class ErrorReport
	{
		internal DataMap values;

		public ErrorReport(Boolean isFatal = false)
		{
			this.values = new DataMap();

			// set default for report
			this.values.Set("time", ((int)Util.UnixTime).ToString() , true, true);
			this.values.Set("uuid", Guid.NewGuid().ToString(), true, true);
			this.values.Set("fatal", isFatal, true, true);
		}

		public String AppGUID
		{
			get { return values.Get<String>("app_guid", ""); }
			set { values.Set("app_guid", value, true, true); }
		}

		public String Type
		{
			get { return values.Get<String>("type", ""); }
			set { values.Set("type", value, true, true); }
		}

		public String Message
		{
			get { return values.Get<String>("message", ""); }
			set { values.Set("message", value, true, true); }
		}

		public String Source
		{
			get { return values.Get<String>("source", ""); }
			set { values.Set("source", value, true, true); }
		}

		public String Code
		{
			get { return values.Get<String>("code", ""); }
			set { values.Set("code", value, true, true); }
		}

		public String StackTrace
		{
			get { return values.Get<String>("stack_trace", ""); }
			set { values.Set("stack_trace", value, true, true); }
		}

		public Boolean Fatal
		{
			get { return values.Get<bool>("fatal", false); }
			set { values.Set("fatal", value, true, true);	}
		}

		private static Object lockLog = new Object();

		/// <summary>
		/// Extracts the persisted ErrorReport values for transmission, removing the ones that should not be transmitted when the App GUID doesn't match
		/// </summary>
		/// <returns>The reports.</returns>
		/// <param name="filterAppGUID">Filter app GUID.</param>
		internal static object[] ExtractReports(String filterAppGUID = "")
		{
			// Read, split and rewrite happen under one lock, so a concurrent Log cannot slip in
			// between the read and the write.
			lock(lockLog)
			{
				object[] existingErrors = GetReports();

				// reports that stay in the log
				object[] ignoredErrors = {};

				// nothing but what needs sending
				object[] extractedErrors = {};

				// search array for each
				foreach(object item in existingErrors)
				{
					DataMap errorReport = new DataMap(item.ToString());

					String appGUID = errorReport.Get<String>("app_guid", "");

					// errors that don't belong get pushed back into the log
					if(filterAppGUID.Length > 0 && appGUID.Length > 0 && appGUID != filterAppGUID)
					{
						Tracker.Log("ERROR EXTRACT: skipped report with app GUID: " + appGUID, LogLevel.trace, true, "");

						//return back to log
						Array.Resize(ref ignoredErrors, ignoredErrors.Length + 1);
						ignoredErrors[ignoredErrors.Length - 1] = errorReport.Stringify();
					}

					//others get sent
					else
					{
						Tracker.Log("ERROR EXTRACT: consumed report with app GUID: " + appGUID, LogLevel.trace, true, "");
						Array.Resize(ref extractedErrors, extractedErrors.Length + 1);
						extractedErrors[extractedErrors.Length - 1] = errorReport.Stringify();
					}
				}

				// save the ignored list
				WriteReports(ignoredErrors);

				// and return the extracted list
				return extractedErrors;
			}
		}

		public void Log()
		{
			lock(lockLog)
			{
				// append to log as long as it is under certain size
				try
				{
					object[] existingErrors = GetReports();
					// At 25 stored reports, new ones are dropped and only a trace line records it.
					if(existingErrors.Length < 25)
					{
						Array.Resize(ref existingErrors, existingErrors.Length + 1);
						existingErrors[existingErrors.Length - 1] = this.values.Stringify();
						WriteReports(existingErrors);
					}
					else
					{
						Tracker.Log("ERROR LOG PUT FAILED: maximum persisted number reached", LogLevel.trace, true, "");
					}
				}
				catch (Exception e)
				{
					Tracker.Log("ERROR LOG FAILED: " + e.Message, LogLevel.trace, true, "");
				}
			}
		}

		internal static void WriteReports(object[] errorList)
		{
			DataMap logMap = new DataMap();
			logMap.Set("errors", errorList, true, true);
			string jsonString = logMap.Stringify();


			Tracker.Log("ERROR LOG PUT:  updated (" + errorList.Length + ") = " + jsonString, LogLevel.trace, true, "");
		}

		internal static object[] GetReports()
		{
			object[] errorList = new object[0];

			// no persisted log is read on this platform
			string storedLog = "";

			if(storedLog.Length > 0)
			{
				// convert the stored string into the error list
				DataMap logMap = new DataMap(storedLog);
				// Get<T> matches exact array types only, so string[] needs its own attempt.
				errorList = logMap.Get<object[]>("errors", new object[0]);

				// fix-up for incorrectly persisted string array, which converts into a list of strings when imported rather than a DataMap
				// structure is {errors=>[...,...]}
				if(errorList.Length == 0)
				{
					errorList = logMap.Get<string[]>("errors", new string[0]);
				}
			}

			Tracker.Log("ERROR LOG GET: existing (" + errorList.Length + ") = " + storedLog, LogLevel.trace, true, "");

			return errorList;
		}
	}
}
