namespace ZalteVan.ModelSpace.Pieces
{
    /// <summary>
    /// What types of animation the flavor model can use. Originally was going
    /// to be all stored excitingly in the IFlavorPieceAnimator.
    /// </summary>
    public enum FlavorModelAnimationType
    {
        Idling,
        IdlingArtilleryHelper,
        Moving, 
        Hunkering,
        Attacking,
        AttackingArmor,
        Defending,
        TakingDamage,
        Dying,
        Destroyed,
    }
}
