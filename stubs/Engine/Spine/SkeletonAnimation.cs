// Stand-in for spine-unity (namespace Spine.Unity): the skeleton asset and the SkeletonAnimation component, advanced each frame by the engine.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        [NonSerialized]
        private SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            // Never null here, since the data is made from the asset's name alone; spine-unity
            // reads the skeleton file and gives null when that file is missing or cannot be
            // loaded.
            if (skeletonData == null)
            {
                skeletonData = new SkeletonData { Name = name };
            }
            return skeletonData;
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;

        [NonSerialized]
        public bool valid;

        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            valid = skeletonDataAsset != null && skeletonDataAsset.GetSkeletonData(false) != null;
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public bool loop;
        public float timeScale = 1f;

        [NonSerialized]
        private AnimationState animationState;

        [SerializeField]
        private string _animationName;

        /// <summary>Made on first use, so a copied component never shares its tracks with the original.</summary>
        public AnimationState state
        {
            get
            {
                if (animationState == null)
                {
                    animationState = new AnimationState();
                    if (!string.IsNullOrEmpty(_animationName))
                    {
                        animationState.SetAnimation(0, _animationName, loop);
                    }
                }
                return animationState;
            }
        }

        public string AnimationName
        {
            get
            {
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.AnimationName;
            }
            set
            {
                _animationName = value;
                if (string.IsNullOrEmpty(value))
                {
                    state.ClearTrack(0);
                }
                else
                {
                    state.SetAnimation(0, value, loop);
                }
            }
        }

        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset)
        {
            GameObject go = new GameObject("New Spine GameObject");
            SkeletonAnimation animation = go.AddComponent<SkeletonAnimation>();
            animation.skeletonDataAsset = skeletonDataAsset;
            animation.Initialize(false);
            return animation;
        }

        /// <summary>Runs while the component is enabled and its GameObject active, as Unity calls Update.</summary>
        private void Update()
        {
            state.Update(Time.deltaTime * timeScale);
        }
    }
}
