/*
 * Overlay on the tower canvas that follows a structure's transform and shows its build progress.
 * Create converts the structure's world size to canvas units for the rect size. Each time the
 * overlay is enabled, a coroutine polls every 0.1 seconds and fills a progress image while the
 * structure's remainBuildDelay is nonzero. Once the delay reaches zero it hides the bar and stops.
 * UpdateGameObject mirrors the bar horizontally on odd floors.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Datas;


public class StructureUI : FollowTransformUI
{
    public Structure structure;

    public Transform progessTransform;
    public Image progressImage;
    public Image progressFillImage;

    public Transform top;

    public static StructureUI Create(Structure structure, Transform targetTransform, Vector2 size)
    {
        TowerCanvas canvas = TowerCanvas.Instance;
        GameObject uiObject = canvas.InstantiateStructureUI();
        StructureUI structureUI = uiObject.GetComponent<StructureUI>();
        structureUI.targetTransform = targetTransform;
        structureUI.structure = structure;
        // Fields are set before activation, because activation runs OnEnable, which starts the
        // coroutine that reads structure.
        uiObject.SetActive(true);
        ((RectTransform)uiObject.transform).sizeDelta = new Vector2(size.x * canvas.worldToCanvas.x, size.y * canvas.worldToCanvas.y);

        return structureUI;
    }

    void Awake()
    {
        top = transform.Find("Top");
    }

    public void UpdateGameObject()
    {
        if (structure == null)
            return;
        // Even floors get scale 1 and odd floors get -1. Floor 3 and floor -1 both give a
        // remainder that is not 0, so both are flipped.
        progessTransform.localScale = new Vector3(structure.floor % 2 == 0 ? 1 : -1, 1, 1);
    }

    void OnEnable()
    {
        progessTransform.gameObject.SetActive(false);
        progressImage.sprite = progressFillImage.sprite = null;
        StartCoroutine(StartBuild());
    }

    IEnumerator StartBuild()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // The loop runs only while the delay is nonzero. Once it is zero the coroutine breaks,
            // so a later build needs the object enabled again to show progress.
            if (structure.remainBuildDelay != 0)
            {
                if (progessTransform.gameObject.activeSelf == false)
                {
                    progessTransform.gameObject.SetActive(true);
                    progressImage.sprite = ResourceManager.Instance.GetStructureSprite(structure.structureId, true);
                    progressImage.color = Color.white;
                    // An image stays hidden when no sprite was found for it.
                    progressImage.gameObject.SetActive(progressImage.sprite != null);

                    progressFillImage.sprite = ResourceManager.Instance.GetStructureSprite(structure.structureId, false);
                    progressFillImage.color = Color.white;
                    progressFillImage.gameObject.SetActive(progressFillImage.sprite != null);
                }

                // With a buildDelay of 5 and a remainBuildDelay of 2, the fill is 1 - 0.4 = 0.6.
                progressFillImage.fillAmount = 1 - structure.remainBuildDelay / structure.buildDelay;
            }
            else
            {
                progessTransform.gameObject.SetActive(false);
                progressImage.sprite = progressFillImage.sprite = null;
                break;
            }
        }
    }
    public void TouchedCreatureEvent()
    {
        // Forwards a touch to the structure sprite's click handler, which toggles the structure
        // popup.
        structure.sprite.OnMouseDownEvent(Vector3.zero);
    }
}
