using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Switches a town NPC between strolling and idling, holds it in a building overnight, and moves it
/// off tiles another NPC holds.
/// </summary>
public class CasualNPCBehaviour : MonoBehaviour
{
    private NPCdynamic _NPC;
    private NPCCtrl _npcCtrl;
    private DayNight _dayNight;
    bool _isMoving = false;
    float _activityTimer;

    private AnimationClip[] _animationClipsArray;
    int _animationClipsCount;
    int _actionNo = 0;

    void Start()
    {
        _NPC = GetComponent<NPCdynamic>();

        // Find the NPCCtrl in the scene
        _npcCtrl = FindObjectOfType<NPCCtrl>();
        _dayNight = FindObjectOfType<DayNight>();

        var animator = transform.GetChild(0).GetComponent<Animator>();
        var runtimeAnimatorController = animator.runtimeAnimatorController;
        _animationClipsArray = runtimeAnimatorController.animationClips;
        _animationClipsCount = _animationClipsArray.Length;
    }

    // For performance, this is probably terrible...
    void Update()
    {
        _activityTimer -= Time.deltaTime;

        // NPCs may ignore activity timer when moving.
        if (_activityTimer > 0 || _NPC.IsMoving())
        {
            return;
        }

        // 50 50
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            // Try to start a stroll. If successful, wander around for a bit that the user do notice. If not, continue...
            if (_NPC.StartStroll())
            {
                _activityTimer = UnityEngine.Random.Range(20, 50);
                return;
            }

            // If not successful, try again in 1 second 
            _activityTimer = 1;
            return;
        }

        // Otherwise, idle work
        _activityTimer = UnityEngine.Random.Range(2, 6);

        // Check if it's night time (between 10 PM and 6 AM) and NPC is in a building
        if (_dayNight != null)
        {
            int currentHour = _dayNight.GetHours();

            // If it's night time (10 PM to 6 AM)
            if (currentHour >= 22 || currentHour < 6)
            {
                // Check if NPC is at a building location
                Vector3 position = transform.position;
                int npcX = Mathf.RoundToInt(position.x);
                int npcY = Mathf.RoundToInt(position.y);

                if (WorldProps.IsAtBuildingLocation(npcX, npcY))
                {
                    // Range(0f, 1) is at most 1, so this test always passes.
                    if (UnityEngine.Random.Range(0f, 1) <= 1)
                    {
                        // Wake hour is 5, 6 or 7. Example: at 23 with wake hour 6 the wait is
                        // (24-23)+6 = 7 hours, so 7*60+10 = 430 seconds.
                        int wakeUpHour = UnityEngine.Random.Range(5, 8);
                        int hoursUntilWakeUp;

                        if (currentHour >= 21)
                        {
                            // between 10pm and midnight
                            hoursUntilWakeUp = (24 - currentHour) + wakeUpHour;
                        }
                        else
                        {
                            // between midnight and 6am
                            hoursUntilWakeUp = wakeUpHour - currentHour;
                        }

                        // Convert hours to seconds (assuming 1 hour = 60 seconds in game time)
                        // Add a little extra buffer time
                        _activityTimer = (hoursUntilWakeUp * 60f) + 10f;

                        Debug.Log($"[CasualNPCBehaviour] NPC '{_NPC.name}' staying at home for the night! " +
                                        $"Current hour: {currentHour}, Wake-up hour: {wakeUpHour}, " +
                                        $"Hours until wake-up: {hoursUntilWakeUp}, Timer: {_activityTimer}s");
                    }
                }
            }
        }

        // Check if another NPC is occupying our position
        if (CheckAndResolveCollision())
        {
            // If we're moving to resolve collision, skip the rest
            return;
        }

        _NPC.ChangeState("idle");
    }

    // Collision detection and resolution
    public bool CheckAndResolveCollision()
    {
        if (_npcCtrl == null)
        {
            return false;
        }

        // Get current position
        Vector3 position = transform.position;
        int x = Mathf.RoundToInt(position.x);
        int y = Mathf.RoundToInt(position.y);
        Vector2Int currentTile = new Vector2Int(x, y);

        // Check if NPC has claimed this position and is allowed to be here
        if (!_npcCtrl.TryClaimPosition(transform, currentTile))
        {
            // We're in conflict mode, find an adjacent tile
            Vector2Int? adjacentTile = FindAdjacentUnoccupiedTile();

            // Null means "no tile found", so a free tile at (0,0) is used too.
            if (adjacentTile != null)
            {
                // Found a place to go, try to move there
                if (_NPC.MoveToAdjacentTile(adjacentTile.Value.x, adjacentTile.Value.y))
                {
                    _activityTimer = UnityEngine.Random.Range(2, 6);
                    return true; // We've initiated movement, not idle
                }
            }

            // If we couldn't find or use an adjacent tile, just retry the claim
            // The NPCCtrl will eventually resolve this
            _npcCtrl.TryClaimPosition(transform, currentTile);
        }

        return false; // We're not moving for collision resolution
    }

    // Check if another NPC occupies our position
    private bool IsPositionOccupiedByAnotherNPC()
    {
        if (_npcCtrl == null)
        {
            return false;
        }

        // Get current position
        Vector3 position = transform.position;
        int x = Mathf.RoundToInt(position.x);
        int y = Mathf.RoundToInt(position.y);
        Vector2Int currentTile = new Vector2Int(x, y);

        // Use NPCCtrl to check if this position is occupied by another NPC
        return _npcCtrl.IsPositionOccupied(transform, currentTile);
    }

    // Find an adjacent tile that's not occupied by another NPC
    private Vector2Int? FindAdjacentUnoccupiedTile()
    {
        if (_npcCtrl == null)
        {
            return null;
        }

        Vector3 position = transform.position;
        int x = Mathf.RoundToInt(position.x);
        int y = Mathf.RoundToInt(position.y);

        // Try all 8 directions
        Vector2Int[] directions = new Vector2Int[]
        {
            new Vector2Int(0, 1),   // North
            new Vector2Int(1, 1),   // Northeast
            new Vector2Int(1, 0),   // East
            new Vector2Int(1, -1),  // Southeast
            new Vector2Int(0, -1),  // South
            new Vector2Int(-1, -1), // Southwest
            new Vector2Int(-1, 0),  // West
            new Vector2Int(-1, 1)   // Northwest
        };

        // Randomize directions to avoid patterns in NPC behavior
        for (int i = directions.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            Vector2Int temp = directions[i];
            directions[i] = directions[j];
            directions[j] = temp;
        }

        foreach (var dir in directions)
        {
            int checkX = x + dir.x;
            int checkY = y + dir.y;
            Vector2Int checkPos = new Vector2Int(checkX, checkY);

            // Check if tile is walkable
            if (WorldMap.Instance == null || WorldMap.Instance.isPositionWalkable(checkX, checkY))
            {
                // Check if tile is unoccupied by another NPC
                if (!_npcCtrl.IsPositionOccupied(transform, checkPos))
                {
                    return checkPos;
                }
            }
        }

        // No valid adjacent tile found
        return null;
    }
}
