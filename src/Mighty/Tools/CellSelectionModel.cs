/*
 * Keeps a set of selected grid cells in a hash set, so each position is held at most once. Callers
 * select, unselect, toggle, query or clear cells, and Foreach hands each selected cell to a
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mighty.Tools
{
    public class CellSelectionModel
    {
        public delegate void CellDelegate(IntVector2 position);

        private HashSet<IntVector2> m_cells;

        public CellSelectionModel()
        {
            m_cells = new HashSet<IntVector2>();
        }

        public bool Select(IntVector2 position)
        {
            return m_cells.Add(position);
        }

        /// <summary>
        /// Flips one cell: removes it when it is selected and adds it otherwise.
        /// </summary>
        public void Switch(IntVector2 position)
        {
            if (IsSelected(position))
            {
                Unselect(position);
            }
            else
            {
                Select(position);
            }
        }

        public bool Unselect(IntVector2 position)
        {
            return m_cells.Remove(position);
        }

        public void Clear()
        {
            m_cells.Clear();
        }

        public bool IsSelected(IntVector2 position)
        {
            return m_cells.Contains(position);
        }

        public bool HasSelection()
        {
            return m_cells.Count > 0;
        }

        /// <summary>
        /// Cells are visited in the hash set's enumeration order, which is unspecified. f must not
        /// select or unselect cells, because changing a HashSet while it is being enumerated
        /// throws.
        /// </summary>
        public void Foreach(CellDelegate f)
        {
            foreach (IntVector2 position in m_cells)
            {
                f(position);
            }
        }
    }
}
