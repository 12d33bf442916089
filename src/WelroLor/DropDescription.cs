/*
 * One weighted entry of a drop table: an item ID and amount with a draw weight, plus settings for
 * replacement, guarantee and conditions. Fields marked [NonSerialized] are per-session state.
 * Serialization skips them, and the constructor sets their starting values.
 */
using UnityEngine;
using System;
using Rendavio;

namespace WelroLor
{
	[Serializable]
	public class DropDescription
	{
		public string ID;
		public uint Amount;

		public int Weight;
		/// <summary>
		/// CurrentWeight is a float working copy of the integer Weight, so the configured Weight
		/// stays unchanged.
		/// </summary>
		[NonSerialized]
		public float CurrentWeight;

		[NonSerialized]
		public bool ConditionFullfiled;

		public int ReplacementDiffWeight;
		public DropTableRefreshRule ReplacementRefreshRule;
		[NonSerialized]
		public DateTime ReplacementTime;

		[NonSerialized]
		public int PickedCount;

		public int RollsNeededToGuarantee;
		public DropTableRefreshRule GuarantedRefreshRule;
		[NonSerialized]
		public DateTime GuarantedTime;
		[NonSerialized]
		public int DrawCountSincePicked;

		public DropTableConditionalRule ConditionalRule;
		public int ConditionalParameter1;
		public int ConditionalParameter2;

		/// <summary>
		/// With the defaults, the entry has no weight change on replacement and no guarantee roll
		/// count, both refresh rules are CurrentDraw, and the condition is TutorialFinished with
		/// zero parameters.
		/// </summary>
		public DropDescription(string id, 
			uint amount, 
			int weight, 
			int diffWeight = 0,
			DropTableRefreshRule replacementRefreshRule = DropTableRefreshRule.CurrentDraw,
			int rollsNeededToGuaranted = 0,
			DropTableRefreshRule guarantedRefreshRule = DropTableRefreshRule.CurrentDraw,
			DropTableConditionalRule conditionalRule = DropTableConditionalRule.TutorialFinished,
			int conditionalParam1 = 0,
			int conditionalParam2 = 0)
		{
			this.ID = id;
			this.Amount = amount;
			this.Weight = weight;
			this.ReplacementDiffWeight = diffWeight;
			this.ReplacementRefreshRule = replacementRefreshRule;
			this.RollsNeededToGuarantee = rollsNeededToGuaranted;
			this.GuarantedRefreshRule = guarantedRefreshRule;
			this.ConditionalRule = conditionalRule;
			this.ConditionalParameter1 = conditionalParam1;
			this.ConditionalParameter2 = conditionalParam2;

			// New entries start out eligible. Their weight equals the configured Weight, the times
			// are DateTime.MinValue and both counters are zero.
			ConditionFullfiled = true;

			CurrentWeight = Weight;
			ReplacementTime = DateTime.MinValue;
			PickedCount = 0;

			GuarantedTime = DateTime.MinValue;
			DrawCountSincePicked = 0;
		}

		public void ComputeReplacementRule()
		{

		}

		public override string ToString()
		{
			// Only the configured fields appear here. Runtime state such as CurrentWeight,
			// PickedCount and DrawCountSincePicked is left out.
			return string.Format("ID = {0}, Amount = {1}, Weight = {2}, ReplacementDiffWeight = {3}, ReplacementTime = {4}, RollsNeededToGuarantee = {5}, GuarantedTime = {6}, ConditionalRule = {7}, ConditionalParameter1 = {8}, ConditionalParameter2 = {9}",
				ID, Amount, Weight, ReplacementDiffWeight, ReplacementRefreshRule.ToString(), RollsNeededToGuarantee, GuarantedRefreshRule.ToString(), ConditionalRule, ConditionalParameter1, ConditionalParameter2);			
		}
	}
}
