/*
 * Tracks which billboard managers are attached to which pieces, holding one ActiveBillboard per
 * pair. Set and Clear add and remove pairs, RemovePiece drops every pair for one piece, and
 * Clear() empties everything. Each Update counts, per piece, the billboards that are not piece
 * selectors, and passes every billboard its running position and the total. Managers changed in a
 * pass are collected in DirtyBillboards and refreshed once at the end, then the list is emptied.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Pieces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ZalteVan.ViewSpace.Billboards
{
    [Serializable]
    public class ActiveBillboardManager
    {
        readonly BillboardManagerManager ManagerManager;
        /// <summary>
        /// Holds at most one entry per piece and manager pair, judged by ListHas through name
        /// matching.
        /// </summary>
        readonly List<ActiveBillboard> ActiveList;
        /// <summary>
        /// Clear() and RemovePiece check Contains before adding, but Set adds without checking, so
        /// a manager can be listed more than once.
        /// </summary>
        readonly List<BillboardManager> DirtyBillboards;
        /// <summary>
        /// Rebuilt from scratch at the start of every Update, so the step-by-step changes made in
        /// Set and Remove only last until the next Update.
        /// </summary>
        readonly Dictionary<Piece, int> BillboardTotalDict;
        
        public ActiveBillboardManager(BillboardManagerManager managerManager)
        {
            ActiveList = new List<ActiveBillboard>();
            DirtyBillboards = new List<BillboardManager>();
            BillboardTotalDict = new Dictionary<Piece, int>();
            ManagerManager = managerManager;
        }

        /// <summary>
        /// Every manager that had an active billboard is refreshed exactly once after all removals,
        /// and then all collections are emptied.
        /// </summary>
        public void Clear()
        {
            foreach (var active in ActiveList)
            {
                if (!DirtyBillboards.Contains(active.Manager))
                    DirtyBillboards.Add(active.Manager);

                active.Remove();
            }

            foreach (var dirty in DirtyBillboards)
                dirty.Refresh(null);

            DirtyBillboards.Clear();
            ActiveList.Clear();
            DirtyBillboards.Clear();
            BillboardTotalDict.Clear();
        }
        public void LoadContent(ContentManager content)
        {
        }

        /// <summary>
        /// Replaces the caller's manager through ref with one loaded by name; nothing is added to
        /// ActiveList.
        /// </summary>
        public void AddBillboard(ContentManager content, ref BillboardManager bill, string name)
        {
           bill = ManagerManager.LoadManagerFromFile(content, name, null);
        }

        /// <summary>
        /// Runs two passes over the same list. The first counts totals per piece, and the second
        /// gives each billboard its running count. For example, with counted A, a selector S and
        /// counted B, piece P's total is 2, and A gets (1,2), S gets (1,2), B gets (2,2). If S came
        /// first, it would get (0,2).
        /// </summary>
        public void Update(GameTime gameTime)
        {
            BillboardTotalDict.Clear();

            // Count billboards per piece - piece selectors do not add to the total
            foreach (var active in ActiveList)
            { 
                if (DoesCountForBillboardTotalDict(active.Manager))
                {
                    if (BillboardTotalDict.ContainsKey(active.Piece))
                        BillboardTotalDict[active.Piece] += 1;
                    else
                        BillboardTotalDict[active.Piece] = 1;
                }
                else
                {
                    // Pieces that have only selectors still get a zero entry, so the lookup in the
                    // second pass cannot fail.
                    if (!BillboardTotalDict.ContainsKey(active.Piece))
                        BillboardTotalDict[active.Piece] = 0;
                }
            }

            // Actually do the update already.....
            var countDict = new Dictionary<Piece, int>();
            // Same counting rule as the first pass, but the counts are read while they grow,
            // giving each billboard its 1-based position among its piece's counted billboards.
            foreach (var active in ActiveList)
            {
                if (DoesCountForBillboardTotalDict(active.Manager))
                {
                    if (countDict.ContainsKey(active.Piece))
                        countDict[active.Piece] += 1;
                    else
                        countDict[active.Piece] = 1;
                }
                else
                {
                    if (!countDict.ContainsKey(active.Piece))
                        countDict[active.Piece] = 0;
                }

                // Receives DirtyBillboards; every manager in that list is refreshed once after the
                // loop.
                active.Update(gameTime, DirtyBillboards, countDict[active.Piece], BillboardTotalDict[active.Piece]);
            }

            // Only rebuild all lists once before rendering
            foreach (var dirty in DirtyBillboards)
                dirty.Refresh(null);

            DirtyBillboards.Clear();
        }

        /// <summary>
        /// Piece-selector billboards are left out of the per-piece counts.
        /// </summary>
        static bool DoesCountForBillboardTotalDict(BillboardManager bman)
        {
            return !bman.BillboardOptions.IsPieceSelector;
        }

        /// <summary>
        /// Matches by unit name and manager name rather than by reference, so two Piece objects
        /// with the same UnitName count as one.
        /// </summary>
        bool ListHas(Piece piece, BillboardManager board)
        {
            foreach (var active in ActiveList)
            {
                if (active.Piece.UnitName == piece.UnitName && active.Manager.GetName() == board.GetName())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches pieces by reference. Managers are refreshed only if at least one entry matched,
        /// and the piece's total is then dropped.
        /// </summary>
        public void RemovePiece(Piece piece)
        {
            var dirtyCount = 0;
            foreach (var active in ActiveList)
            {
                if (active.Piece == piece)
                {
                    if (!DirtyBillboards.Contains(active.Manager))
                        DirtyBillboards.Add(active.Manager);
                    active.Remove();
                    active.Clear();
                    dirtyCount++;
                }
            }
            // Drops every entry whose Piece is null after the loop above, not only the ones just
            // removed.
            ActiveList.RemoveAll(b => b.Piece == null);
            if (dirtyCount > 0)
            {
                foreach (var dirty in DirtyBillboards)
                    dirty.Refresh(null);
                DirtyBillboards.Clear();
            }
            BillboardTotalDict.Remove(piece);
        }

        /// <summary>
        /// Does not refresh any manager itself; Clear(piece, board) marks the board dirty
        /// afterwards instead.
        /// </summary>
        void Remove(Piece piece, BillboardManager board)
        {
            foreach (var active in ActiveList)
            {
                if (active.Piece == piece && active.Manager == board)
                {
                    // The total is only lowered for counted managers; a piece with no total yet
                    // gets 0.
                    if (BillboardTotalDict.ContainsKey(piece))
                    {
                        if (DoesCountForBillboardTotalDict(active.Manager))
                            BillboardTotalDict[piece] -= 1;
                    }
                    else
                        BillboardTotalDict[piece] = 0;

                    active.Remove();
                }
            }
            ActiveList.RemoveAll(b => b.Piece == null);
        }

        /// <summary>
        /// True attaches the billboard, and false detaches it through Clear.
        /// </summary>
        public void Set(Piece piece, BillboardManager board, bool status, IMapHeight iMapHeight)
        {
            if (status)
                Set(piece, board, iMapHeight);
            else
                Clear(piece, board);
        }

        public void Set(Piece piece, BillboardManager board, IMapHeight iMapHeight)
        {
            // Adding the same piece and manager pair twice does nothing, so no duplicate entry or
            // refresh is queued.
            if (!ListHas(piece, board))
            {
                var active = new ActiveBillboard(piece, board, iMapHeight);
                ActiveList.Add(active);

                if (DoesCountForBillboardTotalDict(board))
                {
                    if (!BillboardTotalDict.ContainsKey(piece))
                        BillboardTotalDict.Add(piece, 0);
                }
                else
                {
                    if (BillboardTotalDict.ContainsKey(piece))
                        BillboardTotalDict[piece] += 1;
                    else
                        BillboardTotalDict.Add(piece, 1);
                }

                // Queued so the next Update or Clear() refreshes this manager.
                DirtyBillboards.Add(board);
            }
        }

        /// <summary>
        /// Marks the board dirty directly instead of adding it to DirtyBillboards.
        /// </summary>
        public void Clear(Piece piece, BillboardManager board)
        {
            Remove(piece, board);
            board.MakeDirty();
        }
    }
}
