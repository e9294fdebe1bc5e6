/*
 * Character asset that adds a race name string, returned by GetRaceName.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Characters/Heroes")]
public class HeroSO : CharacterSO
{
    [SerializeField] protected string raceName;
    
    public string GetRaceName(){return raceName;}
}
