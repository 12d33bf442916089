/*
 * Debug camera service contract exposing a read-only Unity Camera.
 */
using UnityEngine;

namespace SRDebugger.Services
{
	public interface IDebugCameraService
	{
		Camera Camera { get; }
	}
}
