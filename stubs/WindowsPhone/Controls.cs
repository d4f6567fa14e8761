// Stand-in of Silverlight's controls (System.Windows.Controls) as PhotoCam3D's pages hold them: elements that keep
// what they show, for the phone's screen to read. No layout, no renderer.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        /// <summary>
        /// A plain list here: adding an element sets no parent and accepts one that already has a
        /// parent, unlike Silverlight's UIElementCollection, which throws then.
        /// </summary>
        public List<UIElement> Children { get; } = new List<UIElement>();
        public Brush Background { get; set; }
    }

    public class Grid : Panel { }

    public class Canvas : Panel { }

    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class ItemsControl : FrameworkElement
    {
        public List<object> Items { get; } = new List<object>();
    }

    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }
}
