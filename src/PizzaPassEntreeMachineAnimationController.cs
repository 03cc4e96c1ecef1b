/// <summary>
/// Plays the machine clip's "newpizza" frame range when an entree is launched.
/// </summary>
public class PizzaPassEntreeMachineAnimationController : SortedEntityAnimationController {

  public PizzaPassEntreeMachineAnimationController() {
  }

  public void LaunchPizza() {
    GoToAndPlay("newpizza", "newpizza_end");
  }
}
