using UnityEngine;

/// <summary>
/// UI on the tower canvas pinned to a world object. The canvas behaves like an overlay, so the
/// target's screen point is the UI's position. A destroyed target leaves the UI where it was.
/// </summary>
public abstract class FollowTransformUI : MonoBehaviour
{
	public Transform targetTransform;

	void LateUpdate()
	{
		if (targetTransform == null)
			return;

		Vector3 screenPoint = Camera.main.WorldToScreenPoint(targetTransform.position);
		transform.position = new Vector3(screenPoint.x, screenPoint.y, 0f);
	}
}
