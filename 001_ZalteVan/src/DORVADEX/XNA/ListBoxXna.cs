/*
 * A modal, scrollable list box drawn with XNA. The constructor wraps the input lines to the box
 * width, creates a scrollbar and four buttons, and wires each control's handler to move CurrentRow
 * or to close the box. Draw renders one page of rows starting at CurrentRow. Update passes input
 * to the buttons and scrollbar and, when WantFinalChoice is set, turns a left click into
 * SelectedRow. The caller polls IsClosed and then reads GetResult, which holds the chosen row's
 * text after OK, or null after the close button.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZalteVan.Application;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA.Printing;
using ZalteVan.ViewSpace.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace ZalteVan.DORVADEX.XNA
{
    [Localizable(false)]
    public class ListBoxXna : IModalGizmo
    {
        /// <summary>
        /// Header and footer heights are subtracted when computing PageSizeInRows and are also used
        /// to place the buttons.
        /// </summary>
        private const int HeaderHeight = 25;
        private const int FooterHeight = 25;
        /// <summary>
        /// Sets the x offset of the first text column, and also the left edge of the area where
        /// clicks count as row selections.
        /// </summary>
        private const int LeftMargin = 75;
        /// <summary>
        /// Sets the horizontal spacing between tab-separated columns. The constructor sets it to
        /// 300.
        /// </summary>
        public float ColumnWidth { get; set; }
        /// <summary>
        /// When true, the last tab-separated field of each row is aligned to the right edge, 55 px
        /// inside LowerRight.X.
        /// </summary>
        public bool LastColumnRightJustified { get; set; }
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Set by the close and OK buttons. Once true, Draw and Update return immediately.
        /// </summary>
        private bool Closed;
        private readonly ZalteVan.Application.ZalteVan Game;
        private readonly List<String> List;
        private Vector2 UpperLeft, LowerRight;
        private readonly SpriteFont Font;
        private readonly int RowHeight;
        /// <summary>
        /// Holds the index of the first row shown on the page. The scrollbar, the page buttons and
        /// the click-to-row mapping all read or write it.
        /// </summary>
        private int CurrentRow;
        private readonly int PageSizeInRows;
        private readonly Button4Manager ButtonManager;
        private readonly ScrollBarXna ScrollBar;
        /// <summary>
        /// Starts at 0, so pressing OK without clicking a row returns the first row when the list
        /// is not empty.
        /// </summary>
        private int SelectedRow;
        /// <summary>
        /// Stays null unless OK is pressed while SelectedRow is a valid index.
        /// </summary>
        private string FinalChoice;
        /// <summary>
        /// When false, rows are never highlighted and clicks never change SelectedRow.
        /// </summary>
        private readonly bool WantFinalChoice;

        public ListBoxXna(List<string> list, Vector2 upperLeft, Vector2 lowerRight, ZalteVan.Application.ZalteVan game) : this(list, upperLeft, lowerRight, game, false)
        {
        }

        public ListBoxXna(List<string> list, Vector2 upperLeft, Vector2 lowerRight, ZalteVan.Application.ZalteVan game, bool wantFinalChoice) : this(list, upperLeft, lowerRight, game, wantFinalChoice, null)
        {
        }

        public ListBoxXna(List<string> list, Vector2 upperLeft, Vector2 lowerRight, ZalteVan.Application.ZalteVan game, bool wantFinalChoice, SpriteFont font )
        {
            Game = game;
            WantFinalChoice = wantFinalChoice;
            ColumnWidth = 300;
            UpperLeft = upperLeft;
            LowerRight = lowerRight;

            // resize to account for the shadow
            SimpleMsgBoxDrawer.Instance.Resize(ref UpperLeft, ref LowerRight);

            // A null font falls back to the report font.
            Font = font ?? FontManager.ReportFont;

            // If any line contains a tab, the whole list is used unwrapped, so that columns stay
            // intact.
            if (list.Exists(x=>x.Contains("\t")))
            {
                List = list;  // tab-separated columns are not wrapped by FontMeasurer
            }
            else
            {
                IFontMeasurer fm = new FontMeasurer(Font);
                // For example, a box 800 px wide after the resize gives a wrap width of 650 px.
                int widthInPixels = (int)(LowerRight.X - UpperLeft.X) - 150; // account for margins and scrollbar
                List = fm.CreateWrappedList(list, widthInPixels, "");
            }

            ScrollBar = new ScrollBarXna(
                (int) LowerRight.X - 40,  // x
                (int) UpperLeft.Y + 33,   // top y
                (int) LowerRight.Y - 64 + 49,  // height
                game);

            ScrollBar.ScrollBarPosChangingHandler += ScrollBar_ScrollBarPosChangingHandler;
            // Moves up one row, clamps to the list, and syncs the thumb as the fraction CurrentRow
            // / Count.
            ScrollBar.ScrollBarOneUppingHandler += () =>
                {
                    CurrentRow--;
                    CurrentRow = (int) MathHelper.Clamp(CurrentRow, 0, List.Count-1);
                    ScrollBar.SetPos(((float)CurrentRow) / List.Count);
                };
            ScrollBar.ScrollBarOneDowningHandler += () =>
            {
                CurrentRow++;
                CurrentRow = (int)MathHelper.Clamp(CurrentRow, 0, List.Count - 1);
                ScrollBar.SetPos(((float)CurrentRow) / List.Count);
            };

            // Row height is the measured height of "X" plus 2 px of spacing.
            RowHeight = (int) (Font.MeasureString("X").Y) + 2;
            CurrentRow = 0;
            // Worked example: a box height of 400 with RowHeight 20 gives (400-25-25-20)/20 =
            // 16.5. Truncating gives 16, and subtracting 1 gives 15 rows per page.
            PageSizeInRows = (int) (((LowerRight-UpperLeft).Y-HeaderHeight-FooterHeight-RowHeight)/RowHeight) - 1;

            // The button manager needs the ContentManager and GraphicsDevice registered in the
            // game's services.
            var content = Game.Services.GetService(typeof (ContentManager)) as ContentManager;
            var device = Game.Services.GetService(typeof (GraphicsDevice)) as GraphicsDevice;
            ButtonManager = new Button4Manager(content, device);

            var button = ButtonManager.AddButton("Buttons\\PlayerInput\\ListBoxUp", new Vector2((LowerRight - UpperLeft).X/2-50, UpperLeft.Y - (FooterHeight) - 24), 1);
            // Page up: moves back PageSizeInRows rows and clamps at 0. For example, row 10 minus
            // 15 gives -5, which becomes 0.
            button.ButtonPressingTokensHandler +=
                a=>
                    {
                        CurrentRow -= PageSizeInRows;
                        CurrentRow = (int)MathHelper.Clamp(CurrentRow, 0, List.Count);
                        ScrollBar.SetPos(((float)CurrentRow) / List.Count);
                    };
            button = ButtonManager.AddButton("Buttons\\PlayerInput\\ListBoxDown", new Vector2((LowerRight - UpperLeft).X/2-50, LowerRight.Y - FooterHeight + 15 + 15), 1);
            // Page down: moves forward a page and clamps to the last index. For example, with 30
            // rows, 20 + 15 = 35 becomes 29, so the last page can show a single row.
            button.ButtonPressingTokensHandler +=
                a =>
                    {
                        CurrentRow += PageSizeInRows;
                        CurrentRow = (int)MathHelper.Clamp(CurrentRow, 0, List.Count - 1);
                        ScrollBar.SetPos(((float)CurrentRow) / List.Count);
                    };

            button = ButtonManager.AddButton("Buttons\\PlayerInput\\BoxClose", new Vector2(LowerRight.X-40, UpperLeft.Y + 7), 1);
            // Closes the box with a null result.
            button.ButtonPressingTokensHandler +=
                a =>
                    {
                        Closed = true;
                        FinalChoice = null;
                    };

            button = ButtonManager.AddButton("Buttons\\MenuButton", new Vector2(LowerRight.X - 265, LowerRight.Y - FooterHeight - 32), 1);
            button.ButtonText = "OK";
            // Records the selected row's text if it is in range, then closes either way.
            button.ButtonPressingTokensHandler +=
                a =>
                    {
                        if (List.Count > 0 && SelectedRow >= 0 && SelectedRow < List.Count)
                        {
                            FinalChoice = List[SelectedRow];
                        }
                        Closed = true;
                    };
            
            // The default is white. Callers can change it after construction through the property.
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// Converts the thumb fraction into a row. For example, 30 rows at 0.5 gives row 15.
        /// </summary>
        private void ScrollBar_ScrollBarPosChangingHandler(float percent)
        {
            CurrentRow = (int) (List.Count*percent);
        }

        public bool IsClosed()
        {
            return Closed;
        }

        public string GetResult()
        {
            return FinalChoice;
        }

        /// <summary>
        /// Ends its own sprite batch before the buttons and scrollbar draw, so those controls
        /// appear over the list.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, GraphicsDevice device, GameTime gameTime)
        {
            if (Closed)
            {
                return;
            }
            spriteBatch.Begin();

            SimpleMsgBoxDrawer.Instance.Draw(spriteBatch,BackgroundColor, UpperLeft, LowerRight);

            var where = new Vector2(UpperLeft.X + LeftMargin, GetStartY());
            // Draws at most PageSizeInRows rows, stopping early at the end of the list.
            for (int i = CurrentRow; i < List.Count && i < CurrentRow + PageSizeInRows; i++)
            {
                // Each tab-separated field is a column. j counts only left-aligned columns. For
                // example, with "A\tB\tC" and LastColumnRightJustified set, A is drawn at the
                // margin, B one ColumnWidth to the right, and C is aligned to the right edge.
                var strings = List[i].Split('\t');
                int j = 0;
                var set = strings.Length;
                for (int k = 0; k < set; k++)
                {
                    var s = strings[k];
                    var size = (int)Font.MeasureString(s).X;
                    if (LastColumnRightJustified && k == set - 1)
                    {
                        // The selected row turns yellow only when WantFinalChoice is set.
                        // Otherwise, the right-aligned field is gray and the other fields are
                        // light gray.
                        spriteBatch.DrawStringFormatted(Font, s, new Vector2(LowerRight.X - size - 55, where.Y), WantFinalChoice && i == SelectedRow ? Color.Yellow : Color.Gray);
                    }
                    else
                    {
                        spriteBatch.DrawStringFormatted(Font, s, where + new Vector2(ColumnWidth*j++, 0), WantFinalChoice && i == SelectedRow ? Color.Yellow : Color.LightGray);
                    }
                }
                where.Y += RowHeight;
            }
            spriteBatch.End();
            ButtonManager.Draw(gameTime, spriteBatch, device);
            ScrollBar.Draw(spriteBatch, device, gameTime);
        }

        /// <summary>
        /// The first row sits one RowHeight below the header. Draw and the click mapping share this
        /// value, so clicks line up with the drawn rows.
        /// </summary>
        private float GetStartY()
        {
            return UpperLeft.Y + HeaderHeight + RowHeight;
        }

        public void Update(GameTime gameTime, XnaInput input)
        {
            if (Closed)
            {
                return;
            }
            ButtonManager.Update(gameTime, input);
            ScrollBar.Update(gameTime, input);

            if (WantFinalChoice)
            {
                // A click counts only between the left margin and 300 px from the right edge.
                if (input.MouseState.LeftButton == ButtonState.Pressed && input.MouseState.X > UpperLeft.X + LeftMargin && input.MouseState.X < LowerRight.X - 300)
                {
                    // Maps the mouse Y position to a row. For example, a click 45 px below the
                    // start with RowHeight 20 gives CurrentRow + 2.
                    var i = CurrentRow + (int)((input.MouseState.Y - GetStartY()) / RowHeight);
                    // Only rows on the visible page can be selected.
                    if (i >= 0 && i < List.Count && i >= CurrentRow && i < CurrentRow + PageSizeInRows)
                    {
                        SelectedRow = i;
                    }
                }
            }
        }
    }
}
