// Stand-in for FairyGUI: the widgets (GButton, GTextField, GRichTextField, GTextInput, GLoader, GImage, GMovieClip, GGraph, GGroup, GProgressBar).
using System;
using System.Collections.Generic;
using System.Text;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    public class GButton : GComponent
    {
        string _title;
        string _icon;
        bool _selected;

        public ButtonMode mode = ButtonMode.Common;
        public bool changeStateOnClick = true;
        Controller _relatedController;
        string _relatedControllerName;

        /// <summary>The page of relatedController this radio button stands for (XML: controller="c1" page="name").</summary>
        public string relatedPageId;
        public EventListener onChanged { get { return GetEventListener("onChanged"); } }

        /// <summary>The title; also written to a child text field named "title" when there is one.</summary>
        public string title
        {
            get { return _title; }
            set
            {
                _title = value;
                GTextField tf = GetChild("title") as GTextField;
                if (tf != null)
                {
                    tf.text = value;
                }
            }
        }

        public override string text
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>The icon url; also written to a child loader named "icon" when there is one.</summary>
        public override string icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                GLoader loader = GetChild("icon") as GLoader;
                if (loader != null)
                {
                    loader.url = value;
                }
            }
        }

        /// <summary>Only toggle (Check) and radio buttons keep a selected state.</summary>
        public bool selected
        {
            get { return _selected; }
            set
            {
                if (mode == ButtonMode.Common)
                {
                    return;
                }
                // Setting the value here leaves relatedController untouched; in FairyGUI,
                // selecting a radio button this way also moves its related controller to
                // relatedPageId.
                _selected = value;
            }
        }

        /// <summary>A radio button with a related controller selects its page when clicked, and is selected while the page is.</summary>
        public Controller relatedController
        {
            get
            {
                if (_relatedController == null && _relatedControllerName != null && parent != null)
                {
                    _relatedController = parent.GetController(_relatedControllerName);
                }
                return _relatedController;
            }
            set { _relatedController = value; }
        }

        internal void SetSelectedInternal(bool value)
        {
            if (mode != ButtonMode.Common)
            {
                _selected = value;
            }
        }

        /// <summary>Simulates a click: the state change of a toggle/radio button, then onClick (here and on ancestors).</summary>
        public void FireClick(bool downEffect, bool clickCall = false)
        {
            // Both arguments are ignored in this stub; in FairyGUI, downEffect on a common button
            // also plays its pressed look before the click.
            DoClick();
        }

        internal override void OnBeforeClick()
        {
            if (!changeStateOnClick)
            {
                return;
            }
            if (mode == ButtonMode.Check)
            {
                _selected = !_selected;
                onChanged.Call();
            }
            else if (mode == ButtonMode.Radio && !_selected)
            {
                _selected = true;
                Controller c = relatedController;
                if (c != null && relatedPageId != null)
                {
                    c.selectedPage = relatedPageId;
                }
                onChanged.Call();
            }
        }

        internal override void Setup(XML xml)
        {
            base.Setup(xml);
            string m = xml.GetAttribute("mode");
            if (m == "toggle" || m == "check")
            {
                mode = ButtonMode.Check;
            }
            else if (m == "radio")
            {
                mode = ButtonMode.Radio;
            }
            else if (m == "common")
            {
                mode = ButtonMode.Common;
            }
            if (xml.HasAttribute("title"))
            {
                title = xml.GetAttribute("title");
            }
            else if (xml.HasAttribute("text"))
            {
                title = xml.GetAttribute("text");
            }
            selected = xml.GetAttributeBool("selected", _selected);
            _relatedControllerName = xml.GetAttribute("controller", _relatedControllerName);
            relatedPageId = xml.GetAttribute("page", relatedPageId);
        }
    }

    public class TextFormat
    {
        public int size = 12;
        public Color color = Color.black;
    }

    public class GTextField : GObject
    {
        protected string _text = string.Empty;
        Dictionary<string, string> _templateVars;

        public TextFormat textFormat = new TextFormat();
        public bool UBBEnabled;
        public override string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        /// <summary>The text as shown: the template with its variables filled in (UBB kept as written).</summary>
        public string parsedText
        {
            get { return _templateVars != null ? ParseTemplate(_text) : _text; }
        }

        public Color color
        {
            get { return textFormat.color; }
            set { textFormat.color = value; }
        }

        public int fontSize
        {
            get { return textFormat.size; }
            set { textFormat.size = value; }
        }

        public GTextField SetVar(string name, string value)
        {
            if (_templateVars == null)
            {
                _templateVars = new Dictionary<string, string>();
            }
            _templateVars[name] = value;
            return this;
        }

        /// <summary>
        /// Empty in this stub, because parsedText applies the variables on each read; in FairyGUI,
        /// changes made with SetVar show only after FlushVars is called.
        /// </summary>
        public void FlushVars()
        {
        }

        /// <summary>Replaces {name} and {name=default} with the variables (the default when a variable is not set).</summary>
        protected string ParseTemplate(string template)
        {
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            while (pos < template.Length)
            {
                int open = template.IndexOf('{', pos);
                int close = open < 0 ? -1 : template.IndexOf('}', open);
                if (open < 0 || close < 0)
                {
                    sb.Append(template, pos, template.Length - pos);
                    break;
                }
                sb.Append(template, pos, open - pos);
                string tag = template.Substring(open + 1, close - open - 1);
                int eq = tag.IndexOf('=');
                string key = eq < 0 ? tag : tag.Substring(0, eq);
                string value;
                if (!_templateVars.TryGetValue(key, out value))
                {
                    value = eq < 0 ? string.Empty : tag.Substring(eq + 1);
                }
                sb.Append(value);
                pos = close + 1;
            }
            return sb.ToString();
        }

        internal override void Setup(XML xml)
        {
            base.Setup(xml);
            if (xml.HasAttribute("text"))
            {
                text = xml.GetAttribute("text");
            }
            fontSize = xml.GetAttributeInt("fontSize", fontSize);
            UBBEnabled = xml.GetAttributeBool("ubb", UBBEnabled);
        }
    }

    /// <summary>Keeps UBB/HTML text as written; the screen prints it.</summary>
    public class GRichTextField : GTextField
    {
        public GRichTextField()
        {
            UBBEnabled = true;
        }

    }

    public class GTextInput : GTextField
    {
        public string promptText;
        public int maxLength;
        public EventListener onChanged { get { return GetEventListener("onChanged"); } }
        public override string text
        {
            get { return _text; }
            set
            {
                value = value ?? string.Empty;
                _text = maxLength > 0 && value.Length > maxLength ? value.Substring(0, maxLength) : value;
            }
        }

        internal override void Setup(XML xml)
        {
            base.Setup(xml);
            maxLength = xml.GetAttributeInt("maxLength", maxLength);
            if (xml.HasAttribute("prompt"))
            {
                promptText = xml.GetAttribute("prompt");
            }
            if (xml.HasAttribute("promptText"))
            {
                promptText = xml.GetAttribute("promptText");
            }
        }
    }

    /// <summary>
    /// A loader keeps its url. A "ui://" url is art and loads nothing; any other url goes to LoadExternal,
    /// which a subclass (the loader extension) overrides and ends with onExternalLoadSuccess/Failed.
    /// </summary>
    public class GLoader : GObject
    {
        string _url;
        NTexture _texture;
        bool _external;

        /// <summary>True when the last external load failed.</summary>
        public bool loadFailed { get; private set; }

        public GLoader()
        {
        }

        public string url
        {
            get { return _url; }
            set
            {
                if (_url == value)
                {
                    return;
                }
                ClearContent();
                _url = value;
                if (string.IsNullOrEmpty(value) || value.StartsWith("ui://", StringComparison.Ordinal))
                {
                    return;
                }
                LoadExternal();
            }
        }

        public override string icon
        {
            get { return url; }
            set { url = value; }
        }

        public NTexture texture
        {
            get { return _texture; }
            set
            {
                ClearContent();
                _texture = value;
            }
        }

        protected virtual void LoadExternal()
        {
            // Always reports failure in this stub; FairyGUI's base loader tries to load the url
            // from Unity's Resources first.
            onExternalLoadFailed();
        }

        protected virtual void FreeExternal(NTexture texture)
        {
        }

        protected void onExternalLoadSuccess(NTexture texture)
        {
            _texture = texture;
            _external = true;
            loadFailed = false;
        }

        protected void onExternalLoadFailed()
        {
            loadFailed = true;
        }

        void ClearContent()
        {
            if (_texture != null && _external)
            {
                FreeExternal(_texture);
            }
            _texture = null;
            _external = false;
            loadFailed = false;
        }

        internal override void Setup(XML xml)
        {
            base.Setup(xml);
            if (xml.HasAttribute("url"))
            {
                url = xml.GetAttribute("url");
            }
        }

        public override void Dispose()
        {
            if (!isDisposed)
            {
                ClearContent();
            }
            base.Dispose();
        }
    }

    public class GImage : GObject
    {
        public NTexture texture;
    }

    public class GMovieClip : GObject
    {
        public bool playing = true;
        public int frame;

    }

    public class GGroup : GObject
    {
    }

    public class GGraph : GObject
    {
        /// <summary>Shows a native display object (usually a GoWrapper) in place of the graph; displayObject returns it.</summary>
        public void SetNativeObject(DisplayObject obj)
        {
            SetDisplayObject(obj);
        }

    }

    public class GProgressBar : GComponent
    {
        double _value;
        double _max = 100;
        double _min;

        public double value
        {
            get { return _value; }
            set
            {
                _value = value;
                UpdateTitle();
            }
        }

        /// <summary>The percentage, also written to a child text field named "title".</summary>
        public int percent
        {
            get { return _max > _min ? (int)Math.Round(100 * (_value - _min) / (_max - _min)) : 0; }
        }

        void UpdateTitle()
        {
            GTextField tf = GetChild("title") as GTextField;
            if (tf != null)
            {
                tf.text = percent + "%";
            }
        }

        internal override void Setup(XML xml)
        {
            base.Setup(xml);
            _max = xml.GetAttributeFloat("max", (float)_max);
            _min = xml.GetAttributeFloat("min", (float)_min);
            value = xml.GetAttributeFloat("value", (float)_value);
        }
    }
}
