/*
 * Shows a rewarded video and tells the caller through an Action<bool> whether the reward was
 * earned. Play tries the Unity Ads "rewardedVideo" placement first, then an AdColony V4VC zone,
 * and otherwise reports false at once. On the AdColony path, game time is frozen and the callback
 * waits in completed until OnV4VCResult restores time and invokes it. Awake picks IDs by
 * GameManager's paid flag, so GameManager.Instance must exist first.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;


public class VideoAdsMediation : Singleton<VideoAdsMediation> {

	string AdColonyAppId;
	string AdColonyZoneId;

	string VungleAndroidId;
	string VungleIosId;

    Action<bool> completed;
    
    void Awake()
    {
        if (GameManager.Instance.buildInfo.isPaid)
        {
            AdColonyAppId = "ADCOLONY_APP_ID_PAID";
            AdColonyZoneId = "ADCOLONY_ZONE_ID_PAID";
            VungleAndroidId = "VUNGLE_ANDROID_ID";
            VungleIosId = "VUNGLE_IOS_ID";
        }
        else
        {
            AdColonyAppId = "ADCOLONY_APP_ID_FREE";
            AdColonyZoneId = "ADCOLONY_ZONE_ID_FREE";
            VungleAndroidId = "VUNGLE_ANDROID_ID";
            VungleIosId = "VUNGLE_IOS_ID";
        }


        this.InitAdColony();

       
    }

	bool isReadyVungle = false;


    void InitAdColony()
    {
        AdColony.OnVideoFinished = OnVideoFinished;
        AdColony.OnV4VCResult = OnV4VCResult;

		AdColony.Configure("version:1.0,store:google", AdColonyAppId, new string[]{AdColonyZoneId});
    }
		
    void OnVideoFinished(bool ad_was_shown)
    {
        Debug.Log("On Video Finished");
    }

    void OnV4VCResult(bool success, string name, int amount)
    {
		// Undoes the freeze set in Play before reporting.
		Time.timeScale = 1.0f;
        if (success)
        {
            Debug.Log("V4VC SUCCESS: name = " + name + ", amount = " + amount);
        }
        else
        {
            Debug.LogWarning("V4VC FAILED!");
        }
		// The callback is cleared after use so a repeated result cannot pay out twice.
		this.completed(success);
		this.completed = null;
    }
		
	public void Play(Action<bool> completed) {
		
		this.completed = completed;
		if (Advertisement.IsReady ("rewardedVideo")) {
			Debug.Log ("Play Unity Ad");
			var options = new ShowOptions();
			options.resultCallback = delegate (ShowResult showResult)
			{
				// 동영상 시청이 성공되면
				// Only a finished view pays out; a skipped or failed view calls back false.
				completed(showResult == ShowResult.Finished);
				this.completed = null;
			};
			Advertisement.Show("rewardedVideo", options);

		} else if (AdColony.IsV4VCAvailable(AdColonyZoneId)) {
			Debug.Log ("Play AdColony Ad");
			// Time stops while the AdColony video plays; OnV4VCResult sets it back to 1.
			Time.timeScale = 0.0f;
			AdColony.ShowV4VC(false, AdColonyZoneId);
		} else {
			// With no ad ready, the caller learns of failure synchronously.
			completed (false);
		}

	}


	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus == true) {
			return;
		}


	}
}
