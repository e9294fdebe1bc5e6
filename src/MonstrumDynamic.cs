/*
 * A monster Character built at runtime from a MonstrumSO. Init stores its identity, last-killed-by
 * and birth time, instantiates the SO's visual as a child, puts the object at the SO's tile and
 * applies a facing or a dead pose. The setters refresh last-killed-by and birth time without
 * rebuilding the visual.
 */
using TMPro;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.UIElements;

public class MonstrumDynamic : Character
{
    string _UUID;
    MonstrumSO _NPCSO;
    string _lastKilledBy;
    int _birthTime;


    void Awake()
    {
        // Awake runs on Instantiate, so the flag is set before any Init call made after spawning.
        isDynamicallyGenerated = true;
    }

    public MonstrumSO GetMonstrumSO() { return _NPCSO; }

    public int GetBirthTime() { return _birthTime; }




    public void Init(MonstrumSO NPCSO, string UUID, string lastKilledBy, int birthTime, string facing)
    {
        // Save data
        _UUID = UUID;
        _NPCSO = NPCSO;
        _lastKilledBy = lastKilledBy;
        _birthTime = birthTime;

        int x = NPCSO.x;
        int y = NPCSO.y;

        // Update visual    
        characterVisual = Instantiate(NPCSO.GetVisual(), transform);
        // The visual sits 0.1 below the object's origin, and the pivot sort point below makes draw
        // order follow that pivot.
        characterVisual.transform.localPosition = new Vector2(0f, -0.1f);

        // Get visual's animator and spriteRenderer
        animator = characterVisual.GetComponent<Animator>();
        spriteRenderer = characterVisual.GetComponent<SpriteRenderer>();

        spriteRenderer.spriteSortPoint = SpriteSortPoint.Pivot;

        animator.Play("Idle");


        // Update model
        transform.position = new Vector3(x, y, 0);


        // random facing...
        if (facing == "random")
        {
            // The value returned by setRandomFacing replaces facing, so the left check below can
            // still flip the sprite.
            facing = setRandomFacing(facing);
        }


        if (facing == "left")
        {
            spriteRenderer.flipX = true;
        }

        if (facing == "dead")
        {
            // Jump to the dying animation's last frame
            animator.Play("Dying", 0, 1f);
        }

        // The renderer is enabled only after the animation, position and flip are set.
        spriteRenderer.enabled = true;
    }

    public string GetUUID() { return _UUID; }

    public void SetLastKilledBy(string dataLastKilledBy)
    {
        _lastKilledBy = dataLastKilledBy;
    }

    public void SetBirthTime(int dataBirthTime)
    {
        _birthTime = dataBirthTime;
    }
}
