/*
 * Base component for one row of a scroll list. A single prefab carries several ListItem
 * subclasses, and Instance<T> enables only the requested one. Awake caches child widgets by their
 * hierarchy path. While the row is enabled, pointer-up triggers on the confirm and detail buttons
 * call the virtual Touched handlers, and OnDisable removes those triggers. Subclasses override the
 * virtual methods and then call base, which fires the public Action hooks. TouchedConfirmButton
 * plays the animation and fires the confirm hook, then refreshes the data and the button state in
 * that order. key holds the bound data object, which each subclass casts back to its own type.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class ListItem : MonoBehaviour
{
	public object key;
	public Image backHeadImage;
	public Image frontHeadImage;
	public Image magnifierImage;
	public Button detailButton;
	public Text titleText;
	public Image buffImage;
	public Text descriptionText;

	public Button confirmButton;
	public Button overButton;
	public Text simpleText;
	public Text incrementText;
	public Image moneyImage;
	public Text priceText;

	public Image progressBarImage;
	public Image progressBarFilledImage;
	public Text progressLeftText;
	public Text progressRightText;

	public Animator animator;

	/// <summary>
	/// Each hook starts as an empty delegate, so the base methods can invoke it directly unless
	/// someone assigns null.
	/// </summary>
	public Action<ListItem> TouchedDetailButtonEvent = delegate { };
	public Action<ListItem> TouchedConfirmButtonEvent = delegate { };
	public Action<ListItem> UpdateConfirmButtonStateEvent = delegate { };
	public Action<ListItem> UpdateItemDataEvent = delegate { };

	public static T Instance<T>(Transform parent) where T : ListItem
	{
		// Loads and instantiates a new copy of the prefab on every call, so each row is its own
		// GameObject.
		GameObject listItemObject = Instantiate(Resources.Load<GameObject>("Prefabs/UI/ListItem"));
		ListItem[] listItems = listItemObject.GetComponents<ListItem>();
		ListItem item = null;
		foreach (ListItem listItem in listItems)
		{
			// Matches the exact runtime type, so a subclass of T is not selected. The other
			// components are disabled, which keeps their OnEnable, and with it their triggers and
			// event subscriptions, from running.
			if(listItem.GetType() == typeof(T))
			{
				listItem.enabled = true;
				item = listItem;
			}
			else
			{
				listItem.enabled = false;
			}
		}
		// worldPositionStays false keeps the prefab's local layout under the new parent.
		item.transform.SetParent(parent, false);
		item.gameObject.SetActive(true);
		return (T)item;
	}

	public virtual void Awake()
	{
		// These paths must match the prefab hierarchy. If a child is missing, FindChild returns
		// null and the GetComponent call on it throws.
		backHeadImage = transform.FindChild("LeftPanel/IconInner/BackHeadImage").GetComponent<Image>();
		frontHeadImage = transform.FindChild("LeftPanel/IconInner/FrontHeadImage").GetComponent<Image>();
		magnifierImage = transform.FindChild("LeftPanel/Magnifier").GetComponent<Image>();
		detailButton = transform.FindChild("LeftPanel/DetailButton").GetComponent<Button>();
		titleText = transform.FindChild("TitlePanel/Title").GetComponent<Text>();
		buffImage = transform.FindChild("TitlePanel/BuffImage").GetComponent<Image>();
		// The buff icon starts hidden; subclasses show it when they have a sprite or a leveled
		// monster.
		buffImage.gameObject.SetActive(false);
		descriptionText = transform.FindChild("Description").GetComponent<Text>();

		confirmButton = transform.FindChild("RightPanel/ConfirmButton").GetComponent<Button>();
		overButton = transform.FindChild("RightPanel/OverButton").GetComponent<Button>();
		// The simple label and the price layout are both children of the confirm button, and the
		// two Set…ButtonLayout methods switch between them.
		simpleText = confirmButton.transform.FindChild("SimpleLayout").GetComponent<Text>();
		incrementText = confirmButton.transform.FindChild("PriceLayout/Text").GetComponent<Text>();
		moneyImage = confirmButton.transform.FindChild("PriceLayout/MoneyImage").GetComponent<Image>();
		priceText = confirmButton.transform.FindChild("PriceLayout/PriceText").GetComponent<Text>();

		progressBarImage = transform.FindChild("ProgressBar").GetComponent<Image>();
		progressBarFilledImage = transform.FindChild("ProgressBar/Filled").GetComponent<Image>();
		progressLeftText = transform.FindChild("ProgressBar/Filled/LeftText").GetComponent<Text>();
		progressRightText = transform.FindChild("ProgressBar/Filled/RightText").GetComponent<Text>();

		animator = transform.GetComponent<Animator>();

	}

	public void AddTrigger(EventTrigger trigger, EventTriggerType type, UnityAction<BaseEventData> call)
	{
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerUp;
		entry.callback.AddListener(call);
		trigger.triggers.Add(entry);
	}

	public void RemoveTrigger(EventTrigger trigger, EventTriggerType type)
	{
		// Removes every entry of that event type on the trigger, including any entries that other
		// code added.
		trigger.triggers.RemoveAll(entry => entry.eventID == type);
	}

	public virtual void OnEnable()
	{
		// Pairing this with RemoveTrigger in OnDisable keeps repeated enable and disable cycles
		// from stacking duplicate listeners.
		AddTrigger(confirmButton.GetComponent<EventTrigger>(), EventTriggerType.PointerUp, delegate
		{
			// The trigger callback runs whatever the Button's interactable flag is, so this check
			// is what keeps a disabled button from acting on a tap.
			if(confirmButton.interactable)
				TouchedConfirmButton();
		});
		AddTrigger(detailButton.GetComponent<EventTrigger>(), EventTriggerType.PointerUp, delegate
		{
			if (detailButton.interactable)
				TouchedDetailButton();
		});
	}

	public virtual void OnDisable()
	{
		RemoveTrigger(confirmButton.GetComponent<EventTrigger>(), EventTriggerType.PointerUp);
		RemoveTrigger(detailButton.GetComponent<EventTrigger>(), EventTriggerType.PointerUp);
	}

	public void SetActiveDetailButton(bool active)
	{
		detailButton.gameObject.SetActive(active);
		magnifierImage.gameObject.SetActive(active);
	}

	public virtual void SetPriceButtonLayout(string increment, double price, Datas.Player.Treasure treasureType = Datas.Player.Treasure.Gold)
	{
		moneyImage.gameObject.SetActive(true);
		moneyImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetTreasureSprite(treasureType);
		priceText.gameObject.SetActive(true);
		// Gold prices use the extended currency string; every other treasure uses the plain
		// currency format.
		if (treasureType == Datas.Player.Treasure.Gold)
		{
			priceText.text = CurrencyConverter.ToExtensionCurrencyString(price);
		}
		else
		{
			priceText.text = CurrencyConverter.ToCurrency(price);
		}
		
		// increment must not be null. An empty string recentres the money icon and the price
		// vertically at y 0 and hides the increment label.
		if (increment.Length != 0)
		{
			incrementText.gameObject.SetActive(true);
			incrementText.text = increment;
		}
		else
		{
			moneyImage.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(moneyImage.transform.GetComponent<RectTransform>().anchoredPosition.x, 0);
			priceText.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(priceText.transform.GetComponent<RectTransform>().anchoredPosition.x, 0);
			incrementText.gameObject.SetActive(false);
		}
		// Hides the simple label so only the price layout is visible; SetSimpleButtonLayout does
		// the reverse.
		simpleText.gameObject.SetActive(false);
	}

	public void SetSimpleButtonLayout(string text)
	{
		moneyImage.gameObject.SetActive(false);
		incrementText.gameObject.SetActive(false);
		priceText.gameObject.SetActive(false);
		simpleText.gameObject.SetActive(true);
		simpleText.text = text;
	}

	public void SetRedDescription(string title, string description, string subDescription)
	{
		titleText.text = title;
		// The sub-description goes on a second line and is wrapped in a rich-text colour tag; only
		// that line is coloured.
		descriptionText.text = description + "\n";
		descriptionText.text += "<color=#680000>" + subDescription + "</color>";
	}

	public void SetYellowDescription(string title, string description, string subDescription)
	{
		titleText.text = title;
		descriptionText.text = description + "\n";
		descriptionText.text += "<color=#fdc91e>" + subDescription + "</color>";
	}

	public void SetTwoYellowDescription(string title, string description, string subDescription)
	{
		titleText.text = title;
		// Unlike the other two variants, both lines here are coloured.
		descriptionText.text = "<color=#fdc91e>" + description + "</color>\n";
		descriptionText.text += "<color=#fdc91e>" + subDescription + "</color>";
	}

	public virtual void TouchedDetailButton()
	{
		TouchedDetailButtonEvent(this);
	}

	public virtual void TouchedConfirmButton()
	{
		// The hook fires before the refreshes, so a handler that changes the data or the balance
		// is reflected in the text and the button state that follow.
		animator.SetTrigger("Touched");
		TouchedConfirmButtonEvent(this);
		UpdateItemData();
		UpdateConfirmButtonState();
	}

	public void SetConfirmButtonInteractable(bool interactable)
	{
		confirmButton.interactable = interactable;
		// overButton is visible exactly when the confirm button is not interactable.
		overButton.gameObject.SetActive(!interactable);
	}

	public virtual void UpdateConfirmButtonState()
	{
		UpdateConfirmButtonStateEvent(this);
	}

	public virtual void UpdateItemData()
	{
		UpdateItemDataEvent(this);
	}
}
