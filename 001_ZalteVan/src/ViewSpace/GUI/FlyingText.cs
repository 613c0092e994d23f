/*
 * Short-lived text labels drawn over the 3D view, some with dice faces. FlyingTextManager keeps
 * one static list. The Add methods stamp a birth time, push the text down past overlapping ones
 * and store it. Update places texts tied to a piece, blends color and scale by the share of life
 * passed and drops expired texts; Draw renders them in one sprite batch. LoadContent must run
 * before dice are drawn, and a piece-tied text is not drawn until an Update has placed it.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.Fonts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.GUI
{
    /// <summary>
    /// A die face to draw beside a text, with its offset from the text position.
    /// </summary>
    public class DiceValueAndOffset
    {
        public int Value;
        public Vector2 Offset;

        public DiceValueAndOffset(int value, Vector2 offset)
        {
            Value = value;
            Offset = offset;
        }
    }

    public class FlyingText
    {
        public Color Color = Color.White;
        public Color FinalColor;
        public string Message;
        public Piece ForPiece;

        public Color StartColor;
        public SpriteFont Font;
        public Vector2 PosStartOffset;
        public Vector2 Pos;
        public Vector2 Velocity;

        public GameTime Birth;
        public TimeSpan LifeTime;
        public float Rotation;
        public float Scale;
        public float StartScale;
        public float FinalScale;

        public List<DiceValueAndOffset> DiceList;

        /// <summary>
        /// StartColor and FinalColor keep their defaults unless the caller sets them, and Update
        /// blends Color between them.
        /// </summary>
        private FlyingText()
        {
            LifeTime = new TimeSpan(0, 0, 0, 5);
            Font = FontManager.StencilMedium;
            Scale = 1;
            StartScale = 1;
            FinalScale = 1;
        }

        public FlyingText(string message, Vector2 pos)
            : this()
        {
            Message = message;
            Pos = pos;
        }

        /// <summary>
        /// Pos stays zero here; Update sets it from the piece's screen position on its next pass.
        /// </summary>
        public FlyingText(string message, Piece forPiece)
            : this()
        {
            Message = message;
            ForPiece = forPiece;
        }

        public bool IsDead(GameTime now)
        {
            return now.TotalGameTime - Birth.TotalGameTime >= LifeTime;
        }

        /// <summary>
        /// Share of life elapsed: 3.5 s into a 7 s life gives 0.5. A zero or negative LifeTime
        /// returns 1 instead of dividing by zero.
        /// </summary>
        public float PercentLife(GameTime now)
        {
            if (LifeTime.TotalMilliseconds <= 0) return 1;
            return (float)((now.TotalGameTime - Birth.TotalGameTime).TotalMilliseconds / LifeTime.TotalMilliseconds);
        }
    }

    public static class FlyingTextManager
    {
        private static readonly List<FlyingText> _List = new List<FlyingText>();

        /// <summary>
        /// Indexed directly by die value 1 to 6; slot 0 stays empty.
        /// </summary>
        private static readonly Texture2D[] _DiceTextures = new Texture2D[7];

        /// <summary>
        /// Drawn apart from the list, so it is never blended, moved or expired here.
        /// </summary>
        public static FlyingText HoverText;

        public static void LoadContent(ContentManager content)
        {
            _DiceTextures[1] = content.Load<Texture2D>("Textures/Dice1");
            _DiceTextures[2] = content.Load<Texture2D>("Textures/Dice2");
            _DiceTextures[3] = content.Load<Texture2D>("Textures/Dice3");
            _DiceTextures[4] = content.Load<Texture2D>("Textures/Dice4");
            _DiceTextures[5] = content.Load<Texture2D>("Textures/Dice5");
            _DiceTextures[6] = content.Load<Texture2D>("Textures/Dice6");
        }

        public static void Add(GameTime birth, FlyingText text)
        {
            // A new GameTime built from the caller's values, so Birth does not share the caller's
            // object.
            text.Birth = new GameTime(
                birth.TotalRealTime, birth.ElapsedRealTime,
                birth.TotalGameTime, birth.ElapsedGameTime);
            AddToList(text);
        }

        public static void AddFloatFade(GameTime birth, string msg, Color color, Piece piece, Vector2 offset)
        {
            // Rolls of 0 show no dice, since Draw only draws values 1 to 6.
            AddFloatFade(birth, msg, color, piece, offset, 0, 0);
        }

        public static void AddFloatFade(GameTime birth, string msg, Color color, Piece piece, Vector2 offset, int roll1, int roll2)
        {
            // Fades to fully transparent and grows from 1 to 1.25 over 7 s while drifting 200 px
            // up in total; dice sit 100 and 150 px right of the text.
            var text = new FlyingText(msg, piece)
                           {
                               StartColor = color,
                               FinalColor = new Color(color, 0),
                               FinalScale = 1.25f,
                               Velocity = new Vector2(0, -200),
                               PosStartOffset = offset,
                               Birth = new GameTime(
                                   birth.TotalRealTime, birth.ElapsedRealTime,
                                   birth.TotalGameTime, birth.ElapsedGameTime),
                               LifeTime = new TimeSpan(0, 0, 0, 7),
                               DiceList = new List<DiceValueAndOffset>
                                              {
                                                  new DiceValueAndOffset(roll1, new Vector2(100, 0)),
                                                  new DiceValueAndOffset(roll2, new Vector2(150, 0))
                                              }
                           };
            AddToList(text);
        }

        public static void AddBigFloatFade(GameTime birth, string msg, Color color, MapCoord coord, Vector2 offset, GraphicsDevice device, QuakeCamera fpsCam)
        {
            // Projected once, so the text keeps this screen spot even if the camera moves later.
            Vector2 pos = ScreenCoord(coord, device, fpsCam);
            var text = new FlyingText(msg, pos)
                           {
                               StartColor = color,
                               FinalColor = new Color(color, 0),
                               FinalScale = 2.5f,
                               Velocity = new Vector2(0, -100),
                               PosStartOffset = offset,
                               Pos = pos + offset,
                               Birth = new GameTime(
                                   birth.TotalRealTime, birth.ElapsedRealTime,
                                   birth.TotalGameTime, birth.ElapsedGameTime),
                               LifeTime = new TimeSpan(0, 0, 0, 15)
                           };
            AddToList(text);
        }

        public static void AddBigFloatFade(GameTime birth, string msg, Color color, Vector2 pos, GraphicsDevice device, QuakeCamera fpsCam)
        {
            var text = new FlyingText(msg, pos)
                           {
                               StartColor = color,
                               FinalColor = new Color(color, 0),
                               FinalScale = 2.5f,
                               Velocity = new Vector2(0, -100),
                               PosStartOffset = pos,
                               Birth = new GameTime(
                                   birth.TotalRealTime, birth.ElapsedRealTime,
                                   birth.TotalGameTime, birth.ElapsedGameTime),
                               LifeTime = new TimeSpan(0, 0, 0, 15)
                           };
            AddToList(text);
        }

        private static void AddToList(FlyingText text)
        {
            AvoidCollisions(text);
            _List.Add(text);
        }

        /// <summary>
        /// Moves the text down one line height at a time while any placed text lies under 200 px
        /// away horizontally and under a line height vertically, repeating passes until one finds
        /// no overlap. With 20 px lines, a text at Y 110 beside one at Y 100 moves to 130, and the
        /// next pass is clear.
        /// </summary>
        private static void AvoidCollisions(FlyingText text)
        {
            Vector2 placeholder = text.Font.MeasureString("X");
            float messageHeight = placeholder.Y;
            bool collision;
            do
            {
                collision = false;
                foreach (FlyingText other in _List)
                {
                    if (other == text) continue;
                    // A zero Pos marks a text not yet placed, which is ignored.
                    if (other.Pos == Vector2.Zero) continue;
                    if (Math.Abs(other.Pos.X - text.Pos.X) >= 200) continue;
                    if (Math.Abs(other.Pos.Y - text.Pos.Y) >= messageHeight) continue;
                    text.Pos.Y += messageHeight;
                    collision = true;
                }
            } while (collision);
        }

        public static void Update(GameTime time, GraphicsDevice device, QuakeCamera cam)
        {
            // Piece-tied texts are placed once, at the piece's current screen spot plus offset;
            // clearing ForPiece stops later updates from moving them again.
            foreach (FlyingText text in _List)
            {
                if (text.ForPiece != null)
                {
                    text.Pos = text.ForPiece.ScreenCoord(device, cam) + text.PosStartOffset;
                    text.ForPiece = null;
                    AvoidCollisions(text); //repeat after setting the Pos
                }
            }
            foreach (FlyingText text in _List)
            {
                float percentLife = text.PercentLife(time);
                // Linear blend by life share; alpha 255 to 0 at 0.25 gives 191, since the byte
                // cast truncates 191.25.
                text.Color.A = (byte)((1 - percentLife) * text.StartColor.A + percentLife * text.FinalColor.A);
                text.Color.R = (byte)((1 - percentLife) * text.StartColor.R + percentLife * text.FinalColor.R);
                text.Color.G = (byte)((1 - percentLife) * text.StartColor.G + percentLife * text.FinalColor.G);
                text.Color.B = (byte)((1 - percentLife) * text.StartColor.B + percentLife * text.FinalColor.B);
                text.Scale = (1 - percentLife) * text.StartScale + percentLife * text.FinalScale;
            }
            _List.RemoveAll(x => x.IsDead(time));
        }

        /// <summary>
        /// Projects the map coordinate's world position through the camera's view and projection
        /// into viewport pixels and drops depth.
        /// </summary>
        public static Vector2 ScreenCoord(MapCoord coord, GraphicsDevice device, QuakeCamera fpsCam)
        {
            Vector3 screenCoord = device.Viewport.Project(
                Vector3.Zero, // 3D point of origin from object
                fpsCam.ProjectionMatrix, // Camera projection matrix
                fpsCam.ViewMatrix, // Camera view matrix
                Matrix.CreateTranslation((WorldCoord)coord)
                );
            return new Vector2(screenCoord.X, screenCoord.Y);
        }

        public static void Draw(GameTime gameTime, SpriteBatch batch, GraphicsDevice device)
        {
            batch.Begin();
            foreach (FlyingText text in _List)
            {
                // Texts whose piece position Update has not resolved yet are skipped.
                if (text.ForPiece == null)
                {
                    float percentLife = text.PercentLife(gameTime);
                    if (OptionManager.Instance.ShowDice() && text.DiceList != null)
                    {
                        foreach (var diceValueAndOffset in text.DiceList)
                        {
                            if (1 <= diceValueAndOffset.Value && diceValueAndOffset.Value <= 6)
                            {
                                // Dice fade out linearly, reaching zero alpha at the end of life.
                                batch.Draw(_DiceTextures[diceValueAndOffset.Value], text.Pos + diceValueAndOffset.Offset, new Color(Color.White, 1 - percentLife));
                            }
                        }
                    }
                    // Drift is Velocity times life share, so Velocity is the total movement over
                    // the whole life; (0, -200) at half life draws 100 px above Pos.
                    batch.DrawString(
                        text.Font,
                        text.Message,
                        text.Pos + text.Velocity * percentLife,
                        text.Color,
                        text.Rotation,
                        Vector2.Zero,
                        text.Scale,
                        SpriteEffects.None,
                        0);
                }
            }
            if (HoverText != null)
            {
                batch.DrawString(
                    HoverText.Font,
                    HoverText.Message,
                    HoverText.Pos,
                    HoverText.Color,
                    HoverText.Rotation,
                    Vector2.Zero,
                    HoverText.Scale,
                    SpriteEffects.None,
                    0);
            }
            batch.End();
        }
    }
}
