/*
 * Serves a fixed reply for each request's `action` query value on a free loopback port, and
 * records every request as method, query and body. A background thread handles one request at a
 * time, so replies are never concurrent. The dictionary passed in is held as-is, so entries a test
 * adds later still change the replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TelroRel.Tests
{
    /// <summary>
    /// Answers the app's calls on a loopback port with the reply the test gives for each action,
    /// "OK" for the rest, and records what was asked.
    /// </summary>
    public class Replies
    {
        public readonly Dictionary<string, string> Answers;
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public Replies(Dictionary<string, string> answers)
        {
            Answers = answers;
            // Binding to port 0 makes the system choose a free port. The probe is stopped right
            // away so that `HttpListener` can register the same port as its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            // The thread is a background thread, so its endless loop does not keep the test
            // process alive.
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    // A request without an `action` looks up the empty key.
                    var action = context.Request.QueryString["action"] ?? "";
                    // This thread writes `Requests` while the test may read it, so access goes
                    // through the list's lock.
                    lock (Requests)
                        Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.Query + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
                    // Any action with no entry in `Answers` gets the plain body "OK".
                    var body = System.Text.Encoding.UTF8.GetBytes(Answers.TryGetValue(action, out string answer) ? answer : "OK");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
