/*
 * Runs a tutorial overlay one step at a time from a list of Line steps handed in by SetLines.
 * SetLines activates the object and sets currentLine to -1, so the next Update calls
 * CompletedAction, which either starts the StartLine coroutine for the next line or hides the
 * panels and completes the scenario. Script lines type their text through StartSpeak, and
 * scriptCompleted, shared with OnClickMessageBox, lets a tap either finish the typing or advance.
 * Arrow lines frame a target with four blocks; Update advances or ends the steps on input and
 * keeps the overlay aligned to the target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class TutorialManager : SceneSingleton<TutorialManager>, IPressedBackKey {

    /// <summary>
    /// One tutorial step: a Script line shows a speaker portrait and types its script, and an Arrow
    /// line frames targetTransfrom and points the arrow in arrowDirection.
    /// </summary>
    [Serializable]
    public class Line
    {
        public enum ArrayDirection
        {
            Top,
            Bottom,
            Left,
            Right
        }
        public enum Speaker
        {
            Boy,
            Girl
        }

        public enum Type
        {
            Script,
            Arrow
        }

        public Type type;
        public float startDelay;
        public Speaker speaker;
        public Sprite speakerSprite;
        [TextArea(3, 10)]
        public string script;
        public float scriptDelaySeconds;
        public Transform targetTransfrom;
        public ArrayDirection arrowDirection;
    };

    public Image arrowDirection;

    public GameObject messageBoxPanel;

    public GameObject boy;
    public GameObject girl;

    public RectTransform arrorBlockLeft;
    public RectTransform arrorBlockRight;
    public RectTransform arrorBlockBottom;
    public RectTransform arrorBlockTop;

    public GameObject arrowPanel;
    public GameObject arrowParent;
    public bool isTutorialMode
    {
        get; private set;
    }

    List<Line> lines;

    /// <summary>
    /// Index of the line being shown; -1 tells Update to start the first line.
    /// </summary>
    int currentLine = 0;

    #region Life Cycle
    void Awake() {
		PrepareInstance ();
		// Starting inactive keeps Update from running until SetLines activates the object.
		this.gameObject.SetActive (false);
	}
	#endregion

	/// <summary>
	/// No-op default that SetLines replaces with the caller's callback.
	/// </summary>
	Action scenarioCompletedAction = () => {
		
	};
    public bool isFirstPlay = true;
    public void SetLines(List<Line> lines, bool firstGameOnly, Action completedAction)
    {
        this.scenarioCompletedAction = completedAction;

		// A skipped tutorial still runs completedAction, so the caller's completion bookkeeping
		// happens even when nothing is shown.
		if (firstGameOnly && isFirstPlay == false)
		{
			this.CompleteScenario ();
			return;
		}
        this.gameObject.SetActive(true);
        this.lines = lines;
        this.currentLine = -1;
    }

    RectTransform targetRectTransform = null;
    bool scriptCompleted = false;
    
    IEnumerator StartSpeak(Text targetText, string script, float charSeconds) {

        // A charSeconds of 0 means 0.05 s per character. Step i shows the first i characters, so
        // "Hi" shows "", then "H", then "Hi" after the loop. A tap sets scriptCompleted, which
        // stops the typing after the current wait.
        if (charSeconds == 0.0f)
        {
            charSeconds = 0.05f;
        }

		targetText.text = string.Empty;
		this.scriptCompleted = false;

		WaitForSeconds wait = new WaitForSeconds (charSeconds);
		for (int i = 0; i < script.Length; i++) {
			targetText.text = script.Substring (0, i);
			yield return wait;
			if (this.scriptCompleted) {
				break;
			}
		}
		targetText.text = script;
		// Leaving this true makes the next OnClickMessageBox advance instead of finishing the
		// typing.
		this.scriptCompleted = true;
	}

    void ResizeTargetRect(RectTransform targetRectTransform)
    {
        if (targetRectTransform != null)
        {
            // Places the four blocks at the target rect's edges, relative to its pivot: a 200x100
            // rect with a centred pivot puts them at x -100 and 100 and y -50 and 50, with the
            // arrow at the rect centre.
            this.arrowPanel.transform.position = targetRectTransform.position;
            this.arrorBlockLeft.anchoredPosition = new Vector2(targetRectTransform.rect.xMin, 0.0f);
            this.arrorBlockRight.anchoredPosition = new Vector2(targetRectTransform.rect.xMax, 0.0f);
            this.arrorBlockBottom.anchoredPosition = new Vector2(0.0f, targetRectTransform.rect.yMin);
            this.arrorBlockTop.anchoredPosition = new Vector2(0.0f, targetRectTransform.rect.yMax);
            ((RectTransform)this.arrowParent.transform).anchoredPosition = targetRectTransform.rect.center;
        }
    }

    IEnumerator StartLine(Line line) {

        if (line.startDelay > 0)
        {
            this.messageBoxPanel.SetActive(false);
            this.arrowPanel.SetActive(false);
            yield return new WaitForSeconds(line.startDelay);
        }

        // Waits one frame even when there is no delay.
        yield return null;
        if (line.type == Line.Type.Script)
        {

            var script = line.script;
            this.messageBoxPanel.SetActive(true);
            this.arrowPanel.SetActive(false);

            this.boy.SetActive(line.speaker == Line.Speaker.Boy);
            this.girl.SetActive(line.speaker == Line.Speaker.Girl);

            Text targetText;
            if (line.speaker == Line.Speaker.Boy)
            {
                // Each speaker panel needs a child named after the enum value, "Boy" or "Girl",
                // holding the portrait Image.
                this.boy.transform.Find(Line.Speaker.Boy.ToString()).GetComponent<Image>().sprite = line.speakerSprite;
                targetText = this.boy.GetComponentInChildren<Text>();
            }
            else
            {
                this.girl.transform.Find(Line.Speaker.Girl.ToString()).GetComponent<Image>().sprite = line.speakerSprite;
                targetText = this.girl.GetComponentInChildren<Text>();
            }

            this.StartCoroutine(this.StartSpeak(targetText, script, line.scriptDelaySeconds));
        }

        if (line.type == Line.Type.Arrow)
        {
            
            
            this.messageBoxPanel.SetActive(false);
            this.arrowPanel.SetActive(true);

            // This is kept for Update, which re-aligns the blocks each frame; a target with no
            // RectTransform gets a fixed 100x100 box around its position and is not tracked.
            this.targetRectTransform = line.targetTransfrom.GetComponent<RectTransform>();
            if (this.targetRectTransform != null)
            {
                this.ResizeTargetRect(this.targetRectTransform);
            }
            else {
                this.arrowPanel.transform.position = line.targetTransfrom.position;

                var targetSize = new Vector2(100.0f, 100.0f);
                this.arrorBlockLeft.anchoredPosition = new Vector2(-targetSize.x / 2.0f, 0.0f);
                this.arrorBlockRight.anchoredPosition = new Vector2(targetSize.x / 2.0f, 0.0f);
                this.arrorBlockBottom.anchoredPosition = new Vector2(0.0f, -targetSize.y / 2.0f);
                this.arrorBlockTop.anchoredPosition = new Vector2(0.0f, targetSize.y / 2.0f);
            }

            // Z rotation of the arrow: Right 0, Top 90, Left 180 and Bottom 270 degrees.
            if (line.arrowDirection == Line.ArrayDirection.Right)
            {
                this.arrowParent.transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
            }
            else if (line.arrowDirection == Line.ArrayDirection.Top)
            {
                this.arrowParent.transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
            }
            else if (line.arrowDirection == Line.ArrayDirection.Left)
            {
                this.arrowParent.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
            }
            else if (line.arrowDirection == Line.ArrayDirection.Bottom)
            {
                this.arrowParent.transform.eulerAngles = new Vector3(0.0f, 0.0f, 270.0f);
            }

        };

    }

    public void OnClickMessageBox() {
		if (this.scriptCompleted) {
			this.CompletedAction ();
		} else {
			this.scriptCompleted = true;
		}
    }

    void Update()
    {
		if (this.currentLine == -1) {
			this.CompletedAction ();
			return;
		}

		if (Input.GetMouseButtonDown (0)) {
			if (this.arrowPanel.activeSelf) {
				// Any mouse press while the EventSystem has a selected object advances an arrow
				// step, not only a press on the target.
				GameObject clickedTargetObject = EventSystem.current.currentSelectedGameObject;
				if (clickedTargetObject != null) {
					this.CompletedAction ();
				}

			}
		}

        if (this.lines != null && this.currentLine < this.lines.Count && this.arrowPanel.activeSelf && this.targetRectTransform != null)
        {
            // Deactivating the target ends the whole scenario, not just this step; otherwise the
            // overlay follows the target's current position and size.
            if (this.targetRectTransform.gameObject.activeSelf == false)
            {
                this.isTutorialMode = false;
                this.messageBoxPanel.SetActive(false);
                this.arrowPanel.SetActive(false);
                this.CompleteScenario();
            }
            else
            {
                this.ResizeTargetRect(this.targetRectTransform);
            }
        }

    }

    void CompletedAction()
    {
		this.currentLine++;
		// This needs lines to have been set by SetLines.
		if (this.currentLine < this.lines.Count) {
            this.isTutorialMode = true;
            this.StartCoroutine(this.StartLine(this.lines[this.currentLine]));
        } else {
            this.isTutorialMode = false;
            this.messageBoxPanel.SetActive(false);
            this.arrowPanel.SetActive(false);
            this.CompleteScenario();
        }
    }

	void CompleteScenario() {
		// The object is deactivated before the callback runs, so a callback that calls SetLines
		// again can reactivate it.
		this.gameObject.SetActive(false);
		this.scenarioCompletedAction();
	}

    public bool OnPressedBackKey()
    {
        return false;
    }
}
