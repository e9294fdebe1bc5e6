using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base for grid-walking characters: moves one tile step at a time along a path, reports steps over
/// websockets and runs a string state machine.
/// </summary>
public class Character : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 3f;
    private const bool ENABLE_PATHFINDING_DEBUG = false; // Set to true to enable pathfinding visualization logs
    
    protected GameObject walkingSounds;
    protected GameObject characterVisual;
    public Animator animator;
    public SpriteRenderer spriteRenderer;
    protected PathFinder pathFinder; // Shared pathfinder instance to avoid multiple instantiations
    protected string _webSocketSteps;
    protected WebSocketsMapMovement _webSockets;
    protected Vector3 targetPosition;
    protected List<Vector3> pathVectorList;
    Vector2 movementValue; // the final value used to change position each step - differs from currentStep when diagonal or corner-piercing
    Vector2 heroPositionChange; // the distance traveled during each FixedUpdate
    protected List<Vector2> pathSteps; // steps to take to complete pathfinding
    protected Vector2 currentStep = Vector2.zero; // Initialize to zero as default value
    protected int currentPathStep; // index of current step
    protected Vector2 stepHeroPositionChange = Vector2.zero; // the distance traveled per each current step
    protected bool currentStepIsDiagonal = false; // always move the same speed, so if diagonal move a bit slower
    protected Vector2? pendingDestination; // Store a click that occurs while the character is walking
    protected Vector3 _cachedPosition; // Cached position to avoid multiple transform.position accesses

    protected string _currentState = "idle"; // idle, walking, fighting, camping, dying, dead
    protected GameObject _currentlyFoughtNPC; // the NPC model the character is fighting
    protected string _facing = "right"; // facing (left, right, up, down)
    protected bool isDynamicallyGenerated = false; // set to false to use FindComponent logic

    // track any action changes
    protected string _mostRecentAction;

    // will be overriden in extended classes
    protected void Start()
    {
        _cachedPosition = transform.position; // Cache initial position
        // Dynamically generated characters skip this lookup, so animator and spriteRenderer must
        // already be set on them.
        if (isDynamicallyGenerated == true) return;

        animator = characterVisual.GetComponent<Animator>();
        spriteRenderer = characterVisual.GetComponent<SpriteRenderer>();
        spriteRenderer.spriteSortPoint = SpriteSortPoint.Pivot;
        characterVisual.transform.localPosition = new Vector2(0, -0.1f); // raise a little bit off the ground, sunder off feet
    }

    // will be overriden in extended classes (npc will have a valid uniqueId)
    public virtual int GetId()
    {
        return 0;
    }

    // set path and immediately start walking
    protected void setPath(PathFinder pathFinder, int x, int y, bool fromStanding = true)
    {
        if (pathFinder == null)
        {
            Debug.LogError("PathFinder is null!");
            return;
        }

        // if moving, defer the move until this step finishes
        if (currentStep != Vector2.zero && fromStanding)
        {
            pendingDestination = new Vector2(x, y);
            return;
        }

        pendingDestination = null; // clear any stale request

        // Use the cached position instead of accessing transform.position repeatedly
        int startX = (int)System.Math.Round(_cachedPosition.x);
        int startY = (int)System.Math.Round(_cachedPosition.y);

        List<PathNode> path = pathFinder.FindPath(startX, startY, x, y);
        
        // A path of one node means start and target are the same tile, treated like a failure.
        if (path == null || path.Count <= 1)
        {
            PlayPathfindingFailedSound();
            if (!fromStanding) { endStroll(); }
            return;
        }

        pathSteps = new List<Vector2>();
        _webSocketSteps = "";

        for (int i = 0; i < path.Count - 1; i++)
        {
            var startNode = path[i];
            var endNode = path[i + 1];
            Vector2 direction = new Vector2(endNode.x - startNode.x, endNode.y - startNode.y);

            pathSteps.Add(direction);

            // add to websockets steps as well
            if (_webSocketSteps != "") { _webSocketSteps += ";"; }
            // Each step is encoded as dx + 200*dy, e.g. (1,-1) becomes -199 and (0,1) becomes 200;
            // steps are joined with ";".
            _webSocketSteps += (direction.x + (200 * direction.y)).ToString();
        }

        initiateMovement(fromStanding);
    }

    public void SetPathTo(PathFinder pathFinder, int targetX, int targetY)
    {
        setPath(pathFinder, targetX, targetY);
    }

    // initiate hero movement
    protected void initiateMovement(bool fromStanding = true)
    {
        currentPathStep = 0;
        // Precondition: pathSteps is non-empty, which setPath guarantees by rejecting paths
        // shorter than two nodes.
        currentStep = pathSteps[currentPathStep];
        
        if (fromStanding)
        {
            stepHeroPositionChange = Vector2.zero;
            sendWebsocketsPathRequest();
            setCurrentStepDiagonal();
            startWalking();

            return;
        }

        // continue from previous stroll
        stepHeroPositionChange = Vector2.zero;
        sendWebsocketsPathRequest();
        setCurrentStepDiagonal();
        ChangeState("walking");
    }

    protected void startWalking()
    {
        ChangeState("walking");
    }

    // set if the current step is diagonal so the hero can slow down to the same relative speed
    protected void setCurrentStepDiagonal()
    {
        currentStepIsDiagonal = false;
        if (System.Math.Abs(currentStep.x) == 1f && System.Math.Abs(currentStep.y) == 1f)
        {
            currentStepIsDiagonal = true;
        }
    }

    protected void FixedUpdate()
    {
        // Update position cache at the beginning of each frame
        _cachedPosition = transform.position;

        if (currentStep == Vector2.zero)
        {
            return;
        }

        movementValue = currentStep;
        if (currentStepIsDiagonal == true)
        {
            // 0.71 is about 1/√2, so diagonal steps cover ground at about the same speed as
            // straight ones.
            movementValue = new Vector2((float)(0.71 * currentStep.x), (float)(0.71 * currentStep.y));
        }

        // Keeps moving while any non-zero axis has not yet covered the full step length.
        if ((System.Math.Abs(currentStep.x) == 0 || System.Math.Abs(currentStep.x) > System.Math.Abs(stepHeroPositionChange.x))
            && (System.Math.Abs(currentStep.y) == 0 || System.Math.Abs(currentStep.y) > System.Math.Abs(stepHeroPositionChange.y)))
        {
            heroPositionChange = movementValue * moveSpeed * Time.fixedDeltaTime;
            transform.position += new Vector3(heroPositionChange.x, heroPositionChange.y, 0f);
            stepHeroPositionChange += heroPositionChange;
        }
        else
        {
            // Rounding to whole tiles removes drift from the per-frame float increments.
            transform.position = new Vector2((float)System.Math.Round(transform.position.x), (float)System.Math.Round(transform.position.y));

            if (persistPlayerPosition() == false)
            {
                Debug.LogWarning("Cannot persist position (no stamina/health or WebSocket disconnected) - stopping movement");
                endStroll();
                return;
            }

            // Any steps still unsent are sent once a tile is reached; the buffer is cleared after
            // each send.
            sendWebsocketsPathRequest();

            currentPathStep++;
            if (currentPathStep >= pathSteps.Count)
            {
                endStroll();
            }
            else
            {
                // if a new click arrived while we were mid‑step, re‑path now
                if (pendingDestination.HasValue)
                {
                    Vector2 dest = pendingDestination.Value;
                    // Cleared before re-pathing so the new path is not deferred again.
                    pendingDestination = null; // clear flag before recursive call
                    pathSteps.Clear();
                    currentStep = Vector2.zero; // stop animation until new path is ready
                    ProcessPendingMovement((int)dest.x, (int)dest.y);
                    return; // don't process any more
                }
                else
                {
                    currentStep = pathSteps[currentPathStep];
                    stepHeroPositionChange = Vector2.zero;
                    setCurrentStepDiagonal();
                }
                
            }

            // Runs after each finished tile, even when the path has just ended.
            checkForLocationFound();
        }

        // set the correct facing so the right animation can be used
        if (currentStep.x < 0)
        {
            SetFacing("left");
        }
        else if (currentStep.x > 0)
        {
            SetFacing("right");
        }
    }

    // send a websockets request to decrement the character path from the previous move
    void sendWebsocketsPathRequest()
    {
        if (isDynamicallyGenerated == false && _webSocketSteps != "" && _webSockets != null)
        {
            _webSockets.registerNewPath(_webSocketSteps);
            _webSocketSteps = "";
        }
    }

    protected virtual void stopStroll() { ChangeState("idle"); }

    // when position persistence fails due to low stamina/health, override in child classes to persist position,
    // and set fail logic, returns true if successful
    protected virtual bool persistPlayerPosition()
    {
        return true;
    }

    protected virtual bool checkForLocationFound()
    {
        return false;
    }

    // virtual method to be overridden in subclasses
    protected virtual void PlayPathfindingFailedSound()
    {
        // Default implementation does nothing
        // Subclasses can override to play sounds
    }

    protected virtual void walkingSoundStart()
    {

    }

    protected virtual void walkingSoundStop()
    {

    }

    // end the stroll and return to standing
    protected void endStroll()
    {
        currentStep = Vector2.zero;
        // When a move is queued, the idle state is skipped so the character walks straight on
        // without a visible stop.
        bool delayedAction = (pendingDestination != null);

        // only change to idle state if no delayed action is pending
        if (!delayedAction) { stopStroll(); } // change to idle state

        // if a delayed action is pending, process it
        if (delayedAction == true)
        {
            Vector2 dest = pendingDestination.Value;
            pendingDestination = null; // clear flag before recursive call
            ProcessPendingMovement((int)dest.x, (int)dest.y);
        }
    }

    // virtual method for handling delayed movement, overridden in Hero.cs
    protected virtual void ProcessPendingMovement(int x, int y)
    {
        // default implementation does nothing, character shouldn't move on transition
    }

    // set the facing randomly
    protected string setRandomFacing(string facing)
    {
        // Random.Range with ints excludes the upper bound, so the result is 0 or 1; the argument
        // is unused.
        var random = Random.Range(0, 2);
        if (random == 0)
        {
            return "right";
        }
        else
        {
            return "left";
        }
    }

    protected void enableRenderer(bool enable)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = enable;
        }
    }

    public void Fight(string NPCOrientation)
    {
        SetFacing(NPCOrientation);
        animator.CrossFade("Attacking", 0, 0);
    }

    public void Idle()
    {
        _mostRecentAction = "idle";
        _currentState = "idle";
        enableRenderer(true);
        if (animator != null)
        {
            animator.CrossFade("Idle", 0, 0);
        }
    }

    public void Walk()
    {
        animator.CrossFade("Walking", 0, 0);
    }

    public void Die()
    {
        animator.CrossFade("Dying", 0, 0);
        StartCoroutine(dying());
    }

    // default dying logic for NPCs
    protected virtual IEnumerator dying()
    {
        yield return new WaitForSeconds(1);
        ChangeState("dead");
    }

    /// <summary>
    /// Returns false and leaves the state unchanged on a disallowed transition; pre-fight needs
    /// idle or walking, fighting needs pre-fight, dying needs fighting.
    /// </summary>
    public bool ChangeState(string newState)
    {
        var oldState = _currentState;
        switch (newState)
        {
            case "pre-fight":
                if (_currentState != "idle" && _currentState != "walking")
                {
                    return StateChangeProblem(newState);
                }
                _currentState = "pre-fight";
                animator.CrossFade("Walking", 0, 0);
                break;
            case "fighting":
                if (_currentState != "pre-fight")
                {
                    return StateChangeProblem(newState);
                }
                _currentState = "fighting";
                animator.CrossFade("Attacking", 0, 0);
                break;
            case "idle":
                Idle();
                break;
            case "walking":
                // Re-entering walking does not restart the walking animation.
                if (_currentState != "walking")
                {
                    _currentState = "walking";
                    animator.CrossFade("Walking", 0, 0);
                }
                break;
            case "camping":
                if (_currentState == "pre-fight" || _currentState == "fighting")
                {
                    return StateChangeProblem(newState);
                }
                _currentState = "camping";
                break;
            case "dying":
                if (_currentState != "fighting")
                {
                    return StateChangeProblem(newState);
                }
                _currentState = "dying";
                animator.CrossFade("Dying", 0, 0);
                break;
            case "dead":
                _currentState = "dead";
                // Normalized time 1 jumps straight to the last frame of the dying clip.
                animator.Play("Dying", 0, 1f);
                break;
            default:
                Debug.LogError("Unknown state: " + newState);
                return false;
        };

        // Walking sounds start on any walking request and stop on any change away from walking.
        if (oldState == "walking" && _currentState != "walking") { walkingSoundStop(); }
        if (_currentState == "walking") { walkingSoundStart(); }

        return true;
    }

    public string GetState()
    {
        return _currentState;
    }

    public bool AbleToFight()
    {
        // Idle, walking and pre-fight are the only fight-ready states.
        if (GetState() == "dead" || GetState() == "dying" || GetState() == "camping" || GetState() == "fighting")
        {
            return false;
        }
        return true;
    }

    private bool StateChangeProblem(string newState)
    {
        Debug.Log("Cannot change to " + newState + " from " + _currentState);
        return false;
    }

    // sets the facing to the opposite of the target
    public void SetFacingOpposite(string facing)
    {
        if (facing == "left")
        {
            SetFacing("right");
        }
        else
        {
            SetFacing("left");
        }
    }

    public virtual void SetFacing(string facing)
    {
        _facing = facing;
        // Any value other than "left" faces right, including "up" and "down".
        if (facing == "left")
        {
            spriteRenderer.flipX = true;
        }
        // dirty default (right), will render incorrectly if asset is facing left;
        // ensure default asset faces right so this works...
        else
        {
            spriteRenderer.flipX = false;
        }
    }

    // get "left" or "right"
    public string GetFacing()
    {
        return _facing;
    }
}
