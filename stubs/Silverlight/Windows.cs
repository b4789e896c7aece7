// Stand-in for Silverlight's System.Windows runtime: only the types and members that GifFrame calls,
// with Silverlight's behaviour where the app relies on it. No layout and no drawing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml.Linq;
using Silverlight;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);
    public class RoutedEventArgs : EventArgs { }
    public class SizeChangedEventArgs : RoutedEventArgs { public Size NewSize { get; } }
    public class ExceptionRoutedEventArgs : RoutedEventArgs { }
    public class StartupEventArgs : EventArgs { }
    public enum Visibility { Visible, Collapsed }

    public struct Size
    {
        public double Width { get; }
        public double Height { get; }
    }

    public struct Rect
    {
        /// <summary>
        /// x and y are dropped; Silverlight's Rect keeps them as X and Y.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this() { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Prints the text and returns at once; Silverlight's MessageBox.Show blocks until the user
        /// closes the box and returns a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText) => Console.WriteLine("MessageBox: " + messageBoxText);
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public bool IsRunningOutOfBrowser { get; internal set; }
        public event StartupEventHandler Startup;

        public Application() { Current = this; }

        internal void OnStartup() => Startup?.Invoke(this, new StartupEventArgs());

        // "/Assembly;component/path": the manifest resource of that logical name.
        static Stream Resource(Uri uri)
        {
            string[] parts = uri.OriginalString.TrimStart('/').Split(";component/");
            return AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]).GetManifestResourceStream(parts[1]);
        }

        /// <summary>
        /// A resource that is missing from a loaded assembly gives an info whose Stream is null;
        /// Silverlight's GetResourceStream returns null itself for a missing resource.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource) => new StreamResourceInfo(Resource(uriResource), null);

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Build((FrameworkElement)component, XElement.Load(Resource(resourceLocator)), component);
        }

        // The root's attributes go on the component; each child element becomes the stand-in type of its name.
        static void Build(FrameworkElement element, XElement xml, object component)
        {
            foreach (XAttribute a in xml.Attributes())
            {
                string name = a.Name.LocalName;
                if (a.Name == XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml"))
                    element.Name = a.Value;
                if (a.IsNamespaceDeclaration || a.Name.Namespace != XNamespace.None || name.Contains('.'))
                    continue;
                // An attribute whose property is missing, read-only or of another type, such as a
                // brush, a Uri or an image source, is skipped without error; Silverlight's XAML
                // parser converts such values and throws on unknown names.
                EventInfo ev = element.GetType().GetEvent(name);
                PropertyInfo p = element.GetType().GetProperty(name);
                if (ev != null)
                    ev.AddEventHandler(element, Delegate.CreateDelegate(ev.EventHandlerType, component, a.Value));
                else if (p != null && p.CanWrite && (p.PropertyType.IsEnum || p.PropertyType == typeof(object) || p.PropertyType.IsPrimitive || p.PropertyType == typeof(string)))
                    p.SetValue(element, p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, a.Value)
                        : p.PropertyType == typeof(object) ? a.Value : Convert.ChangeType(a.Value, p.PropertyType, CultureInfo.InvariantCulture));
            }
            foreach (XElement x in xml.Elements().Where(x => !x.Name.LocalName.Contains('.')))
            {
                Type type = typeof(Application).Assembly.GetTypes().First(t => t.Name == x.Name.LocalName && t.IsSubclassOf(typeof(FrameworkElement)));
                FrameworkElement child = (FrameworkElement)Activator.CreateInstance(type);
                child.Parent = element;
                element.Elements.Add(child);
                Build(child, x, component);
            }
        }
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        internal static FrameworkElement Focused;
        internal FrameworkElement Parent;
        internal List<FrameworkElement> Elements = new List<FrameworkElement>();
        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public event RoutedEventHandler Loaded, GotFocus, LostFocus;
        public event SizeChangedEventHandler SizeChanged;
        public event MouseEventHandler MouseEnter;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        public object FindName(string name) => Tree().FirstOrDefault(e => e.Name == name);

        internal IEnumerable<FrameworkElement> Tree() => Elements.SelectMany(e => e.Tree()).Prepend(this);

        // Raises the event of that name on this element (its handlers, with this element as the sender).
        internal void Raise(string strEvent, EventArgs e)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
                if (t.GetField(strEvent, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetValue(this) is Delegate handler)
                    handler.DynamicInvoke(this, e);
        }

        internal static void MoveFocus(FrameworkElement element)
        {
            if (Focused == element)
                return;
            FrameworkElement old = Focused;
            Focused = element;
            old?.Raise("LostFocus", new RoutedEventArgs());
            element.Raise("GotFocus", new RoutedEventArgs());
        }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Focus always succeeds here, even on a disabled or collapsed control; Silverlight's
        /// returns false when the control cannot take focus.
        /// </summary>
        public bool Focus() { MoveFocus(this); return true; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl { }

    public class ChildWindow : ContentControl
    {
        bool? result;
        public string Title { get; set; }
        public event EventHandler Closed;
        public event EventHandler<CancelEventArgs> Closing;

        // A new value closes the window, unless OnClosing cancels it.
        public bool? DialogResult
        {
            get { return result; }
            set
            {
                if (result == value || value == null)
                    return;
                result = value;
                CancelEventArgs e = new CancelEventArgs();
                OnClosing(e);
                if (e.Cancel)
                {
                    result = null;
                    return;
                }
                Host.Windows.Remove(this);
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Show()
        {
            result = null;
            Host.Open(this);
        }

        protected virtual void OnClosing(CancelEventArgs e) => Closing?.Invoke(this, e);
    }

    public class Grid : FrameworkElement { }
    public class StackPanel : FrameworkElement { }
    public class Border : FrameworkElement { }
    public class WebBrowser : FrameworkElement { }
    public class Label : ContentControl { }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class ProgressBar : Control
    {
        public double Value { get; set; }
        public double Maximum { get; set; } = 100;
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        protected internal virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class HyperlinkButton : Button
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected internal override void OnClick()
        {
            // Navigation is only printed; Silverlight's HyperlinkButton opens NavigateUri in the
            // TargetName frame or window.
            base.OnClick();
            Console.WriteLine($"Navigate: {NavigateUri} {TargetName}");
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    // The file is the next line typed in the host; an empty line cancels.
    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public FileInfo File { get; private set; }

        public bool? ShowDialog()
        {
            // The Filter is only printed, not applied, and the path is not checked to exist;
            // Silverlight's dialog lets the user pick only existing files that match it.
            Console.WriteLine("OpenFileDialog (" + Filter + "): type the file's path");
            string strPath = Host.Lines.Take();
            File = strPath.Trim() == "" ? null : new FileInfo(strPath.Trim());
            return File != null;
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public class MouseEventArgs : RoutedEventArgs { }
    public class MouseButtonEventArgs : MouseEventArgs { }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlWindow
    {
        public void Navigate(Uri navigateToUri, string target) => Console.WriteLine($"Navigate: {navigateToUri} {target}");
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; }
        public Stream Stream { get; }
    }
}

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings
    {
        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();
    }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard { }
}
