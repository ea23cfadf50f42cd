using System;
using System.Collections.Generic;
using System.Linq;

namespace LordeVio
{
	internal class DataMap
	{
		private Dictionary<String, Object> data = null;
		private Object lockData = new Object();

		public DataMap()
		{
			this.data = new Dictionary<String, Object>();
		}

		public DataMap(String existingValues)
		{
			this.data = new Dictionary<String, Object>();
			this.ImportFromString(existingValues);
		}

		public Dictionary<String, Object> GetDictionary()
		{
			return this.data;
		}

		/// <summary>
		/// Returns the entries of otherDataMap whose key is missing here or whose value is not
		/// Equals to the value here. Keys found only in this map are not reported. For example,
		/// this {a=1,b=2} and other {a=1,b=3,c=4} give {b=3,c=4}.
		/// </summary>
		public DataMap GetDeltas(DataMap otherDataMap)
		{
			DataMap deltaValues = new DataMap();

			// compare each value in the tracker, if its missing or different from previous, or not an empty string (map this), check it into profile (and kill empty) so the profile has them for the future
			lock(lockData)
			lock(otherDataMap.lockData)
			{
				foreach(KeyValuePair<string, object> item in otherDataMap.GetDictionary())
				{
					bool isDifferent = true;

					foreach(KeyValuePair<string, object> profileItem in this.GetDictionary())
					{
						// possible null, but C# discourages checking for null with object != NULL
						Type typeItem = item.GetType();

						if(item.Key == profileItem.Key)
						{
							if(profileItem.GetType() == typeItem)
							{
								// since object == expected object, the params must == expected params
								if(profileItem.Value.Equals(item.Value))
								{
									isDifferent = false;
									break;
								}
							}
						}
					}

					// sets a key only if its missing, empty or different
					if(isDifferent)
					{
						Tracker.Log("DataMap delta found: " + item.Key + "=" + item.Value, LogLevel.debug, true, "");
						deltaValues.Set(item.Key, item.Value, true, true);
					}
				}
			}

			return deltaValues;
		}

		/// <summary>
		/// Copies every entry of otherDataMap in through Set with overwrite, so the other map's
		/// values win on shared keys.
		/// </summary>
		public void CombineWithDataMap(DataMap otherDataMap)
		{
			lock(otherDataMap.lockData)
			{
				foreach(KeyValuePair<string, object> item in otherDataMap.GetDictionary())
				{
					Set(item.Key, item.Value, true, true);
				}
			}
		}

		public void Clear()
		{
			lock(lockData)
			{
				this.data.Clear();
			}
		}
		
		public int Count()
		{
			return data.Count();
		}

		/// <summary>
		/// The empty-string check runs before the lock. An existing key is removed before the null
		/// check, so Set(key, null) deletes the key.
		/// </summary>
		public void Set(String key, Object value, bool overwrite = true, bool allowEmptyString = true)
		{
			// skip writing empty strings
			if(!allowEmptyString && value != null && value.GetType().Equals(typeof(String)) && ((String)value).Length < 1)
			{
				return;
			}

			lock(lockData)
			{
				if(this.data != null)
				{
					if(this.data.ContainsKey(key))
					{
						if(!overwrite)
						{
							return;
						}
						else
						{
							this.data.Remove(key);
						}
					}

					// This is how DataDirector.SetCacheValue(key, null) blanks a value: the entry
					// disappears, and GetCacheValue then returns null.
					if(value == null)
					{
						return;
					}
					else if(value.GetType().Equals(typeof(DataMap)))
					{
						// The source map's own dictionary is stored, not a copy. Read it back with
						// GetNested, because Get<DataMap> will not match the stored type.
						Dictionary<string, object> settingData = ((DataMap)value).GetDictionary();
						if(settingData.Count > 0)
							this.data.Add(key, settingData);
					}
					else
					{
						this.data.Add(key, value);
					}

				}
			}
		}

		public T Get<T>(String key, T defaultValue)
		{
			lock(lockData)
			{
				if(this.data != null && this.data.ContainsKey(key))
				{
					Object outValue = this.data[key];
					// No conversion happens here. A stored 10d read with Get<int> returns the
					// default.
					if(outValue.GetType().Equals(typeof(T)))
					{
						return (T)outValue;
					}
				}

				return defaultValue;
			}
		}

		public double Get(String key, int defaultValue)
		{
			lock(lockData)
			{
				if(this.data != null && this.data.ContainsKey(key))
				{
					return Convert.ToDouble(this.data[key]);
				}
				
				return defaultValue;
			}
		}

		public double Get(String key, double defaultValue)
		{
			lock(lockData)
			{
				if(this.data != null && this.data.ContainsKey(key))
				{
					return Convert.ToDouble(this.data[key]);
				}

				return defaultValue;
			}
		}
		
		public DataMap GetNested(String key)
		{
			// The JSON round trip yields a separate copy. A missing key or a non-dictionary value
			// gives an empty map.
			return new DataMap(Util.Json.DictionaryToString(this.Get<Dictionary<String, Object>>(key, new Dictionary<String, Object>())));
		}

		public bool IsEmpty()
		{
			return this.data.Count == 0;
		}

		public bool ContainsKey(String key)
		{
			return (this.data != null && this.data.ContainsKey(key));
		}

		public void RemoveKey(String key)
		{
			if(this.data != null)
			{
				lock(lockData)
				{
					if(this.data.ContainsKey(key))
					{
						this.data.Remove(key);
					}
				}
			}
		}

		public String Stringify()
		{
			lock(lockData)
			{
				try
				{
					return Util.Json.DictionaryToString(this.data);
				}
				catch(Exception e)
				{
					Tracker.Log("DataMap.Stringify() failed: " + e.Message, LogLevel.error, true, "");
					return "";
				}
			}
		}

		public void ImportFromString(String dictionaryString)
		{
			lock(lockData)
			{
				try
				{
					if(dictionaryString != null && dictionaryString.Length > 0)
					{
						// Replaces the whole map on success. Null or empty input leaves the map as
						// it is, and a parse failure resets it to empty.
						data = Util.Json.StringToDictionary(dictionaryString);
					}
				}
				catch(Exception e)
				{
					Tracker.Log("DataMap.ImportFromString() failed: " + e.Message, LogLevel.error, true, "");
					data = new Dictionary<String, Object>();
				}
			}

		}

		/// <summary>
		/// Separate highest-level entries and contents of 'data' object, which Tracker puts everything into
		/// </summary>
		/// <returns>The formatted object.</returns>
		public String GetFormattedPayload()
		{
			// For example, {a=1, _p=2, data/b=3, data={c=4}} becomes {a=1, data={b=3, c=4}}. If a
			// key arrives both ways, the second Add throws.
			Dictionary<String, Object> combinedReportData = new Dictionary<String, Object>();

			Dictionary<String, Object> outDictionary = new Dictionary<String, Object>();

			lock(lockData)
			{
				foreach(KeyValuePair<string, object> pair in this.data)
				{
					// process data object into an object for All Data Payload
					if(pair.Key == "data" && pair.Value.GetType().Equals(typeof(Dictionary<String, Object>)))
					{
						foreach(KeyValuePair<string, object> pairChild in (Dictionary<String, Object>)pair.Value)
						{
							outDictionary.Add(pairChild.Key, pairChild.Value);
						}

						continue;
					}

					String key = pair.Key;
					if(key.StartsWith("data/"))
					{
						outDictionary.Add(key.Replace("data/", ""), pair.Value);
					}
					else
					{
						// skip if protected when adding general values
						if(key.Substring(0, 1) != "_")
						{
							combinedReportData.Add(pair.Key, pair.Value);
						}
					}
				}
			}

			if(outDictionary.Count > 0)
			{
				combinedReportData.Add("data", outDictionary);
			}


			return Util.Json.DictionaryToString(combinedReportData);
		}
	}
}
