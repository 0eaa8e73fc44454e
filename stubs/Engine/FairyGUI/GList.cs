// Stand-in for FairyGUI: GList (items, pool, virtual and looping lists, selection) and ScrollPane (pages instead of pixels).
using System;
using System.Collections.Generic;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    public delegate void ListItemRenderer(int index, GObject item);

    /// <summary>
    /// There is no viewport: a virtual list keeps all numItems items realised as its children. A looping
    /// list shows each item once, its children rotated so that child 0 is the first item in view
    /// (the scroll pane's page).
    /// </summary>
    public class GList : GComponent
    {
        readonly Dictionary<string, Stack<GObject>> _pool = new Dictionary<string, Stack<GObject>>();
        // Virtual lists: the object of each item index.
        readonly List<GObject> _items = new List<GObject>();
        bool _virtual;
        bool _loop;
        int _lastSelected = -1;

        public string defaultItem;
        public ListItemRenderer itemRenderer;
        public ListSelectionMode selectionMode = ListSelectionMode.Single;
        public ListLayoutType layout;
        public bool foldInvisibleItems;
        public bool scrollItemToViewOnClick = true;

        public GList()
        {
            scrollPane = new ScrollPane(this);
        }

        public EventListener onClickItem { get { return GetEventListener("onClickItem"); } }
        public bool isVirtual
        {
            get { return _virtual; }
        }

        public bool isLooping
        {
            get { return _loop; }
        }

        public void SetVirtual()
        {
            _virtual = true;
        }

        public void SetVirtualAndLoop()
        {
            _virtual = true;
            _loop = true;
        }

        // ---- pool ----

        public GObject GetFromPool(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = defaultItem;
            }
            Stack<GObject> stack;
            if (url != null && _pool.TryGetValue(url, out stack) && stack.Count > 0)
            {
                GObject pooled = stack.Pop();
                pooled.visible = true;
                return pooled;
            }
            if (string.IsNullOrEmpty(url))
            {
                throw new InvalidOperationException("FairyGUI: list '" + name + "' has no defaultItem");
            }
            return UIPackage.CreateObjectFromURL(url);
        }

        public void ReturnToPool(GObject obj)
        {
            string url = obj.resourceURL ?? defaultItem ?? string.Empty;
            Stack<GObject> stack;
            if (!_pool.TryGetValue(url, out stack))
            {
                stack = new Stack<GObject>();
                _pool[url] = stack;
            }
            stack.Push(obj);
        }

        public GObject AddItemFromPool()
        {
            return AddChild(GetFromPool(null));
        }

        public void RemoveChildToPoolAt(int index)
        {
            ReturnToPool(RemoveChildAt(index));
        }

        // ---- items ----

        /// <summary>
        /// Setting it creates or removes item objects (from the default item, through the pool) and calls
        /// itemRenderer on each item with its index.
        /// </summary>
        public int numItems
        {
            get { return _virtual ? _items.Count : numChildren; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (_virtual)
                {
                    while (_items.Count > value)
                    {
                        GObject obj = _items[_items.Count - 1];
                        _items.RemoveAt(_items.Count - 1);
                        RemoveChild(obj);
                        ReturnToPool(obj);
                    }
                    while (_items.Count < value)
                    {
                        GObject obj = GetFromPool(null);
                        _items.Add(obj);
                    }
                    scrollPane.ClampPage();
                    ArrangeVirtualChildren();
                    RenderAll();
                }
                else
                {
                    while (numChildren > value)
                    {
                        RemoveChildToPoolAt(numChildren - 1);
                    }
                    while (numChildren < value)
                    {
                        AddItemFromPool();
                    }
                    RenderAll();
                }
            }
        }

        void RenderAll()
        {
            if (itemRenderer == null)
            {
                return;
            }
            GObject[] children = GetChildren();
            for (int i = 0; i < children.Length; i++)
            {
                itemRenderer(ChildIndexToItemIndex(i), children[i]);
            }
        }

        /// <summary>Puts the realised items in child order: for a looping list starting at the page in view.</summary>
        internal void ArrangeVirtualChildren()
        {
            if (!_virtual)
            {
                return;
            }
            int n = _items.Count;
            int first = _loop && n > 0 ? Mod(scrollPane.currentPageX, n) : 0;
            for (int i = 0; i < n; i++)
            {
                GObject obj = _items[(first + i) % n];
                if (obj.parent != this)
                {
                    AddChildAt(obj, i);
                }
                else
                {
                    SetChildIndex(obj, i);
                }
            }
        }

        static int Mod(int a, int n)
        {
            return ((a % n) + n) % n;
        }

        public void RefreshVirtualList()
        {
            ArrangeVirtualChildren();
            RenderAll();
        }

        public int ChildIndexToItemIndex(int index)
        {
            if (!_virtual || !_loop || _items.Count == 0)
            {
                return index;
            }
            return Mod(scrollPane.currentPageX + index, _items.Count);
        }

        /// <summary>Scrolls so that the item is in view: a looping list with snapItemOffsetX > 0 keeps the previous item at child 0 and this one at child 1.</summary>
        public void ScrollToView(int index, bool ani = false, bool setFirst = false)
        {
            int page = index;
            if (_loop && scrollPane.snapItemOffsetX > 0)
            {
                page = index - 1;
            }
            scrollPane.SetPage(page);
        }

        public void ResizeToFit(int itemCount, int minSize = 0)
        {
        }

        public void ClearSelection()
        {
            _lastSelected = -1;
            for (int i = 0; i < numChildren; i++)
            {
                GButton b = GetChildAt(i) as GButton;
                if (b != null)
                {
                    b.selected = false;
                }
            }
        }

        /// <summary>A click that reached this list from one of its items: select it, then onClickItem with the item as data.</summary>
        internal void OnItemClicked(GObject item, EventContext click)
        {
            if (selectionMode != ListSelectionMode.None)
            {
                int index = ChildIndexToItemIndex(GetChildIndex(item));
                if (selectionMode == ListSelectionMode.Single)
                {
                    ClearSelection();
                }
                _lastSelected = index;
                GButton b = item as GButton;
                if (b != null)
                {
                    b.selected = true;
                }
            }
            EventContext context = new EventContext();
            context.type = "onClickItem";
            context.data = item;
            context.initiator = item;
            context.inputEvent = click.inputEvent;
            DispatchContext(context);
        }

        internal override void Setup(XML xml)
        {
            base.Setup(xml);
            if (xml.HasAttribute("item"))
            {
                defaultItem = xml.GetAttribute("item");
            }
            string l = xml.GetAttribute("layout");
            if (l == "row")
            {
                layout = ListLayoutType.SingleRow;
            }
            else if (l == "column")
            {
                layout = ListLayoutType.SingleColumn;
            }
            if (xml.GetAttributeBool("virtual", false))
            {
                SetVirtual();
            }
            if (xml.GetAttributeBool("loop", false))
            {
                SetVirtualAndLoop();
            }
        }
    }

    /// <summary>
    /// Scrolling counts in pages (a page = one item of the owner list, or one view of a component):
    /// ScrollLeft/ScrollUp go back, ScrollRight/ScrollDown forward, both axes share the page.
    /// A page change raises onScroll then onScrollEnd at the next frame.
    /// </summary>
    public class ScrollPane : EventDispatcher
    {
        /// <summary>The project's own flag: a horizontal page flip is running.</summary>
        public static bool isHengZidong;
        public static ScrollPane draggingPane;

        public Vector2 _beginTouchPos;
        public Vector2 _lastTouchPos;
        public float snapItemOffsetX;

        public bool touchEffect = true;

        int _page;
        bool _dragging;
        bool _eventsPending;

        /// <summary>CancelDragging let go of the current touch: its further moves reach neither this pane nor its owner until a new touch begins.</summary>
        internal bool letGo;

        public ScrollPane(GComponent owner)
        {
            this.owner = owner;
        }

        public GComponent owner { get; private set; }

        public EventListener onScroll { get { return GetEventListener("onScroll"); } }
        public EventListener onScrollEnd { get { return GetEventListener("onScrollEnd"); } }

        GList ownerList
        {
            get { return owner as GList; }
        }

        bool looping
        {
            get { return ownerList != null && ownerList.isLooping; }
        }

        int pageCount
        {
            get
            {
                GList list = ownerList;
                return list != null ? Math.Max(1, list.numItems) : 1;
            }
        }
        public int currentPageX
        {
            get { return _page; }
            set { SetPage(value); }
        }

        public int currentPageY
        {
            get { return _page; }
            set { SetPage(value); }
        }
        public void ScrollLeft(float ratio, bool ani = false) { ScrollBy(-Steps(ratio)); }
        public void ScrollRight(float ratio, bool ani = false) { ScrollBy(Steps(ratio)); }
        public void ScrollUp(float ratio, bool ani = false) { ScrollBy(-Steps(ratio)); }
        public void ScrollDown(float ratio, bool ani = false) { ScrollBy(Steps(ratio)); }

        static int Steps(float ratio)
        {
            return Math.Max(1, (int)Math.Round(ratio));
        }

        void ScrollBy(int delta)
        {
            SetPage(_page + delta);
        }

        public void ScrollToView(GObject obj, bool ani = false, bool setFirst = false)
        {
            GList list = ownerList;
            if (obj == null || obj.parent != owner)
            {
                return;
            }
            if (list != null)
            {
                list.ScrollToView(list.ChildIndexToItemIndex(owner.GetChildIndex(obj)), ani, setFirst);
            }
            else
            {
                SetPage(owner.GetChildIndex(obj));
            }
        }

        public void CancelDragging()
        {
            _dragging = false;
            letGo = true;
            if (draggingPane == this)
            {
                draggingPane = null;
            }
        }

        /// <summary>Moves to a page (wrapping on a looping list, clamped otherwise); a change raises onScroll and onScrollEnd at the next frame.</summary>
        internal void SetPage(int page)
        {
            int n = pageCount;
            page = looping ? ((page % n) + n) % n : Math.Max(0, Math.Min(page, n - 1));
            if (page == _page)
            {
                return;
            }
            _page = page;
            GList list = ownerList;
            if (list != null)
            {
                list.ArrangeVirtualChildren();
            }
            PostScrollEvents();
        }

        internal void ClampPage()
        {
            int n = pageCount;
            _page = looping ? ((_page % n) + n) % n : Math.Max(0, Math.Min(_page, n - 1));
        }

        void PostScrollEvents()
        {
            if (_eventsPending)
            {
                return;
            }
            _eventsPending = true;
            EngineLoop.Post(() =>
            {
                _eventsPending = false;
                if (owner.isDisposed)
                {
                    return;
                }
                onScroll.Call();
                onScrollEnd.Call();
            });
        }

        internal void OnTouchBegin(Vector2 pos)
        {
            _beginTouchPos = pos;
            _lastTouchPos = pos;
            _dragging = false;
            letGo = false;
        }

        internal void OnTouchMove(Vector2 pos)
        {
            _lastTouchPos = pos;
            if (!touchEffect)
            {
                return;
            }
            if (!_dragging && (pos - _beginTouchPos).magnitude > UIConfig.touchDragSensitivity)
            {
                _dragging = true;
                draggingPane = this;
            }
            if (_dragging)
            {
                onScroll.Call();
            }
        }

        /// <summary>A drag that was not cancelled turns one page against its main direction (drag left = next page).</summary>
        internal void OnTouchEnd(Vector2 pos)
        {
            _lastTouchPos = pos;
            if (!_dragging)
            {
                return;
            }
            CancelDragging();
            Vector2 d = pos - _beginTouchPos;
            float main = Math.Abs(d.x) >= Math.Abs(d.y) ? d.x : d.y;
            int before = _page;
            ScrollBy(main < 0 ? 1 : -1);
            if (_page == before)
            {
                PostScrollEvents();
            }
        }
    }
}
