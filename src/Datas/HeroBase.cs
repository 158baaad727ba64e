/*
 * Holds hero templates in a static registry keyed by hero id, scales a template's hp, attack, gold
 * and exp to a level, and picks which hero appears next. SetHeroBases must fill the registry
 * before any lookup, because GetHeroBase and GetCurrentAllHeros index it directly. Candidate
 * heroes are those whose honor requirement the player meets, plus the karta hero once its upgrade
 * is bought. Heroes already among the player's units are removed, and the rest feed a weighted
 * random pick in which a waiting karta hero always wins.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Datas
{
    [Serializable]
    public class HeroBase : OsData
    {
        public enum Type
        {
            Knight,
            Wizard,
            Hunter,
        }
        public enum BuffType
        {
            Attack,
            Defence,
            Heal,
            Teleport,
            Freeze,
        }

        public static readonly string HeroKartaId = "1000";
        public static readonly int PremiumRequirement = 100000;

        /// <summary>
        /// Overwritten on each GetRandHeroId call with the total appearance weight of the waiting
        /// heroes, and shared by every instance.
        /// </summary>
        public static int appearanceRandSum;

        public static Dictionary<string, HeroBase> heroBases = new Dictionary<string, HeroBase>();

        /// <summary>
        /// Freeze has no case here, so it falls to the default and yields an empty string, as it
        /// does in GetBuffDescription.
        /// </summary>
        public static string GetBuffName(BuffType buffType)
        {
            switch (buffType)
            {
                case BuffType.Attack:
                    return "공격버프";
                case BuffType.Defence:
                    return "방어버프";
                case BuffType.Heal:
                    return "회복마법";
                case BuffType.Teleport:
                    return "순간이동";
                default:
                    return string.Empty;
            }
        }

        public static string GetBuffDescription(BuffType buffType)
        {
            switch (buffType)
            {
                case BuffType.Attack:
                    return "발동 된 층의 모든 용사 공격력이 일정시간동안 50%이 상승한다";
                case BuffType.Defence:
                    return "발동 된 층의 모든 용사 방어력이 일정시간동안 50% 상승한다";
                case BuffType.Heal:
                    return "발동 된 층의 모든 용사 HP가 10% 회복된다";
                case BuffType.Teleport:
                    return "전투 시 특정 확률로 순간이동이 발동된다";
                default:
                    return string.Empty;
            }
        }

        public int id;
        public string heroId;
        public string name;
        public string description;
        public Type type;
        public BuffType buffType;
        /// <summary>
        /// Each seed/base pair feeds SetLevel as seed * base^level; for example, hpSeed 10 and
        /// hpBase 1.1 at level 2 give 12.1.
        /// </summary>
        public double hpSeed;
        public double hpBase;
        public double attackSeed;
        public double attackBase;
        public double goldSeed;
        public double goldBase;
        public double expSeed;
        public double expBase;
        public int requirementHonor;
        public int appearanceRand;

        /// <summary>
        /// The level-dependent values below are filled only by SetLevel, which runs through
        /// GetHeroBase.
        /// </summary>
        public long level;
        public double hp;
        public float mp;
        public double attack;
        public double gold;
        public double exp;


        public static void SetHeroBases(HeroBase[] heroBases)
        {
            foreach (var heroBase in heroBases)
            {
                // Entries are keyed by heroId, so a later array item with the same id replaces an
                // earlier one.
                HeroBase.heroBases[heroBase.heroId] = (HeroBase)heroBase.Clone();
            }
        }

        /// <summary>
        /// An empty heroId selects the entry "1", and an unknown id makes the indexer throw
        /// KeyNotFoundException. The returned object is the registry entry itself, so every call
        /// rewrites its level and stats for everyone holding it.
        /// </summary>
        public static HeroBase GetHeroBase(long level, string heroId = "")
        {
            HeroBase heroBase;
            if (heroId == string.Empty)
            {
                heroBase = HeroBase.heroBases["1"];
            }
            else
            {
                heroBase = HeroBase.heroBases[heroId];
            }
            heroBase.SetLevel(level);

            return heroBase;
        }
        public static Dictionary<string, HeroBase> GetCurrentAllHeros(bool checkExtraHero)
        {
            var heros = new Dictionary<string, HeroBase>();
            foreach (var heroBase in HeroBase.heroBases.Values)
            {
                // Honor is truncated to int before the comparison, so a requirement of 5 is met by
                // honor 5.9 but not by 4.9.
                if (heroBase.requirementHonor <= (int)DataManager.Instance.player.honor)
                {
                    heros[heroBase.heroId] = heroBase;
                }
            }

            if (checkExtraHero)
            {
                // The karta hero is added on the upgrade alone, even when its requirementHonor
                // exceeds the player's honor.
                if (UpgradeBase.GetUpgradeBase("HeroKarta", false).currentLevel > 0)
                {
                    var heroBase = heroBases[HeroKartaId];
                    heros[heroBase.heroId] = heroBase;
                }
            }

            return heros;
        }

        public static Dictionary<string, HeroBase> GetWaitingHeros()
        {
            var heros = GetCurrentAllHeros(true);

            var playingHeros = DataManager.Instance.player.GetUnits<Datas.Hero>();
            foreach (var playingHero in playingHeros)
            {
                // Removing by heroId keeps a hero that is already in play from being offered
                // again; Remove ignores ids that are not in the dictionary.
                heros.Remove(playingHero.heroId);
            }

            return heros;

        }

        public static string GetRandHeroId()
        {
            //Retrun karta id
            var waitingHeros = GetWaitingHeros();
            // A waiting karta hero skips the weighted roll entirely.
            if (waitingHeros.ContainsKey(HeroKartaId))
            {
                return HeroKartaId;
            }

            appearanceRandSum = 0;
            foreach (var heroBase in waitingHeros.Values)
            {
                appearanceRandSum += heroBase.appearanceRand;
            }

            int sumRand = 0;
            // The integer Range excludes its max. With rates 30 and 70 the roll is 1..100: rolls up
            // to 30 pick the first hero, the rest the second.
            int curHeroRand = UnityEngine.Random.Range(1, appearanceRandSum + 1);
            // Both loops walk the same unchanged dictionary, so the running sums follow the same
            // order that built the total.
            foreach (var heroBase in waitingHeros.Values)
            {
                sumRand += heroBase.appearanceRand;
                if (curHeroRand <= sumRand)
                {
                    return heroBase.heroId;
                }
            }

            // Reached when no hero is waiting, because the loop then has nothing to walk.
            return null;
        }

        /// <summary>
        /// Must run before the level-dependent fields are read; gold is also passed through
        /// CurrencyConverter after it is scaled.
        /// </summary>
        private void SetLevel(long level)
        {
            this.level = level;
            exp = expSeed * Math.Pow(expBase, level);
            gold = goldSeed * Math.Pow(goldBase, level);
            gold = CurrencyConverter.ToExtensionCurrency(gold);
            hp = hpSeed * Math.Pow(hpBase, level);
            attack = attackSeed * Math.Pow(attackBase, level);
        }
    }
}
