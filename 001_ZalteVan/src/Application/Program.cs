/*
 * Reads command-line switches into flags on GodMode, prepares the application directories and a
 * per-machine Guid, shows a borderless loading splash, then creates and runs the game inside a
 * using block. The splash is closed by a handler subscribed to ZalteVan.ContentDoneLoadingHandler
 * before the game is created, so that subscription and the LoadingWindow assignment must both
 * happen before Run. With no debugger attached, an exception escaping the game is logged and shown
 * in a message box; with one attached, it goes uncaught to the debugger. TestVictoryWpf separately
 * opens a victory editor on embedded sample XML.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using ZalteVan.Editor;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.FTP;
using ZalteVan.DORVADEX.XML;
using Lib;
using Microsoft.Xna.Framework;

#endregion // Using Directives

namespace ZalteVan.Application
{
  /// <summary>
  /// Main program entry point for Conflict of Heroes.
  /// </summary>
  static class Program
  {
    #region Constants
    // Command-line switches.
    private const string EditorMode = "editor";
    /// <summary>
    /// Main compares each argument with ==, so a switch only takes effect on an exact,
    /// case-sensitive match; "Editor" or "-editor" sets nothing.
    /// </summary>
    private const string AllMapsMode = "allmaps";
    private const string BbTestMode = "bbtest";
    private const string ConsoleAvailable = "console";
    private const string MediumResUnits = "medres";
    private const string LowResUnits = "lowres";
    private const string NoVersionCheck = "noversioncheck";
    private const string MagicTreehouse = "magictreehouse";
    private const string PixelShader2 = "ps2.0";
    /// <summary>
    /// Turns on WriteStartupLog, which runs after the splash window is shown.
    /// </summary>
    private const string UseLogFile = "log";
    #endregion // Constants
    #region Properties
    /// <summary>
    /// Returns a machine-specific identifier.
    /// </summary>
    public static Guid OurGuid { get; private set; }
    #endregion // Properties
    #region Main
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main( string[] args )
    {
      // Process command-line arguments.
      if ( args != null && args.Length > 0 )
      {
        // Each matching argument only sets its flag to true, so repeated switches are harmless,
        // unknown ones are ignored, and no switch can clear a flag.
        foreach ( var curArg in args )
        {
          // At most one branch matches per argument; for example, args {"editor", "log"} set
          // GodMode.Editor and GodMode.LogFile and leave every other flag as it was.
          if ( curArg == Program.EditorMode )
            GodMode.Editor = true;
          else if ( curArg == Program.AllMapsMode )
            GodMode.ApplyToAllMapsInEditor = true;
          else if ( curArg == Program.BbTestMode )
            GodMode.BillBoardTest = true;
          else if ( curArg == Program.ConsoleAvailable )
            GodMode.ConsoleAvailable = true;
          else if ( curArg == Program.MediumResUnits )
            GodMode.MedRes3DModels = true;
          else if ( curArg == Program.LowResUnits )
            GodMode.LowRes3DModels = true;
          else if ( curArg == Program.NoVersionCheck )
            GodMode.NoVersionCheck = true;
          else if ( curArg == Program.MagicTreehouse )
            GodMode.MagicTreehouse = true;
          else if ( curArg == Program.PixelShader2 )
            GodMode.PixelShader2 = true;
          else if ( curArg == Program.UseLogFile )
            GodMode.LogFile = true;
        }
      }
      // Subscribe to someone telling us we're done.
      ZalteVan.ContentDoneLoadingHandler += ZalteVan_ContentDoneLoadingHandler;
      // The directories must exist before the Guid file that AppPath names is read on the next
      // line.
      AppPath.CreateDirectoriesIfNecessary();
      // OurGuid is assigned only here, from what FtpController returns for that file; its private
      // setter keeps other classes from changing it.
      OurGuid = FtpController.GetOurGuid( AppPath.OurGuidFile );
      // The splash is half of 1024x768, which is 512x384. With CenterScreen as the startup
      // location, WPF centres the window and does not use the Left and Top values.
      LoadingWindow = new System.Windows.Window()
      {
        Title = global::ZalteVan.Properties.Resources.Program_Main_Conflict_of_Heroes_is_Loading,
        WindowStyle = System.Windows.WindowStyle.None,
        ResizeMode = System.Windows.ResizeMode.NoResize,
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
        ShowActivated = true,
        Height = 768.0 / 2.0,
        Width = 1024.0 / 2.0,
        Left = 0.0,
        Top = 0.0,
        Content = new LoadingSplash()        
      };
      // Show is not modal, so Main continues straight on to building the game while the splash
      // stays open until ZalteVan_ContentDoneLoadingHandler closes it.
      LoadingWindow.Show();
      // Start logfile.
      if ( GodMode.LogFile )
        WriteStartupLog( args );
      // Under a debugger there is no catch, so the debugger stops where the exception is thrown,
      // not at a message box.
      if ( Debugger.IsAttached )
      {
        // The using block disposes the game whether Run returns normally or throws.
        using ( ZalteVan game = new ZalteVan() )
          game.Run();
      }
      else
      {
        // Outside a debugger, any failure in construction or Run is turned into a log entry and a
        // message box, so the process does not end on an unhandled exception.
        try
        {
          using ( ZalteVan game = new ZalteVan() )
            game.Run();
        }
        catch ( Exception e )
        {
          // The exception goes to LogFile.Instance here even when the "log" switch was not given.
          LogFile.Instance.Log( e );
          // Blank lines separate this entry from whatever is logged next.
          LogFile.Instance.Log( "\r\n\r\n\r\n" );
          // The message is joined directly to the stack trace with no separator, under the caption
          // "Exception".
          System.Windows.Forms.MessageBox.Show( e.Message + e.StackTrace, "Exception" );
        }
      }
      // Reached after a normal exit or a caught exception; on the debugger path, an exception
      // skips this line.
      LogFile.Instance.Log( "Program Exited." );
    } // end Main
    #endregion // Main

    #region Private: WriteStartupLog
    /// <summary>
    /// Writes a header block of environment and assembly details; Main calls it only when
    /// GodMode.LogFile is set.
    /// </summary>
    private static void WriteStartupLog( string[] args )
    {
      // The time is captured once at the start so the entry reflects when logging began.
      DateTime now = DateTime.Now;
      LogFile.Instance.Log( "******************** New Game *******************" );
      LogFile.Instance.Log( "Current Directory: " + Environment.CurrentDirectory );
      LogFile.Instance.Log( "OS Version: " + Environment.OSVersion );
      // CodeBase gives the location the assembly was loaded from, as a URI string.
      LogFile.Instance.Log( "CodeBase: " + Assembly.GetExecutingAssembly().CodeBase );
      LogFile.Instance.Log( "Assembly Name: " + Assembly.GetExecutingAssembly().FullName );
      var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
      // The version is written as Major.Minor.Build.Revision, for example 1.2.0.7.
      LogFile.Instance.Log( String.Format( "Version: {0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision ) );
      // args may be empty, in which case no argument lines are written.
      if ( args != null )
        foreach ( var curArg in args )
          LogFile.Instance.Log( "Command Line Argument: '" + curArg + "'" );
      // Hour and minute are concatenated without zero padding, so 9:05 is logged as "9:5".
      LogFile.Instance.Log( "Time: " + now.Hour + ":" + now.Minute );
      // An empty entry closes the header block.
      LogFile.Instance.Log( "" );
    }
    #endregion // Private: WriteStartupLog
    #region Public: Handle Exception Message 
    /// <summary>
    /// Called when we need to handle an Exception.
    /// </summary>
    public static void ExceptionMessage( string message, System.Exception e )
    {
      // Unlike the handler in Main, the message box below shows the caller's text and e.Message
      // only, with no stack trace and no caption.
      LogFile.Instance.Log( e );
      LogFile.Instance.Log( "\r\n\r\n\r\n" );
      System.Windows.Forms.MessageBox.Show( message + ": " + e.Message );
    }
    /// <summary>
    /// Assigned in Main before the game runs and closed by ZalteVan_ContentDoneLoadingHandler; it
    /// is public, so other code can also reach the splash.
    /// </summary>
    public static Window LoadingWindow;
    #endregion // Public: Handle Exception Message 

    #region Private: Event Handlers

    /// <summary>
    /// The game argument is not used; the handler depends on Main having already assigned
    /// LoadingWindow.
    /// </summary>
    private static void ZalteVan_ContentDoneLoadingHandler( ZalteVan game )
    {
      // Closing the splash is the only thing that hides it; until this event fires, it stays on
      // screen over the starting game.
      LoadingWindow.Close();
    }
    #endregion

    #region Test: Victory WPF
    /// <summary>
    /// Opens a full 1024x768 borderless window that hosts a VictoryEditor filled with the sample
    /// data below.
    /// </summary>
    public static void TestVictoryWpf()
    {
      Window window = new Window()
      {
        Title = "Victory Editor",
        WindowStyle = System.Windows.WindowStyle.None,
        ResizeMode = System.Windows.ResizeMode.NoResize,
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
        ShowActivated = true,
        Height = 768.0,
        Width = 1024.0,
        Left = 0.0,
        Top = 0.0,

      };
      // Sample scenario with six victory hexes; Hill 513 at (33,2) and Hill 518 at (29,5) each
      // appear twice, worth 2 on turn 2 and 4 on turn 5, and kills are worth 1 for each team.
      const string smallVictory = @"
<CohScenarioVictoryData>
    <HexList>
      <VictoryHex>
        <Deactivated>false</Deactivated>
        <UnitMasterNamesThatCanScoreList />
        <Coord>
          <U>44</U>
          <V>11</V>
        </Coord>
        <TeamValuesList>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Allies</TeamName>
            <Value>1</Value>
          </TeamAndValue>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Axis</TeamName>
            <Value>1</Value>
          </TeamAndValue>
        </TeamValuesList>
        <OriginalTeamName>Allies</OriginalTeamName>
        <RemoveScoringUnit>false</RemoveScoringUnit>
        <CapsGainedWhenScoring>0</CapsGainedWhenScoring>
        <TurnsScored>
          <int>1</int>
          <int>2</int>
          <int>3</int>
          <int>4</int>
          <int>5</int>
        </TurnsScored>
        <Name>Hill 512 (West)</Name>
      </VictoryHex>
      <VictoryHex>
        <Deactivated>false</Deactivated>
        <UnitMasterNamesThatCanScoreList />
        <Coord>
          <U>42</U>
          <V>12</V>
        </Coord>
        <TeamValuesList>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Allies</TeamName>
            <Value>1</Value>
          </TeamAndValue>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Axis</TeamName>
            <Value>1</Value>
          </TeamAndValue>
        </TeamValuesList>
        <OriginalTeamName>Allies</OriginalTeamName>
        <RemoveScoringUnit>false</RemoveScoringUnit>
        <CapsGainedWhenScoring>0</CapsGainedWhenScoring>
        <TurnsScored>
          <int>1</int>
          <int>2</int>
          <int>3</int>
          <int>4</int>
          <int>5</int>
        </TurnsScored>
        <Name>Hill 512 (East)</Name>
      </VictoryHex>
      <VictoryHex>
        <Deactivated>false</Deactivated>
        <UnitMasterNamesThatCanScoreList />
        <Coord>
          <U>33</U>
          <V>2</V>
        </Coord>
        <TeamValuesList>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Allies</TeamName>
            <Value>2</Value>
          </TeamAndValue>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Axis</TeamName>
            <Value>2</Value>
          </TeamAndValue>
        </TeamValuesList>
        <OriginalTeamName>Allies</OriginalTeamName>
        <RemoveScoringUnit>false</RemoveScoringUnit>
        <CapsGainedWhenScoring>0</CapsGainedWhenScoring>
        <TurnsScored>
          <int>2</int>
        </TurnsScored>
        <Name>Hill 513</Name>
      </VictoryHex>
      <VictoryHex>
        <Deactivated>false</Deactivated>
        <UnitMasterNamesThatCanScoreList />
        <Coord>
          <U>33</U>
          <V>2</V>
        </Coord>
        <TeamValuesList>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Allies</TeamName>
            <Value>4</Value>
          </TeamAndValue>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Axis</TeamName>
            <Value>4</Value>
          </TeamAndValue>
        </TeamValuesList>
        <OriginalTeamName>Allies</OriginalTeamName>
        <RemoveScoringUnit>false</RemoveScoringUnit>
        <CapsGainedWhenScoring>0</CapsGainedWhenScoring>
        <TurnsScored>
          <int>5</int>
        </TurnsScored>
        <Name>Hill 513</Name>
      </VictoryHex>
      <VictoryHex>
        <Deactivated>false</Deactivated>
        <UnitMasterNamesThatCanScoreList />
        <Coord>
          <U>29</U>
          <V>5</V>
        </Coord>
        <TeamValuesList>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Allies</TeamName>
            <Value>2</Value>
          </TeamAndValue>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Axis</TeamName>
            <Value>2</Value>
          </TeamAndValue>
        </TeamValuesList>
        <OriginalTeamName>Allies</OriginalTeamName>
        <RemoveScoringUnit>false</RemoveScoringUnit>
        <CapsGainedWhenScoring>0</CapsGainedWhenScoring>
        <TurnsScored>
          <int>2</int>
        </TurnsScored>
        <Name>Hill 518</Name>
      </VictoryHex>
      <VictoryHex>
        <Deactivated>false</Deactivated>
        <UnitMasterNamesThatCanScoreList />
        <Coord>
          <U>29</U>
          <V>5</V>
        </Coord>
        <TeamValuesList>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Allies</TeamName>
            <Value>4</Value>
          </TeamAndValue>
          <TeamAndValue>
            <DeactivateOnScore>false</DeactivateOnScore>
            <TeamName>Axis</TeamName>
            <Value>4</Value>
          </TeamAndValue>
        </TeamValuesList>
        <OriginalTeamName>Allies</OriginalTeamName>
        <RemoveScoringUnit>false</RemoveScoringUnit>
        <CapsGainedWhenScoring>0</CapsGainedWhenScoring>
        <TurnsScored>
          <int>5</int>
        </TurnsScored>
        <Name>Hill 518</Name>
      </VictoryHex>
    </HexList>
    <KillsValueList>
      <TeamAndValue>
        <DeactivateOnScore>false</DeactivateOnScore>
        <TeamName>Axis</TeamName>
        <Value>1</Value>
      </TeamAndValue>
      <TeamAndValue>
        <DeactivateOnScore>false</DeactivateOnScore>
        <TeamName>Allies</TeamName>
        <Value>1</Value>
      </TeamAndValue>
    </KillsValueList>
    <PieceAndValueList />
  </CohScenarioVictoryData>";
      // The XML string is turned into a CohScenarioVictoryData instance by XmlStringerizer, and
      // the result is cast to that type.
      var victoryData = (CohScenarioVictoryData)XmlStringerizer.ToObject(smallVictory, typeof(CohScenarioVictoryData));
      // The editor receives both its host window and the data to edit.
      window.Content = new VictoryEditor( window, victoryData );
      // ShowDialog blocks the caller until the editor window is closed.
      window.ShowDialog();
    }
    #endregion
  } // end class Program
}
