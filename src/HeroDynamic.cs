/*
 * Builds a hero's on-screen character from a HeroEssentials record and drives its movement, attack
 * and death animations. Init must run first: it stores the id, essentials and race data, and
 * creates the visual whose Animator and SpriteRenderer the other methods use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class HeroDynamic : Character
{


    [SerializeField] private TMP_Text  heroName;


    private int _id;

    private HeroEssentials heroEssentials;
    private HeroSO heroSO;


    private void Awake() {
        isDynamicallyGenerated = true;  
    }
    public void Init(HeroEssentials hero)
    {
        _id = hero.id;
        name = hero.name;
        heroName.text = name;

        heroEssentials = hero;

        // The saved state is copied first; a hero with zero or less stamina or health is then
        // switched to "dead" anyway.
        _currentState = hero.state;

        heroSO = WorldProps.Instance.getHeroCharacterByRaceId(hero.race_id);

        // The visual is created as a child, 0.1 units below the hero's origin, and the animator
        // and sprite renderer below come from it.
        characterVisual = Instantiate(heroSO.GetVisual(), transform);

        characterVisual.transform.localPosition = new Vector2(0, -0.1f);

        animator = characterVisual.GetComponent<Animator>();

        spriteRenderer = characterVisual.GetComponent<SpriteRenderer>();

        spriteRenderer.spriteSortPoint = SpriteSortPoint.Pivot;

        if (hero.stamina <= 0 || hero.health <= 0){
            ChangeState("dead");
        }

        transform.position = new Vector2(hero.x, hero.y);
    }

 
   
    public override int GetId()
    {
        return _id;
    }

   

    public string GetText() {
        // Relies on heroSO and heroEssentials, which Init sets.
        return name + ", " + heroSO.GetRaceName() + ", lvl " + heroEssentials.level.ToString();
    }

    public void SetPathSteps(List<Vector2> pathSteps) {
        Debug.Log("====> SetPathSteps for hero id: " + _id.ToString());
        Debug.Log(characterVisual);
        this.pathSteps = pathSteps;
        initiateMovement(true);
    }

    public void Fight() {
        animator.CrossFade("Attacking", 0f, 0);
    }

    public void Die()
    {
        animator.CrossFade("Dying", 0f, 0);

        // The dying animation gets one second before the whole hero object is destroyed.
        StartCoroutine(dying());
    }

    private IEnumerator dying()
    {
        yield return new WaitForSeconds(1f);

        Destroy(gameObject);
    }
}
