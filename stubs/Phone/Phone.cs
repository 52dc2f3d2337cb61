// Stand-in for the Windows Phone 7 platform (Silverlight for Windows Phone), a host that doesn't run here:
// only the types and members that src/, its XAML and the emulator use. Nothing is drawn; there is no UI thread:
// the Dispatcher's lock stands for it, and MessageBox.Show refuses a caller that doesn't hold it.
using Microsoft.Phone.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;

#pragma warning disable CS0067 // the host raises no application or navigation-failure events here

namespace System.Windows
{
    public class Application
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        internal static XElement Xaml(Assembly assembly, Uri uri)
        {
            return XElement.Load(assembly.GetManifestResourceStream(uri.OriginalString.TrimStart('/')));
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Build(component, Xaml(component.GetType().Assembly, resourceLocator), component);
        }

        static void Build(object target, XElement xaml, object component)
        {
            Type type = target.GetType();
            foreach (var a in xaml.Attributes())
            {
                string name = a.Name.LocalName;
                if (a.Name == X + "Name")
                {
                    ((FrameworkElement)target).Name = a.Value;
                    if (component is FrameworkElement scope)
                        scope.Names[a.Value] = target;
                }
                else if (name.StartsWith("Grid."))
                    typeof(Grid).GetMethod("Set" + name.Substring(5)).Invoke(null, new object[] { target, int.Parse(a.Value) });
                else if (a.Name.Namespace != XNamespace.None || a.Value.StartsWith("{"))
                    continue;
                else if (type.GetEvent(name) is EventInfo e)
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, a.Value));
                else if (type.GetProperty(name) is PropertyInfo p && p.CanWrite)
                    p.SetValue(target, p.PropertyType == typeof(Thickness)
                        ? Thickness.Parse(a.Value)
                        : p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, a.Value) : Convert.ChangeType(a.Value, p.PropertyType, CultureInfo.InvariantCulture));
            }
            foreach (var x in xaml.Elements())
            {
                int dot = x.Name.LocalName.IndexOf('.');
                if (dot < 0 && target is Panel panel)
                    panel.Children.Add((UIElement)Create(x, component));
                else if (dot < 0)
                    ((ContentControl)target).Content = Create(x, component);
                else if (type.GetProperty(x.Name.LocalName.Substring(dot + 1))?.GetValue(target) is IList list)
                    foreach (var item in x.Elements())
                        list.Add(Create(item, component));
            }
        }

        static object Create(XElement xaml, object component)
        {
            string ns = xaml.Name.NamespaceName;
            string space = ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls";
            object element = Activator.CreateInstance(typeof(Application).Assembly.GetType(space + "." + xaml.Name.LocalName));
            Build(element, xaml, component);
            return element;
        }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs { }

    public class RoutedEventArgs : EventArgs { }

    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            if (!System.Threading.Monitor.IsEntered(DependencyObject.dispatcher))
                throw new UnauthorizedAccessException("Invalid cross-thread access.");
            // Silverlight shows a modal dialog and returns a MessageBoxResult, while this stub
            // only writes the text to standard output.
            Console.WriteLine("MessageBox: " + messageBoxText);
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Stretch, Left }
    public enum VerticalAlignment { Stretch, Top }
    public enum TextWrapping { NoWrap, Wrap }

    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        internal static Thickness Parse(string text)
        {
            // Only four comma-separated values are read, whereas XAML in Silverlight also accepts
            // a single uniform value or a pair.
            double[] v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Thickness(v[0], v[1], v[2], v[3]);
        }
    }

    public class DependencyObject
    {
        internal static readonly Dispatcher dispatcher = new Dispatcher();
        public Dispatcher Dispatcher => dispatcher;
    }

    public class UIElement : DependencyObject
    {
        internal int Row, Column;
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        public object FindName(string name)
        {
            return Names.GetValueOrDefault(name);
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        // One lock stands for the UI thread: an action runs at once, never beside another.
        public void BeginInvoke(Action a)
        {
            // Silverlight queues the action on the UI thread and returns at once, but this runs it
            // on the calling thread before returning.
            lock (this)
                a();
        }
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public static void SetRow(UIElement element, int value) => element.Row = value;
        public static void SetColumn(UIElement element, int value) => element.Column = value;
    }

    public class RowDefinition { }
    public class ColumnDefinition { }
    public class StackPanel : Panel { }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class ScrollViewer : ContentControl { }

    public class ButtonBase : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        /// <summary>
        /// This is public here, while Silverlight's OnClick is protected, and it raises Click even
        /// when IsEnabled is false.
        /// </summary>
        public void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Button : ButtonBase { }
    public class HyperlinkButton : ButtonBase { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
        public TextWrapping TextWrapping { get; set; }
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public BitmapImage Source { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard { }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Navigation
{
    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source) => frame.Navigate(source);
    }

    public class NavigationEventArgs : EventArgs { }
    public class NavigationFailedEventArgs : EventArgs { }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // Creates the page of x:Class in the app's XAML at that path and shows it.
        public bool Navigate(Uri source)
        {
            Assembly app = Application.Current.GetType().Assembly;
            string page = (string)Application.Xaml(app, source).Attribute(Application.X + "Class");
            // The phone's frame navigates asynchronously, keeps a back stack and raises
            // NavigationFailed, but this creates and shows the page at once and keeps no history.
            var content = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(page));
            content.NavigationService = new NavigationService(this);
            Content = content;
            Navigated?.Invoke(this, new NavigationEventArgs());
            return true;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
}
