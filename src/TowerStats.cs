/*
 * Holds one serialized count, the tower's population, among the game controller's components.
 */
using UnityEngine;

[SerializeAll]
public class TowerStats : Singleton {
    public int population;
}
