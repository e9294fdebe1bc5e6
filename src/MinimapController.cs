using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Singleton that pans a pre-loaded map texture under a fixed UI frame by moving the RawImage
/// uvRect to follow the player, and places location, hero and quest markers in the frame's local UI
/// space.
/// </summary>
public class MinimapController : MonoBehaviour {
	[SerializeField] private RawImage minimapImage;
	[SerializeField] private Transform player;
	[SerializeField] private Transform minimap;
	[SerializeField] private GameObject heroMarkerPrefab;
	[SerializeField] private GameObject markerPrefab;
	[SerializeField] private GameObject tooltipPrefab;
	[SerializeField] private Transform locationMarkers;

	[Header("Quest Markers")]
	[SerializeField] private Sprite questArrowSprite; // Assign this in the Inspector!

	public static MinimapController Instance { get; private set; }

	private float viewportSizeX;
	private float viewportSizeY;
	private float minimapWidth;
	private float minimapHeight;
	public float minimapSize = 65f;
	private float scaleFactor;
	private Rect uvRect;

	private MinimapGenerator minimapGenerator;
	private Vector2 minimapCaptureSize;
	private Vector2 minimapCameraPosition;

	private Transform specialLocationsWrapper;
	private Transform[] specialLocations;
	private List<GameObject> markers;
	private GameObject heroMarker;
	private MinimapTooltipManager tooltipManager;

	private GameObject questMarker;
	private Image questMarkerImage;
	private Sprite questMarkerSprite;
	private Vector3? currentQuestTargetPosition = null;

	// Mining location check
	private bool _heroIsInMiningLocation = false;

	// Underground world check
	private bool _isUnderground = false;

	// Minimap disabled check
	private bool _isMinimapDisabled = false;

	/// <summary>
	/// A second controller destroys its own GameObject, so Instance always points to the first one
	/// that woke.
	/// </summary>
	private void Awake() {
		// Singleton pattern
		if (Instance != null && Instance != this) {
			Debug.LogWarning("[MinimapController] Duplicate instance detected, destroying this one");
			Destroy(gameObject);
			return;
		}
		Instance = this;
	}

	/// <summary>
	/// Each disabled case returns before markers or the texture are set up, and Update checks the
	/// same flags, so fields like markers and heroMarker stay null while disabled.
	/// </summary>
	private void Start() {
		// Check if the hero is in an underground world - if so, disable minimap
		if (WorldProps.Instance.IsHeroWorldUnderground()) {
			_isUnderground = true;
			Debug.Log("[MinimapController] World is underground - minimap disabled");
			HideMinimapUI();
			return;
		}

		// Check if minimap is disabled for this world
		if (WorldProps.Instance.IsMinimapDisabled()) {
			_isMinimapDisabled = true;
			Debug.Log("[MinimapController] Minimap disabled for this world");
			HideMinimapUI();
			return;
		}

		// Check if hero is in mining location - if so, disable minimap
		if (WorldProps.Instance.heroIsInMiningLocation()) {
			_heroIsInMiningLocation = true;
			Debug.Log("[MinimapController] Hero in mining location - minimap disabled");
			HideMinimapUI();
			return;
		}
		
		// Dimensions must be read before LoadMinimap, because scaleFactor and the marker layout
		// divide by minimapWidth and minimapHeight.
		minimapGenerator = GetComponent<MinimapGenerator>();
		getMinimapDimentions();
		specialLocations = findSpecialLocationsToAddMarkerFor();
		markers = new List<GameObject>();
		tooltipManager = FindObjectOfType<MinimapTooltipManager>();

		if (tooltipManager == null) {
			Debug.LogError("TooltipManager not found in the scene!");
		}

		LoadMinimap();
	}

	/// <summary>
	/// Does nothing if the generator has no texture yet; in that case no markers are created, and
	/// Update leaves the missing hero marker alone.
	/// </summary>
	private void LoadMinimap() {
		if (minimapGenerator != null) {
			Texture2D tilemapImage = minimapGenerator.GetCapturedTexture();
			if (tilemapImage != null) {
				minimapImage.texture = tilemapImage;
				minimapCaptureSize = minimapGenerator.GetMinimapCaptureSize();
				minimapCameraPosition = minimapGenerator.GetMinimapCameraPosition();
				uvRect = minimapImage.uvRect;

				scaleFactor = minimapWidth / minimapSize;
				calculateUVRect();
				CreateMinimapMarkers();
			} else {
				Debug.LogError("[MinimapController] Failed to get minimap texture from generator!");
			}
		}
	}

	/// <summary>
	/// Uses lossyScale so the sizes are in the units the marker localPositions are scaled into.
	/// </summary>
	private void getMinimapDimentions() {
		RectTransform minimapRect = minimap.GetComponent<RectTransform>();
		minimapWidth = minimapRect.rect.width * minimapRect.lossyScale.x;
		minimapHeight = minimapRect.rect.height * minimapRect.lossyScale.y;
	}

	/// <summary>
	/// Needs an object tagged "LocationsWrapper"; without it GameObject.FindWithTag returns null
	/// and .transform throws. Only direct children are checked.
	/// </summary>
	private Transform[] findSpecialLocationsToAddMarkerFor() {
		specialLocationsWrapper = GameObject.FindWithTag("LocationsWrapper").transform;
		List<Transform> markableLocations = new List<Transform>();
		
		for (int i = 0; i < specialLocationsWrapper.childCount; i++) {
			Transform location = specialLocationsWrapper.GetChild(i);
			LocationPlaceholder placeholder = location.GetComponent<LocationPlaceholder>();
			MonoBehaviour[] components = location.GetComponents<MonoBehaviour>();
			// A child is markable only if it has at least one MonoBehaviour and none of them is a
			// LocationPlaceholder.
			bool hasRealComponents = components.Length > 0 && placeholder == null;
			
			if (hasRealComponents) {
				markableLocations.Add(location);
			}
		}
		return markableLocations.ToArray();
	}

	private void Update() {
		// Don't update if hero is in mining location, underground, or minimap disabled
		if (_heroIsInMiningLocation || _isUnderground || _isMinimapDisabled) {
			return;
		}
		
		calculateUVRect();
		updateMinimapLocationsMarkers();
		updateMinimapHeroMarker();
		updateQuestMarker();
	}

	private void calculateUVRect() {
		Vector3 playerPosition = player.position;
		
		// Maps a world position to 0..1 across the captured image: the capture is centred on
		// minimapCameraPosition, so adding half the capture size shifts its left/bottom edge to 0.
		// Example: capture width 200, camera x 50, player x 100 gives (100-50+100)/200 = 0.75.
		float playerNormalizedPositionX = (playerPosition.x - minimapCameraPosition.x + (minimapCaptureSize.x / 2)) / minimapCaptureSize.x;
		float playerNormalizedPositionY = (playerPosition.y - minimapCameraPosition.y + (minimapCaptureSize.y / 2)) / minimapCaptureSize.y;

		// The viewport covers minimapSize world units of the capture, so 65 units of a 200-unit
		// capture is a UV width of 0.325. Requires a non-zero capture size, which stays zero until
		// the generator has loaded a map.
		viewportSizeX = minimapSize / minimapCaptureSize.x;
		viewportSizeY = minimapSize / minimapCaptureSize.y;

		// Clamping keeps the window inside the texture near any edge, so the player is no longer
		// centred there.
		uvRect.x = Mathf.Clamp(playerNormalizedPositionX - (viewportSizeX / 2), 0f, 1f - viewportSizeX);
		uvRect.y = Mathf.Clamp(playerNormalizedPositionY - (viewportSizeY / 2), 0f, 1f - viewportSizeY);
		uvRect.width = viewportSizeX;
		uvRect.height = viewportSizeY;

		minimapImage.uvRect = uvRect;
	}

	/// <summary>
	/// Markers are added in the same order as specialLocations, and updateMinimapLocationsMarkers
	/// depends on markers[i] belonging to specialLocations[i].
	/// </summary>
	private void CreateMinimapMarkers() {
		heroMarker = Instantiate(heroMarkerPrefab, locationMarkers);
		heroMarker.name = "Hero Marker";

		foreach (Transform location in specialLocations) {
			GameObject marker = Instantiate(markerPrefab, locationMarkers);
			marker.name = location.name + " Marker";
			markers.Add(marker);
			GameObject tooltip = Instantiate(tooltipPrefab, marker.transform);
			tooltip.name = location.name + " Marker Tooltip";

			// The tooltip under each marker stays hidden and only serves as a template;
			// MinimapTooltipManager shows a clone in its overlay container.
			tooltip.SetActive(false);
			TMP_Text textComponent = tooltip.GetComponentInChildren<TMP_Text>(true);
			textComponent.text = location.name;
			attachEventTriggersToShowHideTooltip(marker);
		}
		CreateQuestMarker();
	}

	private void attachEventTriggersToShowHideTooltip(GameObject marker) {
		if (tooltipManager == null) {
			return;
		}

		EventTrigger eventTrigger = marker.GetComponent<EventTrigger>();
		if (eventTrigger == null) {
			eventTrigger = marker.AddComponent<EventTrigger>();
		}

		// Assumes the tooltip is the marker's first child, which holds when the marker prefab
		// itself has no children before it.
		GameObject tooltip = marker.transform.GetChild(0).gameObject;
		EventTrigger.Entry pointerEnterEntry = new EventTrigger.Entry() {
			eventID = EventTriggerType.PointerEnter
		};
			
		pointerEnterEntry.callback.AddListener(data => {
			tooltipManager.ShowTooltip(tooltip);
		});
		eventTrigger.triggers.Add(pointerEnterEntry);
			
		EventTrigger.Entry pointerExitEntry = new EventTrigger.Entry() {
			eventID = EventTriggerType.PointerExit
		};
		
		pointerExitEntry.callback.AddListener(data => {
			tooltipManager.HideTooltip(tooltip);
		});
		eventTrigger.triggers.Add(pointerExitEntry);
	}

	private void updateMinimapLocationsMarkers() {
		for (int i = 0; i < markers.Count; i++) {
			// A destroyed location compares equal to null in Unity, so its marker keeps its last
			// position and visibility.
			if (specialLocations[i] == null) {
				continue;
			}

			float locationNormalizedPositionX = (specialLocations[i].position.x - minimapCameraPosition.x + (minimapCaptureSize.x / 2)) / minimapCaptureSize.x;
			float locationNormalizedPositionY = (specialLocations[i].position.y - minimapCameraPosition.y + (minimapCaptureSize.y / 2)) / minimapCaptureSize.y;

			// Calculate the center of the UV rectangle
			Vector2 uvRectCenter = new Vector2(uvRect.x + uvRect.width / 2, uvRect.y + uvRect.height / 2);

			// Calculate the radius of the circular boundary within the UV rectangle
			float radius = Mathf.Min(uvRect.width, uvRect.height) / 2;

			// Check if the marker's position is within the circular boundary
			if (Vector2.Distance(new Vector2(locationNormalizedPositionX, locationNormalizedPositionY), uvRectCenter) <= radius * 0.93f) {
				markers[i].SetActive(true);
			} else {
				markers[i].SetActive(false);
			}

			// Continue with the marker positioning logic
			float deltaX = locationNormalizedPositionX - (uvRect.x + uvRect.width / 2);
			float deltaY = locationNormalizedPositionY - (uvRect.y + uvRect.height / 2);
			// Converts the UV offset from the view centre into UI units. Example: an offset of 0.1
			// on a 0.325-wide view in a 130-unit frame gives 40.
			float uiScaleX = deltaX / uvRect.width * minimapWidth;
			float uiScaleY = deltaY / uvRect.height * minimapHeight;
			// The extra +10 on y is applied to location and quest markers but not to the hero
			// marker.
			markers[i].transform.localPosition = new Vector2(uiScaleX, uiScaleY + 10f);
		}
	}

	private void updateMinimapHeroMarker() {
		if (heroMarker == null) {
			return; // No minimap texture was loaded, so no markers were created
		}

		Vector3 playerPosition = player.position;
		
		float heroNormalizedPositionX = (playerPosition.x - minimapCameraPosition.x + (minimapCaptureSize.x / 2)) / minimapCaptureSize.x;
		float heroNormalizedPositionY = (playerPosition.y - minimapCameraPosition.y + (minimapCaptureSize.y / 2)) / minimapCaptureSize.y;

		float deltaX = heroNormalizedPositionX - (uvRect.x + uvRect.width / 2);
		float deltaY = heroNormalizedPositionY - (uvRect.y + uvRect.height / 2);

		float uiScaleX = deltaX / uvRect.width * minimapWidth;
		float uiScaleY = deltaY / uvRect.height * minimapHeight;
		heroMarker.transform.localPosition = new Vector2(uiScaleX, uiScaleY);
	}

	private void CreateQuestMarker() {
		// Check if prefab and sprite are assigned
		if (markerPrefab == null || questArrowSprite == null) {
			Debug.LogWarning("[MinimapController] Quest marker prefab or arrow sprite not assigned - quest markers disabled");
			return;
		}

		// Clone the existing markerPrefab
		questMarker = Instantiate(markerPrefab, locationMarkers);
		questMarker.name = "Quest Marker";
		
		// Get the Image component from the cloned prefab
		questMarkerImage = questMarker.GetComponentInChildren<Image>();
		
		if (questMarkerImage != null) {
			// Store the original sprite for circular markers
			questMarkerSprite = questMarkerImage.sprite;
			// Set to green color (will change to white when arrow appears)
			questMarkerImage.color = Color.green;
		} else {
			Debug.LogWarning("[MinimapController] Could not get Image component from markerPrefab - quest markers disabled");
			Destroy(questMarker);
			return;
		}
		
		// Start hidden
		questMarker.SetActive(false);
		
		// Move to front to ensure it renders on top of location markers
		questMarker.transform.SetAsLastSibling();
		
		Debug.Log("[MinimapController] Quest marker created (green)");
	}

	private void updateQuestMarker() {
		if (questMarker == null || questMarkerImage == null) {
			return; // Quest markers not initialized (e.g., prefab not assigned)
		}

		if (currentQuestTargetPosition == null) {
			questMarker.SetActive(false);
			return;
		}

		// Convert target position to UV space
		Vector3 targetPos = (Vector3)currentQuestTargetPosition;
		float targetNormalizedPositionX = (targetPos.x - minimapCameraPosition.x + (minimapCaptureSize.x / 2)) / minimapCaptureSize.x;
		float targetNormalizedPositionY = (targetPos.y - minimapCameraPosition.y + (minimapCaptureSize.y / 2)) / minimapCaptureSize.y;

		// Check if target is within visible viewport
		Vector2 uvRectCenter = new Vector2(uvRect.x + uvRect.width / 2, uvRect.y + uvRect.height / 2);
		float radius = Mathf.Min(uvRect.width, uvRect.height) / 2;
		// Outside 0.88 of the radius the marker turns into an edge arrow, drawn at 0.85 so that it
		// sits inside the cutoff.
		bool isInView = Vector2.Distance(new Vector2(targetNormalizedPositionX, targetNormalizedPositionY), uvRectCenter) <= radius * 0.88f;

		questMarker.SetActive(true);
		// Always move to front to render above location markers
		questMarker.transform.SetAsLastSibling();
		
		if (isInView) {
			// Target is visible - show circular marker at exact position with green color
			questMarkerImage.sprite = questMarkerSprite;
			questMarkerImage.color = Color.green;
			
			// Position at exact target location
			float deltaX = targetNormalizedPositionX - (uvRect.x + uvRect.width / 2);
			float deltaY = targetNormalizedPositionY - (uvRect.y + uvRect.height / 2);
			float uiScaleX = deltaX / uvRect.width * minimapWidth;
			float uiScaleY = deltaY / uvRect.height * minimapHeight;
			questMarker.transform.localPosition = new Vector2(uiScaleX, uiScaleY + 10f);
			questMarker.transform.rotation = Quaternion.identity;
		} else {
			// Target is outside view - show directional arrow with white color
			questMarkerImage.sprite = questArrowSprite;
			questMarkerImage.color = Color.white;
			
			// Calculate direction from center to target in UV space
			Vector2 center = uvRectCenter;
			Vector2 targetUV = new Vector2(targetNormalizedPositionX, targetNormalizedPositionY);
			// If the target is exactly at the centre this is a zero vector; that cannot happen
			// here, because such a target is inside the view.
			Vector2 directionUV = (targetUV - center).normalized;
			
			// Place arrow at edge of visible circle (slightly inside for visibility)
			Vector2 edgeUV = center + directionUV * (radius * 0.85f);
			
			// Convert to local position
			float deltaX = edgeUV.x - (uvRect.x + uvRect.width / 2);
			float deltaY = edgeUV.y - (uvRect.y + uvRect.height / 2);
			float uiScaleX = deltaX / uvRect.width * minimapWidth;
			float uiScaleY = deltaY / uvRect.height * minimapHeight;
			Vector2 edgePosition = new Vector2(uiScaleX, uiScaleY);
			
			// Pull arrow slightly inward from the edge
			Vector2 offsetDirection = edgePosition.normalized;
			// Moves the arrow 7 UI units further towards the centre. If edgePosition is zero,
			// normalized returns zero and no offset is applied.
			Vector2 finalPosition = edgePosition - offsetDirection * 7f;
			
			questMarker.transform.localPosition = new Vector2(finalPosition.x, finalPosition.y + 10f);
			
			// Rotate to point towards target
			float angle = Mathf.Atan2(directionUV.y, directionUV.x) * Mathf.Rad2Deg;
			// The -90 degrees assumes the arrow sprite points up at zero rotation.
			questMarker.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
		}
	}

	public void SetQuestTarget(Vector3 worldPosition) {
		currentQuestTargetPosition = worldPosition;
		Debug.Log($"[MinimapController] Quest target set to: {worldPosition}");
	}

	public void ClearQuestTarget() {
		currentQuestTargetPosition = null;
		if (questMarker != null) {
			questMarker.SetActive(false);
		}
		Debug.Log($"[MinimapController] Quest target cleared");
	}

	/// <summary>
	/// Called when the world changes. Each flag is asked again for the new world.
	/// </summary>
	public void Initialize() {
		// Re-initialize all minimap components when world changes
		Debug.Log($"[MinimapController.Initialize] ===== REINITIALIZING MINIMAP =====");
		Debug.Log($"[MinimapController.Initialize] Current HeroStats World ID: {HeroStats.Instance.GetCurrentWorldId()}");

		// Check if the hero is in an underground world - if so, disable minimap
		if (WorldProps.Instance.IsHeroWorldUnderground()) {
			_isUnderground = true;
			Debug.Log("[MinimapController.Initialize] World is underground - minimap disabled");
			HideMinimapUI();
			return;
		}
		
		_isUnderground = false;
		// Shows the UI before the next check, so a disabled world briefly enables it and then
		// hides it again.
		ShowMinimapUI();

		// Check if minimap is disabled for this world
		if (WorldProps.Instance.IsMinimapDisabled()) {
			_isMinimapDisabled = true;
			Debug.Log("[MinimapController.Initialize] Minimap disabled for this world");
			HideMinimapUI();
			return;
		}

		_isMinimapDisabled = false;
		ShowMinimapUI();

		// Check if hero is in mining location - if so, disable minimap
		_heroIsInMiningLocation = WorldProps.Instance.heroIsInMiningLocation();
		if (_heroIsInMiningLocation) {
			Debug.Log("[MinimapController.Initialize] Hero in mining location - minimap disabled");
			HideMinimapUI();
			return;
		}

		// Clear existing markers
		if (markers != null) {
			foreach (GameObject marker in markers) {
				if (marker != null) {
					// Destroy is deferred to the end of the frame, so the old objects exist until
					// then while new ones are created.
					Destroy(marker);
				}
			}
			markers.Clear();
		} else {
			markers = new List<GameObject>();
		}

		// Clear existing hero marker
		if (heroMarker != null) {
			Destroy(heroMarker);
			heroMarker = null;
		}

		// Clear existing quest marker
		if (questMarker != null) {
			Destroy(questMarker);
			questMarker = null;
			questMarkerImage = null;
		}

		// Reset quest target
		currentQuestTargetPosition = null;

		// Re-initialize minimap generator
		minimapGenerator = GetComponent<MinimapGenerator>();
		if (minimapGenerator != null) {
			minimapGenerator.Initialize();
		}

		getMinimapDimentions();
		specialLocations = findSpecialLocationsToAddMarkerFor();
		tooltipManager = FindObjectOfType<MinimapTooltipManager>();

		if (tooltipManager == null) {
			Debug.LogError("TooltipManager not found in the scene!");
		}

		LoadMinimap();
	}

	private void HideMinimapUI() {
		// Hide the minimap container GameObject
		if (minimap != null) {
			minimap.gameObject.SetActive(false);
		}
		
		// Disable minimap from UIManager (handles login flow)
		UIManager uiManager = UIManager.Instance;
		if (uiManager != null) {
			uiManager.DisableMinimap();
		}
	}

	private void ShowMinimapUI() {
		// Show the minimap container GameObject
		if (minimap != null) {
			minimap.gameObject.SetActive(true);
		}
		
		// Enable minimap from UIManager
		UIManager uiManager = UIManager.Instance;
		if (uiManager != null) {
			uiManager.EnableMinimap();
		}
	}
}
