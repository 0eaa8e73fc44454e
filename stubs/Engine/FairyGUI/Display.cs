// Stand-in for FairyGUI: display objects (DisplayObject, GoWrapper, Stage), StageCamera, UIContentScaler, NTexture, fonts, UIConfig and small enums.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public class DisplayObject : EventDispatcher
    {
        GameObject _gameObject;

        public string name;
        public GObject gOwner;

        public DisplayObject()
        {
        }

        /// <summary>The GameObject behind this display object, created on first use.</summary>
        public GameObject gameObject
        {
            get
            {
                if (_gameObject == null)
                {
                    _gameObject = new GameObject(name ?? GetType().Name);
                    OnGameObjectCreated(_gameObject);
                }
                return _gameObject;
            }
        }

        public Transform cachedTransform
        {
            get { return gameObject.transform; }
        }

        internal virtual void OnGameObjectCreated(GameObject go)
        {
        }

        public virtual void Dispose()
        {
            if (_gameObject != null)
            {
                UnityEngine.Object.Destroy(_gameObject);
                _gameObject = null;
            }
        }
    }

    /// <summary>Shows a Unity GameObject (Spine, DragonBones) inside the UI; the target is kept under the wrapper.</summary>
    public class GoWrapper : DisplayObject
    {
        GameObject _wrapTarget;

        public GoWrapper()
        {
        }

        public GoWrapper(GameObject go)
        {
            wrapTarget = go;
        }

        public GameObject wrapTarget
        {
            get { return _wrapTarget; }
            set
            {
                _wrapTarget = value;
                if (value != null)
                {
                    value.transform.SetParent(cachedTransform, false);
                }
            }
        }

    }

    public class Stage : DisplayObject
    {
        static Stage _inst;

        public static Stage inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new Stage();
                }
                return _inst;
            }
        }

        public Stage()
        {
            name = "Stage";
        }

        internal override void OnGameObjectCreated(GameObject go)
        {
            go.AddComponent<UIContentScaler>();
        }
        public EventListener onTouchMove { get { return GetEventListener("onTouchMove"); } }

        /// <summary>The object that the current touch began on (null when no touch is down).</summary>
        public GObject touchTarget { get; internal set; }
    }

    public class StageCamera : MonoBehaviour
    {
        static Camera _main;

        public static Camera main
        {
            get
            {
                if (_main == null)
                {
                    GameObject go = new GameObject("Stage Camera");
                    _main = go.AddComponent<Camera>();
                    go.AddComponent<StageCamera>();
                }
                return _main;
            }
            set { _main = value; }
        }
    }

    public class UIContentScaler : MonoBehaviour
    {
        /// <summary>
        /// Stays 1 unless other code assigns it, because nothing here computes it from the screen.
        /// In FairyGUI, the scaler derives it from its scale mode and design resolution.
        /// </summary>
        public static float scaleFactor = 1;

    }

    public class NTexture
    {
        public int refCount;
        public Texture nativeTexture { get; private set; }

        public NTexture(Texture texture)
        {
            nativeTexture = texture;
        }

        public void Unload()
        {
            nativeTexture = null;
        }
    }

    public class BaseFont
    {
        public string name;
        public bool customBold;
    }

    public static class FontManager
    {
        static readonly Dictionary<string, BaseFont> fonts = new Dictionary<string, BaseFont>();

        /// <summary>A font by name; an unknown name gives a new font (the device fonts are not read).</summary>
        public static BaseFont GetFont(string name)
        {
            BaseFont font;
            if (!fonts.TryGetValue(name, out font))
            {
                font = new BaseFont();
                font.name = name;
                fonts[name] = font;
            }
            return font;
        }
    }

    public static class UIConfig
    {
        public static string defaultFont = "";
        public static int touchDragSensitivity = 10;
    }

    public struct Margin
    {
        public int left;
        public int right;
    }

    public enum RelationType
    {
        Size
    }

    public enum ButtonMode
    {
        Common,
        Check,
        Radio
    }

    public enum ListSelectionMode
    {
        Single,
        None
    }

    public enum ListLayoutType
    {
        SingleColumn,
        SingleRow
    }

}
