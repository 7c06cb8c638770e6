// Stand-in of Xamarin.Forms' Android platform: a headless platform. One main-thread queue runs
// BeginInvokeOnMainThread, await continuations and timers; alerts are printed and answered with
// their first button; the page that becomes visible is enabled and gets Appearing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public partial class HeadlessPlatform : SynchronizationContext, IPlatformServices
    {
        public static HeadlessPlatform Current { get; private set; }

        /// <summary>Where alerts and the screen are printed.</summary>
        public TextWriter Log = Console.Out;
        /// <summary>Every alert shown, as "title: message".</summary>
        public List<string> Alerts = new List<string>();

        readonly object sync = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(DateTime due, TimeSpan interval, Func<bool> callback)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        int operations;
        int mainThread;
        List<Page> visible = new List<Page>();

        /// <summary>
        /// Sets up the platform once and makes the calling thread its main thread; dataDir (a new
        /// temporary folder when null) becomes the app's private storage.
        /// </summary>
        public static HeadlessPlatform Init(string dataDir = null)
        {
            if (Current == null)
            {
                Current = new HeadlessPlatform();
                Device.PlatformServices = Current;
                Device.Info = new HeadlessDeviceInfo();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(Current, Page.AlertSignalName, (page, args) => Current.ShowAlert(args));
            }
            Current.mainThread = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(Current);
            dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "telrorel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
            return Current;
        }

        /// <summary>Drops the work and timers that an app run before left (the phone switched on afresh).</summary>
        public void Clear()
        {
            lock (sync)
            {
                queue.Clear();
                timers.Clear();
            }
        }

        /// <summary>The app's private storage (Environment.SpecialFolder.LocalApplicationData).</summary>
        public static string DataDir => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>Makes app the running application and starts it.</summary>
        public void Load(Application app)
        {
            Application.Current = app;
            visible.Clear();
            app.SendStart();
            RunUntilIdle();
        }

        void ShowAlert(AlertArguments args)
        {
            Alerts.Add(args.Title + ": " + args.Message);
            Log.WriteLine("ALERT " + args.Title + ": " + args.Message + " [" + (args.Accept ?? args.Cancel) + "]");
            args.SetResult(args.Accept != null);
        }

        // The main-thread queue.

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (!IsInvokeRequired)
            {
                d(state);
                return;
            }
            var done = new ManualResetEventSlim();
            Enqueue(() => { d(state); done.Set(); });
            done.Wait();
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            signal.Set();
        }

        public override SynchronizationContext CreateCopy() => this;

        void Enqueue(Action action)
        {
            lock (sync)
                queue.Enqueue(action);
            signal.Set();
        }

        /// <summary>Runs action on the main thread, then everything it started until idle.</summary>
        public void Run(Action action)
        {
            Enqueue(action);
            RunUntilIdle();
        }

        /// <summary>
        /// Runs queued work and due timers until nothing is queued, no async operation is under
        /// way and no timer is due within half a second; at most max (5 s).
        /// </summary>
        public bool RunUntilIdle(TimeSpan? max = null)
        {
            var end = DateTime.Now + (max ?? TimeSpan.FromSeconds(5));
            while (DateTime.Now < end)
            {
                if (RunOne())
                    continue;
                DateTime next;
                lock (sync)
                    next = timers.Count == 0 ? DateTime.MaxValue : timers.Min(t => t.due);
                if (Volatile.Read(ref operations) == 0 && next > Now.AddMilliseconds(500))
                    return true;
                var wait = next - Now;
                signal.WaitOne(wait < TimeSpan.Zero ? TimeSpan.Zero : wait > TimeSpan.FromMilliseconds(50) ? TimeSpan.FromMilliseconds(50) : wait);
            }
            return false;
        }

        /// <summary>
        /// Lets the given time pass on the main thread, timers included. While nothing is queued
        /// and no async operation is under way, its clock moves on at once to the next timer.
        /// </summary>
        public void Wait(TimeSpan time)
        {
            var end = Now + time;
            while (Now < end)
            {
                if (RunOne())
                    continue;
                if (Volatile.Read(ref operations) != 0)
                {
                    signal.WaitOne(TimeSpan.FromMilliseconds(20));
                    continue;
                }
                DateTime next;
                lock (sync)
                    next = timers.Count == 0 ? end : timers.Min(t => t.due);
                skipped += (next < end ? next : end) - Now;
            }
            RunUntilIdle();
        }

        // The main thread's clock, for its timers: real time plus the time that Wait skipped.
        TimeSpan skipped;
        DateTime Now => DateTime.Now + skipped;

        bool RunOne()
        {
            Action action = null;
            lock (sync)
            {
                if (queue.Count > 0)
                    action = queue.Dequeue();
                else
                {
                    var i = timers.FindIndex(t => t.due <= Now);
                    if (i >= 0)
                    {
                        var timer = timers[i];
                        timers.RemoveAt(i);
                        action = () =>
                        {
                            if (timer.callback())
                                lock (sync)
                                    timers.Add((Now + timer.interval, timer.interval, timer.callback));
                        };
                    }
                }
            }
            if (action == null)
            {
                Render();
                return false;
            }
            var old = SynchronizationContext.Current;
            SetSynchronizationContext(this);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.WriteLine("UNHANDLED " + ex);
            }
            SetSynchronizationContext(old);
            Render();
            return true;
        }

        /// <summary>
        /// Enables the pages that are now on screen and sends Appearing to those that became
        /// visible, Disappearing to those that are hidden now.
        /// </summary>
        void Render()
        {
            var now = VisiblePages();
            foreach (var page in visible.Where(p => !now.Contains(p)).Reverse().ToList())
                page.SendDisappearing();
            var before = visible;
            visible = now;
            if (Application.Current?.MainPage is FlyoutPage flyout)
                flyout.Flyout.IsPlatformEnabled = true;
            foreach (var page in now)
            {
                page.IsPlatformEnabled = true;
                if (!before.Contains(page))
                    page.SendAppearing();
            }
            if (Shown != null && text == null)
            {
                now.ForEach(Shown);
                Walk(now.LastOrDefault(), 0);
            }
        }

        /// <summary>The chain of pages on screen, from the application's main page down.</summary>
        public static List<Page> VisiblePages()
        {
            var result = new List<Page>();
            var page = Application.Current?.MainPage;
            while (page != null)
            {
                result.Add(page);
                if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                else if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is TabbedPage tabbed)
                    page = tabbed.CurrentPage;
                else if (page is CarouselPage carousel)
                    page = carousel.CurrentPage;
                else
                    page = null;
            }
            return result;
        }

        // IPlatformServices

        public bool IsInvokeRequired => Thread.CurrentThread.ManagedThreadId != mainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Enqueue(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (sync)
                timers.Add((Now + interval, interval, callback));
            signal.Set();
        }

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's text sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Body:
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return await new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the headless platform");

        public void OpenUriAction(Uri uri) => Log.WriteLine("OPEN " + uri);

        public void QuitApplication() => Log.WriteLine("QUIT");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        class HeadlessTicker : Ticker
        {
            protected override void DisableTimer()
            {
            }

            protected override void EnableTimer()
            {
            }
        }

        class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
