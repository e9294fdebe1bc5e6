using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles playing out a complete fight sequence with animations, damage text, and sound effects
/// </summary>
public class FightSequencer : MonoBehaviour
{
    /// <summary>
    /// Returns "&lt;null&gt;" for a missing fighter, so one side can be absent from a stats block
    /// and the log line still prints.
    /// </summary>
    private static string FormatFighterCombatAndResources(Fighter fighter)
    {
        if (fighter == null)
        {
            return "<null>";
        }

        return $"{fighter.name} (lvl {fighter.level}) | dmg:{fighter.damage} def:{fighter.defence} hit:{fighter.chanceToHit} dodge:{fighter.chanceToDodge} | hp:{fighter.health}/{fighter.healthMax} stam:{fighter.stamina}/{fighter.staminaMax} mana:{fighter.mana}/{fighter.manaMax}";
    }

    /// <summary>
    /// Logs only; a null response is reported and nothing else happens. A stats block is logged
    /// when at least one of its two fighters is present.
    /// </summary>
    private static void LogFightStats(FightResponse response)
    {
        if (response == null)
        {
            Debug.LogWarning($"[FightSequencer] FightResponse is NULL");
            return;
        }

        InitialStats initialStats = response.initialStats;
        FinalStats finalStats = response.finalStats;

        // Log both initial and final stats explicitly for debugging damage-text vs HP-bar discrepancies.
        if (initialStats?.attacker != null || initialStats?.defender != null)
        {
            // Either fighter may be null here because the check above needs only one; the
            // formatter turns that side into "<null>".
            Debug.Log($"[FightSequencer] Initial Stats | A: {FormatFighterCombatAndResources(initialStats.attacker)} | D: {FormatFighterCombatAndResources(initialStats.defender)}");
        }
        if (finalStats?.attacker != null || finalStats?.defender != null)
        {
            Debug.Log($"[FightSequencer] Final Stats   | A: {FormatFighterCombatAndResources(finalStats.attacker)} | D: {FormatFighterCombatAndResources(finalStats.defender)}");
        }
    }

    /// <summary>
    /// Both fields guard against overlapping fights. StartFightSequence rejects a new fight while
    /// either is set, and the wrapper clears both.
    /// </summary>
    private Coroutine _activeFightCoroutine;
    private bool _fightInProgress;
    
    [Header("Audio")]
    [SerializeField] private AudioSource _audioSource;
    
    [Header("Audio Clips")]
    [SerializeField] private AudioClip _attackSound;
    [SerializeField] private AudioClip _enemyHitSound;
    [SerializeField] private AudioClip _victoryScreamSound;
    
    public static FightSequencer Instance { get; private set; }

    /// <summary>
    /// The first instance becomes the singleton. Any later copy destroys its whole GameObject, not
    /// just this component, so don't put other needed components on the same object.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Play an animation and wait until it finishes
    /// </summary>
    private IEnumerator PlayAndWait(Animator animator, string stateName)
    {
        // Unity still reports the previous state during the frame Play is called. The yield below
        // lets the new state become current before normalizedTime is read.
        animator.Play(stateName);
        
        // Wait one frame to let animation start
        yield return null;
        
        // Wait for animation to complete
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        // normalizedTime counts whole loops in the integer part, so 1.0 means one full pass of the
        // clip.
        while (stateInfo.normalizedTime < 1.0f)
        {
            yield return null;
            stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        }
    }

    /// <summary>
    /// Play an animation and wait until it reaches a specific point
    /// </summary>
    private IEnumerator PlayAndWaitUntil(Animator animator, string stateName, float normalizedTime)
    {
        // Unity's overloaded == makes a destroyed Animator compare equal to null. The checks after
        // each yield end the wait quietly if the character is removed mid-animation.
        if (animator == null)
            yield break;
            
        animator.Play(stateName);
        
        // Wait one frame to let animation start
        yield return null;
        
        // Check animator is still valid after waiting
        if (animator == null)
            yield break;
        
        // Wait until we reach the specified point
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        // normalizedTime is a fraction of the clip. For example, 0.6 returns when the state is 60%
        // through, and 1.0 returns at the end of one pass.
        while (stateInfo.normalizedTime < normalizedTime)
        {
            yield return null;
            
            // Check if animator was destroyed during animation
            if (animator == null)
                yield break;
                
            stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        }
    }

    /// <summary>
    /// Get the duration of an animation from the animator controller
    /// </summary>
    private float GetAnimationDuration(Animator animator, string animationName)
    {
        // Returns 0.8 s when there is no controller. That equals the 0.48 + 0.32 s fallback waits
        // used in PlayRoundAttack.
        if (animator == null || animator.runtimeAnimatorController == null)
        {
            return 0.8f; // Default fallback
        }

        // Get all animation clips from the controller
        AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
        
        foreach (AnimationClip clip in clips)
        {
            // Matches on the clip asset name, which can differ from the animator state name passed
            // to Play.
            if (clip.name == animationName)
            {
                float duration = clip.length;
                
                Debug.Log($"<color=cyan>[FightSequencer] Animation '{animationName}' clip length = {duration}s (will play all frames once)</color>");
                return duration;
            }
        }

        return 0.8f; // Default if not found
    }

    /// <summary>
    /// Start playing a fight sequence from API response
    /// </summary>
    public void StartFightSequence(
        GameObject attacker,
        GameObject defender,
        FightResponse response,
        bool isMonstrum,
        Action onComplete)
    {
        // A second request during a running fight is dropped, not queued, and its onComplete is
        // never called.
        if (_fightInProgress || _activeFightCoroutine != null)
        {
            Debug.LogWarning($"[FightSequencer] StartFightSequence ignored - fight already in progress. Attacker: {attacker?.name}, Defender: {defender?.name}");
            return;
        }

        _fightInProgress = true;

        Debug.Log($"[FightSequencer.StartFightSequence] Attacker: {attacker?.name}, Defender: {defender?.name}, isMonstrum: {isMonstrum}");
        // Reads finalStats and fightOutcome with no null checks, so a response must always carry
        // both.
        Debug.Log($"[FightSequencer.StartFightSequence] Winner: {response.fightOutcome.winner}, Attacker HP: {response.finalStats.attacker.health}/{response.finalStats.attacker.healthMax}, Defender HP: {response.finalStats.defender.health}/{response.finalStats.defender.healthMax}");
        LogFightStats(response);
        
        // The coroutine handle is stored so the re-entry guard also holds before the first frame
        // of the wrapper runs.
        _activeFightCoroutine = StartCoroutine(ExecuteFightSequenceWrapper(attacker, defender, response, isMonstrum, onComplete));
    }

    private IEnumerator ExecuteFightSequenceWrapper(
        GameObject attacker,
        GameObject defender,
        FightResponse response,
        bool isMonstrum,
        Action onComplete)
    {
        try
        {
            // The finally block clears both guards once the inner sequence ends, so the next
            // StartFightSequence call is accepted.
            yield return StartCoroutine(ExecuteFightSequence(attacker, defender, response, isMonstrum, onComplete));
        }
        finally
        {
            _fightInProgress = false;
            _activeFightCoroutine = null;
        }
    }

    private IEnumerator ExecuteFightSequence(
        GameObject attacker,
        GameObject defender,
        FightResponse response,
        bool isMonstrum,
        Action onComplete)
    {
        Debug.Log($"[FightSequencer.ExecuteFightSequence] Starting fight sequence - isMonstrum: {isMonstrum}");
        // Get Character components
        Character attackerChar = attacker.GetComponent<Character>();
        Character defenderChar = defender.GetComponent<Character>();

        if (attackerChar == null || defenderChar == null)
        {
            Debug.LogError($"[FightSequencer] Missing Character component! Attacker: {attackerChar != null}, Defender: {defenderChar != null}");
            onComplete?.Invoke();
            yield break;
        }

        Debug.Log($"[FightSequencer.ExecuteFightSequence] Characters found - Attacker: {attackerChar.name}, Defender: {defenderChar.name}");

        // These names decide each round's side by exact string comparison with round.attacker.
        // They must match the names the server puts in fightRounds.
        string attackerName = response.initialStats?.attacker?.name ?? response.finalStats.attacker.name;
        string defenderName = response.initialStats?.defender?.name ?? response.finalStats.defender.name;
        
        Debug.Log($"[FightSequencer] Fighter names - Attacker: {attackerName}, Defender: {defenderName}");

        // Explicitly show NPC health bar at the start of fight
        NPCdynamic defenderNPC = defender.GetComponent<NPCdynamic>();
        NPCdynamic attackerNPC = attacker.GetComponent<NPCdynamic>();
        
        // Only one NPC health bar is shown, and the defender's is preferred. If both sides are
        // NPCs, the attacker's bar is never shown or updated.
        if (defenderNPC != null)
        {
            int initialHealth = response.initialStats?.defender?.health ?? response.finalStats.defender.healthMax;
            int initialHealthMax = response.initialStats?.defender?.healthMax ?? response.finalStats.defender.healthMax;
            Debug.Log($"[FightSequencer] Showing health bar for NPC defender - Health: {initialHealth}/{initialHealthMax}");
            defenderNPC.ShowHealthBar(initialHealth, initialHealthMax);
        }
        else if (attackerNPC != null)
        {
            int initialHealth = response.initialStats?.attacker?.health ?? response.finalStats.attacker.healthMax;
            int initialHealthMax = response.initialStats?.attacker?.healthMax ?? response.finalStats.attacker.healthMax;
            Debug.Log($"[FightSequencer] Showing health bar for NPC attacker - Health: {initialHealth}/{initialHealthMax}");
            attackerNPC.ShowHealthBar(initialHealth, initialHealthMax);
        }

        // Check if fight rounds data is available
        if (response.fightRounds == null || response.fightRounds.Count == 0)
        {
            Debug.LogWarning($"[FightSequencer] No fight rounds data available! fightRounds is {(response.fightRounds == null ? "NULL" : "empty array")}");
            Debug.LogWarning($"[FightSequencer] Falling back to simple animation");
            yield return StartCoroutine(PlaySimpleFight(attackerChar, defenderChar, attacker, defender, response, onComplete));
            yield break;
        }

        int totalRounds = response.fightRounds.Count;
        Debug.Log($"[FightSequencer] Processing {totalRounds} fight rounds from API");

        string winner = response.fightOutcome.winner;

        // Show all rounds
        Debug.Log($"[FightSequencer] Will show ALL {totalRounds} rounds");

        // Track health for proper attacker/defender assignment
        int attackerHealth = response.initialStats?.attacker?.health ?? response.finalStats.attacker.healthMax;
        int defenderHealth = response.initialStats?.defender?.health ?? response.finalStats.defender.healthMax;
        
        Debug.Log($"<color=yellow>[FightSequencer] Starting health tracking - Attacker: {attackerHealth}, Defender: {defenderHealth}</color>");

        for (int i = 0; i < totalRounds; i++)
        {
            FightRound round = response.fightRounds[i];
            
            // Determine who is attacking BEFORE reducing health
            bool isAttackerTurn = round.attacker == attackerName;
            Character actualAttacker = isAttackerTurn ? attackerChar : defenderChar;
            Character actualDefender = isAttackerTurn ? defenderChar : attackerChar;
            GameObject targetObject = isAttackerTurn ? defender : attacker;
            
            // CHECK BEFORE PLAYING: Is target already dead? Skip this round if so
            int targetHealthBeforeRound = isAttackerTurn ? defenderHealth : attackerHealth;
            // Ends the loop, not the method, so the post-loop death sequence for the reported
            // winner still runs.
            if (targetHealthBeforeRound <= 0)
            {
                Debug.Log($"<color=red>[FightSequencer] Defender already dead before round {i + 1}, skipping remaining rounds</color>");
                break;
            }
            
            // Update health tracking BEFORE playing animations so UI reflects correct values immediately
            bool isFinalHit = false;
            // newStats is keyed by roles within the round, not by roles in the whole fight. When
            // the fight's defender acts, newStats.attacker holds the defender's health, so the
            // values are swapped. If newStats is missing, health is unchanged and the round can't
            // be a final hit.
            if (round.newStats != null)
            {
                // Update health tracking - most reliable method from API
                // The API returns stats for both fighters in the round
                // We identify which is which by comparing names with our known attacker/defender
                
                if (round.attacker == attackerName)
                {
                    // Round.attacker is the attacker we're tracking
                    attackerHealth = round.newStats.attacker?.health ?? attackerHealth;
                    defenderHealth = round.newStats.defender?.health ?? defenderHealth;
                }
                else
                {
                    // Round.attacker is the defender we're tracking
                    attackerHealth = round.newStats.defender?.health ?? attackerHealth;
                    defenderHealth = round.newStats.attacker?.health ?? defenderHealth;
                }
                
                // Final hit is determined by who will be DEFENDED (round.defender)
                int defenderHealthAfter = round.defender == attackerName ? attackerHealth : defenderHealth;
                isFinalHit = defenderHealthAfter <= 0;
                Debug.Log($"<color=yellow>[FightSequencer] Round {i + 1}: round.defender='{round.defender}', attackerName='{attackerName}', attackerHealth={attackerHealth}, defenderHealth={defenderHealth}, defenderHealthAfter={defenderHealthAfter}, isFinalHit={isFinalHit}</color>");
                
                // Update NPC health bar if attacker or defender is an NPC
                if (isAttackerTurn)
                {
                    // isAttackerTurn: defender is the target (defenderChar), show its health bar
                    if (defenderNPC != null)
                    {
                        defenderNPC.UpdateHealthBar(defenderHealth);
                    }
                }
                else
                {
                    // !isAttackerTurn: attacker is the target (attackerChar), show its health bar
                    if (attackerNPC != null)
                    {
                        attackerNPC.UpdateHealthBar(attackerHealth);
                    }
                }
                
                // Update UI for hero after API response
                // Unity's null check, not ??, since a missing component may be a fake-null object.
                Hero hero = attacker.GetComponent<Hero>() != null ? attacker.GetComponent<Hero>() : defender.GetComponent<Hero>();
                if (hero != null && round.newStats != null)
                {
                    string heroName = attacker.GetComponent<Hero>() != null ? attackerName : defenderName;
                    
                    // Update UI with new health and stamina from round
                    if (round.attacker == heroName && round.newStats.attacker != null)
                    {
                        HeroStats.Instance.updateNumericStat("health", round.newStats.attacker.health);
                        HeroStats.Instance.updateNumericStat("stamina", round.newStats.attacker.stamina);
                    }
                    else if (round.defender == heroName && round.newStats.defender != null)
                    {
                        HeroStats.Instance.updateNumericStat("health", round.newStats.defender.health);
                        HeroStats.Instance.updateNumericStat("stamina", round.newStats.defender.stamina);
                    }
                }
            }
            
            // Log round details for debugging
            string outcomeColor = round.outcome == "critical" ? "orange" : 
                                 round.outcome == "dodge" ? "yellow" : "white";
            string damageText = round.damage?.ToString() ?? "0";
            // ToUpper throws if outcome is null, so every round needs an outcome string.
            string outcomeText = round.outcome.ToUpper();
            
            Debug.Log($"<color=cyan>╔═══ ROUND {i + 1}/{totalRounds} ═══╗</color>");
            Debug.Log($"<color=lime>► Attacker:</color> {round.attacker}");
            Debug.Log($"<color=red>► Defender:</color> {round.defender}");
            Debug.Log($"<color={outcomeColor}>► Outcome:</color> {outcomeText}");
            Debug.Log($"<color=yellow>► Damage:</color> {damageText} HP");
            if (round.hitInto != null)
            {
                Debug.Log($"<color=magenta>► Hit Location:</color> {round.hitInto}");
            }
            if (round.newStats != null)
            {
                Debug.Log($"<color=white>► New HP - Attacker: {round.newStats.attacker?.health ?? 0}, Defender: {round.newStats.defender?.health ?? 0}</color>");
                Debug.Log($"<color=white>► New Stamina - Attacker: {round.newStats.attacker?.stamina ?? 0}, Defender: {round.newStats.defender?.stamina ?? 0}</color>");
            }
            Debug.Log($"<color=cyan>╚═════════════════╝</color>");
            
            // Pass onComplete callback only for the final hit
            Action deathCallback = isFinalHit ? onComplete : null;
            
            // Play the attack animation with proper outcomes for this round
            yield return StartCoroutine(PlayRoundAttack(actualAttacker, actualDefender, targetObject, round, isFinalHit, deathCallback));
            
            // If this was the final hit (defender died), stop immediately - don't play more attacks!
            if (isFinalHit)
            {
                Debug.Log($"<color=red>[FightSequencer] Fighter died on round {i + 1}, ending fight sequence</color>");
                yield break; // Exit the entire coroutine - fight is over!
            }

            // Small pause between rounds (but not after the last round)
            if (i + 1 < totalRounds)
            {
                yield return new WaitForSeconds(0.2f);
            }
        }

        // After all rounds, play the final death animation for the loser
        Character loserChar = null;
        GameObject loserObject = null;
        Character survivorChar = null;

        // "you" counts the same as "attacker". A winner string other than these three gives no
        // loser and takes the idle branch.
        if (winner == "attacker" || winner == "you")
        {
            loserChar = defenderChar;
            loserObject = defender;
            survivorChar = attackerChar;
        }
        else if (winner == "defender")
        {
            loserChar = attackerChar;
            loserObject = attacker;
            survivorChar = defenderChar;
        }

        if (loserChar != null && loserObject != null)
        {
            // Play death sequence for both player and NPC defeat.
            yield return StartCoroutine(PlayDeathSequence(loserChar, loserObject, onComplete));

            // Winner should go back to idle after defeat resolution.
            if (survivorChar != null)
            {
                survivorChar.Idle();
            }
            
            // Hide NPC health bar after player defeat
            NPCdynamic loserNPC = loserChar == attackerChar ? defenderNPC : attackerNPC;

            if (loserObject.GetComponent<Hero>() != null && loserNPC != null)
            {
                Debug.Log($"<color=cyan>[FightSequencer] Hiding NPC health bar after stamina-loss defeat</color>");
                loserNPC.HideHealthBar();
            }
        }
        else
        {
            // No proper loser (shouldn't happen), just reset to idle
            if (attackerChar != null) attackerChar.Idle();
            if (defenderChar != null) defenderChar.Idle();
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Calculate how many rounds to display (subset of total rounds for visual clarity)
    /// </summary>
    private int CalculateRoundsToShow(int totalRounds, bool isMonstrum)
    {
        // Show different amounts based on fight type
        int roundsToShow = 0;

        if (totalRounds == 0)
        {
            return 0;
        }
        
        // Show a third of the rounds, at least 2 and at most 5 (8 for monstrum fights).
        roundsToShow = Mathf.Min(isMonstrum ? 8 : 5, Mathf.Max(2, totalRounds / 3));
        
        Debug.Log($"[FightSequencer.CalculateRoundsToShow] totalRounds: {totalRounds}, isMonstrum: {isMonstrum}, showing: {roundsToShow} visual attacks");
        return roundsToShow;
    }

    /// <summary>
    /// Play a single round using ACTUAL fight data from API
    /// </summary>
    private IEnumerator PlayRoundAttack(
        Character attacker,
        Character defender,
        GameObject defenderObject,
        FightRound round,
        bool isFinalHit,
        Action onDefeatCallback = null)
    {
        // Play attack sound if this is the hero attacking
        if (attacker.GetComponent<Hero>() != null && _audioSource != null && _attackSound != null)
        {
            _audioSource.PlayOneShot(_attackSound);
        }

        // Play attack animation
        if (attacker != null && attacker.animator != null)
        {
            // Damage text and the hurt reaction fire at 60% of the attack, roughly when the blow
            // lands. The rest of the swing plays out further down.
            yield return StartCoroutine(PlayAndWaitUntil(attacker.animator, "Attacking", 0.6f));
        }
        else
        {
            // 0.48 s is 60% of the 0.8 s default duration, so timing matches the animated path.
            yield return new WaitForSeconds(0.48f);
        }

        // Spawn damage text and play defender hurt animation once the attack reaches the 0.6 point

        // Understand the outcome
        bool isDodge = round.outcome == "dodge";
        // A missing damage value counts as 0, which shows no number and no hurt reaction.
        int damageAmount = round.damage ?? 0;
        
        string defenderObjectName = defenderObject != null ? defenderObject.name : "DESTROYED";
        Debug.Log($"<color=cyan>[FightSequencer.PlayRoundAttack] Outcome: {round.outcome}, Damage: {damageAmount}, DamageTextSpawner exists: {DamageTextSpawner.Instance != null}, DefenderObject: {defenderObjectName}</color>");
        
        // Play defender hurt/dying animation (but NOT if death is coming - death will handle its own animation)
        if (!isFinalHit && !isDodge && damageAmount > 0 && defender != null && defender.animator != null)
        {
            // Passing normalizedTime 0 restarts Dying even when it is already playing, so
            // back-to-back hits each replay the reaction.
            defender.animator.Play("Dying", 0, 0f);
            
            Hero defenderHero = defender.GetComponent<Hero>();
            // Only a hurt hero gets the voice sound and camera shake. NPCs get the enemy hit clip.
            if (defenderHero != null)
            {
                // Play oof sound
                if (AdHocSoundPlayer.Instance != null)
                {
                    AdHocSoundPlayer.Instance.PlayRandomHurtSound();
                }
                
                // Camera shake
                if (CameraShake.Instance != null)
                {
                    CameraShake.Instance.ShakeCamera(0.3f, 1.2f);
                }
            }
            else
            {
                // NPC hit sound
                if (_audioSource != null && _enemyHitSound != null)
                {
                    _audioSource.PlayOneShot(_enemyHitSound);
                }
            }
        }

        // Spawn damage text with ACTUAL damage from the round
        if (DamageTextSpawner.Instance != null && defenderObject != null)
        {
            if (isDodge)
            {
                Debug.Log($"<color=yellow>[FightSequencer] Spawning DODGE text</color>");
                DamageTextSpawner.Instance.SpawnDodgeText(defenderObject);
            }
            else if (damageAmount > 0)
            {
                Debug.Log($"<color=red>[FightSequencer] Spawning damage text: -{damageAmount}</color>");
                DamageTextSpawner.Instance.SpawnDamageText(damageAmount, defenderObject, false);
            }
            else
            {
                Debug.Log($"<color=gray>[FightSequencer] Skipping damage text - outcome: {round.outcome}, damage: {damageAmount}</color>");
            }
        }
        else
        {
            if (DamageTextSpawner.Instance == null)
            {
                Debug.LogError($"<color=red>[FightSequencer] DamageTextSpawner.Instance is NULL! Cannot show damage numbers.</color>");
            }
            if (defenderObject == null)
            {
                Debug.LogWarning($"<color=orange>[FightSequencer] defenderObject is NULL (destroyed mid-fight), skipping damage text</color>");
            }
        }

        // If this is the final hit, play death animation instead of finishing attack
        if (isFinalHit)
        {
            // Check if defender still exists and is not destroyed
            if (defender == null || defenderObject == null)
            {
                Debug.LogWarning("[FightSequencer] Defender was destroyed before death animation could play");
                onDefeatCallback?.Invoke();
                yield break;
            }
            
            // Check if this is a player death - play death sound
            Hero defenderHero = defender.GetComponent<Hero>();
            if (defenderHero != null)
            {
                // Play oof sound for player death
                if (AdHocSoundPlayer.Instance != null)
                {
                    AdHocSoundPlayer.Instance.PlayRandomHurtSound();
                }
            }
            else
            {
                // NPC hit sound for NPC death
                if (_audioSource != null && _enemyHitSound != null)
                {
                    _audioSource.PlayOneShot(_enemyHitSound);
                }
            }
            
            // Play the death sequence, which invokes the defeat callback
            yield return StartCoroutine(PlayDeathSequence(defender, defenderObject, onDefeatCallback));

            // Attacker should return to IDLE after winning this round
            Debug.Log($"<color=magenta>[FightSequencer] Death sequence complete, setting winner to Idle</color>");
            if (attacker != null)
            {
                attacker.Idle();
            }
            
            // Explicitly hide NPC health bar after player death
            if (defenderHero != null && attacker != null)
            {
                NPCdynamic attackerNPC = attacker.GetComponent<NPCdynamic>();
                if (attackerNPC != null)
                {
                    Debug.Log($"<color=cyan>[FightSequencer] Scheduling NPC health bar hide after player death</color>");
                    attackerNPC.HideHealthBar();
                }
            }
            // Skips the swing follow-through and the idle reset below, which would override the
            // death pose.
            yield break; // Exit early, don't complete normally
        }

        // Wait for the attack animation to finish
        if (attacker != null && attacker.animator != null)
        {
            // Resumes from the current point in the attack, because Play on the state already
            // playing does not restart it, and waits for one full pass.
            yield return StartCoroutine(PlayAndWaitUntil(attacker.animator, "Attacking", 1.0f));
        }
        else
        {
            // 0.32 s completes the 0.8 s default together with the 0.48 s before the hit.
            yield return new WaitForSeconds(0.32f);
        }

        // Return to idle
        if (defender != null && !isDodge && damageAmount > 0)
        {
            defender.Idle();
        }
        if (attacker != null)
        {
            attacker.Idle();
        }
    }

    /// <summary>
    /// Simple fight animation when no round data is available
    /// </summary>
    private IEnumerator PlaySimpleFight(
        Character attackerChar,
        Character defenderChar,
        GameObject attacker,
        GameObject defender,
        FightResponse response,
        Action onComplete)
    {
        // This fallback does not use server damage. Each blow shows a fixed 10, and only the
        // winner string decides who falls.
        string winner = response.fightOutcome.winner;

        // Attacker attacks
        yield return StartCoroutine(PlayRoundAttack(
            attackerChar, 
            defenderChar, 
            defender, 
            new FightRound { outcome = "hit", damage = 10 },
            winner == "attacker" || winner == "you",
            (winner == "attacker" || winner == "you") ? onComplete : null
        ));
        
        yield return new WaitForSeconds(0.2f);

        // Counter-attack, unless the defender already fell to the first blow
        if (winner != "attacker" && winner != "you")
        {
            yield return StartCoroutine(PlayRoundAttack(
                defenderChar,
                attackerChar,
                attacker,
                new FightRound { outcome = "hit", damage = 10 },
                winner == "defender",
                winner == "defender" ? onComplete : null
            ));
        }

        // Winner returns to idle (loser stays in hurt animation)
        if (winner == "attacker" || winner == "you")
        {
            attackerChar.Idle();
        }
        else if (winner == "defender")
        {
            defenderChar.Idle();
        }
        else
        {
            // No loser fell, so no death sequence reported the end
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Play hurt/dying animation reaction
    /// </summary>
    private IEnumerator PlayHurtReaction(Character defender)
    {
        if (defender == null)
            yield break;

        // Play hurt sound
        if (AdHocSoundPlayer.Instance != null && defender.GetComponent<Hero>() != null)
        {
            AdHocSoundPlayer.Instance.PlayRandomHurtSound();
        }

        // Replay the Dying animation three times
        for (int i = 0; i < 3; i++)
        {
            if (defender == null || defender.animator == null)
                yield break;
                
            defender.animator.Play("Dying", 0, 0f);
            yield return new WaitForSeconds(0.25f);
        }
        
        // Camera shake for player hit
        if (CameraShake.Instance != null && defender.GetComponent<Hero>() != null)
        {
            CameraShake.Instance.ShakeCamera(0.5f, 1.5f);
        }
        
        // Return to idle
        if (defender != null)
        {
            defender.Idle();
        }
    }

    /// <summary>
    /// Play final death animation
    /// </summary>
    private IEnumerator PlayDeathSequence(Character character, GameObject gameObject, Action onDefeatCallback = null)
    {
        // Disable collider
        Collider2D col = gameObject.GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = false;
        }

        // Play dying animation
        if (character != null && character.animator != null)
        {
            character.animator.Play("Dying", 0, 0f);
        }
        
        // Wait for death animation to complete
        yield return new WaitForSeconds(0.6f);

        // Notify the caller before the character is hidden
        onDefeatCallback?.Invoke();

        // Wait a bit before removal
        yield return new WaitForSeconds(0.2f);

        // Hide the character (only for NPCs, not for player)
        if (gameObject.GetComponent<Hero>() == null)
        {
            // For NPCs, just hide the sprite
            if (character != null)
            {
                SpriteRenderer spriteRenderer = character.spriteRenderer;
                if (spriteRenderer != null)
                {
                    spriteRenderer.enabled = false;
                }
            }
        }
        // The player stays in its dead state
    }

    /// <summary>
    /// Play victory scream sound effect
    /// </summary>
    public void PlayVictoryScream()
    {
        if (_audioSource != null && _victoryScreamSound != null)
        {
            _audioSource.PlayOneShot(_victoryScreamSound);
        }
    }
}
