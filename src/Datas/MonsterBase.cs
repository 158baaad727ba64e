/*
 * Holds monster templates in a static registry keyed by monster id and derives each monster's
 * level-up price, hp, attack and build limit from exponential seed/exponent formulas at a given
 * level. The current level is not stored on the template; it is read from the player's
 * monsterLevels on every access, so results follow the player's progress. LevelUp charges gold one
 * level at a time, updates the devil quest, and then raises the player's stored level. The price
 * formula and the devil hp formula also read upgrade values from UpgradeBase.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Datas
{
    [System.Serializable]
    public class MonsterBase : OsData
    {
        #region Consts

        public enum Type
        {
            Normal,
            Devil,
            Pet,
            FlyPet,
            IcePet,
            TreasureDeer,
        }

        public static readonly string DevilId = "1000";
        public static readonly string PetId = "2000";
        public static readonly string FlyPetId = "3000";
        public static readonly string IcePetId = "4000";
        public static readonly string TreasureDeerId = "5000";

        public static Dictionary<string, MonsterBase> monsterBases = new Dictionary<string, MonsterBase>();

        #endregion

        public string monsterId;
        public Type type;
        public BuffBase.Type buffType;
        public float buffDice;
        public float buffPower;
        public string name;
        public string description;
        public float buildLimit;
        public double lvUpPriceSeed;
        public double lvUpPriceBase;
        public double hpSeed;
        public double hpExponent;
        public double attackSeed;
        public double attackExponent;
        public float deadDelay;
        public int requirementHonor;

        /// <summary>
        /// Excluded from JSON so the template data carries no level; a monsterId missing from
        /// monsterLevels makes the indexer throw.
        /// </summary>
        [JsonIgnore]
        public long currentLevel
        {
            get
            {
                return DataManager.Instance.player.monsterLevels[monsterId];
            }
        }

        public static void SetMonsterBases(MonsterBase[] monsterBases)
        {
            foreach (var monsterBase in monsterBases)
            {
                MonsterBase.monsterBases[monsterBase.monsterId] = (MonsterBase)monsterBase.Clone();
            }
        }

        /// <summary>
        /// Unlike the hero lookup, an unknown id returns null instead of throwing.
        /// </summary>
        public static MonsterBase GetMonsterBase(string monsterId)
        {
            if (monsterBases.ContainsKey(monsterId))
            {
                return monsterBases[monsterId];
            }
            return null;
        }

        /// <summary>
        /// Gold is deducted as a negative treasure amount, once per added level at that level's price.
        /// </summary>
        public void LevelUp(int addValue)
        {
            // currentLevel stays fixed during this loop because the level is added only at the
            // end. For example, level 3 with addValue 2 charges the prices of levels 4 and 5 and
            // sets the devil quest to 5; adding the level first would shift both.
            for (int i = 0; i < addValue; i++)
            {
                DataManager.Instance.player.AddTreasure(-GetLvUpPrice(currentLevel + 1 + i), Player.Treasure.Gold);
            }

            if (type == Type.Devil)
            {
                DataManager.Instance.player.SetQuestValue(QuestBase.KeyName.Devil, currentLevel + addValue);
            }

            DataManager.Instance.player.AddMonsterLevel(monsterId, addValue);
        }

        public double GetLvUpPrice(long level = -1)
        {
            // -1 means the next level to buy, one above currentLevel.
            if (level == -1)
            {
                level = currentLevel + 1;
            }
            double price = lvUpPriceSeed * Math.Pow(lvUpPriceBase, level);
            // Example: seed 100, base 2 and level 3 give 800. A MonsterGoldDown value of 0.2
            // leaves 640, and a normal monster then pays a quarter of that, 160.
            price *= 1 - UpgradeBase.GetUpgradeBase("MonsterGoldDown", false).GetValue();

            if(type == Type.Normal && level >= 1)
            {
                price /= 4;
            }
            return CurrencyConverter.ToExtensionCurrency(price);
        }

        /// <summary>
        /// A level of -1 means currentLevel, as it does in GetAttack and GetBuildLimitCount.
        /// </summary>
        public double GetHpMax(long level = -1)
        {
            if (level == -1)
            {
                level = currentLevel;
            }
            double hp = hpSeed * Math.Pow(hpExponent, level);
            if (type == Type.Devil)
            {
                var upgradeBase = UpgradeBase.GetUpgradeBase("DevilBody", false);
                // The custom value is a bonus fraction added to 1, so 0.5 gives 1.5 times the base
                // hp.
                hp *= upgradeBase.GetCustomValue(upgradeBase.currentLevel) + 1;
            }

            return hp;
        }

        public double GetAttack(long level = -1)
        {
            if (level == -1)
            {
                level = currentLevel;
            }
            return attackSeed * Math.Pow(attackExponent, level);
        }

        public int GetBuildLimitCount(long level = -1)
        {
            if (level == -1)
            {
                level = currentLevel;
            }
            // Guarantees zero at level 0 even when buildLimit is 0, where Math.Pow(0, 0) would
            // give 1.
            if (level == 0)
            {
                return 0;
            }
            // The cast truncates, so buildLimit 0.5 gives 2 at level 4 and also 2 at level 5.
            return (int)Math.Pow(level, buildLimit);
        }

        /// <summary>
        /// Gives the gain from levelCount more levels over the current value; each of the Next
        /// methods subtracts the current stat from the stat at the raised level.
        /// </summary>
        public double GetNextAttackBonus(long levelCount)
        {
            return GetAttack(currentLevel + levelCount) - GetAttack();
        }

        public double GetNextHpBonus(long levelCount)
        {
            return GetHpMax(currentLevel + levelCount) - GetHpMax();
        }

        public double GetNextLimitBonus(long levelCount)
        {
            return GetBuildLimitCount(currentLevel + levelCount) - GetBuildLimitCount();
        }
    }
}
