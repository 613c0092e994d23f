#pragma warning disable 0618
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Application;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.DORVADEX.XNA.Printing;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;

namespace ZalteVan.ViewSpace.COHGizmos
{
    /// <summary>
    /// Holds the textures, layout constants and hover state that are shared between the draw
    /// methods and Update; one instance serves whichever Piece is assigned to it.
    /// </summary>
    internal class UnitTooltip : IUnitTooltip
    {
        /// <summary>
        /// Grey tint used for the ribbon background, header text and stats that have no colour of
        /// their own (AP, fire cost, move cost, bonus moves).
        /// </summary>
        private readonly Color TextColor = new Color(160, 160, 160);
        /// <summary>
        /// Shifts the status-symbol row 55 pixels up from the stat-number line; in Draw the numbers
        /// sit at ribbonpos.Y + 86, so symbols start at ribbonpos.Y + 31.
        /// </summary>
        private readonly Vector2 SymbolYOffset = new Vector2(0, -55);

        /// <summary>
        /// Reassigned at the start of every draw: FontManager.Numbers in the full layout,
        /// FontManager.SmallSimple in the smaller one, so it is never read before a draw has run.
        /// </summary>
        private SpriteFont NumberFont;
        /// <summary>
        /// Static, so it is shared by every UnitTooltip and created only by the first constructor
        /// that finds it null; it is a one-pixel texture stretched into the penalty bars behind
        /// attack values.
        /// </summary>
        protected static Texture2D Whiteness;

        /// <summary>
        /// Stat-column icons; the Blue or Red variants are picked per stat from the piece's armored
        /// flags, and Tread, Walk and Wheel from the terrain move type.
        /// </summary>
        private readonly Texture2D AP;
        private readonly Texture2D AttackCost;
        private readonly Texture2D AttackCost2;
        private readonly Texture2D BlueAttack;
        private readonly Texture2D BlueFront;
        private readonly Texture2D BonusMove;
        private readonly Texture2D Range;
        private readonly Texture2D RedAttack;
        private readonly Texture2D RedFront;
        private readonly Texture2D Tread;
        private readonly Texture2D BlueRear;
        private readonly Texture2D RedRear;
        private readonly Texture2D Walk;
        private readonly Texture2D Wheel;

        /// <summary>
        /// Ribbon background pieces: Ribbon for the full layout, RibbonSmaller for the compact one,
        /// RibbonSpacer drawn once per status symbol, and RibbonEnd closing the row after the last
        /// one.
        /// </summary>
        private readonly Texture2D Ribbon;
        private readonly Texture2D RibbonSmaller;
        private readonly Texture2D RibbonSpacer;
        private readonly Texture2D RibbonEnd;

        /// <summary>
        /// Status symbols drawn in the second row as 50x50 squares; only those whose condition
        /// holds take a slot.
        /// </summary>
        private readonly Texture2D DamageFoot;
        private readonly Texture2D DamageVehicle;
        private readonly Texture2D HastyDefense;
        private readonly Texture2D Immobilized;
        private readonly Texture2D Hidden;

        /// <summary>
        /// Hit areas for the icons drawn in the last rebuild, in drawing order; null until the
        /// first draw call, after which Update can start hit-testing.
        /// </summary>
        private List<RectangleTip> TipList;
        /// <summary>
        /// The ypos the hit areas were built for; a different ypos in a later draw makes the
        /// rectangles stale, so they are rebuilt.
        /// </summary>
        private int YPosForTipList;
        /// <summary>
        /// The tip the mouse was over on the previous Update; comparing against it keeps the
        /// subject from being sent the same message every frame while the mouse stays on one icon.
        /// </summary>
        private RectangleTip LastTipUpdated;
        /// <summary>
        /// Set by Update and read through WasMouseOverIconThisUpdate; it only describes the most
        /// recent Update call.
        /// </summary>
        private bool MouseShowingTooltipLastUpdate;

        /// <summary>
        /// Loads every texture once, so the draw methods only reference fields; a missing asset
        /// makes ContentManager.Load throw here rather than during drawing.
        /// </summary>
        public UnitTooltip(ContentManager content, GraphicsDevice device)
        {
            Ribbon = content.Load<Texture2D>(@"Textures\System\Ribbon");
            RibbonSmaller = content.Load<Texture2D>(@"Textures\System\RibbonSmaller");
            RibbonSpacer = content.Load<Texture2D>(@"Textures\System\RibbonSpacer");
            RibbonEnd = content.Load<Texture2D>(@"Textures\System\RibbonEnd");
            // Only the first instance creates the shared texture; later instances reuse it even if
            // they were given a different GraphicsDevice.
            if (Whiteness == null)
            {
                Whiteness = new Texture2D(device, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color);
                // Fills the single pixel with a semi-transparent pale colour; every use stretches
                // it through a destination Rectangle.
                Whiteness.SetData(new[] { new Color(196f, 196f, 196f, .7f) });
            }
            DamageFoot = content.Load<Texture2D>(@"Textures\System\DamageFoot");
            DamageVehicle = content.Load<Texture2D>(@"Textures\System\DamageVehicle");
            HastyDefense = content.Load<Texture2D>(@"Textures\System\HastyDefense");
            Immobilized = content.Load<Texture2D>(@"Textures\System\Immobilized");
            Hidden = content.Load<Texture2D>(@"Textures\System\Hidden");

            AP = content.Load<Texture2D>(@"Textures\UnitTooltip\AP");
            AttackCost = content.Load<Texture2D>(@"Textures\UnitTooltip\AttackCost");
            AttackCost2 = content.Load<Texture2D>(@"Textures\UnitTooltip\AttackCost2");
            BlueAttack = content.Load<Texture2D>(@"Textures\UnitTooltip\BlueAttack");
            BlueFront = content.Load<Texture2D>(@"Textures\UnitTooltip\BlueFront");
            BonusMove = content.Load<Texture2D>(@"Textures\UnitTooltip\BonusMove");
            Range = content.Load<Texture2D>(@"Textures\UnitTooltip\Range");
            RedAttack = content.Load<Texture2D>(@"Textures\UnitTooltip\RedAttack");
            RedFront = content.Load<Texture2D>(@"Textures\UnitTooltip\RedFront");
            Tread = content.Load<Texture2D>(@"Textures\UnitTooltip\Tread");
            Walk = content.Load<Texture2D>(@"Textures\UnitTooltip\Walk");
            Wheel = content.Load<Texture2D>(@"Textures\UnitTooltip\Wheel");
            BlueRear = content.Load<Texture2D>(@"Textures\UnitTooltip\BlueRear");
            RedRear = content.Load<Texture2D>(@"Textures\UnitTooltip\RedRear");
        }

        /// <summary>
        /// With Piece null, Draw, DrawSmaller and Update all return at once; TipList and
        /// LastTipPiece are kept, so assigning a different piece later still triggers a rebuild.
        /// </summary>
        public void Clear()
        {
            Piece = null;
        }

        /// <summary>
        /// Returns the full-size ribbon height even in the compact layout; both layouts place the
        /// ribbon top at ypos minus this value.
        /// </summary>
        public int GetHeight()
        {
            return Ribbon.Height;
        }

        /// <summary>
        /// Lets a caller learn, after Update has run, whether the mouse was inside any hit area
        /// this frame.
        /// </summary>
        public bool WasMouseOverIconThisUpdate()
        {
            return MouseShowingTooltipLastUpdate;
        }
        /// <summary>
        /// Hit-tests the mouse against the rectangles built by the last draw call and republishes
        /// the tooltip only when the hovered area changes.
        /// </summary>
        public void Update(GameTime gameTime, GraphicsDevice device, XnaInput input)
        {
            // Cleared first so that every early return below leaves the flag false for this frame.
            MouseShowingTooltipLastUpdate = false;
            // No draw has run yet, so there are no hit areas to test.
            if (TipList == null)
            {
                return;
            }
            if (Piece == null)
            {
                return;
            }
            // Areas are checked in the order they were added, so where two overlap the one drawn
            // first wins.
            foreach (RectangleTip tip in TipList)
            {
                if (tip.Rectangle.Contains(input.MouseState.X, input.MouseState.Y))
                {
                    MouseShowingTooltipLastUpdate = true;
                    // Report sequence for a newly hovered area: clear old content, move to the
                    // mouse, drop any texture, then send the message. For a mouse at (400, 650)
                    // the tooltip is placed at (435, 615), 35 right and 35 up.
                    if (LastTipUpdated != tip)
                    {
                        UnitTooltipSubject.Report(new ObserverMsg { DoClear = true });
                        UnitTooltipSubject.Report(new ObserverMsg { SetPosition = new Vector2(input.MouseState.X +35, input.MouseState.Y - 35) });
                        UnitTooltipSubject.SetTexture(null);
                        UnitTooltipSubject.Report(tip.Message);
                        LastTipUpdated = tip;                        
                    }
                    // Returning here keeps LastTipUpdated set, so the next frame over the same
                    // area skips the reports.
                    return;
                }
            }
            // Reached only when no area contains the mouse; forgetting the last tip means moving
            // back onto the same icon reports its message again.
            LastTipUpdated = null;
        }

        /// <summary>
        /// Full-size layout: mugshot, a name header and nine stat columns (AP, attack, attack vs
        /// armor, fire cost, range, front and flank defense, move cost, bonus moves), then a row of
        /// status symbols; in this layout hit areas are rebuilt when needed.
        /// </summary>
        public void Draw(GameTime gameTime, 
            PlayerName activePlayer,
            GraphicsDevice device, 
            QuakeCamera fpsCam,
            SpriteBatch spriteBatch, 
            BillboardManagerManager billboardManagerManager,
            PlayerManager playerManager,
            int ypos)
        {
            // The option is checked before the Piece null test, so DrawSmaller does its own null
            // check.
            if (OptionManager.Instance.UseSmallerUnitInfo())
            {
                DrawSmaller(gameTime, activePlayer, device, fpsCam, spriteBatch, billboardManagerManager,
                    playerManager, ypos);
                return;
            }
            if (Piece == null) return;

            // Offset from a column's number centre back to its icon's top-left corner: 25 left and
            // 50 up. Each hit square starts at that same corner, so it covers the icon.
            var ap = new Vector2(25, 50);

            // Places the ribbon so its bottom edge sits at ypos; for ypos 720 and a 150-pixel
            // ribbon, the top is at y 570.
            var ribbonpos = new Vector2(0, ypos - GetHeight());

            NumberFont = FontManager.Numbers;

            // Hit areas are rebuilt when none exist yet, the ribbon moved, or a different piece is
            // shown; otherwise the list from an earlier frame stays valid and nothing is added, so
            // the list does not grow frame by frame.
            var needNewTipShapes = false;
            if (TipList == null || ypos != YPosForTipList || LastTipPiece != Piece)
            {
                TipList = new List<RectangleTip>();
                needNewTipShapes = true;
                YPosForTipList = ypos;
                LastTipPiece = Piece;
            }
            
            // Ribbon, icons and text are all drawn inside one Begin/End pair, so later draws in
            // this method paint over earlier ones.
            spriteBatch.Begin();
            spriteBatch.Draw(Ribbon, ribbonpos, TextColor);
            {
                // A piece that is not a CohPiece gets only the bare ribbon, and if a rebuild was
                // triggered its TipList stays empty.
                var cpiece = Piece as CohPiece;
                if (cpiece != null)
                {
                    // pos is the centre of the first stat number and moves right by itemSpace for
                    // each column; pos2 is the header text origin. For a ribbon top at 570, the
                    // first number is at (170, 656) and its icon at (145, 606).
                    var pos = new Vector2(170, 86) + ribbonpos;
                    var pos2 = new Vector2(145, 9) + ribbonpos;
                    var itemSpace = new Vector2(60, 0);
                    var dmgSpace = new Vector2(0, 20);

                    var damageColor = Color.IndianRed;
                    // The mugshot is a 120x120 square at x 10 whose top is 65 above the number
                    // line, i.e. ribbonpos.Y + 21.
                    var mugshot = PiecePrototype.GetMugshot(cpiece.MasterName);
                    if (mugshot != null)
                    {
                        spriteBatch.Draw(mugshot, new Rectangle(10, (int) (pos.Y - 65), 120, 120), Color.White);
                    }
                    // Damage values are masked with "?" only when the piece has damage, that
                    // damage is flagged hidden, and its owner is not a local human; a local human
                    // player always sees their own damage.
                    var hideString = cpiece.GetDamage() != null && cpiece.HiddenDamage && !playerManager[cpiece.PlayerName].IsHumanAndLocal;

                    // In AI-spy or editor mode the header adds the piece's script list filename,
                    // or a default label when it has none.
                    if (GodMode.AISpy ||
                        GodMode.Editor)
                    {
                        spriteBatch.DrawString(FontManager.ReportFont,
                            string.Format("{0} -- {1} (AISPY: {2})", cpiece.GetName(), cpiece.ExperienceString, cpiece.ScriptListFilename != null ? cpiece.ScriptListFilename : "Standard (By Default)"),
                            pos2, TextColor);
                    }
                    else
                    {
                        // Outside those modes the header shows the name of the first carried piece
                        // in angle brackets when the piece carries anything; any further carried
                        // pieces are not shown.
                        var carryList = Piece.Carrier.GetCarryList();
                        if (carryList != null && carryList.Count >= 1)
                        {
                            spriteBatch.DrawString(FontManager.ReportFont, string.Format("{0} -- {1}  <{2}>", cpiece.GetName(), cpiece.ExperienceString, carryList[0].GetName()),
                                pos2, TextColor);
                        }
                        else
                        {
                            spriteBatch.DrawString(FontManager.ReportFont, string.Format("{0} -- {1}", cpiece.GetName(), cpiece.ExperienceString),
                                pos2, TextColor);
                        }
                    }

                    // Action points are shown only for a local human's piece during that player's
                    // own turn; every other case shows "?".
                    spriteBatch.Draw(AP, pos - ap, Color.White);
                    string s = playerManager[cpiece.PlayerName].IsHumanAndLocal && cpiece.PlayerName == activePlayer ? FormatStat(cpiece.Mover.GetAPs()) : "?";
                    // The measured size is discarded; the string is measured again inside
                    // DrawStringCentered.
                    NumberFont.MeasureString(s);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, s, pos, TextColor);
                    // Every column adds its hit square only on rebuild frames, in left-to-right
                    // drawing order.
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap,60, Resources.UnitTooltip_Draw_Action_Points__APs_));
                    }
                    pos += itemSpace;

                    // Attack against unarmored targets; its number is drawn in red after the
                    // branch below, so it lands on top of any penalty bar.
                    spriteBatch.Draw(RedAttack, pos - ap, Color.White);
                    s = FormatStat(cpiece.Attack);
                    // A negative close-combat modifier marks the value with a pale bar behind the
                    // number and switches the hover text to the close-combat-penalty version.
                    if (cpiece.CCModf < 0)
                    {
                        var measuree = NumberFont.MeasureString(s);
                        // The bar spans 20 pixels either side of the column centre: with pos.X 230
                        // it runs from x 210 to 250, starts 2 pixels below the number's anchor and
                        // is 7 pixels shorter than the font's line height.
                        spriteBatch.Draw(Whiteness, new Rectangle((int)(pos.X - itemSpace.X/2+10), (int)pos.Y+2, (int)itemSpace.X -20,(int)measuree.Y - 7), Color.White);
                        // Damage modifiers are drawn 20 pixels below the stat in IndianRed; a zero
                        // modifier draws nothing, and hidden damage draws "?".
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().Attack != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().Attack), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap,60,Resources.UnitTooltip_Draw_Attack_Strength_vs_Unarmored__Close_Combat_Penalty_));
                        }
                    }
                    else
                    {
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().Attack != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().Attack), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap,60,Resources.UnitTooltip_Draw_Attack_Strength_vs_Unarmored));
                        }
                    }
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, s, pos, Color.Red);
                    pos += itemSpace;

                    // Attack against armored targets: Blue when it carries a close-combat penalty,
                    // SteelBlue otherwise; here the number is drawn right after the bar, inside
                    // each branch.
                    spriteBatch.Draw(BlueAttack, pos - ap, Color.White);
                    s = FormatStat(cpiece.AttackVsArmor);
                    if (cpiece.CCModfVsArmor < 0)
                    {
                        var measuree = NumberFont.MeasureString(s);
                        spriteBatch.Draw(Whiteness, new Rectangle((int)(pos.X - itemSpace.X / 2 + 10), (int)pos.Y + 2, (int)itemSpace.X - 20, (int)measuree.Y - 7), Color.White);
                        SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.AttackVsArmor), pos, Color.Blue);
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().AttackVsArmor != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().AttackVsArmor), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap,60,Resources.UnitTooltip_Draw_Attack_Strength_vs_Armored__Close_Combat_Penalty_));
                        }
                    }
                    else
                    {
                        SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.AttackVsArmor), pos, Color.SteelBlue);
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().AttackVsArmor != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().AttackVsArmor), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap,60,Resources.UnitTooltip_Draw_Attack_Strength_vs_Armored));
                        }
                    }
                    pos += itemSpace;

                    // When the piece has an indirect-fire cost, both costs share one column as
                    // "direct(indirect)", for example "4(6)"; the damage modifier still only
                    // reflects the direct fire cost.
                    spriteBatch.Draw(AttackCost2, pos - ap, Color.White);
                    if (cpiece.IndirectFireCost > 0)
                    {
                        SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, string.Format("{0}({1})", FormatStat(cpiece.FireCost), FormatStat(cpiece.IndirectFireCost)), pos, TextColor);
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().FireCost != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().FireCost), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap, 60, Resources.UnitTooltip_Draw_Fire_Cost_in_APs____Indirect_Fire_Cost_));
                        }
                    }
                    else
                    {
                        SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.FireCost), pos, TextColor);
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().FireCost != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().FireCost), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap,60,Resources.UnitTooltip_Draw_Fire_Cost_in_APs));
                        }
                    }
                    pos += itemSpace;

                    // The range icon is tinted with TextColor, unlike the other icons, which are
                    // drawn untinted.
                    spriteBatch.Draw(Range, pos - ap, TextColor);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.Range), pos, Color.White);
                    if (cpiece.GetDamage() != null)
                    {
                        if (hideString)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                        }
                        else if (cpiece.GetDamage().Range != 0)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().Range), pos + dmgSpace, damageColor);
                        }
                    }
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap,60,Resources.UnitTooltip_Draw_Range));
                    }
                    pos += itemSpace;

                    // A positive armored flag selects the blue icon, SteelBlue number and armored
                    // hover text; zero or a negative flag falls back to the red, unarmored set.
                    spriteBatch.Draw(cpiece.FrontDefenseIsArmored > 0 ? BlueFront : RedFront, pos - ap, Color.White);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.FrontDefense), pos, cpiece.FrontDefenseIsArmored > 0 ? Color.SteelBlue : Color.Red);
                    if (cpiece.GetDamage() != null)
                    {
                        if (hideString)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                        }
                        else if (cpiece.GetDamage().FrontDefense != 0)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().FrontDefense), pos + dmgSpace, damageColor);
                        }
                    }
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap,60,cpiece.FrontDefenseIsArmored > 0 ? Resources.UnitTooltip_Draw_Front_Defense__Armored_ : Resources.UnitTooltip_Draw_Front_Defense__Unarmored_));
                    }
                    pos += itemSpace;

                    // Flank defense follows the same armored-flag rule as the front defense
                    // column, using the rear icons.
                    spriteBatch.Draw(cpiece.FlankDefenseIsArmored > 0 ? BlueRear : RedRear, pos - ap, Color.White);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.FlankDefense), pos, cpiece.FlankDefenseIsArmored > 0 ? Color.SteelBlue : Color.Red);
                    if (cpiece.GetDamage() != null)
                    {
                        if (hideString)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                        }
                        else if (cpiece.GetDamage().FlankDefense != 0)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().FlankDefense), pos + dmgSpace, damageColor);
                        }
                    }
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap,60,cpiece.FlankDefenseIsArmored > 0 ? Resources.UnitTooltip_Draw_Flank_Defense__Armored_ : Resources.UnitTooltip_Draw_Flank_Defense__Unarmored_));
                    }
                    pos += itemSpace;

                    // Infantry and wheel move types get their own icon and text; any other move
                    // type, including future enum values, is shown with the tread icon.
                    Texture2D moveTexture;
                    string tipMessage;
                    switch (cpiece.Mover.GetTerrainMoveType())
                    {
                        case TerrainMoveType.InfantryTerrain:
                            moveTexture = Walk;
                            tipMessage = Resources.UnitTooltip_Draw_Move_Cost_in_APs__Foot_Type_;
                            break;
                        case TerrainMoveType.WheelTerrain:
                            moveTexture = Wheel;
                            tipMessage = Resources.UnitTooltip_Draw_Move_Cost_in_APs__Wheel_Type_;
                            break;
                        default:
                            moveTexture = Tread;
                            tipMessage = Resources.UnitTooltip_Draw_Move_Cost_in_APs__Tread_Type_;
                            break;
                    }
                    spriteBatch.Draw(moveTexture, pos - ap, Color.White);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.MoveCost), pos, TextColor);
                    if (cpiece.GetDamage() != null)
                    {
                        if (hideString)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                        }
                        else if (cpiece.GetDamage().MoveCost != 0)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().MoveCost), pos + dmgSpace, damageColor);
                        }
                    }
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap,60,tipMessage));
                    }
                    pos += itemSpace;

                    // Bonus moves are read from the Wheels stat.
                    spriteBatch.Draw(BonusMove, pos - ap, Color.White);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.Wheels), pos, TextColor);
                    if (cpiece.GetDamage() != null)
                    {
                        if (hideString)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                        }
                        else if (cpiece.GetDamage().Wheels != 0)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().Wheels), pos + dmgSpace, damageColor);
                        }
                    }
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap,60,Resources.UnitTooltip_Draw_Number_of_Bonus_Moves));
                    }
                    pos += itemSpace;

                    // After nine columns pos.X is 170 + 9×60 = 710, so the symbol row starts at
                    // the right end of the stats and 55 pixels higher, at y ribbonpos.Y + 31.
                    pos += SymbolYOffset;
                    // Each symbol gets a RibbonSpacer drawn 20 left and 31 above its slot; with
                    // the row at ribbonpos.Y + 31 this puts the spacer's top at the ribbon top.
                    var offsetForSymbolRibbonImpertections = new Vector2(-20, -31);
                    if (cpiece.GetDamage() != null)
                    {
                        if (cpiece.GetDamage() != null)
                        {
                            // The damage marker icon depends on whether the piece is a vehicle; it
                            // is drawn as a 50x50 square at (pos.X − 25, pos.Y), matching its hit
                            // square.
                            Texture2D dmgTexture = cpiece.IsVehicle ? DamageVehicle : DamageFoot;
                            spriteBatch.Draw(RibbonSpacer, pos + offsetForSymbolRibbonImpertections, Color.White);
                            spriteBatch.Draw(dmgTexture, new Rectangle((int)(pos.X - ap.X), (int)pos.Y, 50, 50), Color.White);
                            if (hideString)
                            {
                                // The damage text always starts at x 250, 95 pixels below the
                                // symbol row (ribbonpos.Y + 126 in this layout), whatever slot the
                                // marker itself occupies.
                                spriteBatch.DrawString(NumberFont, Resources.UnitTooltip_Draw_Unknown_Damage, new Vector2(250, pos.Y + 95), damageColor);
                            }
                            else if (cpiece.GetDamage().Rally == CohConstants.InfiniteCost)
                            {
                                spriteBatch.DrawString(NumberFont, string.Format(Resources.UnitTooltip_Draw__0___Cannot_Rally_, cpiece.GetDamage().Name, cpiece.GetDamage().Rally), new Vector2(250, pos.Y + 95), damageColor);
                            }
                            else
                            {
                                spriteBatch.DrawString(NumberFont, string.Format(Resources.UnitTooltip_Draw_, cpiece.GetDamage().Name, cpiece.GetDamage().Rally), new Vector2(250, pos.Y + 95), damageColor);
                            }
                            if (needNewTipShapes)
                            {
                                // The hover text for a hidden damage marker still names the
                                // damage, even though the ribbon text shows it as unknown.
                                TipList.Add(new RectangleTip(new Vector2(pos.X - ap.X, pos.Y),60,string.Format(Resources.UnitTooltip_Draw_Damage_Marker___0_, cpiece.GetDamage().Name)));
                            }
                            pos += itemSpace;
                        }
                    }
                    // Hasty defense, immobilization and hidden status each take the next free slot
                    // only when active, so the symbol order is fixed but gaps never appear.
                    if (cpiece.HastyDefense)
                    {
                        spriteBatch.Draw(RibbonSpacer, pos + offsetForSymbolRibbonImpertections, Color.White);
                        spriteBatch.Draw(HastyDefense, new Rectangle((int)(pos.X - ap.X), (int)pos.Y, 50, 50), Color.White);
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(new Vector2(pos.X-ap.X,pos.Y),60,Resources.UnitTooltip_Draw_Hasty_Defense___1_Defense));
                        }
                        pos += itemSpace;
                    }
                    if (cpiece.ImmobilizedTurns > 0)
                    {
                        spriteBatch.Draw(RibbonSpacer, pos + offsetForSymbolRibbonImpertections, Color.White);
                        spriteBatch.Draw(Immobilized, new Rectangle((int)(pos.X - ap.X), (int)pos.Y, 50, 50), Color.White);
                        if (needNewTipShapes)
                        {
                            // The hover text includes the number of remaining immobilized turns,
                            // taken from the turn count at the time the hit areas were rebuilt.
                            TipList.Add(new RectangleTip(new Vector2(pos.X - ap.X, pos.Y), 60, string.Format(Resources.UnitTooltip_Draw_Immobilized___0__Turns, cpiece.ImmobilizedTurns)));
                        }
                        pos += itemSpace;
                    }
                    if (cpiece.Hider.Hidden)
                    {
                        spriteBatch.Draw(RibbonSpacer, pos + offsetForSymbolRibbonImpertections, Color.White);
                        spriteBatch.Draw(Hidden, new Rectangle((int)(pos.X - ap.X), (int)pos.Y, 50, 50), Color.White);
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(new Vector2(pos.X - ap.X, pos.Y), 60, Resources.UnitTooltip_Draw_Hidden));
                        }
                        pos += itemSpace;
                    }
                    // The closing ribbon cap goes after the last occupied slot, using the same
                    // offset as the spacers; with no symbols it sits directly after the stat
                    // columns.
                    spriteBatch.Draw(RibbonEnd, pos + new Vector2(-20, -31), Color.White);
                }
            }
            spriteBatch.End();
        }
        /// <summary>
        /// Compact layout: five stat columns (attack, attack vs armor, front and flank defense,
        /// move cost), with no mugshot, AP, fire cost, range or bonus-move columns, then the same
        /// symbol row; it uses the same rebuild fields as Draw.
        /// </summary>
        public void DrawSmaller(GameTime gameTime,
            PlayerName activePlayer,
            GraphicsDevice device,
            QuakeCamera fpsCam,
            SpriteBatch spriteBatch,
            BillboardManagerManager billboardManagerManager,
            PlayerManager playerManager,
            int ypos)
        {
            if (Piece == null) return;
            var cpiece = Piece as CohPiece;
            // Same icon-to-number offset as the full layout, so hit squares again cover each icon.
            var ap = new Vector2(25, 50);

            var ribbonpos = new Vector2(0, ypos - GetHeight());

            // The smaller simple font also changes the measured height, and with it the height of
            // the penalty bars below.
            NumberFont = FontManager.SmallSimple;

            var needNewTipShapes = false;
            if (TipList == null || ypos != YPosForTipList || LastTipPiece != Piece)
            {
                TipList = new List<RectangleTip>();
                needNewTipShapes = true;
                YPosForTipList = ypos;
                LastTipPiece = Piece;
            }

            spriteBatch.Begin();
            spriteBatch.Draw(RibbonSmaller, ribbonpos, TextColor);
            {
                if (cpiece != null)
                {
                    // Columns start at x 50 instead of 170 because there is no mugshot; the header
                    // origin moves to x 25 for the same reason.
                    var pos = new Vector2(50, 86) + ribbonpos;
                    var pos2 = new Vector2(25, 9) + ribbonpos;
                    var itemSpace = new Vector2(60, 0);
                    var dmgSpace = new Vector2(0, 20);

                    var damageColor = Color.IndianRed;
                    var hideString = cpiece.GetDamage() != null && cpiece.HiddenDamage && !playerManager[cpiece.PlayerName].IsHumanAndLocal;


                    // The first column is attack against unarmored targets, since AP is not shown
                    // in this layout.
                    spriteBatch.Draw(RedAttack, pos - ap, Color.White);
                    var s = FormatStat(cpiece.Attack);
                    if (cpiece.CCModf < 0)
                    {
                        var measuree = NumberFont.MeasureString(s);
                        spriteBatch.Draw(Whiteness, new Rectangle((int)(pos.X - itemSpace.X / 2 + 10), (int)pos.Y + 2, (int)itemSpace.X - 20, (int)measuree.Y - 7), Color.White);
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().Attack != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().Attack), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap, 60, Resources.UnitTooltip_Draw_Attack_Strength_vs_Unarmored__Close_Combat_Penalty_));
                        }
                    }
                    else
                    {
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().Attack != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().Attack), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap, 60, Resources.UnitTooltip_Draw_Attack_Strength_vs_Unarmored));
                        }
                    }
                    // Drawn after the bar and damage modifier, so the red number stays on top.
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, s, pos, Color.Red);
                    pos += itemSpace;

                    spriteBatch.Draw(BlueAttack, pos - ap, Color.White);
                    s = FormatStat(cpiece.AttackVsArmor);
                    if (cpiece.CCModfVsArmor < 0)
                    {
                        var measuree = NumberFont.MeasureString(s);
                        spriteBatch.Draw(Whiteness, new Rectangle((int)(pos.X - itemSpace.X / 2 + 10), (int)pos.Y + 2, (int)itemSpace.X - 20, (int)measuree.Y - 7), Color.White);
                        SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.AttackVsArmor), pos, Color.Blue);

                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().AttackVsArmor != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().AttackVsArmor), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap, 60, Resources.UnitTooltip_Draw_Attack_Strength_vs_Armored__Close_Combat_Penalty_));
                        }
                    }
                    else
                    {
                        SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.AttackVsArmor), pos, Color.SteelBlue);
                        if (cpiece.GetDamage() != null)
                        {
                            if (hideString)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                            }
                            else if (cpiece.GetDamage().AttackVsArmor != 0)
                            {
                                SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().AttackVsArmor), pos + dmgSpace, damageColor);
                            }
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(pos - ap, 60, Resources.UnitTooltip_Draw_Attack_Strength_vs_Armored));
                        }
                    }
                    pos += itemSpace;

                    spriteBatch.Draw(cpiece.FrontDefenseIsArmored > 0 ? BlueFront : RedFront, pos - ap, Color.White);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.FrontDefense), pos, cpiece.FrontDefenseIsArmored > 0 ? Color.SteelBlue : Color.Red);
                    if (cpiece.GetDamage() != null)
                    {
                        if (hideString)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                        }
                        else if (cpiece.GetDamage().FrontDefense != 0)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().FrontDefense), pos + dmgSpace, damageColor);
                        }
                    }
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap, 60, cpiece.FrontDefenseIsArmored > 0 ? Resources.UnitTooltip_Draw_Front_Defense__Armored_ : Resources.UnitTooltip_Draw_Front_Defense__Unarmored_));
                    }
                    pos += itemSpace;

                    spriteBatch.Draw(cpiece.FlankDefenseIsArmored > 0 ? BlueRear : RedRear, pos - ap, Color.White);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.FlankDefense), pos, cpiece.FlankDefenseIsArmored > 0 ? Color.SteelBlue : Color.Red);
                    if (cpiece.GetDamage() != null)
                    {
                        if (hideString)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                        }
                        else if (cpiece.GetDamage().FlankDefense != 0)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().FlankDefense), pos + dmgSpace, damageColor);
                        }
                    }
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap, 60, cpiece.FlankDefenseIsArmored > 0 ? Resources.UnitTooltip_Draw_Flank_Defense__Armored_ : Resources.UnitTooltip_Draw_Flank_Defense__Unarmored_));
                    }
                    pos += itemSpace;

                    Texture2D moveTexture;
                    string tipMessage;
                    // Same move-type choice as the full layout: anything other than infantry or
                    // wheel is shown with the tread icon.
                    switch (cpiece.Mover.GetTerrainMoveType())
                    {
                        case TerrainMoveType.InfantryTerrain:
                            moveTexture = Walk;
                            tipMessage = Resources.UnitTooltip_Draw_Move_Cost_in_APs__Foot_Type_;
                            break;
                        case TerrainMoveType.WheelTerrain:
                            moveTexture = Wheel;
                            tipMessage = Resources.UnitTooltip_Draw_Move_Cost_in_APs__Wheel_Type_;
                            break;
                        default:
                            moveTexture = Tread;
                            tipMessage = Resources.UnitTooltip_Draw_Move_Cost_in_APs__Tread_Type_;
                            break;
                    }
                    spriteBatch.Draw(moveTexture, pos - ap, Color.White);
                    SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.MoveCost), pos, TextColor);
                    if (cpiece.GetDamage() != null)
                    {
                        if (hideString)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, "?", pos + dmgSpace, damageColor);
                        }
                        else if (cpiece.GetDamage().MoveCost != 0)
                        {
                            SpriteBatchExtender.DrawStringCentered(spriteBatch, NumberFont, FormatStat(cpiece.GetDamage().MoveCost), pos + dmgSpace, damageColor);
                        }
                    }
                    if (needNewTipShapes)
                    {
                        TipList.Add(new RectangleTip(pos - ap, 60, tipMessage));
                    }
                    pos += itemSpace;

                    // After five columns pos.X is 50 + 5×60 = 350, so the symbol row starts there,
                    // 55 pixels above the number line.
                    pos += SymbolYOffset;
                    var offsetForSymbolRibbonImpertections = new Vector2(-20, -31);
                    if (cpiece.GetDamage() != null)
                    {
                        Texture2D dmgTexture = cpiece.IsVehicle ? DamageVehicle : DamageFoot;
                        spriteBatch.Draw(RibbonSpacer, pos + offsetForSymbolRibbonImpertections, Color.White);
                        spriteBatch.Draw(dmgTexture, new Rectangle((int)(pos.X - ap.X), (int)pos.Y, 50, 50), Color.White);
                        if (hideString)
                        {
                            spriteBatch.DrawString(NumberFont, Resources.UnitTooltip_Draw_Unknown_Damage, new Vector2(250, pos.Y + 95), damageColor);
                        }
                        else if (cpiece.GetDamage().Rally == CohConstants.InfiniteCost)
                        {
                            // An empty string is passed as the damage name, so the compact ribbon
                            // text shows only the rally part; the hover text below still carries
                            // the name.
                            spriteBatch.DrawString(NumberFont, string.Format(Resources.UnitTooltip_Draw__0___Cannot_Rally_, "", cpiece.GetDamage().Rally), new Vector2(250, pos.Y + 95), damageColor);
                        }
                        else
                        {
                            spriteBatch.DrawString(NumberFont, string.Format(Resources.UnitTooltip_Draw_, "", cpiece.GetDamage().Rally), new Vector2(250, pos.Y + 95), damageColor);
                        }
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(new Vector2(pos.X - ap.X, pos.Y), 60, string.Format(Resources.UnitTooltip_Draw_Damage_Marker___0_, cpiece.GetDamage().Name)));
                        }
                        pos += itemSpace;
                    }
                    if (cpiece.HastyDefense)
                    {
                        spriteBatch.Draw(RibbonSpacer, pos + offsetForSymbolRibbonImpertections, Color.White);
                        spriteBatch.Draw(HastyDefense, new Rectangle((int)(pos.X - ap.X), (int)pos.Y, 50, 50), Color.White);
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(new Vector2(pos.X - ap.X, pos.Y), 60, Resources.UnitTooltip_Draw_Hasty_Defense___1_Defense));
                        }
                        pos += itemSpace;
                    }
                    if (cpiece.ImmobilizedTurns > 0)
                    {
                        spriteBatch.Draw(RibbonSpacer, pos + offsetForSymbolRibbonImpertections, Color.White);
                        spriteBatch.Draw(Immobilized, new Rectangle((int)(pos.X - ap.X), (int)pos.Y, 50, 50), Color.White);
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(new Vector2(pos.X - ap.X, pos.Y), 60, string.Format(Resources.UnitTooltip_Draw_Immobilized___0__Turns, cpiece.ImmobilizedTurns)));
                        }
                        pos += itemSpace;
                    }
                    if (cpiece.Hider.Hidden)
                    {
                        spriteBatch.Draw(RibbonSpacer, pos + offsetForSymbolRibbonImpertections, Color.White);
                        spriteBatch.Draw(Hidden, new Rectangle((int)(pos.X - ap.X), (int)pos.Y, 50, 50), Color.White);
                        if (needNewTipShapes)
                        {
                            TipList.Add(new RectangleTip(new Vector2(pos.X - ap.X, pos.Y), 60, Resources.UnitTooltip_Draw_Hidden));
                        }
                        pos += itemSpace;
                    }
                    // The closing cap follows the last symbol slot, exactly as in the full layout.
                    spriteBatch.Draw(RibbonEnd, pos + new Vector2(-20, -31), Color.White);

                    // The header is drawn last in this layout, after the ribbon pieces, so it
                    // paints over them; it uses the small font and otherwise follows the full
                    // layout's header rules.
                    if (GodMode.AISpy ||
                        GodMode.Editor)
                    {
                        spriteBatch.DrawString(FontManager.SmallSimple,
                            string.Format("{0} -- {1} (AISPY: {2})", cpiece.GetName(), cpiece.ExperienceString, cpiece.ScriptListFilename != null ? cpiece.ScriptListFilename : "Standard (By Default)"),
                            pos2, TextColor);
                    }
                    else
                    {
                        // The carrier is read through Piece rather than cpiece, which is the same
                        // object here.
                        var carryList = Piece.Carrier.GetCarryList();
                        if (carryList != null && carryList.Count >= 1)
                        {
                            spriteBatch.DrawString(FontManager.SmallSimple, string.Format("{0} -- {1}  <{2}>", cpiece.GetName(), cpiece.ExperienceString, carryList[0].GetName()),
                                pos2, TextColor);
                        }
                        else
                        {
                            spriteBatch.DrawString(FontManager.SmallSimple, string.Format("{0} -- {1}", cpiece.GetName(), cpiece.ExperienceString),
                                pos2, TextColor);
                        }
                    }
              
                }
            }
            spriteBatch.End();

        }
        /// <summary>
        /// Values at or above InfiniteCost are shown as "---", so a stat set to that cost never
        /// appears as a large number; all other values, including negatives, are printed as plain
        /// integers.
        /// </summary>
        private static string FormatStat(int a)
        {
            if (a >= CohConstants.InfiniteCost)
                return "---";
            return a.ToString();
        }

        /// <summary>
        /// The piece being displayed; null hides the ribbon and stops hover reports. Changing it
        /// makes the next draw rebuild the hit areas.
        /// </summary>
        public ZalteVan.ModelSpace.Pieces.Piece Piece { get; set; }

        /// <summary>
        /// The piece the current TipList was built for; compared by reference, so assigning the
        /// same piece object again does not trigger a rebuild.
        /// </summary>
        private ZalteVan.ModelSpace.Pieces.Piece LastTipPiece;
        /// <summary>
        /// Static, so every UnitTooltip instance reports through the same subject, and observers
        /// receive tips from all of them.
        /// </summary>
        public static readonly Subject UnitTooltipSubject = new Subject();

        /// <summary>
        /// A screen-space hit area paired with the message reported while the mouse is inside it.
        /// </summary>
        private class RectangleTip
        {
            internal Rectangle Rectangle;
            internal readonly string Message;
            /// <summary>
            /// Uses a ready-made rectangle; the draw methods here only use the square constructor
            /// below.
            /// </summary>
            public RectangleTip(Rectangle rectangle, string message)
            {
                Rectangle = rectangle;
                Message = message;
            }
            /// <summary>
            /// Builds a size×size square whose top-left corner is pos, with fractions truncated
            /// toward zero; the draw methods pass the icon's top-left corner and size 60.
            /// </summary>
            public RectangleTip(Vector2 pos, int size, string message)
            {
                Rectangle = new Rectangle((int)pos.X, (int)pos.Y, size, size);
                Message = message;
            }
        }
    }
}
