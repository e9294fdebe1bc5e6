using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Picks a random animal activity every 3 to 5 seconds from the clips in the first child's animator
/// controller.
/// </summary>
public class AnimalBehaviour : MonoBehaviour
{
    private string _lastAction = "";
    
    private NPCdynamic _NPC;
    bool _isMoving = false;
    float _activityTimer;

    private AnimationClip[] _animationClipsArray;
    int _animationClipsCount;

    void Start()
    {
        _NPC = GetComponent<NPCdynamic>();

        var animator =  transform.GetChild(0).GetComponent<Animator>();
        var runtimeAnimatorController = animator.runtimeAnimatorController;
        _animationClipsArray = runtimeAnimatorController.animationClips;
        _animationClipsCount = _animationClipsArray.Length;
    }

    // For performance, this is probably terrible...
    void Update()
    {



        _activityTimer -= Time.deltaTime;

        if (_activityTimer > 0) { return; }

        // there will be 3-5s of either stroll or idle
        _activityTimer = UnityEngine.Random.Range(3, 5);

        // 10% to be asleep for somewhere between 5s and 1'10s
        if (UnityEngine.Random.Range(0, 10) == 0 && _lastAction != "Sleeping")
        {
            _activityTimer = UnityEngine.Random.Range(5, 70);
            _NPC.Action("Sleeping");
            _lastAction = "Sleeping";
            return;
        }

        // set random animation (either Walk or Idle) but don't repeat (like, walking > walking) unless specific
        var index = UnityEngine.Random.Range(0, _animationClipsCount);
        int tries = 0;
        // Up to 20 picks: Sleeping is never chosen here, and only Walking may repeat. After 20
        // misses the last pick is used anyway, Sleeping included.
        while (tries < 20)
        {
            var clip = _animationClipsArray[index];
            var clipName = clip.name;

            if (clipName == "Sleeping")
            {
                index = UnityEngine.Random.Range(0, _animationClipsCount);
                tries++;
                continue;
            }

            // if animation is Walking, it's always allowed (allows to stroll more often)
            if (clipName == "Walking" || clipName != _lastAction)
            {
                break;
            }

            index = UnityEngine.Random.Range(0, _animationClipsCount);
            tries++;
        }
        
        var animationName = _animationClipsArray[index].name;


        if (animationName == "Walking")
        {
            _NPC.SetRandomPath();
            _lastAction = "Walking";
            return;
        }

        _NPC.Action(animationName);
        _lastAction = animationName;
    }
}
