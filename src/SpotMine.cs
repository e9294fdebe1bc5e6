using System;
using UnityEngine;

/// <summary>
/// A single mining spot in a world. Its trigger collider reports the hero (tag "Player") stepping
/// on and off it; SpotMineCtrl turns the entry into the spot-mine events MineCtrl follows.
/// </summary>
public class SpotMine : MonoBehaviour
{
    public static event Action<MineSO> OnMineEnter;
    public static event Action OnMineExit;

    [SerializeField] private MineSO _mineSO;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            OnMineEnter?.Invoke(_mineSO);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            OnMineExit?.Invoke();
        }
    }
}
