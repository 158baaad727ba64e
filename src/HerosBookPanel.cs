/*
 * Builds the hero book once on Awake. It copies all hero bases and sorts them ascending by
 * required honor. It then instantiates one book item under the content for each hero that is kept.
 */
using Datas;
using System.Collections.Generic;
using UnityEngine;

public class HerosBookPanel : MonoBehaviour {
    public RectTransform content;

    void Awake() {
        List<HeroBase> heroBases = new List<HeroBase>(HeroBase.heroBases.Values);
        heroBases.Sort(delegate(HeroBase p1, HeroBase p2) {
            return p1.requirementHonor.CompareTo(p2.requirementHonor);
        });

        foreach (HeroBase heroBase in heroBases) {
            // Heroes that need more honor than the premium threshold are left out, and those that
            // need exactly the threshold stay.
            if (heroBase.requirementHonor > HeroBase.PremiumRequirement) {
                continue;
            }

            GameObject bookHeroItemPrefab = Resources.Load<GameObject>("Prefabs/UI/BookHeroItem");
            GameObject bookHeroItemObject = GameObject.Instantiate(bookHeroItemPrefab);
            BookHeroItem bookHeroItem = bookHeroItemObject.GetComponent<BookHeroItem>();

            bookHeroItem.SetHeroBase(heroBase);

            bookHeroItemObject.transform.SetParent(content, false);
            bookHeroItemObject.SetActive(true);
        }
    }
}
