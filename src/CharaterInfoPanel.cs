/*
 * Fills a detail panel for a hero or a monster. Show stores the creature, rebuilds the texts and
 * images from it, then activates the panel, and OnDisable clears the stored reference. Heroes get
 * buff text, a class line and their sprite over a fixed foot sprite. Monsters get fixed skill text
 * for each special type or buff text for ordinary ones, and the devil's sprites are copied from
 * the world scene.
 */
using Datas;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CharaterInfoPanel : UnityEngine.MonoBehaviour {
    public Image buffImage;
    public Text title;
    public Text infomation;
    public Text description;
    public Image frontImage;
    public Image backImage;
    public Sprite heroFootSprite;
    /// <summary>
    /// Set by Show and cleared on disable. UpdateInfo reads it without a null check, so it must be
    /// assigned before UpdateInfo runs.
    /// </summary>
    public Creature creature;

    private Dim dim;

    void Awake() {
        
    }

    void UpdateInfo() {
        title.text = creature.name;

        // The hero and monster checks are separate ifs. A creature that is neither keeps the
        // previous buff, info and sprites; only the title and description change.
        if (creature is Hero) {
            Hero hero = (Hero) creature;
            buffImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(hero.buffType.ToString());
            // The buff icon is hidden when no sprite exists for the buff name.
            buffImage.gameObject.SetActive(buffImage.sprite != null);

            // This assignment resets the info text, and the lines after it append to it.
            infomation.text = "특기 : <color=#EE3333>" + HeroBase.GetBuffName(hero.buffType)  + "</color>\n";
            infomation.text += "<size=20>" + HeroBase.GetBuffDescription(hero.buffType) + "\n\n</size>";
            infomation.text += "클래스 : " + hero.GetTypeString() + "\n";

            // Only the hero with this id shows an upgrade level cap.
            if (hero.heroId == HeroBase.HeroKartaId) {
                infomation.text += "Max : " + UpgradeBase.GetUpgradeBase("HeroKarta").maxLevel + "레벨\n";
            }

            frontImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetHeroSprite(hero.heroId, 1);
            backImage.sprite = heroFootSprite;
            backImage.gameObject.SetActive(true);
        }

        if (creature is Monster) {
            Monster monster = (Monster) creature;
            buffImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(monster.buffType.ToString());
            buffImage.gameObject.SetActive(buffImage.sprite != null);

            // The devil, the three pet types and all other monsters each get their own layout.
            // Only the devil and ordinary monsters show the respawn delay, rounded to one decimal
            // place.
            if (monster.type == MonsterBase.Type.Devil) {
                infomation.text = "<color=#EE3333>라이트닝</color>\n";
                infomation.text += "<size=20>마왕 앞마당에 들어오는 용사들에게 특정확률로 마왕 공격력의 50%로 라이트닝을 시전한다\n\n</size>";

                infomation.text += "<color=#EE3333>독구름</color>\n";
                infomation.text += "<size=20>마왕 앞마당에 독 구름을 깐다. 안에 들어간 용사들은 HP의 25% 타격을 받는다\n\n</size>";
                infomation.text += "부활시간 : " + Math.Round(monster.deadDelay, 1) + "초";
            } else if (monster.type == MonsterBase.Type.Pet) {
                infomation.text = "<color=#EE3333>소매치기</color>\n";
                infomation.text += "<size=20>성을 돌아다니며 마주치는 용사들에게서 열쇠를 소매치기한다\n\n</size>";
                infomation.text += "Max : " + UpgradeBase.GetUpgradeBase("DevilPet").maxLevel + "레벨\n";
            } else if (monster.type == MonsterBase.Type.FlyPet) {
                infomation.text = "<color=#EE3333>소매치기</color>\n";
                infomation.text += "<size=20>성을 돌아다니며 마주치는 용사들에게서 열쇠와 골드를 소매치기한다\n\n</size>";
                infomation.text += "Max : " + UpgradeBase.GetUpgradeBase("DevilFlyPet").maxLevel + "레벨\n";
            } else if (monster.type == MonsterBase.Type.IcePet) {
                infomation.text = "<color=#EE3333>얼리기</color>\n";
                infomation.text += "<size=20>마왕이 있는 최상층을 돌아다니며 마주치는 용사들을 얼린다\n\n</size>";
                infomation.text += "Max : " + UpgradeBase.GetUpgradeBase("IcePet").maxLevel + "레벨\n";
            } else {
                infomation.text = "특기 : <color=#EE3333>" + BuffBase.GetBuffBase(monster.buffType).GetBuffName()  + "</color>\n";
                infomation.text += "<size=20>" + BuffBase.GetBuffBase(monster.buffType).GetBuffDescription() + "\n\n</size>";
                infomation.text += "부활시간 : " + Math.Round(monster.deadDelay, 1) + "초";
            }

            if (monster.type == MonsterBase.Type.Devil) {
                // The devil portrait is taken from the live head and body renderers, so a
                // WorldManager must exist in the scene.
                frontImage.sprite = SceneSingleton<WorldManager>.Instance.devilSprite.headSpriteRenderer.sprite;
                backImage.gameObject.SetActive(true);
                backImage.sprite = SceneSingleton<WorldManager>.Instance.devilSprite.spriteRenderer.sprite;
            } else {
                frontImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetMonsterSprite(monster.monsterId);
                backImage.gameObject.SetActive(false);
            }
            
        }

        // Both images are sized to their sprites, including the back image when it is hidden.
        frontImage.SetNativeSize();
        backImage.SetNativeSize();

        description.text = creature.description;
    }

    void OnDisable() {
        creature = null;
    }

    public void Show(Creature targetCreature) {
        creature = targetCreature;
        UpdateInfo();
        gameObject.SetActive(true);
    }
}
