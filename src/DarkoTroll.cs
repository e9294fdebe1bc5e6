using UnityEngine;

public class DarkoTroll : NPC
{
    [SerializeField]
    private Color characterColorTint;

    void Start()
    {
        base.Start();

        // The Color constructor takes values from 0 to 1, so 66 is far past the top of the range.
        spriteRenderer.color = new Color(66, 66, 66);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
