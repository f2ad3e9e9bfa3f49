/*
 * Spins its object each frame by itsSpeed degrees per second on each axis.
 */
using UnityEngine;

public class Rotate : MonoBehaviour 
{
	Transform itsTransform;
	public Vector3 itsSpeed;
	
	void Start() 
	{
		itsTransform = transform;
	}
	
	void Update() 
	{
		itsTransform.Rotate(itsSpeed * Time.deltaTime); 
	}
}
