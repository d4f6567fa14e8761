// Stand-in of Silverlight's XAML parser (Application.LoadComponent): builds a page's or the application's XAML onto
// the component. Layout, fonts, brushes and attached properties have no renderer here
// and are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlLoader
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Media" };

        private readonly object root;

        private XamlLoader(object root) { this.root = root; }

        internal static void Load(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            new XamlLoader(component).Apply(component, Read(assembly, parts[1]));
        }

        /// <summary>The root element of the XAML embedded as <paramref name="name"/>, or null when there is none.</summary>
        internal static XElement Read(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                return stream == null ? null : XDocument.Load(stream).Root;
            }
        }

        internal static Type ClassOf(XElement root)
        {
            return root.Attribute(Xaml + "Class") is XAttribute c ? FindType(c.Value) : null;
        }

        private static Type FindType(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        private static Type Resolve(XName name)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                return FindType(ns.Substring(14).Split(';')[0] + "." + name.LocalName);
            }
            return DefaultNamespaces.Select(n => typeof(Application).Assembly.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null);
        }

        private void Apply(object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == Xaml)
                {
                    if (name == "Name") { Register(target, attribute.Value); }
                    continue;
                }
                if (attribute.Name.Namespace != XNamespace.None || name.Contains('.')) { continue; }

                EventInfo evt = target.GetType().GetEvent(name);
                if (evt != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(name);
                // An attribute that names no writable property is dropped silently, and so is one
                // whose text this loader cannot convert (brushes, thicknesses, lengths);
                // Silverlight's parser converts those and throws a XamlParseException for a
                // property it cannot find.
                if (property != null && property.CanWrite && TryConvert(attribute.Value, property.PropertyType, out object value))
                {
                    property.SetValue(target, value);
                }
            }

            // A DataTemplate keeps no content here, so anything it would build later comes out
            // empty; Silverlight stores the template's XAML for each use.
            if (target is DataTemplate) { return; }

            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddChild(target, Build(child, false));
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                List<XElement> items = child.Elements().ToList();
                List<object> values = items.Select(e => Build(e, property == null)).ToList();
                // A property element that this type lacks is skipped, and so are its unknown
                // children, where Silverlight throws.
                if (property == null) { continue; }
                object current = property.GetValue(target);
                if (current is IDictionary dictionary)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        dictionary[(string)items[i].Attribute(Xaml + "Key") ?? (string)items[i].Attribute(Xaml + "Name")] = values[i];
                    }
                }
                else if (current is IList list) { values.ForEach(v => list.Add(v)); }
                else { property.SetValue(target, values.Single()); }
            }
        }

        /// <summary>Builds an element; one of an unknown type is skipped where <paramref name="lenient"/>.</summary>
        private object Build(XElement element, bool lenient)
        {
            Type type = Resolve(element.Name);
            if (type == null)
            {
                if (lenient) { return null; }
                throw new XamlParseException("Unknown element " + element.Name);
            }
            object built = Activator.CreateInstance(type);
            Apply(built, element);
            return built;
        }

        private void Register(object element, string name)
        {
            if (element is FrameworkElement framework) { framework.Name = name; }
            if (root is FrameworkElement scope) { scope.names[name] = element; }
        }

        private static void AddChild(object parent, object child)
        {
            foreach (string collection in new[] { "Children", "Items" })
            {
                if (parent.GetType().GetProperty(collection)?.GetValue(parent) is IList list) { list.Add(child); return; }
            }
            parent.GetType().GetProperty("Content").SetValue(parent, child);
        }

        private bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            if (text.StartsWith("{")) { value = Evaluate(text); }
            else if (type == typeof(string) || type == typeof(object)) { value = text; }
            else if (type.IsEnum) { value = Enum.Parse(type, text); }
            else if (type == typeof(Uri)) { value = new Uri(text, UriKind.RelativeOrAbsolute); }
            else if (type.IsPrimitive) { value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture); }
            else { return false; }
            return true;
        }

        /// <summary>{StaticResource K} and {Binding Path=A.B, Source={StaticResource K}}, read once.</summary>
        private object Evaluate(string text)
        {
            string inner = text.Trim().Substring(1, text.Trim().Length - 2).Trim();
            int space = inner.IndexOf(' ');
            string kind = space < 0 ? inner : inner.Substring(0, space);
            string arguments = space < 0 ? "" : inner.Substring(space + 1).Trim();
            if (kind == "StaticResource") { return FindResource(arguments); }
            if (kind != "Binding") { throw new XamlParseException("Unknown markup extension " + kind); }

            string path = null;
            object source = null;
            foreach (string argument in SplitArguments(arguments))
            {
                int equals = argument.IndexOf('=');
                string key = equals < 0 ? "Path" : argument.Substring(0, equals).Trim();
                string value = argument.Substring(equals + 1).Trim();
                if (key == "Path") { path = value; }
                else if (key == "Source") { source = value.StartsWith("{") ? Evaluate(value) : value; }
            }
            // Silverlight reads a binding that has no Source from the DataContext and keeps every
            // binding live; here the value is read once, and a missing Source throws.
            if (source == null) { throw new XamlParseException("A binding without a source has nothing to read: " + text); }
            foreach (string step in (path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                source = source.GetType().GetProperty(step).GetValue(source);
            }
            return source;
        }

        private static IEnumerable<string> SplitArguments(string arguments)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == '{') { depth++; }
                else if (arguments[i] == '}') { depth--; }
                else if (arguments[i] == ',' && depth == 0) { yield return arguments.Substring(start, i - start); start = i + 1; }
            }
            if (start < arguments.Length) { yield return arguments.Substring(start); }
        }

        private object FindResource(string key)
        {
            foreach (ResourceDictionary resources in new[] { (root as FrameworkElement)?.Resources, Application.Current?.Resources })
            {
                if (resources != null && resources.TryGetValue(key, out object found)) { return found; }
            }
            throw new XamlParseException("No resource " + key);
        }
    }
}
