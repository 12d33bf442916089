/*
 * Declares the Shake camera effect kind and an effect data contract that exposes only a Duration.
 */
using UnityEngine;

namespace Rendavio
{	
	public enum CameraEffectType
	{
		Shake
	}

	public interface ICameraEffectData
	{
		float Duration { get; }

	}
}
