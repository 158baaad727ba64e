/*
 * Places a tower floor's sprite in the tower and keeps its look in step with player upgrades.
 * SetActive stores the floor, pins z to 1, creates the floor's FloorUI label and then calls the
 * base setup. UpdateGameObject reparents, mirrors and stacks the sprite, refreshes the grade
 * sprite and then the label. The Player event handlers, subscribed only while enabled, re-run
 * UpdateGameObject when a remodeling upgrade or a fountain on this floor changes.
 */
using UnityEngine;
using Datas;


public class FloorSprite : UnitSprite {
    public Floor floor;
    public SpriteRenderer spriteRenderer;
    public SpriteRenderer topBarSpriteRenderer;
    FloorUI floorUI;

    protected override void InitObjects () {
        base.InitObjects ();
    }

    public override void SetActive (Unit unit) {
        this.floor = (Floor)unit;
        transform.position = new Vector3 (transform.position.x, transform.position.y, 1);

        // UpdateGameObject dereferences floorUI, so it must run only after this assignment.
        floorUI = FloorUI.Create (floor, transform, WorldManager.Instance.floorSize);

        base.SetActive (unit);
    }

    public void OnEnable () {
        Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevelEvent;
        Player.UpdatedUnitEvent += UpdatedUnitEvent;
    }

    public void OnDisable () {
        Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevelEvent;
        Player.UpdatedUnitEvent -= UpdatedUnitEvent;
    }

    public override void SetDeactive () {

        base.SetDeactive ();
    }

    void UpdatedUpgardeLevelEvent (string key, double level) {
        if ( key == "WallRemodeling" ||
            key == "PremiumRemodeling" )
            UpdateGameObject ();
    }
    void UpdatedUnitEvent (Unit unit) {
        if (unit is Structure == false)
            return;
        if (unit.floor != floor.floor)
            return;
        if (((Structure)unit).structureId == StructureBase.SpecialId.Fountain.ToString ())
            UpdateGameObject ();
    }

    public override Vector2 GetWorldSize () {
        Vector2 size = spriteRenderer.bounds.size;
        // The reported height includes the top bar above the main sprite.
        size.y += topBarSpriteRenderer.bounds.size.y;
        return size;
    }

    public override void UpdateGameObject () {
        transform.SetParent (WorldManager.Instance.towerTransform);
        // Odd floors are mirrored: floor 3 gives x scale -1, floor 2 gives 1; in C# -1 % 2 is -1,
        // so negative floors are never mirrored.
        transform.localScale = new Vector3 (floor.floor % 2 == 1 ? -1 : 1, 1, 1);
        // Floors stack by index: floor 2 with a floor height of 3 sits at y 6.
        transform.localPosition = new Vector3 (0, floor.floor * WorldManager.Instance.floorSize.y, 5);
        // Floor 0 and below keep their current sprite.
        if (floor.floor > 0) {
            floor.UpdateGrade ();
            spriteRenderer.sprite = ResourceManager.Instance.GetFloorSprite ((int)floor.grade);
        }

        floorUI.UpdateGameObject ();

        base.UpdateGameObject ();
    }
}
