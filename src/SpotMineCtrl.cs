using System;
using UnityEngine;

/// <summary>
/// Spot-mine controls: passes a spot mine entry on to MineCtrl and raises the mining request when
/// its mine button (wired in the scene) calls MineOre.
/// </summary>
public class SpotMineCtrl : MonoBehaviour
{
    public static event Action<MineSO> OnSpotMineEntered;
    public static event Action OnMineOreSpotMine;

    /// <summary>
    /// Subscribed for the whole life of the object, since the hero deactivates the spot mine panel
    /// when it moves.
    /// </summary>
    private void Awake()
    {
        SpotMine.OnMineEnter += spotMineEntered;
    }

    private void OnDestroy()
    {
        SpotMine.OnMineEnter -= spotMineEntered;
    }

    private void spotMineEntered(MineSO mineSO)
    {
        OnSpotMineEntered?.Invoke(mineSO);
    }

    public void MineOre()
    {
        OnMineOreSpotMine?.Invoke();
    }
}
