// Stand-in for FairyGUI: UIPackage (reads the stand-in's package XML, Resources/UI/<Package>.xml, and builds objects) and UIObjectFactory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// A package file: &lt;package name="P"&gt; whose top-level elements are its items (the tag is the object type).
    /// Component-like elements hold children, &lt;controller name pages selected&gt; and &lt;transition name&gt;.
    /// A child with src="ui://Pkg/Item" is built from that item; &lt;list item="url"&gt; sets the default item.
    /// </summary>
    public class UIPackage
    {
        static readonly Dictionary<string, UIPackage> packages = new Dictionary<string, UIPackage>();

        readonly Dictionary<string, XML> _items = new Dictionary<string, XML>();

        public string name { get; private set; }
        public string assetPath { get; private set; }

        public static string UIFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources", "UI"); }
        }

        /// <summary>Adds a package by name or by a path whose last segment is the name; adding it again returns the same package.</summary>
        public static UIPackage AddPackage(string assetPath)
        {
            string pkgName = Path.GetFileNameWithoutExtension(assetPath.Replace('\\', '/').TrimEnd('/').Split('/')[^1]);
            UIPackage pkg;
            if (packages.TryGetValue(pkgName, out pkg))
            {
                return pkg;
            }
            string file = Path.Combine(UIFolder, pkgName + ".xml");
            if (!File.Exists(file))
            {
                throw new Exception("FairyGUI: Cannot load ui package in '" + assetPath + "' (" + file + ")");
            }
            pkg = new UIPackage();
            pkg.name = pkgName;
            pkg.assetPath = assetPath;
            XML root = new XML(XElement.Load(file));
            foreach (XML item in root.Elements().rawList)
            {
                string itemName = item.GetAttribute("name");
                if (!string.IsNullOrEmpty(itemName))
                {
                    pkg._items[itemName] = item;
                }
            }
            packages[pkgName] = pkg;
            return pkg;
        }

        public static UIPackage GetByName(string name)
        {
            UIPackage pkg;
            return name != null && packages.TryGetValue(name, out pkg) ? pkg : null;
        }

        public static string GetItemURL(string pkgName, string resName)
        {
            return "ui://" + pkgName + "/" + resName;
        }

        /// <summary>Splits "ui://Pkg/Item" into its package and item names (false for anything else).</summary>
        public static bool SplitURL(string url, out string pkgName, out string resName)
        {
            pkgName = resName = null;
            if (url == null || !url.StartsWith("ui://", StringComparison.Ordinal))
            {
                return false;
            }
            string rest = url.Substring(5);
            int slash = rest.IndexOf('/');
            if (slash <= 0)
            {
                return false;
            }
            pkgName = rest.Substring(0, slash);
            resName = rest.Substring(slash + 1);
            return true;
        }

        public static GObject CreateObject(string pkgName, string resName)
        {
            return CreateObject(pkgName, resName, null);
        }

        /// <summary>Builds an item (adding its package if needed); userClass, a GComponent subclass, wins over a registered extension.</summary>
        public static GObject CreateObject(string pkgName, string resName, Type userClass)
        {
            // This stub loads a package that was never added. FairyGUI's static CreateObject gives
            // null for such a package.
            UIPackage pkg = GetByName(pkgName) ?? AddPackage(pkgName);
            return pkg.CreateObject(resName, userClass);
        }

        public static GObject CreateObjectFromURL(string url)
        {
            return CreateObjectFromURL(url, null);
        }

        public static GObject CreateObjectFromURL(string url, Type userClass)
        {
            string pkgName, resName;
            if (!SplitURL(url, out pkgName, out resName))
            {
                Debug.LogWarning("FairyGUI: not a ui:// url: " + url);
                return null;
            }
            return CreateObject(pkgName, resName, userClass);
        }

        public GObject CreateObject(string resName, Type userClass)
        {
            XML item;
            if (!_items.TryGetValue(resName, out item))
            {
                Debug.LogWarning("FairyGUI: resource not found - " + resName + " in " + name);
                return null;
            }
            return Build(item, null, this, userClass);
        }

        static readonly Dictionary<string, Type> tagTypes = new Dictionary<string, Type>
        {
            { "component", typeof(GComponent) }, { "button", typeof(GButton) }, { "text", typeof(GTextField) },
            { "richtext", typeof(GRichTextField) }, { "input", typeof(GTextInput) }, { "list", typeof(GList) },
            { "loader", typeof(GLoader) }, { "graph", typeof(GGraph) }, { "group", typeof(GGroup) },
            { "image", typeof(GImage) }, { "movieclip", typeof(GMovieClip) }, { "progress", typeof(GProgressBar) },
        };

        /// <summary>
        /// Builds an object from a package item (itemXml) and/or a child element (childXml, whose attributes and
        /// inline content come after the item's). Children, controllers and transitions exist before
        /// ConstructFromXML runs.
        /// </summary>
        static GObject Build(XML itemXml, XML childXml, UIPackage pkg, Type userClass)
        {
            string url = itemXml != null ? GetItemURL(pkg.name, itemXml.GetAttribute("name")) : null;
            string tag = childXml != null && (childXml.name != "component" || itemXml == null) ? childXml.name : itemXml.name;
            Type type = userClass;
            if (type == null && url != null)
            {
                type = UIObjectFactory.GetExtension(url);
            }
            if (type == null)
            {
                if (!tagTypes.TryGetValue(tag, out type))
                {
                    Debug.LogWarning("FairyGUI: unknown element <" + tag + "> in package " + pkg.name);
                    type = typeof(GComponent);
                }
                if (type == typeof(GLoader) && UIObjectFactory.loaderType != null)
                {
                    type = UIObjectFactory.loaderType;
                }
            }
            GObject obj = (GObject)Activator.CreateInstance(type, true);
            obj.resourceURL = url;
            GComponent com = obj as GComponent;
            if (com != null)
            {
                if (itemXml != null)
                {
                    BuildContent(com, itemXml, pkg);
                }
                if (childXml != null)
                {
                    BuildContent(com, childXml, pkg);
                }
            }
            if (itemXml != null)
            {
                obj.Setup(itemXml);
            }
            if (childXml != null)
            {
                obj.Setup(childXml);
            }
            if (com != null)
            {
                com.ConstructFromXML(itemXml ?? childXml);
            }
            return obj;
        }

        static void BuildContent(GComponent com, XML xml, UIPackage pkg)
        {
            List<KeyValuePair<GObject, string>> grouped = new List<KeyValuePair<GObject, string>>();
            foreach (XML e in xml.Elements().rawList)
            {
                if (e.name == "controller")
                {
                    com.AddController(new Controller(e));
                }
                else if (e.name == "transition")
                {
                    Transition t = new Transition(com);
                    t.name = e.GetAttribute("name");
                    com.AddTransition(t);
                }
                else if (e.name == "item")
                {
                    string url = e.GetAttribute("url") ?? xml.GetAttribute("item");
                    GObject child = UIPackage.CreateObjectFromURL(url);
                    if (child != null)
                    {
                        child.Setup(e);
                        com.AddChild(child);
                    }
                }
                else
                {
                    GObject child = com.AddChild(BuildChild(e, pkg));
                    if (e.HasAttribute("group"))
                    {
                        grouped.Add(new KeyValuePair<GObject, string>(child, e.GetAttribute("group")));
                    }
                }
            }
            foreach (KeyValuePair<GObject, string> pair in grouped)
            {
                pair.Key.group = com.GetChild(pair.Value) as GGroup;
            }
            foreach (Controller c in com.Controllers)
            {
                c.UpdateButtons();
            }
        }

        static GObject BuildChild(XML e, UIPackage pkg)
        {
            string src = e.GetAttribute("src");
            if (string.IsNullOrEmpty(src))
            {
                return Build(null, e, pkg, null);
            }
            string pkgName, resName;
            if (!SplitURL(src, out pkgName, out resName))
            {
                throw new Exception("FairyGUI: bad src '" + src + "' in package " + pkg.name);
            }
            UIPackage srcPkg = GetByName(pkgName) ?? AddPackage(pkgName);
            XML item;
            if (!srcPkg._items.TryGetValue(resName, out item))
            {
                throw new Exception("FairyGUI: resource not found - " + src + " (child of package " + pkg.name + ")");
            }
            return Build(item, e, srcPkg, null);
        }
    }

    public static class UIObjectFactory
    {
        static readonly Dictionary<string, Type> extensions = new Dictionary<string, Type>();

        internal static Type loaderType;

        /// <summary>Every object built for that item url ("ui://Pkg/Item"), as an item or as a src child, is of this GComponent subclass.</summary>
        public static void SetPackageItemExtension(string url, Type type)
        {
            extensions[url] = type;
        }

        /// <summary>Every &lt;loader&gt; element is built as this GLoader subclass.</summary>
        public static void SetLoaderExtension(Type type)
        {
            loaderType = type;
        }

        internal static Type GetExtension(string url)
        {
            Type t;
            return extensions.TryGetValue(url, out t) ? t : null;
        }
    }
}
