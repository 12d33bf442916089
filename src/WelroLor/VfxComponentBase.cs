/*
 * VFX contract to color, activate, end, attach to or detach from a transform, check device support
 * and return its GameObject.
 */
using UnityEngine;

namespace WelroLor
{
	public interface VfxComponentBase
	{
		void SetColor(Color color);

		void ActivateVFX();

		void EndVfx();

		void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor);

		void Detach();

		bool IsDeviceSupported();

		GameObject GetGameObject();
	}
}
