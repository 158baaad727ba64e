/*
 * Keeps the player's game state and moves it as JSON between memory, ObscuredPrefs storage and the
 * server. Save and SaveWithServer serialize player under a per-account key, and AutoSaveData calls
 * them on a timer. Load chooses between the local copy, the server copy held on the account and a
 * fallback copy, then rebuilds units through InitUnits and InitMonsterBuff. Writing and parsing
 * use the same type-hint name and CustomConverter, so text from ConvertDataToJson reads back
 * through ConvertJsonToData. Listeners on the static PerformLoadEvent run after a successful load
 * and after NewGame.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Datas
{
    public class DataManager : SceneSingleton<DataManager>
    {
        /// <summary>
        /// Prefix of every storage key. Save appends the account id, so account 42 is stored under
        /// "SaveData42", and Load's fallback reads "SaveData0".
        /// </summary>
        public static string SaveKey = "SaveData";

        public Player player = new Player();

        /// <summary>
        /// Starts as an empty lambda so it can be invoked without a null check when nothing has
        /// subscribed. Load and NewGame raise it.
        /// </summary>
        public static Action PerformLoadEvent = () => { };

        private DateTime lastSavedDateTime;

        void Start()
        {
            // The auto-save loop keeps running for the life of this component.
            StartCoroutine(AutoSaveData());
        }

        public void ResetActions()
        {
            // Drops every subscriber by restoring the empty lambda, which keeps the event safe to
            // invoke.
            PerformLoadEvent = () => { };
        }

        public static string ConvertDataToJson(object data)
        {
            JsonWriterSettings settings = new JsonWriterSettings();
            // Must match the reader setting in ConvertJsonToData, so the type hints written here
            // are recognized when parsing.
            settings.TypeHintName = "__type";
            settings.PrettyPrint = true;
            settings.AddTypeConverter(new CustomConverter());

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, settings);

            writer.Write(data);

            string json = sb.ToString();

            return json;
        }

        public static string SaveData(string saveName, object data)
        {
            string saveJson = ConvertDataToJson(data);

            // Save follows this with ObscuredPrefs.Save to write the prefs out.
            ObscuredPrefs.SetString(saveName, saveJson);

            return saveJson;
        }

        public string Save()
        {
            foreach (Unit unit in player.units)
            {
                unit.PrepareSave();
            }

            // Unit.lastCreatedId is static, so it is not written as part of player unless it is
            // copied in here. InitUnits copies it back after a load.
            player.lastCreatedId = Unit.lastCreatedId;

            string saveJson = SaveData(SaveKey + Singleton<AccountManager>.Instance.account.id, player);

            ObscuredPrefs.Save();

            Debug.Log("Save Data Length : " + saveJson.Length + "Id:" + Singleton<AccountManager>.Instance.account.id);

            lastSavedDateTime = DateTime.Now;

            return saveJson;
        }

        /// <summary>
        /// Wakes every 60 seconds and counts minutes from 1, so the first check sees 2. While a
        /// game is in play, a count divisible by 30 saves to the server and otherwise a count
        /// divisible by 5 saves locally. Counts 5, 10, 15, 20 and 25 save locally, 30 saves to the
        /// server, and then the cycle repeats. The counter keeps advancing while not in play, so
        /// skipped saves are not made up.
        /// </summary>
        IEnumerator AutoSaveData()
        {
            long minutes = 1;

            while(true)
            {
                yield return new WaitForSeconds(60);

                minutes++;
                if (Singleton<GameManager>.Instance.isInPlay)
                {
                    // Tested first because every multiple of 30 is also a multiple of 5. With the
                    // branches swapped, the server save could never be reached.
                    if (minutes % 30 == 0)
                    {
                        SaveWithServer(false);
                    }
                    else if (minutes % 5 == 0)
                    {
                        Save();
                    }
                }
            }
        }

        public void SaveWithServer(bool showMsg = false)
        {
            // Cleared before saving, so data saved by the client always carries 0. Load prefers a
            // server copy whose flag is 1 whatever its elapsed time.
            player.isAdmin = 0;
            string saveData = Save();

            // showMsg only controls the loading panel and the message boxes. The save and the
            // request happen either way.
            if(showMsg)
            {
                PrefabSingleton<LodingPanel>.Instance.StartProcess();
            }

            OsHttpManager httpMgr = Singleton<OsHttpManager>.Instance;
            string url = GameManager.GetServerUrl() + "save_player.json";
            var parameters = new Dictionary<string, object>();
            parameters.Add("accountId", Singleton<AccountManager>.Instance.account.id);
            parameters.Add("saveData", saveData);

            // The local save is already written before this request, so it stays in place if the
            // upload fails.
            httpMgr.Request(url, parameters, networkData =>
            {
                if(networkData.errorCode == (int)NetworkData.ErrorCode.Success)
                {
                    if(showMsg)
                    {
                        OsMsgBox.Show("저장이 완료되었습니다", "알림", null, "확인", null);
                    }
                }
                else
                {
                    if (showMsg)
                    {
                        OsMsgBox.Show("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요.", "알림", null, "확인", null);
                    }
                }

                if(showMsg)
                {
                    PrefabSingleton<LodingPanel>.Instance.EndProcess();
                }
            }, false, OsHttpManager.CachePolicy.None);
        }

        /// <summary>
        /// Null or empty text gives default(T), which is null for Player, so Load treats a missing
        /// save as absent rather than as an error. A parse error, or a root object of another type,
        /// throws, and Load catches it.
        /// </summary>
        public static T ConvertJsonToData<T>(string saveJson)
        {
            if (saveJson == null || saveJson.Length == 0) return default(T);

            JsonReaderSettings setting = new JsonReaderSettings();
            setting.TypeHintName = "__type";
            setting.AddTypeConverter(new CustomConverter());

            JsonReader reader = new JsonReader(saveJson, setting);

            T savedData = (T)reader.Deserialize();

            return savedData;
        }

        public static T LoadData<T>(string saveName)
        {
            string saveJson = ObscuredPrefs.GetString(saveName);

            return ConvertJsonToData<T>(saveJson);
        }

        /// <summary>
        /// Rebuilds runtime state from the loaded player. It merges the player with base data,
        /// restores the static unit id counter that Save stored, lets each unit finish its own
        /// loading and then recomputes monster buffs. Any exception is logged and returned as
        /// false, which is the signal for Load's recovery steps.
        /// </summary>
        public bool InitUnits()
        {
            try
            {
                player.ResetDatas(Player.ResetBaseType.Merge);

                Unit.lastCreatedId = player.lastCreatedId;

                foreach (Unit unit in player.units)
                {
                    unit.PerformLoad();
                }

                int topFloor = player.GetTopFloor();

                // Only floors below the top floor are processed. With topFloor 4, buffs are
                // recomputed on floors 1, 2 and 3.
                for (int floor = 1; floor < topFloor; floor++)
                {
                    InitMonsterBuff(floor);
                }
            }
            catch (Exception ex)
            {
                Debug.Log("InitUnits Error : " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when no save is found, or when units still can't be rebuilt after removing
        /// heroes and then resetting all units. On true, player holds the chosen data and
        /// PerformLoadEvent has run.
        /// </summary>
        public bool Load()
        {
            // 로컬의 데이터 로드
            Player localPlayer = null;
            try
            {
                localPlayer = LoadData<Player>(SaveKey + Singleton<AccountManager>.Instance.account.id);
            }
            catch (Exception ex)
            {
                Debug.Log("Local Data Load Error ex:" + ex.ToString());
                localPlayer = null;
            }

            // 서버의 데이터 로드
            Player serverPlayer = null;
            try
            {
                // The server copy comes from the account's saveData text, which Load sets to null
                // at its end.
                serverPlayer = ConvertJsonToData<Player>(Singleton<AccountManager>.Instance.account.saveData);                
            }
            catch(Exception ex)
            {
                Debug.Log("Server Data Load Error ex:" + ex.ToString());
                serverPlayer = null;
            }

            // 로컬/서버 모두 저장된 데이터가 없을 경우
            if (localPlayer == null && serverPlayer == null)
            {
                // 최초 실행시 제작사의 임시 데이터를 띄우고자 할 때 사용
                Player sysTempPlayer = null;
                try
                {
                    // Fallback key built with id 0, for example "SaveData0". Its data is then
                    // handled as the local copy.
                    sysTempPlayer = LoadData<Player>(SaveKey + 0);
                    Debug.Log("Load Local Temp Data");
                }
                catch (Exception ex)
                {
                    Debug.Log("Local Data Load Error ex:" + ex.ToString());
                    sysTempPlayer = null;
                }

                if (sysTempPlayer == null)
                {
                    return false; //업체의 임시 데이터도 없음
                }
                else
                {
                    localPlayer = sysTempPlayer;
                }
            }

            if (localPlayer != null && serverPlayer != null)
            {
                // A server copy flagged as admin always wins. Otherwise the copy with more
                // realElapsedTime wins, and ties go to the server. Example: server 3600 against
                // local 4000 picks local, while 4000 against 4000 picks server.
                if( serverPlayer.isAdmin == 1 ||  serverPlayer.realElapsedTime >= localPlayer.realElapsedTime )
                {
                    player = serverPlayer;
                }
                else
                {
                    player = localPlayer;
                }
            }
            else if (localPlayer != null && serverPlayer == null)
            {
                player = localPlayer;
            }
            else if (localPlayer == null && serverPlayer != null)
            {
                player = serverPlayer;
            }
            else
            {
                return false; //데이터 없음
            }

            // Reference comparison tells which copy was chosen, and the fallback copy counts as
            // local.
            if(player == localPlayer)
            {
                Debug.Log("Load Local Data Id:" + Singleton<AccountManager>.Instance.account.id);
            }
            else
            {
                Debug.Log("Load Server Data Id:" + Singleton<AccountManager>.Instance.account.id);
            }

            // Recovery ladder. On failure, all Hero units are removed and init is retried; if that
            // fails, all units are reset and it is retried again. Each successful retry shows its
            // own notice, and a third failure ends the load with false.
            if(InitUnits() == false)
            {
                List<Hero> heroList = player.GetUnits<Hero>();
                foreach(Hero hero in heroList)
                {
                    player.units.Remove(hero);
                }
                if(InitUnits() == false)
                {
                    player.ResetAllUnits();
                    if (InitUnits() == false)
                    {
                        return false;
                    }
                    else
                    {
                        OsMsgBox.Show("세이브 심각한 오류가 발견되어 오류를 복구하였습니다", "알림", null, "확인", null);
                    }
                }
                else
                {
                    OsMsgBox.Show("세이브 데이터에 오류가 발견되어 오류를 복구하였습니다", "알림", null, "확인", null);
                }
            }

            // With the server text dropped, a later Load in this session finds no server copy on
            // the account and uses local data.
            Singleton<AccountManager>.Instance.account.saveData = null;

            // Raised only after units are rebuilt, so listeners see complete data.
            PerformLoadEvent();

            return true;
        }

        public void NewGame()
        {
            // Replaces all data, saves both locally and to the server, then notifies listeners.
            // Unlike Load, it does not run InitUnits.
            player.ResetDatas(Player.ResetBaseType.AllReplace);
            SaveWithServer(false);

            // DataManager가 갱신되었음을 알림
            PerformLoadEvent();
        }

        public void RebirthAndSave()
        {
            // Saves without raising PerformLoadEvent, unlike NewGame.
            player.ResetDatas(Player.ResetBaseType.Rebirth);
            SaveWithServer(false);
        }

        void Update()
        {
            // Advances the player's elapsed time by each frame's duration, with no isInPlay check.
            player.AddElapsedTime(Time.deltaTime);
        }

        /// <summary>
        /// 파일 입출력, 저장, 로드 부분   
        /// </summary>
        public static void SaveJsonFile(string key, object data)
        {
            string saveJson = ConvertDataToJson(data);

            string filepath = null;

            using (var filestream = new FileStream(filepath, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(filestream))
                {
                    writer.Write(saveJson);
                }
            }
        }

        public static T LoadJsonFile<T>(string key)
        {
            // Reads a bundled text asset under Resources/Json; for example, key "buildInfo" loads
            // Json/buildInfo. A missing asset gives default(T).
            TextAsset textAsset = Resources.Load<TextAsset>("Json/" + key);
            if (textAsset != null)
            {
                return ConvertJsonToData<T>(textAsset.text);
            }

            return default(T);
        }

        /// <summary>
        /// Recomputes buffs among the monsters on one floor. With buildMonster null, buffs go onto
        /// the monster data, as InitUnits does. Otherwise they go through each target's
        /// MonsterSprite together with buildMonster, which needs those monsters to have sprites.
        /// </summary>
        public void InitMonsterBuff(int floor, Monster buildMonster = null)
        {
            List<Monster> monsters = SceneSingleton<DataManager>.Instance.player.GetUnits<Monster>(floor);
            List<Monster> buildMonsters = new List<Monster>();

            foreach (Monster monster in monsters)
            {
                // Every monster on the floor loses its buffs, but only monsters whose build delay
                // has run out (0 or less) give or receive buffs again.
                monster.RemoveAllBuff();

                if (monster.remainBuildDelay <= 0)
                {
                    buildMonsters.Add(monster);
                }
            }

            foreach (Monster monster in buildMonsters)
            {
                if(monster.buffType == BuffBase.Type.None)
                {
                    continue;
                }
                // Cognation buffs every other built monster with the same monsterId. Example:
                // built A (id 7, Cognation), B (id 7) and C (id 9) gives the buff to B, but not to
                // C and not to A itself.
                if (monster.buffType == BuffBase.Type.Cognation)
                {
                    foreach (Monster otherMonster in buildMonsters)
                    {
                        if (otherMonster == monster) continue;

                        if (otherMonster.monsterId == monster.monsterId)
                        {
                            if (buildMonster == null)
                            {
                                otherMonster.AddBuff(monster.buffType);
                            }
                            else
                            {
                                MonsterSprite otherSprite = (MonsterSprite)otherMonster.sprite;
                                otherSprite.AddBuff(monster.buffType, buildMonster);
                            }
                        }
                    }
                }
                else if (monster.buffType == BuffBase.Type.MegaMorph)
                {
                    // MegaMorph buffs every other built monster on the floor, whatever its id.
                    foreach (Monster otherMonster in buildMonsters)
                    {
                        if (otherMonster == monster) continue;

                        if (buildMonster == null)
                        {
                            otherMonster.AddBuff(monster.buffType);
                        }
                        else
                        {
                            MonsterSprite otherSprite = (MonsterSprite)otherMonster.sprite;
                            otherSprite.AddBuff(monster.buffType, buildMonster);
                        }
                    }
                }
                else
                {
                    // Any other buff type applies only to the monster that carries it.
                    if (buildMonster == null)
                    {
                        monster.AddBuff(monster.buffType);
                    }
                    else
                    {
                        MonsterSprite sprite = (MonsterSprite)monster.sprite;
                        sprite.AddBuff(monster.buffType, buildMonster);
                    }
                }
            }

            // Sprites are refreshed after all buffs are applied, and monsters without a sprite are
            // skipped.
            foreach (Monster monster in buildMonsters)
            {
                if (monster.sprite != null)
                {
                    MonsterSprite sprite = (MonsterSprite)monster.sprite;
                    sprite.UpdateGameObject();
                }
            }
        }
    }
}
