/*
 * Stores a position, rotation and scale as three serialized vectors.
 */
using UnityEngine;

public class ShopTransform : MonoBehaviour {
	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;
}
