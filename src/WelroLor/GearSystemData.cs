/*
 * Loads gear balancing tables from CSV text assets on MightyGlobalData.Instance and answers
 * stats-level, upgrade-cost, rank-up and fuse queries against them, mostly through static wrappers
 * over the singleton Instance. The constructor calls Reset, which runs six nested loader classes
 * in a fixed order and then _Initialize, which derives a cumulative bonus table and the upgrade
 * level range of each rank. The order matters: the upgrades CSV fills UpgradesPerRank,
 * AffixLevelMax and BestAvailableRank, which later loaders use to size their tables. Each CSV goes
 * through CSVParser into rows of string cells, and most malformed rows throw instead of being
 * skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /*
     *  Gear system data
     *  
     *  This should load the gear upgrades from CSV file
     *  This will have all the fields to generate gear
     *  This will have all methods of computation about gear system
     */
    public class GearSystemData : Singleton<GearSystemData>
    {
        public const float DefaultAlignment = 0.5f;

        /// <summary>
        /// Upgrade count for each rank, indexed by rank and filled from the UpgradesPerRank CSV
        /// row; its length minus one becomes MaxRank, so _Initialize needs at least two entries to
        /// fill MaxLevelPerRank[0].
        /// </summary>
        public ushort[] UpgradesPerRank;

        /// <summary>
        /// Sizes the rank-up recipe table, and is the one rank whose upgrade cap comes from
        /// MaximumUpgradeAtBestAvailableRank instead of UpgradesPerRank.
        /// </summary>
        public byte BestAvailableRank;

        /// <summary>
        /// Zero means no upgrades at BestAvailableRank and no rank above it; a value N allows
        /// upgrades up to N - 1 there and lets BestRankMax go one rank higher.
        /// </summary>
        public ushort MaximumUpgradeAtBestAvailableRank;

        #region private fields
        /// <summary>
        /// Display names per gear type, filled once by the static constructor.
        /// </summary>
        private static GearTypeNameDictionary s_gearTypeNameDictionary;
        /// <summary>
        /// Per-rank bonus increments exactly as read; _Initialize sums them into
        /// BonusLevelPerAffixLevel.
        /// </summary>
        public short[,] RawBonusLevelPerAffixLevel;
        /// <summary>
        /// BestAvailableRank, plus one when MaximumUpgradeAtBestAvailableRank is non-zero, clamped
        /// to MaxRank.
        /// </summary>
        public byte BestRankMax;
        /// <summary>
        /// Tables indexed by affix level have AffixLevelMax + 1 slots so that level AffixLevelMax
        /// itself fits.
        /// </summary>
        public byte AffixLevelMax;
        private byte MaxRank;
        /// <summary>
        /// Cumulative bonus: for each affix level, row r holds the sum of raw rows 0 to r.
        /// </summary>
        private short[,] BonusLevelPerAffixLevel;
        /// <summary>
        /// Start level of each rank, MaxRank + 1 entries; MaxLevelPerRank below has only MaxRank
        /// entries because the top rank gets no end level.
        /// </summary>
        private ushort[] MinLevelPerRank;
        private ushort[] MaxLevelPerRank;
        /// <summary>
        /// Indexed [affix level max, gear upgrade level] because the loader stores file columns
        /// first.
        /// </summary>
        private uint[,] GearUpgradeCosts;
        /// <summary>
        /// Indexed [element, rank level], with BestAvailableRank rank slots.
        /// </summary>
        private GearRankUpRecipe[,] GearRankUpRecipes;
        private FuseRequirementsDictionary GearFuseRequirements;
        private FusePointsConversionDictionary GearFusePointsConversion;
        /// <summary>
        /// Indexed [affix level, affix level max], both from 0 to AffixLevelMax.
        /// </summary>
        private uint[,] GearFuseCosts;
        #endregion

        #region GearUpgradesCSV file loader construct
        /// <summary>
        /// Fills the target object's scalar fields and raw bonus table from a keyed CSV in which
        /// each row's first cell names the value the rest of the row carries.
        /// </summary>
        private static class GearUpgradesCSVLoader
        {
            /// <summary>
            /// Set at the start of each LoadCSV call and written by every reader, so the readers
            /// only make sense during that call.
            /// </summary>
            private static GearSystemData newGearSystemData = null;
            private static Dictionary<string, Action<string[]>> LineReaders;

            #region public static methods
            public static void LoadCSV(TextAsset gearUpgradesCSV, GearSystemData _newGearSystemData)
            {
                newGearSystemData = _newGearSystemData;
                List<string[]> result = CSVParser.ParseCSVFileToStringArray(gearUpgradesCSV);
                // Rows are handled in file order, so the UpgradesPerRank and AffixLevelMax rows
                // must come before RankUpBonusPerAffixLevel, which reads both; a first cell with
                // no registered reader makes the dictionary indexer throw KeyNotFoundException.
                foreach (string[] words in result)
                {
                    if (words.Length > 0)
                        LineReaders[words[0]](words);
                }
            }
            #endregion

            #region private static methods
            private static void ReadMaximumUpgradeAtBestAvailableRank(string[] words)
            {
                newGearSystemData.MaximumUpgradeAtBestAvailableRank = ushort.Parse(words[1]);
            }

            private static void ReadBestAvailableRank(string[] words)
            {
                newGearSystemData.BestAvailableRank = byte.Parse(words[1]);
            }

            private static void ReadRankUpBonusPerAffixLevel(string[] words)
            {
                int rankMax = newGearSystemData.UpgradesPerRank.Length;
                if (rankMax == 0)
                    throw new System.Exception("no rank?");
                if (newGearSystemData.AffixLevelMax == 0)
                    throw new System.Exception("affix level max 0?");
                // The row needs (ranks + 1) × (AffixLevelMax + 1) values after the key, read rank
                // by rank: with 3 ranks and AffixLevelMax 2 that is 4 × 3 = 12 cells, words[1] to
                // words[3] filling rank 0.
                newGearSystemData.RawBonusLevelPerAffixLevel = new short[rankMax + 1, newGearSystemData.AffixLevelMax + 1];

                int index = 0;
                for (int rankLevel = 0; rankLevel <= rankMax; rankLevel++)
                {
                    for (int affixLevelMax = 0; affixLevelMax <= newGearSystemData.AffixLevelMax; affixLevelMax++)
                    {
                        // Incrementing before reading skips words[0], the key cell.
                        index++;
                        newGearSystemData.RawBonusLevelPerAffixLevel[rankLevel, affixLevelMax] = short.Parse(words[index]);
                    }
                }
            }

            private static void ReadAffixLevelMax(string[] words)
            {
                newGearSystemData.AffixLevelMax = byte.Parse(words[1]);
            }

            private static void ReadUpgradesPerRank(string[] words)
            {
                // Every cell after the key is one rank's upgrade count, so the array length
                // follows the row length.
                newGearSystemData.UpgradesPerRank = new ushort[words.Length - 1];
                for (int i = 1; i < words.Length; i++)
                {
                    newGearSystemData.UpgradesPerRank[i - 1] = ushort.Parse(words[i]);
                }
            }
            #endregion

            #region construct
            /// <summary>
            /// Maps each row key to its reader; runs once, before LoadCSV first uses LineReaders.
            /// </summary>
            static GearUpgradesCSVLoader()
            {
                LineReaders = new Dictionary<string, Action<string[]>>();
                LineReaders.Add("UpgradesPerRank",              ReadUpgradesPerRank             );
                LineReaders.Add("AffixLevelMax",                ReadAffixLevelMax               );
                LineReaders.Add("RankUpBonusPerAffixLevel",     ReadRankUpBonusPerAffixLevel    );
                LineReaders.Add("BestAvailableRank",            ReadBestAvailableRank           );
                LineReaders.Add("MaximumUpgradeAtBestAvailableRank", ReadMaximumUpgradeAtBestAvailableRank);
            }
            #endregion
        }
        #endregion

        #region GearUpgradeCosts file loader construct
        /// <summary>
        /// Reads a plain numeric grid into costs[column, row], transposing the file layout so a
        /// column picks the affix level max and a row the upgrade level.
        /// </summary>
        private static class GearUpgradeCostsCSVLoader
        {
            #region public static methods
            public static uint[,] LoadCSV(TextAsset csvFile)
            {
                List<string[]> result = CSVParser.ParseCSVFileToStringArray(csvFile);

                // The first row sets the width: a shorter later row throws
                // IndexOutOfRangeException, and extra cells are ignored.
                int colmns = result[0].Length;
                int rows = result.Count;
                uint[,] costs = new uint[colmns, rows];
                for (int j = 0; j < rows; j++)
                {
                    for (int i = 0; i < colmns; i++)
                    {
                        string s = result[j][i];
                        uint cost = 0;
                        // Only FormatException is caught, so empty or text cells become 0 while a
                        // number too large for uint still throws.
                        try
                        {
                            cost = uint.Parse(s);
                        }
                        catch (System.FormatException)
                        { }
                        costs[i, j] = cost;
                    }
                }

                return costs;
            }
            #endregion
        }
        #endregion

        #region GearRankUpRecipes file loader construct
        /// <summary>
        /// Builds material recipes per gear element and rank from rows of [element name, rank,
        /// material id, count, material id, count, ...].
        /// </summary>
        private static class GearRankUpRecipesCSVLoader
        {
            #region private static fields
            private const int c_elementCount = 4;
            private const int c_headerWidth = 2;
            private const int c_materialDescWidth = 2;
            #endregion

            #region public static methods
            public static GearRankUpRecipe[,] LoadCSV(TextAsset csvFile, GearSystemData gearSystemData)
            {
                List<string[]> result = CSVParser.ParseCSVFileToStringArray(csvFile);
                // Ranks at or above BestAvailableRank get no recipe, so the table has exactly
                // BestAvailableRank rank slots.
                byte gearRankLevelMin = gearSystemData.BestAvailableRank;
                // Get a fresh matrix with default GearRankUpRecipe values
                GearRankUpRecipe[,] infos = new GearRankUpRecipe[c_elementCount, gearRankLevelMin];

                for (int iLine = 0; iLine < result.Count; iLine++)
                {
                    string[] words = result[iLine];
                    int wordsCount = words.Length;
                    // Rejects rows shorter than the two header cells or with an odd count, which
                    // would leave a material without its count.
                    if (wordsCount < c_headerWidth || wordsCount % c_materialDescWidth != 0)
                    {
                        throw new Exception(string.Format("Invalid columns count in \"{0}\" at line {1} : {2}. There should be at least {3} columns, and the count should be even ([gearElement + rank] + n pairs of [materialID + count])"
                                                        , csvFile.name
                                                        , iLine
                                                        , wordsCount
                                                        , c_headerWidth));
                    }
                    // A file rank N lands at index N - 1, which GetRankUpCost reads when a gear's
                    // RankLevel is N - 1.
                    int iGearRank = int.Parse(words[1]) - 1; // Minus one : see file

                    if (iGearRank < gearRankLevelMin)
                    { // Not managing a rank up from max or above
                        int iPair = 0;
                        // Counts pairs up to the first one whose two cells are both empty, since
                        // iPair only grows after a pair passes the check. Example: "Fire,2,A,3,,"
                        // has pairs at cells 2 and 4, the second is empty, so iPair ends at 1.
                        for (int i = c_headerWidth; i < wordsCount; i += c_materialDescWidth, iPair++)
                        {
                            if (words[i] == string.Empty && words[i + 1] == string.Empty)
                            {// There are no remaining material descriptions
                                break;
                            }
                        }

                        // A row with no materials leaves its slot at the default value and never
                        // parses the element name.
                        if (iPair > 0)
                        {
                            // Case-insensitive parse; an unknown name throws ArgumentException,
                            // and the element's value is the first index, so it must be below
                            // c_elementCount. A later row for the same element and rank replaces
                            // the earlier materials.
                            GearElement element = (GearElement)Enum.Parse(typeof(GearElement), words[0], true);
                            infos[(int)element, iGearRank].m_requiredMaterials = new GearRankUpRecipe.RankUpRecipeMaterialDescription[iPair];
                            for (int i = 0; i < iPair; i++)
                            {
                                int offset = c_headerWidth + (i * c_materialDescWidth);
                                infos[(int)element, iGearRank].m_requiredMaterials[i] = new GearRankUpRecipe.RankUpRecipeMaterialDescription(words[offset], words[offset + 1]);
                            }
                        }
                    }
                }
                return infos;
            }
            #endregion
        }
        #endregion

        #region GearFuseRequirements file loader construct
        /// <summary>
        /// Reads rows of [quality, from affix level, requirement] into a
        /// FuseRequirementsDictionary.
        /// </summary>
        private static class GearFuseRequirementsCSVLoader
        {
            #region private static fields
            private const int c_elementCount = 4;
            private const int c_headerWidth = 2;
            private const int c_materialDescWidth = 2;
            #endregion

            #region public static methods
            public static FuseRequirementsDictionary LoadCSV(TextAsset csvFile, GearSystemData gearSystemData)
            {
                List<string[]> result = CSVParser.ParseCSVFileToStringArray(csvFile);
                // Triangular count AffixLevelMax × (AffixLevelMax + 1) / 2 given to the dictionary
                // constructor, e.g. 10 for AffixLevelMax 4.
                int lengthFirstRow = gearSystemData.AffixLevelMax * (gearSystemData.AffixLevelMax + 1) / 2;
                FuseRequirementsDictionary infos = new FuseRequirementsDictionary(lengthFirstRow);

                for (int i = 0; i < result.Count; ++i)
                {
                    string[] words = result[i];
                    if (words.Length != 3)
                    {
                        throw new System.FormatException(string.Format("line {0} in csv \"{1}\" does not contain 3 elements", i, csvFile.name));
                    }
                    // Qualities 0 and 1 are rejected before the decrement below.
                    byte quality = byte.Parse(words[0]);
                    if (quality < 2)
                    {
                        throw new System.OverflowException(string.Format("line {0} in csv \"{1}\" has a quality < 2 ({2}). Quality must always be > 2", i, csvFile.name, quality));
                    }
                    quality--;  // minus one : see CSV file
                    // After the decrement the quality is on the scale GetFuseRequirement passes
                    // first, a gear's AffixLevelMax; rows with a file quality above AffixLevelMax
                    // + 1 are dropped.
                    if (quality > gearSystemData.AffixLevelMax)
                        continue;
                    byte fromAffixLevel = byte.Parse(words[1]);
                    ushort requirement = ushort.Parse(words[2]);

                    infos.SetFuseRequirement(quality, fromAffixLevel, requirement);
                }

                return infos;
            }
            #endregion
        }
        #endregion

        #region GearFusePointsConversion file loader construct
        /// <summary>
        /// Reads rows of [quality, element number, from affix level, points] into a
        /// FusePointsConversionDictionary.
        /// </summary>
        private static class GearFusePointsConversionCSVLoader
        {
            #region private static fields
            private const int c_elementCount = 4;
            private const int c_headerWidth = 2;
            private const int c_materialDescWidth = 2;
            #endregion

            #region public static methods
            public static FusePointsConversionDictionary LoadCSV(TextAsset csvFile, GearSystemData gearSystemData)
            {
                List<string[]> result = CSVParser.ParseCSVFileToStringArray(csvFile);
                int lengthFirstRow = gearSystemData.AffixLevelMax * (gearSystemData.AffixLevelMax + 1) / 2;
                FusePointsConversionDictionary infos = new FusePointsConversionDictionary(lengthFirstRow);

                for (int i = 0; i < result.Count; ++i)
                {
                    string[] words = result[i];
                    if (words.Length != 4)
                    {
                        throw new System.FormatException(string.Format("line {0} in csv \"{1}\" does not contain 4 elements", i, csvFile.name));
                    }

                    byte quality = byte.Parse(words[0]);
                    // The element is a number here, not a name as in the recipe file, and the enum
                    // cast does not check it against GearElement's defined values.
                    GearElement element = (GearElement)byte.Parse(words[1]);
                    byte fromAffixLevel = byte.Parse(words[2]);
                    ushort requirement = ushort.Parse(words[3]);

                    // The arguments go in a different order from the columns, from affix level
                    // first; unlike the requirements loader, quality is not decremented.
                    infos.SetFusePoints(fromAffixLevel, quality, (byte)element, requirement);
                }

                return infos;
            }
            #endregion
        }
        #endregion

        #region GearFuseCosts file loader construct
        /// <summary>
        /// Reads rows of [affix level, affix level max, cost] into a square table.
        /// </summary>
        private static class GearFuseCostsCSVLoader
        {
            #region public static methods
            public static uint[,] LoadCSV(TextAsset csvFile, byte affixLevelMax)
            {
                // Turns the maximum into a size so levels 0 to AffixLevelMax fit: AffixLevelMax 4
                // gives a 5 × 5 table.
                affixLevelMax++;

                List<string[]> result = CSVParser.ParseCSVFileToStringArray(csvFile);

                int colmns = result[0].Length;
                // Only the first row's width is checked; a later row with fewer than three cells
                // throws IndexOutOfRangeException when its cells are read.
                if (colmns != 3)
                    throw new FormatException(csvFile.name + " does not have 3 columns");
                int rows = result.Count;
                // Pairs absent from the file stay 0, and a repeated pair keeps the last cost.
                uint[,] costs = new uint[affixLevelMax, affixLevelMax];
                for (int j = 0; j < rows; j++)
                {
                    // Convert.ToByte throws on non-numeric text or values above 255.
                    byte affixLevelRange = Convert.ToByte(result[j][0]);
                    byte affixLevelMaxRange = Convert.ToByte(result[j][1]);

                    // The error messages count lines from 1.
                    if (affixLevelRange >= affixLevelMax)
                        throw new IndexOutOfRangeException("affixLevel at line " + (j + 1) + " is out of range (" + affixLevelRange + ")");
                    if (affixLevelMaxRange >= affixLevelMax)
                        throw new IndexOutOfRangeException("affixLevelMax at line " + (j + 1) + " is out of range (" + affixLevelMaxRange + ")");

                    uint cost = Convert.ToUInt32(result[j][2]);
                    
                    costs[affixLevelRange, affixLevelMaxRange] = cost;
                }
                return costs;
            }
            #endregion
        }
        #endregion

        #region public constructor
        /// <summary>
        /// Loading happens here, so MightyGlobalData.Instance must already hold all six CSV assets
        /// when this object is constructed.
        /// </summary>
        public GearSystemData()
        {
            Reset();
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Relies on enum order: every GearType whose numeric value is at least that of
        /// TwoHandsHammer counts as two-handed.
        /// </summary>
        public static bool IsTwoHandedWeapon(Gear gear)
        {
            return (int)gear.EquipmentType >= (int)GearType.TwoHandsHammer;
        }
        #endregion

        #region public properties
        public static GearTypeNameDictionary GearTypeNameDictionary {  get { return s_gearTypeNameDictionary; } }

        /// <summary>
        /// Fixed display names for each listed gear type; Shield shows as "Off-hand".
        /// </summary>
        static GearSystemData()
        {
            GearTypeNameDictionary dict = new GearTypeNameDictionary();
            dict.Add(GearType.Boots, "Boots");
            dict.Add(GearType.Chest, "Chest");
            dict.Add(GearType.Gauntlets, "Gauntlets");
            dict.Add(GearType.Helmet, "Helmet");
            dict.Add(GearType.OneHandAxe, "One-hand Axe");
            dict.Add(GearType.OneHandHammer, "One-hand Hammer");
            dict.Add(GearType.OneHandSpear, "One-hand Spear");
            dict.Add(GearType.OneHandStaff, "One-hand Staff");
            dict.Add(GearType.OneHandSword, "One-hand Sword");
            dict.Add(GearType.OneHandWand, "One-hand Wand");
            dict.Add(GearType.Pants, "Pants");
            dict.Add(GearType.Shield, "Off-hand");
            dict.Add(GearType.Shoulder, "Shoulders");
            dict.Add(GearType.TwoHandsHammer, "Two-hands Hammer");

            s_gearTypeNameDictionary = dict;
        }
        #endregion

        #region public static/instance methods

        #region Loaders
        public void LoadGearUpgradesFromCSV(TextAsset csvFile)
        {
            GearUpgradesCSVLoader.LoadCSV(csvFile, this);
        }
        public void LoadGearUpgradeCostsFromCSV(TextAsset csvFile)
        {
            GearUpgradeCosts = GearUpgradeCostsCSVLoader.LoadCSV(csvFile);
        }
        public void LoadGearRankUpRecipesFromCSV(TextAsset csvFile)
        {
            GearRankUpRecipes = GearRankUpRecipesCSVLoader.LoadCSV(csvFile, this);
        }
        public void LoadGearFuseRequirementsFromCSV(TextAsset csvFile)
        {
            GearFuseRequirements = GearFuseRequirementsCSVLoader.LoadCSV(csvFile, this);
        }
        public void LoadGearFusePointsConversionFromCSV(TextAsset csvFile)
        {
            GearFusePointsConversion = GearFusePointsConversionCSVLoader.LoadCSV(csvFile, this);
        }

        public void LoadGearFuseCostsFromCSV(TextAsset csvFile)
        {
            GearFuseCosts = GearFuseCostsCSVLoader.LoadCSV(csvFile, AffixLevelMax);
        }

        /// <summary>
        /// The upgrades file goes first because the recipe loader reads BestAvailableRank and the
        /// fuse requirement, fuse points and fuse cost loaders read AffixLevelMax from it.
        /// </summary>
        public void Reset()
        {
            LoadGearUpgradesFromCSV(MightyGlobalData.Instance.GearUpgrades);
            LoadGearUpgradeCostsFromCSV(MightyGlobalData.Instance.GearUpgradeCostsSC);
            LoadGearRankUpRecipesFromCSV(MightyGlobalData.Instance.GearRankUpRecipes);

            LoadGearFuseRequirementsFromCSV(MightyGlobalData.Instance.GearFuseRequirements);
            LoadGearFusePointsConversionFromCSV(MightyGlobalData.Instance.GearFusePointsConversion);
            LoadGearFuseCostsFromCSV(MightyGlobalData.Instance.GearFuseCosts);

            _Initialize();
        }

        /// <summary>
        /// Recomputes the derived tables from the current public fields without reading any CSV,
        /// e.g. after UpgradesPerRank or RawBonusLevelPerAffixLevel is changed directly.
        /// </summary>
        public static void Initialize()
        {
            Instance._Initialize();
        }

        private void _Initialize()
        {
            // Example with UpgradesPerRank [10, 10, 10, 5]: MaxRank is 3, so MinLevelPerRank gets
            // 4 slots and MaxLevelPerRank 3.
            MaxRank = (byte)(UpgradesPerRank.Length - 1);
            MinLevelPerRank = new ushort[MaxRank + 1];
            MaxLevelPerRank = new ushort[MaxRank];

            // Example: BestAvailableRank 2 with MaximumUpgradeAtBestAvailableRank 4 gives 3, then
            // the clamp to MaxRank applies.
            BestRankMax = MaximumUpgradeAtBestAvailableRank > 0 ? (byte)(BestAvailableRank + 1) : BestAvailableRank;
            BestRankMax = Math.Min(BestRankMax, MaxRank);

            // Copying keeps the raw increments intact, so calling _Initialize again sums from the
            // loaded values rather than from already summed ones.
            BonusLevelPerAffixLevel = (short[,])RawBonusLevelPerAffixLevel.Clone();

            // computing the bonus level per rank for each level of affixes
            for (int rank = 1; rank <= MaxRank; rank++)
            {
                for (int affix = 0; affix <= AffixLevelMax; affix++)
                {
                    // Each rank adds the already summed row below it: a raw column [2, 3, 5]
                    // becomes [2, 5, 10].
                    BonusLevelPerAffixLevel[rank, affix] += BonusLevelPerAffixLevel[rank - 1, affix];
                }
            }

            // computing the range of upgrade level for each rank
            MinLevelPerRank[0] = 1;
            // Rank 0 runs from level 1 to UpgradesPerRank[0] - 1.
            MaxLevelPerRank[0] = (ushort)(UpgradesPerRank[0] - 1);
            for (int rank = 1; rank < MaxRank; rank++)
            {
                // With [10, 10, 10, 5], ranks 0 to 2 start at 1, 10 and 19 and end at 9, 19 and
                // 28.
                MinLevelPerRank[rank] = (ushort)(MinLevelPerRank[rank - 1] + UpgradesPerRank[rank - 1] - 1);
                MaxLevelPerRank[rank] = (ushort)(MinLevelPerRank[rank] + UpgradesPerRank[rank] - 1);
            }
            // The top rank gets only a start level; with the same numbers it is 19 + 10 = 29.
            MinLevelPerRank[MaxRank] = (ushort)(MinLevelPerRank[MaxRank - 1] + UpgradesPerRank[MaxRank - 1]);
        }


        #endregion

        /**
         * Determine if the given gear is part of an attachment slot.
         * This way we can know if we need to check if the character is compatible with the provided gear.
         */
        public static bool IsAttachmentSlot(GearSlot slot)
        {    
            // Only the main-hand and off-hand slots count.
            return slot == GearSlot.MainHand || slot == GearSlot.OffHand;
        }

        /// <summary>
        /// Computes stats level.
        /// </summary>
        /// <param name="rankLevelMax">rank level without the upgrades at maximum level could be usefull to get the former.</param>
        public static int ComputePotentialStatsLevel(byte rankLevelMax, byte affixLevelMax)
        {
            if (rankLevelMax < 1)
                throw new System.ArgumentOutOfRangeException("rankLevelMax must be >= 1");

            // At BestRankMax with a non-zero cap, the level is computed one rank lower with cap -
            // 1 upgrades; with a zero cap it stays at that rank with 0 upgrades. Other ranks
            // assume their full UpgradesPerRank - 1 upgrades. Example: BestRankMax 3 and cap 4
            // give rank 2 with 3 upgrades.
            ushort upgradeLevel = 0;
            if (rankLevelMax == Instance.BestRankMax)
            {
                if (Instance.MaximumUpgradeAtBestAvailableRank != 0) // Allowing rank ups
                {
                    upgradeLevel = (ushort)(Instance.MaximumUpgradeAtBestAvailableRank - 1);
                    rankLevelMax--;
                }
            }
            else
            {
                // rankLevelMax must be below UpgradesPerRank.Length here, or the index throws.
                upgradeLevel = (ushort)(Instance.UpgradesPerRank[rankLevelMax] - 1);
            }

            return ComputeStatsLevel(rankLevelMax, upgradeLevel, affixLevelMax);
        }

        public static int ComputeStatsLevel(byte rankLevel, ushort upgradeLevel, byte affixLevelMax)
        {
            return Instance._ComputeStatsLevel(rankLevel, upgradeLevel, affixLevelMax);
        }

        public static ushort GetUpgradeLevelMin(byte rankLevel)
        {
            ushort minLevelInRank;
            // The top rank's start comes from the end of the rank below plus one instead of
            // MinLevelPerRank; a rank above MaxRank throws IndexOutOfRangeException.
            if (rankLevel == Instance.MaxRank)
            {
                minLevelInRank = (ushort)(Instance.MaxLevelPerRank[Instance.MaxRank - 1] + 1);
            }
            else
            {
                minLevelInRank = Instance.MinLevelPerRank[rankLevel];
            }

            return minLevelInRank;
        }

        private int _ComputeStatsLevel(byte rankLevel, ushort upgradeLevel, byte affixLevelMax)
        {
            ushort minLevelInRank = GetUpgradeLevelMin(rankLevel);
            short bonusLevel = BonusLevelPerAffixLevel[rankLevel, affixLevelMax];

            // Example: rank 1 starting at level 10, 3 upgrades and a summed bonus of 5 give 5 + 3
            // + 10 = 18.
            return bonusLevel + upgradeLevel + minLevelInRank;
        }

        public static void UpgradeGearToBestOverallStatsLevel(ref Gear gear)
        {
            Instance._UpgradeGearToBestOverallStatsLevel(ref gear);
        }

        private void _UpgradeGearToBestOverallStatsLevel(ref Gear gear)
        {
            // RankLevelMax is set before GetBestRankUpLevel runs on the gear, and UpgradeLevel
            // uses the RankLevel that call returns; ref lets these writes reach the caller's
            // variable even if Gear is a value type.
            gear.RankLevelMax = BestRankMax;
            gear.RankLevel = gear.GetBestRankUpLevel();

            gear.UpgradeLevel = GetMaxUpgrade(gear.RankLevel);

            gear.AffixLevelMax = AffixLevelMax;
            gear.AffixLevel = gear.AffixLevelMax;
        }

        public static int BestOverallStatsLevel
        {
            get
            {
                // The rank is BestRankMax while the upgrade cap is the one for BestAvailableRank,
                // with the highest affix level.
                return Instance._ComputeStatsLevel(Instance.BestRankMax, GetMaxUpgrade(Instance.BestAvailableRank), Instance.AffixLevelMax);
            }
        }

        public static ushort GetMaxUpgrade(byte rankLevel)
        {
            return Instance._GetMaxUpgrade(rankLevel);
        }
        private ushort _GetMaxUpgrade(byte rankLevel)
        {
            // BestAvailableRank uses its special cap whatever UpgradesPerRank says; ranks past the
            // table allow no upgrades, and other ranks allow UpgradesPerRank - 1, e.g. 10 gives 9.
            if (rankLevel == BestAvailableRank)
            {
                if (MaximumUpgradeAtBestAvailableRank == 0) // No rank up
                {
                    return MaximumUpgradeAtBestAvailableRank; // But not -1 because that would result in underflow 
                }
                return (ushort)(MaximumUpgradeAtBestAvailableRank - 1);
            }
            if (rankLevel >= UpgradesPerRank.Length)
            {
                return 0;
            }
            return (ushort)(UpgradesPerRank[rankLevel] - 1);
        }

        /// <summary>
        /// Gets the type of playstyle brought by the gear, from it's gear type.
        /// </summary>
        public static GearPlaystyle GetPlaystyleFromGearType(GearType gearType)
        {
            // Non-weapon types, Shield included, throw InvalidOperationException.
            switch (gearType)
            {
                case GearType.OneHandSword:
                case GearType.OneHandHammer:
                case GearType.OneHandAxe:
                    return GearPlaystyle.OneHandSlash;
                case GearType.OneHandSpear:
                    return GearPlaystyle.OneHandThrust;
                case GearType.OneHandStaff:
                case GearType.OneHandWand:
                    return GearPlaystyle.OneHandCast;
                case GearType.TwoHandsHammer:
                    return GearPlaystyle.TwoHands;
                default:
                    throw new InvalidOperationException(gearType + " is not a weapon!");
            }
        }

        /// <summary>
        /// Gets the gear slot from the gear type.
        /// </summary>
        public static GearSlot GetSlotFromGearType(GearType gearType)
        {
            // All weapons, the two-handed one included, go to MainHand; any type not listed
            // throws.
            switch (gearType)
            {
                case GearType.Helmet:
                    return GearSlot.Helmet;
                case GearType.Shoulder:
                    return GearSlot.Shoulder;
                case GearType.Chest:
                    return GearSlot.Chest;
                case GearType.Gauntlets:
                    return GearSlot.Gauntlets;
                case GearType.Pants:
                    return GearSlot.Pants;
                case GearType.Boots:
                    return GearSlot.Boots;
                // weapons
                case GearType.OneHandSword:
                case GearType.OneHandHammer:
                case GearType.OneHandAxe:
                case GearType.OneHandSpear:
                case GearType.OneHandStaff:
                case GearType.OneHandWand:
                case GearType.TwoHandsHammer:
                    return GearSlot.MainHand;
                case GearType.Shield:
                    return GearSlot.OffHand;
                default:
                    throw new Exception(string.Format("gear type {0} is not managed yet!", gearType.ToString()));
            }
        }

        public static uint ComputeUpgradeCost(Gear gear, int nbUpgrades = 1)
        {
            // Sums the cost of each of the next nbUpgrades levels, so a count of 0 or less costs
            // 0. Example: RankLevel 1 starting at 10, UpgradeLevel 2 and one upgrade read row 10 +
            // 3 + 1 - 1 = 13 in column AffixLevelMax.
            uint cost = 0;
            for (int i = 1; i <= nbUpgrades; i++)
            {
                int gearUpgradeLevel = ComputeGearUpgradeLevel(gear, gear.UpgradeLevel + i);

                // computing virtual cost for "stats level" 
                cost += Instance.GearUpgradeCosts[gear.AffixLevelMax, gearUpgradeLevel];
            }

            return cost;
        }

        private static int ComputeGearUpgradeLevel(Gear gear, int upgradeLevel)
        {
            // Adding RankLevel - 1 moves the same upgrade count to a later cost row at each higher
            // rank.
            return GetUpgradeLevelMin(gear.RankLevel) + upgradeLevel + gear.RankLevel - 1;
        }

        public static void GetRankUpCost(Gear gear, ref MightyResourcesPack costPack)
        {
            // Earlier contents of the pack are dropped; the soft currency part is the cost of a
            // single upgrade from the current level.
            costPack.Reset();
            costPack.AddCurrency(MightyCurrencyType.Soft, ComputeUpgradeCost(gear, 1));

            // Adding material cost
            Instance.GearRankUpRecipes[(int)gear.Element, gear.RankLevel].AddToResourcesPack(ref costPack);
        }

        public ushort GetFuseRequirement(Gear gear)
        {
            // Looks up the requirement for the next affix level, AffixLevel + 1, at the gear's
            // AffixLevelMax.
            return GearFuseRequirements.GetFuseRequirement(gear.AffixLevelMax, (byte)(gear.AffixLevel + 1));
        }

        public ushort GetFuseRequirement(byte affixLevelMax, byte affixLevel)
        {
            return GearFuseRequirements.GetFuseRequirement(affixLevelMax, (byte)(affixLevel + 1));
        }

        public ushort GetFusePointsGivenByGear(Gear gear)
        {
            return GearFusePointsConversion.GetFusePoints(gear);
        }

        public uint GetFuseSoftCurrencyCostPerFP(Gear receivingGear)
        {
            return GetFuseSoftCurrencyCostPerFP(receivingGear.AffixLevel, receivingGear.AffixLevelMax);
        }

        public uint GetFuseSoftCurrencyCostPerFP(byte affixLevel, byte affixLevelMax)
        {
            // The table is read at affixLevel + 1, so both indices are range-checked first and
            // throw ArgumentOutOfRangeException naming the argument. Example: AffixLevel 2 and
            // AffixLevelMax 3 read the file row "3,3,cost".
            if (affixLevel + 1 >= GearFuseCosts.GetLength(0))
                throw new System.ArgumentOutOfRangeException("affixLevel");
            if (affixLevelMax >= GearFuseCosts.GetLength(1))
                throw new System.ArgumentOutOfRangeException("affixLevelMax");
            return GearFuseCosts[affixLevel + 1, affixLevelMax];
        }
        #endregion
    }
}
