/*
 * Holds the experience modifier tables and the reinforcement record used by scenarios.
 * PieceExperienceTables maps each PieceExperience to a CohDamage set of bonuses, with one table
 * for foot pieces and one for vehicles chosen by IsVehicle. CohReinforcements describes a unit
 * that arrives on ForTurn for a PlayerName inside a hex region, with an optional AI script file
 * and a hidden flag. It exposes experience and region as strings for editing, and can rename
 * through INamed.
 */
using System;
using ZalteVan.Editor;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    public static class PieceExperienceTables
    {
        public static System.Collections.Generic.Dictionary<PieceExperience, CohDamage> FootDict;
        public static System.Collections.Generic.Dictionary<PieceExperience, CohDamage> VehicleDict;

        /// <summary>
        /// Runs once, before first use. Fields left out of an initializer stay zero, so Regular
        /// adds nothing. Example: an Elite foot piece gets Attack +1, Range +1 and FireCost -1,
        /// while an Elite vehicle gets Range +2. Looking up an experience that was not added here
        /// throws KeyNotFoundException.
        /// </summary>
        static PieceExperienceTables()
        {
            FootDict = new System.Collections.Generic.Dictionary<PieceExperience, CohDamage>();
            VehicleDict = new System.Collections.Generic.Dictionary<PieceExperience, CohDamage>();

            FootDict.Add(PieceExperience.Green, new CohDamage() { Attack = -1, AttackVsArmor = -1, Range = -1, FireCost = +1 });
            FootDict.Add(PieceExperience.Trained, new CohDamage() { FireCost = 1 });
            FootDict.Add(PieceExperience.Regular, new CohDamage() { });
            FootDict.Add(PieceExperience.Experienced, new CohDamage() { FrontDefense = 1, FlankDefense = 1 });
            FootDict.Add(PieceExperience.Veteran, new CohDamage() { Attack = 1, AttackVsArmor = 1, FlankDefense = 1, FrontDefense = 1, RallyBonus = 1 });
            FootDict.Add(PieceExperience.Elite, new CohDamage() { Attack = 1, AttackVsArmor = 1, FlankDefense = 1, FrontDefense = 1, RallyBonus = 1, Range = 1, FireCost = -1 });

            VehicleDict.Add(PieceExperience.Green, new CohDamage() { });
            VehicleDict.Add(PieceExperience.Trained, new CohDamage() { Range = -2, FireCost = 1 });
            VehicleDict.Add(PieceExperience.Regular, new CohDamage() { });
            VehicleDict.Add(PieceExperience.Experienced, new CohDamage() { FrontDefense = 1, FlankDefense = 1 });
            VehicleDict.Add(PieceExperience.Veteran, new CohDamage() { Attack = 1, AttackVsArmor = 1, FlankDefense = 1, FrontDefense = 1, RallyBonus = 1 });
            VehicleDict.Add(PieceExperience.Elite, new CohDamage() { Attack = 1, AttackVsArmor = 1, FlankDefense = 1, FrontDefense = 1, RallyBonus = 1, Range = 2, FireCost = -1 });
        }
        /// <summary>
        /// Any piece whose IsVehicle is false reads the foot table.
        /// </summary>
        static System.Collections.Generic.Dictionary<PieceExperience, CohDamage> GetDict(CohPiece coh)
        {
            if (!coh.IsVehicle)
                return FootDict;
            else
                return VehicleDict;
        }
        public static int Attack(CohPiece coh)
        {
            return GetDict(coh)[coh.Experience].Attack;
        }
        /// <summary>
        /// Reads FrontDefense only; no accessor here returns FlankDefense or AttackVsArmor.
        /// </summary>
        public static int Defense(CohPiece coh)
        {
            return GetDict(coh)[coh.Experience].FrontDefense;
        }
        public static int Range(CohPiece coh)
        {
            return GetDict(coh)[coh.Experience].Range;
        }
        public static int FireCost(CohPiece coh)
        {
            return GetDict(coh)[coh.Experience].FireCost;
        }
        public static int RallyBonus(CohPiece coh)
        {
            return GetDict(coh)[coh.Experience].RallyBonus;
        }
    }
    
    [Serializable]
    public class CohReinforcements : INamed
    {
        #region Properties
        public string MasterName { get; set; }
        public string UnitName { get; set; }
        public IncludePiece DetailPiece { get; set; }
        public int ForTurn { get; set; }
        public PlayerName PlayerName { get; set; }
        public string AiScriptListFilename { get; set; }
        public bool IsHidden { get; set; }
        public Piece ExactPiece { get; set; }

        public string Description
        {
            get
            {
                return string.Format("{0} ({1}) [{2}] {3}",
                  UnitName,
                  MasterName,
                  AiScriptListFilename,
                  IsHidden ? Resources.CohReinforcements_Description_Hidden : "");
            }
        }

        public string RegionName
        {
            // Reads as an empty string when there is no region; the setter creates a region first,
            // so assigning a name never fails on null.
            get { return Region == null ? "" : Region.ReferenceName; }
            set 
            {
                if(Region == null)
                    Region = new HexRegionDescription();
                Region.ReferenceName = value;
            }
        }
        /// <summary>
        /// In the copying constructor this reference is shared with the source record, so a later
        /// RegionName change affects both.
        /// </summary>
        public HexRegionDescription Region = new HexRegionDescription();
        
        /// <summary>
        /// Stored as string so that users entering mistakes don't muck up the deserialize
        /// exception
        /// Used for both enter and view!
        /// </summary>
        public PieceExperience PieceExperience { get; set; }
        /// <summary>
        /// Parsing is case-sensitive. Null or unrecognised text is swallowed and leaves the
        /// previous PieceExperience unchanged, so a bad entry shows the old value on the next read.
        /// </summary>
        public string PieceExperienceString {
            get { return Convert.ToString(PieceExperience); }
            set
            {
                try
                {
                    PieceExperience = (PieceExperience)Enum.Parse(typeof(PieceExperience), value);
                }
                catch (ArgumentNullException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
        }
        #endregion
        
        #region ctor
        /// <summary>
        /// Chains to the parameterless constructor first, so DetailPiece and PieceExperience get
        /// its defaults before the arguments are applied.
        /// </summary>
        public CohReinforcements(string masterName, int forTurn, PlayerName playerName, string unitName)
            : this()
        {
            MasterName = masterName;
            ForTurn = forTurn;
            PlayerName = playerName;
            UnitName = unitName;
        }
     
        /// <summary>
        /// Does not chain to the parameterless constructor, so MasterName, DetailPiece and
        /// AiScriptListFilename stay null, and PieceExperience keeps the enum's zero value rather
        /// than Regular. The unit name comes from exactPiece, so exactPiece must not be null.
        /// </summary>
        public CohReinforcements(Piece exactPiece, CohReinforcements rnf)
        {
            ExactPiece = exactPiece;
            UnitName = exactPiece.UnitName;
            ForTurn = rnf.ForTurn;
            PlayerName = rnf.PlayerName;
            Region = rnf.Region;
            IsHidden = rnf.IsHidden;
        }

        public CohReinforcements()
        {
            DetailPiece = null;
            MasterName = "";
            UnitName = "";
            PlayerName = PlayerName.Germans;
            PieceExperience = PieceExperience.Regular;
        }
        #endregion
        
        /// <summary>
        /// Example: turn 3, Germans, unit Rifles, master M, script s.xml, not hidden gives
        /// "3-Germans: Rifles (M) [s.xml] " with a trailing space.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}: {2} ({3}) [{4}] {5}",
              ForTurn,
              PlayerName,
              UnitName,
              MasterName,
              AiScriptListFilename,
              IsHidden ? Resources.CohReinforcements_Description_Hidden : "");
        }

        #region INamed Methods - For dealing with anonymous pieces
        /// <summary>
        /// Renaming works only through UnitName; MasterName is untouched.
        /// </summary>
        public string GetName()
        {
            return UnitName;
        }

        public void ChangeName(string name)
        {
            UnitName = name;
        }
        #endregion
    }
}
