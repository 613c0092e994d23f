/*
 * Sound hooks for a piece's move, cautious move, attack, pivot and death.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Pieces
{
    internal interface IPieceSounder
    {
        void SetWaveBankName();
        void Move();
        void MoveCautiously();
        void Attack();
        void Pivot();
        void Die();
    }
}
