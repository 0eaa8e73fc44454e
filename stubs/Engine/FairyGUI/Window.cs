// Stand-in for FairyGUI: Window and GRoot (the stage's root: shown windows and popups, ordered by sortingOrder).
using System;
using UnityEngine;

namespace FairyGUI
{
    public class Window : GComponent
    {
        GComponent _contentPane;
        GObject _closeButton;
        bool _inited;

        public Window()
        {
        }

        /// <summary>Setting it makes it the window's child (the previous one is removed).</summary>
        public GComponent contentPane
        {
            get { return _contentPane; }
            set
            {
                if (_contentPane == value)
                {
                    return;
                }
                if (_contentPane != null)
                {
                    RemoveChild(_contentPane);
                }
                _contentPane = value;
                if (value != null)
                {
                    AddChild(value);
                    SetSize(value.width, value.height);
                    if (_closeButton == null)
                    {
                        // The close button is looked up directly in the content pane here, whereas
                        // FairyGUI looks for it inside the pane's child named "frame".
                        GObject close = value.GetChild("closeButton");
                        if (close != null)
                        {
                            closeButton = close;
                        }
                    }
                }
            }
        }

        /// <summary>Clicking it hides the window.</summary>
        public GObject closeButton
        {
            get { return _closeButton; }
            set
            {
                if (_closeButton != null)
                {
                    _closeButton.onClick.Remove(CloseEventHandler);
                }
                _closeButton = value;
                if (value != null)
                {
                    value.onClick.Add(CloseEventHandler);
                }
            }
        }

        protected virtual void CloseEventHandler(EventContext context)
        {
            Hide();
        }

        public bool isShowing
        {
            get { return parent != null; }
        }

        public void Show()
        {
            GRoot.inst.ShowWindow(this);
        }

        public void Hide()
        {
            if (isShowing)
            {
                DoHideAnimation();
            }
        }

        public void HideImmediately()
        {
            GRoot r = parent as GRoot ?? GRoot.inst;
            r.HideWindowImmediately(this);
        }

        public void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            OnInit();
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnShown()
        {
        }

        protected virtual void OnHide()
        {
        }

        protected virtual void DoShowAnimation()
        {
            OnShown();
        }

        protected virtual void DoHideAnimation()
        {
            HideImmediately();
        }

        internal override void OnStageChanged(bool added)
        {
            if (!added)
            {
                OnHide();
                return;
            }
            if (!_inited)
            {
                Init();
            }
            DoShowAnimation();
        }

        public override void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            if (parent != null)
            {
                HideImmediately();
            }
            base.Dispose();
        }
    }

    public class GRoot : GComponent
    {
        static GRoot _inst;

        /// <summary>The root of the stage. EngineLoop.Reset drops it (a new, empty one is made on next use).</summary>
        public static GRoot inst
        {
            get
            {
                if (_inst == null)
                {
                    UIClock.Init();
                    _inst = new GRoot();
                }
                return _inst;
            }
        }

        /// <summary>Drops the root and everything shown on it (tests).</summary>
        public static void Reset()
        {
            _inst = null;
        }

        public GRoot()
        {
            name = "GRoot";
            // Fixed size in this stub; FairyGUI sizes the root from the screen and the content
            // scale factor.
            SetSize(720, 1280);
        }

        public float soundVolume = 1;

        /// <summary>Adds the window on top of the windows with the same or lower sortingOrder; it gets OnInit (first time) and OnShown.</summary>
        public void ShowWindow(Window win)
        {
            AddChild(win);
        }

        public void HideWindowImmediately(Window win)
        {
            HideWindowImmediately(win, false);
        }

        public void HideWindowImmediately(Window win, bool dispose)
        {
            if (win.parent == this)
            {
                RemoveChild(win, dispose);
            }
            else if (dispose)
            {
                win.Dispose();
            }
        }

    }
}
