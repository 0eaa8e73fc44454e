// Stand-in for FairyGUI: GComponent (children, controllers, transitions, scroll pane), Controller and Transition.
using System;
using System.Collections.Generic;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    public class GComponent : GObject
    {
        readonly List<GObject> _children = new List<GObject>();
        readonly List<Controller> _controllers = new List<Controller>();
        readonly List<Transition> _transitions = new List<Transition>();

        public ScrollPane scrollPane { get; internal set; }
        public bool opaque = true;
        public Margin margin;
        public List<Controller> Controllers { get { return _controllers; } }

        /// <summary>Called after the children, controllers and transitions from the package XML exist.</summary>
        public virtual void ConstructFromXML(XML xml)
        {
        }

        internal override void Setup(XML xml)
        {
            base.Setup(xml);
            opaque = xml.GetAttributeBool("opaque", opaque);
            if (scrollPane == null && xml.GetAttributeBool("scroll", false))
            {
                scrollPane = new ScrollPane(this);
            }
        }

        // ---- children ----

        public int numChildren
        {
            get { return _children.Count; }
        }

        public GObject AddChild(GObject child)
        {
            return AddChildAt(child, _children.Count);
        }

        /// <summary>Inserts the child; children stay ordered by sortingOrder (higher on top), equal orders by arrival.</summary>
        public virtual GObject AddChildAt(GObject child, int index)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }
            bool wasOnStage = child.onStage;
            if (child.parent == this)
            {
                _children.Remove(child);
            }
            else if (child.parent != null)
            {
                child.parent.RemoveChild(child);
                wasOnStage = false;
            }
            int lo = 0, hi = 0;
            foreach (GObject c in _children)
            {
                if (c.sortingOrder < child.sortingOrder)
                {
                    lo++;
                }
                if (c.sortingOrder <= child.sortingOrder)
                {
                    hi++;
                }
            }
            // An index outside 0..numChildren is clamped into range here, unlike FairyGUI, which
            // throws for an invalid child index; as there, a child with a nonzero sortingOrder
            // ignores the index and goes after every child whose order is lower or equal.
            index = child.sortingOrder != 0 ? hi : Math.Max(lo, Math.Min(index, hi));
            _children.Insert(index, child);
            child.SetParentInternal(this);
            if (!wasOnStage && onStage)
            {
                NotifyStage(child, true);
            }
            return child;
        }

        internal void ChildSortingOrderChanged(GObject child)
        {
            _children.Remove(child);
            AddChildAt(child, _children.Count);
        }

        public GObject RemoveChild(GObject child, bool dispose = false)
        {
            int index = _children.IndexOf(child);
            if (index >= 0)
            {
                RemoveChildAt(index, dispose);
            }
            return child;
        }

        public GObject RemoveChildAt(int index, bool dispose = false)
        {
            GObject child = _children[index];
            bool wasOnStage = child.onStage;
            _children.RemoveAt(index);
            child.SetParentInternal(null);
            if (wasOnStage)
            {
                NotifyStage(child, false);
            }
            if (dispose)
            {
                child.Dispose();
            }
            return child;
        }

        static void NotifyStage(GObject obj, bool added)
        {
            obj.OnStageChanged(added);
            obj.DispatchEvent(added ? "onAddedToStage" : "onRemovedFromStage");
            GComponent com = obj as GComponent;
            if (com != null)
            {
                foreach (GObject c in com._children.ToArray())
                {
                    NotifyStage(c, added);
                }
            }
        }

        public GObject GetChild(string name)
        {
            foreach (GObject c in _children)
            {
                if (c.name == name)
                {
                    return c;
                }
            }
            return null;
        }

        public GObject GetChildAt(int index)
        {
            return _children[index];
        }

        public int GetChildIndex(GObject child)
        {
            return _children.IndexOf(child);
        }

        public void SetChildIndex(GObject child, int index)
        {
            int old = _children.IndexOf(child);
            // An object that is not a child is ignored silently in this stub, unlike FairyGUI,
            // which throws; the new index also ignores sortingOrder here.
            if (old < 0)
            {
                return;
            }
            _children.RemoveAt(old);
            _children.Insert(Math.Max(0, Math.Min(index, _children.Count)), child);
        }

        public void SwapChildren(GObject child1, GObject child2)
        {
            SwapChildrenAt(_children.IndexOf(child1), _children.IndexOf(child2));
        }

        public void SwapChildrenAt(int index1, int index2)
        {
            // A pair where either object is not a child leaves the list unchanged in this stub,
            // unlike FairyGUI's SwapChildren, which throws.
            if (index1 < 0 || index2 < 0)
            {
                return;
            }
            GObject c = _children[index1];
            _children[index1] = _children[index2];
            _children[index2] = c;
        }

        public GObject[] GetChildren()
        {
            return _children.ToArray();
        }

        internal List<GObject> childList
        {
            get { return _children; }
        }

        // ---- controllers and transitions ----

        public void AddController(Controller controller)
        {
            controller.parent = this;
            _controllers.Add(controller);
        }

        public Controller GetController(string name)
        {
            return _controllers.Find(c => c.name == name);
        }

        internal void AddTransition(Transition transition)
        {
            _transitions.Add(transition);
        }

        public Transition GetTransition(string name)
        {
            return _transitions.Find(t => t.name == name);
        }

        public Transition GetTransitionAt(int index)
        {
            return _transitions[index];
        }

        public override void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            foreach (Transition t in _transitions)
            {
                t.Stop();
            }
            base.Dispose();
            foreach (GObject c in _children.ToArray())
            {
                c.Dispose();
            }
        }
    }

    public class Controller : EventDispatcher
    {
        readonly List<string> _pages = new List<string>();
        int _selectedIndex = -1;
        int _previousIndex = -1;

        public string name;
        public GComponent parent { get; internal set; }
        public Controller()
        {
        }

        internal Controller(XML xml)
        {
            name = xml.GetAttribute("name");
            string pages = xml.GetAttribute("pages");
            if (!string.IsNullOrEmpty(pages))
            {
                foreach (string p in pages.Split(','))
                {
                    _pages.Add(p.Trim());
                }
            }
            int selected = _pages.IndexOf(xml.GetAttribute("selected") ?? "");
            _selectedIndex = _pages.Count == 0 ? -1 : selected >= 0 ? selected : xml.GetAttributeInt("selected", 0);
        }

        public EventListener onChanged { get { return GetEventListener("onChanged"); } }

        /// <summary>Changing the index raises onChanged.</summary>
        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex != value)
                {
                    SetSelectedIndex(value);
                    onChanged.Call();
                }
            }
        }

        /// <summary>Sets the index without raising onChanged.</summary>
        public void SetSelectedIndex(int value)
        {
            if (_selectedIndex != value)
            {
                if (value > _pages.Count - 1)
                {
                    throw new IndexOutOfRangeException("" + value);
                }
                _previousIndex = _selectedIndex;
                _selectedIndex = value;
                // A page change here only updates the parent's related buttons, unlike FairyGUI,
                // where a controller also applies the gears (visibility, position and the like) of
                // the parent's children.
                UpdateButtons();
            }
        }

        /// <summary>Selects the radio buttons of the parent that stand for the selected page, unselects the others.</summary>
        internal void UpdateButtons()
        {
            if (parent == null)
            {
                return;
            }
            foreach (GObject c in parent.childList)
            {
                GButton b = c as GButton;
                if (b != null && b.relatedPageId != null && b.relatedController == this)
                {
                    b.SetSelectedInternal(b.relatedPageId == selectedPage);
                }
            }
        }

        public string selectedPage
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _pages.Count ? _pages[_selectedIndex] : null; }
            set
            {
                int i = _pages.IndexOf(value);
                selectedIndex = i < 0 ? 0 : i;
            }
        }

        public void SetSelectedPage(string value)
        {
            int i = _pages.IndexOf(value);
            SetSelectedIndex(i < 0 ? 0 : i);
        }

    }

    public delegate void PlayCompleteCallback(GObject owner);

    /// <summary>
    /// A transition has no keyframes here: playing it takes a fixed 0.5 s per time (scaled by timeScale)
    /// on the engine clock, then calls the callback with the owner. times -1 plays until Stop.
    /// </summary>
    public class Transition
    {
        public const float DurationPerTime = 0.5f;

        public string name;
        public GComponent owner { get; private set; }
        public float timeScale = 1;
        PlayCompleteCallback _onComplete;
        Action _tick;
        float _elapsed;
        float _delay;
        int _times;
        bool _paused;

        public Transition(GComponent owner)
        {
            this.owner = owner;
        }

        public bool playing
        {
            get { return _tick != null; }
        }

        public void Play()
        {
            Play(1, 0, null);
        }

        public void Play(int times, float delay, PlayCompleteCallback onComplete)
        {
            Stop(true, true);
            _times = times == 0 ? 1 : times;
            _delay = delay;
            _elapsed = 0;
            _paused = false;
            _onComplete = onComplete;
            _tick = OnTick;
            UIClock.Add(_tick);
        }

        public void Stop()
        {
            Stop(true, false);
        }

        public void Stop(bool setToComplete, bool processCallback)
        {
            if (_tick == null)
            {
                return;
            }
            UIClock.Remove(_tick);
            _tick = null;
            PlayCompleteCallback cb = _onComplete;
            _onComplete = null;
            if (processCallback && cb != null)
            {
                cb(owner);
            }
        }

        void OnTick()
        {
            if (_paused)
            {
                return;
            }
            _elapsed += Time.deltaTime * timeScale;
            if (_times > 0 && _elapsed >= _delay + DurationPerTime * _times)
            {
                Stop(true, true);
            }
        }
    }
}
