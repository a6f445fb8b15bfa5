// Stand-in for the phone platform's XAML reader: builds the app and its pages from the XAML embedded
// in the app's assembly. There is no renderer, so what names no member of a stand-in type is ignored.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] ContentProperties = { "Children", "Content", "Items", "Setters", "Buttons" };

        // "/Page.xaml": the class that the XAML's x:Class names.
        internal static PhoneApplicationPage CreatePage(Uri uri)
        {
            var assembly = Application.Current.GetType().Assembly;
            var type = assembly.GetType((string)Read(assembly, uri.OriginalString.TrimStart('/')).Attribute(X + "Class"));
            return (PhoneApplicationPage)Activator.CreateInstance(type);
        }

        internal static void Load(object component, Assembly assembly, string name) =>
            Build(Read(assembly, name), component, new List<object>(), null, component);

        static XElement Read(Assembly assembly, string name)
        {
            using var stream = assembly.GetManifestResourceStream(name)
                ?? throw new InvalidOperationException("No XAML named " + name + " in " + assembly.GetName().Name);
            return XElement.Load(stream);
        }

        // Creates the element (the root is the component itself), then sets its attributes and adds
        // its children. Bindings take their values from item, a template's row item.
        static object Build(XElement x, object root, List<object> ancestors, object item, object self = null)
        {
            var o = self ?? Activator.CreateInstance(TypeOf(x.Name));
            var type = o.GetType();
            if (o is DataTemplate template)
            {
                template.Build = row => (UIElement)Build(x.Elements().Single(), root, ancestors, row);
                return o;
            }
            ancestors = ancestors.Append(o).ToList();
            // Attached properties such as Grid.Row, and attributes in any namespace other than
            // x:Name's, are passed over rather than set as Silverlight would set them.
            foreach (var a in x.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = a.Name.LocalName;
                if (a.Name == X + "Name")
                {
                    if (o is FrameworkElement element)
                        element.Name = a.Value;
                    ((FrameworkElement)root).names[a.Value] = o;
                }
                else if (a.Name.Namespace != XNamespace.None || name.Contains('.'))
                    continue;
                else if (type.GetEvent(name) is EventInfo e)
                    e.AddEventHandler(o, Delegate.CreateDelegate(e.EventHandlerType, root, a.Value));
                else if (type.GetProperty(name) is PropertyInfo p)
                {
                    var value = Value(a.Value, p.PropertyType, ancestors);
                    if (value is Binding binding)
                        binding.Bind(o, p, item);
                    else if (value != null)
                        p.SetValue(o, value);
                }
            }
            foreach (var child in x.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                var p = dot >= 0
                    ? type.GetProperty(child.Name.LocalName.Substring(dot + 1))
                    : ContentProperties.Select(n => type.GetProperty(n)).FirstOrDefault(q => q != null);
                if (p == null)
                    continue;
                foreach (var e in dot >= 0 ? child.Elements() : new[] { child })
                    Add(o, p, Build(e, root, ancestors, item), e);
            }
            return o;
        }

        // Fills the property where it holds a collection, by key where that is a dictionary, or sets it.
        static void Add(object o, PropertyInfo p, object value, XElement x)
        {
            var current = p.GetValue(o);
            if (current is IDictionary dictionary)
                dictionary[(string)x.Attribute(X + "Key") ?? (string)x.Attribute(X + "Name")] = value;
            else if (current is IList list)
                list.Add(value);
            else
                p.SetValue(o, value);
        }

        static Type TypeOf(XName name)
        {
            string ns = name.NamespaceName;
            // Any namespace that is not a clr-namespace maps only to these two, whereas
            // Silverlight's default XAML namespace also covers others such as System.Windows.Media
            // and System.Windows.Shapes.
            var namespaces = ns.StartsWith("clr-namespace:")
                ? new[] { ns.Substring(14).Split(';')[0] }
                : new[] { "System.Windows", "System.Windows.Controls" };
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => namespaces.Select(n => a.GetType(n + "." + name.LocalName)))
                .FirstOrDefault(t => t != null) ?? throw new InvalidOperationException("Unknown XAML element " + name);
        }

        static object Value(string text, Type type, List<object> ancestors)
        {
            if (text.StartsWith("{StaticResource "))
                return Resource(text.Substring(16).TrimEnd('}').Trim(), ancestors);
            if (text.StartsWith("{Binding"))
                return Binding.Parse(text.Substring(8, text.Length - 9), ancestors);
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            return type == typeof(object) ? text : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        // The element's and its ancestors' resources, then the application's; the phone theme's keys
        // give nothing.
        static object Resource(string key, List<object> ancestors)
        {
            foreach (var o in Enumerable.Reverse(ancestors))
                if (o is FrameworkElement element && element.Resources.TryGetValue(key, out var found))
                    return found;
            if (Application.Current.Resources.TryGetValue(key, out var resource))
                return resource;
            return key.StartsWith("Phone") ? null : throw new KeyNotFoundException("No resource " + key);
        }

        class Binding
        {
            string path, parameter, format;
            IValueConverter converter;

            // "Path, Converter={StaticResource Key}, ConverterParameter=1, StringFormat='g'"
            internal static Binding Parse(string text, List<object> ancestors)
            {
                var binding = new Binding();
                var parts = new List<string>();
                for (int i = 0, depth = 0, start = 0; i <= text.Length; i++)
                {
                    if (i == text.Length || text[i] == ',' && depth == 0)
                    {
                        parts.Add(text.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                    else
                        depth += text[i] == '{' ? 1 : text[i] == '}' ? -1 : 0;
                }
                // Keys other than these four, such as Mode or ElementName, are dropped, so no
                // binding ever writes back to its source as a TwoWay binding does in Silverlight.
                foreach (var part in parts.Where(p => p != ""))
                {
                    int eq = part.IndexOf('=');
                    string key = eq < 0 ? "Path" : part.Substring(0, eq).Trim(), value = part.Substring(eq + 1).Trim().Trim('\'');
                    if (key == "Path")
                        binding.path = value;
                    else if (key == "Converter")
                        binding.converter = (IValueConverter)Value(value, typeof(object), ancestors);
                    else if (key == "ConverterParameter")
                        binding.parameter = value;
                    else if (key == "StringFormat")
                        binding.format = value;
                }
                return binding;
            }

            // Sets the property from the source now and again each time the source says its path changed.
            internal void Bind(object target, PropertyInfo property, object source)
            {
                // Only rows built from a template have a source, so a binding anywhere else is
                // never applied; Silverlight binds such properties to the element's DataContext.
                if (source == null)
                    return;
                void Apply()
                {
                    // A dotted path, which Silverlight follows property by property, finds no
                    // property here and fails.
                    var value = path == null ? source : source.GetType().GetProperty(path).GetValue(source);
                    if (converter != null)
                        value = converter.Convert(value, property.PropertyType, parameter, CultureInfo.CurrentCulture);
                    property.SetValue(target, format == null ? value : string.Format("{0:" + format + "}", value));
                }
                Apply();
                if (source is INotifyPropertyChanged changing)
                    changing.PropertyChanged += (sender, e) => { if (e.PropertyName == path) Apply(); };
            }
        }
    }
}
