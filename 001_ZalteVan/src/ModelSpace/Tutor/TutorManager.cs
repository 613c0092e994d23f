/*
 * Runs in-game tutorial overlays. Initialize picks a fixed sequence of tutorial steps by exact
 * scenario file name, attaches images loaded through the content manager, and switches game
 * options for the tutorial. On each frame, Update either retires the step on screen (through its
 * Next button or its own finish condition) or scans the unfinished steps in list order and starts
 * the first whose start condition holds against the shared Context. Finished steps are pushed onto
 * a stack so the Previous button can reopen the latest one. Draw renders the active step's box,
 * title, image, text lines and buttons, and does nothing until Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using ZalteVan.DORVADEX.Buttons;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.DORVADEX.XNA.Printing;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Command;
using ZalteVan.Controllers.GameStates.Machine;

namespace ZalteVan.ModelSpace.Tutor
{
	/// <summary>
	/// The tutorial titles and messages below are literal strings in code, and this attribute marks
	/// the class's strings as not meant for localization.
	/// </summary>
	[System.ComponentModel.Localizable(false)]
	public class TutorManager
	{
		/// <summary>
		/// Static, so every TutorManager instance shares one Context; Initialize overwrites it, and
		/// it is the argument passed to every step's start, finish and starting-action delegate.
		/// </summary>
		protected static Context Context = null;
		/// <summary>
		/// Holds the Next and Previous buttons of the step on screen; it is null until Initialize
		/// builds a fresh manager, which is why Clear checks for null.
		/// </summary>
		public Button4Manager ButtonManager = null;
		/// <summary>
		/// Every step for the loaded scenario, in the order they were added; Update scans this
		/// order, so an earlier step whose condition holds always wins over a later one.
		/// </summary>
		protected List<Tutor> Tutors = new List<Tutor>();
		/// <summary>
		/// Steps finished so far, with the most recently finished step on top; the Previous button
		/// pops from here, and the final step of each tutorial compares its count with
		/// Tutors.Count.
		/// </summary>
		protected Stack<Tutor> DoneTutors = new Stack<Tutor>();
		/// <summary>
		/// The step currently shown, or null while Update is looking for the next step to start;
		/// Draw renders only this step.
		/// </summary>
		protected Tutor CurrentTutor = null;
		/// <summary>
		/// Set at the start of Initialize; Update and Draw return at once while it is false, so
		/// nothing touches the null ButtonManager or the unset Context.
		/// </summary>
		private bool Initialized = false;
		/// <summary>
		/// Remembers whether the classic AP rule was on before Initialize switched to the
		/// persistent rule, so EndTutorial can put it back.
		/// </summary>
		private bool WasUsingClassicAPs = false;

		/// <summary>
		/// True whenever any steps are loaded, including after every step has been finished,
		/// because finished steps stay in Tutors and are only flagged Done.
		/// </summary>
		public bool IsRunning { get { return Tutors.Count > 0; } }

		public TutorManager()
		{
		}

		/// <summary>
		/// Resets all progress: the step list, the finished stack, the current step and any buttons
		/// on screen. After this, Update returns early because both collections are empty.
		/// </summary>
		public void Clear()
		{
			Tutors.Clear();
			DoneTutors.Clear();
			CurrentTutor = null;
			// ButtonManager stays null until Initialize has run, so Clear can be called safely
			// before that.
			if ( ButtonManager != null )
			{
				ButtonManager.Clear();
			}
		}

		/// <summary>
		/// Builds the step list for one scenario. The scenario name is matched exactly against
		/// three tutorial file names; any other name leaves the list empty and returns before the
		/// game options are changed. Initialized becomes true either way, so Update and Draw start
		/// running but find nothing to show.
		/// </summary>
		public void Initialize(Button4Manager buttonManager, ContentManager content, GraphicsDevice device, Context context, string scenarioName)
		{
			Initialized = true;

			// Stored in the static field, so the Context set by the most recent Initialize call is
			// the one every instance's criteria see.
			Context = context;

			// The Next and Previous buttons of every step are added to this new manager.
			ButtonManager = new Button4Manager(content, device);

			// Tutorial images are loaded by asset name and attached to individual steps through
			// their Image property; Draw centres them under the title.
			Texture2D tAP = content.Load<Texture2D>("Textures/Tutor/TutorAPs");
			Texture2D tBackMove = content.Load<Texture2D>("Textures/Tutor/TutorBackwardMove");
			Texture2D tCamPan = content.Load<Texture2D>("Textures/Tutor/TutorCameraPan");
			Texture2D tCamTilt = content.Load<Texture2D>("Textures/Tutor/TutorCameraTilt");
			Texture2D tMove = content.Load<Texture2D>("Textures/Tutor/TutorMove");
			content.Load<Texture2D>("Textures/Tutor/TutorMove2");
			Texture2D tRnf = content.Load<Texture2D>("Textures/Tutor/TutorRnf");
			Texture2D tSel = content.Load<Texture2D>("Textures/Tutor/TutorSelectUnit");
			Texture2D tSummary = content.Load<Texture2D>("Textures/Tutor/TutorSummary");
			Texture2D tVictory = content.Load<Texture2D>("Textures/Tutor/TutorVictory");

			Texture2D tAttackHit = content.Load<Texture2D>("Textures/Tutor/TutorAttackHit");
			Texture2D tAttackResult = content.Load<Texture2D>("Textures/Tutor/TutorAttackResult");
			Texture2D tCapsExplaination = content.Load<Texture2D>("Textures/Tutor/TutorCaps");
			Texture2D tConvertCaps = content.Load<Texture2D>("Textures/Tutor/TutorCapsToAps");
			Texture2D tConvertToBonus = content.Load<Texture2D>("Textures/Tutor/TutorCapsToRollBonus");
			Texture2D tDamageTutorial = content.Load<Texture2D>("Textures/Tutor/TutorDamaged");
			Texture2D tForwardArc = content.Load<Texture2D>("Textures/Tutor/TutorForward");
			Texture2D tImmobileTutorial = content.Load<Texture2D>("Textures/Tutor/TutorImmobileUnits");
			Texture2D tImpossibleShot = content.Load<Texture2D>("Textures/Tutor/TutorImpossibleShot");
			Texture2D tLosExplanation = content.Load<Texture2D>("Textures/Tutor/TutorLOS");
			Texture2D tPivot = content.Load<Texture2D>("Textures/Tutor/TutorPivot");
			Texture2D tPreAttack = content.Load<Texture2D>("Textures/Tutor/TutorPreAttack");
			Texture2D tRallyIcon = content.Load<Texture2D>("Textures/Tutor/TutorRally");
			Texture2D tUnitAttributes = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes");
			Texture2D tAttackCost = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes_AttackCost");
			Texture2D tBlueAttack = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes_BlueAttack");
			Texture2D tBonusMoves = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes_BonusMoves");
			Texture2D tFlankDefense = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes_FlankDef");
			Texture2D tForwardDefense = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes_ForwardDef");
			Texture2D tMoveCost = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes_MoveCost");
			Texture2D tRange = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes_Range");
			Texture2D tRedAttack = content.Load<Texture2D>("Textures/Tutor/TutorUnitAttributes_RedAttack");
			Texture2D tStart = content.Load<Texture2D>("Textures/Tutor/TutorStart");

			Texture2D tHidden1 = content.Load<Texture2D>("Textures/Tutor/HiddenUnit");
			Texture2D tHide = content.Load<Texture2D>("Textures/Tutor/HideButton");
			Texture2D tPlayCard = content.Load<Texture2D>("Textures/Tutor/PlayACard");
			Texture2D tPlayCard2 = content.Load<Texture2D>("Textures/Tutor/PlayACard2");
			Texture2D tSameGroup = content.Load<Texture2D>("Textures/Tutor/TutorGroup1");
			Texture2D tSameGroup2 = content.Load<Texture2D>("Textures/Tutor/TutorGroup2");
			Texture2D tSameGroup3 = content.Load<Texture2D>("Textures/Tutor/TutorGroup3");
			Texture2D tQuality = content.Load<Texture2D>("Textures/Tutor/TutorQuality");
			Texture2D tUnhide = content.Load<Texture2D>("Textures/Tutor/UnhideButton");
			Texture2D tLoadButton = content.Load<Texture2D>("Textures/Tutor/TutorLoadBtn");
			content.Load<Texture2D>("Textures/Tutor/TutorBonusMove2");
			Texture2D tUnloadedUnit = content.Load<Texture2D>("Textures/Tutor/TutorUnloadedUnit");
			Texture2D tEntrench = content.Load<Texture2D>("Textures/Tutor/TutorEntrenchBtn");
			Texture2D tHastyUnit = content.Load<Texture2D>("Textures/Tutor/TutorHastyDefenseUnit");
			Texture2D tSmokeButton = content.Load<Texture2D>("Textures/Tutor/TutorSmokeBtn");
			Texture2D tSmoke1 = content.Load<Texture2D>("Textures/Tutor/TutorSmoke");
			Texture2D tSmoke2 = content.Load<Texture2D>("Textures/Tutor/TutorSmokeBlock");
			Texture2D tSmoke3 = content.Load<Texture2D>("Textures/Tutor/TutorSmoke2");
			Texture2D tBonusMove1 = content.Load<Texture2D>("Textures/Tutor/TutorBonusMove1");
			Texture2D tSkipBonusMove = content.Load<Texture2D>("Textures/Tutor/TutorSkipBonusMoveBtn");
			Texture2D tBonusTruckMove = content.Load<Texture2D>("Textures/Tutor/TutorBonusMoveTruck2");
			Texture2D tUnloadButton = content.Load<Texture2D>("Textures/Tutor/TutorUnloadBtn");

			// Width of the message area in pixels; it is passed to every step and used by Draw to
			// centre the title, image and buttons.
			int width = 450;
			SpriteFont reportFont = FontManager.ReportFont;
			// Places the box's left edge so that its right border ends 128 pixels from the screen
			// edge: Draw extends the box 64 pixels past pos.X + width, so the right edge is W -
			// 128 - 64 - 450 + 450 + 64 = W - 128. For a 1280-wide viewport, pos.X is 638 and the
			// box spans 574 to 1152, starting 150 pixels down.
			Vector2 posAdd = new Vector2( device.Viewport.Width - 128 - 64 - width, 150 );

			// Only Tutors is emptied here; DoneTutors and CurrentTutor are reset by Clear.
			Tutors.Clear();

			// PARTISANS TUTORIAL

			if ( scenarioName == "1. Partisans Tutorial.scenario" )
			{
				// Each step takes a scenario name, a title, a start condition on Context, an
				// optional fourth condition, a font, the message text, the box position and the
				// width. An always-true start condition means the step appears as soon as every
				// earlier step is finished.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Conflict of Heroes Tutorial"
					, new Tutor.Criteria( x => true )
					, null
					, reportFont
					, "Welcome to the 'Conflict of Heroes' Tutorial.  This box will contain messages intended to help you play your first few games of 'Conflict of Heroes.'  Press 'Next' above whenever you are ready to see the next step in the tutorial."
					, posAdd
					, width){ Image = tStart} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Move Around the Map"
					, new Tutor.Criteria( x => true )
					, null
					, reportFont
					, "Left-click and drag to pan the map.  You can also use the arrow keys or the A-W-D-S keys to scroll the map, or move the mouse near the edge of the screen."
					, posAdd
					, width){ Image = tCamPan} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Adjust the Camera"
					, new Tutor.Criteria( x => true )
					, null
					, reportFont
					, "Right-click and drag to adjust camera angles.  Use the mouse-wheel or the <page up>/<page down> keys to zoom in and out.  Combine mouse-wheel and <page> keys with CTRL to rotate, with ALT to tilt, or with SHIFT to adjust camera height."
					, posAdd
					, width){ Image = tCamTilt} );

				// This step and the next appear only while the game state machine is in
				// reinforcement setup. Because Update scans every unfinished step, if the game has
				// already moved on to player input, the later player-input steps can be shown
				// first and these two wait until a reinforcement phase comes round.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Place Reinforcements"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.ReinforcementSetup
					, null
					, reportFont
					, "Reinforcements may be available to players at the start of any game round.  To place the reinforcements available to you now, right-click on any of the blinking blue hexes.  You can control the facing that reinforcements have when they enter the map: the direction of the mouse cursor determines the direction of the newly placed unit."
					, posAdd
					, width){ Image = tRnf} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Place All Reinforcements"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.ReinforcementSetup
					, null
					, reportFont
					, "Continue to place reinforcements until all units are placed.  You can undo a placement with the 'Undo' button at the left."
					, posAdd
					, width){ Image = tRnf} );

				// Steps with this condition appear once the state machine reaches player input, in
				// list order, one per Next press.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Goal of Conflict of Heroes"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.PlayerInput
					, null
					, reportFont
					, "In most 'Conflict of Heroes' firefights there are two goals:  occupy the victory hexes and destroy as many enemy units as possible."
					, posAdd
					, width){ Image = tVictory} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Score"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.PlayerInput
					, null
					, reportFont
					, "The scores for the Germans and Russians are displayed in the upper right corner of the screen."
					, posAdd
					, width){ Image = tVictory} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Scenario Notes"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.PlayerInput
					, null
					, reportFont
					, "You can read notes on the scenario you are playing by clicking on the commander icon at the top-right corner of the screen.  The notes contain information on scenario goals, scoring criteria, reinforcements, artillery strikes, and so forth."
					, posAdd
					, width){ Image = tSummary} );

				// The fourth condition, a selected piece existing, lets this step end by itself
				// once the player picks a unit. The starting action runs once, just before the
				// buttons are added: it executes an end-activation command and then activates a
				// null unit, so the player must make a fresh selection.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Selecting a Unit"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.PlayerInput
					, x => x.MovingPiece != null
					, reportFont
					, "Left-click on one of your units to select it."
					, posAdd
					, width){ Image = tSel, StartingAction = c => { new EndActivation_Command().Execute(); new ActivateUnit_Command(null).Execute(); } } );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Taking an Action"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.PlayerInput
					, null
					, reportFont
					, "Players are allowed to take one action with the selected unit, such as a move or attack.  Players alternate taking actions with units -- the Germans might move one unit, then the Russians might fire with one unit, then the Germans might move one unit again, and so forth.  Play continues like this until both players have passed their turns consecutively and the round comes to an end."
					, posAdd
					, width) );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Game End"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.PlayerInput
					, null
					, reportFont
					, "Games last a certain number of rounds indicated by the number of clock icons at the top of the screen.  When all the clocks are filled the game comes to an end and the player with the greatest number of victory points is the winner."
					, posAdd
					, width));

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Side Mouse Buttons"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.PlayerInput
					, null
					, reportFont
					, "If your mouse has side buttons, you can also use these to cycle through your units that have not yet finished moving this round."
					, posAdd
					, width));

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Action Points"
					, x => x.GameScene.GameSceneStateMachine.CurrentState == (int)CohMachineFactory.States.PlayerInput
					, null
					, reportFont
					, "Each of your units begins the round with a certain number of Action Points (APs).  You spend action points to move, attack, rally, and on many other types of unit actions."
					, posAdd
					, width){ Image = tAP} );

				// From here on, most steps need a human active player with a selected piece. If
				// the player has no unit selected, these steps stay pending and the box disappears
				// until a selection is made.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Move a Unit"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "When a unit is selected, the hexes to which the unit can move are highlighted in blinking blue.  Right-click on one of the blue hexes to move the selected unit.  Units move and change facing simultaneously.  The orange arrow and mouse cursor indicate not only where the unit will move but which facing it will have after it moves there."
					, posAdd
					, width){ Image = tMove} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Immobile Units"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "Sometimes units cannot move because they have certain damage conditions, or they do not have enough APs remaining to move."
					, posAdd
					, width){ Image = tImmobileTutorial} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Movement Costs"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "It usually costs more APs for a unit to move backward, uphill, or into difficult terrain.  The terrain tooltip in the bottom right-hand-corner of the screen indicates any additional movement costs and defensive bonuses associated with the terrain under the mouse cursor.  Terrain AP costs for movement are divided into three types:  foot, wheel, and tread."
					, posAdd
					, width){ Image = tBackMove} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Pivot a Unit"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "When a unit is selected, it may pivot in place as an action.  Move the mouse outside of the blinking blue movement area and right-click to pivot the unit so that it is facing toward the location on which you clicked.  You will not be able to pivot if the mouse is already facing in this direction.  The orange arrowhead in the hex adjacent to the unit indicates the direction toward which it will pivot if you click.  Pivoting uses 1 AP."
					, posAdd
					, width){ Image = tPivot} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Line of Sight"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "When a unit is selected, the hexes that it can see in its forward direction are highlighted in yellow.  Hexes in its long attack range are highlighted in a fainter shade of yellow.  Units that have enough APs can attack enemies in these yellow hexes."
					, posAdd
					, width){ Image = tLosExplanation} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Thinking About Attacking Enemy Units"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "If you mouse-over an enemy unit within the yellow forward hexes seen by the selected unit, the chance your selected unit can hit the target is shown on the screen."
					, posAdd
					, width){ Image = tPreAttack} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Thinking About Attacking Enemy Units"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "If you cannot hit the target at all, you'll be informed that this is an 'Impossible Shot.'"
					, posAdd
					, width){ Image = tImpossibleShot} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Attacking Enemy Units"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "Left-click to attack an enemy unit.  The results will be displayed as text floating above the unit and in the report at the bottom of the screen."
					, posAdd
					, width){ Image = tAttackResult} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Successful Attacks"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "If the attack is successful, the unit will be damaged or destroyed.  Indication of the damage will be shown in red text near the damaged unit.  Damaged units are marked with a damage marker.  If the attack misses, the target suffers no adverse effects."
					, posAdd
					, width){ Image = tAttackHit} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Command Action Points"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "Each player has a pool of Command Action Points or CAPs.  CAPs represent the influence of leadership on the maneuvers and outcome of battlefield actions."
					, posAdd
					, width){ Image = tCapsExplaination} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Command Action Points:  CAPs to APs"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "You can spend CAPs to increase the Action Points (APs) of the selected unit.  Click on the 'CAPs to APs' button to spend one CAP and increase the APs of the selected unit by one."
					, posAdd
					, width){ Image = tConvertCaps} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Command Action Points:  CAPs to Roll Bonus"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "You can also convert CAPs into a Roll Bonus by pressing the 'Roll Bonus' button at the upper-left corner of the screen.  Having a Roll Bonus will increase the odds of success for your next attack or rally check."
					, posAdd
					, width){ Image = tConvertToBonus} );

				// Shown only when the selected piece has fewer hit points than its maximum. If no
				// unit is damaged during play, this step and the next one stay unfinished.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Damage"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null && x.MovingPiece.Hp() < x.MovingPiece.MaxHp()
					, null
					, reportFont
					, "The unit you have selected is damaged.  There are different types of unit damage.  You can see the type of damage on the unit tooltip."
					, posAdd
					, width){ Image = tDamageTutorial} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Rallying Damaged Units"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null && x.MovingPiece.Hp() < x.MovingPiece.MaxHp()
					, null
					, reportFont
					, "You can press the Rally button to attempt to heal damaged units.  Rallying costs 5APs.  Units cannot rally under certain adverse conditions, such as when they are in the same hex as an enemy.  Some damage conditions cannot be rallied.  Rallying does not guarantee that the damage condition will be healed: the unit has to succeed on a check for the rally to be successful.  Units in a hex that provides defensive cover or in a hex with friendly, undamaged units get bonuses to their rally check."
					, posAdd
					, width){ Image = tRallyIcon} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Attributes"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "Each unit has a variety of attributes that determine its capacity to move, fight, and defend itself.  When you select or mouse-over a unit, the attributes of the unit are displayed near the bottom of the screen."
					, posAdd
					, width){ Image = tUnitAttributes} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Attributes:  Attack Strength vs. Unarmored"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "Each unit has two types of attack strengths.  The red attack number represents the firepower the unit has against soft or unarmored targets, such as infantry.  To score a hit against an unarmored unit the attacker rolls two six-sided 'dice' and then adds his unarmored attack strength and compares the result to the defender's unarmored defense.  If the attack result equals or exceeds the defense result, the result of the attack is a hit."
					, posAdd
					, width){ Image = tRedAttack} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Attributes:  Attack Strength vs. Armored"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "The blue attack number represents a unit's attack strength versus armored opponents, such as tanks or the fronts of certain guns.  Hits are scored with armored strength in the same way as with unarmored:  two six-sided dice plus attack strength compared to the defender's armored defense."
					, posAdd
					, width){ Image = tBlueAttack} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Attributes:  Cost to Attack"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "This is the amount of APs a unit expends whenever it attacks."
					, posAdd
					, width){ Image = tAttackCost} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Attributes:  Range"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "This number represents the range, in hexes, at which the unit can attack with no penalty.  Units can attack to a distance of twice this value at a penalty of -2 to their attack roll.  Units may not attack at all beyond this long range distance."
					, posAdd
					, width){ Image = tRange} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Attributes:  Forward Defense"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "This is the defense type (red or blue) and defensive strength used for attacks originating from an attacker in the unit's forward arc."
					, posAdd
					, width){ Image = tForwardDefense} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Forward Arc"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "Here's a diagram showing a unit's forward arc.  Any attack not origininating from an attacker in the forward arc is made against the flank of this unit."
					, posAdd
					, width){ Image = tForwardArc} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Attributes:  Flank Defense"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "This is the defense type (red or blue) and defensive strength used for attacks originating from the side or rear of a unit."
					, posAdd
					, width){ Image = tFlankDefense} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Attributes:  Move Cost"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "Move Cost is the number of APs a unit spends whenever it moves.  Moving into difficult terrain or moving backward may raise the AP cost of a move."
					, posAdd
					, width){ Image = tMoveCost} );

				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "Unit Attributes:  Bonus Move(s)"
					, x => x.ActivePlayer != null && x.ActivePlayer.IsHuman && x.MovingPiece != null
					, null
					, reportFont
					, "Certain units -- such as trucks or armor -- may receive bonus moves under certain conditions.  Armor can generally take bonus moves forward along any clear type of terrain.  Trucks generally only get their bonus moves along roads."
					, posAdd
					, width){ Image = tBonusMoves} );

				// Appears only when every other step is finished. DoneTutors never holds a step
				// twice, because every push is guarded by Done, so its count equals the number of
				// finished steps; with the 38 Partisans steps, this final step starts once 37 are
				// done. If a condition-gated step never triggers, this step is never reached.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "End of 'Partisans' Tutorial"
					, new Tutor.Criteria( x => DoneTutors.Count == Tutors.Count - 1 )
					, null
					, reportFont
					, "This ends the Partisans tutorial.  Please see our other tutorial firefights to learn about advanced features such as group movement, artillery strikes, smoke, and hidden units."
					, posAdd
					, width){ Image = tStart} );
			}
			// GAP TUTORIAL
			else if ( scenarioName == "2. The Gap Tutorial.scenario" )
			{
				// The Gap sequence has 13 steps, mostly always-true, so they run in list order as
				// Next is pressed; the hiding steps wait for a selected piece that passes the
				// relevant command check.
				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Conflict of Heroes Tutorial"
					, new Tutor.Criteria( x => true )
					, null
					, reportFont
					, "Welcome to the 'Conflict of Heroes' Tutorial for the firefight 'The Gap.'  This tutorial will cover special actions, hidden units, cautious movement, group movement and fire, and unit quality.  "
					, posAdd
					, width){ Image = tStart} );

				// The Hide_Command is built only to ask CanDo for the selected piece and is never
				// executed, so evaluating this condition on each scanning frame does not hide
				// anything.
				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Hidden Units"
					, x => x.MovingPiece != null && new Hide_Command( x.MovingPiece ).CanDo()
					, null
					, reportFont
					, "Hidden units are marked with a green tree icon.  Hidden units are normally invisible to the enemy.  Hidden units can be detected when enemy units approach too close.  A hidden unit in open terrain is spotted when enemies approach within two hexes.  A hidden unit in terrain with cover can be spotted only when the enemy enters its hex."
					, posAdd
					, width){ Image = tHidden1} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Hidden Units:  Hiding and Moving"
					, x => x.MovingPiece != null && new Hide_Command( x.MovingPiece ).CanDo()
					, null
					, reportFont
					, "An undamaged squad can choose to hide from the enemy when it is out of sight of the enemy and when it can pay the cost of 7 APs.  Hidden units can move, but pay an increased cost:  +3 APs to move into a hex with cover, +5 APs to move into a clear hex."
					, posAdd
					, width){ Image = tHide} );

				// Uses the Unhide_Command check instead, so this appears once a selected piece is
				// able to unhide.
				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Hidden Units:  Unhiding"
					, x => x.MovingPiece != null && new Unhide_Command( x.MovingPiece ).CanDo()
					, null
					, reportFont
					, "A unit can elect to unhide by pressing the gray action button marked with a tree icon.  You can choose to unhide a unit if you wish to have the unit move at a normal movement cost, for instance.  Hiding units that fire or become damaged will also become unhidden."
					, posAdd
					, width){ Image = tUnhide} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Special Actions"
					, x => true
					, null
					, reportFont
					, "Players can perform 'special actions' such as 'Command Action,' 'Defuse Land Mine,' and 'Sniper.'  The special actions that are available for use are displayed at the left of the screen; you can mouse-over them to read a description of what they do, and left-click on them to use them.  In general, use of a special action constitutes your entire turn."
					, posAdd
					, width){ Image = tPlayCard} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Special Actions"
					, x => true
					, null
					, reportFont
					, "Use of some special actions will require you to choose a hex or a unit.  The mouse-cursor will change to show whether the hex or unit to which the cursor is pointing is a valid choice.  If you change your mind and decide not to use the special action while picking a hex or unit, you can press the 'Cancel' button in the upper-left to cancel the action."
					, posAdd
					, width){ Image = tPlayCard2} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Group Movement:  Selection"
					, x => true
					, null
					, reportFont
					, "Players can select multiple units and move them all in the same action.  To form a group, hold down the SHIFT key while clicking on a new unit or on a unit adjacent to a unit that's already been selected.  Holding the SHIFT key will allow you to select multiple units and to form a group."
					, posAdd
					, width){ Image = tSameGroup} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Group Movement:  Movement"
					, x => true
					, null
					, reportFont
					, "In every group there is always one actively moving unit highlighted with an orange cursor.  You can switch among members of the group by left-clicking group members.  Note that a regular left-click on a unit that is not a member of the group will disband the group."
					, posAdd
					, width){ Image = tSameGroup2} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Group Movement:  Equalization of APs"
					, x => true
					, null
					, reportFont
					, "After a group performs an action, all members of the group will have their APs reduced to the number of APs of the member of the group with the fewest APs remaining."
					, posAdd
					, width){ Image = tSameGroup2} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Group Movement:  Split Groups"
					, x => true
					, null
					, reportFont
					, "If a group ever becomes discontinuous (due to movement or to the destruction of a unit, you will only be able to move one section of a group before your turn ends.  This can be remedied when the group is moved together to close the gap between units."
					, posAdd
					, width){ Image = tSameGroup2} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Group Movement:  Firing"
					, x => true
					, null
					, reportFont
					, "If you fire with the active unit of a group, any member of the group in the active unit's hex, or in an adjacent hex, that has enough APs remaining to fire and that has line-of-sight to the target will contribute a +1 to the active unit's attack.  Members of the group that do not meet these criteria do not contribute to the attack."
					, posAdd
					, width){ Image = tSameGroup3} );

				Add(new Tutor(
					"2. The Gap Tutorial.scenario"
					, "Unit Quality"
					, x => true
					, null
					, reportFont
					, "Units have quality levels ranging from 'green' to 'elite.'  Quality modifies unit attributes, such as attack strength, fire cost, the roll to rally, and so forth.  The effect of quality is automatically included in the unit statistics displayed on the unit tooltip bar."
					, posAdd
					, width){ Image = tQuality} );

				// Ready when the other 12 Gap steps are finished, using the same count rule as the
				// Partisans ending. The scenario-name argument does not affect that rule or when
				// the step is shown.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "End of 'The Gap' Tutorial"
					, new Tutor.Criteria( x => DoneTutors.Count == Tutors.Count - 1 )
					, null
					, reportFont
					, "This ends The Gap tutorial."
					, posAdd
					, width){ Image = tStart} );
			}
			
			// THE MONSTERS
			else if ( scenarioName == "5. The Monsters Tutorial.scenario" )
			{
				// The Monsters sequence has 14 steps, most of them gated on what the selected
				// piece can do at the moment, so their order on screen follows play rather than
				// list order.
				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Conflict of Heroes Tutorial"
					, new Tutor.Criteria( x => true )
					, null
					, reportFont
					, "Welcome to the 'Conflict of Heroes' Tutorial for the firefight 'The Monsters.'  This tutorial will cover smoke, vehicle movement, loading and unloading units onto vehicles.  "
					, posAdd
					, width){ Image = tStart} );

				// A SmokeLocation_Command is built with a new Random and no target, only so CanDo
				// can report whether the selected piece could fire smoke; it is never executed
				// here.
				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Firing Smoke"
					, x => x.MovingPiece != null && new SmokeLocation_Command( new Random(), x.MovingPiece, null ).CanDo()
					, null
					, reportFont
					, "Some units, such as German pioneers and certain mortar units, can fire smoke.  Some tanks and guns might also fire smoke depending on the firefight.  When a unit that can fire smoke is moving, the 'Smoke' button will be displayed.  After you press this button you will be prompted to select a hex which the currently moving unit can target and that is in-range of its smoke."
					, posAdd
					, width){ Image = tSmokeButton} );

				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Defensive Smoke"
					, x => x.MovingPiece != null && new SmokeLocation_Command( new Random(), x.MovingPiece, null ).CanDo()
					, null
					, reportFont
					, "Smoke provides a defensive bonus for units in hexes containing smoke, or when the attacker is firing out of a hex containing smoke.  The smoke defensive penalty is cumulative, so that a unit firing out of smoke into a hex containing smoke incurs both smoke penalties.  Try to place some smoke now."
					, posAdd
					, width){ Image = tSmoke3} );

				// Appears once any coordinate on the map blocks sight at some height, which the
				// next step's text relates to newly placed smoke.
				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Smoke Levels 1 and 2"
					, x => x.HexMap.AllCoord.Any( c => x.HexMap.DoesBlockSightAnyHeight(c) )
					, null
					, reportFont
					, "Smoke that is newly placed is called 'Level 2 Smoke.'  Level 2 Smoke blocks line-of-sight and provides a +2 defensive bonus.  The turn after smoke is placed the smoke thins and becomes 'Level 1 Smoke' which does not block line-of-sight but does provide a +1 defensive bonus to all attacks made into, out of, and through the Level 1 Smoke.  This bonus is cumulative for multiple smokes."
					, posAdd
					, width){ Image = tSmoke1} );

				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Smoke and Line-of-Sight"
					, x => x.HexMap.AllCoord.Any( c => x.HexMap.DoesBlockSightAnyHeight(c) )
					, null
					, reportFont
					, "Level 2 smoke blocks line-of-sight.  In the diagram above, the hexes marked with an 'X' cannot be seen by the German tank because of the obscuring effects of the smoke in the next directly in front of it."
					, posAdd
					, width){ Image = tSmoke2} );

				// Shown when the selected piece moves with the tracked terrain move type; the
				// wheeled variant further down uses the wheel move type instead.
				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Bonus Movement"
					, x => x.MovingPiece != null && x.MovingPiece.Mover.GetTerrainMoveType() == TerrainMoveType.TankTerrain
					, null
					, reportFont
					, "Vehicles may receive bonus movement if they are moving through the proper terrain.  Treaded vehicles, such as tanks, receive their bonus movement as long as they are moving through clear terrain and not moving uphill.  When a unit is receiving bonus movement the word 'BONUS' appears over the unit along with the number of bonus moves remaining.  You will be prompted to move the unit.  You cannot take any other actions during bonus movement."
					, posAdd
					, width){ Image = tBonusMove1} );

				// Appears only while the selected piece is in the middle of a bonus move.
				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Ending Bonus Movement"
					, x => x.MovingPiece != null && x.MovingPiece.Mover.IsMakingBonusMove()
					, null
					, reportFont
					, "If you do not wish to take any further bonus moves, you may click on the button shown above, or press the spacebar."
					, posAdd
					, width){ Image = tSkipBonusMove} );

				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Wheeled Bonus Movement"
					, x => x.MovingPiece != null && x.MovingPiece.Mover.GetTerrainMoveType() == TerrainMoveType.WheelTerrain
					, null
					, reportFont
					, "Units with wheels, such as trucks or wagons, receive bonus movement only along roads."
					, posAdd
					, width){ Image = tBonusTruckMove} );

				// True when any piece on the selected piece's team passes the Load_Command check
				// with the selected piece; each candidate gets a throwaway command that is only
				// queried with CanDo.
				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Loading Units"
					, x => x.MovingPiece != null && x.PieceManager.GetPiecesOnTeam( x.MovingPiece.TeamName ).Any( c => ( new Load_Command( x.MovingPiece, c ) ).CanDo() )
					, null
					, reportFont
					, "Some units, such as guns and infantry squads, can be loaded onto vehicles.  When a unit that can be loaded is in the hex with a vehicle that can transport it is currently moving, then the load unit button should appear."
					, posAdd
					, width){ Image = tLoadButton} );

				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Loading Units"
					, x => x.MovingPiece != null && x.PieceManager.GetPiecesOnTeam( x.MovingPiece.TeamName ).Any( c => ( new Load_Command( x.MovingPiece, c ) ).CanDo() )
					, null
					, reportFont
					, "Vehicles can only carry one unit.  Loading or a unit costs a number of APs equal to the unit's normal movement cost.  Once loaded the unit and the vehicle carrying it move together as though using the group movement rules."
					, posAdd
					, width){ Image = tUnloadedUnit} );

				// Keys on the selected piece's carry list being non-empty, so it appears when a
				// loaded vehicle is selected.
				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Unloading Units"
					, x => x.MovingPiece != null && x.MovingPiece.Carrier.GetCarryList().Any()
					, null
					, reportFont
					, "When you have selected a vehicle that is carrying a unit, you may unload that unit by pressing the unload unit button.  Unloading a unit costs a number of APs equal to the normal movement cost of the unit to be unloaded."
					, posAdd
					, width){ Image = tUnloadButton} );

				// The first hasty-defense step waits until the selected piece could entrench; the
				// second waits until a selected piece actually has HastyDefense set.
				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Hasty Defense"
					, x => x.MovingPiece != null && new HastyDefense_Command( x.MovingPiece ).CanDo()
					, null
					, reportFont
					, "Undamaged infantry and guns can entrench themselves and create a hasty defense which gives them a defensive bonus during a firefight.  It costs 7 APs for a unit to create a hasty defense.  Press the 'Hasty Defense' button to create a hasty defense."
					, posAdd
					, width){ Image = tEntrench} );

				Add(new Tutor(
					"5. The Monsters Tutorial.scenario"
					, "Hasty Defense"
					, x => x.MovingPiece != null && x.MovingPiece.HastyDefense
					, null
					, reportFont
					, "When a unit is in a hasty defense the icon depicted above appears over the unit.  Units in a hasty defense will end the defense if they move or pivot."
					, posAdd
					, width){ Image = tHastyUnit} );

				// Ready when the other 13 Monsters steps are finished, by the same DoneTutors
				// count rule.
				Add(new Tutor(
					"1. Partisans Tutorial.scenario"
					, "End of 'The Monsters' Tutorial"
					, new Tutor.Criteria( x => DoneTutors.Count == Tutors.Count - 1 )
					, null
					, reportFont
					, "This ends 'The Monsters' tutorial.  If you have further questions, please consult the in-game manual that you can open using the '?' button at the right, or visit the game forum at www.gameforum.example."
					, posAdd
					, width){ Image = tStart} );
			}
			else
			{
				// Any other scenario ends here with no steps, so IsRunning is false and the option
				// changes below are skipped.
				Tutors.Clear();
				return;
			}

			// Reached only for the three tutorial scenarios. The classic-AP flag must be read
			// before SetPersistentApsRule is called; reading it afterwards would record the
			// persistent rule and EndTutorial could not restore the player's choice.
			OptionManager.Instance.SetDifficultyToEasiest();
			WasUsingClassicAPs = OptionManager.Instance.ClassicAps();
			OptionManager.Instance.SetPersistentApsRule();
		}

		/// <summary>
		/// Puts back the classic AP rule if it was active when Initialize ran. Difficulty is not
		/// restored here, and nothing happens if Initialize returned early, because the flag was
		/// never set.
		/// </summary>
		public void EndTutorial()
		{
			if ( WasUsingClassicAPs )
			{
				OptionManager.Instance.SetClassicApsRule();
			}
		}

		protected void Add(Tutor tutor)
		{
			Tutors.Add(tutor);
		}

		/// <summary>
		/// Per-frame driver with two modes. While a step is on screen, it waits for that step to be
		/// finished. Otherwise, it looks for the next step to start.
		/// </summary>
		public void Update(GameTime gameTime, XnaInput input)
		{
			if ( !Initialized )
				return;

			// Returns when no tutorial steps are loaded, for example after Clear or for a
			// non-tutorial scenario.
			if ( Tutors.Count == 0 && DoneTutors.Count == 0 )
				return;

			// Buttons are polled before the state checks below, which read the Done and
			// CurrentTutor values that the button press handlers change.
			ButtonManager.Update(gameTime, input);

			// See if we have a current tutor
			if ( CurrentTutor != null )
			{
				// A step ends either because its Next handler already set Done, or because its own
				// finish condition now holds against Context; the finish condition is re-evaluated
				// on every frame while the step is shown.
				if ( CurrentTutor.Done || ( CurrentTutor.ReadyToFinish != null && CurrentTutor.ReadyToFinish(Context) ) )
				{
					// The push is skipped when Next already pushed this step, which keeps each
					// step on the stack at most once; the DoneTutors count rule of the final steps
					// depends on that.
					if ( !CurrentTutor.Done ) { DoneTutors.Push( CurrentTutor ); }
					CurrentTutor.Done = true;
					CurrentTutor = null;

					// Removing the buttons here means the next frame's scan builds a fresh
					// Next/Previous pair for whichever step starts.
					ButtonManager.Clear();
				}
			}
			// If we haven't found a tutor then see if we are ready to start one
			else
			{
				// Scans only unfinished steps, in insertion order, and takes the first whose start
				// condition is true. If none qualifies, CurrentTutor stays null and Draw shows
				// nothing until a condition becomes true on a later frame.
				foreach ( Tutor t in Tutors.Where(x => !x.Done) )
				{
					if ( t.ReadyToStart != null && t.ReadyToStart(Context) )
					{
						CurrentTutor = t;

						// Runs the optional starting action once, at the moment the step becomes
						// current, before its condition-driven finish check can run on a later
						// frame.
						if ( CurrentTutor.StartingAction != null )
						{
							CurrentTutor.StartingAction(Context);
						}

						// Both buttons sit 35 pixels above the box's top, around its centre: Next
						// starts 5 pixels right of centre and Previous 125 pixels left of it. With
						// width 450, that is pos.X + 230 and pos.X + 100.
						Button4 buttonNext = ButtonManager.AddButton( "Buttons\\TutorNextButton", new Vector2( CurrentTutor.Pos.X + CurrentTutor.Width / 2 + 5, CurrentTutor.Pos.Y - 35 ) );
						buttonNext.ButtonText = "Next   ";
						// The handler closes over the step t it was created for. It pushes that
						// step onto the finished stack once and marks it Done, and the next Update
						// then clears the buttons.
						buttonNext.ButtonPressHandler += delegate(ButtonPressData x) { if ( !t.Done ) { DoneTutors.Push( t ); } t.Done = true; };

						Button4 buttonPrevious = ButtonManager.AddButton( "Buttons\\TutorPrevButton", new Vector2( CurrentTutor.Pos.X + CurrentTutor.Width / 2 - 125, CurrentTutor.Pos.Y - 35 ) );
						buttonPrevious.ButtonText = "   Previous";
						// With nothing on the stack, the press does nothing. Otherwise it reopens
						// the most recently finished step and drops the current step without
						// marking it done. The next scan starts from the top of the list, so the
						// reopened step shows again if its start condition still holds; if it does
						// not, the earliest step whose condition holds is shown.
						buttonPrevious.ButtonPressHandler += delegate(ButtonPressData x) { if ( DoneTutors.Count > 0 ) { Tutor p = DoneTutors.Pop(); p.Done = false; CurrentTutor = null; ButtonManager.Clear(); } };

						// Only one step can be current, so the scan stops at the first match.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Draws the current step only. Layout runs top to bottom: box, centred title, one blank
		/// line, optional centred image plus a line of spacing, then the message lines. Buttons are
		/// drawn last, after the batch has been ended.
		/// </summary>
		public void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch batch)
		{
			if ( !Initialized )
				return;

			if ( CurrentTutor != null )
			{
				batch.Begin();

				Vector2 pos = CurrentTutor.Pos;

				// The box is widened by 64 pixels on the left and right and extended 64 pixels
				// past Height at the bottom; its top edge stays at the title's line.
				int borderAdjust = 64;
				SimpleMsgBoxDrawer.Instance.Draw(batch, Color.MediumSlateBlue, pos - new Vector2( borderAdjust, 0 ), new Vector2( pos.X + CurrentTutor.Width + borderAdjust, pos.Y + CurrentTutor.Height + borderAdjust));

				batch.DrawStringCentered(FontManager.ReportFontHeader, CurrentTutor.Title, new Vector2( pos.X + CurrentTutor.Width / 2, pos.Y ), Color.Yellow);
				// Two line heights are added after the title, leaving a blank line between the
				// title and the image or text below it.
				pos += new Vector2( 0, CurrentTutor.LineHeight );

				pos += new Vector2( 0, CurrentTutor.LineHeight );

				if ( CurrentTutor.Image != null )
				{
					// Centres the image in the message area: with width 450 and a 300-pixel image,
					// it is drawn at pos.X + 225 - 150 = pos.X + 75.
					batch.Draw(CurrentTutor.Image, new Vector2( pos.X + CurrentTutor.Width / 2 - CurrentTutor.Image.Width / 2, pos.Y ), Color.White);
					pos += new Vector2( 0, CurrentTutor.Image.Height );
					pos += new Vector2( 0, CurrentTutor.LineHeight );
				}

				// Each entry of MessageList is drawn left-aligned at pos.X, one line height apart.
				foreach ( string s in CurrentTutor.MessageList )
				{
					batch.DrawString( CurrentTutor.Font, s, pos, Color.AntiqueWhite);
					pos += new Vector2( 0, CurrentTutor.LineHeight );
				}

				batch.End();
				// The buttons are drawn after End, outside this method's Begin/End pair, so they
				// appear above the box and its text.
				ButtonManager.Draw(gameTime, batch, device);
			}
		}

	}
}
