/*
 * Runs the in-game map and scenario editor as one state of the game-scene state machine. SwitchTo
 * looks up one tile object per tile type, picks the clear tile as the default brush and then calls
 * Refresh. Refresh rebuilds the whole menu tree and every keyboard binding from scratch. Button
 * handlers record a single placement choice: a tile, piece, billboard set, scenery model or sculpt
 * mode. Each frame, Update reads the mouse and acts on that choice, and Draw overlays the scenario
 * name, map name and pointer coordinates.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.Application;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ViewCommands;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Scenery;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.GameStates.InputHelpers;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.Editor;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace ZalteVan.Controllers.GameStates
{
  public class GameSceneEditState : GameSceneState
  {
    /// <summary>
    /// One instance is shared by three things: the AI Script Editor button, the E key and the
    /// twelve function-key bindings built at the end of Refresh. Because they share it, an
    /// assignment made in the editor is the one the function keys apply. SwitchTo calls Open on it
    /// once, after the first Refresh.
    /// </summary>
    readonly AIScriptFilenamesAssignedToFunctionKeysManager AIScriptFilenamesAssignedToFunctionKeysManager = new AIScriptFilenamesAssignedToFunctionKeysManager();
    /// <summary>
    /// Holds the shrub placement settings between uses of the Shrub Creator dialog. Each use starts
    /// from the current list, and the list is replaced only when the dialog returns a non-null
    /// output list.
    /// </summary>
    List<NoiseObjectList_Command.PlacerAndLevel> ShrubPlacerList = new List<NoiseObjectList_Command.PlacerAndLevel>();

    /// <summary>
    /// Only passes its arguments to the base state; the tile fields stay null until SwitchTo fills
    /// them.
    /// </summary>
    public GameSceneEditState(GameScene.GameScene gameScene, ModelSpace.ContextSpace.Context context, GameSceneStateMachine machine, int nextState)
      : base(gameScene, context, machine, nextState)
    {
    }

    /// <summary>
    /// Moves the caller's vector down by one 64-pixel button row. The vector is passed by ref, so
    /// the caller's own copy is what changes.
    /// </summary>
    protected void NextButton(ref Vector2 pos)
    {
      pos += new Vector2(0, 64);
    }

    /// <summary>
    /// Resets every placement choice and leaves sculpt mode. Update tests each choice on its own,
    /// so if several were set, one click would act on all of them. Every menu handler calls this
    /// first and then sets exactly one choice.
    /// </summary>
    protected void ClearPlacing()
    {
      TileToPlace = null;
      PieceToPlace = null;
      BillboardManagerToPlace = null;
      SceneryToPlace = null;
      SculptMode = false;
    }

    /// <summary>
    /// Clears and rebuilds every button and key binding, so it can be called again safely without
    /// duplicating them. The billboard buttons and the P key both do this. If no GraphicsDevice
    /// service is registered, the whole menu is skipped, but the key bindings, the see-all line of
    /// sight and the fog texture are still rebuilt.
    /// </summary>
    public override void Refresh()
    {
      // The as casts give null when a service is missing. Only device is checked; gdm and cm are
      // passed on unchecked to FullscreenToggler and CreateAllRibbons_Command.
      var device = this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
      var cm = this.GameScene.ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
      var gdm = this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDeviceManager)) as GraphicsDeviceManager;
      // The editor shows every piece regardless of play visibility, so this runs before anything
      // is drawn or placed.
      MakeAllPiecesHumanVisible();

      if (device != null)
      {
        // Inset the buttons screen
        // We will use this rect to inset all menus which we wish to fit entirely within the viewport
        Rectangle buttonRect = new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height - 100);
        // Removes the buttons from the previous Refresh so the menu is rebuilt from an empty list.
        this.GameScene.Button4Manager.Clear();
        // Make Temporary Button 
        Button4 b0 = this.GameScene.Button4Manager.MakeButton("Buttons\\MenuButton", new Vector2(0, 0), 0.85f);
        // Configure Button Positioner
        ButtonPos nextButton = new ButtonPos(b0, 0.85f, new Vector2(5, 64)
          , ButtonPos.LayoutType.Vertical, buttonRect);
        // Add anchor button
        Button4 anchorButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.ButtonText = Resources.GameSceneEditState_Refresh_Editor;
        Button4 tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Clear_Everything;
        // A Invoker ?? (Invoker = new ...) pattern is used for every skTemp variable. Since each
        // is null just before, the pattern builds a fresh Invoker each time, exactly as passing it
        // directly would.
        Invoker skTemp1 = null;
        tempButton.Command.AddExecutor( skTemp1 ?? (skTemp1 = new Invoker( () =>
          {
            this.GameScene.Clear();
          })));
        // Step follows each ordinary entry but no divider addition, so the layout cursor only
        // advances after ordinary buttons.
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        // A global editor flag decides whether the detail-map-for-all-maps entry and its divider
        // appear.
        if (GodMode.ApplyToAllMapsInEditor)
        {
          tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
          anchorButton.AddVerticalChild(tempButton);
          tempButton.ButtonText = Resources.GameSceneEditState_Refresh___Detail_Map_for_All_Maps__;
          // Unlike the lambda entries, this one replaces the button's command outright, so the
          // command object is shared with nothing else.
          tempButton.Command = new OpenAllCustomMaps_Command(GameScene, GameScene.MapController);
          nextButton.Step();
          tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
          anchorButton.AddVerticalChild(tempButton);
        }
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Build_LOS_Table;
        tempButton.Command = new BuildLOSTable_Command();
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Parse_Input_Map;
        Invoker skTemp2 = null;
        // Clears the scene first so the parsed map is written into an empty hex map and terrain.
        // The parse itself runs on a separate thread.
        tempButton.Command.AddExecutor( skTemp2 ?? (skTemp2 = new Invoker( () =>
          {
            this.GameScene.Clear();
            MapParser mp = new MapParser( this.GameScene.HexMap, this.GameScene.Terrain, null, device );
            System.Threading.Thread t = new System.Threading.Thread(mp.Parse);
            // The parser thread is handed to the long-task state, together with the parser's
            // report subject, so that state can follow its progress. The state is pushed before
            // t.Start, so it is already active when parsing begins.
            Context.Machine.LongTaskState = new LongTaskState(Resources.GameSceneEditState_Refresh_Parsing_Input_Map, true, Context.GameScene, Context, Context.Machine, t, new List<Controllers.Reports.Subject> { MapParser.ParserSubject }, 0);
            Context.Machine.PushStateCommand((int)GameSceneStateMachine.States.LongTask).Execute();
            t.Start();
          })));
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Small_Size_Map;
        Invoker skTemp3 = null;
        // Each size preset sets the bottom-left limit, then the upper-right limit, and only then
        // rebuilds the terrain texture, so the texture is built once both new limits are in place.
        tempButton.Command.AddExecutor( skTemp3 ?? (skTemp3 = new Invoker( () => 
          {
            // Bottom Left
            Context.HexMap.Save.SetMapLimitBottomLeft(new MapCoord(50, 12), Context.HexMap);
            // Upper Right
            Context.HexMap.Save.SetMapLimitUpperRight(new MapCoord(28, 9), Context.HexMap);
            Context.HexMap.BuildTerrainTextureWithTiles();
          })));
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Med__Size_Map;
        Invoker skTemp4 = null;
        tempButton.Command.AddExecutor( skTemp4 ?? (skTemp4 = new Invoker( () => 
          {
            // Bottom Left
            Context.HexMap.Save.SetMapLimitBottomLeft(new MapCoord(57, 19), Context.HexMap);
            // Upper Right
            Context.HexMap.Save.SetMapLimitUpperRight(new MapCoord(23, 4), Context.HexMap);
            Context.HexMap.BuildTerrainTextureWithTiles();
          })));
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Wide_Size_Map;
        Invoker skTemp5 = null;
        // The wide preset follows the same three steps with its own pair of corner coordinates.
        tempButton.Command.AddExecutor( skTemp5 ?? (skTemp5 = new Invoker( () => 
          {
            Context.HexMap.Save.SetMapLimitBottomLeft(new MapCoord(60, 4), Context.HexMap);
            Context.HexMap.Save.SetMapLimitUpperRight(new MapCoord(20, 19), Context.HexMap);
            Context.HexMap.BuildTerrainTextureWithTiles();
          })));
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Large_Size_Map;
        Invoker skTemp6 = null;
        tempButton.Command.AddExecutor( skTemp6 ?? (skTemp6 = new Invoker( () => 
          {
            // Bottom Left
            Context.HexMap.Save.SetMapLimitBottomLeft(new MapCoord(61, 14), Context.HexMap);
            // Upper Right
            Context.HexMap.Save.SetMapLimitUpperRight(new MapCoord(17, 7), Context.HexMap);
            Context.HexMap.BuildTerrainTextureWithTiles();
          })));
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Huge_Size_Map;
        Invoker skTemp7 = null;
        // The huge preset uses corner coordinates (77,21) and (2,1), the widest pair among the
        // five presets.
        tempButton.Command.AddExecutor( skTemp7 ?? (skTemp7 = new Invoker( () => 
          {
            Context.HexMap.Save.SetMapLimitBottomLeft(new MapCoord(77, 21), Context.HexMap);
            Context.HexMap.Save.SetMapLimitUpperRight(new MapCoord(2, 1), Context.HexMap);
            Context.HexMap.BuildTerrainTextureWithTiles();
          })));
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Redraw_Terrain_Symbols;
        // Built once per Refresh around the current hex map; after a map is opened, it reaches the
        // new map only if Refresh runs again.
        tempButton.Command = new RedrawTerrainSymbols_Command(Context.HexMap);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Rebuild_Detail_Map;
        // The command is replaced with a NoCommand before the executor is added, so clicking runs
        // only this lambda.
        tempButton.Command = new NoCommand();
        tempButton.Command.AddExecutor(delegate
          {
              // Rebuilds the detail map for the map's FullName, passing true as the second
              // argument.
              Context.GameScene.Terrain.CreateDetailMap(this.GameScene.HexMap.FullName, true);
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Rebuild_Height;
        tempButton.Command = new NoCommand();
        tempButton.Command.AddExecutor(delegate
        {
          // Goes through the MapHeightManager singleton, passing the current terrain and scene.
          MapHeightManager.Instance.BuildTerrainAll(this.GameScene.Terrain, this.GameScene);
        });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Create_Auto_Scenery;
        // No NoCommand is set here, so the executor is added to whatever command AddButton gave
        // the button.
        tempButton.Command.AddExecutor(delegate
          {
            this.GameScene.MapSceneryController.PlaceAllTiles();
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Create_Shrubbery;
        Invoker skTemp8 = null;
        tempButton.Command.AddExecutor( skTemp8 ?? (skTemp8 = new Invoker( () => 
          {
            // Clearing before adding means a second press replaces the shrubs instead of adding
            // another layer on top.
            Controllers.EditorForms.ShrubMaker.ClearAllShrubs(GameScene.GameWorld.BillboardManagerManager);
            Controllers.EditorForms.ShrubMaker.AddAllShrubs(GameScene, GameScene.GameWorld.BillboardManagerManager);
          })));
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Create_Wall_Road_Ribbons;
        // Uses the graphics device manager and content manager fetched at the top of Refresh;
        // either may be null if its service is missing.
        tempButton.Command = new CreateAllRibbons_Command(gdm, cm, this.GameScene.HexMap, this.GameScene.Terrain, this.GameScene.GameWorld.RibbonManager);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_AI_Script_Editor;
        // Shares the same function-key manager as the E key binding and the F-key loop below.
        tempButton.Command = new OpenAiEditor_Command(AIScriptFilenamesAssignedToFunctionKeysManager);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Save_Map;
        tempButton.Command = new SaveMap_Command(this.GameScene);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Open_Map;
        tempButton.Command = new OpenMap_Command(this.GameScene);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Save_Scenario;
        tempButton.Command = new SaveScenario_Command(this.GameScene);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Open_Scenario;
        tempButton.Command = new OpenScenario_Command(this.GameScene, true);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Save_Map_and_Scenario;
        tempButton.Command = new SaveScenarioAndMap_Command(this.GameScene);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Exit_to_Main_Menu;
        tempButton.Command = new NoCommand();
        tempButton.Command.AddExecutor(delegate
        {
            // Ends the edit session and returns to the main menu through the base state's helper.
            EndGameAndReturnToMainMenu();
        });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        anchorButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Exit_Application;
        tempButton.Command = new NoCommand();
        tempButton.Command.AddExecutor(delegate
          {
            // Calls Exit on the game object, which quits the application straight from the editor
            // menu.
            Context.GameScene.ZalteVan.Exit();
          });

        // The final Step moves past the last Editor entry; GroupStep then opens a new group for
        // the Appearance menu.
        nextButton.Step();
        nextButton.GroupStep();

        // Appearance menu
        Button4 appearanceButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        appearanceButton.ButtonText = Resources.GameSceneEditState_Refresh_Appearance;
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        appearanceButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Shrub_Creator_Dialog;
        tempButton.Command.AddExecutor(delegate
          {
            // The dialog gets the current shrub list as its starting point, and Execute runs it to
            // completion before its output is read.
            ShrubCreator_Command shrubCreator = new ShrubCreator_Command(Context, ShrubPlacerList);
            shrubCreator.Execute();
            // A null output leaves the stored list and the placed shrubs untouched. Otherwise the
            // list is replaced, every shrub is cleared, and only the new list's shrubs are added.
            if (shrubCreator.OutputShrubPlacerList == null) return;
            ShrubPlacerList = shrubCreator.OutputShrubPlacerList;
            Controllers.EditorForms.ShrubMaker.ClearAllShrubs(GameScene.GameWorld.BillboardManagerManager);
            Controllers.EditorForms.ShrubMaker.AddShrubs(GameScene, ShrubPlacerList);
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        appearanceButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Adjust_Height_by_Noise;
        // Both noise commands take the whole scene. This one adjusts the existing terrain height;
        // the next entry creates height from noise.
        tempButton.Command = new AdjustTerrainHeightByNoise_Command(this.GameScene);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        appearanceButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Create_Height_by_Noise;
        tempButton.Command = new CreateTerrainHeightByNoise_Command(this.GameScene);
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButtonDivider", nextButton, 0.85f);
        appearanceButton.AddVerticalChild(tempButton);
        nextButton.GroupStep();

        // Scenario menu
        Button4 scenarioButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        scenarioButton.ButtonText = Resources.GameSceneEditState_Refresh_Scenario;
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        scenarioButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Scenario_Editor;
        tempButton.Command.AddExecutor(delegate
          {
            // Each editor window follows the same steps. A FullscreenToggler is made first, then
            // the WPF window is shown with ShowDialog, which blocks this handler until the window
            // closes. toggler.Done runs only after that.
            FullscreenToggler toggler = new FullscreenToggler(gdm);
            System.Windows.Window window = MakeEditorWindow(Resources.GameSceneEditState_Refresh_Scenario_Editor);
            window.Content = new ScenarioEditor(window, this.GameScene.Scenario);
            window.ShowDialog();
            // Map tags are placed again after the scenario editor closes, so edits made in the
            // dialog appear on the map.
            this.GameScene.PlaceMapTags();
            toggler.Done();
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        scenarioButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Victory_Editor;
        tempButton.Command.AddExecutor(delegate
          {
            FullscreenToggler toggler = new FullscreenToggler(gdm);
            System.Windows.Window window = MakeEditorWindow(Resources.GameSceneEditState_Refresh_Victory_Editor);
            window.Content = new VictoryEditor(window, this.GameScene.Scenario.VictoryData);
            window.ShowDialog();
            toggler.Done();
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        scenarioButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Region_Editor;
        tempButton.Command.AddExecutor(delegate
          {
            FullscreenToggler toggler = new FullscreenToggler(gdm);
            System.Windows.Window window = MakeEditorWindow(Resources.GameSceneEditState_Refresh_Region_Editor);
            window.Content = new HexRegionEditor(window, this.GameScene.Scenario);
            window.ShowDialog();
            toggler.Done();
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        scenarioButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Artillery_Editor;
        tempButton.Command.AddExecutor(delegate
          {
            FullscreenToggler toggler = new FullscreenToggler(gdm);
            System.Windows.Window window = MakeEditorWindow(Resources.GameSceneEditState_Refresh_Artillery_Editor);
            window.Content = new ArtilleryEditor(window, this.GameScene.Scenario);
            window.ShowDialog();
            toggler.Done();
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        scenarioButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Reinf__Editor;
        tempButton.Command.AddExecutor(delegate
          {
            FullscreenToggler toggler = new FullscreenToggler(gdm);
            System.Windows.Window window = MakeEditorWindow(Resources.GameSceneEditState_Refresh_Reinforcement_Editor);
            // The reinforcement editor is the only editor here that is also given the game scene,
            // not just the scenario.
            window.Content = new ReinforcementEditor(window, this.GameScene.Scenario, this.GameScene);
            window.ShowDialog();
            toggler.Done();
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        scenarioButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Placement_Editor;
        tempButton.Command.AddExecutor(delegate
          {
            FullscreenToggler toggler = new FullscreenToggler(gdm);
            System.Windows.Window window = MakeEditorWindow(Resources.GameSceneEditState_Refresh_Placement_Editor);
            window.Content = new PlacementEditor(window, this.GameScene.Scenario);
            window.ShowDialog();
            toggler.Done();
          });
        nextButton.Step();
        tempButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        scenarioButton.AddVerticalChild(tempButton);
        tempButton.ButtonText = Resources.GameSceneEditState_Refresh_Point_Buy_Editor;
        tempButton.Command.AddExecutor(delegate
          {
            FullscreenToggler toggler = new FullscreenToggler(gdm);
            System.Windows.Window window = MakeEditorWindow(Resources.GameSceneEditState_Refresh_Point_Buy_Editor);
            // Point-buy data is created on first use, so the editor never receives null; the new
            // object stays on the scenario.
            if (this.GameScene.Scenario.ScenarioPointBuyData == null)
            {
              this.GameScene.Scenario.ScenarioPointBuyData = new ScenarioPointBuyData();
            }
            window.Content = new PointBuyEditor(window, this.GameScene.Scenario.ScenarioPointBuyData);
            window.ShowDialog();
            toggler.Done();
          });
        nextButton.Step();
        nextButton.GroupStep();

        // Map (tiles) menu
        Button4 mapButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        mapButton.ButtonText = Resources.GameSceneEditState_Refresh_Map_Tiles;
        // Sculpt mode is entered through a press handler rather than a command. It clears every
        // other placement choice, so Update takes the sculpt branch.
        Button4 terrainStuff = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", nextButton, 0.85f);
        terrainStuff.ButtonText = Resources.GameSceneEditState_Refresh_Sculpt_Terrain;
        mapButton.AddVerticalChild(terrainStuff);
        terrainStuff.ButtonPressHandler += delegate( ButtonPressData data ) {
          this.ClearPlacing();
          this.SculptMode = true;
        };
        nextButton.Step();
        
        // Only the tiles listed here get buttons, in this order. Each tile field must already have
        // been set by SwitchTo, because AddMapTileButton reads the tile's name.
        AddMapTileButton(0.85f, nextButton, mapButton, ClearTile);
        AddMapTileButton(0.85f, nextButton, mapButton, DirtTile);
        AddMapTileButton(0.85f, nextButton, mapButton, PotatoTile);
        AddMapTileButton(0.85f, nextButton, mapButton, GrassTile);
        AddMapTileButton(0.85f, nextButton, mapButton, SandTile);
        AddMapTileButton(0.85f, nextButton, mapButton, SandyTile);
        AddMapTileButton(0.85f, nextButton, mapButton, PathsTile);
        AddMapTileButton(0.85f, nextButton, mapButton, ForestTile);
        AddMapTileButton(0.85f, nextButton, mapButton, LtForestTile);
        AddMapTileButton(0.85f, nextButton, mapButton, WaterTile);
        AddMapTileButton(0.85f, nextButton, mapButton, StoneBldgTile);
        AddMapTileButton(0.85f, nextButton, mapButton, BigStoneBldgTile);
        AddMapTileButton(0.85f, nextButton, mapButton, SwampTile);
        AddMapTileButton(0.85f, nextButton, mapButton, WoodBldgTile);
        AddMapTileButton(0.85f, nextButton, mapButton, RuinWoodTile);
        AddMapTileButton(0.85f, nextButton, mapButton, RuinStoneTile);
        AddMapTileButton(0.85f, nextButton, mapButton, CornTile);
        AddMapTileButton(0.85f, nextButton, mapButton, WheatTile);
        AddMapTileButton(0.85f, nextButton, mapButton, TilledTile);
        AddMapTileButton(0.85f, nextButton, mapButton, WallTile);
        AddMapTileButton(0.85f, nextButton, mapButton, RoadTile);
        AddMapTileButton(0.85f, nextButton, mapButton, PavedRoadTile);
        AddMapTileButton(0.85f, nextButton, mapButton, TrenchesTile);
        AddMapTileButton(0.85f, nextButton, mapButton, BunkerTile);
        AddMapTileButton(0.85f, nextButton, mapButton, BarbedWireTile);
        AddMapTileButton(0.85f, nextButton, mapButton, GunPitTile);
        AddMapTileButton(0.85f, nextButton, mapButton, VehicleMineTile);
        AddMapTileButton(0.85f, nextButton, mapButton, FootMineTile);
        AddMapTileButton(0.85f, nextButton, mapButton, AnyMineTile);
        AddMapTileButton(0.85f, nextButton, mapButton, RoadblockTile);
        AddMapTileButton(0.85f, nextButton, mapButton, HvBunkerTile);
        AddMapTileButton(0.85f, nextButton, mapButton, WoodBunkerTile);
        // Units
        nextButton = new ButtonPos(tempButton, new Vector2(device.DisplayMode.Width, 64), ButtonPos.LayoutType.Vertical, buttonRect);

        Button4 unitAxisButton = this.GameScene.Button4Manager.AddButtonToRight("Buttons\\MenuButton", nextButton, 0.85f);
        unitAxisButton.ButtonText = Resources.GameSceneEditState_Refresh_Axis_Units;
        // The cursor is re-anchored at the Axis button's position, so the Allied button and the
        // unit entries are laid out from there.
        nextButton = new ButtonPos(tempButton, unitAxisButton.Position, ButtonPos.LayoutType.Vertical, buttonRect);

        Button4 unitAlliesButton = this.GameScene.Button4Manager.AddButtonToRight("Buttons\\MenuButton", nextButton, 0.85f);
        unitAlliesButton.ButtonText = Resources.GameSceneEditState_Refresh_Allied_Units;

        // One hidden button is made per master piece name; it is shown through its parent menu.
        List<string> nameList = PiecePrototype.GetListOfMasterNames();
        foreach (string name in nameList)
        {
          Button4 unitButton = this.GameScene.Button4Manager.AddButtonToRight("Buttons\\MenuButton", nextButton, 0.85f);
          tempButton = unitButton;
          // A throwaway piece is built only to read its team. Allies go under the Allied button;
          // every other team name goes under Axis.
          Piece testPiece = PiecePrototype.MakePiece(name);
          if (testPiece.TeamName == TeamName.Allies)
          {
            unitAlliesButton.AddVerticalChild(unitButton);
          }
          else
          {
            unitAxisButton.AddVerticalChild(unitButton);
          }
          unitButton.IsVisible = false;
          unitButton.ButtonPressData.TypeOfPieceToCreate = name;
          // The handler reads the name back from its own ButtonPressData, so each button places
          // its own piece type.
          unitButton.ButtonPressHandler += delegate( ButtonPressData data ) {
            this.ClearPlacing();
            this.PieceToPlace = data.TypeOfPieceToCreate;
          };
          unitButton.ButtonText = name;
          nextButton.Step();
        }

        if ( GodMode.SceneryModelsInEditor )
        {
          // Billboards
          nextButton = new ButtonPos(tempButton, unitAlliesButton.Position - new Vector2( unitAlliesButton.Width * 0.85f * 2, 0 ), ButtonPos.LayoutType.Vertical, buttonRect);

          Button4 billboardButton = this.GameScene.Button4Manager.AddButton("Buttons\\WideMenuButton", nextButton, 0.85f);
          billboardButton.ButtonText = Resources.GameSceneEditState_Refresh_Billboards;

          // Builds one hidden entry per billboard manager, indexed the same way as the manager
          // collection.
          for (int i = 0; i < this.GameScene.GameWorld.BillboardManagerManager.Count(); i++)
          {
            Button4 billboardListButton = this.GameScene.Button4Manager.AddButtonToRight("Buttons\\WideMenuButton",
                                                                                         nextButton, 0.85f);
            tempButton = billboardListButton;
            billboardButton.AddVerticalChild(billboardListButton);
            billboardListButton.IsVisible = false;
            billboardListButton.ButtonPressData.BillBoardManagerToPlace =
                this.GameScene.GameWorld.BillboardManagerManager[i];
            // Choosing a billboard set calls Refresh, which rebuilds every button so the star
            // marker moves to the new choice.
            billboardListButton.ButtonPressHandler += delegate( ButtonPressData data ) {
              this.ClearPlacing();
              this.BillboardManagerToPlace = data.BillBoardManagerToPlace;
              this.Refresh();
            };
            billboardListButton.ButtonText = this.GameScene.GameWorld.BillboardManagerManager[i].GetName();
            // The scenery billboard folder prefix is stripped, so the entry shows only the rest of
            // the manager's name.
            billboardListButton.ButtonText =
                billboardListButton.ButtonText.Replace("Data\\Billboards\\Scenery\\", "");
            // The manager currently chosen for placement is marked with a trailing star.
            if (this.BillboardManagerToPlace == this.GameScene.GameWorld.BillboardManagerManager[i])
            {
              billboardListButton.ButtonText += "*";
            }

            nextButton.Step();
          }

          // Scenery Models
          nextButton = new ButtonPos(tempButton, billboardButton.Position - new Vector2( billboardButton.Width * 0.85f, 0), ButtonPos.LayoutType.Vertical, buttonRect);

          Button4 modelsButton = this.GameScene.Button4Manager.AddButton("Buttons\\WideMenuButton", nextButton, 0.85f);
          modelsButton.ButtonText = Resources.GameSceneEditState_Refresh_Scenery;

          for (int i = 0; i < SceneryPrototype.Count; i++)
          {
            Button4 modelListButton = this.GameScene.Button4Manager.AddButtonToRight("Buttons\\WideMenuButton",
                                                                                     nextButton, 0.85f);
            modelsButton.AddVerticalChild(modelListButton);
            modelListButton.IsVisible = false;
            // Stores the prototype's model name; the handler later copies it into SceneryToPlace
            // for Update to place.
            modelListButton.ButtonPressData.SceneryToPlace = SceneryPrototype.Prototypes[i].ModelName;
            modelListButton.ButtonPressHandler += delegate( ButtonPressData data )
              {
                this.ClearPlacing();
                this.SceneryToPlace = data.SceneryToPlace;
              };
            modelListButton.ButtonText = SceneryPrototype.Prototypes[i].ModelName;
            // The models folder prefix is removed from the label only; the stored model name keeps
            // its full path.
            modelListButton.ButtonText = modelListButton.ButtonText.Replace("Content\\Models\\SceneryModels\\", "");
            nextButton.Step();
          }
        }
      }
      // Clearing first keeps repeated Refresh calls from stacking duplicate bindings.
      KeyboardManager.Clear();
      // The two flags pick a modifier combination. Period and comma with the first flag set raise
      // or lower the terrain by 50, the same amount sculpt clicks use.
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction( Keys.OemPeriod, true, false, new ChangeTerrainHeight_Command(50)));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.OemComma, true, false, new ChangeTerrainHeight_Command(-50)));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.PrintScreen, new SaveNextRenderToDisk_Command(this.GameScene)));
      // O is bound twice with different flag pairs: second flag alone opens a map, both flags open
      // a scenario.
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.O, false, true, new OpenMap_Command(this.GameScene)));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.O, true, true, new OpenScenario_Command(this.GameScene, true)));
      // Delete with neither flag runs a chain of all three under-mouse deletes. Each flagged
      // combination below deletes only units, only billboards or only scenery.
      KeyboardManager.Add(
        new ZalteVan.DORVADEX.Keyboards.PressAction(
          Keys.Delete,
          false,
          false,
          new Chain_Command(
            new DeleteUnitUnderMouse_Command(),
            new DeleteBillboardUnderMouse_Command(),
            new DeleteSceneryUnderMouse_Command())));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.Delete, true, false, new DeleteUnitUnderMouse_Command()));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.Delete, false, true, new DeleteBillboardUnderMouse_Command()));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.Delete, true, true, new DeleteSceneryUnderMouse_Command()));
      // Rotation steps are 10 degrees converted to radians, π/180 × 10 ≈ 0.1745. PageDown turns
      // one way and PageUp the other.
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.PageDown, false, false, new RotateSceneryUnderMouse_Command((float)((Math.PI / 180.0) * 10.0))));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.PageUp, false, false, new RotateSceneryUnderMouse_Command((float)((Math.PI / 180.0) * -10.0))));
      // N and M with both flags set move the map's bottom-left and upper-right limits to the hex
      // under the mouse, the same limits the size presets write.
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.N, true, true, new SetMapLimitBottomLeftAtMouse_Command()));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.M, true, true, new SetMapLimitUpperRightAtMouse_Command()));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.E, false, false, new OpenAiEditor_Command(AIScriptFilenamesAssignedToFunctionKeysManager)));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.L, false, false, new TestLOS_Command()));
      // The numpad keys 7, 8, 9, 4, 5 and 6 set facing to nw, n, ne, sw, s and se, one key for
      // each of the six directions used here.
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.NumPad7,
                  false,
                  false,
                  new            ChangeFaceUnitUnderMouse_Command(Directions.nw)));
      KeyboardManager.Add(
        new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.NumPad8,
                  false,
                  false,
                  new            ChangeFaceUnitUnderMouse_Command(Directions.n)));
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.NumPad9,
                  false,
                  false,
                  new            ChangeFaceUnitUnderMouse_Command(Directions.ne)));
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.NumPad4,
                  false,
                  false,
                  new            ChangeFaceUnitUnderMouse_Command(Directions.sw)));
      KeyboardManager.Add(
        new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.NumPad5,
                  false,
                  false,
                  new            ChangeFaceUnitUnderMouse_Command(Directions.s)));
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.NumPad6,
                  false,
                  false,
                  new            ChangeFaceUnitUnderMouse_Command(Directions.se)));
      // Keys 1 to 6 set Green through Elite experience on the piece under the mouse. Update also
      // reads these keys as the brush radius while they are held, so one key press can do both.
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.D1,
                  false,
                  false,
                  new            ChangeExperienceForPieceUnderMouse_Command(PieceExperience.Green)));
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.D2,
                  false,
                  false,
                  new ChangeExperienceForPieceUnderMouse_Command(PieceExperience.Trained)));
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.D3,
                  false,
                  false,
                  new ChangeExperienceForPieceUnderMouse_Command(PieceExperience.Regular)));
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.D4,
                  false,
                  false,
                  new ChangeExperienceForPieceUnderMouse_Command(PieceExperience.Experienced)));
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.D5,
                  false,
                  false,
                  new ChangeExperienceForPieceUnderMouse_Command(PieceExperience.Veteran)));
      KeyboardManager.Add(
              new ZalteVan.DORVADEX.Keyboards.PressAction(
                  Keys.D6,
                  false,
                  false,
                  new ChangeExperienceForPieceUnderMouse_Command(PieceExperience.Elite)));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.Z, false, false, new AnimatePieceUnderMouse_Command()));
      // B adds every shrub with no clear step before it, unlike the Create Shrubbery menu entry.
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction( Keys.B, new ZalteVan.DORVADEX.Keyboards.PressAction.DelegateCommand( delegate { Controllers.EditorForms.ShrubMaker.AddAllShrubs(GameScene, GameScene.GameWorld.BillboardManagerManager); } ) ));
      // Places a persistent cliff-face decal at the pointer's world position, with 4.2 as the
      // decal object's size argument.
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction( Keys.C, new ZalteVan.DORVADEX.Keyboards.PressAction.DelegateCommand( delegate { GameScene.GameWorld.DecalManager.AddPersistentDecal("CliffFace_01", new ViewSpace.Decals.DecalObject(GameScene.Terrain.PointerWorldPos, 4.2f), GameScene.GameWorld.PersistentDecals); } ) ));
      // Runs a death-scorch command at the hex under the pointer, with null for its third
      // argument.
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.H, new ZalteVan.DORVADEX.Keyboards.PressAction.DelegateCommand( delegate { new CreateDeathScorch_Command(this.GameScene.GameWorld.PersistentDecals, this.GameScene.GameWorld.BillboardManagerManager, null, this.GameScene, (MapCoord)GameScene.Terrain.PointerWorldPos ).Execute(); }  )));
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction( Keys.P, new ZalteVan.DORVADEX.Keyboards.PressAction.DelegateCommand( 
        delegate 
        {
          // Game updates are suspended while the modal input box is open and resumed after it
          // returns.
          Context.GameScene.ZalteVan.SuspendUpdate = true;
          string s = this.GameScene.GameWorld.InstancedSceneryManagerManager.ReferenceAlpha.ToString();
          DORVADEX.Forms.InputBox.Show(Resources.GameSceneEditState_Refresh_Set_Alpha_Cutout_For_Instanced_Objects, Resources.GameSceneEditState_Refresh_Enter_0_255_, ref s );
          // Text that is not a number, or does not fit an int, is caught and ignored, so
          // ReferenceAlpha keeps its old value. Any number that fits an int is stored as entered,
          // with no clamp to the 0–255 the prompt asks for.
          try
          {
            int number = Convert.ToInt32(s);
            this.GameScene.GameWorld.InstancedSceneryManagerManager.ReferenceAlpha = number;
          }
          catch ( FormatException )
          {
            // DO NOTHING
          }
          catch ( OverflowException )
          {
            // DO NOTHING
          }
          Context.GameScene.ZalteVan.SuspendUpdate = false;
          // Refresh rebuilds the menus and bindings after the new alpha is applied.
          this.Refresh();
        } ) ));

      // Test emitter library
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction( Keys.R, new ZalteVan.DORVADEX.Keyboards.PressAction.DelegateCommand( 
        delegate 
        {
          // The emitter settings are opened before the test effects and restored after them.
          GameScene.GameWorld.SceneEmitterRefresh.OpenSettings();

          // Bullets
          WorldCoord pos = GameScene.Terrain.PointerWorldPos;
          EmitterLibrary.RallySucceeds(this.Context.GameTime, (MapCoord)pos);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          EmitterLibrary.CardTarget(this.Context.GameTime,  pos);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          EmitterLibrary.CapsBonus(this.Context.GameTime, pos);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          EmitterLibrary.GenericAttackMiss(this.Context.GameTime, (MapCoord) pos);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          EmitterLibrary.GenericAttackHit(this.Context.GameTime, (MapCoord) pos);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          // Both tracers run from their hex to a point 25 units straight above it. The mortar
          // tracer also gets the values 900 and 300.
          EmitterLibrary.GenericTracer(this.Context.GameTime, pos, pos + new WorldCoord(0, 0, 25));
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          EmitterLibrary.MortarTracer(this.Context.GameTime, pos, pos + new WorldCoord(0, 0, 25), 900, 300);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          
          // Smoke
          this.GameScene.GameWorld.SceneEmitterRefresh.AddTestSmokeColumn(this.Context.GameTime, pos);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          // These two write smoke properties into the hex map itself, not only visual emitters, so
          // they persist in the map data.
          this.GameScene.HexMap.SetProp((MapCoord) pos, HexProperty.Types.Smoke2);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          this.GameScene.HexMap.SetProp((MapCoord) pos, HexProperty.Types.Smoke1);
          pos += WorldCoord.GetHexSizeInWorldCoord() * 1f;
          
          // Others
          this.GameScene.GameWorld.SceneEmitterRefresh.Restore();
          
        } ) ));
      // F places instanced trees across the scene, passing 6.0 to the command.
      KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(Keys.F, false, false, new InstancedTreesByGameScene_Command(this.GameScene, 6.0f)));

      // Binds the twelve keys given by the manager for indexes 0 through 11. Each one assigns that
      // slot's AI script list to the piece under the mouse.
      for (int i = 0; i < 12; i++)
        KeyboardManager.Add(new ZalteVan.DORVADEX.Keyboards.PressAction(AIScriptFilenamesAssignedToFunctionKeysManager.GetKey(i), false, false,
          new SetAiScriptListNameForPieceUnderMouse_Command(AIScriptFilenamesAssignedToFunctionKeysManager, i)));

      // This must be after map has been completely loaded or the grid map values will be incorrect
      Context.GameScene.LineOfSight.SeeAll(Context.HexMap);

      // With no moving piece, the fog texture gets range 0, no position and no attacker. Otherwise
      // it gets the piece's short range, its map position and its attacker. Each value checks
      // MovingPiece separately.
      Context.GameScene.Terrain.BuildFowTexture(Context.GameScene.LineOfSight, Context.GameScene.HexMap.MoveSelection, Context.MovingPiece != null ? Context.MovingPiece.Attacker.ShortRange() : 0, Context.MovingPiece == null ? null : new MapCoord?(Context.MovingPiece.MapPos), Context.MovingPiece != null ? Context.MovingPiece.Attacker : null);
    }

    /// <summary>
    /// Marks every piece in the manager as visible to the human player. Refresh runs this, and so
    /// does each piece placement, so a new piece shows at once.
    /// </summary>
    private void MakeAllPiecesHumanVisible()
    {
      foreach ( Piece p in this.GameScene.PieceManager )
      {
        p.HumanVisible = true;
      }
    }    

    /// <summary>
    /// Runs when the editor state becomes active. Tile lookups must come before Refresh, because
    /// the tile buttons read each tile's name. The Germans player is made active, and all pieces
    /// are made visible.
    /// </summary>
    public override void SwitchTo()
    {
      Context.PieceManager.AllPiecesVisible = true;
      Context.ActivePlayer = this.GameScene.PlayerManager[PlayerName.Germans];

      var MapTileManager = this.GameScene.GameWorld.MapTileManager;

      var MapTileList = MapTileManager.MapTileList;

      // Each field caches the manager's tile object for one tile type. Buttons and Update then
      // share these instances rather than looking them up again.
      ClearTile = MapTileManager.GetTile(typeof(ClearTile));
      DirtTile = MapTileManager.GetTile(typeof(DirtTile));
      ForestTile = MapTileManager.GetTile(typeof(ForestTile));
      WaterTile = MapTileManager.GetTile(typeof(WaterTile));
      LtForestTile = MapTileManager.GetTile(typeof(LtForestTile));
      StoneBldgTile = MapTileManager.GetTile(typeof(StoneBldgTile));
      BigStoneBldgTile = MapTileManager.GetTile(typeof(BigStoneBldgTile));
      SwampTile = MapTileManager.GetTile(typeof(SwampTile));
      WoodBldgTile = MapTileManager.GetTile(typeof(WoodBldgTile));
      RuinWoodTile = MapTileManager.GetTile(typeof(RuinWoodTile));
      RuinStoneTile = MapTileManager.GetTile(typeof(RuinStoneTile));
      RuinWoodTile = MapTileManager.GetTile(typeof(RuinWoodTile));
      RuinStoneTile = MapTileManager.GetTile(typeof(RuinStoneTile));
      WallTile = MapTileManager.GetTile(typeof(WallTile));
      RoadTile = MapTileManager.GetTile(typeof(RoadTile));
      RiverTile = MapTileManager.GetTile(typeof(RiverTile));
      TankTrapTile = MapTileManager.GetTile(typeof(TankTrapTile));
      PavedRoadTile = MapTileManager.GetTile(typeof(PavedRoadTile));
      CornTile = MapTileManager.GetTile(typeof(CornTile));
      WheatTile = MapTileManager.GetTile(typeof(WheatTile));
      TilledTile = MapTileManager.GetTile(typeof(TilledTile));
      TrenchesTile = MapTileManager.GetTile(typeof(TrenchesTile));
      BunkerTile = MapTileManager.GetTile(typeof(BunkerTile));
      BarbedWireTile = MapTileManager.GetTile(typeof(BarbedWireTile));
      GunPitTile = MapTileManager.GetTile(typeof(GunPitTile));
      VehicleMineTile = MapTileManager.GetTile(typeof(VehicleMineTile));
      FootMineTile = MapTileManager.GetTile(typeof(FootMineTile));
      AnyMineTile = MapTileManager.GetTile(typeof(AnyMineTile));
      RoadblockTile = MapTileManager.GetTile(typeof(RoadblockTile));
      HvBunkerTile = MapTileManager.GetTile(typeof(HvBunkerTile));
      WoodBunkerTile = MapTileManager.GetTile(typeof(WoodBunkerTile));
      PotatoTile = MapTileManager.GetTile(typeof(PotatoTile));
      GrassTile = MapTileManager.GetTile(typeof(GrassTile));
      SandTile = MapTileManager.GetTile(typeof(SandTile));
      SandyTile = MapTileManager.GetTile(typeof(SandyTile));
      PathsTile = MapTileManager.GetTile(typeof(PathsTile));
      BalkaTile = MapTileManager.GetTile(typeof(BalkaTile));
      BalkaEdgeTile = MapTileManager.GetTile(typeof(BalkaEdgeTile));
      CemeteryTile = MapTileManager.GetTile(typeof(CemeteryTile));
      OrchardTile = MapTileManager.GetTile(typeof(OrchardTile));

      // Clear tile is the starting brush, so a left click right after entering the editor paints
      // clear tiles. The other placement fields are not reset here.
      TileToPlace = ClearTile;

      Refresh();

      this.AIScriptFilenamesAssignedToFunctionKeysManager.Open();

      // Set up state
      QuakeCamera cam = this.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
      if (cam != null)
      {
        // Left-button panning is turned off because Update uses the left button for placing and
        // painting. The camera is centred and may leave the playable map, so the editor can reach
        // hexes outside the limits.
        cam.PanWithLeftMouseButtonDown(false);
        cam.SendCameraToCenter();
        cam.ConfineToPlayableMap = false;
      }

      // Editing runs with high ambient lighting, a rebuilt see-all line of sight and the music
      // turned off.
      this.GameScene.Terrain.SetHighAmbience();
      this.Context.RebuildLOSSeeAll();
      this.GameScene.MusicManager.IsPlayingMusic = false;
    }

    /// <summary>
    /// Filled by SwitchTo. AddMapTileButton reads its tile's name, so these must be set before
    /// Refresh builds the tile menu.
    /// </summary>
    IMapTile ClearTile;
    IMapTile DirtTile;
    IMapTile ForestTile;
    IMapTile WaterTile;
    IMapTile LtForestTile;
    IMapTile StoneBldgTile;
    IMapTile BigStoneBldgTile;
    IMapTile SwampTile;
    IMapTile WoodBldgTile;
    IMapTile RuinWoodTile;
    IMapTile RuinStoneTile;
    IMapTile WallTile;
    IMapTile RoadTile;
    IMapTile RiverTile;
    IMapTile TankTrapTile;
    IMapTile PavedRoadTile;
    IMapTile CornTile;
    IMapTile WheatTile;
    IMapTile TilledTile;
    IMapTile TrenchesTile;
    IMapTile BunkerTile;
    IMapTile BarbedWireTile;
    IMapTile GunPitTile;
    IMapTile VehicleMineTile;
    IMapTile FootMineTile;
    IMapTile AnyMineTile;
    IMapTile RoadblockTile;
    IMapTile HvBunkerTile;
    IMapTile WoodBunkerTile;
    IMapTile PotatoTile;
    IMapTile GrassTile;
    IMapTile SandTile;
    IMapTile SandyTile;
    IMapTile PathsTile;
    IMapTile BalkaTile;
    IMapTile BalkaEdgeTile;
    IMapTile CemeteryTile;
    IMapTile OrchardTile;

    /// <summary>
    /// The current placement choice; null means nothing of that kind is placed. Button handlers set
    /// at most one of these after ClearPlacing.
    /// </summary>
    IMapTile TileToPlace;
    string PieceToPlace;
    BillboardManager BillboardManagerToPlace;
    string SceneryToPlace;

    float deltaFPSTime = 0;
    /// <summary>
    /// When true, mouse clicks raise or lower terrain, and tiles, pieces, billboards and scenery
    /// are not placed.
    /// </summary>
    bool SculptMode = false;

    /// <summary>
    /// A modal gizmo, when present, takes all input and skips the rest of the frame. Otherwise
    /// tooltips and key bindings run, then the preview animations and K smoke. If a button was
    /// pressed, or the cursor is over one, the method stops before any mouse editing.
    /// </summary>
    public override void Update(GameTime gameTime, XnaInput input)
    {
      var fpsCam = this.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
      var device = this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
      base.Update(gameTime, input);
      if (ActiveModalGizmo != null)
      {
        ActiveModalGizmo.Update(gameTime, input);
        return;
      }
      UpdateTooltips(input, device, fpsCam);

      KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);

      float totalSeconds = (float) gameTime.TotalGameTime.TotalSeconds;
      // The turret swings by sin(t × 0.333) × 1.25, a period of about 18.9 seconds. The cannon
      // goes from −0.666 to 0, because its ±0.333 wave is shifted down by 0.333.
      Tank.TurretRotation = (float) Math.Sin(totalSeconds * 0.333f) * 1.25f;
      Tank.CannonRotation = (float) Math.Sin(totalSeconds * 0.25f) * 0.333f - 0.333f;
      
      Marine.Update( gameTime );

      // The smoke column is added only on the frame K goes from up to down; holding K does not
      // repeat it.
      if ( input.KeyState.IsKeyDown( Keys.K ) && !input.LastKeyState.IsKeyDown( Keys.K ) )
      {
        this.GameScene.GameWorld.SceneEmitterRefresh.AddTestSmokeColumn( gameTime, (WorldCoord) this.GameScene.Terrain.PointerMapCoord );
      }

      // This keeps a click on the menu from also painting or placing on the map under it.
      if ( this.GameScene.Button4Manager.WasButtonPressedThisUpdate || this.GameScene.Button4Manager.IsCursorOverButton() )
        return;
      // The brush radius comes from digit keys held this frame. Later checks overwrite earlier
      // ones, so holding 2 and 5 gives 5, and holding none gives 0.
      int radius = 0;
      if ( input.KeyState.IsKeyDown( Keys.D1 ) )
        radius = 1;
      if ( input.KeyState.IsKeyDown( Keys.D2 ) )
        radius = 2;
      if ( input.KeyState.IsKeyDown( Keys.D3 ) )
        radius = 3;
      if ( input.KeyState.IsKeyDown( Keys.D4 ) )
        radius = 4;
      if ( input.KeyState.IsKeyDown( Keys.D5) )
        radius = 5;
      if ( input.KeyState.IsKeyDown( Keys.D6 ) )
        radius = 6;


      // Sculpting acts once per fresh press: left raises and right lowers the terrain by 50.
      // Holding a button does nothing more.
      if (this.SculptMode)
      {
        if ( input.MouseState.LeftButton == ButtonState.Pressed )
        {
          if ( input.LastMouseState.LeftButton != ButtonState.Pressed )
          {
            new ChangeTerrainHeight_Command( 50 ).Execute();
          }
        }

        if ( input.MouseState.RightButton == ButtonState.Pressed )
        {
          if ( input.LastMouseState.RightButton != ButtonState.Pressed )
          {
            new ChangeTerrainHeight_Command( -50 ).Execute();
          }
        }
      }
      else // if not SculptMode
      {
        // Scenery, billboards and pieces are placed only on the frame the left button goes from
        // released to pressed. Tiles also react while the button is held and dragged.
        if ( input.MouseState.LeftButton == ButtonState.Pressed )
        {
          if ( this.SceneryToPlace != null )
          {
            // If LeftButton is pressed, but was NOT JUST pressed 
            if ( input.LastMouseState.LeftButton != ButtonState.Pressed )
            {
              // Scenery is dropped at the pointer's world position, raised 0.05 on Y.
              this.GameScene.GameWorld.SceneryManager.AddScenery( this.SceneryToPlace, (WorldCoord) ( (Vector3) this.GameScene.Terrain.PointerWorldPos + new Vector3( 0f, 0.05f, 0f ) ) );
            }
          }

          if ( this.BillboardManagerToPlace != null )
          {
            // If LeftButton is pressed, but was NOT JUST pressed 
            if ( input.LastMouseState.LeftButton != ButtonState.Pressed )
            {
              // The billboard keeps the pointer's X and Z but takes Y from the terrain's exact
              // height there. It is placed using the terrain normal at that point.
              float exactHeight = this.GameScene.Terrain.GetExactHeightAt(this.GameScene.Terrain.PointerWorldPos);
              Vector3 pos = new Vector3( this.GameScene.Terrain.PointerWorldPos.x, this.GameScene.Terrain.PointerWorldPos.y, this.GameScene.Terrain.PointerWorldPos.z );
              pos.Y = exactHeight;
              this.BillboardManagerToPlace.AddBillboardByOptions( pos, this.GameScene.Terrain.GetNormalAt( this.GameScene.Terrain.PointerWorldPos ) );
            }
          }

          if ( PieceToPlace != null )
          {
            // If LeftButton is pressed, but was NOT JUST pressed 
            if ( input.LastMouseState.LeftButton != ButtonState.Pressed )
            {
              // After the piece is added at the pointer hex, unit names are made unique against
              // the scenario's reinforcement list. Then every piece's decals are re-randomised
              // with a seed from 0 to 999999, and the controller is cleared.
              Piece p = PiecePrototype.MakePiece( this.PieceToPlace );
              this.GameScene.PieceManager.AddPiece( p, this.GameScene.Terrain.PointerMapCoord );
              this.GameScene.PieceManager.MakeUnitNamesUniqueWithPieceList( this.GameScene.Scenario.ReinforcementList.Cast<INamed>().ToList() );
              foreach ( Piece piece in this.GameScene.PieceManager )
              {
                piece.PieceDecalWearer.RandomInitialize(Convert.ToString(piece.PlayerName), piece.UnitName, DORVADEX.RandomNumbers.FluffyRandGen.Next(1000000), device);
              }
              this.MakeAllPiecesHumanVisible();
              this.GameScene.Controller.Clear();
            }
          }
          if ( TileToPlace != null )
          {
            // Centre-to-edge and along-edge tiles skip area painting on click; they are set only
            // by the drag step below.
            bool yieldsDegenerateEdges = TileToPlace.IsCenterToEdge() || TileToPlace.IsAlongEdge();

            // When the mouse is held and dragged into a new hex, the step from the previous hex to
            // the new one picks a direction. For example, moving from U 10 to U 11 with V
            // unchanged gives du 1, dv 0. The property is set only if that direction's value is
            // above zero.
            if (input.LastMouseState.LeftButton == ButtonState.Pressed &&
                !MapCoord.AreEqual(GameScene.Terrain.PointerPreviousMapCoord, GameScene.Terrain.PointerMapCoord))
            {
              int du = (int)(GameScene.Terrain.PointerMapCoord.U - GameScene.Terrain.PointerPreviousMapCoord.U);
              int dv = (int)(GameScene.Terrain.PointerMapCoord.V - GameScene.Terrain.PointerPreviousMapCoord.V);
              HexDir dir = new HexDir();
              Directions directionMouseIsMovingTowardsFrom_just_a_guess = HexDir.DuDvToDir(du, dv);
              dir.SetDir(directionMouseIsMovingTowardsFrom_just_a_guess);
              if (dir.Dir > 0)
              {
                TileToPlace.SetProperty(directionMouseIsMovingTowardsFrom_just_a_guess, dir, this.GameScene.HexMap,
                                        GameScene.Terrain.PointerMapCoord);
              }
            }

            // A fresh click paints the tile and sets its property to 1 on every hex the neighbour
            // list returns for the current radius.
            if ( input.LastMouseState.LeftButton != ButtonState.Pressed && !yieldsDegenerateEdges )
            {
              foreach (MapCoord mc in GameScene.HexMap.GetNeighborList(GameScene.Terrain.PointerMapCoord, radius))
              {
                TileToPlace.SetTile( GameScene.HexMap, mc );
                TileToPlace.SetProperty( GameScene.HexMap, mc, 1 );
              }
            }
          }
        }

        // A fresh right click clears the tiles over the whole brush radius, but clears properties
        // only on the hex under the pointer.
        if (input.MouseState.RightButton == ButtonState.Pressed)
        {
          if ( input.LastMouseState.RightButton != ButtonState.Pressed )
          {
            foreach ( MapCoord mc in GameScene.HexMap.GetNeighborList( GameScene.Terrain.PointerMapCoord, radius ) )
            {
              GameScene.HexMap.ClearTile( mc );
            }
            GameScene.HexMap.ClearProperties(GameScene.Terrain.PointerMapCoord);
          }
        }
      }

    }

    /// <summary>
    /// Draws the base scene, then the buttons, then a text overlay. The scenario name is at (0,5),
    /// the map file at (300,5), the map coordinate at (0,30) and the world coordinate at (300,30).
    /// The sculpt label is at (750,30). Observers are drawn after the sprite batch ends.
    /// </summary>
    public override void Draw( GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, ViewSpace.Billboards.BillboardManagerManager billboardManagerManager, bool drawUnitTooltip )
    {
      base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);
      this.GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);
      spriteBatch.Begin();
      string text;
      // Each scenario line is drawn only when there is a scenario and the field it shows is not
      // null.
      if ( this.GameScene.Scenario != null && this.GameScene.Scenario.Name != null )
      {
        text = Resources.GameSceneEditState_Refresh_Scenario + ": " + this.GameScene.Scenario.Name;
        spriteBatch.DrawString( DORVADEX.Fonts.FontManager.DefaultFont, text, new Vector2( 0, 5 ), Color.White );
      }
      if ( this.GameScene.Scenario != null && this.GameScene.Scenario.MapFilename != null )
      {
        text = Resources.GameSceneEditState_Draw_Map + ": " + this.GameScene.Scenario.MapFilename;
        spriteBatch.DrawString( DORVADEX.Fonts.FontManager.DefaultFont, text, new Vector2( 300, 5 ), Color.White );
      }
      text = Resources.GameSceneEditState_Draw_Map_Coord + ": " + this.GameScene.Terrain.PointerMapCoord;
      spriteBatch.DrawString( DORVADEX.Fonts.FontManager.DefaultFont, text, new Vector2( 0, 30 ), Color.White );
      text = Resources.GameSceneEditState_Draw_World_Coord + ": " + this.GameScene.Terrain.PointerWorldPos.ToString();
      spriteBatch.DrawString( DORVADEX.Fonts.FontManager.DefaultFont, text, new Vector2( 300, 30 ), Color.White );
      if ( SculptMode )
      {
        spriteBatch.DrawString( DORVADEX.Fonts.FontManager.DefaultFont, "Sculpt Terrain", new Vector2( 750, 30 ), Color.White );
      }      
      spriteBatch.End();
      this.GameScene.GameObserverManager.Draw(gameTime);
    }


    /// <summary>
    /// Adds one tile button under the parent menu and moves the layout cursor. The handler captures
    /// this tile, so pressing it makes the tile the sole placement choice. tile must not be null,
    /// because its name becomes the label.
    /// </summary>
    private void AddMapTileButton(float scale, ButtonPos p, Button4 parent, IMapTile tile)
    {
      Button4 tileButton = this.GameScene.Button4Manager.AddButton("Buttons\\MenuButton", p, scale);
      parent.AddVerticalChild(tileButton);
      tileButton.ButtonPressHandler += delegate( ButtonPressData data )
      {
        this.ClearPlacing();
        this.TileToPlace = tile;
      };
      tileButton.ButtonText = tile.GetName();
      p.Step();
    }

    /// <summary>
    /// Builds a borderless, fixed-size 1024 × 768 WPF window with the given title for the
    /// scenario-side editors. The caller sets its content and shows it modally.
    /// </summary>
    private static System.Windows.Window MakeEditorWindow(string title)
    {
      return new System.Windows.Window
      {
        Title = title,
        WindowStyle = System.Windows.WindowStyle.None,
        ResizeMode = System.Windows.ResizeMode.NoResize,
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
        ShowActivated = true,
        Height = 768,
        Width = 1024,
        Left = 0,
        Top = 0
      };
    }
  }
}
