/*
 * Switches its Canvas to screen-space camera mode with no camera set. It then measures how far one
 * world unit spans on screen and in canvas reference units.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasUtil : MonoBehaviour {
	public Vector3 worldToScreen;
	public Vector2 worldToCanvas;

	void Start() {
		var canvas = transform.GetComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = null;

		var scaler = GetComponentInParent<CanvasScaler>();
		worldToScreen = Camera.main.WorldToScreenPoint(Vector3.one) - Camera.main.WorldToScreenPoint(Vector3.zero);
		// For example, 100 pixels per world unit with a reference width of 1280 on a 640-pixel
		// screen gives 200 canvas units.
		worldToCanvas = new Vector2(
			worldToScreen.x * scaler.referenceResolution.x / Screen.width,
			worldToScreen.y * scaler.referenceResolution.y / Screen.height
			);
	}
}
