/*
 * Creates an overlay placed in a target panel's sibling slot and forwards touches on it to a
 * callback. Hide destroys the overlay.
 */
using UnityEngine;
public class Dim : MonoBehaviour {
    private System.Action touchedDimAction = () => {};

    public static Dim Show(Transform targetPanel, System.Action touchedDimAction) {
        GameObject dimPrefab = Resources.Load<GameObject>("Prefabs/UI/Dim");
        GameObject dimObject = GameObject.Instantiate(dimPrefab);
        Dim dim = dimObject.GetComponent<Dim>();
        dim.touchedDimAction = touchedDimAction;

        dim.transform.SetParent(null);
        // targetPanel must have a parent, because the parent's children are scanned to find the
        // panel's index.
        for (int i = 0; i < targetPanel.parent.childCount; i++) {
            if (targetPanel == targetPanel.parent.GetChild(i)) {
                dim.transform.SetParent(targetPanel.parent, false);
                // Inserting at the panel's index moves the panel one slot later, so the panel
                // draws over the dim.
                dim.transform.SetSiblingIndex(i);
                break;
            }
        }

        dim.gameObject.SetActive(true);
        return dim;
    }

    public void Hide() {
        Destroy(gameObject);
    }

    public void TouchedDimButton() {
        touchedDimAction();
    }
}
