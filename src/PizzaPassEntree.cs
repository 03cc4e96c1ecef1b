/*
 * Models one pizza-and-sundae order as two bit sets, with one bit per topping, and compares a
 * wanted order with a given one. The Add and Remove methods set or clear bits and adjust running
 * counts, and the Has tests read those bits. ToDataArcadeString flattens both sets into an
 * eight-character 0/1 string whose positions line up with the _toppings name list, and the
 * mismatch helpers use that string to name extra or missing toppings. The static comparisons look
 * only at the flag fields, never at the counts.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeField]
public class PizzaPassEntree {
  public int pizzaToppingsFlags;

  public int sundaeToppingsFlags;

  int totalPizzaToppings;

  int totalSundaeToppings;

  /// <summary>
  /// Index i names position i of ToDataArcadeString: the first five entries are pizza bits 0x1 to
  /// 0x10 and the last three are sundae bits 0x1 to 0x4.
  /// </summary>
  static List<string> _toppings = new List<string> { "Pineapple", "Pepper", "Pepperoni", "Mushroom", "Cheese", "Cherry", "Sprinkles", "Fudge" };

  public PizzaPassEntree() {
  }

  /// <summary>
  /// Depends on the global puzzle level, not on this entree's flags, so every entree gives the same
  /// answer at a given moment.
  /// </summary>
  public bool DoesWantSundae { get { return DataManager.Instance.CurrentPuzzleLevel > 0; } }

  public int TotalPizzaToppings { get { return totalPizzaToppings; } }

  public int TotalSundaeToppings { get { return totalSundaeToppings; } }

  public int TotalToppingCount { get { return totalSundaeToppings + totalPizzaToppings; } }

  public void AddPizzaTopping(PizzaPass_PizzaToppings topping) {
    // A value of -1 has every bit set, so it is cleared to zero first; otherwise the OR would keep
    // all toppings. The count grows by one on every call, even if the bit was already set.
    if (pizzaToppingsFlags == -1) {
      pizzaToppingsFlags = 0;
    }
    pizzaToppingsFlags |= (int)topping;
    totalPizzaToppings++;
  }

  public void RemovePizzaTopping(PizzaPass_PizzaToppings topping) {
    pizzaToppingsFlags &= ~(int)topping;
    totalPizzaToppings--;
  }

  public void AddSundaeTopping(PizzaPass_SundaeToppings topping) {
    if (sundaeToppingsFlags == -1) {
      sundaeToppingsFlags = 0;
    }
    sundaeToppingsFlags |= (int)topping;
    totalSundaeToppings++;
  }

  public void RemoveSundaeTopping(PizzaPass_SundaeToppings topping) {
    sundaeToppingsFlags &= ~(int)topping;
    totalSundaeToppings--;
  }

  public override string ToString() {
    return string.Format("Pizza: {0:G}, Sundae: {1:G}", (PizzaPass_PizzaToppings)pizzaToppingsFlags, (PizzaPass_SundaeToppings)sundaeToppingsFlags);
  }

  public string PizzaToDataArcadeString() {
    // Bit 0 becomes the first character, so flags 0x5 give "10100".
    string pineapple = (pizzaToppingsFlags & 0x1) == 1 ? "1" : "0";
    string pepper = (pizzaToppingsFlags & 0x2 )== 2 ? "1" : "0";
    string pepperoni = (pizzaToppingsFlags & 0x4) == 4 ? "1" : "0";
    string mushroom = (pizzaToppingsFlags & 0x8) == 8 ? "1" : "0";
    string cheese = (pizzaToppingsFlags & 0x10) == 16 ? "1" : "0";

    return string.Format("{0}{1}{2}{3}{4}", pineapple, pepper, pepperoni, mushroom, cheese);
  }

  public string SundaeToDataArcadeString() {
    string cherry = (sundaeToppingsFlags & 0x1) == 1 ? "1" : "0";
    string sprinkles = (sundaeToppingsFlags & 0x2) == 2 ? "1" : "0";
    string fudge = (sundaeToppingsFlags & 0x4) == 4 ? "1" : "0";

    return string.Format("{0}{1}{2}", cherry, sprinkles, fudge);
  }

  public string ToDataArcadeString() {
    return string.Format("{0}{1}", PizzaToDataArcadeString(), SundaeToDataArcadeString());
  }

  public bool HasPizzaToppings(PizzaPass_PizzaToppings toppings) {
    // True only if every bit in the argument is set, so a combined mask needs all of its toppings,
    // and a zero argument always passes.
    return (pizzaToppingsFlags & (int)toppings) == (int)toppings;
  }

  public bool HasSundaeToppings(PizzaPass_SundaeToppings toppings) {
    return (sundaeToppingsFlags & (int)toppings) == (int)toppings;
  }

  public static bool IsExactlyCorrect(PizzaPassEntree trollWants, PizzaPassEntree trollGiven) {
    return (trollWants.pizzaToppingsFlags == trollGiven.pizzaToppingsFlags) && (trollWants.sundaeToppingsFlags == trollGiven.sundaeToppingsFlags);
  }

  public static bool IsWrong(PizzaPassEntree trollWants, PizzaPassEntree trollGiven) {
    // Wrong means the given order holds any topping the wanted one lacks: wants 0b00101 and given
    // 0b00111 leave 0b00010, so it is wrong. Missing toppings alone do not count.
    var isPizzaIncorrect = (trollGiven.pizzaToppingsFlags & ~trollWants.pizzaToppingsFlags) != 0;
    var isSundaeIncorrect = (trollGiven.sundaeToppingsFlags & ~trollWants.sundaeToppingsFlags) != 0;
    return isPizzaIncorrect || isSundaeIncorrect;
  }

  public static bool IsAlmostCorrect(PizzaPassEntree trollWants, PizzaPassEntree trollGiven) {
    // When the match is not exact, !(false ^ W) reduces to !W. So this is true only for an inexact
    // order with no extra toppings, meaning some wanted toppings are missing, for example wants
    // 0b00101 and given 0b00001.
    return !(IsExactlyCorrect(trollWants, trollGiven) ^ IsWrong(trollWants, trollGiven)) && !IsExactlyCorrect(trollWants, trollGiven);
  }

  public static string GetOffendingToppingsString(PizzaPassEntree trollWants, PizzaPassEntree trollGiven) {
    string returnString = "Mismatch";
    string statementToken = trollWants.ToDataArcadeString();
    string givenToken = trollGiven.ToDataArcadeString();
    // Walks the eight positions. Wants "10100000" and given "11000000" yield "Mismatch_Pepper",
    // and an order with no extras returns just "Mismatch".
    for (int i = 0; i < statementToken.Length; i++)
    {
      if (statementToken[i] == '0' && givenToken[i] == '1')
      {
        returnString = returnString + "_" + _toppings[i];
      }
    }

    return returnString;
  }

  public static string GetMissingToppingsString(PizzaPassEntree trollWants, PizzaPassEntree trollGiven) {
    string returnString = "Mismatch";
    string statementToken = trollWants.ToDataArcadeString();
    string givenToken = trollGiven.ToDataArcadeString();
    // Same walk with the test reversed, so the example above gives "Mismatch_Pepperoni".
    for (int i = 0; i < statementToken.Length; i++)
    {
      if (statementToken[i] == '1' && givenToken[i] == '0')
      {
        returnString = returnString + "_" + _toppings[i];
      }
    }

    return returnString;
  }
}
