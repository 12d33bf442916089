/*
 * Holds inspector-set references and tuning values for a boss introduction, grouped as background,
 * border and name, camera, and animation; it has no behaviour, so the code reading these fields
 * gives them meaning.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class BossIntroEpicHolder : MonoBehaviour
	{
		[Header("Background")]
		public GameObject BackgroundSliding;
		public Canvas Canvas;

		[Header("Border")]
		public RectTransform TopBorder;
		public RectTransform BottomBorder;
		public float BorderOffset;
		public AnimationCurve BorderCurve;
		public Text BossName;
		public float NameOffset;
		public AnimationCurve NameCurve;

		[Header("Camera")]
		[Range(1f, 180f)]
		public float FOV = 90f;

		[Header("Animation")]
		[Range(0f, 1f)]
		public float NameDisplayTrigger = 0.5857143f;
		public float SlidingSpeed = 0.5f;
	}
}
