/*
 * Holds a list of shadow objects for an environment mesh, created empty on construction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public class EnvironmentMeshWithShadows : MonoBehaviour
	{
		public List<GameObject> Shadows;

		public EnvironmentMeshWithShadows()
		{
			Shadows = new List<GameObject>();
		}
	}
}
