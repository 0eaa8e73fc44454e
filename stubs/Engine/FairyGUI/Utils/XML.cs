// Stand-in for FairyGUI.Utils: XML (an element of a parsed document) and XMLList, over System.Xml.Linq.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace FairyGUI.Utils
{
    public class XML
    {
        readonly XElement _element;

        public XML(string text)
        {
            _element = XElement.Parse(text);
        }

        internal XML(XElement element)
        {
            _element = element;
        }

        public string name
        {
            get { return _element.Name.LocalName; }
        }

        public bool HasAttribute(string attrName)
        {
            return _element.Attribute(attrName) != null;
        }

        public string GetAttribute(string attrName)
        {
            return GetAttribute(attrName, null);
        }

        public string GetAttribute(string attrName, string defValue)
        {
            XAttribute a = _element.Attribute(attrName);
            return a != null ? a.Value : defValue;
        }

        public int GetAttributeInt(string attrName)
        {
            return GetAttributeInt(attrName, 0);
        }

        public int GetAttributeInt(string attrName, int defValue)
        {
            int v;
            string s = GetAttribute(attrName);
            return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defValue;
        }

        public float GetAttributeFloat(string attrName, float defValue)
        {
            float v;
            string s = GetAttribute(attrName);
            return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defValue;
        }

        public bool GetAttributeBool(string attrName, bool defValue)
        {
            string s = GetAttribute(attrName);
            return s == null ? defValue : s == "true" || s == "1";
        }

        /// <summary>Child elements; a selector gives only the elements with that name.</summary>
        public XMLList Elements()
        {
            return new XMLList(_element.Elements().Select(e => new XML(e)).ToList());
        }

        public XMLList Elements(string selector)
        {
            return new XMLList(_element.Elements(selector).Select(e => new XML(e)).ToList());
        }

        public XMLList.Enumerator GetEnumerator(string selector)
        {
            return Elements(selector).GetEnumerator();
        }

        public override string ToString()
        {
            return _element.ToString();
        }
    }

    public class XMLList
    {
        public List<XML> rawList;

        public XMLList()
        {
            rawList = new List<XML>();
        }

        public XMLList(List<XML> list)
        {
            rawList = list;
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(rawList, null);
        }

        public struct Enumerator
        {
            readonly List<XML> _source;
            readonly string _selector;
            int _index;
            XML _current;

            public Enumerator(List<XML> source, string selector)
            {
                _source = source;
                _selector = selector;
                _index = -1;
                _current = null;
            }

            public XML Current
            {
                get { return _current; }
            }

            public bool MoveNext()
            {
                while (++_index < _source.Count)
                {
                    _current = _source[_index];
                    if (_selector == null || _current.name == _selector)
                    {
                        return true;
                    }
                }
                _current = null;
                return false;
            }

        }
    }
}
