/*
 * Loads the sprites and audio clips assigned as inspector lists, serves them by name, and plays
 * sound effects and music. Awake indexes every list into a dictionary keyed by asset name and adds
 * two AudioSources. One source plays one-shot effects and the other loops music, so every getter
 * and player needs Awake to have run first. Each getter builds a key from its arguments by a fixed
 * naming pattern and returns null when the key is absent, some logging the miss and some silently.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceManager: PrefabSingleton<ResourceManager> {
	public List<Sprite> monsterSpriteList = new List<Sprite>();
	public List<Sprite> heroSpriteList = new List<Sprite>();
	public List<Sprite> devilSpriteList = new List<Sprite>();
	public List<Sprite> statueSpriteList = new List<Sprite>();
    public List<Sprite> pictureFrameSpriteList = new List<Sprite>();
    public List<Sprite> structureSpriteList = new List<Sprite>();
	public List<Sprite> floorSpriteList = new List<Sprite>();
	public List<Sprite> uiList = new List<Sprite>();
	public List<Sprite> menuIconList = new List<Sprite>();
	public List<AudioClip> audioClipList = new List<AudioClip>();


	/// <summary>
	/// Lookups match a constructed key against the asset's name exactly, including case.
	/// </summary>
	Dictionary<string, Sprite> heroSprites = new Dictionary<string, Sprite>();
	Dictionary<string, Sprite> monsterSprites = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> devilSprites = new Dictionary<string, Sprite>();
	Dictionary<string, Sprite> statueSprites = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> pictureFrameSprites = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> structureSprites = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> floorSprites = new Dictionary<string, Sprite>();
	Dictionary<string, Sprite> uiSprites = new Dictionary<string, Sprite>();
	Dictionary<string, Sprite> menuIconSprites = new Dictionary<string, Sprite>();
	Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();
    AudioSource audioSource = null;
    AudioSource musicAudioSource = null;


    #region Life Cycle
    public void Awake() {
		// Indexer assignment instead of Add means a duplicate name in one list replaces the
		// earlier asset instead of throwing.
		foreach (var res in heroSpriteList) {
			heroSprites[res.name] = res;
		}
		foreach (var res in monsterSpriteList) {
			monsterSprites[res.name] = res;
		}
        foreach (var res in devilSpriteList)
        {
            devilSprites[res.name] = res;
        }
        foreach (var res in statueSpriteList) {
			statueSprites[res.name] = res;
		}
        foreach (var res in pictureFrameSpriteList)
        {
            pictureFrameSprites[res.name] = res;
        }
        foreach (var res in structureSpriteList)
        {
            structureSprites[res.name] = res;
        }
        foreach (var res in floorSpriteList)
		{
			floorSprites[res.name] = res;
		}
		foreach (var res in uiList) {
			uiSprites[res.name] = res;
		}
		foreach (var res in menuIconList) {
			menuIconSprites[res.name] = res;
		}
		foreach (var res in audioClipList) {
			audioClips[res.name] = res;
		}
        // Two sources on one GameObject let MuteSound and MuteMusic silence effects and music
        // independently.
        audioSource = this.gameObject.AddComponent<AudioSource>();
        musicAudioSource = this.gameObject.AddComponent<AudioSource>();
        musicAudioSource.loop = true;
        musicAudioSource.playOnAwake = true;
    }

    public void MuteSound(bool mute)
    {
        audioSource.mute = mute;
    }

    public void MuteMusic(bool mute)
    {
        musicAudioSource.mute = mute;
    }
    #endregion


    /// <summary>
    /// The key is "hero" + id + "_" + animationNumber, so id "3" with the default frame 1 gives
    /// "hero3_1"; a miss is logged as an error.
    /// </summary>
    public Sprite GetHeroSprite(string id, int animationNumber = 1) {
		string name = "hero" + id + "_" + animationNumber;
		if (heroSprites.ContainsKey (name)) {
			return heroSprites [name];
		} else {
            Debug.LogError("[ResourceManager] Not Found Hero Sprite Name:" + name);
            return null;
		}
	}
	public Sprite GetMonsterSprite(string id) {

        // An empty id returns null without logging, unlike an unknown id such as "7", which looks
        // up "mon_7" and logs the miss.
        if (id == string.Empty)
        {
            return null;

        }
        string name = "mon_" + id;
		if (monsterSprites.ContainsKey (name)) {
			return monsterSprites [name];
		} else {
            Debug.Log ("[ResourceManager] Not Found Monster Sprite Name:" + name);
			return null;
		}
	}
    public Sprite GetDevilSprite(int level, bool isHead) {
        string name = "";
        // With level 2, isHead true gives "DevilHead_2" and false gives "DevilBody_2".
        if (isHead)
        {
            name += "DevilHead_" + level;
        } else
        {
            name += "DevilBody_" + level;
        }
        if (devilSprites.ContainsKey (name)) {
            return devilSprites [name];
		} else {
            Debug.Log ("[ResourceManager] Not Found Devil Sprite Name:" + name);
            return null;
		}
	}
	public Sprite GetStatueSprite(int level) {
		string name = "Statue_" + level;
		if (statueSprites.ContainsKey (name)) {
			return statueSprites [name];
		} else {
            Debug.Log ("[ResourceManager] Not Found Statue Sprite Name:" + name);
            return null;
		}
	}

    public Sprite GetPictureFrameSprite(int level)
    {
        string name = "PictureFrame_" + level;
        if (pictureFrameSprites.ContainsKey(name))
        {
            return pictureFrameSprites[name];
        }
        else {
            Debug.Log("[ResourceManager] Not Found PictureFrame Sprite Name:" + name);
            return null;
        }
    }

    public Sprite GetStructureSprite(string id, bool isBack)
    {
        // The id has no prefix, so id "gate" gives "gate_front", or "gate_back" when isBack is
        // true.
        string name = id + (isBack ? "_back" : "_front");
        if (structureSprites.ContainsKey(name))
        {
            return structureSprites[name];
        }
        else {
            Debug.Log("[ResourceManager] Not Found structure Sprite Name:" + name);
            return null;
        }
    }
    public Sprite GetFloorSprite(int grade) {
		// Searches the floor dictionary with a "Wall_" prefix, so grade 2 needs a floor-list asset
		// named "Wall_2".
		string name = "Wall_" + grade;
		if (floorSprites.ContainsKey (name)) {
			return floorSprites [name];
		}
        else {
            Debug.LogError("[ResourceManager] Not Found Floor Sprite Name:" + name);
        }
        return null;
	}
	public Sprite GetUISprite(string name) {
		if (uiSprites.ContainsKey (name)) {
			return uiSprites [name];
		} else {
            Debug.LogError("[ResourceManager] Not Found UI Sprite Name:" + name);
            return null;
		}
	}
	public Sprite GetTreasureSprite(Datas.Player.Treasure treasureType) {
		// The enum member's name is lowercased and looked up among the UI sprites.
		var name = treasureType.ToString ().ToLower ();
		if (uiSprites.ContainsKey (name)) {
			return uiSprites [name];
		}
		return null;
	}
	public Sprite GetQuestSprite(Datas.QuestBase.KeyName key) {
		var name = "quest_" + key.ToString();
		if (menuIconSprites.ContainsKey (name)) {
			return menuIconSprites [name];
		}
		return null;
	}
	public Sprite GetStoreSprite(string key) {
		if (menuIconSprites.ContainsKey (key)) {
			return menuIconSprites [key];
		}
		return null;
	}
	public Sprite GetUpgradeSprite(string key, int level = -1) {
		var name = "upgrade_" + key.ToString ();
		// A level of 0 or more tries the level icon first and falls back to the plain one: key
		// "attack" with level 2 tries "upgrade_attack_2", then "upgrade_attack"; the default of -1
		// goes straight to the plain name.
		if (0 <= level && menuIconSprites.ContainsKey (name + "_" + level)) {
			return menuIconSprites [name + "_" + level] ;
		}
		if (menuIconSprites.ContainsKey (name)) {
			return menuIconSprites [name];
		}
		return null;
	}
	public Sprite GetBuffSprite(string key) {
		var name = "Buff_" + key.ToString ();
		if (uiSprites.ContainsKey (name)) {
			return uiSprites [name];
		}
		return null;
	}

	public AudioClip GetAudioClip(string name) {
        // The mute check comes before the lookup, so while effects are muted every name, even an
        // unknown one, returns null without an error log.
        if (audioSource.mute == false) {
			if (audioClips.ContainsKey (name)) {
				return audioClips [name];
			} else {
                Debug.LogError("[ResourceManager] Not Found AudioClip Name:" + name);
                return null;
			}
		}
		return null;

	}
	public void PlaySound(string name) {
		var clip = GetAudioClip (name);
		if (clip != null) {
			// PlayOneShot lets a new effect overlap effects still playing.
			audioSource.PlayOneShot (clip);
		}
	}
    public void PlayMusic(string name)
    {
        
        // Asking for the track already assigned does not restart it. A new name loads "Music/" +
        // name from Resources; if that load returns null, the current track keeps playing. Muting
        // does not stop loading.
        if (musicAudioSource.clip == null || musicAudioSource.clip.name != name)
        {
            var music = Resources.Load<AudioClip>("Music/" + name);
            if (music != null)
            {
                musicAudioSource.clip = music;
                musicAudioSource.Play();
            } 
        }
    }

    public void PlayTouchSound() {
		this.PlaySound ("Touch");
	}
}
