/*
 * Each time ManualLateUpdate is called, this stretches and turns a shadow between two feet: it
 * narrows with the horizontal distance between them, lengthens once that distance times the y
 * factor exceeds the base scale, and faces along the line between the feet. It does nothing until
 * SetFeet has supplied both transforms.
 */
using UnityEngine;

namespace WelroLor
{
    public class BlobShadow : MonoBehaviour
	{
		private Transform m_leftFoot;
		private Transform m_rightFoot;
        private float m_scale = 1f;

		[SerializeField]
		private float m_xScaleConst = 1.5f;
		[SerializeField]
		private float m_yScaleFactor = 2.5f;
		[SerializeField]
		private float m_xScaleContract = .5f;

		public void SetFeet( Transform leftFoot, Transform rightFoot)
		{
			m_leftFoot = leftFoot;
			m_rightFoot = rightFoot;
		}

		public void SetActive(bool value)
		{
			this.gameObject.SetActive(value);
		}

		public void SetScaleFactor(float scaleFactor)
		{
            m_scale = m_xScaleConst * scaleFactor;
		}

        public void ManualLateUpdate()
        {
            if (this.gameObject.activeInHierarchy && m_rightFoot && m_leftFoot)
            {
                Vector3 feetVector = m_leftFoot.position - m_rightFoot.position;
                feetVector.y = 0;

                float dist = feetVector.magnitude;

                // For example, scale factor 1 gives m_scale 1.5, and feet 1 apart give x = 1.5 -
                // 0.5 = 1 and y = max(1.5, 2.5) = 2.5.
                Vector3 newScale = new Vector3(m_scale - m_xScaleContract * dist, Mathf.Max(m_scale, dist * m_yScaleFactor), 1f);

                transform.localScale = newScale;
                
                transform.rotation = Quaternion.LookRotation(feetVector) * Quaternion.Euler(90f, 0, 0);
            }
        }
    }
}
