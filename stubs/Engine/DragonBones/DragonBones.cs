// Stand-in for DragonBones (Unity runtime): armature components whose animations play out a fixed time on the engine clock.
using System;
using UnityEngine;

namespace DragonBones
{
    public class AnimationState
    {
        /// <summary>How long one play of any animation lasts, in seconds of the engine clock.</summary>
        public static float Duration = 1f;

        internal float time;

        public string name { get; internal set; }

        /// <summary>0 plays for ever.</summary>
        public int playTimes { get; internal set; }

        public int currentPlayTimes
        {
            get { return (int)(time / Duration); }
        }

        public bool isCompleted
        {
            get { return playTimes > 0 && currentPlayTimes >= playTimes; }
        }

        public bool isPlaying { get; internal set; }
    }

    public class Animation
    {
        private AnimationState current;

        public float timeScale = 1f;

        public string lastAnimationName { get; private set; }

        /// <summary>playTimes -1 (the data's default) and 0 loop for ever; n plays n times.</summary>
        public AnimationState Play(string animationName = null, int playTimes = -1)
        {
            if (string.IsNullOrEmpty(animationName))
            {
                if (current != null)
                {
                    current.isPlaying = true;
                }
                return current;
            }
            current = new AnimationState { name = animationName, playTimes = Math.Max(playTimes, 0), isPlaying = true };
            lastAnimationName = animationName;
            return current;
        }

        /// <summary>Stops the named animation (or the current one when no name is given).</summary>
        public void Stop(string animationName = null)
        {
            if (current != null && (animationName == null || animationName == current.name))
            {
                current.isPlaying = false;
            }
        }

        public void AdvanceTime(float passedTime)
        {
            if (current == null || !current.isPlaying || current.isCompleted)
            {
                return;
            }
            current.time += passedTime * timeScale;
            if (current.isCompleted)
            {
                current.time = current.playTimes * AnimationState.Duration;
                current.isPlaying = false;
            }
        }
    }

    public class UnityArmatureComponent : MonoBehaviour
    {
        public string armatureName;

        [NonSerialized]
        private Animation armatureAnimation;

        public Animation animation
        {
            get
            {
                if (armatureAnimation == null)
                {
                    armatureAnimation = new Animation();
                }
                return armatureAnimation;
            }
        }

        private void Update()
        {
            animation.AdvanceTime(Time.deltaTime);
        }
    }

    public class UnityFactory
    {
        private static UnityFactory instance;

        public static UnityFactory factory
        {
            get
            {
                if (instance == null)
                {
                    instance = new UnityFactory();
                }
                return instance;
            }
        }

        /// <summary>A new GameObject (or the given one) carrying an armature of that name.</summary>
        public UnityArmatureComponent BuildArmatureComponent(string armatureName, string dragonBonesName = "", string skinName = "", string textureAtlasName = "", GameObject gameObject = null, bool isUGUI = false)
        {
            GameObject go = gameObject != null ? gameObject : new GameObject(armatureName);
            UnityArmatureComponent armature = go.GetComponent<UnityArmatureComponent>();
            if (armature == null)
            {
                armature = go.AddComponent<UnityArmatureComponent>();
            }
            armature.armatureName = armatureName;
            return armature;
        }
    }
}
