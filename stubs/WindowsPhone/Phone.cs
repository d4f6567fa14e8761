// The phone itself: the stand-in's own class, not a platform API. It does what a Windows Phone does with an installed
// app (start it, pump its UI thread, tap the app bar, press the camera key, Back, turn the phone, close it) and reads
// its screen as text, for the example and the tests alike.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;

namespace WindowsPhone
{
    public sealed class Phone
    {
        private PhoneApplicationFrame frame;

        private Phone() { }

        /// <summary>The folder of JPEG pictures that the primary camera shoots; no folder, no camera.</summary>
        public static string CameraFolder { get; set; }
        /// <summary>The phone's pictures library, where MediaLibrary.SavePicture writes.</summary>
        public static string PicturesFolder { get; set; } = "pictures";
        /// <summary>Where the screen writes each Image it shows, as NAME.jpg; none when null.</summary>
        public static string ScreenFolder { get; set; }
        /// <summary>The memory the app may use (DeviceExtendedProperties' ApplicationWorkingSetLimit).</summary>
        public static long ApplicationWorkingSetLimit { get; set; } = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        public Application App { get; private set; }
        public PhoneApplicationPage Page { get { return frame?.Content as PhoneApplicationPage; } }
        public bool IsClosed { get; private set; }

        /// <summary>Starts the app as a new process on the phone: its lifetime objects, Launching, its first page.</summary>
        public static Phone Launch(Type appType)
        {
            Deployment.Current = new Deployment();
            IsolatedStorageSettings.Reset();
            CameraButtons.Reset();
            PhotoCamera.Reset();
            FrameworkDispatcher.Updated = false;
            PhoneApplicationFrame.Current = null;

            var phone = new Phone();
            XElement manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(appType.Assembly.Location), "Properties", "WMAppManifest.xml")).Root;
            string firstPage = (string)manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            phone.Do(() =>
            {
                phone.App = (Application)Activator.CreateInstance(appType);
                foreach (IApplicationService service in phone.App.ApplicationLifetimeObjects.OfType<IApplicationService>())
                {
                    service.StartService(new ApplicationServiceContext());
                }
                foreach (PhoneApplicationService service in phone.App.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                {
                    service.RaiseLaunching();
                }
                phone.frame = PhoneApplicationFrame.Current;
                phone.frame.Navigate(new Uri("/" + firstPage, UriKind.Relative));
            });
            return phone;
        }

        /// <summary>Taps the app bar button with that text.</summary>
        public void Tap(string text)
        {
            ApplicationBarIconButton button = Page?.ApplicationBar?.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == text)
                ?? throw new ArgumentException("No app bar button " + text);
            Do(button.PerformClick);
        }

        public void PressShutterKey() { Do(CameraButtons.PressShutterKey); }

        /// <summary>Back: the page before, or on the first page the app closes.</summary>
        public void Back()
        {
            if (frame.CanGoBack) { Do(frame.GoBack); }
            else { Close(); }
        }

        /// <summary>Swipes the page's pivot to item <paramref name="index"/>.</summary>
        public void SelectPivot(int index)
        {
            Elements(Page).OfType<Pivot>().First().SelectedIndex = index;
        }

        /// <summary>Picks item <paramref name="index"/> of the named ListPicker.</summary>
        public void Pick(string name, int index)
        {
            ((Page.FindName(name) as ListPicker) ?? throw new ArgumentException("No ListPicker " + name)).SelectedIndex = index;
        }

        /// <summary>Turns the phone; a page turns with it when it supports that orientation.</summary>
        public void Rotate(PageOrientation orientation)
        {
            if (((int)orientation & (int)Page.SupportedOrientations) == 0) { throw new ArgumentException("The page does not turn to " + orientation); }
            Do(() => Page.OrientationChanged(orientation));
        }

        /// <summary>Closes the app, as Back on its first page does: Closing, then each lifetime object stops.</summary>
        public void Close()
        {
            if (IsClosed) { return; }
            Do(() =>
            {
                Page?.NavigatingFrom(new NavigatingCancelEventArgs(null));
                foreach (PhoneApplicationService service in App.ApplicationLifetimeObjects.OfType<PhoneApplicationService>()) { service.RaiseClosing(); }
                foreach (IApplicationService service in App.ApplicationLifetimeObjects.OfType<IApplicationService>()) { service.StopService(); }
            });
            IsClosed = true;
            Console.WriteLine("the app is closed");
        }

        /// <summary>What the screen shows: the page, its app bar and each visible element that shows something.</summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            screen.AppendLine("== " + Page.GetType().Name + " (" + Page.Orientation + ") ==");
            if (Page.ApplicationBar != null)
            {
                screen.AppendLine("app bar: " + string.Join(" | ", Page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().Select(b => b.Text)));
            }
            Show(Page.Content, "", screen);
            return screen.ToString();
        }

        private void Show(object element, string indent, StringBuilder screen)
        {
            if (element is UIElement shown && shown.Visibility == Visibility.Collapsed) { return; }
            int length = screen.Length;
            switch (element)
            {
                case Pivot pivot:
                    screen.AppendLine(indent + "Pivot: " + pivot.Title + ", selected: " + (pivot.SelectedItem as PivotItem)?.Header);
                    break;
                case PivotItem item:
                    screen.AppendLine(indent + "PivotItem: " + item.Header);
                    break;
                case Panel panel when panel.Background is VideoBrush brush && brush.Source != null:
                    screen.AppendLine(indent + "viewfinder: camera, turned " + (brush.RelativeTransform as CompositeTransform)?.Rotation + " degrees");
                    break;
                case TextBlock text:
                    screen.AppendLine(indent + "TextBlock: " + text.Text);
                    break;
                case ListPicker picker:
                    screen.AppendLine(indent + "ListPicker " + picker.Name + ": " +
                        string.Join(" ", picker.Items.Select((o, i) => i == picker.SelectedIndex ? "[" + o + "]" : o.ToString())));
                    break;
                case PerformanceProgressBar bar:
                    screen.AppendLine(indent + "progress bar " + bar.Name + ": working");
                    break;
                case WebBrowser browser:
                    screen.AppendLine(indent + "WebBrowser: " + browser.Source);
                    screen.AppendLine(indent + "  " + browser.Text);
                    break;
                case Image image when image.Source is WriteableBitmap bitmap:
                    screen.Append(indent + "Image " + image.Name + ": " + bitmap.PixelWidth + "x" + bitmap.PixelHeight);
                    screen.AppendLine(image.Opacity < 1 ? ", translucent" : "");
                    if (ScreenFolder != null)
                    {
                        Directory.CreateDirectory(ScreenFolder);
                        using (Stream file = File.Create(Path.Combine(ScreenFolder, image.Name + ".jpg")))
                        {
                            bitmap.SaveJpeg(file, bitmap.PixelWidth, bitmap.PixelHeight, 0, 90);
                        }
                    }
                    break;
            }
            string childIndent = screen.Length > length ? indent + "  " : indent;
            foreach (object child in Children(element)) { Show(child, childIndent, screen); }
        }

        private static IEnumerable<object> Children(object element)
        {
            switch (element)
            {
                case Panel panel: return panel.Children;
                case ItemsControl items: return items.Items;
                case ContentControl content: return new[] { content.Content };
                case UserControl user: return new object[] { user.Content };
                default: return new object[0];
            }
        }

        private static IEnumerable<object> Elements(object element)
        {
            return new[] { element }.Concat(Children(element).SelectMany(Elements));
        }

        /// <summary>Runs the action on the UI thread, then pumps until idle; an exception the app does not handle ends it.</summary>
        private void Do(Action action)
        {
            if (IsClosed) { throw new InvalidOperationException("The app is closed."); }
            try
            {
                Deployment.Current.Dispatcher.Run(action);
                Deployment.Current.Dispatcher.Pump();
            }
            catch
            {
                IsClosed = true;
                throw;
            }
        }
    }
}
