/*
 * Gathers small static helpers: the current thread id, a locked file store rooted at a settable
 * folder, JSON conversion between strings and string-keyed dictionaries through JsonFx, Unix and
 * clock time, clamping, a byte-sum checksum and a registry string read. The file and serialization
 * helpers catch exceptions, pass a message to Tracker.Log with a LogLevel and return false or an
 * empty string, while Delete only logs. HKLMGetString returns an empty string without logging, and
 * StringToDictionary lets errors reach its caller.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using JsonFx.Json;

namespace LordeVio
{
    internal static class Util
    {
        public static Int32 CurrentThreadId()
        {
            return System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        public static class File
        {
            /// <summary>
            /// One lock object serializes the StoragePath setter, WriteText, ReadText and Delete;
            /// Exists and the StoragePath getter read without it.
            /// </summary>
            private static Object lockAccess = new Object();
            private static String storagePath = "";
            internal static String StoragePath
            {
                get {
                    // A backslash is appended on every read, so the stored folder should not end
                    // in one or the separator is doubled.
                    return(storagePath + "\\");
                }
                set {
                    lock (lockAccess) {
                        storagePath = value;
                    }
                }
            }

            public static Boolean WriteText(String filename, String text) {
                lock (lockAccess) {
                    try {
                        System.IO.File.WriteAllText(StoragePath + filename, text);
                        return(true);
                    }
                    catch (System.Exception ex) {
                        Tracker.Log("Cannot write to file: " + filename + ": " + ex.Message, LogLevel.error, true, "");
                        return(false);
                    }
                }
            }
            /// <summary>
            /// An empty string comes back both for a missing file and for a read failure, so a
            /// caller cannot tell those apart from an empty file.
            /// </summary>
            public static String ReadText(String filename, Boolean deleteAfterReading = false) {
                lock (lockAccess) {
                    try {
                        if (!System.IO.File.Exists(StoragePath + filename)) {
                            return("");
                        }
                        String data = System.IO.File.ReadAllText(StoragePath + filename);
                        if (deleteAfterReading) {
                            // Delete takes the same lock again on this thread, which C# lock
                            // allows; if the delete fails it is only logged and the data is still
                            // returned.
                            Delete(filename);
                        }
                        return(data);
                    }
                    catch {
                        Tracker.Log("Cannot read from file: " + filename, LogLevel.error, true, "");
                    }
                    return("");
                }
            }
            public static void Delete(String filename) {
                lock (lockAccess) {
                    try {
                        // System.IO.File.Delete raises no exception when the file is simply
                        // absent, so deleting twice is harmless.
                        System.IO.File.Delete(StoragePath + filename);
                    }
                    catch (System.Exception ex) {
                        Tracker.Log("Cannot delete file: " + filename + ": " + ex.Message, LogLevel.error, true, "");
                    }
                }
            }
            public static Boolean Exists(String filename)
            {
                try
                {
                    return(System.IO.File.Exists(StoragePath + filename));
                }
                catch (System.Exception ex)
                {
                    Tracker.Log("Error checking for file exists: " + filename + ": " + ex.Message, LogLevel.error, true, "");
                    return(false);
                }
            }
        }

        public static class Json
        {
            public static String DictionaryToString(Dictionary<String, Object> sourceDictionary) {
                try {
                    return(JsonWriter.Serialize(sourceDictionary));
                }
                catch (Exception ex) {
                    Tracker.Log("Failed to serialize dictionary: " + ex.Message, LogLevel.debug, true, "");
                    // Serialization failures are logged at debug level rather than error, and
                    // callers receive an empty string instead of JSON.
                    return("");
                }
            }
            public static Dictionary<String, Object> StringToDictionary(String jsonString) {
                // There is no try/catch here, so malformed JSON raises an exception in the caller.
                return(JsonFx.Json.JsonReader.Deserialize<Dictionary<String, Object>>(jsonString));
            }
        }

        public static Double UnixTime {
            get {
                 // The result is seconds with a fractional part taken from milliseconds, so 1.5
                 // means one and a half seconds after the epoch.
                 return ((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds / 1000);
            }
        }

        public static Int64 UnixTimeLong {
            get {
                 // The cast truncates toward zero, so 12.75 becomes 12.
                 return((Int64)UnixTime);
            }
        }

        public static String TimeStamp {
            get {
                // Local time on a 24-hour clock with milliseconds, for example 14:05:09.042.
                return DateTime.Now.ToString("HH:mm:ss.fff");
            }
        }

        /// <summary>
        /// Checks min first, so Clamp(-1, 0, 3) gives 0 and Clamp(5, 0, 3) gives 3; NaN fails both
        /// comparisons and is returned unchanged.
        /// </summary>
        public static Double Clamp(Double current, Double min, Double max)
        {
            if (current < min) {
                return min;
            }
            if (current > max) {
                return max;
            }
            return current;
        }

        public static UInt64 Checksum(String data) {
            UInt64 sum = 0;
            foreach (Byte value in System.Text.Encoding.UTF8.GetBytes(data)) {
                sum += value;
            }
            // The sum of UTF-8 bytes modulo 1000, in the range 0 to 999: "AB" gives 65 + 66 = 131,
            // and "BA" gives the same value because byte order does not matter.
            return(sum % 1000);
        }

        public static String HKLMGetString(String path, String key) {
            try {
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path);
                if (registryKey == null) {
                    return("");
                }
                // GetValue returns null when the named value is absent, so this returns null in
                // that case; a value that is not a string fails the cast and yields an empty
                // string.
                return((String)registryKey.GetValue(key));
            }
            catch {
                return("");
            }
        }
    }
}
