using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The systems around the hero in the Shared scene: the game clock with the global light and
    /// post-processing it drives, the minimap with its camera, markers and tooltips, and the debug
    /// log object that the D key shows and hides.
    /// </summary>
    public static partial class SharedScene
    {
        private static void BuildWorldAround(Transform ui, Transform hero)
        {
            // The calendar of the menus shows the date and time.
            Transform calendar = ui.Find("Calendar");
            GameObject dayNight = Make.Obj("DayNight", null, typeof(Light2D), typeof(Volume));
            Volume volume = dayNight.GetComponent<Volume>();
            volume.profile.Add<Vignette>(true);
            volume.profile.Add<ColorAdjustments>(true);
            Make.Set(dayNight.AddComponent<DayNight>(),
                ("timeDisplay", Make.Text("Time", calendar)), ("dateDisplay", calendar.Find("Date").GetComponent<TextMeshProUGUI>()),
                ("_ppv", volume), ("_globalLight", dayNight.GetComponent<Light2D>()));

            // The frame's size is what markers are placed in; the map image shows a part of the
            // world's minimap texture around the hero.
            GameObject frame = Make.Ui("Minimap", ui, typeof(CanvasGroup), typeof(Minimap), typeof(MinimapTooltipManager));
            ((RectTransform)frame.transform).sizeDelta = new Vector2(130, 130);
            RawImage map = Make.Ui("Map", frame.transform, typeof(RawImage)).GetComponent<RawImage>();
            Transform markers = Make.Ui("Markers", frame.transform).transform;
            Make.Set(frame.GetComponent<MinimapTooltipManager>(),
                ("overlayContainer", Make.Ui("Tooltips", frame.transform).transform), ("minimapRect", frame.transform));
            Engine.SetField(ui.GetComponent<UIManager>(), "_minimap", frame);

            GameObject tooltip = Make.Prefab("Tooltip", typeof(RectTransform), typeof(Image));
            Make.Text("Text", tooltip.transform);
            GameObject camera = Make.Obj("MinimapCamera", null, typeof(Camera), typeof(MinimapGenerator), typeof(MinimapController));
            Make.Set(camera.GetComponent<MinimapGenerator>(), ("paperTexture", Make.Art<Texture2D>("Paper")));
            Make.Set(camera.GetComponent<MinimapController>(),
                ("minimapImage", map), ("player", hero), ("minimap", frame.transform), ("locationMarkers", markers),
                ("heroMarkerPrefab", Make.Prefab("HeroMarker", typeof(RectTransform), typeof(Image))),
                ("markerPrefab", Make.Prefab("Marker", typeof(RectTransform), typeof(Image))), ("tooltipPrefab", tooltip),
                ("questArrowSprite", Make.Art<Sprite>("QuestArrow")), ("minimapSize", 16f));

            GameObject debugLogs = Make.Ui("DebugLogs", ui);
            Make.Text("Text", debugLogs.transform, "Debug log");
            debugLogs.SetActive(false);
            Make.Set(ui.gameObject.AddComponent<ToggleDebugLogs>(), ("debugLogs", debugLogs),
                ("shoutboxInputField", ui.Find("ShoutboxPanel/Input").GetComponent<TMP_InputField>()));
        }
    }
}
