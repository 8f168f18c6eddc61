/*
 * Keeps the player's funds and shows each change as floating money at a random point in the source
 * object. AddFunds always adds and shows the amount, while RemoveFunds refuses when funds fall
 * short.
 */
using System.Globalization;
using UnityEngine;

[SerializeAll]
public class Wallet : Singleton {
  public int funds;
  public GameObject floatingMoneyPrefab;

  /// <summary>
  /// Whole dollars: 100 shows as $100 and -100 as -$100.
  /// </summary>
  public static NumberFormatInfo nfi = new NumberFormatInfo {
    CurrencySymbol = "$",
    CurrencyDecimalDigits = 0,
    CurrencyGroupSeparator = ",",
    CurrencyNegativePattern = 1,
    CurrencyPositivePattern = 0
  };

  public void AddFunds(int amount, GameObject source) {
    funds += amount;
    ShowAmount(amount, source);
  }

  public bool RemoveFunds(int amount, GameObject source) {
    // Equal funds suffice, so 500 less 500 leaves 0; a refused removal changes nothing and shows
    // nothing.
    if (funds < amount) {
      return false;
    }
    funds -= amount;
    ShowAmount(-amount, source);
    return true;
  }

  private void ShowAmount(int amount, GameObject source) {
    GameObject money = (GameObject)Instantiate(floatingMoneyPrefab, FloatingMoneyBehavior.RandomPositionInObject(source), Quaternion.identity);
    money.GetComponent<FloatingMoneyBehavior>().amount = amount;
  }
}
