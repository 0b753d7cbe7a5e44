// Stand-in for CustomEmotesAPI: registered emotes, played on the local player's BoneMapper.
using UnityEngine;

namespace EmotesAPI
{
    public class BoneMapper : MonoBehaviour
    {
        public GameObject h;
    }

    public static class CustomEmotesAPI
    {
        static readonly List<string> emotes = new() { "none" };
        public static BoneMapper localMapper;
        public static Action<string, BoneMapper> animChanged;

        // The options after the clip (looping, sounds, joinability and the like) change nothing that is played here.
        public static void AddCustomAnimation(AnimationClip animationClip, params object[] options)
        {
            emotes.Add(animationClip.name);
            Debug.Log($"emote registered: {animationClip.name}");
        }

        public static void PlayAnimation(string animationName, int pos = -2)
        {
            if (emotes.Contains(animationName)) animChanged?.Invoke(animationName, localMapper);
            else Debug.Log($"no emote named {animationName}");
        }
    }
}
