// Stand-in for FairyGUI: GObject, the base of every UI object (tree, geometry, state, events, tweens, simulated click and touch).
using System;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    public class GObject : EventDispatcher
    {
        static int _nextId;

        public string id { get; private set; }
        public string name = string.Empty;
        public object data;
        /// <summary>The package item this object was built from ("ui://Pkg/Item"), or null.</summary>
        public string resourceURL { get; internal set; }
        public GComponent parent { get; private set; }
        public bool isDisposed { get; private set; }

        float _x, _y, _z, _width, _height;
        Vector2 _scale = new Vector2(1, 1);
        Vector2 _pivot;
        bool _visible = true;
        bool _touchable = true;
        int _sortingOrder;
        DisplayObject _displayObject;

        public float alpha = 1;
        public float rotation;
        public bool grayed;
        public GObject()
        {
            id = "_n" + (_nextId++);
        }

        internal void SetParentInternal(GComponent value)
        {
            parent = value;
        }

        internal override EventDispatcher bubbleParent
        {
            get { return parent; }
        }

        public DisplayObject displayObject
        {
            get
            {
                if (_displayObject == null)
                {
                    _displayObject = new DisplayObject();
                    _displayObject.name = GetType().Name;
                    _displayObject.gOwner = this;
                }
                return _displayObject;
            }
        }

        internal void SetDisplayObject(DisplayObject value)
        {
            _displayObject = value;
            if (value != null)
            {
                value.gOwner = this;
            }
        }

        public GRoot root
        {
            get { return GRoot.inst; }
        }

        public bool onStage
        {
            get
            {
                GObject p = this;
                while (p.parent != null)
                {
                    p = p.parent;
                }
                return p == GRoot.inst;
            }
        }

        // ---- geometry ----

        public float x
        {
            get { return _x; }
            set { SetPosition(value, _y, _z); }
        }

        public float y
        {
            get { return _y; }
            set { SetPosition(_x, value, _z); }
        }

        public float z
        {
            get { return _z; }
            set { SetPosition(_x, _y, value); }
        }

        public Vector2 xy
        {
            get { return new Vector2(_x, _y); }
            set { SetPosition(value.x, value.y, _z); }
        }

        public Vector3 position
        {
            get { return new Vector3(_x, _y, _z); }
            set { SetPosition(value.x, value.y, value.z); }
        }

        public void SetPosition(float xv, float yv, float zv)
        {
            _x = xv;
            _y = yv;
            _z = zv;
        }

        public float width
        {
            get { return _width; }
            set { SetSize(value, _height); }
        }

        public float height
        {
            get { return _height; }
            set { SetSize(_width, value); }
        }

        public Vector2 size
        {
            get { return new Vector2(_width, _height); }
            set { SetSize(value.x, value.y); }
        }

        public virtual void SetSize(float wv, float hv, bool ignorePivot = false)
        {
            _width = wv;
            _height = hv;
        }

        public Vector2 scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public float scaleX
        {
            get { return _scale.x; }
            set { _scale = new Vector2(value, _scale.y); }
        }

        public float scaleY
        {
            get { return _scale.y; }
            set { _scale = new Vector2(_scale.x, value); }
        }

        public float pivotX
        {
            get { return _pivot.x; }
            set { _pivot = new Vector2(value, _pivot.y); }
        }

        public void AddRelation(GObject target, RelationType relationType, bool usePercent = false)
        {
        }

        public Vector2 LocalToGlobal(Vector2 pt)
        {
            for (GObject p = this; p != null && !(p is GRoot); p = p.parent)
            {
                pt.x += p._x;
                pt.y += p._y;
            }
            return pt;
        }

        public Vector2 GlobalToLocal(Vector2 pt)
        {
            for (GObject p = this; p != null && !(p is GRoot); p = p.parent)
            {
                pt.x -= p._x;
                pt.y -= p._y;
            }
            return pt;
        }

        public Vector2 TransformPoint(Vector2 pt, GObject targetSpace)
        {
            pt = LocalToGlobal(pt);
            return targetSpace != null ? targetSpace.GlobalToLocal(pt) : pt;
        }

        // ---- state ----

        public bool visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public bool touchable
        {
            get { return _touchable; }
            set { _touchable = value; }
        }

        public bool enabled
        {
            get { return !grayed && _touchable; }
            set
            {
                grayed = !value;
                _touchable = value;
            }
        }

        public int sortingOrder
        {
            get { return _sortingOrder; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (_sortingOrder != value)
                {
                    _sortingOrder = value;
                    if (parent != null)
                    {
                        parent.ChildSortingOrderChanged(this);
                    }
                }
            }
        }

        public virtual string text
        {
            get { return null; }
            set { }
        }

        public virtual string icon
        {
            get { return null; }
            set { }
        }

        // ---- casts ----

        public GComponent asCom { get { return this as GComponent; } }
        public GButton asButton { get { return this as GButton; } }
        public GTextField asTextField { get { return this as GTextField; } }
        public GRichTextField asRichTextField { get { return this as GRichTextField; } }
        public GTextInput asTextInput { get { return this as GTextInput; } }
        public GList asList { get { return this as GList; } }
        public GLoader asLoader { get { return this as GLoader; } }
        public GGraph asGraph { get { return this as GGraph; } }
        public GGroup asGroup { get { return this as GGroup; } }
        public GProgressBar asProgress { get { return this as GProgressBar; } }

        // ---- life ----

        public void RemoveFromParent()
        {
            if (parent != null)
            {
                parent.RemoveChild(this);
            }
        }

        public virtual void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            RemoveFromParent();
            RemoveEventListeners();
            GTween.Kill(this);
            if (_displayObject != null)
            {
                _displayObject.Dispose();
            }
        }

        /// <summary>Reads the attributes of the package XML that every object has.</summary>
        internal virtual void Setup(XML xml)
        {
            if (xml.HasAttribute("name"))
            {
                name = xml.GetAttribute("name");
            }
            _x = xml.GetAttributeFloat("x", _x);
            _y = xml.GetAttributeFloat("y", _y);
            _width = xml.GetAttributeFloat("width", _width);
            _height = xml.GetAttributeFloat("height", _height);
            _visible = xml.GetAttributeBool("visible", _visible);
            _touchable = xml.GetAttributeBool("touchable", _touchable);
            grayed = xml.GetAttributeBool("grayed", grayed);
            alpha = xml.GetAttributeFloat("alpha", alpha);
            if (xml.HasAttribute("icon"))
            {
                icon = xml.GetAttribute("icon");
            }
        }

        // ---- events ----

        public EventListener onClick { get { return GetEventListener("onClick"); } }
        /// <summary>The project's FairyGUI names the click listener OnClick; it is the same listener as onClick.</summary>
        public EventListener OnClick { get { return GetEventListener("onClick"); } }
        public EventListener onTouchBegin { get { return GetEventListener("onTouchBegin"); } }
        public EventListener onTouchMove { get { return GetEventListener("onTouchMove"); } }
        public EventListener onTouchEnd { get { return GetEventListener("onTouchEnd"); } }
        // A click: a toggle or radio button changes its state first, then onClick runs here and on each
        // ancestor (a list on the way raises onClickItem with the item).
        /// <summary>The group this object belongs to (the package XML's group="name" attribute names a sibling GGroup).</summary>
        public GGroup group;

        /// <summary>Visible itself and through its group (a hidden group hides its members).</summary>
        public bool effectiveVisible
        {
            get { return _visible && (group == null || group.effectiveVisible); }
        }

        /// <summary>True when a tap can reach it: it and every ancestor are visible (with their groups) and touchable.</summary>
        public bool touchableOnScreen
        {
            get
            {
                for (GObject p = this; p != null; p = p.parent)
                {
                    if (!p.effectiveVisible || !p._touchable)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>A tap as the player gives it: does nothing and returns false when !touchableOnScreen, else as FireClick.</summary>
        public bool Click()
        {
            if (!touchableOnScreen)
            {
                return false;
            }
            DoClick();
            return true;
        }

        internal void DoClick()
        {
            OnBeforeClick();
            EventContext context = new EventContext();
            context.type = "onClick";
            context.initiator = this;
            Vector2 p = LocalToGlobal(new Vector2(_width / 2, _height / 2));
            context.inputEvent.x = p.x;
            context.inputEvent.y = p.y;
            BubbleContext(context);
        }

        /// <summary>Called when the object joins (true) or leaves (false) the stage, before onAddedToStage/onRemovedFromStage.</summary>
        internal virtual void OnStageChanged(bool added)
        {
        }

        internal virtual void OnBeforeClick()
        {
        }

        /// <summary>Presses on this object at pos (UI coordinates): onTouchBegin here, on ancestors and on the Stage.</summary>
        public void TouchBegin(Vector2 pos)
        {
            Stage.inst.touchTarget = this;
            touchStopped = false;
            touchStopped = DispatchTouch("onTouchBegin", pos, this);
            for (GObject p = this; p != null; p = touchStopped ? null : p.parent)
            {
                GComponent c = p as GComponent;
                if (c != null && c.scrollPane != null)
                {
                    c.scrollPane.OnTouchBegin(pos);
                }
            }
        }

        /// <summary>A handler stopped the touch's onTouchBegin: its moves and end stay with this object and its own scroll pane, as the ancestors never took the touch.</summary>
        bool touchStopped;

        /// <summary>Moves the pressed pointer to pos: drags the scroll panes above, then onTouchMove; a pane that let go of the touch leaves out itself, its owner and what lies below it.</summary>
        public void TouchMove(Vector2 pos)
        {
            GObject from = this;
            for (GObject p = this; p != null; p = touchStopped ? null : p.parent)
            {
                GComponent c = p as GComponent;
                if (c != null && c.scrollPane != null)
                {
                    if (c.scrollPane.letGo)
                    {
                        from = touchStopped ? null : c.parent;
                    }
                    else
                    {
                        c.scrollPane.OnTouchMove(pos);
                    }
                }
            }
            DispatchTouch("onTouchMove", pos, from);
        }

        /// <summary>Lets go at pos: onTouchEnd, then a dragged scroll pane turns a page in the drag's direction.</summary>
        public void TouchEnd(Vector2 pos)
        {
            DispatchTouch("onTouchEnd", pos, this);
            for (GObject p = this; p != null; p = touchStopped ? null : p.parent)
            {
                GComponent c = p as GComponent;
                if (c != null && c.scrollPane != null)
                {
                    c.scrollPane.OnTouchEnd(pos);
                }
            }
            Stage.inst.touchTarget = null;
        }

        /// <summary>Raises type on from (bubbling unless the touch was stopped; none when from is null), then on the Stage.</summary>
        bool DispatchTouch(string type, Vector2 pos, GObject from)
        {
            EventContext context = new EventContext();
            context.type = type;
            context.initiator = this;
            context.inputEvent.x = pos.x;
            context.inputEvent.y = pos.y;
            if (from != null && touchStopped)
            {
                from.DispatchContext(context);
            }
            else if (from != null)
            {
                from.BubbleContext(context);
            }
            EventContext stageContext = new EventContext();
            stageContext.type = type;
            stageContext.initiator = this;
            stageContext.inputEvent.x = pos.x;
            stageContext.inputEvent.y = pos.y;
            Stage.inst.DispatchContext(stageContext);
            return context.stopped;
        }

        // ---- tweens ----

        public GTweener TweenMove(Vector2 endValue, float duration)
        {
            return GTween.To(xy, endValue, duration).SetTarget(this, TweenPropType.XY);
        }

        public GTweener TweenMoveX(float endValue, float duration)
        {
            return GTween.To(_x, endValue, duration).SetTarget(this, TweenPropType.X);
        }

        public GTweener TweenMoveY(float endValue, float duration)
        {
            return GTween.To(_y, endValue, duration).SetTarget(this, TweenPropType.Y);
        }
    }
}
