/// <summary>
/// Willa, the second troll (from level 1 on). She plays as PizzaPassTroll does; the controller
/// tells her apart to name her in the logged events (troll "Willa", her rock's location 189).
/// </summary>
public class PizzaPassTrollWilla : PizzaPassTroll {
}
