// Stand-in for FairyGUI.Utils: UBBParser, turning [tag=attr]..[/tag] markup into the rich text's HTML-like markup through per-tag handlers.
using System;
using System.Collections.Generic;
using System.Text;

namespace FairyGUI.Utils
{
    public class UBBParser
    {
        public delegate string TagHandler(string tagName, bool end, string attr);

        protected Dictionary<string, TagHandler> handlers;

        string _text;
        int _readPos;

        public UBBParser()
        {
            handlers = new Dictionary<string, TagHandler>();
            handlers["url"] = OnTag_URL;
            handlers["img"] = OnTag_IMG;
            handlers["b"] = OnTag_Simple;
            handlers["i"] = OnTag_Simple;
            handlers["u"] = OnTag_Simple;
            handlers["sup"] = OnTag_Simple;
            handlers["sub"] = OnTag_Simple;
            handlers["color"] = OnTag_COLOR;
            handlers["font"] = OnTag_FONT;
            handlers["size"] = OnTag_SIZE;
        }

        protected string OnTag_URL(string tagName, bool end, string attr)
        {
            if (end)
            {
                return "</a>";
            }
            string href = string.IsNullOrEmpty(attr) ? GetTagText(false) : attr;
            return "<a href=\"" + href + "\">";
        }

        protected string OnTag_IMG(string tagName, bool end, string attr)
        {
            if (end)
            {
                return null;
            }
            string src = GetTagText(true);
            return string.IsNullOrEmpty(src) ? null : "<img src=\"" + src + "\"/>";
        }

        protected string OnTag_Simple(string tagName, bool end, string attr)
        {
            return end ? "</" + tagName + ">" : "<" + tagName + ">";
        }

        protected string OnTag_COLOR(string tagName, bool end, string attr)
        {
            return end ? "</font>" : "<font color=\"" + attr + "\">";
        }

        protected string OnTag_FONT(string tagName, bool end, string attr)
        {
            return end ? "</font>" : "<font face=\"" + attr + "\">";
        }

        protected string OnTag_SIZE(string tagName, bool end, string attr)
        {
            return end ? "</font>" : "<font size=\"" + attr + "\">";
        }

        /// <summary>The text from the current position up to the next tag; with remove, it is consumed (not copied to the output).</summary>
        protected string GetTagText(bool remove)
        {
            int pos = _text.IndexOf('[', _readPos);
            if (pos < 0)
            {
                pos = _text.Length;
            }
            string s = _text.Substring(_readPos, pos - _readPos);
            if (remove)
            {
                _readPos = pos;
            }
            return s;
        }

        /// <summary>Replaces each [tag], [tag=attr] and [/tag] that has a handler by the handler's result; other text is kept.</summary>
        public string Parse(string text)
        {
            return Parse(text, false);
        }

        public string Parse(string text, bool remove)
        {
            _text = text ?? string.Empty;
            _readPos = 0;
            StringBuilder sb = new StringBuilder();
            while (_readPos < _text.Length)
            {
                // A backslash before '[' does not escape a tag in this stub, while FairyGUI's
                // parser writes such a bracket out as plain text.
                int open = _text.IndexOf('[', _readPos);
                int close = open < 0 ? -1 : _text.IndexOf(']', open);
                if (open < 0 || close < 0)
                {
                    sb.Append(_text, _readPos, _text.Length - _readPos);
                    break;
                }
                sb.Append(_text, _readPos, open - _readPos);
                string tag = _text.Substring(open + 1, close - open - 1);
                bool end = tag.StartsWith("/", StringComparison.Ordinal);
                if (end)
                {
                    tag = tag.Substring(1);
                }
                string attr = null;
                int eq = tag.IndexOf('=');
                if (eq >= 0)
                {
                    attr = tag.Substring(eq + 1);
                    tag = tag.Substring(0, eq);
                }
                tag = tag.Trim().ToLowerInvariant();
                _readPos = close + 1;
                TagHandler handler;
                if (handlers.TryGetValue(tag, out handler))
                {
                    string repl = handler(tag, end, attr);
                    if (repl != null && !remove)
                    {
                        sb.Append(repl);
                    }
                }
                else
                {
                    sb.Append(_text, open, close - open + 1);
                }
            }
            _text = null;
            return sb.ToString();
        }
    }
}
