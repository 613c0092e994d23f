/*
 * Tracks whether one piece is hidden and decides when hidden enemy pieces are revealed. Hide sets
 * the flag, and Unhide clears it; only when the piece was hidden does Unhide report a revealed
 * message and a voice cue through the shared static HiderSubject. RevealAll asks every piece of
 * every team to run RevealEnemiesForThisPiece. That method unhides hidden enemies in the same hex,
 * or within two hexes, in line of sight and on a tile that gives no hiding cover. CanHide refuses
 * hiding when any enemy can see this piece's hex.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    // =================================================================================
    // Hider
    // =================================================================================
    [Serializable]
    public class CohHider : IPieceHider
    {
        //============================================
        // event HiderSubject
        //============================================
        public readonly static Subject HiderSubject = new Subject();

        //============================================
        // _thisPiece
        //============================================
        private readonly CohPiece _thisPiece;

        //////////////////////// End of Fields ////////////////////////

        /////////////////////////////////////////////
        #region Constructors
        /////////////////////////////////////////////

        //============================================
        // Hider
        //============================================
        public CohHider(CohPiece thisPiece)
        {
            // The piece is fixed for the hider's lifetime, and its team, position and name drive
            // every check below.
            this._thisPiece = thisPiece;
        }
        #endregion

        //////////////////////// End of Constructors ////////////////////////

        /////////////////////////////////////////////
        #region Methods and Properties
        /////////////////////////////////////////////

        //============================================
        // Hidden
        //============================================
        private bool m_Hidden;
        /// <summary>
        /// The backing flag starts false, so a new piece is visible until Hide is called.
        /// </summary>
        public override bool Hidden
        {
            get
            {
                return m_Hidden;
            }
        }

        //============================================
        // RevealAll
        //============================================
        public override void RevealAll(Context context)
        {
            // Every piece on every team runs the check, so each side's hidden pieces are tested
            // against all opposing pieces.
            foreach (TeamName tn in context.GameScene.PlayerManager.TeamNames)
            {
                foreach (Piece p in context.PieceManager.GetPiecesOnTeam(tn))
                {
                    p.Hider.RevealEnemiesForThisPiece(context);
                }
            }
        }

        //============================================
        // RevealEnemiesForThisPiece
        //============================================
        public override void RevealEnemiesForThisPiece(Context context)
        {
            // never called on enemies because Hider always belongs to a nonenemy
            foreach (Piece otherPiece in context.PieceManager.GetEnemyPieces(this._thisPiece.TeamName))
            {
                // Only hidden enemies are tested, since visible ones need no work.
                if (otherPiece.Hider.Hidden)
                {
                    // if there is an enemy in my hex, he is unhidden
                    if (otherPiece.MapPos == this._thisPiece.MapPos)
                    {
                        // unhide command
                        otherPiece.Hider.Unhide();
                    }
                    // An enemy within 2 hexes, in line of sight and on a tile without hiding cover
                    // is revealed; e.g. a visible enemy two hexes away in open ground is revealed,
                    // while the same enemy three hexes away stays hidden under this rule. If the
                    // same-hex rule already fired, this second Unhide finds the flag cleared and
                    // reports nothing.
                    if (MapCoord.Dist(this._thisPiece.MapPos, otherPiece.MapPos) <= 2 &&
                        context.GameScene.LineOfSight.CanSee(context, this._thisPiece.MapPos, otherPiece.MapPos) &&
                        !context.HexMap.GetTile(otherPiece.MapPos).DoesProvideCoverForHiding())
                    {
                        // unhide enemy command
                        otherPiece.Hider.Unhide();
                    }
                }
            }
        }

        //============================================
        // CanHide
        //============================================
        public override bool CanHide(Context context)
        {
            LineOfSight lineOfSight = context.GameScene.LineOfSight;
            // A single results object collects the hexes seen by all enemy pieces, so a hex
            // visible to any one enemy counts.
            LineOfSightResults majorResults = new LineOfSightResults();
            foreach (Piece enemyPiece in context.PieceManager.GetEnemyPieces(this._thisPiece.TeamName))
            {
                // collect the hexes visible to the enemy pieces
                lineOfSight.Build(context, enemyPiece.MapPos, this._thisPiece.Attacker, true, false, null, majorResults);
            }

            int visibleCount;
            // Only the presence of this piece's hex matters, and the stored count is not used.
            // With no enemy pieces the set stays empty and hiding is allowed.
            if (majorResults.VisibleHexes.TryGetValue(this._thisPiece.MapPos, out visibleCount))
            {
                return false;
            }
            return true;
        }

        //============================================
        // Hide
        //============================================
        public override void Hide()
        {
            m_Hidden = true;
        }

        //============================================
        // Unhide
        //============================================
        public override void Unhide()
        {
            // The report and voice cue fire only when the piece was hidden, so repeated Unhide
            // calls announce only once.
            if (m_Hidden)
            {
                HiderSubject.Report(
                    string.Format(Resources.CohHider_Unhide__0__is_revealed_, this._thisPiece.GetName()),
                    Color.YellowGreen);
                HiderSubject.Voice(this._thisPiece.PlayerName, "Unhide");
            }
            m_Hidden = false;
        }
        #endregion

    }
}
