using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.Validation;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes{
	[Serializable]public class ArtilleryScenarioData : IValidate, IEquatable<ArtilleryScenarioData>{
		#region Properties ////////////////////
		///<summary>Which player is receiving this Artillery support...</summary>
		public PlayerName PlayerName {get; set;}
		
		///<summary>Turn number that the Artillery planned on (used to verify when received)...</summary>
		public int PlanOnTurn {get; set;}
		
		///<summary>Turn number artillery was planned for (used to track when firing will occur)...</summary>
		public int PlanForTurn {get; set;}
		
		///<summary>Number of concurrent strikes on the target(s)...</summary>
		public int NumberOfStrikes {get; set;}
		
		///<summary>List of possible coordinates that may be attacked.</summary>
		public List<MapCoord> StrikeList {get; set;}

		///<summary>Can the strike be smoke only? Some scenarios may call for only attack and some only smoke.</summary>
		public bool CanSmoke {get; set;}

		///<summary>Can the strike be a direct fire attack? Some scenarios may call for only attack and some only smoke.</summary>
		public bool CanAttack {get; set;}

		///<summary>If a player rolls "Delay", the response artillery arrives one turn later and Delay rolling ends. This defines probability of delay</summary>
		public int ChanceOfDelay {get; set;}

		///<summary>A region of the map...</summary>
		public HexRegionDescription Region {get; set;}
		public int StrikeStrength {get; set;}
		
		/// <summary>Used as the data description on the form</summary>
		public string Description{
			get{
				return string.Format(
					"{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
					PlanForTurn, NumberOfStrikes, StrikeStrength, CanSmoke, CanAttack, ChanceOfDelay);
			}
		}
		#endregion Properties ////////

		public bool Equals(ArtilleryScenarioData other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Equals(other.PlayerName, PlayerName) && other.PlanOnTurn == PlanOnTurn && other.PlanForTurn == PlanForTurn && other.NumberOfStrikes == NumberOfStrikes && other.CanSmoke.Equals(CanSmoke) && other.CanAttack.Equals(CanAttack) && other.ChanceOfDelay == ChanceOfDelay && Equals(other.Region, Region) && other.StrikeStrength == StrikeStrength;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != typeof (ArtilleryScenarioData)) return false;
			return Equals((ArtilleryScenarioData) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int result = PlayerName.GetHashCode();
				result = (result*397) ^ PlanOnTurn;
				result = (result*397) ^ PlanForTurn;
				result = (result*397) ^ NumberOfStrikes;
				result = (result*397) ^ CanSmoke.GetHashCode();
				result = (result*397) ^ CanAttack.GetHashCode();
				result = (result*397) ^ ChanceOfDelay;
				result = (result*397) ^ (Region != null ? Region.GetHashCode() : 0);
				result = (result*397) ^ StrikeStrength;
				return result;
			}
		}

		public static bool operator ==(ArtilleryScenarioData left, ArtilleryScenarioData right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(ArtilleryScenarioData left, ArtilleryScenarioData right)
		{
			return !Equals(left, right);
		}

		#region Constructors ////////////////////
		public ArtilleryScenarioData()
		{
			PlayerName = PlayerName.Germans;
			StrikeList = new List<MapCoord> {new MapCoord(0, 0)}; //Arbitrary coordinate for list
			CanSmoke = true;
			CanAttack = true;
		}
		#endregion Constructors ////////////////////

		#region IValidate members ////////////////////
		public void Validate()
		{
			if (Region == null){Region = new HexRegionDescription();}
			if (NumberOfStrikes > 0)
			{
				if (!CanSmoke && !CanAttack){MessageBox.Show(Resources.ArtilleryScenarioData_Validate_Scenario_Validation_Error___ArtilleryScenarioData__can_neither_Smoke_nor_Attack_);}
				if (PlanForTurn == 0){MessageBox.Show(Resources.ArtilleryScenarioData_Validate_Scenario_Validation_Error___ArtilleryScenarioData_PlanForTurn__is_not_initialized_);}
				if (ChanceOfDelay >= 99){MessageBox.Show(Resources.ArtilleryScenarioData_Validate_Scenario_Validation_Error___ArtilleryScenarioData_ChanceOfDelay__is___99_);}
				if (CanAttack && StrikeStrength == 0){MessageBox.Show(Resources.ArtilleryScenarioData_Validate_);}
			}
		}
		#endregion IValidate members
	}
}
