/*
 * Passes the player's entry into and exit from a 2D trigger to the QuestTracker singleton, along
 * with this component's quest, its parent object and, on entry, the player's position. On entry it
 * also turns the parent toward the player. It uses the parent's Character component when there is
 * one and otherwise flips the sprites directly. The tracker is cached in Awake, so it must already
 * exist when this object wakes.
 */
using UnityEngine;

public class QuestTrigger : MonoBehaviour
{
    private QuestTracker _questTracker;

    public QuestSO questSO;

    private void Awake()
    {
        _questTracker = QuestTracker.Instance;
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            Debug.Log("Hero entered the quests' trigger zone!");

            Debug.Log("QuestTrigger: " + transform.parent.name);
            // This object is expected to be a child of the NPC, and the parent is what the tracker
            // receives.
            _questTracker.TriggerZoneEntered(questSO, transform.parent.gameObject, other.transform.position);
            FaceToward(other.transform);
        }
    }

    private void FaceToward(Transform target)
    {
        if (transform.parent == null)
        {
            Debug.LogWarning("[QuestTrigger] FaceToward - transform.parent is null!");
            return;
        }

        // A player left of the parent's x gives "left"; an equal or greater x gives "right".
        string facing = target.position.x < transform.parent.position.x ? "left" : "right";
        
        Debug.Log($"[QuestTrigger] FaceToward called on {transform.parent.name}, calculated facing: {facing}");
        
        // Try using the Character component
        Character npcCharacter = transform.parent.GetComponent<Character>();
        if (npcCharacter != null)
        {
            Debug.Log($"[QuestTrigger] Found Character component on {transform.parent.name}, calling SetFacing({facing})");
            npcCharacter.SetFacing(facing);
            // Returning here skips both the sprite flip and the quest icon flip below.
            return;
        }
        
        // Fallback: manually flip sprite renderer if Character component doesn't exist
        Debug.Log($"[QuestTrigger] No Character component found on {transform.parent.name}, using fallback sprite flip");
        SpriteRenderer sprite = transform.parent.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.flipX = facing == "left";
        }

        // Also flip quest dialog icon if present
        Transform iconTransform = transform.parent.Find("QuestDialogIcon");
        if (iconTransform != null)
        {
            SpriteRenderer icon = iconTransform.GetComponent<SpriteRenderer>();
            if (icon != null)
            {
                icon.flipX = facing == "left";
                Debug.Log($"[QuestTrigger] Flipped quest dialog icon on {transform.parent.name} to flipX={facing == "left"}");
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            Debug.Log("Hero exited the quests' trigger zone!");
            _questTracker.TriggerZoneExited(questSO, transform.parent.gameObject);
        }
    }
}
