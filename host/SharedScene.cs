using UnityEngine;

namespace Host
{
    /// <summary>
    /// The Shared scene, loaded over every world: the hero, the camera that follows it, and the
    /// controllers and HUD the game needs while walking the world.
    /// </summary>
    public static class SharedScene
    {
        public static void Build()
        {
            GameObject hero = Make.Obj("Hero", null, typeof(AudioSource), typeof(BoxCollider2D), typeof(WebSocketsMapMovement));
            hero.tag = "Player";
            Make.Obj("Main Camera", hero.transform, typeof(Camera), typeof(AudioListener)).tag = "MainCamera";
            hero.AddComponent<Hero>();
        }
    }
}
