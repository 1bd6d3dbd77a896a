// Stand-in for the Windows Phone 7 host: System.Windows.Application.LoadComponent, which builds a
// page's tree from the XAML that a part embeds. No part of the product.
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public class Application
    {
        private const string PRESENTATION = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XAML = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string COMPONENT = ";component/";

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Assembly assembly;
            XElement root = ReadComponent(resourceLocator, out assembly);
            Apply(component, root, component, assembly);
        }

        /// <summary>
        /// Reads the XAML that "/Assembly;component/Path.xaml" names: resource "Path.xaml" of that
        /// assembly; a query string is ignored.
        /// </summary>
        internal static XElement ReadComponent(Uri uri, out Assembly assembly)
        {
            string path = uri.OriginalString.Split('?')[0];
            int i = path.IndexOf(COMPONENT, StringComparison.Ordinal);
            if (i < 0) throw new ArgumentException("Not a component URI: " + uri);

            assembly = Assembly.Load(path.Substring(1, i - 1));
            using (Stream stream = assembly.GetManifestResourceStream(path.Substring(i + COMPONENT.Length)))
            {
                if (stream == null) throw new FileNotFoundException("No XAML resource for " + uri);
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>The x:Class that the XAML at this URI declares.</summary>
        internal static Type GetComponentClass(Uri uri)
        {
            Assembly assembly;
            XElement root = ReadComponent(uri, out assembly);
            return assembly.GetType((string)root.Attribute(XName.Get("Class", XAML)), true);
        }

        private static void Apply(object target, XElement element, object component, Assembly assembly)
        {
            Type type = target.GetType();
            foreach (XAttribute attr in element.Attributes())
            {
                string name = attr.Name.LocalName;
                if (name == "Name" && (attr.Name.NamespaceName == XAML || attr.Name.Namespace == XNamespace.None))
                {
                    var named = target as FrameworkElement;
                    if (named != null) named.Name = attr.Value;
                    var scope = component as FrameworkElement;
                    if (scope != null) scope.RegisterName(attr.Value, target);
                    continue;
                }
                // Namespaced and attached attributes and markup extensions are left out.
                if (attr.Name.Namespace != XNamespace.None || name.Contains('.') || attr.Value.StartsWith("{")) continue;

                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attr.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, handler));
                    continue;
                }

                PropertyInfo property = type.GetProperty(name);
                object value = property != null && property.CanWrite ? ConvertValue(attr.Value, property.PropertyType) : null;
                if (value != null) property.SetValue(target, value, null);
            }

            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot < 0)
                {
                    AddChild(target, Build(child, component, assembly));
                    continue;
                }

                // A property element sets the property where the object has it and is skipped
                // otherwise.
                PropertyInfo property = type.GetProperty(local.Substring(dot + 1));
                XElement valueElement = child.Elements().FirstOrDefault();
                if (property != null && property.CanWrite && valueElement != null)
                {
                    property.SetValue(target, Build(valueElement, component, assembly), null);
                }
            }
        }

        private static object Build(XElement element, object component, Assembly assembly)
        {
            object created = Activator.CreateInstance(ResolveType(element.Name, assembly));
            Apply(created, element, component, assembly);
            return created;
        }

        private static Type ResolveType(XName name, Assembly componentAssembly)
        {
            string ns = name.NamespaceName;
            if (ns == PRESENTATION)
            {
                Assembly standIn = typeof(Application).Assembly;
                Type type = standIn.GetType("System.Windows.Controls." + name.LocalName) ?? standIn.GetType("System.Windows." + name.LocalName);
                if (type == null) throw new TypeLoadException("Unknown element " + name.LocalName);
                return type;
            }

            // clr-namespace:N;assembly=A, or the component's own assembly without ";assembly=".
            string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
            Assembly assembly = parts.Length > 1 ? Assembly.Load(parts[1].Substring("assembly=".Length)) : componentAssembly;
            return assembly.GetType(parts[0] + "." + name.LocalName, true);
        }

        private static object ConvertValue(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text);
            // Any other property type, such as double, gets null here, so the attribute is
            // silently not set; Silverlight's XAML parser instead converts such values through
            // type converters.
            return null;
        }

        private static void AddChild(object parent, object child)
        {
            var panel = parent as Panel;
            if (panel != null) panel.Children.Add((UIElement)child);

            var userControl = parent as UserControl;
            if (userControl != null) userControl.Content = (UIElement)child;

            var bar = parent as IApplicationBar;
            if (bar != null)
            {
                IList items = child is ApplicationBarIconButton ? bar.Buttons : bar.MenuItems;
                items.Add(child);
            }
        }
    }
}
