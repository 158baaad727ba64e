/*
 * Fills the panel's episode slots from the world manager's episode map, sorted so the lowest
 * integer value goes to the first slot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Datas;

public class StoryPanel : MonoBehaviour {

    public List<Episode> episodes;

    void Awake () {
        List<KeyValuePair<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>> pairs = SceneSingleton<WorldManager>.Instance.episodes.ToList();
        pairs.Sort(
            delegate(
                KeyValuePair<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> firstPair,
                KeyValuePair<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> nextPair
            ) {
                return ((int)firstPair.Value).CompareTo((int)nextPair.Value);
            }
        );
        int episodeCount = 0;
        foreach (var episode in pairs) {
            // Extra episodes beyond the slot count are dropped and unused slots are left
            // untouched. For example, 5 episodes and 3 slots fill slots 0 to 2 with the three
            // lowest values.
            if (episodeCount >= episodes.Count) {
                break;
            }
            episodes[episodeCount].SetEpisode(
                episode.Key,
                episode.Value
            );
            episodeCount ++;
        }
    }
}
