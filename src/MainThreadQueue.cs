using System;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>
/// Runs work handed over from other threads (WebSocket callbacks) on the Unity main thread, in the
/// order it was queued, during this component's Update. Made in the welcome scene and kept across
/// scene loads.
/// </summary>
public class MainThreadQueue : MonoBehaviour
{
    private static MainThreadQueue _instance;

    /// <summary>
    /// Static, so work queued before the component exists waits for its first Update.
    /// </summary>
    private static readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A reloaded welcome scene brings a second copy; only the first one drains the queue.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Work still queued when the game's queue goes was for objects that went with it.
    /// </summary>
    private void OnDestroy()
    {
        if (_instance == this)
        {
            _actions.Clear();
        }
    }

    /// <summary>
    /// Safe to call from any thread.
    /// </summary>
    public static void ExecuteOnMainThread(Action action)
    {
        _actions.Enqueue(action);
    }

    private void Update()
    {
        while (_actions.TryDequeue(out Action action))
        {
            action();
        }
    }
}
