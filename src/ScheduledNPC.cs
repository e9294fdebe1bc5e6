using System.Collections;
using UnityEngine;

/// <summary>
/// Base for a hand-placed NPC that follows a daily schedule on the game clock (one real second is
/// one game minute). Start runs the subclass's DayRoutine once per game day. A quest dialog pauses
/// the schedule: the NPC stops where it is and the schedule's waits stand still until it resumes.
/// </summary>
public abstract class ScheduledNPC : Character
{
    [Header("Schedule Places")]
    [SerializeField] protected Vector2Int _workPlacePosition;
    [SerializeField] protected Vector2Int _hutPosition;
    [Tooltip("Facing while working: left or right.")]
    [SerializeField] protected string _workFacing = "right";

    protected DayNight _dayNight;
    protected bool _isPaused = false;

    /// <summary>
    /// Hour from which the NPC is hidden at home until the next day's routine.
    /// </summary>
    protected abstract int HomeHideHour { get; }

    /// <summary>
    /// One game day of the schedule; it may start at any time of day.
    /// </summary>
    protected abstract IEnumerator DayRoutine();

    // Protected (not private) and "new", so this Start, not Character's, runs on a subclass.
    protected new void Start()
    {
        // The visual is the first child, carrying the Animator and SpriteRenderer.
        characterVisual = transform.GetChild(0).gameObject;
        base.Start();
        StartCoroutine(RunSchedule());
    }

    // Paused NPCs stand still mid-step and carry on walking on resume.
    protected new void FixedUpdate()
    {
        if (_isPaused)
        {
            return;
        }
        base.FixedUpdate();
    }

    private IEnumerator RunSchedule()
    {
        // DayNight sits in the Shared scene, which loads after the world scene.
        while (_dayNight == null)
        {
            _dayNight = FindObjectOfType<DayNight>();
            yield return null;
        }

        while (true)
        {
            int day = _dayNight.GetDays();
            yield return StartCoroutine(DayRoutine());

            // Next routine when the day changes (at midnight).
            while (_dayNight.GetDays() == day)
            {
                yield return null;
            }
        }
    }

    public void PauseSchedule()
    {
        _isPaused = true;
        if (_currentState == "walking")
        {
            animator.CrossFade("Idle", 0, 0);
        }
    }

    public void ResumeSchedule()
    {
        _isPaused = false;
        if (_currentState == "walking")
        {
            animator.CrossFade("Walking", 0, 0);
        }
    }

    /// <summary>
    /// Starts walking to the tile; an unreachable tile or the current one leaves the NPC standing.
    /// </summary>
    protected void WalkTo(Vector2Int target)
    {
        int x = Mathf.RoundToInt(transform.position.x);
        int y = Mathf.RoundToInt(transform.position.y);

        // The search box covers both ends with room for detours; tiles off the world map count as
        // unwalkable.
        const int PADDING = 20;
        PathFinder pathFinder = new PathFinder(
            Mathf.Min(x, target.x) - PADDING, Mathf.Min(y, target.y) - PADDING,
            Mathf.Max(x, target.x) + PADDING, Mathf.Max(y, target.y) + PADDING);

        setPath(pathFinder, target.x, target.y);
    }

    protected IEnumerator WaitUntilArrived()
    {
        while (currentStep != Vector2.zero || _isPaused)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Waits until the clock reads h:m or later today; returns at once if that time has passed,
    /// e.g. (7, 0) at 14:00.
    /// </summary>
    protected IEnumerator WaitUntilTime(int h, int m)
    {
        while (_dayNight.GetHours() * 60 + _dayNight.GetMins() < h * 60 + m || _isPaused)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Waits the given game minutes (real seconds); paused time does not count.
    /// </summary>
    protected IEnumerator WaitForSecondsWithPause(int gameMinutes)
    {
        float remaining = gameMinutes;
        while (remaining > 0)
        {
            if (!_isPaused)
            {
                remaining -= Time.deltaTime;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Puts the NPC exactly on its hut tile, e.g. to hide it inside.
    /// </summary>
    protected void SnapToHome()
    {
        transform.position = new Vector3(_hutPosition.x, _hutPosition.y, 0f);
        _cachedPosition = transform.position;
    }
}
