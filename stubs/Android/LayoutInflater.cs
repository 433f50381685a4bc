// Stand-in for Android's Android.Views.LayoutInflater: builds view trees from the app's Resources/layout/*.xml at run time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, string> strings;

        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Reads &lt;app folder&gt;/Resources/layout/&lt;name&gt;.xml; attached to root, root is returned.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var name = ResourceTable.NameOf("Layout", resource)
                ?? throw new InvalidOperationException($"Resource ID #0x{resource:x} is not a layout");
            var path = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml");
            var view = Create(XDocument.Load(path).Root);
            // With attachToRoot false, Android still uses root to give the returned view its
            // layout parameters; this stub ignores root then.
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement element)
        {
            // Android's inflater also handles merge, include, requestFocus and tag elements. Here
            // those names find no view class and throw like any unknown tag.
            var type = ViewType(element.Name.LocalName)
                ?? throw new InvalidOperationException($"Binary XML: Error inflating class {element.Name.LocalName}");
            var view = (View)Activator.CreateInstance(type, context, new XmlAttributeSet());

            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null) view.Id = ResourceTable.ValueOf("Id", id.Substring(id.IndexOf('/') + 1)) ?? -1;

            var text = (string)element.Attribute(AndroidNs + "text");
            if (text != null && view is Android.Widget.TextView textView) textView.Text = Text(text);

            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements()) group.AddView(Create(child));
            }
            return view;
        }

        /// <summary>Plain names are Android's widgets; dotted names are view classes by full name, in any case (freethefruit.droid.TextViewStroked).</summary>
        static Type ViewType(string name)
        {
            var own = typeof(View).Assembly;
            if (!name.Contains('.')) return own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name);
            var type = FindType(name);
            if (type != null) return type;
            foreach (var reference in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).ToList())
            {
                try
                {
                    Assembly.Load(reference);
                }
                catch (IOException)
                {
                }
            }
            return FindType(name);
        }

        static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null);

        /// <summary>"@string/x" comes from Resources/values/strings.xml; anything else is the text itself.</summary>
        static string Text(string value)
        {
            if (!value.StartsWith("@string/")) return value;
            if (strings == null)
            {
                var path = Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml");
                strings = File.Exists(path)
                    ? XDocument.Load(path).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                    : new Dictionary<string, string>();
            }
            var key = value.Substring("@string/".Length);
            return strings.TryGetValue(key, out var text) ? text : throw new InvalidOperationException("String resource not found: " + key);
        }

        /// <summary>The layout applies id and text itself; views get no other attributes.</summary>
        sealed class XmlAttributeSet : IAttributeSet
        {
        }
    }
}
