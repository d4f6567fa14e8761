// Stand-in of the phone's page, frame and controls (Microsoft.Phone.Controls, with the Pivot and the Silverlight
// Toolkit's ListPicker and PerformanceProgressBar): navigation between the app's XAML pages, orientation, and
// controls that keep what they show. The WebBrowser shows a file of the app's isolated storage as its text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; }
    }

    public class PhoneApplicationPage : Page
    {
        public ApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { }

        /// <summary>
        /// The orientation is taken even when SupportedOrientations excludes it, and no
        /// OrientationChanged event is raised; the phone turns a page only to an orientation it
        /// supports and raises that event too.
        /// </summary>
        internal void OrientationChanged(PageOrientation orientation)
        {
            Orientation = orientation;
            OnOrientationChanged(new OrientationChangedEventArgs(orientation));
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService navigationService;

        /// <summary>The app's frame registers itself here when the app creates it.</summary>
        public PhoneApplicationFrame()
        {
            navigationService = new NavigationService(this);
            Current = this;
        }

        internal static PhoneApplicationFrame Current { get; set; }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack { get { return backStack.Count > 0; } }

        /// <summary>Shows the page whose XAML is the one the URI names, as "/MainPage.xaml".</summary>
        public bool Navigate(Uri source)
        {
            XElement xaml = XamlLoader.Read(Application.Current.GetType().Assembly, source.OriginalString.TrimStart('/'));
            Type type = xaml == null ? null : XamlLoader.ClassOf(xaml);
            if (type == null)
            {
                var failed = new NavigationFailedEventArgs(source, new InvalidOperationException("No page " + source));
                NavigationFailed?.Invoke(this, failed);
                if (!failed.Handled) { throw failed.Exception; }
                return false;
            }
            var current = Content as PhoneApplicationPage;
            current?.NavigatingFrom(new NavigatingCancelEventArgs(source));
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            if (current != null) { backStack.Push(current); }
            // The new page is built and shown, and Navigated raised, before Navigate returns; on
            // the phone navigation is asynchronous and these come later.
            Show(page, source);
            return true;
        }

        public void GoBack()
        {
            ((PhoneApplicationPage)Content).NavigatingFrom(new NavigatingCancelEventArgs(null));
            Show(backStack.Pop(), null);
        }

        private void Show(PhoneApplicationPage page, Uri source)
        {
            page.NavigationService = navigationService;
            Content = page;
            var e = new NavigationEventArgs(page, source);
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : ItemsControl
    {
        private int selectedIndex;

        public object Title { get; set; }
        public int SelectedIndex
        {
            get { return Items.Count == 0 ? -1 : selectedIndex; }
            // Setting SelectedIndex raises no SelectionChanged here, unlike the phone's Pivot.
            set { if (value < 0 || value >= Items.Count) { throw new ArgumentOutOfRangeException(nameof(value)); } selectedIndex = value; }
        }
        public object SelectedItem { get { return SelectedIndex < 0 ? null : Items[SelectedIndex]; } }
    }

    public class ListPicker : FrameworkElement
    {
        private IEnumerable itemsSource;
        private int selectedIndex = -1;

        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate FullModeItemTemplate { get; set; }
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; selectedIndex = Items.Count > 0 ? 0 : -1; }
        }
        public int SelectedIndex
        {
            get { return selectedIndex; }
            // No SelectionChanged is raised here when the selection changes, unlike the toolkit's
            // ListPicker.
            set { if (value < -1 || value >= Items.Count) { throw new ArgumentOutOfRangeException(nameof(value)); } selectedIndex = value; }
        }
        public object SelectedItem { get { return selectedIndex < 0 ? null : Items[selectedIndex]; } }

        internal List<object> Items { get { return (itemsSource ?? new object[0]).Cast<object>().ToList(); } }
    }

    public class PerformanceProgressBar : FrameworkElement
    {
        public bool IsIndeterminate { get; set; }
    }

    public class WebBrowser : FrameworkElement
    {
        public Uri Source { get; private set; }
        internal string Document { get; private set; }

        /// <summary>Opens the file that the relative URI names in the app's isolated storage, as the phone's browser
        /// does; where there is none, it shows nothing.</summary>
        public void Navigate(Uri uri)
        {
            // The file is read at once and no Navigated or LoadCompleted event is raised, whereas
            // the phone's WebBrowser loads asynchronously and raises those events.
            Source = uri;
            Document = null;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(uri.OriginalString)) { return; }
                using (var reader = new StreamReader(store.OpenFile(uri.OriginalString, FileMode.Open, FileAccess.Read)))
                {
                    Document = reader.ReadToEnd();
                }
            }
        }

        /// <summary>The document's text, as a reader sees it.</summary>
        internal string Text
        {
            get
            {
                string text = Regex.Replace(Document ?? "", "<(script|style|title)[^>]*>.*?</\\1>|<[^>]*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                return Regex.Replace(System.Net.WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
            }
        }
    }
}
