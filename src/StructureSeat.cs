/*
 * Stores a seat's current state and fires the Animator trigger of the same name, so the animation
 * follows state changes.
 */
using UnityEngine;

public class StructureSeat : MonoBehaviour {

	public Animator animator;
	public SeatState seatState;

	public enum SeatState {Idle, Prepare, Perform, End}

	void Awake() {
		// Replaces any Inspector-assigned animator with this GameObject's own Animator, leaving
		// null if there is none.
		animator = GetComponent<Animator>();
	}

	public void SetSeatState (SeatState seatState) {
		this.seatState = seatState;
		if (animator != null) {
			// The trigger name is the enum member's name, so SeatState.Perform fires "Perform".
			animator.SetTrigger(seatState.ToString ());
		}
	}
	
}
