/*
 * String constants naming Unity object tags, so every tag lookup uses the same spelling.
 */
using UnityEngine;

public class Tags
{
    public const string cafe = "cafe";
    public const string elevatorBank = "elevatorBank";
    public const string elevatorBankBody = "elevatorBankBody";
    public const string elevatorCar = "elevatorCar";
    public const string foundation = "foundation";
    public const string gameController = "GameController";
    public const string mainCamera = "MainCamera";
    public const string office = "office";
    public const string unused = "unused";
}
