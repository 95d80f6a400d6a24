using UnityEngine;

/// <summary>
/// Moves and turns this object after target on each physics step.
/// </summary>
public class FollowObject : MonoBehaviour{
	public Transform target;

	public bool translate = false;
	public bool rotate = false;
	public Vector3 offset = new Vector3();
	public Vector3 translationWeights = new Vector3();

	//Methods
	void FixedUpdate() {
		// With no target, the object stays where it is.
		if (target == null) return;

		if (translate) {
			Vector3 previousPosition = transform.position;
			Vector3 newPosition = target.position + offset;
			Vector3 result = new Vector3();

			// Each axis blends from the current position toward target plus offset by its weight.
			// Weight 0 stays put and 1 snaps. For example, a weight of 0.5 going from 0 to 10
			// gives 5, before the 0.75 blend below.
			result.x = previousPosition.x * (1.0f - translationWeights.x) + newPosition.x * translationWeights.x;
			result.y = previousPosition.y * (1.0f - translationWeights.y) + newPosition.y * translationWeights.y;
			result.z = previousPosition.z * (1.0f - translationWeights.z) + newPosition.z * translationWeights.z;

			result.x = Interpolation.Linear(previousPosition.x, result.x, 0.75f);
			result.y = Interpolation.Linear(previousPosition.y, result.y, 0.75f);
			result.z = Interpolation.Linear(previousPosition.z, result.z, 0.75f);

			transform.position = result;
		}
		if (rotate) {
			// The rotation is copied exactly, with no smoothing.
			transform.rotation = target.rotation;
		}
	}
}
