/*
 * Builds a world's sound and light objects: a music object whose two songs and ambient loop are
 * named after the scene, and two flickering torches under a tagged wrapper. Underground and
 * interior worlds stop after the torches. Other worlds also get lamp and shop window lights, a
 * hidden lit-window sprite, a quest light, a half-transparent fog and a leaf spawner placed on the
 * first cell of Trees, which Build lays out.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Host
{
    /// <summary>
    /// A world's music and ambient effects: flickering torches in every world; outdoors also the
    /// lamps, lit shop windows and fog that DayNight switches with the hour, a quest light and
    /// leaves falling from the trees.
    /// </summary>
    public static partial class WorldScene
    {
        private static void BuildEffects(WorldConfigSO config)
        {
            GameObject music = Make.Obj("WorldMusic", null, typeof(AudioSource), typeof(WorldMusic));
            // Unity throws when a tag is set that is not in the project's tag list, so WorldMusic
            // and every other tag set in this method must exist there.
            music.tag = "WorldMusic";
            Make.Set(music.GetComponent<WorldMusic>(),
                ("songs", new[] { Clip(config.sceneName + " Song 1", 150), Clip(config.sceneName + " Song 2", 180) }),
                ("ambientSounds", new[] { Clip(config.sceneName + " Ambient", 8) }));

            GameObject fires = Make.Obj("FireLights");
            fires.tag = "FireLightsWrapper";
            Make.Obj("Torch", fires.transform, typeof(Light2D), typeof(TorchFlicker)).transform.position = new Vector3(2, 3, 0);
            Make.Obj("Torch", fires.transform, typeof(Light2D), typeof(TorchFlicker)).transform.position = new Vector3(10, 5, 0);
            // Music and torches exist in every world, and the return comes after them so that
            // underground and interior worlds keep them.
            if (config.isUnderground || config.isInterior) return;

            GameObject lamps = Make.Obj("LocationLights");
            lamps.tag = "LocationLightsWrapper";
            foreach (string lamp in new[] { "Street Lamp", "Shop Window Left", "Shop Window Right" })
                Make.Obj(lamp, lamps.transform, typeof(Light2D));
            GameObject mapObjects = Make.Obj("MapObjects");
            mapObjects.tag = "MapObjects";
            // Only the renderer is switched off, so the sprite starts hidden while its GameObject
            // stays active.
            Make.Obj("Shop-window-lit", mapObjects.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().enabled = false;
            Make.Obj("Quest Light", mapObjects.transform, typeof(Light2D), typeof(QuestLight)).transform.position = new Vector3(12, 12, 0);

            GameObject fog = Make.Obj("Fog", null, typeof(SpriteRenderer), typeof(FogAnimate));
            fog.tag = "Fog";
            // A white tint with alpha 0.6 draws the fog sprite at 60 percent opacity.
            fog.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.6f);
            GameObject leaves = Make.Obj("LeafSpawner", null, typeof(LeafSpawner));
            // Trees[0] is (7, 7), so leaves start there, and an empty Trees array would throw at
            // this index.
            leaves.transform.position = new Vector3(Trees[0].x, Trees[0].y, 0);
            Make.Set(leaves.GetComponent<LeafSpawner>(), ("leafPrefab", Make.Prefab("Leaf", typeof(SpriteRenderer), typeof(Animator))));
        }

        /// <summary>A blank clip of that many seconds.</summary>
        private static AudioClip Clip(string name, float seconds)
        {
            return Make.Set(Make.Art<AudioClip>(name), ("m_Length", (object)seconds));
        }
    }
}
