/*
 * Declares an empty class with no members or behavior.
 */
namespace ZalteVan.Controllers.GameStates.Machine {
  public class GizmoManager {
  }
}
