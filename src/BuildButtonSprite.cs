/*
 * Structure button sprite of fixed one-unit size: a tap left of the button's origin opens the
 * monster list, and any other tap opens the structure list.
 */
using UnityEngine;

public class BuildButtonSprite : StructureSprite
{
	public GameObject buildPanel;
	public Transform buttonsTransform;
	
	protected override void Awake ()
	{
		buttonsTransform = transform.Find("Back");
	}
	
	public void TouchedStructureButton()
	{
		buildPanel.SetActive(true);
	}
	
	public override Vector2 GetWorldSize ()
	{
		return Vector2.one;
	}
	
	public override void OnMouseDownEvent (Vector3 mousePoint)
	{
		Vector3 mousePos = Camera.main.ScreenToWorldPoint(mousePoint);
		Vector3 buttonPosition = transform.TransformPoint(Vector3.zero);
		
		if(mousePos.x < buttonPosition.x)
		{
			SceneSingleton<BottomPanel>.Instance.ShowMonsterSelectionList(structure);
		}
		else
		{
			SceneSingleton<BottomPanel>.Instance.ShowStructureSelectionList(structure);
		}
	}
	
	public override void UpdateGameObject ()
	{
		// Multiplies the absolute x scale by the floor, takes that mod 2, and mirrors Back when
		// the result is nonzero: scale 1 on floor 3 gives 3 % 2 = 1, so x becomes -1.
		buttonsTransform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * unit.floor % 2f == 0f ? 1:-1, transform.localScale.y, transform.localScale.z);
		
		base.UpdateGameObject();
	}
}
