using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using TelroRel;
using TelroRel.Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelroRel.Tests
{
    /// <summary>
    /// Starts the app on the headless platform as MainActivity does, with a layout written by the
    /// test. Config.Url points at a closed loopback port, so the app takes its offline path and
    /// reads the layout and lists from its cache files.
    /// </summary>
    public static class Phone
    {
        public static FakeDevice Device;

        public static PortalServer Server;

        public static HeadlessPlatform Start(object[] pages, object[] menu = null, string token = "t1", PushData push = null, Dictionary<string, string> cache = null, Dictionary<string, string> answers = null)
        {
            var platform = Prepare();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Config.Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/app/";
            listener.Stop();
            Common.Write("token.txt", token);
            var layout = JsonConvert.SerializeObject(new { pages, menu = menu ?? new object[0], colors = new[] { new { key = "barback", val = "#112233" } } });
            Common.Write("layout.txt", layout);
            if (answers != null)
            {
                answers["menu"] = layout;
                answers.TryAdd("refreshbadges", "{}");
                Config.Url = new Replies(answers).Url;
            }
            foreach (var file in cache ?? new Dictionary<string, string>())
                Common.Write(file.Key, file.Value);
            return Launch(platform, push);
        }

        /// <summary>Starts the app against the server stand-in, logged in as user when given.</summary>
        public static HeadlessPlatform StartOnline(string user = null)
        {
            var platform = Prepare();
            Server?.Dispose();
            Server = new PortalServer();
            Server.Start();
            Config.Url = Server.Url;
            Common.Write("token.txt", user == null ? "" : Server.CreateToken(user));
            return Launch(platform, null);
        }

        static HeadlessPlatform Prepare()
        {
            var platform = HeadlessPlatform.Init();
            platform.Log = TextWriter.Null;
            platform.Alerts.Clear();
            Device = new FakeDevice();
            Xamarin.Forms.DependencyService.RegisterSingleton<ITelroRel>(Device);
            App.layoutPage = null;
            Common.geopos = null;
            return platform;
        }

        static HeadlessPlatform Launch(HeadlessPlatform platform, PushData push)
        {
            App.app = new App(push);
            platform.Load(App.app);
            return platform;
        }

        public static object Page(string name, string type, params object[] controls) => new { name, type, caption = name, controls };

        /// <summary>A control; config is "key=value;key=value".</summary>
        public static object Ctl(string type, string name = null, string caption = null, string value = null, string action = null, string status = null, string config = null)
        {
            return new { type, name, caption, value, action, status, config = config?.Split(';').Select(kv => new { key = kv.Substring(0, kv.IndexOf('=')), val = kv.Substring(kv.IndexOf('=') + 1) }) };
        }

        /// <summary>The number of the first screen element whose line contains text (after the line that contains after).</summary>
        public static int Find(this HeadlessPlatform platform, string text, string after = null)
        {
            foreach (var line in platform.Screen().Split('\n').SkipWhile(l => after != null && !l.Contains(after)))
            {
                var open = line.IndexOf(text) < 0 ? -1 : line.Substring(0, line.IndexOf(text)).LastIndexOf('[');
                if (open >= 0)
                    return int.Parse(line.Substring(open + 1, line.IndexOf(']', open) - open - 1));
            }
            throw new System.InvalidOperationException("no element " + text + " on the screen");
        }

        /// <summary>The views of a type on the page (the visible one when null).</summary>
        public static List<T> FindAll<T>(Element page = null) where T : Element
        {
            page = page ?? HeadlessPlatform.VisiblePages().Last();
            return page.LogicalChildren.SelectMany(c => FindAll<T>(c).Prepend(c as T)).Where(c => c != null).Distinct().ToList();
        }
    }
}
