/*
 * Character asset for a casual NPC with an optional rectangle given by two corner points, which
 * GetArea returns as a tuple, bottom-left first.
 */
using Sonity;
using UnityEngine;

[CreateAssetMenu(menuName = "Characters/CasualNPC")]
public class CasualNPCSO : CharacterSO
{
    [SerializeField] private bool useArea;
    [SerializeField] private Vector2 bottomLeftCornerOfArea;
    [SerializeField] private Vector2 topRightCornerOfArea;

    public (Vector2, Vector2) GetArea()
    {
        return (bottomLeftCornerOfArea, topRightCornerOfArea);
    }
}
