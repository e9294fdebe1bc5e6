// Stand-in for Sonity.SoundEvent (Sonity audio package): an asset the game only stores and hands around.
namespace Sonity
{
    /// <summary>A sound asset; nothing is played.</summary>
    public class SoundEvent : UnityEngine.ScriptableObject
    {
    }
}
