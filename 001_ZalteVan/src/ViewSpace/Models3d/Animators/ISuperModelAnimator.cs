namespace ZalteVan.ViewSpace.Models3d.Animators
{
    /// <summary>
    /// Used by SuperModel to consolidate superModelAnimator and DeadModelAnimator
    /// </summary>
    internal interface ISuperModelAnimator
    {
        void Attack();

        void Die();

        bool IsDead();

        bool CanDieAsCasualty();
    }

}
