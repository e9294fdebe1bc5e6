using UnityEngine;
using UnityEngine.Tilemaps;

public class MinimapGenerator : MonoBehaviour {
	[SerializeField] private Texture2D paperTexture;

	private Camera _minimapCamera;
	private RenderTexture renderTexture;
	private Texture2D capturedTexture;
	private Vector2 minimapCaptureSize;
	private Vector2 minimapCameraPosition;

	public delegate void MinimapGenerated();
	public static event MinimapGenerated OnMinimapGenerated;

	private void Awake() {
		_minimapCamera = GetComponent<Camera>();
		renderTexture = new RenderTexture(1200, 1200, 24);
		_minimapCamera.targetTexture = renderTexture;
	}

	private void Start() {
		// Check if the hero is in an underground world - if so, skip minimap generation
		if (WorldProps.Instance.IsHeroWorldUnderground()) {
			Debug.Log("[MinimapGenerator] World is underground - skipping minimap generation");
			return;
		}

		// Check if minimap is disabled for this world
		if (WorldProps.Instance.IsMinimapDisabled()) {
			Debug.Log("[MinimapGenerator] Minimap disabled for this world - skipping minimap generation");
			return;
		}

		// Check if hero is in mining location - if so, skip minimap generation
		if (WorldProps.Instance.heroIsInMiningLocation()) {
			Debug.Log("[MinimapGenerator] Hero in mining location - skipping minimap generation");
			return;
		}

		// Load pre-generated minimap from Resources
		LoadPreGeneratedMinimap();
	}

	/// <summary>
	/// The world settings give the camera x and y, and z is the orthographic size (half the
	/// captured height in world units).
	/// </summary>
	private void ConfigureCameraForWorld() {
		ushort worldId = (ushort)HeroStats.Instance.GetCurrentWorldId();
		Vector3 visionConfig = WorldProps.Instance.GetMinimapCameraSettings(worldId);

		// Set the camera position
		Vector3 cameraPosition = _minimapCamera.transform.position;
		cameraPosition.x = visionConfig.x;
		cameraPosition.y = visionConfig.y;
		_minimapCamera.transform.position = cameraPosition;

		// Set the camera orthographic size
		_minimapCamera.orthographicSize = visionConfig.z;
	}

	private void CaptureTilemapImage() {
		// Configure the camera to capture the tilemap
		_minimapCamera.Render();

		//Read pixels from the render texture
		capturedTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
		RenderTexture.active = renderTexture;
		capturedTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
		capturedTexture.Apply();

		// Apply the wrinkled paper texture and sandy color effect
		BlendWithWrinkledPaper(capturedTexture);
		ConvertToSandyColor(capturedTexture);
		RenderTexture.active = null;

		// Calculate the world-space bounds of the minimap
		float captureWidth = _minimapCamera.orthographicSize * _minimapCamera.aspect * 2;
		float captureHeight = _minimapCamera.orthographicSize * 2;
		
		minimapCaptureSize = new Vector2(captureWidth, captureHeight);
		minimapCameraPosition = _minimapCamera.transform.position;
		_minimapCamera.enabled = false; // Stop rendering after capturing
		
		// Unlike LoadPreGeneratedMinimap, this has no null-conditional, so it throws when no one
		// has subscribed.
		OnMinimapGenerated();
	}

	private void ConvertToGreyscale(Texture2D texture) {
		for (int y = 0; y < texture.height; y++) {
			for (int x = 0; x < texture.width; x++) {
				Color pixel = texture.GetPixel(x, y);
				float grayscale = pixel.grayscale;
				Color greyscale = new Color(grayscale, grayscale, grayscale);
				texture.SetPixel(x, y, greyscale);
			}
		}
		texture.Apply();
	}
	
	private void ConvertToSandyColor(Texture2D texture) {
		for (int y = 0; y < texture.height; y++) {
			for (int x = 0; x < texture.width; x++) {
				Color pixel = texture.GetPixel(x, y);
				float grayscale = pixel.grayscale;

				// Base sandy color with tint adjustment
				Color sandyColor = new Color(
					grayscale * 1.2f, // Increase red to intensify the tint
					grayscale * 1.15f, // Increase green slightly
					grayscale * 0.85f // Reduce blue to maintain a warm tint
				);

				// Apply slight contrast enhancement
				sandyColor = AdjustContrast(sandyColor, 1.3f);

				texture.SetPixel(x, y, sandyColor);
			}
		}
		texture.Apply();
	}

	private Color AdjustContrast(Color color, float contrastFactor) {
		// Adds (factor-1)/2 after scaling around 0.5, which also brightens. Example: with factor
		// 1.3, 0.5 becomes 0.65 and 0.8 becomes 1.04, which clamps to 1.
		float midPoint = (contrastFactor - 1f) * 0.5f;
		float r  = Mathf.Clamp01((color.r - 0.5f) * contrastFactor + 0.5f + midPoint);
		float g  = Mathf.Clamp01((color.g - 0.5f) * contrastFactor + 0.5f + midPoint);
		float b  = Mathf.Clamp01((color.b - 0.5f) * contrastFactor + 0.5f + midPoint);
		
		return new Color(r, g, b);
	}

	private void BlendWithWrinkledPaper(Texture2D minimapTexture) {
		// Ensure the paper texture has the same dimensions as the minimap
		if (minimapTexture.width != paperTexture.width || minimapTexture.height != paperTexture.height) {
			// Replaces the serialized reference with a resized copy, so later calls skip the
			// resize.
			paperTexture = ResizeTexture(paperTexture, minimapTexture.width, minimapTexture.height);
		}

		// Blend the paper intensity into the captured minimap
		for (int y = 0; y < minimapTexture.height; y++) {
			for (int x = 0; x < minimapTexture.width; x++) {
				Color minimapPixel = minimapTexture.GetPixel(x, y);
				// Transparent and pure-white pixels become black, so the multiply leaves them
				// black whatever the paper colour.
				if (minimapPixel.a == 0f || minimapPixel == Color.white) { 
					minimapPixel = Color.black;
				}

				Color paperPixel = paperTexture.GetPixel(x, y);
				
				// Multiply the two textures together
				Color blendedPixel = minimapPixel * paperPixel;
				minimapTexture.SetPixel(x, y, blendedPixel);
			}
		}
		minimapTexture.Apply();
	}

	private Texture2D ResizeTexture(Texture2D source, int newWidth, int newHeight)
	{
		// Create a new RenderTexture for resizing
		RenderTexture renderTexture = RenderTexture.GetTemporary(newWidth, newHeight);
		RenderTexture.active = renderTexture;

		// Blit the source texture to the resized render texture
		Graphics.Blit(source, renderTexture);

		// Create a new Texture2D from the resized render texture
		Texture2D resizedTexture = new Texture2D(newWidth, newHeight);
		resizedTexture.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
		resizedTexture.Apply();

		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(renderTexture);

		return resizedTexture;
	}

	public Texture2D GetCapturedTexture() {
		return capturedTexture;
	}

	public Vector2 GetMinimapCaptureSize() {
		return minimapCaptureSize;
	}

	public Vector2 GetMinimapCameraPosition() {
		return minimapCameraPosition;
	}

	public void Initialize() {
		// Re-initialize for new world - adjust camera settings for current world
		// Check if the hero is in an underground world - if so, skip minimap generation
		if (WorldProps.Instance.IsHeroWorldUnderground()) {
			return;
		}

		// Check if minimap is disabled for this world
		if (WorldProps.Instance.IsMinimapDisabled()) {
			return;
		}

		// Check if hero is in mining location - if so, skip minimap generation
		if (WorldProps.Instance.heroIsInMiningLocation()) {
			return;
		}

		// Load pre-generated minimap from Resources
		LoadPreGeneratedMinimap();
	}

	private void LoadPreGeneratedMinimap() {
		// Load pre-generated minimap from Resources/Minimaps/
		// File naming: {WorldName}_Minimap.png
		WorldName world = (WorldName)HeroStats.Instance.GetCurrentWorldId();
		string worldName = world.ToString();
		
		string resourcePath = $"Minimaps/{worldName}_Minimap";

		Texture2D loadedMinimap = Resources.Load<Texture2D>(resourcePath);
		
		if (loadedMinimap != null) {
			// Successfully loaded pre-generated minimap
			capturedTexture = loadedMinimap;
			
			// Configure camera for display (without rendering)
			ConfigureCameraForWorld();
			
			// Set capture size and position for UV calculations
			float captureWidth = _minimapCamera.orthographicSize * _minimapCamera.aspect * 2;
			float captureHeight = _minimapCamera.orthographicSize * 2;
			minimapCaptureSize = new Vector2(captureWidth, captureHeight);
			minimapCameraPosition = _minimapCamera.transform.position;
			_minimapCamera.enabled = false;
			
			// The camera only supplies the bounds; it is disabled, so the loaded texture is used
			// as is with no blend or colour pass.
			OnMinimapGenerated?.Invoke();
		} else {
			Debug.LogError($"[MinimapGenerator] Failed to load texture from Resources/{resourcePath}.png! Check the file exists and is named correctly.");
		}
	}
}
