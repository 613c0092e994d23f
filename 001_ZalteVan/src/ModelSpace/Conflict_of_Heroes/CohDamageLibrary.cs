/*
 * Holds two tables of damage results, one for foot units and one for vehicles, and moves them to
 * and from the XML file Data\DamageLibrary.xml. CreateLibraryTemplateFile rebuilds both tables
 * from the fixed values in code and writes them out. OpenLibrary reads the file back and copies
 * the lists into the instance it is called on, so code holding UniqueInstance sees the loaded
 * data. The file must exist before OpenLibrary runs, and CreateLibraryTemplateFile is what writes
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    /// <summary>
    /// XmlSerializer needs the public parameterless constructor and the public list fields to write
    /// this class and rebuild it.
    /// </summary>
    [Serializable]
    public class CohDamageLibrary
    {
        /// <summary>
        /// Created when the type is first used, and its lists stay empty until OpenLibrary or
        /// CreateLibraryTemplateFile fills them.
        /// </summary>
        private static readonly CohDamageLibrary instance = new CohDamageLibrary();

        /// <summary>
        /// Public fields, so XmlSerializer writes each one as an element holding its CohDamage
        /// items in list order.
        /// </summary>
        public List<CohDamage> FootList;
        public List<CohDamage> VehicleList;

        #region Public properties (only one)

        public static CohDamageLibrary UniqueInstance
        {
            get { return instance; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Public so that XmlSerializer can create instances; each call makes a separate library,
        /// not the shared one.
        /// </summary>
        public CohDamageLibrary()
        {
            FootList = new List<CohDamage>();
            VehicleList = new List<CohDamage>();
        }

        #endregion

        // load library off of xml data file to instance properties

        #region Public methods for creating and opening the library

        [System.ComponentModel.Localizable(false)]
        public void CreateLibraryTemplateFile()
        {
            // Clearing first means a second call rebuilds the same 20-entry tables instead of
            // appending to the old ones.
            FootList.Clear();
            VehicleList.Clear();

            // Repeated entries are separate items, so the foot table ends with 20 entries: 1
            // killed, 2 unnerved, 1 berserk, 5 pinned, 2 cowering, 2 stunned, 2 panicked and 5
            // suppressed. Any count or index over the list sees every copy.
            FootList.Add(new CohDamage {Name = "Foot Killed", InstantKill = true});
            // Fields left out of an object initializer keep whatever default CohDamage gives them.
            FootList.Add(new CohDamage {Name = "Foot Unnerved", Rally = 7});
            FootList.Add(new CohDamage {Name = "Foot Unnerved", Rally = 7});
            FootList.Add(
                new CohDamage {Name = "Foot Berserk", FireCost = -1, Rally = 8, Attack = 1, FrontDefense = 2, FlankDefense = 1, Range = 1});
            // CohConstants.InfiniteCost is stored in these fields like any other number and is
            // written to the XML the same way.
            FootList.Add(new CohDamage {Name = "Foot Pinned", MoveCost = CohConstants.InfiniteCost, Rally = 7});
            FootList.Add(new CohDamage {Name = "Foot Pinned", MoveCost = CohConstants.InfiniteCost, Rally = 7});
            FootList.Add(new CohDamage {Name = "Foot Pinned", MoveCost = CohConstants.InfiniteCost, Rally = 7});
            FootList.Add(new CohDamage {Name = "Foot Pinned", MoveCost = CohConstants.InfiniteCost, Rally = 7});
            FootList.Add(new CohDamage {Name = "Foot Pinned", MoveCost = CohConstants.InfiniteCost, Rally = 7});
            FootList.Add(new CohDamage {Name = "Foot Cowering", MoveCost = 1, FireCost = 2, Range = 1, Rally = 8});
            FootList.Add(new CohDamage {Name = "Foot Cowering", MoveCost = 1, FireCost = 2, Range = 1, Rally = 8});
            FootList.Add(new CohDamage {Name = "Foot Stunned", MoveCost = CohConstants.InfiniteCost, FireCost = CohConstants.InfiniteCost, Rally = 7});
            FootList.Add(new CohDamage {Name = "Foot Stunned", MoveCost = CohConstants.InfiniteCost, FireCost = CohConstants.InfiniteCost, Rally = 7});
            FootList.Add(
                new CohDamage()
                    {Name = "Foot Panicked", FireCost = CohConstants.InfiniteCost, FrontDefense = -2, FlankDefense = 1, Rally = 8});
            FootList.Add(
                new CohDamage()
                    {Name = "Foot Panicked", FireCost = CohConstants.InfiniteCost, FrontDefense = -2, FlankDefense = 1, Rally = 8});
            FootList.Add(new CohDamage()
                             {Name = "Foot Suppressed", MoveCost = 1, Attack = -2, AttackVsArmor = -2, Rally = 7});
            FootList.Add(new CohDamage()
                             {Name = "Foot Suppressed", MoveCost = 1, Attack = -2, AttackVsArmor = -2, Rally = 7});
            FootList.Add(new CohDamage()
                             {Name = "Foot Suppressed", MoveCost = 1, Attack = -2, AttackVsArmor = -2, Rally = 7});
            FootList.Add(new CohDamage()
                             {Name = "Foot Suppressed", MoveCost = 1, Attack = -2, AttackVsArmor = -2, Rally = 7});
            FootList.Add(new CohDamage()
                             {Name = "Foot Suppressed", MoveCost = 1, Attack = -2, AttackVsArmor = -2, Rally = 7});

            // The vehicle table also ends with 20 entries: 2 destroyed, 5 immobilized, 2 gun
            // damage, 4 light damage, 1 panicked, 5 suppressed and 1 stunned.
            VehicleList.Add(new CohDamage {Name = "Vehicle Destroyed", InstantKill = true});
            VehicleList.Add(new CohDamage {Name = "Vehicle Destroyed", InstantKill = true});
            VehicleList.Add(new CohDamage
                                {
                                    Name = "Vehicle Immobilized",
                                    MoveCost = CohConstants.InfiniteCost,
                                    Rally = CohConstants.InfiniteCost,
                                    FrontDefense = -1,
                                    FlankDefense = 1
                                });
            VehicleList.Add(new CohDamage
                                {
                                    Name = "Vehicle Immobilized",
                                    MoveCost = CohConstants.InfiniteCost,
                                    Rally = CohConstants.InfiniteCost,
                                    FrontDefense = -1,
                                    FlankDefense = 1
                                });
            VehicleList.Add(new CohDamage
                                {
                                    Name = "Vehicle Immobilized",
                                    MoveCost = CohConstants.InfiniteCost,
                                    Rally = CohConstants.InfiniteCost,
                                    FrontDefense = -1,
                                    FlankDefense = 1
                                });
            VehicleList.Add(new CohDamage
                                {
                                    Name = "Vehicle Immobilized",
                                    MoveCost = CohConstants.InfiniteCost,
                                    Rally = CohConstants.InfiniteCost,
                                    FrontDefense = -1,
                                    FlankDefense = 1
                                });
            VehicleList.Add(new CohDamage
                                {
                                    Name = "Vehicle Immobilized",
                                    MoveCost = CohConstants.InfiniteCost,
                                    Rally = CohConstants.InfiniteCost,
                                    FrontDefense = -1,
                                    FlankDefense = 1
                                });
            // Every vehicle result except destroyed, panicked, suppressed and stunned carries
            // CohConstants.InfiniteCost as its Rally value.
            VehicleList.Add(new CohDamage {Name = "Vehicle Gun Damage", FireCost = CohConstants.InfiniteCost, Rally = CohConstants.InfiniteCost});
            VehicleList.Add(new CohDamage {Name = "Vehicle Gun Damage", FireCost = CohConstants.InfiniteCost, Rally = CohConstants.InfiniteCost});
            VehicleList.Add(new CohDamage {Name = "Vehicle Light Damage", Rally = CohConstants.InfiniteCost});
            VehicleList.Add(new CohDamage {Name = "Vehicle Light Damage", Rally = CohConstants.InfiniteCost});
            VehicleList.Add(new CohDamage {Name = "Vehicle Light Damage", Rally = CohConstants.InfiniteCost});
            VehicleList.Add(new CohDamage {Name = "Vehicle Light Damage", Rally = CohConstants.InfiniteCost});
            VehicleList.Add(new CohDamage {Name = "Vehicle Panicked", FireCost = CohConstants.InfiniteCost, Rally = 9, FrontDefense = -4});
            VehicleList.Add(
                new CohDamage()
                    {Name = "Vehicle Suppressed", FireCost = 1, Rally = 8, Attack = -3, AttackVsArmor = -5});
            VehicleList.Add(
                new CohDamage()
                    {Name = "Vehicle Suppressed", FireCost = 1, Rally = 8, Attack = -3, AttackVsArmor = -5});
            VehicleList.Add(
                new CohDamage()
                    {Name = "Vehicle Suppressed", FireCost = 1, Rally = 8, Attack = -3, AttackVsArmor = -5});
            VehicleList.Add(
                new CohDamage()
                    {Name = "Vehicle Suppressed", FireCost = 1, Rally = 8, Attack = -3, AttackVsArmor = -5});
            VehicleList.Add(
                new CohDamage()
                    {Name = "Vehicle Suppressed", FireCost = 1, Rally = 8, Attack = -3, AttackVsArmor = -5});
            VehicleList.Add(
                new CohDamage {Name = "Vehicle Stunned", FireCost = CohConstants.InfiniteCost, MoveCost = CohConstants.InfiniteCost, Rally = 9});

            // The serializer writes this instance's public fields, so both lists go into one XML
            // document.
            var xs = new XmlSerializer(typeof (CohDamageLibrary));
            // The relative path resolves against the current working directory, and this
            // StreamWriter overwrites any existing file; if the Data folder is missing the
            // constructor throws.
            var sw = new StreamWriter("Data\\DamageLibrary.xml");

            // The whole current state of both lists is written, including any duplicates, in the
            // order they were added.
            xs.Serialize(sw, this);
            sw.Close();
        }

        // this function is used to load the library data
        public void OpenLibrary()
        {
            // Reads into a temporary library first because an instance cannot replace itself; only
            // its lists are taken over below.
            var xs = new XmlSerializer(typeof (CohDamageLibrary));
            // FileMode.Open throws if the file is missing; nothing here falls back to
            // CreateLibraryTemplateFile.
            var fs = new FileStream("Data\\DamageLibrary.xml", FileMode.Open);
            CohDamageLibrary temp;
            try
            {
                temp = (CohDamageLibrary) xs.Deserialize(fs);
            }
            finally
            {
                fs.Close();
            }

            // Replaces the list references, so lists fetched from this library before the call
            // still hold the old entries.
            FootList = temp.FootList;
            VehicleList = temp.VehicleList;
        }

        #endregion
    }
}
