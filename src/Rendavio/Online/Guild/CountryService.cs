/*
 * Keeps a fixed table of countries in memory and answers two questions: which name goes with a
 * two-letter country code, and which code and name pairs exist, in a set order. Init fills two
 * collections from a hard-coded list through Add: a dictionary for lookup by code and a list that
 * keeps the order of insertion. GetCountry reads only the dictionary and GetEnumerator reads only
 * the list. Init must run before either is used, and Release drops both collections until Init
 * runs again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rendavio.Online.Guild
{
	/// <summary>
	/// Holds the country table as two collections built side by side, so lookups by code and
	/// ordered listing each have their own structure.
	/// </summary>
	public sealed class CountryService
	{
		/// <summary>
		/// Maps each two-letter code to its display name. Add writes with the indexer, so a
		/// repeated code keeps only the last name written.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> m_codeToName = new System.Collections.Generic.Dictionary<string, string>();
		/// <summary>
		/// Code and name pairs in the order Add was called, so the first pair is the "None" entry.
		/// GetEnumerator walks this list.
		/// </summary>
		private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> m_entries = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
		/// <summary>
		/// Rebuilds the whole table from scratch. Calling it again gives the same contents rather
		/// than doubled ones, and it also restores the table after Release.
		/// </summary>
		public void Init()
		{
			// Fresh collections are created here instead of clearing the old ones. Without this, a
			// second Init would append every pair to the list a second time. An enumeration
			// already running keeps reading the list it started with.
			this.m_codeToName = new System.Collections.Generic.Dictionary<string, string>();
			this.m_entries = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
			// Puts a placeholder first. The empty code maps to "None", so GetCountry(string.Empty)
			// returns "None", and enumeration always starts with this pair.
			this.Add("None", string.Empty, string.Empty, string.Empty);
			// The three-letter and numeric codes passed from here on are accepted by Add but never
			// stored. Only the two-letter code and the name are kept.
			this.Add("Afghanistan", "AF", "AFG", "004");
			this.Add("Aland Islands", "AX", "ALA", "248");
			this.Add("Albania", "AL", "ALB", "008");
			this.Add("Algeria", "DZ", "DZA", "012");
			this.Add("American Samoa", "AS", "ASM", "016");
			this.Add("Andorra", "AD", "AND", "020");
			this.Add("Angola", "AO", "AGO", "024");
			this.Add("Anguilla", "AI", "AIA", "660");
			this.Add("Antarctica", "AQ", "ATA", "010");
			this.Add("Antigua and Barbuda", "AG", "ATG", "028");
			this.Add("Argentina", "AR", "ARG", "032");
			this.Add("Armenia", "AM", "ARM", "051");
			this.Add("Aruba", "AW", "ABW", "533");
			this.Add("Australia", "AU", "AUS", "036");
			this.Add("Austria", "AT", "AUT", "040");
			this.Add("Azerbaijan", "AZ", "AZE", "031");
			this.Add("Bahamas", "BS", "BHS", "044");
			this.Add("Bahrain", "BH", "BHR", "048");
			this.Add("Bangladesh", "BD", "BGD", "050");
			this.Add("Barbados", "BB", "BRB", "052");
			this.Add("Belarus", "BY", "BLR", "112");
			this.Add("Belgium", "BE", "BEL", "056");
			this.Add("Belize", "BZ", "BLZ", "084");
			this.Add("Benin", "BJ", "BEN", "204");
			this.Add("Bermuda", "BM", "BMU", "060");
			this.Add("Bhutan", "BT", "BTN", "064");
			this.Add("Bolivia", "BO", "BOL", "068");
			this.Add("Bosnia and Herzegovina", "BA", "BIH", "070");
			this.Add("Botswana", "BW", "BWA", "072");
			this.Add("Bouvet Island", "BV", "BVT", "074");
			this.Add("Brazil", "BR", "BRA", "076");
			// The list keeps the order of these calls, not alphabetical order. Here "VG" is listed
			// before "IO", and anything that shows the enumeration shows it in this order.
			this.Add("British Virgin Islands", "VG", "VGB", "092");
			this.Add("British Indian Ocean Territory", "IO", "IOT", "086");
			this.Add("Brunei Darussalam", "BN", "BRN", "096");
			this.Add("Bulgaria", "BG", "BGR", "100");
			this.Add("Burkina Faso", "BF", "BFA", "854");
			this.Add("Burundi", "BI", "BDI", "108");
			this.Add("Cambodia", "KH", "KHM", "116");
			this.Add("Cameroon", "CM", "CMR", "120");
			this.Add("Canada", "CA", "CAN", "124");
			this.Add("Cape Verde", "CV", "CPV", "132");
			this.Add("Cayman Islands", "KY", "CYM", "136");
			this.Add("Central African Republic", "CF", "CAF", "140");
			this.Add("Chad", "TD", "TCD", "148");
			this.Add("Chile", "CL", "CHL", "152");
			this.Add("China", "CN", "CHN", "156");
			// These two entries sit right after China instead of in their alphabetical place, and
			// enumeration shows them there.
			this.Add("Hong Kong, Special Administrative Region of China", "HK", "HKG", "344");
			this.Add("Macao, Special Administrative Region of China", "MO", "MAC", "446");
			this.Add("Christmas Island", "CX", "CXR", "162");
			this.Add("Cocos (Keeling) Islands", "CC", "CCK", "166");
			this.Add("Colombia", "CO", "COL", "170");
			this.Add("Comoros", "KM", "COM", "174");
			this.Add("Congo (Brazzaville)", "CG", "COG", "178");
			this.Add("Congo, Democratic Republic of the", "CD", "COD", "180");
			this.Add("Cook Islands", "CK", "COK", "184");
			this.Add("Costa Rica", "CR", "CRI", "188");
			this.Add("Côte d'Ivoire", "CI", "CIV", "384");
			this.Add("Croatia", "HR", "HRV", "191");
			this.Add("Cuba", "CU", "CUB", "192");
			this.Add("Cyprus", "CY", "CYP", "196");
			this.Add("Czech Republic", "CZ", "CZE", "203");
			this.Add("Denmark", "DK", "DNK", "208");
			this.Add("Djibouti", "DJ", "DJI", "262");
			this.Add("Dominica", "DM", "DMA", "212");
			this.Add("Dominican Republic", "DO", "DOM", "214");
			this.Add("Ecuador", "EC", "ECU", "218");
			this.Add("Egypt", "EG", "EGY", "818");
			this.Add("El Salvador", "SV", "SLV", "222");
			this.Add("Equatorial Guinea", "GQ", "GNQ", "226");
			this.Add("Eritrea", "ER", "ERI", "232");
			this.Add("Estonia", "EE", "EST", "233");
			this.Add("Ethiopia", "ET", "ETH", "231");
			this.Add("Falkland Islands (Malvinas)", "FK", "FLK", "238");
			this.Add("Faroe Islands", "FO", "FRO", "234");
			this.Add("Fiji", "FJ", "FJI", "242");
			this.Add("Finland", "FI", "FIN", "246");
			this.Add("France", "FR", "FRA", "250");
			this.Add("French Guiana", "GF", "GUF", "254");
			this.Add("French Polynesia", "PF", "PYF", "258");
			this.Add("French Southern Territories", "TF", "ATF", "260");
			this.Add("Gabon", "GA", "GAB", "266");
			this.Add("Gambia", "GM", "GMB", "270");
			this.Add("Georgia", "GE", "GEO", "268");
			this.Add("Germany", "DE", "DEU", "276");
			this.Add("Ghana", "GH", "GHA", "288");
			this.Add("Gibraltar", "GI", "GIB", "292");
			this.Add("Greece", "GR", "GRC", "300");
			this.Add("Greenland", "GL", "GRL", "304");
			this.Add("Grenada", "GD", "GRD", "308");
			this.Add("Guadeloupe", "GP", "GLP", "312");
			this.Add("Guam", "GU", "GUM", "316");
			this.Add("Guatemala", "GT", "GTM", "320");
			this.Add("Guernsey", "GG", "GGY", "831");
			this.Add("Guinea", "GN", "GIN", "324");
			this.Add("Guinea-Bissau", "GW", "GNB", "624");
			this.Add("Guyana", "GY", "GUY", "328");
			this.Add("Haiti", "HT", "HTI", "332");
			this.Add("Heard Island and Mcdonald Islands", "HM", "HMD", "334");
			this.Add("Holy See (Vatican City State)", "VA", "VAT", "336");
			this.Add("Honduras", "HN", "HND", "340");
			this.Add("Hungary", "HU", "HUN", "348");
			this.Add("Iceland", "IS", "ISL", "352");
			this.Add("India", "IN", "IND", "356");
			this.Add("Indonesia", "ID", "IDN", "360");
			this.Add("Iran, Islamic Republic of", "IR", "IRN", "364");
			this.Add("Iraq", "IQ", "IRQ", "368");
			this.Add("Ireland", "IE", "IRL", "372");
			this.Add("Isle of Man", "IM", "IMN", "833");
			this.Add("Israel", "IL", "ISR", "376");
			this.Add("Italy", "IT", "ITA", "380");
			this.Add("Jamaica", "JM", "JAM", "388");
			this.Add("Japan", "JP", "JPN", "392");
			this.Add("Jersey", "JE", "JEY", "832");
			this.Add("Jordan", "JO", "JOR", "400");
			this.Add("Kazakhstan", "KZ", "KAZ", "398");
			this.Add("Kenya", "KE", "KEN", "404");
			this.Add("Kiribati", "KI", "KIR", "296");
			this.Add("Korea, Democratic People's Republic of", "KP", "PRK", "408");
			this.Add("Korea, Republic of", "KR", "KOR", "410");
			this.Add("Kuwait", "KW", "KWT", "414");
			this.Add("Kyrgyzstan", "KG", "KGZ", "417");
			this.Add("Lao PDR", "LA", "LAO", "418");
			this.Add("Latvia", "LV", "LVA", "428");
			this.Add("Lebanon", "LB", "LBN", "422");
			this.Add("Lesotho", "LS", "LSO", "426");
			this.Add("Liberia", "LR", "LBR", "430");
			this.Add("Libya", "LY", "LBY", "434");
			this.Add("Liechtenstein", "LI", "LIE", "438");
			this.Add("Lithuania", "LT", "LTU", "440");
			this.Add("Luxembourg", "LU", "LUX", "442");
			this.Add("Macedonia, Republic of", "MK", "MKD", "807");
			this.Add("Madagascar", "MG", "MDG", "450");
			this.Add("Malawi", "MW", "MWI", "454");
			this.Add("Malaysia", "MY", "MYS", "458");
			this.Add("Maldives", "MV", "MDV", "462");
			this.Add("Mali", "ML", "MLI", "466");
			this.Add("Malta", "MT", "MLT", "470");
			this.Add("Marshall Islands", "MH", "MHL", "584");
			this.Add("Martinique", "MQ", "MTQ", "474");
			this.Add("Mauritania", "MR", "MRT", "478");
			this.Add("Mauritius", "MU", "MUS", "480");
			this.Add("Mayotte", "YT", "MYT", "175");
			this.Add("Mexico", "MX", "MEX", "484");
			this.Add("Micronesia, Federated States of", "FM", "FSM", "583");
			this.Add("Moldova", "MD", "MDA", "498");
			this.Add("Monaco", "MC", "MCO", "492");
			this.Add("Mongolia", "MN", "MNG", "496");
			this.Add("Montenegro", "ME", "MNE", "499");
			this.Add("Montserrat", "MS", "MSR", "500");
			this.Add("Morocco", "MA", "MAR", "504");
			this.Add("Mozambique", "MZ", "MOZ", "508");
			this.Add("Myanmar", "MM", "MMR", "104");
			this.Add("Namibia", "NA", "NAM", "516");
			this.Add("Nauru", "NR", "NRU", "520");
			this.Add("Nepal", "NP", "NPL", "524");
			this.Add("Netherlands", "NL", "NLD", "528");
			this.Add("Netherlands Antilles", "AN", "ANT", "530");
			this.Add("New Caledonia", "NC", "NCL", "540");
			this.Add("New Zealand", "NZ", "NZL", "554");
			this.Add("Nicaragua", "NI", "NIC", "558");
			this.Add("Niger", "NE", "NER", "562");
			this.Add("Nigeria", "NG", "NGA", "566");
			this.Add("Niue", "NU", "NIU", "570");
			this.Add("Norfolk Island", "NF", "NFK", "574");
			this.Add("Northern Mariana Islands", "MP", "MNP", "580");
			this.Add("Norway", "NO", "NOR", "578");
			this.Add("Oman", "OM", "OMN", "512");
			this.Add("Pakistan", "PK", "PAK", "586");
			this.Add("Palau", "PW", "PLW", "585");
			this.Add("Palestinian Territory, Occupied", "PS", "PSE", "275");
			this.Add("Panama", "PA", "PAN", "591");
			this.Add("Papua New Guinea", "PG", "PNG", "598");
			this.Add("Paraguay", "PY", "PRY", "600");
			this.Add("Peru", "PE", "PER", "604");
			this.Add("Philippines", "PH", "PHL", "608");
			this.Add("Pitcairn", "PN", "PCN", "612");
			this.Add("Poland", "PL", "POL", "616");
			this.Add("Portugal", "PT", "PRT", "620");
			this.Add("Puerto Rico", "PR", "PRI", "630");
			this.Add("Qatar", "QA", "QAT", "634");
			this.Add("Réunion", "RE", "REU", "638");
			this.Add("Romania", "RO", "ROU", "642");
			this.Add("Russian Federation", "RU", "RUS", "643");
			this.Add("Rwanda", "RW", "RWA", "646");
			this.Add("Saint-Barthélemy", "BL", "BLM", "652");
			this.Add("Saint Helena", "SH", "SHN", "654");
			this.Add("Saint Kitts and Nevis", "KN", "KNA", "659");
			this.Add("Saint Lucia", "LC", "LCA", "662");
			this.Add("Saint-Martin (French part)", "MF", "MAF", "663");
			this.Add("Saint Pierre and Miquelon", "PM", "SPM", "666");
			this.Add("Saint Vincent and Grenadines", "VC", "VCT", "670");
			this.Add("Samoa", "WS", "WSM", "882");
			this.Add("San Marino", "SM", "SMR", "674");
			this.Add("Sao Tome and Principe", "ST", "STP", "678");
			this.Add("Saudi Arabia", "SA", "SAU", "682");
			this.Add("Senegal", "SN", "SEN", "686");
			this.Add("Serbia", "RS", "SRB", "688");
			this.Add("Seychelles", "SC", "SYC", "690");
			this.Add("Sierra Leone", "SL", "SLE", "694");
			this.Add("Singapore", "SG", "SGP", "702");
			this.Add("Slovakia", "SK", "SVK", "703");
			this.Add("Slovenia", "SI", "SVN", "705");
			this.Add("Solomon Islands", "SB", "SLB", "090");
			this.Add("Somalia", "SO", "SOM", "706");
			this.Add("South Africa", "ZA", "ZAF", "710");
			this.Add("South Georgia and the South Sandwich Islands", "GS", "SGS", "239");
			this.Add("South Sudan", "SS", "SSD", "728");
			this.Add("Spain", "ES", "ESP", "724");
			this.Add("Sri Lanka", "LK", "LKA", "144");
			this.Add("Sudan", "SD", "SDN", "736");
			// Names are stored and returned exactly as written, including any punctuation inside
			// them.
			this.Add("Suriname *", "SR", "SUR", "740");
			this.Add("Svalbard and Jan Mayen Islands", "SJ", "SJM", "744");
			this.Add("Swaziland", "SZ", "SWZ", "748");
			this.Add("Sweden", "SE", "SWE", "752");
			this.Add("Switzerland", "CH", "CHE", "756");
			this.Add("Syrian Arab Republic (Syria)", "SY", "SYR", "760");
			this.Add("Taiwan, Republic of China", "TW", "TWN", "158");
			this.Add("Tajikistan", "TJ", "TJK", "762");
			this.Add("Tanzania *, United Republic of", "TZ", "TZA", "834");
			this.Add("Thailand", "TH", "THA", "764");
			this.Add("Timor-Leste", "TL", "TLS", "626");
			this.Add("Togo", "TG", "TGO", "768");
			this.Add("Tokelau", "TK", "TKL", "772");
			this.Add("Tonga", "TO", "TON", "776");
			this.Add("Trinidad and Tobago", "TT", "TTO", "780");
			this.Add("Tunisia", "TN", "TUN", "788");
			this.Add("Turkey", "TR", "TUR", "792");
			this.Add("Turkmenistan", "TM", "TKM", "795");
			this.Add("Turks and Caicos Islands", "TC", "TCA", "796");
			this.Add("Tuvalu", "TV", "TUV", "798");
			this.Add("Uganda", "UG", "UGA", "800");
			this.Add("Ukraine", "UA", "UKR", "804");
			this.Add("United Arab Emirates", "AE", "ARE", "784");
			this.Add("United Kingdom", "GB", "GBR", "826");
			this.Add("United States of America", "US", "USA", "840");
			this.Add("United States Minor Outlying Islands", "UM", "UMI", "581");
			this.Add("Uruguay", "UY", "URY", "858");
			this.Add("Uzbekistan", "UZ", "UZB", "860");
			this.Add("Vanuatu", "VU", "VUT", "548");
			this.Add("Venezuela (Bolivarian Republic of)", "VE", "VEN", "862");
			this.Add("Viet Nam", "VN", "VNM", "704");
			this.Add("Virgin Islands, US", "VI", "VIR", "850");
			this.Add("Wallis and Futuna Islands", "WF", "WLF", "876");
			this.Add("Western Sahara", "EH", "ESH", "732");
			this.Add("Yemen", "YE", "YEM", "887");
			this.Add("Zambia", "ZM", "ZMB", "894");
			this.Add("Zimbabwe", "ZW", "ZWE", "716");
		}
		/// <summary>
		/// After this call, GetCountry throws a NullReferenceException because it calls TryGetValue
		/// on a null dictionary. An enumeration started afterwards throws on its first MoveNext,
		/// because the iterator body reads the null list only then. Init makes the service usable
		/// again.
		/// </summary>
		public void Release()
		{
			this.m_codeToName = null;
			this.m_entries = null;
		}
		/// <summary>
		/// Stores one country in both collections. A null isoAlpha2Code makes the dictionary
		/// indexer throw ArgumentNullException before the list is touched. A repeated code
		/// overwrites the dictionary name but adds a second pair to the list, so the two
		/// collections can disagree.
		/// </summary>
		private void Add(string name, string isoAlpha2Code, string isoAlpha3Code, string isoNumericCode)
		{
			// The indexer is used instead of Dictionary.Add, so a repeated code replaces the
			// earlier name instead of throwing.
			this.m_codeToName[isoAlpha2Code] = name;
			// The list gets its own pair so enumeration order does not depend on dictionary
			// ordering, which is not guaranteed.
			this.m_entries.Add(new System.Collections.Generic.KeyValuePair<string, string>(isoAlpha2Code, name));
		}
		/// <summary>
		/// Because this method is public, a foreach loop can run directly over a CountryService
		/// instance. It yields each code and name pair from the list in insertion order, starting
		/// with the empty code and "None". This is an iterator, so nothing runs until the first
		/// MoveNext. The list reference is read at that point, and a Release before then causes a
		/// NullReferenceException.
		/// </summary>
		public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, string>> GetEnumerator()
		{
			// The list is read once when the loop begins. Init assigns a new list rather than
			// changing this one, so calling Init during enumeration does not break the loop.
			foreach (System.Collections.Generic.KeyValuePair<string, string> it in this.m_entries)
			{
				yield return it;
			}
			yield break;
		}
		/// <summary>
		/// Looks up a display name by two-letter code. The default string comparer is ordinal and
		/// case-sensitive, so "JP" returns "Japan" but "jp" returns null. Any code not in the
		/// table, such as "XX", also returns null. A null argument makes TryGetValue throw
		/// ArgumentNullException.
		/// </summary>
		public string GetCountry(string isoAlpha2Code)
		{
			string result;
			// The bool result is ignored. On a miss, TryGetValue sets result to null, and that
			// null is what the caller gets, so callers must check for null themselves.
			this.m_codeToName.TryGetValue(isoAlpha2Code, out result);
			return result;
		}
	}
}
