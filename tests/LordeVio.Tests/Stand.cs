using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Valnolor.Stubs;
using Xunit;

// the tracker keeps its storage path and log level in static state, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LordeVio.Tests
{
    /// <summary>
    /// The stand-in server on a free loopback port, a storage path of the test's own, and a Config pointed at both
    /// </summary>
    sealed class Stand : IDisposable
    {
        public readonly int Port;
        /// <summary>
        /// A new Guid gives each test its own storage path, so no stored device or queue carries
        /// over.
        /// </summary>
        public readonly string StoragePath = Path.Combine(Path.GetTempPath(), "lordevio-test-" + Guid.NewGuid().ToString("N"));
        public ValnolorServer Server;

        public Stand(bool consentRequired = false, Dictionary<string, string> partners = null)
        {
            // Port 0 lets the system choose a free loopback port. The probe is stopped so the
            // server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new ValnolorServer(Port, consentRequired, partners);
        }

        public Config Config()
        {
            Config config = new Config();
            config.AppGUID = "test-app";
            config.LogLevel = LogLevel.trace;
            config.CustomUserAgent = "LordeVioTests/1.0";
            config.SetStoragePath(StoragePath);
            string url = "http://127.0.0.1:" + Port;
            config.SetCustomValue("_initURL", url + "/init");
            config.SetCustomValue("_trackerURL", url + "/tracker");
            config.SetCustomValue("_queryURL", url + "/query");
            return config;
        }

        public ValnolorServer.Request[] WaitFor(string action, int count = 1)
        {
            Until(() => Server.Received(action).Length >= count);
            return Server.Received(action);
        }

        /// <summary>
        /// Waits until the tracker has its install and an empty queue, so that a next start with the same storage path reads what it wrote
        /// </summary>
        public static void Settled(Tracker tracker)
        {
            Until(() => tracker.profile.Get("initialReceived", false) && tracker.postQueue.Peek() == null);
        }

        public static void Until(Func<bool> condition)
        {
            // After 20 seconds the condition is checked once more and the test fails with a
            // message.
            DateTime deadline = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), "timed out waiting");
        }

        public void Dispose()
        {
            Server.Dispose();
            // The log listener is static, so it is cleared to keep it out of the next test.
            Tracker.SetLogListener(null);
            // Deletes the files in the temp folder whose names start with this stand's storage
            // name.
            foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(StoragePath) + "*"))
            {
                File.Delete(file);
            }
        }
    }
}
