/*
 * Runs the daily attendance reward. Awake gives each day slot its number and diamond reward. On
 * enable the panel marks the days already attended. If the stored attendance date is earlier than
 * today, it asks the server to record attendance while the loading panel is shown. On success the
 * day's reward is granted when the player confirms the message box.
 */
using UnityEngine;
using System.Collections.Generic;
using Datas;

public class AttendancePanel : MonoBehaviour
{
    public List<Day> days;

    void Awake()
    {
        // Index i is day i + 1: index 4 (day 5) pays 300, index 9 (day 10) pays 500, every other
        // day pays 10.
        for (int i = 0; i < days.Count; i++)
        {
            if (i == 4)
                days[i].Init(i + 1, 300);
            else if (i == 9)
                days[i].Init(i + 1, 500);
            else
                days[i].Init(i + 1, 10);
        }
    }

    void UpdateCheck()
    {
        for (int i = 0; i < days.Count; i++)
        {
            // The attendance count is the number of days already claimed; a count of 3 checks
            // indices 0 to 2.
            if (i < SceneSingleton<DataManager>.Instance.player.attendanceCount)
            {
                days[i].Check(true);
            }
            else
            {
                days[i].Check(false);
            }
        }
    }

    void OnEnable()
    {
        // Once every slot has been claimed, the count wraps to 0 so the cycle restarts from day 1.
        if (SceneSingleton<DataManager>.Instance.player.attendanceCount >= days.Count)
        {
            SceneSingleton<DataManager>.Instance.player.attendanceCount = 0;
        }

        UpdateCheck();

        string date = SceneSingleton<DataManager>.Instance.player.attendanceDate;
        System.DateTime today = System.DateTime.Now;
        // Fixed-width yyyyMMdd digit strings compare in date order, so no request is sent when the
        // stored date is today or later.
        if (date.CompareTo(today.ToString("yyyyMMdd")) < 0)
        {
            PrefabSingleton<LodingPanel>.Instance.StartProcess();

            OsHttpManager osHttpManager = Singleton<OsHttpManager>.Instance;
            string url = GameManager.GetServerUrl() + "get_attendance.json";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("accountId", Singleton<AccountManager>.Instance.account.id);
            osHttpManager.Request(url, parameters, delegate(NetworkData networkData)
            {
                if (networkData.errorCode == (int)NetworkData.ErrorCode.Success)
                {
                    // The reward is read before the increment: a count of 0 pays days[0], and the
                    // message then reports day 1.
                    int rewardDiamond = days[SceneSingleton<DataManager>.Instance.player.attendanceCount].diamond;
                    SceneSingleton<DataManager>.Instance.player.attendanceCount++;
                    SceneSingleton<DataManager>.Instance.player.attendanceDate = (string)networkData.items["attendanceDate"];
                    UpdateCheck();
                    // Diamonds are added only in the message box callback, after the player
                    // confirms.
                    OsMsgBox.Show((SceneSingleton<DataManager>.Instance.player.attendanceCount) + "일차 보상이 지급되었습니다", string.Empty, (bool isOk) => { SceneSingleton<DataManager>.Instance.player.AddTreasure(rewardDiamond, Datas.Player.Treasure.Diamond); }, "확인", null);
                }
                else if (networkData.errorCode == (int)NetworkData.ErrorCode.UserDataNotFoundFailed)
                {
                    OsMsgBox.Show("유저 데이터를 찾을 수 없습니다.", "알림", null, "확인", null);
                }
                else if (networkData.errorCode == (int)NetworkData.ErrorCode.DailyRewardDuplicateFailed)
                {
                    OsMsgBox.Show("이미 오늘의 보상이 지급되었습니다.", "알림", null, "확인", null);
                }
                else
                {
                    OsMsgBox.Show("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요.", "알림", null, "확인", null);
                }
                
                // EndProcess runs after every branch, matching the StartProcess call made before
                // the request.
                PrefabSingleton<LodingPanel>.Instance.EndProcess();
            }, false, OsHttpManager.CachePolicy.None);
        }
    }
}
