/*
 * Wraps the drops pack claimed by one dropping source. Initialize takes the next unclaimed pack of
 * the source's type from the global drop manager, which yields null when none is left. Drop and
 * DropAll hand that pack to the game drop manager, and DropAll also lets go of the pack so later
 * counts read zero.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class DropSource
    {
        DropsPack m_dropsPack;

        GameDropManager m_dropManagerRef;

        public DropSource()
        {

        }

        public DropsPack DropsPack { get { return this.m_dropsPack; } set { this.m_dropsPack = value; } }

        public void Initialize(GameplayElementType sourceType)
        {
            this.m_dropManagerRef = WelroLorSystem.Instance.DropManager;
            this.m_dropsPack = WelroLorSystem.Instance.DropManager.RetrieveDropsPack(sourceType);
        }

        public void Drop(Vector3 position, ref List<Vector3> dropDestinations)
        {
            m_dropManagerRef.Drop(m_dropsPack, position, ref dropDestinations);
        }

        public void DropAll(Vector3 position, ref List<Vector3> dropDestinations)
        {
            m_dropManagerRef.DropAll(m_dropsPack, position, ref dropDestinations);

            m_dropsPack = null;
        }

        public int GetDropCount()
        {
            // Returns zero if the pack is null, which happens when no pack was left or after DropAll.
            return (this.m_dropsPack != null && this.m_dropsPack.Drops != null)
                ? this.m_dropsPack.Drops.Count
                : 0;
        }
    }
}
