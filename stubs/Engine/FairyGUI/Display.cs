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

        public EventListener onTouchBegin { get { return GetEventListener("onTouchBegin"); } }
        public EventListener onTouchMove { get { return GetEventListener("onTouchMove"); } }
        public EventListener onTouchEnd { get { return GetEventListener("onTouchEnd"); } }

        /// <summary>The object that the current touch began on (null when no touch is down).</summary>
        public GObject touchTarget { get; internal set; }

        public bool isTouchOnUI
        {
            get { return touchTarget != null; }
        }

        /// <summary>The pointer in UI coordinates (origin top-left): Input.mousePosition with y flipped.</summary>
        public Vector2 touchPosition
        {
            get
            {
                Vector3 m = Input.mousePosition;
                return new Vector2(m.x, Screen.height - m.y);
            }
        }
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
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            MatchWidth,
            MatchHeight
        }

        public static float scaleFactor = 1;

        public ScaleMode scaleMode;
        public ScreenMatchMode screenMatchMode;
        public int designResolutionX = 720;
        public int designResolutionY = 1280;

    }

    public class NTexture
    {
        public int refCount;
        public Texture nativeTexture { get; private set; }

        public NTexture(Texture texture)
        {
            nativeTexture = texture;
        }

        public int width
        {
            get { return nativeTexture != null ? nativeTexture.width : 0; }
        }

        public int height
        {
            get { return nativeTexture != null ? nativeTexture.height : 0; }
        }

        public void Unload()
        {
            nativeTexture = null;
        }

        public void Dispose()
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

        public static void RegisterFont(BaseFont font, string alias = null)
        {
            fonts[font.name ?? alias] = font;
            if (alias != null)
            {
                fonts[alias] = font;
            }
        }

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
        public static bool bringWindowToFrontOnClick = true;
        public static Color modalLayerColor = new Color(0f, 0f, 0f, 0.4f);
        public static int defaultScrollStep = 25;
        public static int touchDragSensitivity = 10;
    }

    public struct Margin
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public enum RelationType
    {
        Left_Left, Left_Center, Left_Right, Center_Center, Right_Left, Right_Center, Right_Right,
        Top_Top, Top_Middle, Top_Bottom, Middle_Middle, Bottom_Top, Bottom_Middle, Bottom_Bottom,
        Width, Height, LeftExt_Left, LeftExt_Right, RightExt_Left, RightExt_Right,
        TopExt_Top, TopExt_Bottom, BottomExt_Top, BottomExt_Bottom, Size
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
        Multiple,
        Multiple_SingleClick,
        None
    }

    public enum ListLayoutType
    {
        SingleColumn,
        SingleRow,
        FlowHorizontal,
        FlowVertical,
        Pagination
    }

    public enum FillType
    {
        None,
        Scale,
        ScaleMatchHeight,
        ScaleMatchWidth,
        ScaleFree,
        ScaleNoBorder
    }

    public enum AlignType
    {
        Left,
        Center,
        Right
    }

}
