// Stand-in for the Windows app host and XAML: plain objects, no rendering. Application.Start
// runs the app on one UI thread and reads the platform's events from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.ConversationalAgent;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.UI.Core;

namespace Windows.UI
{
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color Blue => Color.FromArgb(255, 0, 0, 255);
        public static Color DarkGreen => Color.FromArgb(255, 0, 100, 0);
        public static Color Green => Color.FromArgb(255, 0, 128, 0);
        public static Color MediumSlateBlue => Color.FromArgb(255, 123, 104, 238);
        public static Color Orange => Color.FromArgb(255, 255, 165, 0);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Silver => Color.FromArgb(255, 192, 192, 192);
    }
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority
    {
        Idle = -2,
        Low = -1,
        Normal = 0,
        High = 1
    }

    public enum CoreWindowActivationState
    {
        CodeActivated,
        Deactivated,
        PointerActivated
    }

    public delegate void DispatchedHandler();

    /// <summary>
    /// The UI thread: runs queued work one item at a time, and is the synchronization context of
    /// what runs there, so awaits come back to it.
    /// </summary>
    public class CoreDispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly DispatcherContext _context;
        private readonly Thread _thread;

        internal CoreDispatcher()
        {
            _context = new DispatcherContext(this);
            _thread = new Thread(run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool HasThreadAccess => Thread.CurrentThread == _thread;

        /// <summary>
        /// The async void methods started on the UI thread that have not finished.
        /// </summary>
        internal int PendingOperations => _context.Pending;

        /// <summary>
        /// The priority is ignored here: all work runs in the order it was queued. Windows runs
        /// higher-priority items first.
        /// </summary>
        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _queue.Add(() =>
            {
                try
                {
                    agileCallback();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return Async.Action(done.Task);
        }

        internal void Post(Action action) => _queue.Add(action);

        private void run()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"Unhandled exception on the UI thread: {ex}");
                }
            }
        }

        private class DispatcherContext : SynchronizationContext
        {
            private readonly CoreDispatcher _dispatcher;
            private int _pending;

            public DispatcherContext(CoreDispatcher dispatcher) { _dispatcher = dispatcher; }

            public int Pending => _pending;

            public override void Post(SendOrPostCallback d, object state) => _dispatcher.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_dispatcher.HasThreadAccess)
                {
                    d(state);
                }
                else
                {
                    _dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => d(state)).AsTask().Wait();
                }
            }

            public override void OperationStarted() => Interlocked.Increment(ref _pending);

            public override void OperationCompleted() => Interlocked.Decrement(ref _pending);

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class CoreWindow
    {
        public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();
    }
}

namespace Windows.ApplicationModel.Core
{
    public class CoreApplicationViewTitleBar
    {
        public bool ExtendViewIntoTitleBar { get; set; }
    }

    public class CoreApplicationView
    {
        public CoreWindow CoreWindow { get; } = new CoreWindow();
        public CoreApplicationViewTitleBar TitleBar { get; } = new CoreApplicationViewTitleBar();
    }

    public static class CoreApplication
    {
        public static CoreApplicationView MainView { get; } = new CoreApplicationView();

        /// <summary>
        /// Every caller gets the main view here. Windows returns the view that belongs to the
        /// calling thread.
        /// </summary>
        public static CoreApplicationView GetCurrentView() => MainView;

        public static event EventHandler<object> Exiting;

        internal static void RaiseExiting() => Exiting?.Invoke(null, null);
    }
}

namespace Windows.UI.ViewManagement
{
    public enum ApplicationViewMode
    {
        Default,
        CompactOverlay
    }

    public class ApplicationView
    {
        private static readonly ApplicationView _current = new ApplicationView();

        public static ApplicationView GetForCurrentView() => _current;

        /// <summary>
        /// The stub always reports success without changing any view. Windows can return false when
        /// the mode is not supported.
        /// </summary>
        public IAsyncOperation<bool> TryEnterViewModeAsync(ApplicationViewMode viewMode) => Async.Result(true);

        public void ShowStandardSystemOverlays() { }
    }
}

namespace Windows.UI.Xaml
{
    using Windows.UI.Xaml.Controls;

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement
    {
        /// <summary>
        /// Nothing is measured or arranged in this stub, unlike Windows, where this call runs a
        /// layout pass.
        /// </summary>
        public void UpdateLayout() { }
    }

    public class WindowActivatedEventArgs
    {
        public CoreWindowActivationState WindowActivationState { get; internal set; }
    }

    public delegate void WindowActivatedEventHandler(object sender, WindowActivatedEventArgs e);

    public class Window
    {
        public static Window Current { get; } = new Window();

        public UIElement Content { get; set; }

        public CoreDispatcher Dispatcher => CoreApplication.MainView.CoreWindow.Dispatcher;

        public event WindowActivatedEventHandler Activated;

        public void Activate() =>
            Activated?.Invoke(this, new WindowActivatedEventArgs { WindowActivationState = CoreWindowActivationState.CodeActivated });
    }

    public class ApplicationInitializationCallbackParams
    {
    }

    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    /// <summary>
    /// The host: Start creates the app on the UI thread, hands app-service connections and
    /// background tasks to it, and reads the platform's events from standard input, one a line:
    /// "keyword [signal name]", "suspend", "activate", "exit" (or the end of input).
    /// </summary>
    public class Application
    {
        protected Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public event SuspendingEventHandler Suspending;
        public event EnteredBackgroundEventHandler EnteredBackground;
        public event LeavingBackgroundEventHandler LeavingBackground;

        protected virtual void OnLaunched(LaunchActivatedEventArgs args) { }
        protected virtual void OnActivated(IActivatedEventArgs args) { }
        protected virtual void OnBackgroundActivated(BackgroundActivatedEventArgs args) { }

        public static void Start(ApplicationInitializationCallback callback)
        {
            var dispatcher = Window.Current.Dispatcher;
            Func<DispatchedHandler, Task> onUi = handler => dispatcher.RunAsync(CoreDispatcherPriority.Normal, handler).AsTask();

            onUi(() => callback(new ApplicationInitializationCallbackParams())).Wait();
            AppServiceHost.Start(instance => onUi(() => Current.OnBackgroundActivated(new BackgroundActivatedEventArgs(instance))));
            onUi(() => Current.OnLaunched(new LaunchActivatedEventArgs()));

            string line;
            while ((line = Console.In.ReadLine()?.Trim()) != null && line != "exit")
            {
                var command = line.Split(new[] { ' ' }, 2);
                switch (command[0])
                {
                    case "keyword":
                        var tasks = BackgroundTaskRegistration.AllTasks.Values.Cast<BackgroundTaskRegistration>()
                            .Where(task => task.Trigger == nameof(ConversationalAgentTrigger)).ToList();
                        if (tasks.Count > 0)
                        {
                            ConversationalAgentSession.KeywordDetected(command.Length > 1 ? command[1] : "Keyword");
                        }
                        foreach (var task in tasks)
                        {
                            onUi(() => Current.OnBackgroundActivated(new BackgroundActivatedEventArgs(new BackgroundTaskInstance(task, null))));
                        }
                        break;
                    case "suspend":
                        onUi(() =>
                        {
                            Current.EnteredBackground?.Invoke(Current, new EnteredBackgroundEventArgs());
                            Current.Suspending?.Invoke(Current, new SuspendingEventArgs());
                        });
                        break;
                    case "activate":
                        onUi(() =>
                        {
                            Current.LeavingBackground?.Invoke(Current, new LeavingBackgroundEventArgs());
                            Current.OnActivated(new LaunchActivatedEventArgs { PreviousExecutionState = ApplicationExecutionState.Suspended });
                        });
                        break;
                    case "":
                        break;
                    default:
                        Console.Error.WriteLine($"Unknown command: {line}");
                        break;
                }
            }

            // Exiting's handlers are given time to finish and their log lines to be written.
            onUi(CoreApplication.RaiseExiting).Wait();
            for (int i = 0; i < 100 && dispatcher.PendingOperations > 0; i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(1000);
            Environment.Exit(0);
        }
    }
}

namespace Windows.UI.Xaml.Navigation
{
    public class NavigationFailedEventArgs
    {
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
        public Type SourcePageType { get; internal set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}

namespace Windows.UI.Xaml.Media
{
    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}

namespace Windows.UI.Xaml.Documents
{
    using Windows.UI.Xaml.Media;

    public class Block
    {
    }

    public class Inline
    {
    }

    public class Run : Inline
    {
        public string Text { get; set; }
        public Brush Foreground { get; set; }
    }

    public class Paragraph : Block
    {
        public List<Inline> Inlines { get; } = new List<Inline>();
    }
}

namespace Windows.UI.Xaml.Controls
{
    using Windows.UI.Xaml.Documents;
    using Windows.UI.Xaml.Navigation;

    public class Page : UIElement
    {
        public CoreDispatcher Dispatcher => Window.Current.Dispatcher;
        public Frame Frame { get; internal set; }
    }

    public class Frame : UIElement
    {
        public object Content { get; set; }

        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// Creates the page; a page that fails to be created raises NavigationFailed.
        /// </summary>
        public bool Navigate(Type sourcePageType)
        {
            try
            {
                var page = (Page)Activator.CreateInstance(sourcePageType);
                page.Frame = this;
                Content = page;
                return true;
            }
            catch (Exception ex)
            {
                var exception = ex.InnerException ?? ex;
                Console.Error.WriteLine($"Navigation to {sourcePageType} failed: {exception}");
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { Exception = exception, SourcePageType = sourcePageType });
                return false;
            }
        }
    }

    public class UserControl : UIElement
    {
        public object DataContext { get; set; }
    }

    public class TextBlock : UIElement
    {
        public string Text { get; set; }
    }

    public class ScrollViewer : UIElement
    {
        /// <summary>
        /// Nothing scrolls in this stub, yet it always returns true. The Windows control moves to
        /// the requested offsets and zoom.
        /// </summary>
        public bool ChangeView(double? horizontalOffset, double? verticalOffset, float? zoomFactor) => true;
    }

    /// <summary>
    /// Each paragraph added is also written to standard output, so the page's log can be read.
    /// </summary>
    public class BlockCollection : Collection<Block>
    {
        protected override void InsertItem(int index, Block item)
        {
            base.InsertItem(index, item);
            if (item is Paragraph paragraph)
            {
                Console.Out.WriteLine(string.Concat(paragraph.Inlines.OfType<Run>().Select(run => run.Text)));
            }
        }
    }

    public class RichTextBlock : UIElement
    {
        public BlockCollection Blocks { get; } = new BlockCollection();
    }
}
