using System;
using UnityEngine;

/// <summary>
/// A mine area inside a world. Its trigger collider reports the hero (tag "Player") walking in and
/// out, which enters and leaves the mine.
/// </summary>
public class AreaMine : MonoBehaviour
{
    public static event Action<MineSO> OnMineEnter;
    public static event Action OnMineExit;

    [SerializeField] private MineSO _mineSO;

    public MineSO GetMineInfo()
    {
        return _mineSO;
    }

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
