/*
 * Scene sprite for a structure that keeps a queue of creatures in structure.followers and a fixed
 * set of seats, held as structure.reservedSeats by index beside structureSeats. SetActive scans
 * the Seat children and sizes reservedSeats with one null per seat found, so the two lists stay in
 * step. Every 0.3 seconds a coroutine looks at the head of the queue. It drops the head if that
 * creature targets another structure, and seats it once it is within 0.1 of the entry point. The
 * success and fail animations store a callback, which an animation event later runs once.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Datas;

public class StructureSprite : UnitSprite
{
    public enum DoorType { Front, Side, FrontSide }
    public DoorType doorType;
    public enum AnimationType { Enter, Sit, RestSit, Eat, Buy, Lie, SitTrap }
    public AnimationType animationType;

    public SpriteRenderer backSpriteRenderer;
    public SpriteRenderer frontSpriteRenderer;
    Animator structureAnimator;

    /// <summary>
    /// Holds the callback until OnCompletedAnimationEvent runs it. Starting a second animation
    /// before that event replaces the earlier callback, so the earlier one never runs.
    /// </summary>
    System.Action animationCompleted;

    public Structure structure;
    public Collider2D waitingCollider;
    public List<StructureSeat> structureSeats;

    public StructureUI structureUI;

    static readonly string StructurePrefabPath = "Prefabs/Structure/";

    public Vector3 entryPoint
    {
        // The parent's x scale picks the side of the waiting line: positive takes bounds.max and
        // negative takes bounds.min. The world point is then changed to parent-local space so it
        // can be compared with a creature's local x. The getter needs a WaitingLine child, because
        // waitingCollider is only assigned when one exists.
        get
        {
            Vector3 point = transform.parent.localScale.x > 0 ? waitingCollider.bounds.max : waitingCollider.bounds.min;
            return transform.parent.InverseTransformPoint(point);
        }
    }

    /// <summary>
    /// Zero means no limit has been set, and SetActive then replaces it with the seat count.
    /// </summary>
    public int followingLimit = 0;

    public static StructureSprite InstantiateSprite(Structure unit)
    {
        return InstantiateSprite<StructureSprite>(StructurePrefabPath + unit.structureId, unit);
    }

    protected override void InitObjects()
    {
        // Back and Front children must exist, or GetComponent is called on a null Transform.
        backSpriteRenderer = transform.FindChild("Back").GetComponent<SpriteRenderer>();
        frontSpriteRenderer = transform.FindChild("Front").GetComponent<SpriteRenderer>();
        structureAnimator = transform.GetComponent<Animator>();
        Transform waitingTransform = transform.FindChild("WaitingLine");
        if (waitingTransform != null)
        {
            waitingCollider = waitingTransform.GetComponent<Collider2D>();
        }

        base.InitObjects();
    }

    void Start()
    {
        StartCoroutine(CheckWaitingCreature());
        StartCoroutine(ControlCreatures());
    }

    public override void SetActive(Unit unit)
    {
        // A null argument reuses the current structure, and the parameterless SetActive relies on
        // this.
        if (unit == null)
            unit = structure;

        structure = (Structure)unit;

        if (structureUI == null && structure.type != StructureBase.Type.BuildButton)
            structureUI = StructureUI.Create(structure, this.transform, GetWorldSize());

        structureSeats = new List<StructureSeat>();
        // Earlier reservations are dropped without the creatures being told. Seats Seat0 to Seat2
        // that are missing are skipped, so the seat list is compacted and reservedSeats gains one
        // null per seat found.
        structure.reservedSeats.Clear();
        for (int i = 0; i < 3; i++)
        {
            Transform seatTransform = transform.FindChild("Seat" + i);
            if (seatTransform != null)
            {
                structureSeats.Add(seatTransform.GetComponent<StructureSeat>());
                structure.reservedSeats.Add(null);
            }
        }

        //check follower limit
        if (followingLimit == 0)
            followingLimit = structureSeats.Count;

        transform.position = new Vector3(transform.position.x, transform.position.y, 4f);

        base.SetActive(unit);
    }

    public void SetActive()
    {
        SetActive(structure);
    }

    public override void SetDeactive()
    {
        //stop all resident
        Creature[] followers = new Creature[structure.followers.Count];
        structure.followers.CopyTo(followers, 0);
        foreach (Creature entry in followers)
        {
            if (entry != null && entry.creatureSprite != null)
                ((HeroSprite)entry.creatureSprite).StopToIdle();
        }

        Creature[] reservedSeats = new Creature[structure.reservedSeats.Count];
        structure.reservedSeats.CopyTo(reservedSeats);
        foreach (Creature creature in reservedSeats)
        {
            if (creature != null && creature.creatureSprite != null)
                ((HeroSprite)creature.creatureSprite).StopToIdle();
        }

        base.SetDeactive();
    }

    public override void UpdateGameObject()
    {
        if (structureUI != null)
            structureUI.UpdateGameObject();

        // The unit's play state switches both renderers and the animator's Active flag together.
        if (unit.isPlay())
        {
            if (backSpriteRenderer != null)
                backSpriteRenderer.enabled = true;
            if (frontSpriteRenderer != null)
                frontSpriteRenderer.enabled = true;
            if (structureAnimator != null)
                structureAnimator.SetBool("Active", true);
        }
        else
        {
            if (backSpriteRenderer != null)
                backSpriteRenderer.enabled = false;
            if (frontSpriteRenderer != null)
                frontSpriteRenderer.enabled = false;
            if (structureAnimator != null)
                structureAnimator.SetBool("Active", false);
        }

        base.UpdateGameObject();
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
        if (structureUI != null)
            structureUI.gameObject.DestroyAPS();
        structureUI = null;
    }

    IEnumerator CheckWaitingCreature()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.3f);
            Creature firstFollower = GetFirstFollower();
            if (firstFollower != null)
            {
                if (firstFollower.targetStructure != structure)
                {
                    // The continue skips the seat check, so at most one head is handled each tick.
                    RemoveCreature(firstFollower);
                    continue;
                }

                // If ReserveSeat fails because every seat is taken, the head stays queued and is
                // tried again on the next tick.
                if (Mathf.Abs(entryPoint.x - firstFollower.x) <= 0.1f)
                {
                    ReserveSeat(firstFollower);
                }
            }
        }
    }

    IEnumerator ControlCreatures()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void AddFollowing(Creature target)
    {
        // Removing first means a creature is never queued twice, or queued while it also holds a
        // seat.
        RemoveCreature(target);
        structure.followers.AddLast(target);
    }

    public int GetEmptySeatCount()
    {
        int emptySeatCount = 0;
        for (int i = 0; i < structure.reservedSeats.Count; i++)
        {
            // A seat counts as empty when its slot is null or when the occupant's targetStructure
            // is null.
            if (structure.reservedSeats[i] == null || structure.reservedSeats[i].targetStructure == null)
                emptySeatCount++;
        }
        return emptySeatCount;
    }

    public bool ReserveSeat(Creature target)
    {
        for (int i = 0; i < structure.reservedSeats.Count; i++)
        {
            if (structure.reservedSeats[i] == null || structure.reservedSeats[i].targetStructure == null)
            {
                // The target's earlier slot or queue entry is cleared before it takes the first
                // free index.
                RemoveCreature(target);
                structure.reservedSeats[i] = target;
                target.creatureSprite.InStructure();
                return true;
            }
        }
        return false;
    }

    public int IndexOfReservedSeat(Creature target)
    {
        return structure.reservedSeats.IndexOf(target);
    }

    public StructureSeat GetStructureSeat(Creature target)
    {
        int reserveSeatIndex = IndexOfReservedSeat(target);
        // The index maps straight into structureSeats because both lists were built together.
        if (reserveSeatIndex >= 0)
            return structureSeats[reserveSeatIndex];
        return null;
    }
    
    public void RemoveCreature(Creature target)
    {
        int reserveSeatIndex = IndexOfReservedSeat(target);
        if (reserveSeatIndex >= 0)
        {
            structure.reservedSeats[reserveSeatIndex] = null;
            structureSeats[reserveSeatIndex].SetSeatState(StructureSeat.SeatState.Idle);
        }

        structure.followers.Remove(target);
    }

    /// <summary>
    /// Returns the creature queued behind the target, or null if the target is last or not queued.
    /// </summary>
    public Creature GetFollower(Creature target)
    {
        LinkedListNode<Creature> followerNode = structure.followers.Find(target);
        if (followerNode == null || followerNode.Next == null)
            return null;
        return followerNode.Next.Value;
    }

    /// <summary>
    /// Returns the creature queued ahead of the target, or null if the target is first or not
    /// queued.
    /// </summary>
    public Creature GetFollowing(Creature target)
    {
        LinkedListNode<Creature> followerNode = structure.followers.Find(target);
        if (followerNode == null || followerNode.Previous == null)
            return null;
        return followerNode.Previous.Value;
    }

    public Creature GetLastFollower()
    {
        LinkedListNode<Creature> lastNode = structure.followers.Last;
        if (lastNode == null)
            return null;
        return lastNode.Value;
    }

    public Creature GetFirstFollower()
    {
        LinkedListNode<Creature> firstNode = structure.followers.First;
        if (firstNode == null)
            return null;
        return firstNode.Value;
    }

    public bool CanFollow(Creature creature)
    {
        if (structure.isPlay() && creature.isPlay())
        {
            Creature lastFollower = GetLastFollower();
            // The queue may grow up to the limit plus the empty seats. With a limit of 3 and 1
            // empty seat, 3 followers still allow one more, since 3 < 4.
            if (structure.followers.Count < (followingLimit + GetEmptySeatCount()))
            {
                // A creature may join only an empty queue, or one whose last member has a greater
                // x.
                if (lastFollower == null || lastFollower.x > creature.x)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override Vector2 GetWorldSize()
    {
        // A renderer with no sprite counts as zero size, and width and height are maxed
        // separately. Back 2x1 and front 1.5x3 give 2x3.
        Vector2 backSize = backSpriteRenderer.sprite != null ? backSpriteRenderer.bounds.size : Vector2.zero;
        Vector2 frontSize = frontSpriteRenderer.sprite != null ? frontSpriteRenderer.bounds.size : Vector2.zero;

        Vector2 boundSize = new Vector2(backSize.x > frontSize.x ? backSize.x : frontSize.x, backSize.y > frontSize.y ? backSize.y : frontSize.y);

        return boundSize;
    }

    public override void OnMouseDownEvent(Vector3 mousePoint)
    {
        TowerCanvas canvas = TowerCanvas.Instance;
        // A tap toggles the popup: it hides when the popup already shows this structure, and
        // otherwise shows at the top point.
        if (canvas.structurePopupUI.structure == structure)
            canvas.structurePopupUI.Hide();
        else
            canvas.structurePopupUI.Show(structure, topPointTransform);
    }

    public void StartSuccessAnimation(System.Action completed)
    {
        animationCompleted = completed;
        structureAnimator.SetTrigger("Success");
    }

    public void StartFailAnimation(System.Action completed)
    {
        animationCompleted = completed;
        structureAnimator.SetTrigger("Fail");
    }

    public void OnCompletedAnimationEvent()
    {
        if (animationCompleted != null)
        {
            animationCompleted();
            // The callback is cleared after it runs, so a repeated event does nothing.
            animationCompleted = null;
        }
    }

    protected override void CompleteBuild()
    {
        // When a Fountain finishes building, the whole floor sprite is refreshed as well as this
        // one.
        if (structure.structureId == StructureBase.SpecialId.Fountain.ToString())
            DataManager.Instance.player.GetFloor(structure.floor).sprite.UpdateGameObject();
        base.CompleteBuild();
    }
}
