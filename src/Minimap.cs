/*
 * Hides the minimap's CanvasGroup through UIHelper when SpotMine or AreaMine raises its enter
 * event, and shows it again on either exit event. It subscribes to these static events only while
 * enabled.
 */
using UnityEngine;

using Newtonsoft.Json;

public class Minimap : MonoBehaviour {
    void OnEnable() {
        SpotMine.OnMineEnter += minimapHide;
        SpotMine.OnMineExit += minimapShow;
        AreaMine.OnMineEnter += minimapHide;
        AreaMine.OnMineExit += minimapShow;
    }

    /// <summary>
    /// Mirrors OnEnable so that static events no longer reach a disabled or destroyed minimap.
    /// </summary>
    void OnDisable() {
        SpotMine.OnMineEnter -= minimapHide;
        SpotMine.OnMineExit -= minimapShow;
        AreaMine.OnMineEnter -= minimapHide;
        AreaMine.OnMineExit -= minimapShow;
    }

    void minimapShow() {
        UIHelper.Show(gameObject.GetComponent<CanvasGroup>());
    }

    void minimapHide(MineSO mine) {
        UIHelper.Hide(gameObject.GetComponent<CanvasGroup>());
    }
}
