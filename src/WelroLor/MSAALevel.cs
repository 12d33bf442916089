/*
 * Each member's integer value equals the number its name spells, so Four casts to 4.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;
using Rendavio.Online;

namespace WelroLor
{
	public enum MSAALevel
	{
		One = 1,
		Two = 2,
		Four = 4,
		Eight = 8
	}
}
