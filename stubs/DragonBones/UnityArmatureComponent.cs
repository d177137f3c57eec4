// Stand-in for DragonBones (skeletal animation player): an armature with no animation data, so a
// played animation completes at once.
using UnityEngine;

namespace DragonBones
{
    public class UnityArmatureComponent : MonoBehaviour
    {
        public Animation dbanimation { get; } = new Animation();
    }

    public class Animation
    {
        public bool isCompleted { get; private set; } = true;
        public AnimationConfig animationConfig { get; } = new AnimationConfig();
        public string lastAnimationName { get; private set; }

        public AnimationState Play(string animationName, int playTimes = -1)
        {
            lastAnimationName = animationName;
            animationConfig.animation = animationName;
            animationConfig.playTimes = playTimes;
            // The animation counts as completed at once, unlike DragonBones, where it stays
            // incomplete while it plays.
            isCompleted = true;
            return new AnimationState { name = animationName };
        }
    }

    public class AnimationConfig
    {
        public string animation;
        public int playTimes = -1;
        public float duration;
    }

    public class AnimationState
    {
        public string name;
    }
}
