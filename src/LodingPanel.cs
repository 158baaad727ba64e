/*
 * Reference-counted loading overlay. Each StartProcess call activates the panel and increments the
 * count, and only the first call starts the dot animation. EndProcess decrements the count and
 * hides the panel once it drops to zero or below. The animation keeps the dots hidden for the
 * first 0.5 s, then cycles three images every 0.15 s.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LodingPanel : PrefabSingleton<LodingPanel>
{
	int processCount = 0;

	RectTransform imageBg;
	Image loding1Image;
	Image loding2Image;
	Image loding3Image;

	Coroutine animationCoroutine;

	private void Awake()
	{
		imageBg = (RectTransform)transform.FindChild("ImageBg");
		loding1Image = imageBg.FindChild("Image1").GetComponent<Image>();
		loding2Image = imageBg.FindChild("Image2").GetComponent<Image>();
		loding3Image = imageBg.FindChild("Image3").GetComponent<Image>();
	}

	private void OnEnable()
	{
	}

	public void StartProcess()
	{
		gameObject.SetActive(true);
		processCount++;
		if(processCount == 1)
		{
			// Hides the dots so nothing shows until the coroutine's initial delay ends.
			imageBg.gameObject.SetActive(false);
			// Deactivating the GameObject stops this coroutine, so each new first StartProcess
			// begins the animation again from its delay.
			StartCoroutine(StartAnimation());
		}
	}

	public void EndProcess()
	{
		processCount--;
		if(processCount <= 0)
		{
			EndImmediately();
		}
	}

	public void EndImmediately()
	{
		// Resetting the count to 0 stops unmatched EndProcess calls from leaving it negative,
		// which would make the next StartProcess skip the animation.
		processCount = 0;
		gameObject.SetActive(false);
	}

	IEnumerator StartAnimation()
	{
		int count = 0;
		yield return new WaitForSeconds(0.5f);
		imageBg.gameObject.SetActive(true);
		WaitForSeconds frameDelay = new WaitForSeconds(0.15f);
		while (true)
		{
			// Exactly one image is visible per frame: count 0 shows Image1, 1 shows Image2, 2
			// shows Image3, and 3 shows Image1 again.
			loding1Image.enabled = count % 3 == 0;
			loding2Image.enabled = count % 3 == 1;
			loding3Image.enabled = count % 3 == 2;
			count++;
			yield return frameDelay;
		}
	}
}
