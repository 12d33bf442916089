/*
 * A small enumerator walks the stored sequences in order, opening each one only when the previous
 * one runs out and disposing it before moving on. For example, {1,2}, {} and {3} yield 1, 2, 3.
 * Each GetEnumerator call returns a fresh, independent cursor over the same array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rendavio.Online
{
	/// <summary>
	/// This helper class combines multiple sequences (enumerables) to appear as one.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	internal class EnumerableView<T> : IEnumerable<T>
	{
		#region Enumerators

		private class Enumerator : IEnumerator<T>
		{
			readonly IEnumerable<T>[] m_enumerables;
			IEnumerator<T> m_currentEnumerator;
			int m_currentEnumeratorIndex = -1;

			public Enumerator(params IEnumerable<T>[] mEnumerables)
			{
				m_enumerables = mEnumerables;
			}

			object IEnumerator.Current => m_currentEnumerator != null
				? m_currentEnumerator.Current
				: default(T);

			public bool MoveNext()
			{
				if (m_enumerables.Length == 0)
					return false;

				// The first sequence is opened lazily on the first MoveNext, so constructing an
				// enumerator does no work.
				if (m_currentEnumeratorIndex == -1)
					m_currentEnumerator = m_enumerables[++m_currentEnumeratorIndex].GetEnumerator();

				var hasValues = m_currentEnumerator.MoveNext();
				// Empty sequences are skipped here, and a false result only comes once the last
				// sequence is exhausted.
				while (!hasValues && m_currentEnumeratorIndex < m_enumerables.Length - 1)
				{
					m_currentEnumerator.Dispose();
					m_currentEnumerator = m_enumerables[++m_currentEnumeratorIndex].GetEnumerator();
					hasValues = m_currentEnumerator.MoveNext();
				}

				return hasValues;
			}

			public void Reset()
			{
				// Reset is unsupported; a new pass needs a new GetEnumerator call.
				throw new NotSupportedException();
			}

			public T Current => m_currentEnumerator != null
				? m_currentEnumerator.Current
				: default(T);

			public void Dispose()
			{
				m_currentEnumerator?.Dispose();
			}
		}

		#endregion

		private readonly IEnumerable<T>[] m_enumerables;

		public EnumerableView(params IEnumerable<T>[] enumerables)
		{
			// Null sequences are dropped once, here, so the enumerator never has to check for
			// them.
			m_enumerables = enumerables.Where(c => c != null).ToArray();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Enumerator(m_enumerables);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new Enumerator(m_enumerables);
		}
	}
}
