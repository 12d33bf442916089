/*
 * Provides small per-component helpers for Vector3: swapping y and z, and multiplying two vectors
 * one component at a time.
 */
using UnityEngine;

namespace Mighty.Tools.Utils
{
	/// <summary>
	/// 向量辅助类，定义些常用的组合计算。
	/// </summary>
	public class VectorUtils
	{
		/// <summary>
		/// 交换Y、Z成员
		/// </summary>
		public static Vector3 swapYZ( Vector3 value )
		{
			// For example, (1, 2, 3) becomes (1, 3, 2).
			return new Vector3( value.x, value.z, value.y );
		}

		/// <summary>
		/// 向量相乘
		/// </summary>
		public static Vector3 multiply( Vector3 value, Vector3 factor )
		{
			return new Vector3( value.x * factor.x, value.y * factor.y, value.z * factor.z );
		}

		/// <summary>
		/// 向量相乘，并记录到自身
		/// </summary>
		public static void multiplyBy( ref Vector3 value, Vector3 factor )
		{
			// Because value is passed by ref, the caller's own variable is scaled in place. For
			// example, (2, 3, 4) by (1, 0.5, 2) becomes (2, 1.5, 8).
			value.x *= factor.x;
			value.y *= factor.y;
			value.z *= factor.z;
		}

	}
}
