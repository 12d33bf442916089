/*
 * Totals are kept in two arrays sized by the resources pack constants: currencies by type,
 * materials by type and element. The Add methods only increase them; Add(other) merges a second
 * result cell by cell. RewardResourcesPack adds the totals to a pack but does not reset them, so
 * Clear must run before the object is reused or the same rewards would be paid twice.
 */
using System;

namespace WelroLor
{
	/// <summary>
	/// What recycling one or more gears gives: currencies (soft currency first of all) and
	/// materials per type and element, totalled until Clear and paid into a resources pack.
	/// </summary>
	public class GearRecycleResults
	{
		private readonly uint[]		m_currencies	= new uint[MightyResourcesPack.CurrencyCount];
		/// <summary>
		/// Indexed as [material type, material element].
		/// </summary>
		private readonly uint[,]	m_materials		= new uint[MightyResourcesPack.MaterialCount, MightyResourcesPack.MaterialElementCount];

		public uint SoftCurrency
		{
			get { return m_currencies[(int)MightyCurrencyType.Soft]; }
		}

		public void Clear()
		{
			Array.Clear(m_currencies, 0, m_currencies.Length);
			// Length of a two-dimensional array counts every cell, so this clears the whole grid.
			Array.Clear(m_materials, 0, m_materials.Length);
		}

		public void AddSoftCurrency(uint quantity)
		{
			m_currencies[(int)MightyCurrencyType.Soft] += quantity;
		}

		public void AddMaterial(MaterialType materialType, MaterialElement materialElement, int quantity)
		{
			m_materials[(int)materialType, (int)materialElement] += (uint)quantity;
		}

		/// <summary>
		/// Counts material and currency drops; other drops give nothing when recycling.
		/// </summary>
		public void AddDrop(Drop drop)
		{
			MaterialDrop materialDrop = drop as MaterialDrop;
			if (materialDrop != null)
			{
				AddMaterial(materialDrop.MaterialType, materialDrop.MaterialElement, (int)materialDrop.Quantity);
				return;
			}

			CurrencyDrop currencyDrop = drop as CurrencyDrop;
			if (currencyDrop != null)
				m_currencies[(int)currencyDrop.CurrencyType] += currencyDrop.Quantity;
		}

		public void Add(GearRecycleResults other)
		{
			for (int i = 0; i < m_currencies.Length; i++)
				m_currencies[i] += other.m_currencies[i];
			for (int i = 0; i < MightyResourcesPack.MaterialCount; i++)
				for (int j = 0; j < MightyResourcesPack.MaterialElementCount; j++)
					m_materials[i, j] += other.m_materials[i, j];
		}

		public uint GetMaterialCount(MaterialType materialType, MaterialElement materialElement)
		{
			return m_materials[(int)materialType, (int)materialElement];
		}

		public bool ContainsAnyMaterial()
		{
			foreach (uint count in m_materials)
			{
				if (count > 0)
					return true;
			}
			return false;
		}

		public void RewardResourcesPack(MightyResourcesPack resources)
		{
			for (int i = 0; i < m_currencies.Length; i++)
			{
				// Only non-zero currencies are added; materials are added in every cell, where
				// adding zero changes nothing.
				if (m_currencies[i] > 0)
					resources.AddCurrency(i, m_currencies[i]);
			}
			for (int i = 0; i < MightyResourcesPack.MaterialCount; i++)
				for (int j = 0; j < MightyResourcesPack.MaterialElementCount; j++)
					resources.Materials[i, j] += m_materials[i, j];
		}
	}
}
