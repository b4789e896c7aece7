// Stand-in for the Silverlight plug-in: loads the app's assembly, raises Startup, opens RootVisual,
// runs the one UI thread (a dispatcher queue) and takes typed commands, one a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Silverlight
{
    public static class Host
    {
        static readonly List<(DateTime At, Action Do)> queue = new List<(DateTime, Action)>();
        public static readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        internal static readonly List<FrameworkElement> Windows = new List<FrameworkElement>();

        public static void Main(string[] args)
        {
            Start(Assembly.LoadFrom(Path.GetFullPath(args[0])), args.Contains("--oob"));
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                {
                    Lines.Add(line);
                    Post(() => { });
                }
                Lines.Add("quit");
                Post(() => { });
            }) { IsBackground = true }.Start();
            while (true)
            {
                Wait(1e6, () => Lines.Count > 0);
                string line = Lines.Take();
                if (line.Trim() == "quit")
                    return;
                Do(line);
            }
        }

        public static void Start(Assembly app, bool outOfBrowser)
        {
            Windows.Clear();
            lock (queue)
                queue.Clear();
            FrameworkElement.Focused = null;
            Application application = (Application)Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            application.IsRunningOutOfBrowser = outOfBrowser;
            application.OnStartup();
            Open((FrameworkElement)application.RootVisual);
        }

        // On top of the open windows; Loaded is raised on each of its elements.
        internal static void Open(FrameworkElement window)
        {
            Windows.Insert(0, window);
            foreach (FrameworkElement e in window.Tree().ToList())
                e.Raise("Loaded", new RoutedEventArgs());
        }

        internal static void Post(Action action, double milliseconds = 0)
        {
            lock (queue)
            {
                queue.Add((DateTime.UtcNow.AddMilliseconds(milliseconds), action));
                Monitor.PulseAll(queue);
            }
        }

        // Runs the UI thread's queue, in order of time, for that long or until done.
        public static void Wait(double seconds, Func<bool> done = null)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(seconds);
            while (done == null || !done())
            {
                Action action = null;
                lock (queue)
                {
                    DateTime now = DateTime.UtcNow;
                    int i = 0;
                    for (int k = 1; k < queue.Count; k++)
                        if (queue[k].At < queue[i].At)
                            i = k;
                    if (queue.Count > 0 && queue[i].At <= now)
                    {
                        action = queue[i].Do;
                        queue.RemoveAt(i);
                    }
                    else if (now >= until)
                        return;
                    else
                        Monitor.Wait(queue, (queue.Count > 0 && queue[i].At < until ? queue[i].At : until) - now);
                }
                if (action != null)
                    Try(action);
            }
        }

        /// <summary>
        /// An exception from a queued action or a command is printed (its inner exception where it
        /// has one) and the loop goes on; Silverlight would raise Application.UnhandledException
        /// for it instead.
        /// </summary>
        static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.InnerException ?? e);
            }
        }

        public static void Do(string command)
        {
            string[] w = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return;
            FrameworkElement el = w.Length > 1 ? Windows.Select(x => (FrameworkElement)x.FindName(w[1])).FirstOrDefault(x => x != null) : null;
            if (w.Length > 1 && w[0] != "wait" && el == null)
                Console.WriteLine("no element named " + w[1]);
            else if (new[] { "type", "click", "enter", "focus", "up" }.Contains(w[0]) && !Usable(el))
                Console.WriteLine(w[1] + " is collapsed or disabled");
            else
                Try(() =>
                {
                    switch (w[0])
                    {
                        case "list": List(); break;
                        case "type" when el is TextBox: ((TextBox)el).Text = w.Length > 2 ? w[2] : ""; break;
                        case "type": ((PasswordBox)el).Password = w.Length > 2 ? w[2] : ""; break;
                        case "click": ((Button)el).OnClick(); break;
                        case "enter": el.Raise("MouseEnter", new MouseEventArgs()); break;
                        case "focus": FrameworkElement.MoveFocus(el); break;
                        case "up":
                            for (FrameworkElement x = el; x != null; x = x.Parent)
                                x.Raise("MouseLeftButtonUp", new MouseButtonEventArgs());
                            break;
                        case "close": Windows.OfType<ChildWindow>().First().DialogResult = false; break;
                        case "save":
                            using (FileStream file = File.Create(w[2]))
                                ((BitmapSource)((Image)el).Source).ToSKBitmap().Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
                            break;
                        case "wait": Wait(double.Parse(w[1], CultureInfo.InvariantCulture)); break;
                        default: Console.WriteLine("commands: list, type NAME TEXT, click NAME, enter NAME, focus NAME, up NAME, close, save NAME FILE, wait SECONDS, quit"); break;
                    }
                });
        }

        // What a user can reach: not collapsed (nor inside a collapsed element), and enabled.
        static bool Usable(FrameworkElement el)
        {
            for (FrameworkElement x = el; x != null; x = x.Parent)
                if (x.Visibility == Visibility.Collapsed || x is Control { IsEnabled: false })
                    return false;
            return true;
        }

        static void List()
        {
            foreach (FrameworkElement window in Windows)
            {
                Console.WriteLine(window.GetType().Name + ": " + (window as ChildWindow)?.Title);
                foreach (FrameworkElement e in window.Tree().Where(x => x.Name != null))
                {
                    string state = e switch
                    {
                        TextBox t => "\"" + t.Text + "\"",
                        PasswordBox p => "password of " + p.Password.Length,
                        ContentControl c => "\"" + c.Content + "\"",
                        ProgressBar b => b.Value + " of " + b.Maximum,
                        Image { Source: BitmapSource b } => b.PixelWidth + "x" + b.PixelHeight,
                        _ => ""
                    };
                    if (e.Visibility == Visibility.Collapsed)
                        state += " collapsed";
                    if (e is Control { IsEnabled: false })
                        state += " disabled";
                    Console.WriteLine($"  {e.Name} {e.GetType().Name} {state.Trim()}".TrimEnd());
                }
            }
        }
    }
}

namespace System.Windows.Threading
{
    // Ticks are posted to the UI thread; Stop (or a new Start) drops the ticks still to come.
    public class DispatcherTimer
    {
        int run;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start() => Schedule(++run);

        public void Stop() => run++;

        void Schedule(int r)
        {
            Silverlight.Host.Post(() =>
            {
                if (r != run)
                    return;
                Tick?.Invoke(this, EventArgs.Empty);
                if (r == run)
                    Schedule(r);
            }, Interval.TotalMilliseconds);
        }
    }
}
