/*
 * Three accessors give property names, types and defaults, each building its table once in a
 * static field on first use. IsPublic separates the public federated profile from the private one.
 * The content profile accessor reads a pending local edit first, then the server document, then
 * the default. Its Commit sends the pending edits and later drops those that were not changed
 * again meanwhile.
 */
using System.Collections.Generic;
using Rendavio.Online;
using Rendavio.Online.RendezVous;
using SimpleJSON;

namespace WelroLor
{
	/// <summary>
	/// The public part of the player's federated profile: what other players see (name, level,
	/// model and, per equipment preset, the equipped gear, its stats, metascore and skills).
	/// </summary>
	public sealed class MightyPublicFederatedProfile : FederatedProfileAccessor
	{
		/// <summary>
		/// Built once and shared by every instance.
		/// </summary>
		private static Dictionary<string, PropertyInfo> s_default = null;

		protected override Dictionary<string, PropertyInfo> GetDefault()
		{
			if (s_default == null)
			{
				var keys = new Dictionary<string, PropertyInfo>();
				keys.Add("Name",	new PropertyInfo(ContentType.String, string.Empty));
				keys.Add("Level",	new PropertyInfo(ContentType.Int, 1));
				keys.Add("Model",	new PropertyInfo(ContentType.String, string.Empty));
				keys.Add("AP",		new PropertyInfo(ContentType.Int, 0));
				// One set of keys per preset, from Neutral up to Count, exclusive; the keys carry
				// the enum name as prefix, as in "Neutral_Metascore".
				for (GearElement preset = GearElement.Neutral; preset < GearElement.Count; preset++)
				{
					keys.Add(preset + "_Metascore",		new PropertyInfo(ContentType.Float, 0f));
					keys.Add(preset + "_Skills",		new PropertyInfo(ContentType.String, string.Empty));
					keys.Add(preset + "_Discovered",	new PropertyInfo(ContentType.Int, 0));
					// Slots from Helmet to OffHand, both included.
					for (GearSlot slot = GearSlot.Helmet; slot <= GearSlot.OffHand; slot++)
						keys.Add(EquipedGearAccessor.PropertyName(preset, slot), new PropertyInfo(ContentType.String, string.Empty));
					for (GameStats stat = GameStats.STR; stat < GameStats.COUNT; stat++)
						keys.Add(GameStatsAccessor.PropertyName(preset, stat), new PropertyInfo(ContentType.Float, 0f));
				}
				s_default = keys;
			}
			return s_default;
		}

		protected override bool IsPublic()
		{
			return true;
		}
	}

	/// <summary>
	/// The private part of the player's federated profile: save version, currencies, experience,
	/// materials and the stash.
	/// </summary>
	public sealed class MightyPrivateFederatedProfile : FederatedProfileAccessor
	{
		private static Dictionary<string, PropertyInfo> s_default = null;

		protected override Dictionary<string, PropertyInfo> GetDefault()
		{
			if (s_default == null)
			{
				var keys = new Dictionary<string, PropertyInfo>();
				keys.Add("Version",					new PropertyInfo(ContentType.String, string.Empty));
				keys.Add("SoftCurrency",			new PropertyInfo(ContentType.Int, 0));
				keys.Add("HardCurrency",			new PropertyInfo(ContentType.Int, 0));
				keys.Add("Experience",				new PropertyInfo(ContentType.Int, 0));
				keys.Add("ExperienceToNextLevel",	new PropertyInfo(ContentType.Int, 0));
				for (MaterialType material = MaterialType.A_1; material < MaterialType.Count; material++)
					keys.Add(MaterialsAccessor.PropertyName(material), new PropertyInfo(ContentType.String, "[0,0,0,0,0]"));
				// One key per stash slot, from 0 to MightyStashMaxSize - 1.
				for (int i = 0; i < MightyPlayerStash.MightyStashMaxSize; i++)
					keys.Add(StashedGearAccessor.PropertyName(i), new PropertyInfo(ContentType.String, string.Empty));
				s_default = keys;
			}
			return s_default;
		}

		protected override bool IsPublic()
		{
			return false;
		}
	}

	/// <summary>
	/// The fields of the player's content profile document (RendezVous): name, level, timezone,
	/// energy, raid tickets and guild points. Read from Owner.ContentProfile["document"]; edits
	/// are sent with the guild service's SetPlayerContentProfile.
	/// </summary>
	public sealed class MightyPublicContentProfileAccessor : ProfileAccesssor
	{
		private static Dictionary<string, PropertyInfo> s_default = null;

		protected override Dictionary<string, PropertyInfo> GetDefault()
		{
			if (s_default == null)
			{
				var keys = new Dictionary<string, PropertyInfo>();
				keys.Add("name",			new PropertyInfo(ContentType.String, string.Empty));
				keys.Add("level",			new PropertyInfo(ContentType.Int, 1));
				keys.Add("timezone",		new PropertyInfo(ContentType.Float, 0f));
				keys.Add("energy",			new PropertyInfo(ContentType.Int, 0));
				keys.Add("raid_tickets",	new PropertyInfo(ContentType.Int, 0));
				keys.Add("guild_points",	new PropertyInfo(ContentType.Int, 0));
				s_default = keys;
			}
			return s_default;
		}

		protected override bool IsPublic()
		{
			return true;
		}

		public override object this[string propertyName]
		{
			get
			{
				PropertyInfo propertyInfo = GetPropertyType(propertyName);
				// Names missing from the default table give null.
				if (propertyInfo == null)
					return null;
				// A pending local edit wins over the server document.
				if (m_data.ContainsKey(propertyName))
					return m_data[propertyName];

				ContentProfile contentProfile = Owner.ContentProfile;
				if (ReferenceEquals(contentProfile, null))
					return propertyInfo.DefaultValue;
				JSONNode value = contentProfile["document"][propertyName];
				// SimpleJSON's == makes a missing key compare equal to null, so both checks
				// together cover a real null and a missing key.
				if (ReferenceEquals(value, null) || value == null)
					return propertyInfo.DefaultValue;

				switch (propertyInfo.ContentType)
				{
				// Int and Float are converted from the node; every other type is returned as its
				// string value.
				case ContentType.Int:		return value.AsInt;
				case ContentType.Float:		return value.AsFloat;
				default:					return value.Value;
				}
			}
			// The setter only records an edit; nothing reaches the server until Commit.
			set { m_data[propertyName] = value; }
		}

		public override void Commit()
		{
			// With no pending edits no request is sent.
			if (m_data.Count == 0)
				return;

			MetaDataCollection sent = new MetaDataCollection(m_data);
			Async request = OnlineMainProcess.GuildService.SetPlayerContentProfile(sent);
			// Only the edits sent and not changed since are cleared.
			request.Then += () =>
			{
				foreach (KeyValuePair<string, object> item in sent)
				{
					object current;
					// If level 5 was sent and set to 6 before the reply, the values differ, so the
					// key stays pending and 6 is sent at the next Commit.
					if (m_data.TryGetValue(item.Key, out current) && object.Equals(current, item.Value))
						m_data.Remove(item.Key);
				}
			};
		}
	}
}
