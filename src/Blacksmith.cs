using System.Collections;
using UnityEngine;

/// <summary>
/// Daily routine: hammering at work from 7 to 12, with rests at home, then a stroll until
/// HomeHideHour, then hidden at home.
/// </summary>
public class Blacksmith : ScheduledNPC
{
    protected override int HomeHideHour => 22; // consider away from home until 10pm

    // Morning Work Timings
    [Header("Work Timings (game-minutes)")]
    [SerializeField, Range(1, 15)] private int _hammerMinMin = 3;   // 3–7 min per hammer burst
    [SerializeField, Range(1, 15)] private int _hammerMinMax = 7;
    [SerializeField, Range(1, 10)] private int _breakMinutes = 2;

    [SerializeField, Range(5, 20)] private int _homeRestMin = 10;   // 10–15 min rest at home
    [SerializeField, Range(5, 20)] private int _homeRestMax = 15;

    /* Evening Stroll */
    [Header("Evening Stroll Waypoints")]
    [Tooltip("Town positions visited during the evening stroll (5pm – 10 pm).")]
    [SerializeField] private Vector2Int[] _strollWaypoints;

    protected override IEnumerator DayRoutine()
    {
        yield return StartCoroutine(MorningWorkRoutine());
        yield return StartCoroutine(EveningStrollRoutine());
    }

    IEnumerator MorningWorkRoutine()
    {
        yield return StartCoroutine(WaitUntilTime(7, 0));
        enableRenderer(true);

        // work until 12 o'clock
        while (_dayNight.GetHours() < 12)
        {
            // go to work
            WalkTo(_workPlacePosition);
            yield return StartCoroutine(WaitUntilArrived());
            SetFacing(_workFacing);

            // Hammer for a while
            int hammerBouts = UnityEngine.Random.Range(5, 8);
            for (int i = 0; i < hammerBouts; i++)
            {
                animator.CrossFade("Working", 0f, 0);
                yield return StartCoroutine(WaitForSecondsWithPause(UnityEngine.Random.Range(_hammerMinMin, _hammerMinMax + 1)));

                RandomIdle();
                yield return StartCoroutine(WaitForSecondsWithPause(_breakMinutes));
            }

            // Go home
            WalkTo(_hutPosition);
            yield return StartCoroutine(WaitUntilArrived());

            // randomly rest at home and be out of sight for 10-15min
            SnapToHome();
            enableRenderer(false);
            var restTime = UnityEngine.Random.Range(_homeRestMin, _homeRestMax + 1);
            yield return StartCoroutine(WaitForSecondsWithPause(restTime));

            // render myself again if 12pm still not achieved
            if (_dayNight.GetHours() < 12) { enableRenderer(true); }
        }
    }

    IEnumerator EveningStrollRoutine()
    {
        enableRenderer(true);

        // With no waypoints set, the Blacksmith idles in place until the hide hour and still walks
        // home.
        if (_strollWaypoints == null || _strollWaypoints.Length == 0)
        {
            // No waypoints configured – just idle.
            RandomIdle();
            while (_dayNight.GetHours() < HomeHideHour)
            {
                while (_isPaused) yield return null;
                yield return null;
            }
        }
        else
        {
            while (_dayNight.GetHours() < HomeHideHour)
            {
                // Pick a random waypoint
                Vector2Int dest = _strollWaypoints[UnityEngine.Random.Range(0, _strollWaypoints.Length)];
                WalkTo(dest);
                yield return StartCoroutine(WaitUntilArrived());
                RandomIdle();
                yield return StartCoroutine(WaitForSecondsWithPause(UnityEngine.Random.Range(1, 4))); // linger for a while
            }
        }

        // Head home at 10pm
        WalkTo(_hutPosition);
        yield return StartCoroutine(WaitUntilArrived());
        SnapToHome();
        enableRenderer(false);
    }

    // Pick "Idle" or "Idle2" at random while keeping state = idle
    private void RandomIdle()
    {
        ChangeState("idle");
        string pick = UnityEngine.Random.value < 0.5f ? "Idle" : "Idle2";
        animator.CrossFade(pick, 0f, 0);
    }
}
