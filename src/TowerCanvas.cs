/*
 * Prepares the tower's world-anchored UI canvas. At Start it finds the back, middle and front
 * layer children and sets the canvas mode. It then measures how many screen pixels and how many
 * canvas units one world unit spans, which BottomPanel uses to convert heights. Each Instantiate
 * method takes a pooled object by name and parents it under a layer: balloons and floors go under
 * back, creature and structure UI under middle, and gold-up under front. The object is then reset
 * to unit scale at the layer origin.
 */
using UnityEngine;
using UnityEngine.UI;

public class TowerCanvas : SceneSingleton<TowerCanvas>
{
    public Vector3 worldToScreen;   // 월드상 1거리가 스크린상 얼마나 되는지
    public Vector2 worldToCanvas;   // 월드상 1거리가 캔버스상 얼마나 되는지

    public HeroPopupUI heroPopupUI;
    public MonsterPopupUI monsterPopupUI;
    public StructurePopupUI structurePopupUI;

    public Transform backUI;
    public Transform middleUI;
    public Transform frontUI;

	void Start ()
    {
        backUI = transform.FindChild("BackUI");
        middleUI = transform.FindChild("MiddleUI");
        frontUI = transform.FindChild("FrontUI");

        Canvas canvas = GetComponent<Canvas>();
        // With no camera assigned, Unity draws a Screen Space - Camera canvas as an overlay.
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = null;

        // The scaler is searched on this object and its parents; its reference resolution sets the
        // canvas unit size used below.
        CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler>();

        // 스크린상 월드 길이1이 몇인지 구함
        worldToScreen = Camera.main.WorldToScreenPoint(Vector3.one) - Camera.main.WorldToScreenPoint(Vector3.zero);

        // 스크린상 길이가 캔버스상 몇인지 구함
        worldToCanvas.x = worldToScreen.x * canvasScaler.referenceResolution.x / Screen.width;
        // Pixels are rescaled per axis to the reference resolution. For example, 100 pixels on a
        // 1080-wide screen with a 720 reference width gives about 66.7 canvas units.
        worldToCanvas.y = worldToScreen.y * canvasScaler.referenceResolution.y / Screen.height;
	}
	
	void Update ()
    {
	
	}

    public GameObject InstantiateSayBalloonUI()
    {
        GameObject uiObject = PoolingSystem.Instance.InstantiateAPS("SayBalloonUI");
        // Passing false keeps local values; scale and position are then reset so the object starts
        // at the layer origin at unit scale.
        uiObject.transform.SetParent(backUI, false);
        uiObject.transform.localScale = Vector3.one;
        uiObject.transform.localPosition = Vector3.zero;
        return uiObject;
    }

    public GameObject InstantiateCreatureUI()
    {
        GameObject uiObject = PoolingSystem.Instance.InstantiateAPS("CreatureUI");
        uiObject.transform.SetParent(middleUI, false);
        uiObject.transform.localScale = Vector3.one;
        uiObject.transform.localPosition = Vector3.zero;
        return uiObject;
    }

    public GameObject InstantiateStructureUI()
    {
        GameObject uiObject = PoolingSystem.Instance.InstantiateAPS("StructureUI");
        uiObject.transform.SetParent(middleUI, false);
        uiObject.transform.localScale = Vector3.one;
        uiObject.transform.localPosition = Vector3.zero;
        return uiObject;
    }

    public GameObject InstantiateFloorUI()
    {
        GameObject uiObject = PoolingSystem.Instance.InstantiateAPS("FloorUI");
        uiObject.transform.SetParent(backUI, false);
        uiObject.transform.localScale = Vector3.one;
        uiObject.transform.localPosition = Vector3.zero;
        return uiObject;
    }

    public GameObject InstantiateGoldUpUI()
    {
        GameObject uiObject = PoolingSystem.Instance.InstantiateAPS("GoldUpUI");
        uiObject.transform.SetParent(frontUI, false);
        uiObject.transform.localScale = Vector3.one;
        uiObject.transform.localPosition = Vector3.zero;
        return uiObject;
    }
}
