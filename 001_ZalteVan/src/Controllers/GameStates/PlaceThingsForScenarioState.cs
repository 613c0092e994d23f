using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.ContextSpace;

namespace ZalteVan.Controllers.GameStates {

/// <summary>
/// Game state responsible for placing things as per the scenario setup
/// </summary>
public class PlaceThingsForScenarioState : GameSceneState {

	/// <summary>
	/// Initializes a new instance of the <see cref="PlaceThingsForScenarioState"/> class.
	/// </summary>
	/// <param name="gameScene">Game scene.</param>
	/// <param name="context">Context.</param>
	/// <param name="machine">Machine.</param>
	/// <param name="nextState">Next state.</param>
	public PlaceThingsForScenarioState (
		ZalteVan.Controllers.GameScene.GameScene gameScene,
		Context context,
		GameSceneStateMachine machine,
		int nextState) :
		base (gameScene, context, machine, nextState) {

		}

	/// <summary>
	/// Switch to this state
	/// </summary>
	public override void SwitchTo ()
		{
		}
	}
}
