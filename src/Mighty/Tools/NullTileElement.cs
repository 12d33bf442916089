/*
 * Draws an editor gizmo box for a tile. The box is the size of the tile, is centred on the
 * object's position, and appears only while Displayed is true. It always shows a translucent cyan
 * fill with a cyan outline, and adds a white outline when the object is selected. The size comes
 * from Setup, and until Setup is called it stays at the zero vector, so the box has no extent.
 */
using UnityEngine;

namespace Mighty.Tools
{
    public class NullTileElement : MonoBehaviour
    {
        private static readonly Color DisplayColor = new Color( 0.0f, 1.0f, 1.0f, 0.4f );

        private Vector3 m_tileSize;
        private bool m_displayed;

        // Use this for initialization
        void Start ()
        {
        }

        // Update is called once per frame
        void Update () {}

        void OnDrawGizmosSelected()
        {
            if( !m_displayed )
            {
                return;
            }
            // Resetting the matrix to identity makes the cube use world coordinates. It is
            // therefore centred on transform.position and is not rotated or scaled with the
            // object.
            Gizmos.matrix = Matrix4x4.identity;
            Gizmos.color  = Color.white;

            Gizmos.DrawWireCube( transform.position, m_tileSize );
        }

        void OnDrawGizmos()
        {
            if( !m_displayed )
            {
                return;
            }

            Gizmos.color = DisplayColor;
            Gizmos.matrix = Matrix4x4.identity;
            Gizmos.DrawCube( transform.position, m_tileSize );
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube( transform.position, m_tileSize );
        }

        public void Setup( WelroLor.PresetInfo preset )
        {
            // Only the tile size is taken from the preset. Setup does not change Displayed, which
            // has to be set separately to make the gizmo show.
            m_tileSize = preset.GetTileSize();
        }

        public Vector3 TileSize
        {
            get { return m_tileSize; }
        }

        public bool Displayed
        {
            get { return m_displayed; }
            set { m_displayed = value; }
        }
    }
}
