/*
 * Keeps the list of 3D flavour models shown for one game piece: vehicle, crew, soldiers and guns.
 * It also positions those models. The list is filled either by copying a prototype's list or one
 * model at a time. SetFlavorParentsAndUniqueAnimators pairs the nth model with the piece's nth
 * flavour description and gives skinned models an animator chosen from the model's name.
 * PlaceFlavorPieces then sets each model's ParentMatrix and visibility from the piece's state:
 * vehicle with the hatch open or shut, free-standing, or carried inside a container whose vehicle
 * bones give mount points. The model list and the description list must stay in the same order,
 * because both passes walk them side by side.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ViewSpace.Models3d.Animators;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Map;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Schema;
using System.Xml.Serialization;
using ZalteVan.ViewSpace;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Pieces
{
    public class CohFlavorHolder : IFlavorHolder
    {
        #region Constructor 
        public CohFlavorHolder(Piece piece)
        {
            Piece = piece;
        }
        #endregion Constructor 

        #region Properties and indexers 
        /// <summary>
        /// Null until a list has been created. After that it is a read-only wrapper over the live
        /// list, so later additions show through it.
        /// </summary>
        [XmlIgnore]
        public ReadOnlyCollection<FlavorModel> FlavorModelList
        {
            get
            {
                if(m_FlavorModelList == null)
                {
                    return null;
                }
                return m_FlavorModelList.AsReadOnly();
            }
        }

        /// <summary>
        /// The owning piece. Its descriptions, animator, carrier and unit type drive both pairing
        /// and placement.
        /// </summary>
        private readonly Piece Piece;
        #endregion Properties and indexers 

        #region Methods 

        /// <summary>
        /// Builds a fresh list holding the prototype's model entries, then re-pairs them with this
        /// piece's descriptions and gives them animators.
        /// </summary>
        public void InitializeUnserializedFromPrototype(Piece proto)
        {
            m_FlavorModelList = new List<FlavorModel>();
            m_FlavorModelList.AddRange(proto.FlavorHolder.FlavorModelList);

            SetFlavorParentsAndUniqueAnimators();
        }

        /// <summary>
        /// Empties the list rather than nulling it, so FlavorModelList returns an empty collection
        /// afterwards.
        /// </summary>
        public void ResetFlavorPieceList()
        {
            m_FlavorModelList = new List<FlavorModel>();
        }

        /// <summary>
        /// Creates the list lazily on first add. Models must be added in the same order as the
        /// piece's descriptions.
        /// </summary>
        public void AddFlavorPiece(FlavorModel m)
        {
            if (m_FlavorModelList == null)
            {
                m_FlavorModelList = new List<FlavorModel>();
            }
            m_FlavorModelList.Add(m);
        }

        /// <summary>
        /// Walks the descriptions alongside the models: the first MoveNext positions the enumerator
        /// on description 0, and each loop step advances it once. For each skinned model, the
        /// animator is replaced with whatever CreateModelAnimatorForPiece returns, including null.
        /// </summary>
        public void SetFlavorParentsAndUniqueAnimators()
        {
            if (m_FlavorModelList == null)
            {
                return;
            }

            var descIter = Piece.FlavorPieceDescriptionList.GetEnumerator();
            descIter.MoveNext(); //Jump to first

            foreach(var m in m_FlavorModelList)
            {
                var desc = descIter.Current;
                m.FlavorPieceParent = Piece;

                if (m.SuperModel.AsSkinnedModel() != null)
                {
                    m.SuperModel.ModelAnimator = CreateModelAnimatorForPiece(m, desc);
                }
                descIter.MoveNext();
            }
        }

        /// <summary>
        /// Placement reruns only for a vehicle with its hatch open and a crew model present (more
        /// than one model), because only then does the crew follow the vehicle's Mount_Commander
        /// bone.
        /// </summary>
        public void UpdateFlavorPiecesForTurretMove()
        {
            if (Piece.IsVehicle &&
                Piece.Animator.IsTankHatchOpen())
            {
                if (FlavorModelList.Count > 1)
                {
                    PlaceFlavorPieces();
                }
            }
        }

        [Localizable(false)]
        public void PlaceFlavorPieces()
        {
            //Forward is -Z, should be +Z
            Matrix rotate180 = Matrix.CreateRotationY((float)Math.PI);
            
            // Vehicle handling applies only when a crew model exists at index 1; a vehicle with
            // one model falls straight to the general placement below.
            if (Piece.IsVehicle)
            {
                if (FlavorModelList.Count > 1)
                {
                    if (Piece.Animator.IsTankHatchOpen())
                    {
                        //First FlavorModel is the model for the vehicle, second is for the crew member
                        FlavorModel flavorModelForCrewedVehicle = FlavorModelList[0];
                        FlavorModel flavorModelForCrewMember = FlavorModelList[1];
                        // The crew member's designer offset comes from description 1, or zero when
                        // fewer than two descriptions exist.
                        Vector3 forDesignerVectorOffset = Piece.FlavorPieceDescriptionList.Count >= 2 ? Piece.FlavorPieceDescriptionList[1].Offset : Vector3.Zero;
                        Model vehicleModel = flavorModelForCrewedVehicle.SuperModel.AsModel();
                        foreach (FlavorModel flavorModel in FlavorModelList)
                        {
                            // Clears old placements before rebuilding them from the vehicle's
                            // bones.
                            flavorModel.ParentMatrix = Matrix.Identity;
                        }
                        Matrix[] modelTransforms = new Matrix[vehicleModel.Bones.Count];
                        // Absolute bone transforms include parent bones, so the mount point is in
                        // model space.
                        vehicleModel.CopyAbsoluteBoneTransformsTo(modelTransforms);
                        flavorModelForCrewedVehicle.Visible = true;
                        // The crew stays hidden unless a Mount_Commander bone is found.
                        flavorModelForCrewMember.Visible = false;
                        for(int boneIndex = 0; boneIndex < vehicleModel.Bones.Count; boneIndex++)
                        {
                            if (vehicleModel.Bones[boneIndex].Name == "Mount_Commander")
                            {
                                // In the row-vector order used here, the crew model is turned
                                // 180°, then moved by the offset plus −0.666 on Y, then put at the
                                // bone, then scaled by 0.9. For example, a zero offset puts the
                                // crew 0.666 below the bone before the scale.
                                flavorModelForCrewMember.ParentMatrix = rotate180 *
                                                                        //new Vector3(0f, -0.666f, 0f) is global offset
                                                                        Matrix.CreateTranslation(0f + forDesignerVectorOffset.X, -0.666f + forDesignerVectorOffset.Y, 0f + forDesignerVectorOffset.Z) *
                                                                        modelTransforms[boneIndex] *
                                                                        Matrix.CreateScale(0.9f);
                                flavorModelForCrewMember.Visible = true;
                            }
                        }
                    }
                    else
                    {
                        //Second FlavorModel is for the crew member
                        FlavorModel flavorModelForCrewMember = FlavorModelList[1];
                        flavorModelForCrewMember.Visible = false;
                    }

                    // With more than two models the method continues, and the general placement
                    // below reassigns every model's matrix.
                    if (FlavorModelList.Count == 2)
                    {
                        return; //Unlikely but okay
                    }
                }
            }
            
            // Free-standing placement. A description with a nonzero Offset puts its model at that
            // offset. A description without IgnorePlacement takes the next formation slot. A null
            // or ignored description puts its model at the origin.
            if (!Piece.Carrier.IsCarried())
            {
                int soldierCount = 0;

                if(FlavorModelList.Count > 1)
                {
                    // Slots are (x, z) pairs around the piece. soldierCount indexes this table, so
                    // it covers up to six skinned placements, or four with the short table.
                    List<Microsoft.Xna.Framework.Vector2> matrixPositions = new List<Vector2>() {/*gun*/new Vector2(0, -2), new Vector2(-1f, -1), new Vector2(1f, -1), new Vector2(-2f, 0f), new Vector2(2f, 0f), new Vector2(0f, 0f) };
                    if (FlavorModelList.Count == 4)
                    {
                        matrixPositions = new List<Vector2>() {/*gun*/new Vector2(0, -2), new Vector2(-1f, -1), new Vector2(1f, -1),new Vector2(0f, 0f) };
                    }
                    var descIter = Piece.FlavorPieceDescriptionList.GetEnumerator();
                    descIter.MoveNext(); //Jump to first

                    foreach (var flavModel in FlavorModelList)
                    {

                        var desc = descIter.Current;


                        if (desc != null && desc.Offset.LengthSquared() > 0)
                        {
                            flavModel.ParentMatrix = Matrix.CreateTranslation(desc.Offset.X, desc.Offset.Y, desc.Offset.Z);
                            flavModel.Visible = true;
                        }
                        else if (desc != null && !desc.IgnorePlacement)
                        {
                            var xpos = matrixPositions[soldierCount].X;
                            var ypos = matrixPositions[soldierCount].Y;
                            flavModel.ParentMatrix = Matrix.CreateTranslation(xpos, 0, ypos);
                            flavModel.Visible = true;
                            if (flavModel.SuperModel.AsSkinnedModel() != null)
                            {
                                // Only skinned models advance the slot, so a non-skinned model
                                // shares the slot of the next skinned one. For example, gun,
                                // rifleman and rifleman give (0,−2), (0,−2) and (−1,−1).
                                soldierCount++;
                            }
                        }
                        else
                        {
                            flavModel.ParentMatrix = Matrix.CreateTranslation(0, 0, 0);
                            flavModel.Visible = true;
                        }
                        descIter.MoveNext();
                    }
                }
                else
                {
                    //single model... place under
                    FlavorModelList[0].ParentMatrix = Matrix.CreateTranslation(0, 0, 0);
                    FlavorModelList[0].Visible = true;
                }
            }
            else
            {
                // Carried placement uses bones of the container's first model, which is taken as
                // its vehicle.
                Piece container = Piece.Carrier.GetContainer();
                FlavorModel flavorModelForCrewedVehicle = container.FlavorHolder.FlavorModelList[0];
                Model vehicleModel = flavorModelForCrewedVehicle.SuperModel.AsModel();

                // Add an option to use 2d Counters so that all 
                // horse pieces are placed on the tile rather
                // than underneath it
                if (GameOptions.OptionManager.Instance.IsUsing2DCounters())
                {
                    foreach (var flavModel in FlavorModelList)
                    {
                        flavModel.ParentMatrix = Matrix.Identity;
                    }

                    return;
                }
                else
                {
                    foreach (var flavModel in FlavorModelList)
                    {
                        flavModel.ParentMatrix = Matrix.Identity;
                    }

                    // Skinned models become riders. Non-skinned models of a gun piece are kept
                    // with their descriptions for towing. Other non-skinned models stay at
                    // identity.
                    List<FlavorModel> rideList = new List<FlavorModel>();
                    //Separate into lists
                    List<FlavorModelAndDescription> descList = new List<FlavorModelAndDescription>();
                    var descIter = Piece.FlavorPieceDescriptionList.GetEnumerator();
                    descIter.MoveNext();
                    foreach (var flavModel in FlavorModelList)
                    {
                        if (flavModel.SuperModel.AsSkinnedModel() != null)
                        {
                            rideList.Add(flavModel);
                        }
                        else if (Piece.IsGun)
                        {
                            descList.Add(new FlavorModelAndDescription(flavModel, descIter.Current));
                        }
                        flavModel.Visible = true;
                        descIter.MoveNext();
                    }

                    Matrix[] modelTransforms = new Matrix[vehicleModel.Bones.Count];

                    // This matrix holds the orthogonal absolute bone transforms.... 
                    vehicleModel.CopyAbsoluteBoneTransformsTo(modelTransforms);

                    // Use the matrix of the correct "Mount_Soldier" bone to 
                    // create the transformation matrix for that model's mesh.
                    for (int boneIndex = 0; boneIndex < vehicleModel.Bones.Count; boneIndex++)
                    {
                        // Each bone name, in either numbering form, sends one rider slot: riders 0
                        // to 2. Riders past the third, or without a matching bone, keep the
                        // identity matrix.
                        if (vehicleModel.Bones[boneIndex].Name == "Mount_Soldier1" || vehicleModel.Bones[boneIndex].Name == "Mount_Soldier01")
                        {
                            PositionRideList(modelTransforms, boneIndex, rideList, 0, rotate180);
                        }
                        if (vehicleModel.Bones[boneIndex].Name == "Mount_Soldier2" || vehicleModel.Bones[boneIndex].Name == "Mount_Soldier02")
                        {
                            PositionRideList(modelTransforms, boneIndex, rideList, 1, rotate180);
                        }
                        if (vehicleModel.Bones[boneIndex].Name == "Mount_Soldier3" || vehicleModel.Bones[boneIndex].Name == "Mount_Soldier03")
                        {
                            PositionRideList(modelTransforms, boneIndex, rideList, 2, rotate180);
                        }
                    }

                    foreach (var desc in descList)
                    {
                        var gunModel = desc.FlavorModel;
                        var descr = desc.FlavorPieceDescription;
                        bool didboneattachment = false;

                        for (int boneIndex = 0; boneIndex < vehicleModel.Bones.Count; boneIndex++)
                        {
                            // Uses the first Mount_Dust bone's local Translation.Z. For example,
                            // with Z = 1.5 a front-towed gun sits at −3 on Z. A rear-towed gun
                            // translates to −3.75 and is then turned 180° about Y, which mirrors
                            // it to +3.75 facing the other way.
                            if (vehicleModel.Bones[boneIndex].Name == "Mount_Dust")
                            {
                                //Towed gun... should be behind towed crew
                                if (descr.TowedByFront)
                                {
                                    gunModel.ParentMatrix = Matrix.CreateTranslation(new Vector3(0f, 0f, -2f * vehicleModel.Bones[boneIndex].Transform.Translation.Z));
                                }
                                else
                                {
                                    //for rear tow
                                    gunModel.ParentMatrix = Matrix.CreateTranslation(new Vector3(0f, 0f, -2.5f * vehicleModel.Bones[boneIndex].Transform.Translation.Z)) * rotate180;
                                }
                                didboneattachment = true;
                                break;
                            }
                        }
                        // Without a Mount_Dust bone, the gun uses a fixed 3.5 distance. The
                        // rear-tow rotation again applies after the translation.
                        if (!didboneattachment)
                        {
                            //No stack model at all
                            if (descr.TowedByFront)
                            {
                                gunModel.ParentMatrix = Matrix.CreateTranslation(new Vector3(0, 0, 3.5f));
                            }
                            else
                            {
                                gunModel.ParentMatrix = Matrix.CreateTranslation(new Vector3(0, 0, -3.5f)) * rotate180;
                            }
                        }

                        gunModel.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Skips models with no animator, such as unskinned ones. Throws if the list was never
        /// created.
        /// </summary>
        public void RaiseAllFlavorPiecesFromDead()
        {
            foreach (var m in FlavorModelList)
            {
                if(m.SuperModel != null && m.SuperModel.ModelAnimator != null)
                {
                    m.SuperModel.ModelAnimator.RaiseFromDead();
                }
            }
        }

        /// <summary>
        /// Places rider rideIndex at the bone turned 180°. Returns false when the list is too short
        /// for that index or the model is not skinned, leaving the rider unchanged.
        /// </summary>
        static bool PositionRideList (Matrix[] transforms, int boneIndex, List<FlavorModel> rideList, int rideIndex, Matrix rotate180)
        {
            if (rideList.Count >= rideIndex + 1)
            {
                if (rideList[rideIndex].SuperModel.AsSkinnedModel() == null)
                {
                    return false;
                }
                rideList[rideIndex].ParentMatrix = rotate180 * transforms[boneIndex];
                rideList[rideIndex].Visible = true;
                return true;
            }
            return false;
        }
        private SuperModelAnimatorBase CreateModelAnimatorForPiece(FlavorModel f, FlavorPieceDescription description)
        {
            // Checks the model name by substring in the order shown; the first match picks the
            // animator. Inside the ArtyCrew branch, a wagon unit wins over the CrewAssistant flag.
            // An unmatched name gives null.
            if (f.SuperModel.AsSkinnedModel() == null)
            {
                return null;
            }
            
            //Sync appearance to a animation sequence
            if (f.SuperModel.Name.Contains("ArtyCrew"))
            {
                if (Piece.UnitName.Contains("Wagon"))
                {
                    return new CohWagonDriverModelAnimator(Piece, f.SuperModel.AsSkinnedModel());
                }
                else if (description.CrewAssistant)
                {
                    return new CohCrewAssistantModelAnimator(this.Piece, f.SuperModel.AsSkinnedModel());
                }
                else
                {
                    return new CohCrewModelAnimator(this.Piece, f.SuperModel.AsSkinnedModel());
                }
            }
            else if (f.SuperModel.Name.Contains("TankDriver"))
            {
                return new CohTankCommanderModelAnimator(this.Piece, f.SuperModel.AsSkinnedModel());
            }
            else if (f.SuperModel.Name.Contains("Flavor_Rifleman") || f.SuperModel.Name.Contains("PPSh") || f.SuperModel.Name.Contains("Pioneer") || f.SuperModel.Name.Contains("Sniper"))
            {
                return new CohBasicInfantryModelAnimator(this.Piece, f.SuperModel.AsSkinnedModel());
            }
            return null;
        }
        #endregion Methods 

        #region Fields 
        /// <summary>
        /// Not serialized. It stays null until InitializeUnserializedFromPrototype,
        /// ResetFlavorPieceList or AddFlavorPiece creates it.
        /// </summary>
        [NonSerialized]
        private List<FlavorModel> m_FlavorModelList;
        #endregion Fields 

    }
}
