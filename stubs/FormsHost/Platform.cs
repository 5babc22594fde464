// The phone stand-in: the Xamarin.Forms platform a renderer would be (device services, one UI thread,
// modal navigation, page appearing/disappearing, dialogs, hardware back, quitting the app).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public static class Platform
    {
        static UiThread _ui;
        static Application _app;
        static readonly List<Page> _modals = new List<Page>();
        static readonly List<object> _dialogs = new List<object>();
        static HashSet<Page> _shown = new HashSet<Page>();
        static readonly ManualResetEventSlim _closed = new ManualResetEventSlim();

        /// <summary>How long Run waits for the UI thread before giving up.</summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Exceptions nothing in the app caught (an Android app would stop); also shown on the phone.</summary>
        public static ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

        /// <summary>True once the app quit or Back left it.</summary>
        public static bool Closed => _closed.IsSet;

        /// <summary>The pending DisplayAlert/DisplayActionSheet/DisplayPromptAsync request (AlertArguments,
        /// ActionSheetArguments or PromptArguments), null when none.</summary>
        public static object Dialog { get { lock (_dialogs) return _dialogs.FirstOrDefault(); } }

        public static IReadOnlyList<Page> ModalStack => _modals;

        public static bool OnUiThread => _ui != null && Thread.CurrentThread == _ui.Thread;

        /// <summary>Sets up the device once (services, UI thread, dialogs); each call points the phone at dataFolder.</summary>
        public static void Init(string dataFolder)
        {
            Stubs.Phone.DataFolder = dataFolder;
            lock (_closed)
            {
                if (_ui != null) return;
                Device.PlatformServices = new Services();
                Device.Info = new Screen();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertyStore());
                MessagingCenter.Subscribe<Page, AlertArguments>(_dialogs, Page.AlertSignalName, (page, a) => AddDialog(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(_dialogs, Page.ActionSheetSignalName, (page, a) => AddDialog(a));
                MessagingCenter.Subscribe<Page, PromptArguments>(_dialogs, Page.PromptSignalName, (page, a) => AddDialog(a));
                _ui = new UiThread();
            }
        }

        /// <summary>Creates the app on the UI thread, sends start and shows its main page, as a launched activity does.</summary>
        public static Application Start(Func<Application> create)
        {
            _closed.Reset();
            return Run(() =>
            {
                var app = create();
                Attach(app);
                app.SendStart();
                Refresh();
                return app;
            });
        }

        /// <summary>The app leaves the screen (quit, Back at the root, the phone's session ends): it gets
        /// OnSleep and its properties are saved, as when an Android activity stops.</summary>
        public static void Stop()
        {
            if (Application.Current != null) Run(() => Application.Current.SendSleepAsync());
        }

        #region UI thread

        public static void Run(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> func) => Invoke(func);

        public static void Run(Func<Task> func) => Run(async () => { await func(); return 0; });

        /// <summary>Starts func on the UI thread and waits (Timeout) for its task; not from the UI thread.</summary>
        public static T Run<T>(Func<Task<T>> func)
        {
            if (OnUiThread) throw new InvalidOperationException("Run would wait for the UI thread on the UI thread.");
            var task = Invoke(func);
            if (!task.Wait(Timeout)) throw new TimeoutException("The UI thread did not finish in " + Timeout);
            return task.GetAwaiter().GetResult();
        }

        static T Invoke<T>(Func<T> func)
        {
            if (_ui == null) throw new InvalidOperationException("Platform.Init first.");
            if (OnUiThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                _ui.Post(_ =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null);
                if (!done.Wait(Timeout)) throw new TimeoutException("The UI thread did not answer in " + Timeout);
            }
            error?.Throw();
            return result;
        }

        /// <summary>Waits until the UI thread has nothing queued or running and the app's async work has
        /// settled (or waits for the user: a dialog or device prompt). False on timeout.</summary>
        public static bool WaitIdle(int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!_ui.IsIdle(Dialog != null || Stubs.Phone.Pending != null) && !Closed)
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        sealed class UiThread : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback Callback, object State, bool Quiet)> _queue =
                new BlockingCollection<(SendOrPostCallback, object, bool)>();
            readonly Stopwatch _clock = Stopwatch.StartNew();
            long _lastWork;
            int _running, _asyncOps;
            public readonly Thread Thread;

            public UiThread()
            {
                Thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                Thread.Start();
            }

            void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state, quiet) in _queue.GetConsumingEnumerable())
                {
                    _running = 1;
                    try { callback(state); }
                    catch (Exception e) { Crash(e); }
                    if (!quiet) _lastWork = _clock.ElapsedMilliseconds;
                    if (_queue.Count == 0)
                        try { Refresh(); }
                        catch (Exception e) { Crash(e); }
                    _running = 0;
                }
            }

            public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state, false));

            /// <summary>Work that does not keep the phone busy (timer ticks).</summary>
            public void PostQuiet(SendOrPostCallback d, object state) => _queue.Add((d, state, true));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread) d(state);
                else Invoke<object>(() => { d(state); return null; });
            }

            public override SynchronizationContext CreateCopy() => this;

            // Async void methods (event handlers, commands) count as busy while they run, for up to 8 s
            // without other work (covers the apps' own delays; a loop that never ends does not hold the phone).
            public override void OperationStarted() => Interlocked.Increment(ref _asyncOps);

            public override void OperationCompleted() => Interlocked.Decrement(ref _asyncOps);

            public bool IsIdle(bool waitingForUser)
            {
                var quiet = _clock.ElapsedMilliseconds - _lastWork;
                return _queue.Count == 0 && _running == 0 && quiet >= 100
                       && (_asyncOps <= 0 || waitingForUser || quiet >= 8000);
            }
        }

        static void Crash(Exception e)
        {
            Errors.Enqueue(e);
            Stubs.Phone.Show("[unhandled] " + e);
        }

        #endregion

        #region Pages, navigation and dialogs

        static void Attach(Application app)
        {
            if (_app == app) return;
            // The pages of the app this one replaces leave the screen with it.
            foreach (var page in _shown) page.SendDisappearing();
            _app = app;
            _modals.Clear();
            _shown = new HashSet<Page>();
            lock (_dialogs) _dialogs.Clear();
            app.NavigationProxy.Inner = new ModalNavigation();
        }

        /// <summary>The page on top: the last modal page, else the main page.</summary>
        public static Page TopPage => _modals.LastOrDefault() ?? Application.Current?.MainPage;

        /// <summary>The pages on the screen, outermost first: the top page, then the current page of each
        /// container (navigation, tabs, carousel, detail; the side menu when it is shown).</summary>
        public static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            void Add(Page page)
            {
                if (page == null) return;
                pages.Add(page);
                switch (page)
                {
                    case NavigationPage nav: Add(nav.CurrentPage); break;
                    case TabbedPage tabs: Add(tabs.CurrentPage); break;
                    case CarouselPage carousel: Add(carousel.CurrentPage); break;
                    case FlyoutPage flyout:
                        Add(flyout.Detail);
                        if (flyout.IsPresented) Add(flyout.Flyout);
                        break;
                }
            }
            Add(TopPage);
            return pages;
        }

        /// <summary>What a renderer does after each change: pages that left the screen disappear, pages that
        /// came on it are enabled, laid out and appear. Runs on the UI thread whenever it falls idle.</summary>
        static void Refresh()
        {
            if (Application.Current == null) return;
            Attach(Application.Current);
            var pages = ShownPages();
            foreach (var gone in _shown.Where(p => !pages.Contains(p)).Reverse().ToList())
            {
                _shown.Remove(gone);
                gone.SendDisappearing();
            }
            var top = TopPage;
            if (top != null && top.Bounds.Size != Device.Info.ScaledScreenSize)
            {
                Enable(top);
                top.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            }
            foreach (var page in pages.Where(p => !_shown.Contains(p)))
            {
                _shown.Add(page);
                Enable(page);
                page.SendAppearing();
            }
        }

        /// <summary>Marks an element and what it holds as rendered.</summary>
        public static void Enable(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                if (!(child is Page)) Enable(child);
        }

        /// <summary>The hardware Back key: it cancels an open dialog; else the top page handles it, else a modal
        /// page closes, else the app leaves.</summary>
        public static void Back() => Run(() =>
        {
            var dialog = Dialog;
            if (dialog != null)
            {
                lock (_dialogs) _dialogs.Remove(dialog);
                (dialog as AlertArguments)?.SetResult(false);
                (dialog as ActionSheetArguments)?.SetResult((dialog as ActionSheetArguments).Cancel);
                (dialog as PromptArguments)?.SetResult(null);
                return;
            }
            var top = TopPage;
            if (top == null || top.SendBackButtonPressed()) return;
            if (_modals.Count > 0) Application.Current.MainPage.Navigation.PopModalAsync();
            else Close();
        });

        static void Close() => _closed.Set();

        static void AddDialog(object dialog)
        {
            lock (_dialogs) _dialogs.Add(dialog);
        }

        /// <summary>Answers the pending dialog with one of its buttons (by text or 1-based number; a prompt takes
        /// any text as its input), else the device's pending prompt. False when nothing took the answer.</summary>
        public static bool Answer(string answer) => Run(() =>
        {
            var dialog = Dialog;
            if (dialog == null) return Stubs.Phone.Answer(answer);
            var buttons = DialogButtons(dialog);
            var index = int.TryParse(answer, out var n) && n >= 1 && n <= buttons.Count ? n - 1
                : buttons.FindIndex(b => string.Equals(b, answer, StringComparison.CurrentCultureIgnoreCase));
            var button = index >= 0 ? buttons[index] : null;
            switch (dialog)
            {
                case AlertArguments alert when button != null:
                    alert.SetResult(button == alert.Accept);
                    break;
                case ActionSheetArguments sheet when button != null:
                    sheet.SetResult(button);
                    break;
                case PromptArguments prompt:
                    prompt.SetResult(button == prompt.Cancel ? null : answer);
                    break;
                default:
                    return false;
            }
            lock (_dialogs) _dialogs.Remove(dialog);
            return true;
        });

        /// <summary>The buttons a dialog shows, in order.</summary>
        public static List<string> DialogButtons(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments a: return new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList();
                case ActionSheetArguments s: return s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null).ToList();
                case PromptArguments p: return new[] { p.Accept, p.Cancel }.Where(b => b != null).ToList();
                default: return new List<string>();
            }
        }

        /// <summary>The platform's side of INavigation: the modal stack (push/pop without a NavigationPage fails
        /// as on Android).</summary>
        sealed class ModalNavigation : INavigation
        {
            static Exception NoNavigationPage() =>
                new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public IReadOnlyList<Page> ModalStack => _modals.ToList();
            public IReadOnlyList<Page> NavigationStack => new List<Page>();
            public void InsertPageBefore(Page page, Page before) => throw NoNavigationPage();
            public void RemovePage(Page page) => throw NoNavigationPage();
            public Task<Page> PopAsync() => throw NoNavigationPage();
            public Task<Page> PopAsync(bool animated) => throw NoNavigationPage();
            public Task PopToRootAsync() => throw NoNavigationPage();
            public Task PopToRootAsync(bool animated) => throw NoNavigationPage();
            public Task PushAsync(Page page) => throw NoNavigationPage();
            public Task PushAsync(Page page, bool animated) => throw NoNavigationPage();
            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = _modals.LastOrDefault();
                if (page != null) _modals.RemoveAt(_modals.Count - 1);
                return Task.FromResult(page);
            }

            public Task PushModalAsync(Page page, bool animated)
            {
                _modals.Add(page);
                return Task.CompletedTask;
            }
        }

        #endregion

        #region Device services

        sealed class Services : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();
            readonly HashSet<Timer> _timers = new HashSet<Timer>();

            public bool IsInvokeRequired => !OnUiThread;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);

            public Ticker CreateTicker() => new FastTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new Storage();

            public void OpenUriAction(Uri uri) => Stubs.Phone.Show("[opens " + uri + "]");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => _ui.PostQuiet(__ =>
                {
                    lock (_timers) if (!_timers.Contains(timer)) return;
                    if (callback()) return;
                    lock (_timers) _timers.Remove(timer);
                    timer.Dispose();
                }, null), null, interval, interval);
                lock (_timers) _timers.Add(timer);
            }

            public void QuitApplication() => Close();

            /// <summary>A rough measure instead of a native view's: text width by its length, one line high.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
                var size = new Size(Math.Min(widthConstraint, Math.Max(40, text.Length * 8)), 40);
                return new SizeRequest(size, size);
            }
        }

        /// <summary>Animations run without waiting for frames: each tick moves them a second on.</summary>
        sealed class FastTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => _ui.PostQuiet(__ => SendSignals(1000), null), null, 0, 10);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        sealed class Screen : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                Style Text(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
                return new ResourceDictionary
                {
                    { Device.Styles.TitleStyleKey, Text(24) },
                    { Device.Styles.SubtitleStyleKey, Text(16) },
                    { Device.Styles.BodyStyleKey, Text(14) },
                    { Device.Styles.CaptionStyleKey, Text(12) },
                    { Device.Styles.ListItemTextStyleKey, Text(16) },
                    { Device.Styles.ListItemDetailTextStyleKey, Text(14) },
                };
            }
        }

        /// <summary>Application.Properties, kept in the phone's data folder.</summary>
        sealed class PropertyStore : IDeserializer
        {
            static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

            static string FilePath => Stubs.Phone.DataFile("PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(FilePath)) return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(FilePath))
                    return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using (var stream = File.Create(FilePath))
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        /// <summary>The app's private files, in the phone's data folder.</summary>
        sealed class Storage : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Stubs.Phone.DataFile("files"), path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTime(Full(path)));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        #endregion
    }
}
