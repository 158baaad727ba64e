/*
 * Shows one tutorial once per tutorialTag. Awake deactivates the object when the tag is empty or
 * PlayerPrefs already stores it as 1, so Start never runs. Otherwise Start waits for the optional
 * conditions, then passes lines to TutorialManager. The completion callback stores the tag as 1
 * and deactivates this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialScenario : MonoBehaviour {

    public GameObject conditionIfDisabledObject;
    public GameObject conditionIfEnabledObject;
    public string conditionIfCompletedTag = string.Empty;
    public string tutorialTag = string.Empty;
    public List<TutorialManager.Line> lines;

	public bool firstGameOnly = true;

    void Awake()
    {
        if(this.tutorialTag.Length == 0)
        {
            this.gameObject.SetActive(false);
            return;
        }

        if( PlayerPrefs.GetInt(this.tutorialTag, 0) == 1)
        {
            this.gameObject.SetActive(false);
        }
    }

    void Start()
    {
        this.StartCoroutine(CheckCondition());
    }

    IEnumerator CheckCondition()
    {
        // Unset conditions count as met, so with none set the tutorial starts at once; otherwise
        // all set conditions must hold together at one of the checks made every 0.3 s.
        if (this.conditionIfCompletedTag.Length > 0 || this.conditionIfDisabledObject != null || this.conditionIfEnabledObject != null)
        {
            while(true)
            {
                yield return new WaitForSeconds(0.3f);

                if ( (this.conditionIfCompletedTag.Length == 0 || PlayerPrefs.GetInt(this.conditionIfCompletedTag, 0) == 1)
                &&  (this.conditionIfDisabledObject == null || (this.conditionIfDisabledObject.activeSelf) == false)
                &&  (this.conditionIfEnabledObject == null || this.conditionIfEnabledObject.activeSelf))
                {
                    break;
                }
            }
        }

        TutorialManager.Instance.SetLines(this.lines, this.firstGameOnly, () =>
        {

            PlayerPrefs.SetInt(this.tutorialTag, 1);

            this.gameObject.SetActive(false);
        });

    }

}
