/*
 * Base for scene objects tied to a Unit. A factory either loads a resource prefab or takes a
 * pooled object, makes sure it is initialised, and activates it. Activation links the unit and
 * sprite both ways, registers the unit with the player and places the object under the tower or
 * its floor. While remainBuildDelay is positive, a coroutine counts it down, then calls
 * CompleteBuild and refreshes. SetDeactive undoes the registration and either returns the object
 * to the pool or destroys it.
 */
using UnityEngine;
using Datas;
using System.Collections;


public class UnitSprite : MonoBehaviour
{
    protected Unit unit;
    protected bool isPooled;
    protected DataManager dataManager { get { return DataManager.Instance; } }

    public bool isInit = false;

    public Transform topPointTransform;

    protected virtual void Awake()
    {
        // The isInit flag stops InitObjects running twice, since both Awake and InstantiateSprite
        // can call it.
        if (isInit == false)
            InitObjects();
    }

    protected virtual void InitObjects()
    {
        topPointTransform = transform.FindChild("TopPoint");

        isInit = true;
    }

    public static T InstantiateSprite<T>(string path, Unit unit) where T : UnitSprite
    {
        GameObject go = Instantiate(Resources.Load<GameObject>(path));
        T sprite = go.GetComponent<T>();
        sprite.isPooled = false;

        if (sprite.isInit == false)
            sprite.InitObjects();

        sprite.SetActive(unit);

        return sprite;
    }

    public static T PooledSprite<T>(string itemType, Unit unit) where T : UnitSprite
    {
        GameObject go = PoolingSystem.Instance.GetPooledItem(itemType);
        T sprite = go.GetComponent<T>();
        sprite.isPooled = true;
        
        // Pooled sprites always run InitObjects again, unlike those made by InstantiateSprite.
        sprite.InitObjects();
        sprite.SetActive(unit);

        return sprite;
    }

    public virtual void SetActive(Unit unit)
    {
        this.unit = unit;
        unit.sprite = this;
        gameObject.SetActive(true);
        DataManager.Instance.player.AddUnit(unit);
        UpdateGameObject();
    }

    public virtual void SetDeactive()
    {
        if (unit != null)
        {
            DataManager.Instance.player.RemoveUnit(unit);
            unit.sprite = null;
        }

        if (isPooled)
        {
            // Pooled objects go back through DestroyAPS and are reparented under the pool object.
            gameObject.DestroyAPS();
            gameObject.transform.SetParent(PoolingSystem.Instance.transform);
        }
        else
        {
            Destroy(gameObject);
        }

    }

    protected virtual void CompleteBuild()
    {
    }

    public virtual void UpdateGameObject()
    {
        if (unit is Floor)
        {
            transform.SetParent(WorldManager.Instance.towerTransform);
        }
        else
        {
            Floor floor = DataManager.Instance.player.GetFloor(unit.floor);
            FloorSprite floorSprite = (FloorSprite)floor.sprite;
            transform.SetParent(floorSprite.transform);
            // The sign of the x scale comes from unit.direction: a scale of -2 with direction 1
            // becomes 2, and with direction -1 becomes -2.
            transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * unit.direction, transform.localScale.y, transform.localScale.z);
            transform.localPosition = new Vector3(unit.x, unit.y, transform.localPosition.z);

            // Moves the top point to the sprite's local height, so it sits on top of the sprite.
            topPointTransform.localPosition = new Vector3(topPointTransform.localPosition.x, GetLocalSize().y, topPointTransform.localPosition.z);
        }


        if (unit.remainBuildDelay > 0)
        {
            // StartBuild ends by calling this method with the delay at zero, so that call starts
            // no new countdown.
            StartCoroutine(StartBuild());
        }
    }


    public virtual Vector2 GetTextureSize()
    {
        Vector2 worldSize = GetWorldSize();
        // Divides by worldToCanvas, the reverse of the multiplication StructureUI.Create uses.
        return new Vector2(worldSize.x / TowerCanvas.Instance.worldToCanvas.x, worldSize.y / TowerCanvas.Instance.worldToCanvas.y);
    }

    public virtual Vector2 GetWorldSize()
    {
        return Vector2.one;
    }

    public virtual Vector2 GetLocalSize()
    {
        Vector2 worldSize = GetWorldSize();
        // A world size of 3x2 with a local scale of (-1.5, 1) gives (-2, 2), so a mirrored sprite
        // gets a negative width.
        Vector2 localSize = new Vector2(worldSize.x / transform.localScale.x, worldSize.y / transform.localScale.y);
        return localSize;
    }

    public virtual void OnMouseDownEvent(Vector3 mousePoint)
    {
    }

    IEnumerator StartBuild()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);

            // A delay of 0.25 goes to 0.15, then 0.05, then -0.05, which is clamped to 0 on the
            // third tick.
            unit.remainBuildDelay -= 0.1f;

            if (unit.remainBuildDelay <= 0)
            {
                unit.remainBuildDelay = 0;
                CompleteBuild();
                UpdateGameObject();
                break;
            }
        }
    }
}
