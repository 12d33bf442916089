/*
 * Draws a small yellow sphere at the object's position and a wire box around its renderer's
 * bounds, always when _bIsSelected is set and otherwise only while selected.
 */
using UnityEngine;

public class DisplayBounds : MonoBehaviour 
{
	public bool _bIsSelected = true;

	void OnDrawGizmos()
	{
		if (_bIsSelected)
		{
			OnDrawGizmosSelected();	
		}
	}

	void OnDrawGizmosSelected ()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere( transform.position, 0.1f);
		Renderer rend = GetComponent<Renderer>();
		if(rend != null)
		{
			Gizmos.DrawWireCube(rend.bounds.center, rend.bounds.size);
		}
	}
}
