/*
 * Static helpers shared by the app's pages. GetUri builds every service URL from Config.Url plus
 * the session token, app version, OS and a per-install AppID kept in the application properties.
 * CallWebservice sends GET or POST requests, sets App.status to online or offline, and can cache
 * answers in a file named after the service, merging delta updates by item id and serving the
 * cached text when the network fails. The other members read and write files under the local data
 * folder, split strings, download files, read the location, and derive fonts, margins and colors
 * from Config and the "FontSize" setting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Essentials;
using System.Threading;

namespace TelroRel
{
    public partial class Common
    {
        /// <summary>
        /// Receives either the response text or, for the error delegate, a message to show.
        /// </summary>
        public delegate void WebserviceDelegate(string result);

        public delegate void WebserviceDelegate0();

        public static bool init = false;

        /// <summary>
        /// Slash-separated "latitude/longitude/altitude" text in the format GetGeoPos produces; it
        /// is only sent while no token is set.
        /// </summary>
        public static string geopos;

        public static bool iOS
        {
            get
            {
                return Xamarin.Forms.Device.RuntimePlatform == Device.iOS;
            }
        }

        public static string Url
        {
            get
            {
                return Config.Url;
            }
        }

        /// <summary>
        /// The first call stores the current Unix time in milliseconds as AppID, so later calls
        /// send the same id. With token "abc" and par "action=news" the result is
        /// Url?app&amp;token=abc&amp;v=38&amp;os=iOS&amp;appid=&lt;AppID&gt;&amp;action=news. The
        /// token and par are appended exactly as given.
        /// </summary>
        public static Uri GetUri(string par = null)
        {
            if (Common.GetProperty("AppID") == "")
            {
                Common.SetProperty("AppID", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
            }

            string url = Url;
            url += "?app";

            if (!String.IsNullOrEmpty(App.token))
            {
                url += "&token=" + App.token;
            }

            if (String.IsNullOrEmpty(App.token) &&  geopos != null && geopos.Contains("/"))
            {
                // Slashes are escaped as %2F so the position stays a single query value.
                url += "&geopos=" + geopos.Replace("/", "%2F");
            }

            url += "&v=" + App.version;
            url += "&os=" + (Common.iOS ? "iOS" : "And");

            url += "&appid=" + GetProperty("AppID");

            if (!String.IsNullOrEmpty(par))
            {
                url += "&" + par;
            }

            return new Uri(url);
        }

        /// <summary>
        /// Linear search by name that returns the first match, or null; App.layout must already be
        /// loaded.
        /// </summary>
        public static PageItem GetPage(string action)
        {
            foreach (PageItem page in App.layout.pages)
            {
                if (page.name == action)
                    return page;
            }
            return null;
        }

        /// <summary>
        /// Read, Write, Delete, Exists and CacheLoeschen all resolve their file names relative to
        /// this folder.
        /// </summary>
        public static string ConfigPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
        }

        public static void OpenUrl(string url)
        {
            OpenUrl(new Uri(url));
        }

        public static void OpenUrl(Uri uri)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Xamarin.Essentials.Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

                }
                catch (Exception ex)
                {
                }
            });
        }

        public static async void OpenFile(string file)
        {
            if (file != null)
            {
                try
                {
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(file)
                    });
                }
                catch (Exception nex)
                {
                }
            }
        }

        /// <summary>
        /// Replaces the whole file, and returns quietly if the write throws.
        /// </summary>
        public static void Write(string file, string text)
        {
            try
            {
                File.WriteAllText(Path.Combine(Common.ConfigPath, file), text);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A missing file yields "", the same as an empty one; callers such as CallWebservice and
        /// CheckFaceID test for "".
        /// </summary>
        public static string Read(string file)
        {
            string filename = Path.Combine(Common.ConfigPath, file);
            if (!File.Exists(filename))
            {
                return "";
            }
            return File.ReadAllText(filename);
        }

        /// <summary>
        /// With aehliche set, it also removes every file whose name starts with file plus "&amp;".
        /// For example, Delete("news", true) removes "news" and "news&amp;page=2" but not
        /// "newsletter".
        /// </summary>
        public static void Delete(string file, bool aehliche = false)
        {
            string filename = Path.Combine(Common.ConfigPath, file);
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            if (aehliche)
            {
                DirectoryInfo dir = new DirectoryInfo(Common.ConfigPath);
                foreach (FileInfo fileInfo in dir.GetFiles())
                {
                    if (fileInfo.Name.StartsWith(file + "&"))
                    {
                        fileInfo.Delete();
                    }
                }
            }
        }

        public static bool Exists(string file)
        {
            return File.Exists(Path.Combine(Common.ConfigPath, file));
        }

        /// <summary>
        /// Returns the text before the first ch and cuts that text and ch from txt. For txt "a=b=c"
        /// and ch "=" it returns "a" and leaves "b=c". When ch is absent, it returns the whole text
        /// and leaves txt empty.
        /// </summary>
        public static string Parse(ref string txt, string ch)
        {
            int n = txt.IndexOf(ch);
            if (n >= 0)
            {
                string tmp = txt.Substring(0, n);
                txt = txt.Substring(n + ch.Length);
                return tmp;
            }
            else
            {
                string tmp = txt;
                txt = "";
                return tmp;
            }
        }

        /// <summary>
        /// Also drops one trailing carriage return so CRLF text splits cleanly: "x\r\ny" yields "x"
        /// and leaves "y".
        /// </summary>
        public static string ParseLine(ref string str)
        {
            string line = Parse(ref str, "\n");
            if (line.EndsWith("\r"))
            {
                return line.Substring(0, line.Length - 1);
            }
            return line;
        }

        /// <summary>
        /// GET form of the call below.
        /// </summary>
        public static void CallWebservice(string webservice, WebserviceDelegate success = null, WebserviceDelegate error = null, bool cache = false, bool deltasync = false)
        {
            CallWebservice(webservice, null, success, error, cache, deltasync);
        }

        /// <summary>
        /// Each call uses a new HttpClient and reports through exactly one delegate, or none when
        /// App.cts is cancelled. With cache set, a successful answer is saved to a file named after
        /// webservice, and that file stands in for the answer when the request fails. With
        /// deltasync set (GET only), the cached list's last id goes to the server so only changes
        /// need to come back.
        /// </summary>
        public static async void CallWebservice(string webservice, string postdata, WebserviceDelegate success, WebserviceDelegate error = null, bool cache = false, bool deltasync = false)
        {
            try
            {
                if (!init)
                {
                    init = true;
                }
                HttpClient client = new HttpClient();
                client.MaxResponseContentBufferSize = Int32.MaxValue - 10;

                int lastid = 0;
                List<ListItem> dataAlt = null;

                HttpResponseMessage response;
                if (postdata == null)
                {
                    if (deltasync)
                    {
                        string text = Common.Read(webservice);
                        if (!String.IsNullOrEmpty(text))
                        {
                            dataAlt = JsonConvert.DeserializeObject<List<ListItem>>(text);
                            if (dataAlt.Count > 0)
                            {
                                // The id of the list's last item is used, so the cached list is
                                // expected to keep its newest item last.
                                lastid = Convert.ToInt32(dataAlt[dataAlt.Count - 1].id);
                            }
                        }
                    }

                    // For webservice "news" and lastid 42 the parameter is
                    // "action=news&lastid=42"; a null webservice sends no action at all.
                    Uri uri = GetUri(webservice == null ? null : "action=" + webservice + (lastid > 0 ? "&lastid=" + lastid : ""));
                    response = await client.GetAsync(uri, App.cts.Token);
                }
                else
                {
                    StringContent httpContent = new StringContent(postdata, System.Text.Encoding.UTF8, "application/json");
                    Uri uri = GetUri("action=" + webservice);
                    response = await client.PostAsync(uri, httpContent, App.cts.Token);
                }


                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    if (cache)
                    {
                        // Answers starting with "ERROR:" are not cached but still reach success.
                        if (!result.StartsWith("ERROR:"))
                        {
                            // Merges a delta answer into the cached list. Items whose details are
                            // "#-" remove the first cached item with the same id, and all others
                            // are appended. Cached ids 1,2,3 with delta 4 and a "#-" item for 2
                            // give 1,3,4, which is serialized and saved.
                            if (lastid > 0)
                            {
                                List<ListItem> dataNew = JsonConvert.DeserializeObject<List<ListItem>>(result);

                                foreach (var itemNew in dataNew)
                                {
                                    if (itemNew.details != "#-")
                                    {
                                        dataAlt.Add(itemNew);
                                    }
                                    else
                                    {
                                        foreach (var itemAlt in dataAlt)
                                        {
                                            if (itemNew.id == itemAlt.id)
                                            {
                                                dataAlt.Remove(itemAlt);
                                                break;
                                            }
                                        }
                                    }
                                }
                                result = JsonConvert.SerializeObject(dataAlt);
                            }
                            Common.Write(webservice, result);
                        }
                    }
                    App.status = "online";
                    success?.Invoke(result);
                }
                else
                {
                    App.status = "offline";
                    // With cache set, an HTTP failure status still goes to success when cached
                    // text exists, and error is called only when there is none.
                    if (cache)
                    {
                        string text = Common.Read(webservice);
                        if (!String.IsNullOrEmpty(text))
                        {
                            success?.Invoke(text);
                        }
                        else
                        {
                            error?.Invoke("keine Daten empfangen, " + response.ReasonPhrase + " " + response.StatusCode);
                        }
                        return;
                    }
                    error?.Invoke("keine Daten empfangen, " + response.ReasonPhrase + " " + response.StatusCode);
                }
            }
            // Only the app's own cancellation ends a call silently; a timeout is handled as any
            // other failure below.
            catch (TaskCanceledException mex) when (App.cts.IsCancellationRequested)
            {
                App.status = "offline";
            }
            catch (OperationCanceledException mex) when (App.cts.IsCancellationRequested)
            {
                App.status = "offline";
            }
            catch (Exception ex)
            {
                // Other exceptions first fall back to the cache. Without one, UnknownHostException
                // and WebException, matched by type name, get fixed messages, and anything else
                // reports its message and type name.
                App.status = "offline";
                if (cache)
                {
                    string text = Common.Read(webservice);
                    if (!String.IsNullOrEmpty(text))
                    {
                        success?.Invoke(text);
                        return;
                    }
                }
                if (ex.GetType().Name == "UnknownHostException")
                {
                    error?.Invoke("Für diese Funktion ist eine aktive Internet-Verbindung erforderlich.");
                }
                else if (ex.GetType().Name == "WebException")
                {
                    error?.Invoke("Für die Nutzung der App ist eine aktive Internet-Verbindung erforderlich.");
                }
                else
                {
                    error?.Invoke(ex.Message + " (" + ex.GetType().Name + ")");
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread until the GET completes. It has no cache or cancellation,
        /// leaves App.status unchanged, and returns "" on any exception.
        /// </summary>
        public static string CallWebserviceSync(string webservice)
        {
            try
            {
                if (!init)
                {
                    init = true;
                }
                HttpClient client = new HttpClient();
                client.MaxResponseContentBufferSize = Int32.MaxValue - 10;

                Uri uri = GetUri(webservice == null ? null : "action=" + webservice);
                return client.GetAsync(uri).Result.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// False when the file could not be downloaded.
        /// </summary>
        public static bool Download(string url, string filename)
        {
            try
            {
                if (!init)
                {
                    init = true;
                }
                // Blocks until the file is written; filename is used as given, not joined to
                // ConfigPath.
                System.Net.WebClient Client = new System.Net.WebClient();
                Client.DownloadFile(url, filename);           
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns "" on any failure, which cannot be told apart from an empty body.
        /// </summary>
        public static string DownloadString(Uri url)
        {
            try
            {
                if (!init)
                {
                    init = true;
                }
                System.Net.WebClient Client = new System.Net.WebClient();

                return Client.DownloadString(url);
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// The body of a successful answer is streamed to dst. Cancellation reports error, while any
        /// other failure still reports success if a complete file from before exists at dst; a file
        /// left incomplete by this call is deleted.
        /// </summary>
        public static async void DownloadFile(Uri uri, string dst, WebserviceDelegate0 success, WebserviceDelegate0 error = null)
        {
            // True only while dst is open and being written, so the general catch knows the file
            // on disk is incomplete.
            bool copying = false;
            try
            {
                // Get the latest version of the file
                using (HttpClient client = new HttpClient())
                using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, App.cts.Token))
                using (Stream streamToReadFrom = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                {
                    // FileMode.Create truncates an existing file, so from here the earlier copy is
                    // gone.
                    using (Stream streamToWriteTo = System.IO.File.Open(dst, FileMode.Create))
                    {
                        copying = true;
                        // Copies in 81,920-byte chunks and can be stopped through App.cts.
                        await streamToReadFrom.CopyToAsync(streamToWriteTo, 81920, App.cts.Token);
                        copying = false;
                    }
                }
                success?.Invoke();
            }
            catch (OperationCanceledException ex)
            {
                error?.Invoke();
            }
            catch (Exception ex)
            {
                if (copying)
                    File.Delete(dst);
                if (File.Exists(dst))
                {
                    success?.Invoke();
                }
                else
                {
                    error?.Invoke();
                }
            }
        }

        /// <summary>
        /// Always answers through success: "latitude/longitude/altitude" on success, or text
        /// beginning "error:" on failure, so callers must check that prefix. The request uses
        /// medium accuracy and a ten-second timeout.
        /// </summary>
        public static async void GetGeoPos(WebserviceDelegate success = null)
        {
            try
            {
                GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                CancellationTokenSource cts = new CancellationTokenSource();
                Location location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    success?.Invoke(location.Latitude.ToString() + "/" + location.Longitude.ToString() + "/" + location.Altitude.ToString());
                }
                else
                {
                    success?.Invoke("error:unable to get location...");
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                success?.Invoke("error:not supported on device");
            }
            catch (Xamarin.Essentials.FeatureNotEnabledException fneEx)
            {
                success?.Invoke("error:not enabled on device");
            }
            catch (Xamarin.Essentials.PermissionException pEx)
            {
                success?.Invoke("error:permission exception");
            }
            catch (Exception ex)
            {
                success?.Invoke("error:unable to get location");
            }
        }

        /// <summary>
        /// Only the Label overload also fixes the size: 14 when Config.Url contains a particular
        /// host string.
        /// </summary>
        public static void SetFont(Label ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
            if (Config.Url.Contains("sample-portal.example"))
            {
                ctl.FontSize = 14;
            }
        }

        public static void SetFont(Button ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
        }

        public static void SetFont(Span ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
        }

        public static void SetFont(Picker ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
        }

        public static void SetFont(DatePicker ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
        }

        public static void SetFont(Entry ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
        }

        public static void SetFont(SearchBar ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
        }

        public static void SetFont(ExtendedEditorControl ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
        }

        public static void SetFont(RadioButton ctl)
        {
            if (!string.IsNullOrEmpty(Config.Font))
            {
                ctl.FontFamily = Config.Font;
            }
        }

        /// <summary>
        /// Only acts when Config.SwitchDarkMode is on and the platform is iOS. It picks back, text,
        /// menuback and menutext colors from the current theme: black and white in dark mode, white
        /// with dark gray text otherwise.
        /// </summary>
        public static void SetStdColors()
        {
            if (Config.SwitchDarkMode && Common.iOS)
            {
                bool d = Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark;
                AppColors.Add("back", d ? Color.Black : Color.White);
                AppColors.Add("text", d ? Color.White : Color.FromHex("202020"));
                AppColors.Add("menuback", d ? Color.Black : Color.White);
                AppColors.Add("menutext", d ? Color.White : Color.FromHex("404040"));
            }
        }

        /// <summary>
        /// Returns "" when there is no application, no property store or no such key; a stored
        /// value is cast to string.
        /// </summary>
        public static string GetProperty(string key)
        {
            if (Xamarin.Forms.Application.Current == null)
            {
                return "";
            }
            if (Xamarin.Forms.Application.Current.Properties == null)
            {
                return "";
            }
            if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(key))
            {
                return "";
            }
            return (string)Xamarin.Forms.Application.Current.Properties[key];
        }

        /// <summary>
        /// Inserts or overwrites the key; Application.Current must exist.
        /// </summary>
        public static void SetProperty(string key, string value)
        {
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey(key))
            {
                Xamarin.Forms.Application.Current.Properties[key] = value;
            }
            else
            {
                Xamarin.Forms.Application.Current.Properties.Add(key, value);
            }
        }

        /// <summary>
        /// Deletes every file in ConfigPath except token.txt and auth.txt, so cached service
        /// answers go but the saved login stays.
        /// </summary>
        public static void CacheLoeschen()
        {
            DirectoryInfo dir = new DirectoryInfo(Common.ConfigPath);
            foreach (FileInfo fileInfo in dir.GetFiles())
            {
                if (fileInfo.Name != "token.txt" && fileInfo.Name != "auth.txt")
                {
                    fileInfo.Delete();
                }
            }
        }

        /// <summary>
        /// Maps the "FontSize" setting to a margin: a value starting with "k" gives 2, one starting
        /// with "g" gives 10, and anything else gives 6. The test is case-sensitive.
        /// </summary>
        public static int GetSizeMargin()
        {
            string fs = App.masterMainPage.configuration.Get("FontSize");
            int fsoffset = 1;
            if (fs.StartsWith("k"))
            {
                fsoffset--;
            }
            if (fs.StartsWith("g"))
            {
                fsoffset++;
            }

            if (fsoffset < 0)
            {
                return 0;
            }
            if (fsoffset == 0)
            {
                return 2;
            }
            if (fsoffset >= 2)
            {
                return 10;
            }
            return 6;
        }

        public static double GetFontSize(Type type, int offset = 0)
        {
            // The platform's default size for the control type plus offset, then 4 less for "k" or
            // 3 more for "g". For a default of 14, offset 2 and "g", the size is 19.
            double size = Device.GetNamedSize(NamedSize.Default, type) + offset;
            string fs = App.masterMainPage.configuration.Get("FontSize");
            if (fs.StartsWith("k"))
            {
                size -= 4;
            }
            if (fs.StartsWith("g"))
            {
                size += 3;
            }
            return size;
        }
    }
}
