/*
 * Keeps this scene's copies of other players' heroes in step with the server and plays out PvP
 * fights. On start, Initialize clears the shared OtherHeroes registry and every child of this
 * transform, then a REST call to getEssentialData creates one HeroDynamic per active hero. While
 * enabled, WebSocket events for paths, heroes entering or leaving, and fight results are filtered
 * by world and hero id and passed to MainThreadQueue, which does the scene and registry changes. A
 * fight result moves both fighters together, holds them in a fighting state, applies the outcome,
 * moves them back and ends each as dead or idle, while my own stats are written after a separate
 * delay.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;
using UnityEngine.UI;

public class HeroesCtrl : MonoBehaviour
{
    /// <summary>
    /// The local player's hero; comparing its id tells which side of a fight, or which leaving
    /// event, refers to me, and in a fight it is moved and given states like any other Character.
    /// </summary>
    [SerializeField]
    private Hero _myHero;

    [SerializeField]
    private HeroDynamic _heroDynamicPrefab;

    private Transform _otherHeroesWrapper;


    /// <summary>
    /// Shared id-to-HeroDynamic registry used by the path, removal, entering and fight code; every
    /// hero created here is added to it and every removed one taken out of it.
    /// </summary>
    private OtherHeroes otherHeroes;

    // PVP STUFF
    private Vector3 attackerInitialPosition;
    /// <summary>
    /// Written by getHeroesIntoPosition and read by PVPfight; PVPfight copies the initial positions
    /// into locals before its first yield.
    /// </summary>
    private Vector3 defenderInitialPosition;
    private Vector3 attackerTargetPosition;
    private Vector3 defenderTargetPosition;

    /// <summary>
    /// Awake runs before OnEnable and Start, so otherHeroes is set before Initialize and before any
    /// queued event handler reads it.
    /// </summary>
    void Awake()
    {
        otherHeroes = OtherHeroes.Instance;
    }

    /// <summary>
    /// Each subscription here is undone in OnDisable, so a disabled or destroyed controller gets no
    /// more events; the handlers pass their scene work to MainThreadQueue instead of touching the
    /// scene directly.
    /// </summary>
    void OnEnable()
    {
        WebSockets.OnOtherHeroNewPath += addOtherHeroPathHandler;
        WebSockets.OnHeroLeavingWorld += heroLeavingWorldHandler;
        WebSockets.OnHeroEnteringWorld += heroEnteringWorldHandler;
        WebSockets.OnPVPFightMessageReceived += PVPFightHandler;
    }

    void OnDisable()
    {
        WebSockets.OnOtherHeroNewPath -= addOtherHeroPathHandler;
        WebSockets.OnHeroLeavingWorld -= heroLeavingWorldHandler;
        WebSockets.OnHeroEnteringWorld -= heroEnteringWorldHandler;
        WebSockets.OnPVPFightMessageReceived -= PVPFightHandler;
    }

    private void addOtherHeroPathHandler(WebSocketNewPathData newPathData)
    {
        Debug.Log("addOtherHeroPathHandler...");
        // Only the data object is captured; the lookup and the position change happen later, when
        // the queued action runs.
        MainThreadQueue.ExecuteOnMainThread(() =>
        {
            addOtherHeroPath(newPathData);
        });
    }

    private void heroLeavingWorldHandler(WebSocketHeroWorldData data)
    {
        Debug.Log("heroLeavingWorldHandler...");
        // The world and self checks for a leaving hero are made inside removeHeroFromWorld, when
        // the queued action runs.
        MainThreadQueue.ExecuteOnMainThread(() =>
        {
            removeHeroFromWorld(data);
        });
    }

    /// <summary>
    /// The registry is read on the main thread, in the queued call, so a hero created by an
    /// earlier queued call or by the REST load is seen as existing.
    /// </summary>
    private void heroEnteringWorldHandler(WebSocketHeroWorldData data)
    {
        // if its a different world, skipping
        if (HeroStats.Instance.GetCurrentWorldId() != data.world_id)
        {
            return;
        }

        // if its myself, skipping
        if (HeroStats.Instance.GetID() == data.hero_id)
        {
            return;
        }

        // The world and self filters above run before queuing; only the existence check and the
        // creation are deferred.
        MainThreadQueue.ExecuteOnMainThread(() =>
        {
            // If it already exists, skipping
            if (otherHeroes.HeroIdExists(data.hero_id))
            {
                return;
            }

            // Uses the same createOtherHero path as the REST load, so a hero arriving by event is
            // parented, initialised and registered the same way.
            createOtherHero(data.hero);
        });
    }



    /// <summary>
    /// The first load happens here; Initialize is public so the whole list can be rebuilt from the
    /// server again later.
    /// </summary>
    private void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        Debug.Log("[HeroesCtrl.Initialize] Clearing and reloading other heroes");
        
        // Clear existing heroes from the dictionary
        otherHeroes.ClearHeroes();
        
        // Destroy all existing hero GameObjects
        foreach (Transform child in transform)
        {
            // Unity defers Destroy to the end of the frame, so destroying children while iterating
            // transform does not change the loop; children are hero objects made by
            // createOtherHero.
            Destroy(child.gameObject);
        }
        
        // Reload active heroes from server
        LoadActiveHeroes();
    }

    private void LoadActiveHeroes()
    {
        // The GET is asynchronous; the Then callback runs once the response has arrived, possibly
        // several frames after Initialize returned.
        RestClient.Get(Globals.apiBasePath + "/hero/getEssentialData")
            .Then(res =>
            {
                EssentialDataResponse essentialData = JsonConvert.DeserializeObject<EssentialDataResponse>(res.Text);
                List<HeroEssentials> activeHeroes = essentialData.activeHeroes;
                Debug.Log($"activeHeroes COUNT: {activeHeroes.Count}, OTHERHeroes res.Text: {res.Text}");
                // The essentials list is stored in the registry first, then one HeroDynamic is
                // created for each entry in the same order.
                OtherHeroes.Instance.PopulateHeroesEssentials(activeHeroes);
                foreach (var heroEssential in activeHeroes)
                {
                    createOtherHero(heroEssential);
                }
            });
    }

    private void createOtherHero(HeroEssentials heroEssentials)
    {
        // Parenting to this transform is what lets Initialize find and destroy the hero later;
        // Init fills it before AddHero makes it findable by id.
        HeroDynamic heroDynamic = Instantiate(_heroDynamicPrefab, transform);
        heroDynamic.Init(heroEssentials);
        otherHeroes.AddHero(heroDynamic);
    }

    private void addOtherHeroPath(WebSocketNewPathData data)
    {
        Debug.Log("addOtherHeroPath");

        HeroDynamic heroDynamic = otherHeroes.GetHeroById(data.heroID);

        // An unknown id drops the whole path; nothing is queued for a retry.
        if (heroDynamic == null)
        {
            Debug.LogError("Hero ID " + data.heroID + "not found!");
            return;
        }

        Debug.Log("FOUND HERO: " + heroDynamic.name);

        // Get the starting position from the server
        Vector2 serverStartPosition = new Vector2(data.startX, data.startY);

        // Only update position if it differs from the server's (indicating a potential desync)
        if (heroDynamic.transform.position != new Vector3(serverStartPosition.x, serverStartPosition.y, 0))
        {
            Debug.Log($"Updating hero position from {heroDynamic.transform.position} to {serverStartPosition} before applying path");
            // Assigning a Vector2 sets z to 0, so a hero at (3, 4, 0) with a server start of (5,
            // 4) ends up at (5, 4, 0); Unity's Vector3 == tolerates tiny float differences, so
            // near-equal positions are left alone.
            heroDynamic.transform.position = serverStartPosition;
        }

        // Setting the pathSteps
        List<Vector2> pathSteps = PathFinder.getPathStepsFromWebSocket(data.path);
        Debug.Log("SETTING pathSteps: " + data.path);
        // The snap above comes first so the path steps start from the server's start position.
        heroDynamic.SetPathSteps(pathSteps);
    }

    private void removeHeroFromWorld(WebSocketHeroWorldData data)
    {
        Debug.Log("removeHeroFromWorld");

        // if its a different world, skipping
        if (HeroStats.Instance.GetCurrentWorldId() != data.world_id)
        {
            Debug.Log("Skipping, different world...");
            return;
        }

        // if its myself, skipping
        if (data.hero_id == _myHero.GetId())
        {
            Debug.Log("Skipping, it's my ID...");
            return;
        }

        HeroDynamic heroDynamic = otherHeroes.GetHeroById(data.hero_id);

        if (heroDynamic == null)
        {
            Debug.LogError("Did not find hero ID " + data.hero_id);
            return;
        }

        Debug.Log("Found hero, removing...");

        // Unregistering before destroying keeps any later lookup by this id from returning an
        // object that is being destroyed.
        otherHeroes.RemoveHero(heroDynamic);
        Destroy(heroDynamic.gameObject);

        // Destroy is deferred, so the name can still be read on this line.
        Debug.Log("Destroyed: " + heroDynamic.name);
        return;
    }


    /****************** 
    Handle PVP FIGHT
    ******************/

    public void StartPvpFight(int targetHeroId)
    {
        Debug.Log("Starting PvP fight with hero ID: " + targetHeroId);

        // The three checks (my hero able, target known, target able) each return before the server
        // is contacted.
        if (!_myHero.AbleToFight())
        {
            Debug.Log("My hero is not able to fight.");
            UIManager.Instance.ShowWarningBubble("You are not able to fight.");
            return;
        }

        if (!otherHeroes.HeroIdExists(targetHeroId))
        {
            Debug.Log("Target hero ID " + targetHeroId + " does not exist.");
            return;
        }

        if (!otherHeroes.GetHeroById(targetHeroId).AbleToFight())
        {
            Debug.Log("Target hero is not able to fight - state: " + otherHeroes.GetHeroById(targetHeroId).GetState());
            UIManager.Instance.ShowWarningBubble("Target hero is not able to fight.");
            return;
        }

        // The reply only says whether the fight started; the fight itself is shown only by
        // HandlePVPFight when the WebSocket fight message arrives.
        FightService.StartPvpFight(targetHeroId,
            response => HandleFightInitResponse(response, targetHeroId),
            error => Debug.LogError("Failed to start PvP fight: " + error)
        );
    }

    private void HandleFightInitResponse(FightInitResponse response, int targetHeroId)
    {
        Debug.Log("Fight response received for target hero ID " + targetHeroId + ": " + JsonConvert.SerializeObject(response));

        if (response.success)
        {
            Debug.Log("Fight started successfully!");
        }
        else
        {
            Debug.Log("Fight failed to start.");
            // Only a failed start changes state here, putting my hero back to idle; success
            // changes nothing locally.
            _myHero.Idle();
        }
    }

    /****************** 
    HANDLE PVP RESULTS
    ******************/

    // Starring myself, or the other hero
    private void PVPFightHandler(FightResponse response, int worldId)
    {
        Debug.Log("PVPFightHandler...");

                // if its a different world, skipping
        if (HeroStats.Instance.GetCurrentWorldId() != worldId)
        {
            // The world filter runs before queuing, so a result from another world never reaches
            // HandlePVPFight.
            Debug.Log("Skipping, different world...");
            return;
        }
        

        // Handle main thread queue
        MainThreadQueue.ExecuteOnMainThread(() =>
        {
            HandlePVPFight(response);
        });
    }

    private void HandlePVPFight(FightResponse response)
    {
        Debug.Log("HandlePVPFight...");

        AdHocSoundPlayer.Instance.PlayFightIntro();

        Fighter attacker = response.finalStats.attacker;
        Fighter defender = response.finalStats.defender;
        ExperienceGained experienceGained = response.fightOutcome.experienceGained;


        // Ids arrive as strings; int.Parse throws on a non-numeric id, which ends the handler
        // before anything is moved or updated.
        int attackerId = int.Parse(attacker.id);
        int defenderId = int.Parse(defender.id);

        Debug.Log("STARTED PVP Fight between: " + attacker.name + "(ID: " + attacker.id + ") vs " + defender.name + "(ID: " + defender.id + ")");

        Character attackerCharacter, defenderCharacter;
        // if this hero is the attacker
        if (attackerId == _myHero.GetId())
        {
            Debug.Log("I am the attacker!");
            attackerCharacter = _myHero;
            // GetHeroById returns null if the opponent is not loaded here; the fight is then not
            // shown, but my stats still follow it.
            defenderCharacter = otherHeroes.GetHeroById(defenderId);

            Debug.Log("Starting PVPfightStatsUpdate for attacker: " + attacker.name + ", stamina: " + attacker.stamina + ", health: " + attacker.health + ", experience: " + experienceGained.attacker);
            // The stats coroutine runs apart from the animation, so my health, stamina and
            // experience change three seconds later even if the opponent is unknown and nothing is
            // shown.
            StartCoroutine(PVPfightStatsUpdate(attacker.health, attacker.stamina, experienceGained.attacker));
        }
        else if (defenderId == _myHero.GetId()) // If this hero is the defender
        {
            Debug.Log("I am the defender!");
            attackerCharacter = otherHeroes.GetHeroById(attackerId);
            defenderCharacter = _myHero;

            Debug.Log("Starting PVPfightStatsUpdate for defender: " + defender.name + ", stamina: " + defender.stamina + ", health: " + defender.health + ", experience: " + experienceGained.defender);
            StartCoroutine(PVPfightStatsUpdate(defender.health, defender.stamina, experienceGained.defender));
        }
        else
        {
            // With neither side being me, both fighters are looked up and the fight is still shown
            // if both are loaded, but no stats change.
            Debug.LogError("I am not involved in this fight!");
            attackerCharacter = otherHeroes.GetHeroById(attackerId);
            defenderCharacter = otherHeroes.GetHeroById(defenderId);
        }

        if (attackerCharacter == null || defenderCharacter == null)
        {
            // One unknown fighter means no positioning and no PVPfight; a stats update already
            // started keeps running.
            return;
        }

        // POSITION BOTH HEROES
            getHeroesIntoPosition(attackerCharacter, defenderCharacter);

        // Now both heroes should run to "pre-fight", watch each other (right/left flip)...
            Debug.Log("Setting both heroes to 'pre-fight' state...");
            // PVPfight starts straight after this and copies the stored start positions before its
            // first yield, so a later fight overwriting the shared fields cannot change where
            // these two return.
            attackerCharacter.ChangeState("pre-fight");
            defenderCharacter.ChangeState("pre-fight");

        // Action!
        StartCoroutine(PVPfight(attackerCharacter, defenderCharacter, response.fightOutcome.winner));
    }

    private void getHeroesIntoPosition(Character attackerCharacter, Character defenderCharacter)
    {
        // Nothing moves in this method; it only stores start and target positions in the fields
        // and sets facing.
        Debug.Log("Attacker position: " + attackerCharacter.transform.position);
        Debug.Log("Defender position: " + defenderCharacter.transform.position);
        Debug.Log("Attacker facing: " + attackerCharacter.GetFacing());
        Debug.Log("Defender facing: " + defenderCharacter.GetFacing());

        Debug.Log("getHeroesIntoPosition...");
        // Store the original positions of both heroes
        attackerInitialPosition = attackerCharacter.transform.position;
        defenderInitialPosition = defenderCharacter.transform.position;

        Vector3 attackerPosition = attackerCharacter.transform.position;
        Vector3 defenderPosition = defenderCharacter.transform.position;


        // Example: attacker at (2, 0, 0), defender at (6, 2, 0) gives midpoint (4, 1, 0), attacker
        // target (3.5, 1, 0) facing right and defender target (4.5, 1, 0) facing left, one unit
        // apart.
        var midpoint = (attackerPosition + defenderPosition) / 2;

        // Equal x falls into the else branch, so the attacker then goes to the right of the
        // midpoint.
        if (attackerPosition.x < defenderPosition.x)
        {
            // attacker on the left
            attackerTargetPosition = midpoint + Vector3.left * 0.5f;
            defenderTargetPosition = midpoint + Vector3.right * 0.5f;
            attackerCharacter.SetFacing("right");
            defenderCharacter.SetFacing("left");
        }
        else
        {
            // Defender on the left
            attackerTargetPosition = midpoint + Vector3.right * 0.5f;
            defenderTargetPosition = midpoint + Vector3.left * 0.5f;
            attackerCharacter.SetFacing("left");
            defenderCharacter.SetFacing("right");
        }

        // Log the positions
        Debug.Log("Attacker position: " + attackerCharacter.transform.position);
        Debug.Log("Defender position: " + defenderCharacter.transform.position);
    }

    private IEnumerator PVPfight(Character attacker, Character defender, string winner)
    {
        Debug.Log("PVPfight...");

        bool attackerMoveComplete = false;
        bool defenderMoveComplete = false;
        // Kept here, since a later fight's getHeroesIntoPosition overwrites the shared fields.
        Vector3 attackerReturnPosition = attackerInitialPosition;
        Vector3 defenderReturnPosition = defenderInitialPosition;

        // Start movement coroutines for both characters
        StartCoroutine(MoveCharacterToPosition(attacker, attackerTargetPosition, () => attackerMoveComplete = true));
        // Both moves run at the same time, each taking half a second; WaitUntil resumes only once
        // both callbacks have set their flags.
        StartCoroutine(MoveCharacterToPosition(defender, defenderTargetPosition, () => defenderMoveComplete = true));

        // Wait until both characters have completed their movement
        yield return new WaitUntil(() => attackerMoveComplete && defenderMoveComplete);

        // Both heroes "fighting" ownership, starting the damage / defense process, etc
        attacker.ChangeState("fighting");
        // Fighting lasts three seconds of scaled time before the result is shown.
        defender.ChangeState("fighting");

        // Wait X seconds
        yield return new WaitForSeconds(3);

        Debug.Log("PVPfight finished, winner: " + winner);

        // show result message...
        if (winner == "draw")
        {
            Debug.Log("IT'S A DRAW!");
            UIManager.Instance.ShowInfoBubble("It's a draw...");
            attacker.ChangeState("dying");
            defender.ChangeState("dying");
        }
        else if (winner == "attacker")
        {
            Debug.Log("Attacker wins!");
            attacker.ChangeState("walking");
            defender.ChangeState("dying");
        }
        else
        {
            // Any winner value other than draw or attacker is treated as a defender win.
            Debug.Log("Defender wins!");
            attacker.ChangeState("dying");
            defender.ChangeState("walking");
        }

        Debug.Log("winner: " + winner + ", attackerID: " + attacker.GetId() + ", defenderId: " + defender.GetId() + "myHero: " + _myHero.GetId());

        // A draw matches neither the won nor the lost condition, and so does any fight without my
        // hero, so only its own message or none is shown.
        if ((winner == "attacker" && attacker.GetId() == _myHero.GetId()) ||
        (winner == "defender" && defender.GetId() == _myHero.GetId()))
        {
            Debug.Log("I won!");
            AdHocSoundPlayer.Instance.PlayFightWon();
            UIManager.Instance.ShowInfoBubble("You won!");
        }

        if ((winner == "defender" && attacker.GetId() == _myHero.GetId()) ||
        (winner == "attacker" && defender.GetId() == _myHero.GetId()))
        {
            Debug.Log("I lost!");
            AdHocSoundPlayer.Instance.PlayFightLost();
            UIManager.Instance.ShowWarningBubble("You lost!");
        }

        // ==========================================================
        // RETURN INTO THEIR OWN PLACE IF NOT DEAD
        // ==========================================================

        attackerMoveComplete = false;
        // The flags are reused for the return trip and must be reset first, or WaitUntil below
        // would pass at once.
        defenderMoveComplete = false;
        // Start movement coroutines for both characters
        StartCoroutine(MoveCharacterToPosition(attacker, attackerReturnPosition, () => attackerMoveComplete = true));
        // Both fighters go back to their pre-fight positions, whether they are dying or not, using
        // the locals copied at the start.
        StartCoroutine(MoveCharacterToPosition(defender, defenderReturnPosition, () => defenderMoveComplete = true));
        // Wait until both characters have completed their movement
        yield return new WaitUntil(() => attackerMoveComplete && defenderMoveComplete);

        // Both heroes/NPC/monstrum should evaluate their current state. If "dying", they go to DEAD, if not they should go back to IDLE
        // This prevents draw not working correctly
        if (attacker.GetState() == "dying")
        {
            // Dying settles into dead and every other state into idle; after a draw both end dead.
            attacker.ChangeState("dead");
        }
        else
        {
            attacker.ChangeState("idle");
        }

        if (defender.GetState() == "dying")
        {
            defender.ChangeState("dead");
        }
        else
        {
            defender.ChangeState("idle");
        }
    }

        /// <summary>
        /// Linear move over half a second: at elapsed 0.25 the character is halfway; the loop stops
        /// before t reaches 1, so the final assignment puts it exactly on the target before
        /// onComplete runs.
        /// </summary>
        private IEnumerator MoveCharacterToPosition(Character character, Vector3 targetPosition, System.Action onComplete)
    {
        float duration = 0.5f; // Duration of the movement
        float elapsedTime = 0f;
        Vector3 startPosition = character.transform.position;

        // Move each character to their respective target position
        while (elapsedTime < duration)
        {
            character.transform.position = Vector3.Lerp(startPosition, targetPosition, elapsedTime / duration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        character.transform.position = targetPosition;

        // Let the invoking function know the movement is complete
        onComplete?.Invoke();
    }

    /***************
    * STATS UPDATE
    ****************/

    private IEnumerator PVPfightStatsUpdate(int health, int stamina, int experience)
    {
        // Waits the same three seconds as the fighting pause; health and stamina are handed to
        // updateNumericStat, while experience is a gain passed to incrementNumericStat.
        Debug.Log("PVPfightStatsUpdate...");

        // Wait X seconds before stats update...
        yield return new WaitForSeconds(3);

        HeroStats.Instance.updateNumericStat("health", health);
        HeroStats.Instance.updateNumericStat("stamina", stamina);
        HeroStats.Instance.incrementNumericStat("experience", experience);
    }
}
