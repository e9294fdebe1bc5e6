/*
 * Plays a short pickaxe-swing effect over a world position by spawning a temporary UI Image under
 * a canvas and animating it from a coroutine. PlayMiningAnimation checks the sprite, canvas and
 * camera, starts AnimatePickaxe, and returns how long the effect lasts so callers can wait on it.
 * AnimatePickaxe destroys its object when time runs out, while StopAllAnimations ends swings early
 * and removes leftovers by name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MiningPickaxeAnimator : MonoBehaviour {
    [Header("References")]
    [SerializeField] private Canvas worldCanvas;
    [SerializeField] private Sprite pickaxeSprite;
    
    [Header("Animation Settings")]
    [SerializeField] private float animationDuration = 3f;
    [SerializeField] private float verticalMovement = 0.3f;
    [SerializeField] private float rotationAmount = 45f;
    [SerializeField] private int swings = 3;
    
    [SerializeField] private Vector2 pickaxeSize = new Vector2(32, 32);
    [SerializeField] private Vector3 pickaxeOffset = new Vector3(-0.2f, 0.2f, 0f);
    
    private Camera mainCamera;
    
    public static MiningPickaxeAnimator Instance { get; private set; }
    
    /// <summary>
    /// A second copy destroys its own GameObject and returns before caching the camera, so only the
    /// first instance does setup.
    /// </summary>
    void Awake() {
        if (Instance == null) {
            Instance = this;
        } else {
            Destroy(gameObject);
            return;
        }
        
        mainCamera = Camera.main;
        
        if (worldCanvas == null) {
            worldCanvas = GetComponentInChildren<Canvas>();
        }
        
        if (worldCanvas == null) {
            Debug.LogWarning("[MiningPickaxeAnimator] worldCanvas is not assigned and could not be found.");
        }
    }
    
    /// <summary>
    /// Returns animationDuration when a swing was started and 0 when any prerequisite is missing,
    /// so 0 means nothing will be shown.
    /// </summary>
    public float PlayMiningAnimation(Vector3 worldPosition, string heroFacing = "right") {
        if (pickaxeSprite == null) {
            Debug.LogWarning("[MiningPickaxeAnimator] Cannot play animation - pickaxeSprite is null");
            return 0f;
        }
        
        if (worldCanvas == null) {
            Debug.LogWarning("[MiningPickaxeAnimator] Cannot play animation - worldCanvas is null");
            return 0f;
        }
        
        if (mainCamera == null) {
            mainCamera = Camera.main;
            if (mainCamera == null) {
                Debug.LogWarning("[MiningPickaxeAnimator] Cannot play animation - Camera.main is null");
                return 0f;
            }
        }
        
        StartCoroutine(AnimatePickaxe(worldPosition, heroFacing));
        
        return animationDuration;
    }
    
    private IEnumerator AnimatePickaxe(Vector3 worldPosition, string heroFacing) {
        GameObject pickaxeObj = new GameObject("MiningPickaxe", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        
        pickaxeObj.transform.SetParent(worldCanvas.transform, false);
        RectTransform rt = pickaxeObj.GetComponent<RectTransform>();
        rt.sizeDelta = pickaxeSize;
        
        Image pickaxeImage = pickaxeObj.GetComponent<Image>();
        pickaxeImage.sprite = pickaxeSprite;
        pickaxeImage.raycastTarget = false;
        
        bool isFacingLeft = heroFacing == "left";
        if (isFacingLeft) {
            rt.localScale = new Vector3(-1, 1, 1);
        }
        
        Vector3 pickaxePosition = worldPosition + pickaxeOffset;
        
        // The offset world point is converted to screen pixels and written straight into the
        // rect's position.
        Vector2 screenPosition = mainCamera.WorldToScreenPoint(pickaxePosition);
        rt.position = screenPosition;
        
        float elapsed = 0f;
        Vector3 startPos = rt.position;
        
        while (elapsed < animationDuration) {
            elapsed += Time.deltaTime;
            
            // The phase covers `swings` full sine cycles over the duration; with swings 3 and 3
            // seconds, each cycle takes one second.
            float sinValue = Mathf.Sin((elapsed / animationDuration) * swings * Mathf.PI * 2);
            // Abs turns every half-cycle into a lift, so the head rises twice per cycle;
            // verticalMovement 0.3 gives a peak 30 units above startPos.
            float newY = Mathf.Abs(sinValue) * verticalMovement * 100; 
            
            rt.position = startPos + new Vector3(0, newY, 0);
            
            // Tilt runs between plus and minus rotationAmount, negated when facing left to match
            // the mirrored scale.
            float rotationZ = sinValue * rotationAmount * (isFacingLeft ? -1 : 1);
            rt.rotation = Quaternion.Euler(0, 0, rotationZ);
            
            yield return null;
        }
        
        Destroy(pickaxeObj);
    }
    
    public void StopAllAnimations() {
        // Stops every coroutine on this component, then removes pickaxe objects left under the
        // canvas by matching the name given at creation.
        StopAllCoroutines();
        
        foreach (Transform child in worldCanvas.transform) {
            if (child.name == "MiningPickaxe") {
                Destroy(child.gameObject);
            }
        }
    }
}
