/*
 * Crew animator variant whose weapon-use choice is a crouch idle instead of a weapon clip, so this
 * crew piece stays crouched where the base animator would fire.
 */
namespace ZalteVan.ViewSpace.Models3d.Animators
{
    using System.Collections.Generic;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.DORVADEX;
    using ZalteVan.DORVADEX.RandomNumbers;
    using XNAnimation;

    public class CohCrewAssistantModelAnimator : CohCrewModelAnimator
    {
        public CohCrewAssistantModelAnimator(Piece piece, SkinnedModel skinnedModel)
            : base(piece, skinnedModel)
        {
        }

        protected override string GetWeaponUsingName()
        {
            string animationName = null;
            var crouchingNames = new List<string>
                {
                    CrouchIdle1Name,
                    CrouchIdle2Name
                };
            // Picks between the two crouch idles with the random source and skips the base class's
            // check that the model has the clip.
            animationName = crouchingNames.GetSingleRandom(FluffyRandGen.GetRandom());
            return animationName;
        }

    }
}
