// Stand-in for Valnolor's init, tracker and query servers, so that LordeVio can be tried and tested on
// this machine. It is not Valnolor's service: it knows no ad clicks, so the attribution it answers is
// made from the install it recorded, with "organic" as the network. It listens on 127.0.0.1 only.
//   dotnet run --project stubs/ValnolorServer -- PORT [--consent-required] [--partner NAME=TEXT]... [--seconds N]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Valnolor.Stubs
{
    public sealed class ValnolorServer : IDisposable
    {
        public sealed class Request
        {
            public string Path;
            public string Action;
            public string DeviceId;
            public string UserAgent;
            public long Time;
            public JsonObject Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly bool consentRequired;
        private readonly Dictionary<string, string> partners;
        private readonly List<Request> requests = new List<Request>();

        public ValnolorServer(int port, bool consentRequired = false, Dictionary<string, string> partners = null)
        {
            this.consentRequired = consentRequired;
            this.partners = partners ?? new Dictionary<string, string>();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// What was received with this action, in order, or all of it without one
        /// </summary>
        public Request[] Received(string action = null, string deviceId = null)
        {
            lock (requests)
            {
                return requests.Where(request => (action == null || request.Action == action) && (deviceId == null || request.DeviceId == deviceId)).ToArray();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    JsonObject json = JsonNode.Parse(body) as JsonObject;
                    Request request = new Request
                    {
                        Path = context.Request.Url.AbsolutePath,
                        Action = (string)json["action"],
                        DeviceId = (string)json["valnolor_device_id"],
                        UserAgent = context.Request.UserAgent,
                        Time = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        Body = json
                    };
                    Console.WriteLine(request.Path + " " + request.Action + " " + request.DeviceId);
                    Console.WriteLine(body);

                    byte[] answer = Encoding.UTF8.GetBytes(Answer(request));
                    lock (requests)
                    {
                        requests.Add(request);
                    }
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    if (!listener.IsListening)
                    {
                        return;
                    }
                    Console.WriteLine("Request failed: " + e.Message);
                }
            }
        }

        private string Answer(Request request)
        {
            if (request.Action == "init")
            {
                JsonObject partnerTexts = new JsonObject();
                foreach (KeyValuePair<string, string> partner in partners)
                {
                    partnerTexts[partner.Key] = partner.Value;
                }
                return new JsonObject { ["consent"] = new JsonObject { ["required"] = consentRequired, ["partners"] = partnerTexts } }.ToJsonString();
            }
            if (request.Action == "get_attribution")
            {
                Request install = Received("initial", request.DeviceId).LastOrDefault();
                if (install == null)
                {
                    return "{}";
                }
                return new JsonObject
                {
                    ["network"] = "organic",
                    ["valnolor_app_id"] = (string)install.Body["valnolor_app_id"],
                    ["install_time"] = install.Time
                }.ToJsonString();
            }
            return "{\"success\":true}";
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            bool consentRequired = false;
            Dictionary<string, string> partners = new Dictionary<string, string>();
            int seconds = 600;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--consent-required")
                {
                    consentRequired = true;
                }
                else if (args[i] == "--partner")
                {
                    string[] partner = args[++i].Split('=', 2);
                    partners[partner[0]] = partner.Length > 1 ? partner[1] : "";
                }
                else if (args[i] == "--seconds")
                {
                    seconds = int.Parse(args[++i]);
                }
            }

            using (new ValnolorServer(port, consentRequired, partners))
            {
                Console.WriteLine("Valnolor stand-in on http://127.0.0.1:" + port + "/ for " + seconds + " s");
                Thread.Sleep(seconds * 1000);
            }
        }
    }
}
