using UnityEngine;

public class DarkoTroll : NPC
{
    [SerializeField]
    private Color characterColorTint = new Color(66 / 255f, 66 / 255f, 66 / 255f);

    void Start()
    {
        base.Start();

        spriteRenderer.color = characterColorTint;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
