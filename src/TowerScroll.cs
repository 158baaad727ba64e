using UnityEngine;
using UnityEngine.EventSystems;
using Datas;

/// <summary>
/// Drags the main camera vertically between GetMinCameraY and GetMaxCameraY. Dragging or flinging
/// past a bound is allowed with resistance, and Update springs the camera back.
/// </summary>
public class TowerScroll : SceneSingleton<TowerScroll>, IPointerDownHandler, IPointerUpHandler, IDragHandler, ICancelHandler
{
    float scrollingBottom = -0.7f;   // 일층으로 스크롤시 뿌연 꼭대기가 조금 보이도록
    float scrollingTop = 6.0f;     // 꼭대기 층으로 스크롤시 캐릭이 앉아있는 원형 동그라미가 잘 보이도록

    bool isScrolling;               // 스크롤링 관련
    bool isDragging;                // 드레깅 됐는지 체크, OnPointerDown 에서 true, OnPointerUp, OnCancel 에서 false
    Vector3 oriCameraPosition;      // 드레깅 시작시의 카메라 위치
    Vector3 dragStartPosition;      // 드레깅 시작시의 드레깅 마우스 위치
    float lastScrollDistance;       // 스크롤 이동거리
    float lerpTargetY;              // 스크롤시 도착위치

    void Start()
    {
        lerpTargetY = Camera.main.transform.position.y;
    }

    // 카메라의 최저위치를 리턴
    float GetMinCameraY()
    {
        // For example, with a bottom panel 2 units tall and orthographicSize 5, the minimum is
        // -0.7 - 2 + 5 = 2.3. A taller panel lets the camera go lower so the first floor sits
        // above the panel.
        return scrollingBottom - SceneSingleton<BottomPanel>.Instance.currentBottomHeight + Camera.main.orthographicSize;
    }

    // 카메라의 최대위치를 리턴
    float GetMaxCameraY()
    {
        // 꼭대기층이 1층이므록 하나더 해 주어야 함
        return scrollingTop + SceneSingleton<WorldManager>.Instance.floorSize.y * (SceneSingleton<DataManager>.Instance.player.GetTopFloor() + 1) - Camera.main.orthographicSize;
    }

    // 입력 장치(마우스의 왼쪽 버튼 또는 터치스크린의 접촉)이 눌러졌을 때 발생
    public void OnPointerDown(PointerEventData eventData)
    {
        isDragging = true;
        lastScrollDistance = 0.0f;

        oriCameraPosition = Camera.main.transform.position;
        // Viewport coordinates make the drag distance independent of screen resolution.
        dragStartPosition = Camera.main.ScreenToViewportPoint(eventData.position);
    }

    // 마우스 드래깅중
    // 마우스 드래깅시 스크롤뷰처럼 보이도록 하기 위해 
    // 드래깅 시작 마우스 위치에서 현재 마우스위치까지의 이동거리를 구하고 그 거리만큼 카메라 위치를 이동시킴
    public void OnDrag(PointerEventData eventData)
    {
        Vector3 distance = Camera.main.ScreenToViewportPoint(eventData.position) - dragStartPosition;
        // The viewport is 2 * orthographicSize world units tall. With size 5, a 0.1 viewport move
        // upward moves the camera 1 unit down.
        float y = -distance.y * (Camera.main.orthographicSize * 2);    // 마우스가 이동한 m유니티단위 거리
        Vector3 position = new Vector3(oriCameraPosition.x, oriCameraPosition.y + y, oriCameraPosition.z);

        // 카메라가 화면의 하단에 걸치지 않도록
        float bottomOvershoot = position.y - GetMinCameraY();
        if (bottomOvershoot < 0)
        {
            // Overshoot past the bound is halved to give resistance. Being 1 unit past shows as
            // 0.5.
            position.y -= bottomOvershoot / 2;
        }

        // 카메라가 꼭대기에 걸치지 않도록
        float topOvershoot = position.y - GetMaxCameraY();
        if (topOvershoot > 0)
        {
            position.y -= topOvershoot / 2;
        }

        // This is only the movement since the previous drag event, not the whole drag. OnPointerUp
        // uses it as the fling speed.
        lastScrollDistance = position.y - Camera.main.transform.position.y;
        Camera.main.transform.position = position;
    }

    // 입력 장치(마우스의 왼쪽 버튼 또는 터치스크린의 접촉)이 리리즈가 되었을 때 발생
    public void OnPointerUp(PointerEventData eventData)
    {
        // Clear isDragging first, otherwise Update would never start the lerp.
        OnCancel(eventData);
        isScrolling = true;
        // The fling travels five times the last frame's movement. If the target lands past a bound
        // it is pulled halfway back toward that bound. If the camera was already past the bound,
        // only half the fling is kept.
        float distance = lastScrollDistance * 5.0f;     // 뒤로 밀리는 효과
        lerpTargetY = Camera.main.transform.position.y + distance;
        if (lerpTargetY < GetMinCameraY())
        {
            if (Camera.main.transform.position.y < GetMinCameraY())
            {
                // 이미 최저 위치에 있다면 좀더 훨씬 뒤로 밀려보임
                lerpTargetY -= distance / 2;
            }
            else
            {
                lerpTargetY -= (lerpTargetY - GetMinCameraY()) / 2;
            }
        }

        if (lerpTargetY > GetMaxCameraY())
        {
            if (Camera.main.transform.position.y > GetMaxCameraY())
            {
                // 이미 최고 위치에 있다면 좀더 훨씬 뒤로 밀려보임
                lerpTargetY -= distance / 2;
            }
            else
            {
                lerpTargetY -= (lerpTargetY - GetMaxCameraY()) / 2;
            }
        }
    }

    // 시스템에서 입력 취소를 대리로할 때 발생
    public void OnCancel(BaseEventData eventData)
    {
        isDragging = false;
    }

    void Update()
    {
        if (isScrolling)
        {
            if (!isDragging)
            {
                LerpTo(lerpTargetY);
                // On arrival, an out-of-range target is replaced by the nearest bound, so an
                // overshoot plays out and then springs back. Scrolling stops only once the target
                // is in range.
                if (Mathf.Abs(Camera.main.transform.position.y - lerpTargetY) < 0.01f)
                {
                    Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, lerpTargetY, Camera.main.transform.position.z);
                    if (lerpTargetY < GetMinCameraY())
                    {
                        lerpTargetY = GetMinCameraY();
                    }
                    else if (lerpTargetY > GetMaxCameraY())
                    {
                        lerpTargetY = GetMaxCameraY();
                    }
                    else
                    {
                        isScrolling = false;
                    }
                }
            }
        }
    }

    void LerpTo(float targetY)
    {
        float speed = 10.0f;
        // Overshoot and spring-back run at three times the normal speed.
        if (lerpTargetY < GetMinCameraY() || lerpTargetY > GetMaxCameraY())
        {
            speed = 30.0f;
        }

        // Mathf.Lerp clamps t to 0..1. At 60 fps and speed 10 each frame covers about 17% of the
        // remaining distance. Frames longer than 0.1 s jump straight to the target.
        float y = Mathf.Lerp(Camera.main.transform.position.y, targetY, Time.deltaTime * speed);
        Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, y, Camera.main.transform.position.z);
    }

    public void MoveTo(float targetY)
    {
        // Targets are clamped first, so programmatic moves never overshoot.
        if (targetY < GetMinCameraY())
        {
            targetY = GetMinCameraY();
        }

        if (targetY > GetMaxCameraY())
        {
            targetY = GetMaxCameraY();
        }

        lerpTargetY = targetY;
        isScrolling = true;
    }

    public void MoveToFloor(int floor)
    {
        // Valid floors are 0 to the top floor inclusive. Any other floor is ignored.
        if (floor < SceneSingleton<DataManager>.Instance.player.GetTopFloor() + 1 && floor >= 0)
        {
            float targetY = SceneSingleton<WorldManager>.Instance.floorSize.y * floor;
            MoveTo(targetY);
        }
    }

    public void Stabilize()
    {
        // Restarts the Update loop with the same target. When the bottom panel height has changed,
        // the camera is pulled back inside the new range.
        isScrolling = true;
    }
}
