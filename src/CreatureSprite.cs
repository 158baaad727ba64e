/*
 * Drives a walking creature in the tower. SetActive binds the creature data, builds its floating
 * UI and sizes the collider, and Update moves it toward creature.targetX each frame, copying the
 * position back into the data. Floors run in alternating directions, so a side wall moves the
 * creature up or down one floor. Leaving the valid floor range or touching Exit reverses it.
 * Speech balloons are timed, drawn from scripts by chance and rate-limited by sayElapseTime;
 * creature is null after SetDeactive, which Update checks.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;

public class CreatureSprite : UnitSprite, IPointerClickHandler
{
	public Datas.Creature creature {get; private set;}
	public CreatureUI creatureUI;
	public SayBalloonUI sayBalloonUI;
	private Coroutine sayCoroutine;
	/// <summary>
	/// Seconds since a balloon was last visible: Update resets it to 0 while one is shown, and the
	/// scripted Say compares it with its elapseTime.
	/// </summary>
	public float sayElapseTime = 0f;
	/// <summary>
	/// Counts down to 0 in Update; CreatureUI shows the tomb progress only while this is 0.
	/// </summary>
	public float damagedDelayTime = 0f;
	
	public Transform bodyTransform;
	public SpriteRenderer buffEffectSpriteRenderer;
	
	public Collider2D	myCollider2D	{ get; private set; }
	public Rigidbody2D	myRigidbody2D	{ get; private set; }
	public Animator		animator		{ get; private set; }
	
	protected override void InitObjects ()
	{
		myCollider2D = GetComponent<Collider2D>();
		myRigidbody2D = GetComponent<Rigidbody2D>();
		animator = GetComponent<Animator>();
		
		bodyTransform = transform.FindChild("Body");
		buffEffectSpriteRenderer = transform.FindChild("BuffEffect").GetComponent<SpriteRenderer>();
		
		base.InitObjects();
	}
	
	public void OnPointerClick (PointerEventData eventData)
	{
		Debug.Log("OnPointerClick " + gameObject.name);
	}
	
	public override void SetActive (Datas.Unit unit)
	{
		creature = (Datas.Creature)unit;
		
		creatureUI = CreatureUI.Create(creature, transform, GetWorldSize());
		
		Vector2 size = GetWorldSize();
		// The collider rises from the pivot: for a size of (1, 2) the offset is (0, 1), a circle
		// gets radius 1 and a box gets size (1, 2).
		myCollider2D.offset = new Vector2(0f, size.y / 2f);
		if(myCollider2D is CircleCollider2D)	((CircleCollider2D)myCollider2D).radius = myCollider2D.offset.y;
		else if(myCollider2D is BoxCollider2D)	((BoxCollider2D)myCollider2D).size = new Vector2(size.x, size.y);
		
		// Fixed depth 3 for the body; the buff effect is placed at mid height and at world z -1.
		transform.position = new Vector3(transform.position.x, transform.position.y, 3f);
		buffEffectSpriteRenderer.transform.localPosition = new Vector3(0f, size.y / 2f, 0f);
		buffEffectSpriteRenderer.transform.position = new Vector3(buffEffectSpriteRenderer.transform.position.x, buffEffectSpriteRenderer.transform.position.y, -1f);
		
		base.SetActive(unit);
	}

	public override void SetDeactive ()
	{
		creature = null;
		base.SetDeactive();
	}
	
	public override void UpdateGameObject ()
	{
		if(creatureUI != null)
			creatureUI.UpdateGameObject();
		
		base.UpdateGameObject();
	}
	
	protected virtual void OnEnable ()
	{
	}
	
	protected virtual void OnDisable ()
	{
		if(creatureUI != null)
			creatureUI.gameObject.DestroyAPS();
		
		if(sayBalloonUI != null)
			sayBalloonUI.gameObject.DestroyAPS();
		
		creatureUI		= null;
		sayBalloonUI	= null;
	}
	
	#region Move
	
	public void MoveToTarget (float deltaTime)
	{
		float length = creature.targetX - transform.localPosition.x;
		// Speed scales with the remaining distance and is clamped to [-1, 1]. With 0.1 units to go
		// the ratio is 0.5, half of moveMaxSpeed, so the creature slows over the last 0.2 units;
		// float.MaxValue targets always clamp to full speed.
		float speedRatio = length *  5f;
		if(speedRatio > 1f)		speedRatio = 1f;
		if(speedRatio < -1f)	speedRatio = -1f;
		SetSpeedRatio(speedRatio);
		
		if(creature.currentMoveSpeed != 0f)
		{
			transform.localPosition += new Vector3(creature.currentMoveSpeed * deltaTime * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed, 0f, 0f);
		}
		
		creature.x = transform.localPosition.x;
		creature.y = transform.localPosition.y;
	}
	
	protected virtual void Update()
	{
		if(creature == null)
			return;
		
		if(damagedDelayTime > 0f)
		{
			damagedDelayTime -= Time.deltaTime;
			if(damagedDelayTime < 0f)
			{
				damagedDelayTime = 0f;
			}
		}

		if(sayBalloonUI != null)
		{
			sayElapseTime = 0f;
		}
		else
		{
			sayElapseTime += Time.deltaTime;
		}

		if(creature.status == Datas.Creature.Status.Walk)
		{
			// Within 0.01 of the target the creature snaps onto it and goes idle, and the
			// MoveToTarget call that follows then sees zero distance.
			if(Mathf.Abs(transform.localPosition.x - creature.targetX) < 0.01f)
			{
				transform.localPosition = new Vector3(creature.targetX, transform.localPosition.y, transform.localPosition.z);
				StopToIdle();
			}
			
			MoveToTarget(Time.deltaTime);
		}
	}
	
	public virtual void StopToIdle()
	{
		creature.status = Datas.Creature.Status.Idle;
		SetSpeedRatio(0f);
	}

	public virtual void SetSpeedRatio(float ratio)
	{
		creature.currentMoveSpeed = creature.moveMaxSpeed * ratio;
	}
	
	public virtual void ArrivedEndOfTower()
	{
		ReverseDirection();
	}
	
	public void ReverseDirection()
	{
		creature.direction = (creature.direction < 0) ? 1 : -1;
		UpdateGameObject();
		
		WalkToEnd();
	}
	
	public virtual bool MoveToFloor(int floor)
	{
		if(floor < 0 || floor > SceneSingleton<Datas.DataManager>.Instance.player.GetTopFloor())
			return false;
		
		creature.floor = floor;
		UpdateGameObject();
		
		return true;
	}
	
	public void MoveToFloorStart()
	{
		creature.x = SceneSingleton<WorldManager>.Instance.leftWall.transform.localPosition.x + 0.8f;
		creature.y = 0;
	
		UpdateGameObject();
	}
	
	public void MoveToFloorEnd()
	{
		creature.x = SceneSingleton<WorldManager>.Instance.rightWall.transform.localPosition.x - 0.8f;
		creature.y = 0.7f;
	
		UpdateGameObject();
	}

	public override void OnMouseDownEvent (Vector3 mousePoint)
	{
	}

	#endregion

	#region Physics
	#region Trigger

	public virtual void OnTriggerEnter2D(Collider2D other)
	{
		if(other.gameObject.name == "Exit")
			ArrivedEndOfTower();
	}
	
	public virtual void OnTriggerStay2D(Collider2D other)
	{
	}

	#endregion

	#region Collision
	
	
	public virtual void OnCollisionEnter2D(Collision2D other)
	{
		if(creature == null)
			return;

		if(other.gameObject.name == "LeftWall" || other.gameObject.name == "RightWall")
		{
			// diff combines direction with floor parity, since floors alternate. Direction 1 into
			// RightWall on floor 0 gives diff 1 and floorUnit 1, so the creature climbs to floor 1
			// and starts at the left. Direction -1 into LeftWall on floor 2 gives diff -1 and
			// floorUnit -1, so it drops to floor 1 at the end. Floor -1 is rejected and the
			// creature turns around. A wall that matches neither case leaves floorUnit 0 and
			// nothing happens.
			int diff = creature.direction * ((creature.floor % 2 == 0) ? 1 : -1);
			int floorUnit = 0;
			if(diff > 0 && other.gameObject.name == "RightWall")
			{
				floorUnit = (creature.floor % 2 != 0) ? -1 : 1;
			}
			
			if(diff < 0 && other.gameObject.name == "LeftWall")
			{
				floorUnit = (creature.floor % 2 != 0) ? 1 : -1;
			}
			
			if(floorUnit > 0)
			{
				if(MoveToFloor(creature.floor + floorUnit))
				{
					MoveToFloorStart();
				}
				else
				{
					ArrivedEndOfTower();
				}
			}
			
			if(floorUnit < 0)
			{
				if(MoveToFloor(creature.floor + floorUnit))
				{
					MoveToFloorEnd();
				}
				else
				{
					ArrivedEndOfTower();
				}
			}
		}
	}
	
	public virtual void OnCollisionStay2D(Collision2D other)
	{
		if(other.gameObject.name == "StairLine" && creature.direction > 0)
		{
			// Pushes the creature up the stairs while its direction is positive, toward +x on even
			// floors and -x on odd ones, with magnitude 13 per axis.
			myRigidbody2D.AddForce(new Vector2(creature.floor % 2 == 0 ?  1 : -1, 1f) * 13f);
		}
	}

	#endregion
	#endregion


	public void EnablePhysics(bool enable)
	{
		myRigidbody2D.isKinematic = !enable;
		myCollider2D.enabled = enable;
	}
	
	#region  Action

	public void Walk(float targetX = 0)
	{
		if(creature.isPlay())
		{
			// A target of 0 means no target: float.MaxValue times direction keeps the creature
			// walking until a wall or Exit redirects it.
			if(targetX == 0)	targetX = float.MaxValue * creature.direction;
			
			creature.targetX = targetX;
			creature.status = Datas.Creature.Status.Walk;
		}
	}
	
	public void WalkToEnd(int direction = 0)
	{
		if(creature.isPlay())
		{
			if(direction != 0)
			{
				creature.direction = direction;
				UpdateGameObject();
			}
			
			Walk();
		}
	}

	public void InStructure()
	{
		creature.status = Datas.Creature.Status.InStructure;
	}
	

	public virtual void TakeDamage(double attack)
	{
		// Ignored once hp is 0 or less or the creature is not in play; otherwise hp drops by
		// GetDamage(attack) and status becomes Damaged.
		if(creature.hp > 0 && creature.isPlay())
		{
			creature.AddHp(-creature.GetDamage(attack));
			creature.status = Datas.Creature.Status.Damaged;
		}
	}

	#endregion
	
	#region Say

	IEnumerator StopSay(float delay)
	{
		yield return new WaitForSeconds(delay);
		StopSay();
	}

	public virtual void StopSay()
	{
		if(sayCoroutine != null)
		{
			StopCoroutine(sayCoroutine);
			sayCoroutine = null;
		}
		
		if(sayBalloonUI != null)
		{
			sayBalloonUI.Stop();
			sayBalloonUI = null;
		}
	}
	
	
	public virtual void Say(string text, float delay = 3f)
	{
		// Only one balloon and one timer exist at a time; empty text just clears the current
		// balloon.
		StopSay();

		if(text.Length > 0)
		{
			sayBalloonUI = SayBalloonUI.Say(text, topPointTransform);
			sayCoroutine = StartCoroutine(StopSay(delay));
		}
	}
	
	public virtual void Say(Datas.Script.Type type, string targetId, float elapseTime, float diceValue, float sayDelay = 3f, bool overwrite = false)
	{
		if(targetId == null)
			targetId = "0";

		// With a nonzero elapseTime this passes only on the frame where sayElapseTime crosses a
		// whole second. At 5.02 after a 0.033 s frame the value was 4.987, so the integer parts 5
		// and 4 differ and it runs; the next frame, 5.05 against 5.02, returns.
		if(sayElapseTime >= elapseTime)
		{
			if(elapseTime != 0)
			{
				if((int)sayElapseTime == (int)(sayElapseTime - Time.deltaTime))
				{
					return;
				}
			}
			
			if(overwrite || sayBalloonUI == null)
			{
				// diceValue is a chance from 0 to 1 tested against Random.value; a Hero or Monster
				// looks up its script by id, and a missing script says nothing.
				if(diceValue >= UnityEngine.Random.value)
				{
					Datas.Script script = null;
					
					if(creature is Datas.Hero)
					{
						script = Datas.Script.GetScript(Datas.Script.Owner.Hero, ((Datas.Hero)creature).heroId, type, targetId);
					}
					
					if(creature is Datas.Monster)
					{
						script = Datas.Script.GetScript(Datas.Script.Owner.Monster, ((Datas.Monster)creature).monsterId, type, targetId);
					}
					
					if(script != null)
					{
						Say(script.text, sayDelay);
					}
				}
			}
		}
	}
	#endregion
}
