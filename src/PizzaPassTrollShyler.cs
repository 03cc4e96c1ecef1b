/// <summary>
/// Shyler, the third troll (from level 2 on). He plays as PizzaPassTroll does; the controller
/// tells him apart to name him in the logged events (troll "Shyler", his rock's location 190).
/// </summary>
public class PizzaPassTrollShyler : PizzaPassTroll {
}
