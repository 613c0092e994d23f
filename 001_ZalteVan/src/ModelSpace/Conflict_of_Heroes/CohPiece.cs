/*
 * Models a Conflict of Heroes game piece. Its combat and movement stats are read as a stored base
 * value plus the sum of its current damage entries, and most also add an experience modifier from
 * PieceExperienceTables. Damage is kept as a list in which each entry costs one of two hit points,
 * and healing removes the oldest entry. Changes to action points, damage and terrain flags are
 * reported through Publisher. Behaviour objects (mover, carrier, attacker, hider, animator and
 * others) are created lazily on first read, so clearing them forces a rebuild. CohWheel is the
 * vehicle subtype with a wheeled mover.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Models3d.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    //-----------------------------------------------------------------------------
    // CohPiece
    //-----------------------------------------------------------------------------

    [Serializable]
    public abstract class CohPiece : Piece
    {
        /// <summary>
        /// Picks one integer field out of a CohDamage entry; SumDamage calls it on each entry in
        /// the damage list and adds the results.
        /// </summary>
        public delegate int DamageType(CohDamage d);

        #region Fields
        /// <summary>
        /// These m_ fields hold base values only. The public getters add damage and experience on
        /// each read, while the setters overwrite the base, so assigning a value read from a getter
        /// stores the adjusted total as the new base.
        /// </summary>
        protected int m_MoveCost;
        protected int m_Wheels;

        protected int m_FireCost;
        protected int m_IndirectFireCost;

        protected int m_FrontDefense;
        protected int m_FrontDefenseIsArmored;
        protected int m_FlankDefense;
        protected int m_FlankDefenseIsArmored;

        protected int m_Attack;
        protected int m_AttackVsArmor;
        protected int m_MinRange;
        protected int m_Range;
        protected int m_RallyBonus;


        protected int m_CCModf;
        protected int m_CCModfVsArmor;
        protected int m_CarriedFootDefenseModifier;

        protected int m_SmokeFireCost;
        public int SmokeFireRange;

        #region A/Ps and Damage (Cost cap bump)
        /// <summary>
        /// m_CapBump is an OptionalField, so serialized streams that lack it still load and it
        /// stays 0.
        /// </summary>
        protected int m_APs;
        [OptionalField]
        protected int m_CapBump;
        protected int m_StartingAPs;
        /// <summary>
        /// DamageList is null until the first AddDamage, and every reader checks for null. Entries
        /// stay in the order added, and index 0 is the one healed, returned by GetDamage and used
        /// for the rally requirement.
        /// </summary>
        List<CohDamage> DamageList;
        #endregion

        private bool m_HastyDefense;
        private bool m_InTrench;
        private bool m_InGunPit;
        private bool m_InBunker;

        private int m_ImmobilizedTurns = 0;

        private bool m_MovedUncautiously = false;
        #endregion

        #region Properties

        public int MoveCost
        {
            get
            {
                // A damage entry may carry CohConstants.InfiniteCost as its move cost, which makes
                // the total effectively impassable.
                return m_MoveCost + SumDamage(d => d.MoveCost);
            }
            set
            {
                m_MoveCost = value;
            }
        }
        public int MoveCostNoInfinite
        {
            get
            {
                // Leaves out any damage move cost at or above InfiniteCost and keeps the finite
                // ones: base 2 with damages of +1 and InfiniteCost gives 3 here, but 3 +
                // InfiniteCost from MoveCost.
                return m_MoveCost + SumDamage(d => (d.MoveCost < CohConstants.InfiniteCost ? d.MoveCost : 0));
            }
        }
        public int Wheels
        {
            get
            {
                return m_Wheels + SumDamage(d => d.Wheels);
            }

            set
            {
                m_Wheels = value;
            }
        }

        public int FireCost
        {

            get
            {
                // The result never falls below 2. For example, base 3 with a damage fire cost of
                // -2 and an experience modifier of 0 gives 1, which is clamped to 2.
                // MathHelper.Max works on floats, so the value is cast back to int.
                return (int)MathHelper.Max(2, m_FireCost + SumDamage(d => d.FireCost) + PieceExperienceTables.FireCost(this));

            }
            set
            {
                m_FireCost = value;
            }
        }
        public int IndirectFireCost
        {
            get
            {
                // A base of zero or less is returned unchanged, so damage and experience cannot
                // give a piece an indirect fire cost it lacks; positive bases get the same damage
                // and experience terms as FireCost but no floor of 2.
                if (m_IndirectFireCost <= 0) return m_IndirectFireCost;
                return m_IndirectFireCost + SumDamage(d => d.FireCost) + PieceExperienceTables.FireCost(this);
            }
            set
            {
                m_IndirectFireCost = value;
            }
        }
        public int FrontDefense
        {
            get
            {
                return m_FrontDefense + SumDamage(d => d.FrontDefense) + PieceExperienceTables.Defense(this);
            }

            set
            {
                m_FrontDefense = value;
            }
        }
        /// <summary>
        /// Only damage is left out here; experience still applies. The setter writes the same base
        /// field as FrontDefense.
        /// </summary>
        public int FrontDefenseIgnoringDamage
        {
            get
            {
                return m_FrontDefense + PieceExperienceTables.Defense(this);
            }

            set
            {
                m_FrontDefense = value;
            }
        }
        public int FrontDefenseIsArmored
        {
            get
            {
                // The armored flag is an int, so damage entries can add to it and change whether
                // the front counts as armored.
                return m_FrontDefenseIsArmored + SumDamage(d => d.FrontDefenseIsArmored);
            }
            set
            {
                m_FrontDefenseIsArmored = value;
            }
        }
        public int FlankDefense
        {
            get
            {
                return m_FlankDefense + SumDamage(d => d.FlankDefense) + PieceExperienceTables.Defense(this);
            }

            set
            {
                m_FlankDefense = value;
            }
        }
        public int FlankDefenseIgnoringDamage
        {
            get
            {
                // As with the front, this skips damage but keeps the experience defense modifier,
                // and it shares its base field with FlankDefense.
                return m_FlankDefense + PieceExperienceTables.Defense(this);
            }

            set
            {
                m_FlankDefense = value;
            }
        }
        public int FlankDefenseIsArmored
        {
            get
            {
                return m_FlankDefenseIsArmored + SumDamage(d => d.FlankDefenseIsArmored);
            }

            set
            {
                m_FlankDefenseIsArmored = value;
            }
        }
        public int Attack
        {
            get
            {
                return m_Attack + SumDamage(d => d.Attack) + PieceExperienceTables.Attack(this);
            }
            set
            {
                m_Attack = value;
            }
        }
        public int AttackVsArmor
        {
            get
            {
                return m_AttackVsArmor + SumDamage(d => d.AttackVsArmor) + PieceExperienceTables.Attack(this);
            }
            set
            {
                m_AttackVsArmor = value;
            }
        }
        public int MinRange
        {
            get
            {
                return m_MinRange + SumDamage(d => d.MinRange);
            }
            set
            {
                m_MinRange = value;
            }
        }
        public int Range
        {
            get
            {
                // A nonzero damage range total replaces the base range instead of adding to it.
                // Base 5 with damage range 2 gives 2 plus experience, while a damage total of 0
                // gives 5 plus experience.
                int t = SumDamage(d => d.Range);
                if (t != 0) return t + PieceExperienceTables.Range(this);

                return m_Range + PieceExperienceTables.Range(this);
            }
            set
            {
                m_Range = value;
            }
        }
        public int RallyBonus
        {
            get
            {
                return m_RallyBonus + SumDamage(d => d.RallyBonus) + PieceExperienceTables.RallyBonus(this);
            }
            set
            {
                m_RallyBonus = value;
            }
        }


        /// <summary>
        /// Close combat modifiers and the carried foot defense modifier are plain stored values,
        /// with no damage or experience terms.
        /// </summary>
        public int CCModf
        {
            get
            {
                return m_CCModf;
            }
            set
            {
                m_CCModf = value;
            }
        }
        public int CCModfVsArmor
        {
            get
            {
                return m_CCModfVsArmor;
            }
            set
            {
                m_CCModfVsArmor = value;
            }
        }

        public int CarriedFootDefenseModifier
        {
            get
            {
                return m_CarriedFootDefenseModifier;
            }
            set
            {
                m_CarriedFootDefenseModifier = value;
            }
        }
        public int SmokeFireCost
        {
            get
            {
                // Only damage is added here, not experience, and a base of zero or less is
                // returned unchanged, as with IndirectFireCost.
                if (m_SmokeFireCost <= 0) return m_SmokeFireCost;
                return m_SmokeFireCost + SumDamage(d => d.FireCost);
            }
            set
            {
                m_SmokeFireCost = value;
            }
        }

        public int Turret { get; set; }
        public int OpenTop { get; set; }
        /// <summary>
        /// AddDamage sets this to true each time damage is added.
        /// </summary>
        public bool HiddenDamage { get; set; } // use this to hide damage

        /// <summary>
        /// The APs setter notifies Publisher, but the CapBump and StartingAPs setters do not.
        /// </summary>
        public int APs
        {
            get
            {
                return m_APs;
            }
            set
            {
                m_APs = value;
                Publisher.Update(this);
            }
        }

        public int CapBump
        {
            get
            {
                return m_CapBump;
            }
            set
            {
                m_CapBump = value;
            }
        }

        public int StartingAPs
        {
            get
            {
                return m_StartingAPs;
            }
            set
            {
                m_StartingAPs = value;
            }
        }

        /// <summary>
        /// Marked OptionalField, so streams written without it still load.
        /// </summary>
        [OptionalField]
        [DefaultValue(PieceExperience.Regular)]
        protected PieceExperience m_Experience = PieceExperience.Regular;
        public PieceExperience Experience
        {
            get { return m_Experience; }
            set { m_Experience = value; }
        }

        /// <summary>
        /// Runs before the stored fields are read in, so a stream without m_Experience leaves
        /// Regular rather than the enum's zero value. Field initializers do not run during this
        /// kind of deserialization, which is why this step is needed.
        /// </summary>
        [OnDeserializing]
        void SetSerializedDefaults(StreamingContext sc)
        {
            m_Experience = PieceExperience.Regular;
        }

        public string ExperienceString
        {
            // Gives the enum member's name, for example "Regular".
            get { return Convert.ToString(Experience); }
        }

        /// <summary>
        /// A null list gives 0, and an empty list also sums to 0.
        /// </summary>
        public int SumDamage(DamageType type)
        {
            if (DamageList == null) return 0;
            return DamageList.Sum(d => type(d));
        }
        /// <summary>
        /// Each damage entry removes one of two hit points: no list gives 2, one entry gives 1, two
        /// give 0. The count is not capped, so a third entry gives -1.
        /// </summary>
        public override int Hp() { if (DamageList == null) return 2; return 2 - DamageList.Count(); }
        public override int MaxHp() { return 2; }
        /// <summary>
        /// Creates the list on first use, appends the entry, marks the damage hidden, then notifies
        /// Publisher.
        /// </summary>
        public void AddDamage(CohDamage dam) { if (DamageList == null) DamageList = new List<CohDamage>();  DamageList.Add(dam); HiddenDamage = true; Publisher.Update(this); }
        /// <summary>
        /// Removes the oldest entry. It does nothing and sends no notification when the piece has
        /// no damage.
        /// </summary>
        public override void HealDamage() { if (DamageList != null && DamageList.Count > 0) { DamageList.RemoveAt(0); Publisher.Update(this); } }
        public CohDamage GetDamage() { if (DamageList != null && DamageList.Count() > 0) return DamageList[0]; return null; }
        /// <summary>
        /// Returns the rally requirement of the oldest damage entry, or 0 when the piece is
        /// undamaged.
        /// </summary>
        public int GetRallyReq() { if (DamageList != null && DamageList.Count() > 0) return DamageList[0].Rally; return 0; }

        /// <summary>
        /// These overridden flag setters tell Publisher both the item and the name of the changed
        /// property, so listeners can react to that one property.
        /// </summary>
        public override bool HastyDefense
        {
            get
            {
                return m_HastyDefense;
            }
            set
            {
                m_HastyDefense = value;
                Publisher.UpdateItemAndProperty(this, "HastyDefense");
            }
        }

        public override bool InTrench
        {
            get
            {
                return m_InTrench;
            }
            set
            {
                m_InTrench = value;
                Publisher.UpdateItemAndProperty(this, "InTrench");
            }
        }

        public override bool InGunPit
        {
            get
            {
                return m_InGunPit;
            }
            set
            {
                m_InGunPit = value;
                Publisher.UpdateItemAndProperty(this, "InGunPit");
            }
        }

        public override bool InBunker
        {
            get
            {
                return m_InBunker;
            }
            set
            {
                m_InBunker = value;
                Publisher.UpdateItemAndProperty(this, "InBunker");
            }
        }
        public override int ImmobilizedTurns
        {
            get
            {
                return m_ImmobilizedTurns;
            }
            set
            {
                m_ImmobilizedTurns = value;
                Publisher.UpdateItemAndProperty(this, "ImmobilizedTurns");
                
            }
        }

        public override bool MovedUncautiously
        {
            get
            {
                return m_MovedUncautiously;
            }
            set
            {
                m_MovedUncautiously = value;
                Publisher.UpdateItemAndProperty(this, "MovedUncautiously");
            }
        }

        #endregion

        #region Constructors
        // default constructor needed for serialization
        protected CohPiece()
            : this(null, null, null, new MapCoord())
        {
        }

        /// <summary>
        /// The parameterless constructor chains here with null names and model and a default
        /// MapCoord. The strategy fields are cleared so that the lazy getters build them again on
        /// first use.
        /// </summary>
        protected CohPiece(string masterName, string modelName, Model model, MapCoord hexMapPos)
            : base(masterName, modelName, model, hexMapPos)
        {

            //just use the MasterName as the default short name for the unit
            UnitName = masterName;

            //In case the piece was serialized with these value NOT null, set them null
            m_Mover = null;
            m_Carrier = null;
            m_Attacker = null;
            m_Hider = null; 
            m_Animator = null;
        }

        /// <summary>
        /// Uses the property setters rather than the fields, so subtype overrides such as
        /// CohWheel's sealed Mover are routed through. The next read of each property then creates
        /// a fresh object of the right kind.
        /// </summary>
        public override void InitializeStrategy()
        {
            //In case the piece was serialized with these value NOT null, set them null
            Mover = null;
            Carrier = null;
            Attacker = null;
            Hider = null; 
            Animator = null;
        }
        /// <summary>
        /// Returns null when the stream holds something that is not a CohPiece, or after any
        /// exception. In the second case a blocking message box first shows the exception message
        /// and any inner message.
        /// </summary>
        public override Piece Deserialize(XmlSerializer serializer, System.IO.Stream stream)
        {
            try
            {
                return serializer.Deserialize(stream) as CohPiece;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(string.Format("{0}: {1}", e.Message, e.InnerException != null ? e.InnerException.Message : string.Empty));
                return null;
            }
        }

        #endregion

        //Copy the Prototype

        public override void CopyCertainPropertiesFromPrototype()
        {
            // Builds a fresh prototype from MasterName and copies nothing if it is not a CohPiece.
            // Values are read through the prototype's getters, so any damage and experience terms
            // it has are written into this piece's base fields. RallyBonus, SmokeFireCost, APs and
            // Experience are not copied.
            Piece prototypePiece = PiecePrototype.MakePiece(MasterName);
            CohPiece p = prototypePiece as CohPiece;
            if (p != null)
            {
                //store the orig defense so we can degrade later if necessary       
                MoveCost = p.MoveCost;
                Wheels = p.Wheels;
                FireCost = p.FireCost;
                IndirectFireCost = p.IndirectFireCost;
                FrontDefense = p.FrontDefense;
                FrontDefenseIsArmored = p.FrontDefenseIsArmored;
                FlankDefense = p.FlankDefense;
                FlankDefenseIsArmored = p.FlankDefenseIsArmored;
                Attack = p.Attack;
                AttackVsArmor = p.AttackVsArmor;
                MinRange = p.MinRange;
                Range = p.Range;
                CCModf = p.CCModf;
                CCModfVsArmor = p.CCModfVsArmor;
                CarriedFootDefenseModifier = p.CarriedFootDefenseModifier;
                Turret = p.Turret;
                OpenTop = p.OpenTop;
                HiddenDamage = p.HiddenDamage;
                FlavorPieceDescriptionList = p.FlavorPieceDescriptionList;  //No deep copy
            }
        }

        #region Strategies
        [XmlIgnore] //we treat it in the factory
        public override IPieceMover Mover
        {
            get
            {
                // Infantry movement is the default here, and CohWheel seals an override that
                // supplies a wheeled mover instead. The assignment expression stores the new
                // object and returns it in one step.
                if (m_Mover == null)
                {
                    //Setup the IPieceMover object in the soldier
                    return m_Mover = new CohInfantryMover(this);
                }
                return m_Mover;
            }

            set
            {
                m_Mover = value;
            }
        }

        [XmlIgnore] //we treat it in the factory
        public override IPieceCarrier Carrier
        {
            get
            {
                //Setup the object
                if (m_Carrier == null)
                {
                    //Setup the IPieceCarrier object in the soldier            
                    return m_Carrier = new CohPieceCarrier(this);
                }
                return m_Carrier;
            }

            set
            {
                m_Carrier = value;
            }
        }

        [XmlIgnore] //we treat it in the factory
        public override IPieceAttacker Attacker
        {
            get
            {
                // Created lazily and bound to this piece; InitializeStrategy clears it so it is
                // rebuilt after loading.
                if (m_Attacker == null)
                {
                    //Setup the IPieceAttacker object in the soldier
                    return m_Attacker = new CohAttacker(this);
                }
                return m_Attacker;
            }

            set
            {
                m_Attacker = value;
            }
        }

        [XmlIgnore] //we treat it in the factory
        public override IPieceHider Hider
        {
            get
            {
                // Created lazily and bound to this piece, so each piece has its own hider.
                if (m_Hider == null)
                {
                    //Setup the IPieceHider object in the soldier
                    return m_Hider = new CohHider(this);
                }

                return m_Hider;
            }

            set
            {
                m_Hider = value;
            }
        }

        [XmlIgnore] //we treat it in the factory
        public override IPieceAnimator Animator
        {
            get
            {
                

                //Setup the object
                if (m_Animator == null)
                {
                    //setup the IPieceAnimator object

                    if (this.IsVehicle)
                        return m_Animator = new PieceAnimator(this);
                    return m_Animator = new InfantryPieceAnimator(this);
                }
                return m_Animator;
            }
            set
            {
                m_Animator = value;
            }
        }
        [XmlIgnore] //we treat it in the factory
        public override IPieceDecalWearer PieceDecalWearer
        {
            get
            {
                //Setup the object in the soldier
                if (m_PieceDecalWearer == null)
                {
                    return m_PieceDecalWearer = new PieceDecalWearer();
                }
                return m_PieceDecalWearer;
            }
            set
            {
                m_PieceDecalWearer = value;
            }
        }
        [XmlIgnore] //we treat it in the factory
        public override IFlavorHolder FlavorHolder
        {
            get
            {
                // Created lazily with this piece as its owner.
                if (m_FlavorHolder == null)
                {
                    return m_FlavorHolder = new CohFlavorHolder(this);
                }
                return m_FlavorHolder;
            }
            set
            {
                m_FlavorHolder = value;
            }
        }

        [XmlIgnore] //we treat it in the factory
        public override IToolTipDrawer ToolTipDrawer
        {
            get
            {
                // When the field is null, a CohPieceToolTipDrawer is created, stored and returned.
                // Later reads return base.ToolTipDrawer rather than the field, and no setter is
                // overridden here.
                if (m_ToolTipDrawer == null)
                {
                    return m_ToolTipDrawer = new CohPieceToolTipDrawer();
                }
                return base.ToolTipDrawer;
            }
        }
        #endregion

        /// <summary>
        /// The turn hooks are forwarded only to the mover, and reading Mover creates it first if
        /// needed.
        /// </summary>
        public override void StrategiesOnStartOfTurn()
        {
            this.Mover.OnStartOfTurn();
        }

        public override void StrategiesOnEndOfTurn()
        {
            this.Mover.OnEndOfTurn();
        }


        

        /// <summary>
        /// Plain pieces are neither vehicles nor guns; subclasses override these flags.
        /// </summary>
        public override bool IsVehicle
        {
            get { return false; }
        }

        public override bool IsGun
        {
            get { return false; }
        }

        public override bool IsSquad
        {
            // Uses the base move cost, so damage never changes squad status. A non-vehicle with
            // move cost 2 is a squad, but one with 3 is not. Vehicles never count as squads.
            get { return m_MoveCost <= 2 && !IsVehicle; }
        }
    }
    #region Wheel
    /// <summary>
    /// Wheeled vehicle piece. It reports itself as a vehicle, which also gives it a PieceAnimator
    /// and rules it out as a squad, and it seals Mover to a wheeled mover while keeping the other
    /// strategies.
    /// </summary>
    [Serializable]
    public class CohWheel : CohPiece
    {
        /// <summary>
        /// Parameterless form used for serialization, chaining with null names and model and a
        /// default MapCoord.
        /// </summary>
        public CohWheel() : this(null, null, null, new MapCoord())
        {

        }
        public CohWheel(string masterName, string modelName, Model model, MapCoord hexMapPos)
            : base(masterName, modelName, model, hexMapPos)             
        {

        }
        
        public override bool IsVehicle
        {
            get { return true; }
        }

        public override bool IsGun
        {
            get { return false; }
        }

        /// <summary>
        /// Same handling as the base version, except that anything that is not a CohWheel yields
        /// null.
        /// </summary>
        public override Piece Deserialize(XmlSerializer serializer, System.IO.Stream stream)
        {
            try
            {
                return serializer.Deserialize(stream) as CohWheel;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(string.Format("{0}: {1}", e.Message, e.InnerException != null ? e.InnerException.Message : string.Empty));
                return null;
            }
        }
        #region Strategies
        [XmlIgnore] //we treat it in the factory
        public sealed override IPieceMover Mover
        {
            get
            {
                // Created lazily with this piece as its owner; sealed so subclasses cannot change
                // the wheeled mover.
                if (m_Mover == null)
                {
                    return m_Mover = new CohWheelMover(this);
                }
                return m_Mover;
            }
            set
            {
                m_Mover = value;
            }
        }

        #endregion

    }
    #endregion
}
