using System;
using UnityEngine;

/// <summary>
/// Spot-mine panel (tag "SpotMineUIWrapper"): shown while the hero stands on a spot mine, it passes
/// the entry on to MineCtrl and raises the mining request when its mine button (wired in the scene)
/// calls MineOre.
/// </summary>
public class SpotMineCtrl : MonoBehaviour
{
    public static event Action<MineSO> OnSpotMineEntered;
    public static event Action OnMineOreSpotMine;

    /// <summary>
    /// Subscribed for the whole life of the object, since the panel is hidden by deactivation (by
    /// itself and by the hero when it moves).
    /// </summary>
    private void Awake()
    {
        SpotMine.OnMineEnter += spotMineEntered;
        SpotMine.OnMineExit += spotMineExited;
    }

    /// <summary>
    /// Hidden until the hero steps on a spot mine; Hero.Start has found it by its tag before.
    /// </summary>
    private void Start()
    {
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        SpotMine.OnMineEnter -= spotMineEntered;
        SpotMine.OnMineExit -= spotMineExited;
    }

    private void spotMineEntered(MineSO mineSO)
    {
        gameObject.SetActive(true);
        OnSpotMineEntered?.Invoke(mineSO);
    }

    private void spotMineExited()
    {
        gameObject.SetActive(false);
    }

    public void MineOre()
    {
        OnMineOreSpotMine?.Invoke();
    }
}
