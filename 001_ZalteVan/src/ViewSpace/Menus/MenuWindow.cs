/*
 * Keeps a vertical list of menu entries, animates the menu in and out, turns keyboard, gamepad and
 * mouse input into navigation and selection, and draws itself. Callers call WakeUp to start the
 * slide-in, then call Update each frame to advance the animation, ProcessInput to learn which
 * window should be shown next, and Draw to render. Draw writes each entry's screen position and
 * height and the overall menu height, and the next ProcessInput and Draw read them back, so mouse
 * hit testing and vertical centring use the previous frame's layout. The wrapped bottom message is
 * cached until SetBottomMessage clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.DORVADEX.XNA.Printing;

namespace ZalteVan.ViewSpace.Menus {
  public class MenuWindow {

    /// <summary>
    /// When true, the next ProcessInput call skips the Enter, A and click check once and then
    /// clears the flag. Up and Down navigation still run on that call, and so does the
    /// click-anywhere shortcut, because both are checked before this flag.
    /// </summary>
    public bool IgnoringFirstInput { get; set; }

    /// <summary>
    /// One menu entry. ProcessInput returns ItemLink when the entry is chosen. Draw overwrites
    /// ItemPostition and Height every frame so ProcessInput can hit-test the mouse against them.
    /// </summary>
    public class MenuItem {
      public string ItemText;
      public MenuWindow ItemLink;
      public event MenuEventHandler MenuSelectedHandler;
      public MenuEventArgs EventArgs;

      public MenuItem(string itemText, MenuWindow itemLink) {
        this.ItemText = itemText;
        this.ItemLink = itemLink;
      }

      /// <summary>
      /// Returns the handler's result, or true when no handler is attached. If several handlers are
      /// attached through +=, the value comes from the last one invoked.
      /// </summary>
      protected virtual bool OnMenuSelected(MenuEventArgs e) {
        if (this.MenuSelectedHandler != null) {
          return MenuSelectedHandler(this, e);
        }
        return true;
      }

      /// <summary>
      /// ProcessInput only hands back the chosen item and never invokes its handler, so the caller
      /// fires it here. This overload throws away the handler's result, while the parameterless one
      /// passes the stored EventArgs and returns it.
      /// </summary>
      public void Selected(MenuEventArgs e) {
        OnMenuSelected(e);
      }

      public bool Selected() {
        return OnMenuSelected(EventArgs);
      }

      public Vector2 ItemPostition;
      public float Height;

      public Texture2D ThumbnailTexture;
    };

    /// <summary>
    /// Text to be displayed to indicate that clicking anywhere works on splash screens
    /// </summary>
    public const string TextToClickAnywhereToActivate = "   ";

    public string MenuTitle {
      get { return m_MenuTitle; }
      set { m_MenuTitle = value; }
    }
    public WindowState WindowState;
    /// <summary>
    /// Length of both the Starting and Ending transitions. Update divides elapsed milliseconds by
    /// 800, so frames of 16 ms advance progress by 0.02 each, which takes about 50 frames.
    /// </summary>
    TimeSpan ChangeSpan = TimeSpan.FromMilliseconds(800);
    readonly SpriteFont SpriteFont;
    string m_MenuTitle;
    public string Description;
    public string Description2;
    readonly Texture2D BackgroundImage;
    readonly List<MenuItem> ItemList = new List<MenuItem>();
    /// <summary>
    /// Index of the highlighted row in ItemList. ProcessInput clamps it into 0..Count-1 before
    /// using it, and rows with empty text act as separators.
    /// </summary>
    int SelectedItem = 0;
    double ChangeProgress = 0.0;
    /// <summary>
    /// Written at the end of Draw and read at the start of the next Draw to centre the list. It is
    /// zero on the first frame, so that frame starts at mid-screen.
    /// </summary>
    float MenuHeight;

    string BottomMessage;
    /// <summary>
    /// Character offsets into BottomMessage that Draw produces by wrapping the text. Null means
    /// Draw must wrap the message again.
    /// </summary>
    List<int> BottomMessageBreakPoints;

    public MenuWindow(SpriteFont spriteFont, string menuTitle, Texture2D backgroundImage) : this(spriteFont, menuTitle, backgroundImage, null) {
    }
    public MenuWindow(SpriteFont spriteFont, string menuTitle, Texture2D backgroundImage, string bottomMessage) {
      SpriteFont = spriteFont;
      m_MenuTitle = menuTitle;
      this.BackgroundImage = backgroundImage;
      this.BottomMessage = bottomMessage;
      // New windows start Inactive, and Draw renders nothing until WakeUp moves them to Starting.
      // Nothing in this class sets Ending; it only arrives through the public WindowState field.
      this.WindowState = WindowState.Inactive;
      this.IgnoringFirstInput = false;
    }
    public void SetBottomMessage(string msg) {
      this.BottomMessage = msg;
      // Resetting the offsets makes the next Draw rewrap the new text.
      this.BottomMessageBreakPoints = null;
    }
    public void AddMenuItem(string itemText, MenuWindow itemLink) {
      MenuItem mi = new MenuItem(itemText, itemLink);
      ItemList.Add(mi);
    }
    public void AddMenuItem(string itemText, MenuWindow itemLink, MenuEventHandler handler) {
      MenuItem mi = new MenuItem(itemText, itemLink);
      mi.MenuSelectedHandler += handler;
      ItemList.Add(mi);
    }
    public void AddMenuItem(string itemText, MenuWindow itemLink, MenuEventHandler handler, MenuEventArgs args) {
      MenuItem mi = new MenuItem(itemText, itemLink);
      mi.MenuSelectedHandler += handler;
      mi.EventArgs = args;
      ItemList.Add(mi);
    }
    public void AddMenuItem(string itemText, MenuWindow itemLink, MenuEventHandler handler, MenuEventArgs args, Texture2D thumbnailTexture) {
      MenuItem mi = new MenuItem(itemText, itemLink);
      mi.MenuSelectedHandler += handler;
      mi.EventArgs = args;
      mi.ThumbnailTexture = thumbnailTexture;
      ItemList.Add(mi);
    }
    /// <summary>
    /// Adds the caller's existing instance rather than building a new one. The handler is attached
    /// with +=, so adding the same item twice also subscribes the handler twice.
    /// </summary>
    public void AddMenuItem(ref MenuItem newItem, MenuEventHandler handler, MenuEventArgs args) {
      newItem.MenuSelectedHandler += handler;
      newItem.EventArgs = args;
      ItemList.Add(newItem);
    }
    public void WakeUp() {
      this.WindowState = WindowState.Starting;
    }
    /// <summary>
    /// Elapsed time is taken in milliseconds, and progress only moves while Starting or Ending.
    /// Once it reaches 1, any overshoot is dropped: it resets to 0 and Starting becomes Active or
    /// Ending becomes Inactive.
    /// </summary>
    public void Update(double timePassedSinceLastFrame) {
      if (this.WindowState == WindowState.Starting ||
          this.WindowState == WindowState.Ending) {
        ChangeProgress += timePassedSinceLastFrame / ChangeSpan.TotalMilliseconds;
      }
      if (ChangeProgress >= 1.0) {
        ChangeProgress = 0.0;
        if (this.WindowState == WindowState.Starting) {
          this.WindowState = WindowState.Active;
        } else if (this.WindowState == WindowState.Ending) {
          this.WindowState = WindowState.Inactive;
        }
      }
    }

    /// <summary>
    /// Returns the window to show next: the chosen item's ItemLink, or this when nothing was
    /// chosen. selectedMenuItem is null in the second case.
    /// </summary>
    public MenuWindow ProcessInput(KeyboardState lastKeybState,
                                    KeyboardState currentKeybState,
                                    MouseState lastMouseState,
                                    MouseState currentMouseState,
                                    GamePadState lastGamePadState,
                                    GamePadState currentGamePadState,
                                    out MenuItem selectedMenuItem) {

      if (ItemList.Count <= 0) {
        selectedMenuItem = null;
        return this;
      }

      // Each key or D-pad test fires only on a press edge, meaning up last frame and down now, so
      // holding a key moves one row. Down skips empty-text rows but stops at the last index, so it
      // can still land on an empty last row.
      if ((lastKeybState.IsKeyUp(Keys.Down) && currentKeybState.IsKeyDown(Keys.Down))
          || (lastGamePadState.DPad.Down == ButtonState.Released && currentGamePadState.DPad.Down == ButtonState.Pressed)) {
        SelectedItem++;
        while (SelectedItem < ItemList.Count - 1 && ItemList[SelectedItem].ItemText == "") {
          SelectedItem++;
        }
      }
      if ((lastKeybState.IsKeyUp(Keys.Up) && currentKeybState.IsKeyDown(Keys.Up))
       || (lastGamePadState.DPad.Up == ButtonState.Released && currentGamePadState.DPad.Up == ButtonState.Pressed)) {
        SelectedItem--;
        while (SelectedItem > 0 && ItemList[SelectedItem].ItemText == "") {
          SelectedItem--;
        }
      }
      // Going Down from the last row gives Count, and going Up from row 0 gives -1. These clamps
      // pull both cases back to the nearest end.
      if (SelectedItem < 0) {
        SelectedItem = 0;
      }
      if (SelectedItem >= ItemList.Count) {
        SelectedItem = ItemList.Count - 1;
      }

      bool selectedViaMouse = false;
      // Only Y is compared, so any horizontal position inside a row's band counts. A later
      // matching row overwrites an earlier one, and a hovered row overrides the keyboard choice
      // every frame. Before the first Draw every Height is 0, so nothing can match.
      for (int i = 0; i < ItemList.Count; i++) {
        if (ItemList[i].ItemPostition.Y < currentMouseState.Y && (ItemList[i].ItemPostition.Y + ItemList[i].Height) > currentMouseState.Y) {
          SelectedItem = i;
          selectedViaMouse = true;
        }
      }
      bool mouseclick = selectedViaMouse && currentMouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton != ButtonState.Pressed;

      // On a click-anywhere screen, any fresh left click returns the first item's link. This test
      // comes before IgnoringFirstInput and does not need the mouse to be over a row.
      if (ItemList[0].ItemText == TextToClickAnywhereToActivate
      &&  currentMouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton != ButtonState.Pressed) {
        selectedMenuItem = ItemList[0];
        return ItemList[0].ItemLink;
      }

      if (!IgnoringFirstInput) {
        if (mouseclick || (lastKeybState.IsKeyUp(Keys.Enter) && currentKeybState.IsKeyDown(Keys.Enter))
            || (lastGamePadState.Buttons.A == ButtonState.Released && currentGamePadState.Buttons.A == ButtonState.Pressed)) {
          // Empty-text rows act as separators: choosing one changes nothing and returns this.
          if (ItemList[SelectedItem].ItemText == "") {
            selectedMenuItem = null;
            return this;
          }
          selectedMenuItem = ItemList[SelectedItem];
          return ItemList[SelectedItem].ItemLink;
        }
      } else {
        IgnoringFirstInput = false;
      }

      selectedMenuItem = null;
      return this;
    }
    /// <summary>
    /// Rendering happens in a fixed order: background, title and descriptions, item rows, bottom
    /// message, version text, then the thumbnail. Item positions, heights and MenuHeight are stored
    /// as side effects for the next ProcessInput and Draw.
    /// </summary>
    public void Draw(GraphicsDevice device, SpriteBatch spriteBatch, MenuItem selectedMenuItem) {
      if (this.WindowState == WindowState.Inactive) {
        return;
      }
      // SmoothStep eases the linear progress so the slide starts and ends slowly; for example,
      // 0.25 becomes about 0.16.
      float changeProgress = MathHelper.SmoothStep(0f, 1f, (float)ChangeProgress);
      float verPosition = device.Viewport.Height / 2;
      float verOrigPosition = verPosition;
      float windowWidth = 600;
      float horPosition = device.Viewport.Width / 2 - windowWidth / 2;

      // recalculate vertical start
      verPosition = (device.Viewport.Height - MenuHeight) / 2f;

      float alphaValue;
      float imgDepth;
      Color windowColor;

      // Starting slides the menu down from half a viewport above its place into position, and
      // Ending slides it down by the same amount. With a 1080-pixel viewport and eased progress
      // 0.5, Starting draws it 270 pixels above its resting position.
      int slideOutDelta = device.Viewport.Height / 2;

      switch (this.WindowState) {
        case WindowState.Starting:
          verPosition -= slideOutDelta * (1f - (float)changeProgress);
          alphaValue = changeProgress;
          imgDepth = 0.5f;
          windowColor = new Color(new Vector4(1, 1, 1, alphaValue));
          break;
        case WindowState.Ending:
          verPosition += slideOutDelta * (float)changeProgress;
          alphaValue = 1f - changeProgress;
          imgDepth = 1;
          windowColor = Color.White;
          break;
        default:
          alphaValue = 1;
          imgDepth = 1;
          windowColor = Color.White;
          break;
      }

      // Draw gradient background
      Vector2 scale = new Vector2((float)device.Viewport.Width / (float)this.BackgroundImage.Width,
                                  (float)device.Viewport.Height / (float)this.BackgroundImage.Height);
      // The background is stretched to fill the viewport independently in each axis, and its layer
      // depth changes with the state.
      spriteBatch.Draw(BackgroundImage, default(Vector2), null, windowColor, 0, Vector2.Zero, scale, SpriteEffects.None, imgDepth);

      // Menu text
      Color borderColor = new Color(Color.Black, 0.75f * alphaValue);

      // The title is drawn four times: a larger faint shadow, the main light text, and two black
      // copies one pixel above and below it at a deeper layer to form an outline. PrintTitle
      // places each copy 140 pixels above the given Y.
      PrintTitle(device, verPosition - 25, alphaValue, new Color(new Vector4(.1f, .1f, .1f, .2f)), spriteBatch, 1.75f, .10f);

      PrintTitle(device, verPosition, alphaValue, new Color(new Vector4(.9f, .9f, .9f, alphaValue)), spriteBatch, 1.5f, .0f);
      PrintTitle(device, verPosition - 1, alphaValue, borderColor, spriteBatch, 1.5f, 0.05f);
      PrintTitle(device, verPosition + 1, alphaValue, borderColor, spriteBatch, 1.5f, 0.05f);

      horPosition = device.Viewport.Width / 2 - SpriteFont.MeasureString(m_MenuTitle).X / 2f;

      // Both description lines are centred with the report font, 65 and 45 pixels above the menu
      // start.
      if (this.Description != null) {
        horPosition = device.Viewport.Width / 2 - ZalteVan.DORVADEX.Fonts.FontManager.ReportFont.MeasureString(this.Description).X / 2f;
        spriteBatch.DrawString(ZalteVan.DORVADEX.Fonts.FontManager.ReportFont, this.Description, new Vector2(horPosition, verPosition - 65), Color.White);
      }
      if (this.Description2 != null) {
        horPosition = device.Viewport.Width / 2 - ZalteVan.DORVADEX.Fonts.FontManager.ReportFont.MeasureString(this.Description2).X / 2f;
        spriteBatch.DrawString(ZalteVan.DORVADEX.Fonts.FontManager.ReportFont, this.Description2, new Vector2(horPosition, verPosition - 45), Color.White);
      }


      float menuTextVerPosition = verPosition;
      Texture2D thumbnailTexture = null;
      Vector2 thumbnailStartup = Vector2.Zero;

      // Labels scale with viewport height against 1080 pixels, so a 720-pixel viewport gives
      // 0.667.
      float labelTextScale = device.Viewport.Height / 1080f;
      // Draw every entry in our list
      for (int i = 0; i < ItemList.Count; i++) {
        String itemText = ItemList[i].ItemText;
        Color itemColor = Color.White;

        float entryScale = labelTextScale;
        // Reference equality against the caller's selectedMenuItem enlarges that entry by 1.2×.
        // This is separate from the SelectedItem highlight colour.
        if (object.ReferenceEquals(ItemList[i], selectedMenuItem)) {
          entryScale *= 1.2f;
        }
        horPosition = device.Viewport.Width / 2 - SpriteFont.MeasureString(itemText).X * entryScale / 2f;
        Vector2 itemPosition = new Vector2(horPosition, verPosition);

        // The highlighted row's green and blue channels follow a sine of the current millisecond,
        // which completes one pulse per second. This row also supplies the thumbnail and the Y
        // used to place it.
        if (i == SelectedItem) {
          int ms = DateTime.UtcNow.Millisecond;
          float th = (float)(ms * Math.PI * 2.0 / 1000.0);
          byte df = (byte)(Math.Sin(th) * 30.0);

          itemColor = new Color(254, (byte)(141 + df), (byte)(31 + df), (byte)(255f * alphaValue));

          thumbnailTexture = ItemList[i].ThumbnailTexture;

          Vector2 sizeOfItem = SpriteFont.MeasureString(itemText);
          thumbnailStartup.Y = verPosition;

        } else {
          itemColor = new Color(196, 0, 0, (byte)(255 * alphaValue));
        }
        Vector2 itemSize = SpriteFont.MeasureString(itemText);
        // Across all rows, this keeps the rightmost label edge plus 7 pixels, so the thumbnail
        // sits to the right of the widest label.
        float thumbStartup = itemSize.X * entryScale / 2f + device.Viewport.Width / 2 + 7;
        if (thumbStartup > thumbnailStartup.X) { thumbnailStartup.X = thumbStartup; }
        // Two black copies offset one pixel diagonally at depth 0.1 give each label an outline.
        spriteBatch.DrawString(SpriteFont, itemText, itemPosition, itemColor, 0, Vector2.Zero, entryScale, SpriteEffects.None, 0);
        spriteBatch.DrawString(SpriteFont, itemText, itemPosition + new Vector2(1, 1), borderColor, 0, Vector2.Zero, entryScale, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(SpriteFont, itemText, itemPosition + new Vector2(-1, -1), borderColor, 0, Vector2.Zero, entryScale, SpriteEffects.None, 0.1f);
        ItemList[i].ItemPostition = itemPosition;
        // ProcessInput uses this stored position and height for mouse hit testing. Rows are 35
        // pixels tall with a 42-pixel step at scale 1.
        ItemList[i].Height = 35 * entryScale;
        verPosition += 42 * entryScale;
      }
      float menuItemsEnd = verPosition;

      if (!string.IsNullOrEmpty(BottomMessage)) {

        SpriteFont fontToReport = ZalteVan.DORVADEX.Fonts.FontManager.ReportFont;

        // The message is wrapped once to half the viewport width and the result is cached.
        if (BottomMessageBreakPoints == null) {
          IFontMeasurer resFontMeasurer = new FontMeasurer(fontToReport);
          BottomMessageBreakPoints = new List<int>();
          resFontMeasurer.BreakLine(BottomMessage, (int)(device.Viewport.Width * .5f), BottomMessageBreakPoints);
        }

        // The block is placed so that its lines plus two extra line heights fit above the bottom
        // edge. Each consecutive pair of offsets bounds one line, so n offsets give n-1 lines.
        verPosition = device.Viewport.Height - fontToReport.MeasureString("X").Y * (BottomMessageBreakPoints.Count + 2);
        for (int i = 0; i < BottomMessageBreakPoints.Count - 1; i++) {
          string line = this.BottomMessage.Substring(BottomMessageBreakPoints[i], BottomMessageBreakPoints[i + 1] - BottomMessageBreakPoints[i]);
          Vector2 lineSize = fontToReport.MeasureString(line);
          spriteBatch.DrawString(fontToReport, line, new Vector2((device.Viewport.Width - lineSize.X) / 2, verPosition), Color.AntiqueWhite);
          verPosition += lineSize.Y;
        }

      }


      // The assembly version plus suffixes for the enabled modes is drawn 25 pixels above the
      // bottom-left corner.
      Assembly assembly = Assembly.GetExecutingAssembly();
      System.Reflection.AssemblyName AssemblyName = assembly.GetName();
      Version ver = AssemblyName.Version;
      string version = Properties.Resources.MenuWindow_Draw_Version + " " + ver;
      if (Application.GodMode.ConsoleAvailable) {
        version += " console";
      }
      if (Application.GodMode.MedRes3DModels) {
        version += " medres";
      }
      if (Application.GodMode.LowRes3DModels) {
        version += " lowres";
      }
      if (Application.GodMode.Editor) {
        version += " editor";
      }

      spriteBatch.DrawString(ZalteVan.DORVADEX.Fonts.FontManager.ReportFont, version, new Vector2(5, device.Viewport.Height - 25), Color.White);
      // The thumbnail is drawn only while Active. It fits the area right of the labels and below
      // mid-screen, keeping its proportions. For example, a 400×540 area and an 800×600 texture
      // give scales 0.5 and 0.9, so the thumbnail is drawn at 400×300. It is centred on the
      // highlighted row but never drawn above mid-screen.
      if (thumbnailTexture != null) {
        if (this.WindowState == WindowState.Active) {


          float thumbnailWidth = device.Viewport.Width - thumbnailStartup.X;
          float thumbnailHeight = device.Viewport.Height - verOrigPosition;

          float widthScale = thumbnailWidth / thumbnailTexture.Width;
          float heightScale = thumbnailHeight / thumbnailTexture.Height;
          float thumbnailScale = Math.Min(widthScale, heightScale);
          float shownThumbnailWidth = thumbnailTexture.Width * thumbnailScale;
          float shownThumbnailHeight = thumbnailTexture.Height * thumbnailScale;


          spriteBatch.Draw(thumbnailTexture, new Rectangle((int)thumbnailStartup.X, (int)Math.Max(verOrigPosition, thumbnailStartup.Y - shownThumbnailHeight / 2), (int)shownThumbnailWidth, (int)shownThumbnailHeight), Color.White);
        }
      }

      // This measured height is what the next Draw uses to centre the list vertically.
      MenuHeight = menuItemsEnd - menuTextVerPosition;
    }

    void PrintTitle(GraphicsDevice device, float verPosition, float alphaValue, Color titleColor, SpriteBatch spriteBatch,
                    float titleScale, float depth) {
      // The title is centred at its scaled width.
      float horPosition = device.Viewport.Width / 2 - (SpriteFont.MeasureString(m_MenuTitle).X * titleScale) / 2f;
      spriteBatch.DrawString(SpriteFont, m_MenuTitle, new Vector2(horPosition, verPosition - 140), titleColor, 0, Vector2.Zero, titleScale, SpriteEffects.None, depth);
    }

    /// <summary>
    /// SelectedItem keeps its value here. ProcessInput returns early while the list is empty and
    /// clamps the index back into range once items exist again.
    /// </summary>
    public void Clear() {
      ItemList.Clear();
    }
  }
}
