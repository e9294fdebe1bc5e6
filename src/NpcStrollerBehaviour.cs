using UnityEngine;

/// <summary>
/// Makes a quest NPC stroll: while its Character is idle it waits a few seconds, then walks to a
/// random tile near where it was spawned, so it never wanders far from its quest spot.
/// </summary>
public class NpcStrollerBehaviour : MonoBehaviour
{
    [SerializeField] private int _strollRadius = 3;   // tiles around the spawn tile
    [SerializeField] private float _minIdleSeconds = 3f;
    [SerializeField] private float _maxIdleSeconds = 8f;

    private Character _character;
    private Vector2Int _homeTile;
    float _activityTimer;

    void Start()
    {
        _character = GetComponent<Character>();
        _homeTile = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
        _activityTimer = UnityEngine.Random.Range(_minIdleSeconds, _maxIdleSeconds);
    }

    void Update()
    {
        // Only an idle NPC strolls: not while walking, fighting, dying or dead.
        if (_character.GetState() != "idle")
        {
            return;
        }

        _activityTimer -= Time.deltaTime;
        if (_activityTimer > 0)
        {
            return;
        }

        int targetX = _homeTile.x + UnityEngine.Random.Range(-_strollRadius, _strollRadius + 1);
        int targetY = _homeTile.y + UnityEngine.Random.Range(-_strollRadius, _strollRadius + 1);

        // The search box covers the NPC, its home and the target with some room for detours.
        int x = Mathf.RoundToInt(transform.position.x);
        int y = Mathf.RoundToInt(transform.position.y);
        int margin = _strollRadius + 5;
        PathFinder pathFinder = new PathFinder(
            Mathf.Min(x, _homeTile.x) - margin, Mathf.Min(y, _homeTile.y) - margin,
            Mathf.Max(x, _homeTile.x) + margin, Mathf.Max(y, _homeTile.y) + margin);

        // An unwalkable or unreachable target leaves the NPC idle; it tries another one next time.
        _character.SetPathTo(pathFinder, targetX, targetY);
        _activityTimer = UnityEngine.Random.Range(_minIdleSeconds, _maxIdleSeconds);
    }
}
