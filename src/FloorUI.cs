/*
 * Creates a floor's name label on the tower canvas that follows the floor's transform and is sized
 * to the floor height.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;


public class FloorUI : FollowTransformUI
{
    public Text floorText;
    Floor floor;

    public static FloorUI Create (Floor floor, Transform targetTransform, Vector2 size) {
        var go = TowerCanvas.Instance.InstantiateFloorUI ();
        FloorUI floorUI = go.GetComponent<FloorUI> ();
        floorUI.targetTransform = targetTransform;
        floorUI.floor = floor;
        // After activation, the height becomes the floor's world height times worldToCanvas.y (3 ×
        // 100 gives 300) and the width is kept.
        go.SetActive (true);
        ((RectTransform)go.transform).sizeDelta = new Vector2 (((RectTransform)go.transform).sizeDelta.x, size.y * TowerCanvas.Instance.worldToCanvas.y);
        return floorUI;
    }

    public void UpdateGameObject () {
        floorText.text = Floor.GetFloorName (floor.floor);
    }
}
