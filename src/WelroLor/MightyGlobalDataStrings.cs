using System;
using Rendavio;
using Rendavio.Online;
using UnityEngine;

namespace WelroLor {
  #region	Object accessors

	// Class to access player profile data easily, can be shared with GarbageLogic
	public abstract class Accessor<TIndexType, TValueType>
	{
		public MightyOnlineProfile Owner;

		/// <summary>
		/// Reads and writes go through the owner by property name, so subclasses need only map an
		/// index to a name.
		/// </summary>
		public	virtual TValueType	this[TIndexType index]
		{
			get { return (TValueType)Owner[GetPropertyName(index)]; }
			set {        Owner[GetPropertyName(index)] = value;     }
		}

		public abstract string GetPropertyName(TIndexType index);
    }

	public sealed class StashedGearAccessor : Accessor<int, string>
	{
		// ReadOnly, only for spawning object references, use GetGearStat to get stats
		public override string	this[int index]
		{
			get { return string.Empty; }
			set {							}
		}

		public static	string PropertyName(int index)
		{
			// Index is zero-padded to three digits, e.g. 7 gives "StashedGear_007"; 1000 and above
			// give four or more digits.
			return string.Format("StashedGear_{0:000}", index);
		}

		public override string GetPropertyName (int index)
		{
			return PropertyName(index);
		}
	}

    #endregion
}
