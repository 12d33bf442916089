/*
 * Marks a room's entrance anchor: Reset stores the entrance tile index, and the editor then draws
 * an orange cube with an entrance icon.
 */
using UnityEngine;

namespace WelroLor
{
	public class MightyRoomEntrance : MonoBehaviour {
		
		private static readonly Color GizmoColor  	= new Color32(255, 128,   0, 255);
		private IntVector2 m_tileIndex = null;
		
		public IntVector2 TileIndex { get { return m_tileIndex; } }
		
		void Start () {
			
		}
		
		void Update () {
			
		}
		
		public void Reset( RoomEntranceInfo entranceInfo )
		{
			m_tileIndex = entranceInfo.Transform.TileIndex;
		}
		
		public void OnDrawGizmos()
		{
			// Nothing is drawn until Reset has run.
			if( m_tileIndex == null )
			{
				return;
			}
			
			Gizmos.color = GizmoColor;
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawCube( new Vector3(0, 1.5f, 0), new Vector3(0.5f, 1.5f, 0.5f) );
			
			// The icon is moved one unit toward the camera in screen depth so the cube does not
			// hide it.
			Vector3 projected = Camera.current.WorldToScreenPoint(transform.position + new Vector3(0, 1.3f, 0));
            Vector3 iconPosition = Camera.current.ScreenToWorldPoint(new Vector3(projected.x, projected.y, projected.z - 1));			
            Gizmos.DrawIcon(iconPosition, "icon-entrance.png", true);
		}
	}
}
