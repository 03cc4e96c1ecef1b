/*
 * Shows or hides the static preview's layer objects to match an entree. The pizza base is always
 * on, and each topping layer follows one flag test. The ice-cream base follows DoesWantSundae, so
 * it tracks the current puzzle level rather than the entree's flags.
 */
using UnityEngine;

public class PizzaPassEntreeView : MonoBehaviour {

  public GameObject basePizzaLayer;

  public GameObject cheesePizzaLayer;

  public GameObject pepperoniPizzaLayer;

  public GameObject pepperPizzaLayer;

  public GameObject mushroomPizzaLayer;

  public GameObject pineapplePizzaLayer;

  public GameObject baseIceCreamLayer;

  public GameObject whipIceCreamLayer;

  public GameObject fudgeIceCreamLayer;

  public GameObject sprinklesIceCreamLayer;

  /// <summary>
  /// Called after every topping change; it sets every layer on each call, so no layer keeps state
  /// from an earlier entree.
  /// </summary>
  public void UpdateEntree(PizzaPassEntree entree) {
    basePizzaLayer.SetActive(true);
    cheesePizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.CHEESE));
    pepperoniPizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPERONI));
    pepperPizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPER));
    mushroomPizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.MUSHROOM));
    pineapplePizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.PINEAPPLE));

    baseIceCreamLayer.SetActive(entree.DoesWantSundae);
    whipIceCreamLayer.SetActive(entree.HasSundaeToppings(PizzaPass_SundaeToppings.WHIP));
    fudgeIceCreamLayer.SetActive(entree.HasSundaeToppings(PizzaPass_SundaeToppings.FUDGE));
    sprinklesIceCreamLayer.SetActive(entree.HasSundaeToppings(PizzaPass_SundaeToppings.SPRINKLES));
  }
}
