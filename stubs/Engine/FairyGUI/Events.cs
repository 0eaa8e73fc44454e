// Stand-in for FairyGUI: events (EventDispatcher, EventListener, EventContext, InputEvent) with bubbling through the GObject tree.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
    public delegate void EventCallback0();
    public delegate void EventCallback1(EventContext context);

    public class InputEvent
    {
        public float x;
        public float y;
    }

    public class EventContext
    {
        public EventDispatcher sender { get; internal set; }
        public object initiator { get; internal set; }
        public string type;
        public object data;
        public InputEvent inputEvent { get; internal set; }
        /// <summary>
        /// Nothing here sets this to true, since there is no PreventDefault, so Call and
        /// DispatchEvent always return false. FairyGUI's EventContext has PreventDefault to set it.
        /// </summary>
        public bool isDefaultPrevented { get; private set; }
        internal bool stopped;

        public EventContext()
        {
            inputEvent = new InputEvent();
        }

        public void StopPropagation()
        {
            stopped = true;
        }
    }

    public class EventListener
    {
        readonly List<Delegate> _callbacks = new List<Delegate>();

        public EventDispatcher owner { get; private set; }
        public string type { get; private set; }

        public EventListener(EventDispatcher owner, string type)
        {
            this.owner = owner;
            this.type = type;
        }

        public void Add(EventCallback0 callback)
        {
            AddDelegate(callback);
        }

        public void Add(EventCallback1 callback)
        {
            AddDelegate(callback);
        }

        public void Remove(EventCallback1 callback)
        {
            _callbacks.Remove(callback);
        }

        public void Set(EventCallback0 callback)
        {
            Clear();
            AddDelegate(callback);
        }

        public void Set(EventCallback1 callback)
        {
            Clear();
            AddDelegate(callback);
        }

        public void Clear()
        {
            _callbacks.Clear();
        }

        void AddDelegate(Delegate callback)
        {
            if (callback == null)
            {
                return;
            }
            // Adding the same callback twice keeps one copy, at the end (as FairyGUI does).
            _callbacks.Remove(callback);
            _callbacks.Add(callback);
        }

        /// <summary>Runs this listener's callbacks only (no bubbling). Returns isDefaultPrevented.</summary>
        public bool Call()
        {
            return Call(null);
        }

        public bool Call(object data)
        {
            EventContext context = new EventContext();
            context.type = type;
            context.data = data;
            context.initiator = owner;
            Invoke(context);
            return context.isDefaultPrevented;
        }

        internal void Invoke(EventContext context)
        {
            if (_callbacks.Count == 0)
            {
                return;
            }
            context.sender = owner;
            Delegate[] list = _callbacks.ToArray();
            foreach (Delegate d in list)
            {
                EventCallback1 cb1 = d as EventCallback1;
                if (cb1 != null)
                {
                    cb1(context);
                }
                else
                {
                    ((EventCallback0)d)();
                }
            }
        }
    }

    public class EventDispatcher
    {
        Dictionary<string, EventListener> _listeners;

        /// <summary>The listener for an event type, created on first use.</summary>
        public EventListener GetEventListener(string type)
        {
            if (_listeners == null)
            {
                _listeners = new Dictionary<string, EventListener>();
            }
            EventListener listener;
            if (!_listeners.TryGetValue(type, out listener))
            {
                listener = new EventListener(this, type);
                _listeners[type] = listener;
            }
            return listener;
        }

        public void RemoveEventListeners()
        {
            if (_listeners != null)
            {
                foreach (EventListener listener in _listeners.Values)
                {
                    listener.Clear();
                }
            }
        }

        public bool DispatchEvent(string type)
        {
            return DispatchEvent(type, null, null);
        }

        public bool DispatchEvent(string type, object data, object initiator)
        {
            EventContext context = new EventContext();
            context.type = type;
            context.data = data;
            context.initiator = initiator ?? this;
            DispatchContext(context);
            return context.isDefaultPrevented;
        }

        internal void DispatchContext(EventContext context)
        {
            EventListener listener;
            if (_listeners != null && _listeners.TryGetValue(context.type, out listener))
            {
                listener.Invoke(context);
            }
        }

        /// <summary>The next dispatcher an event bubbles to (a GObject's parent).</summary>
        internal virtual EventDispatcher bubbleParent
        {
            get { return null; }
        }

        /// <summary>
        /// Calls the listeners of this object and then of each ancestor until StopPropagation.
        /// A click that passes from an item to its GList also raises the list's onClickItem.
        /// </summary>
        internal void BubbleContext(EventContext context)
        {
            EventDispatcher current = this;
            while (current != null)
            {
                current.DispatchContext(context);
                EventDispatcher next = current.bubbleParent;
                GList list = next as GList;
                if (list != null && context.type == "onClick")
                {
                    list.OnItemClicked((GObject)current, context);
                }
                if (context.stopped)
                {
                    break;
                }
                current = next;
            }
        }
    }
}
