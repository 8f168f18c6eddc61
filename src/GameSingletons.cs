/*
 * Holds references to the game's shared components and is found through the object tagged as game
 * controller; clearing the references on level load or destroy also marks the game inactive.
 */
using UnityEngine;

[SerializeAll]
public class GameSingletons : MonoBehaviour {
    public Wallet wallet;
    public OfficeDemandBehavior officeDemandBehavior;
    public CafeDemand cafeDemand;
    public GameTime time;
    public Pathfinder pathfinder;
    public RandomPeopleSimulator randomSim;
    public FloorManager floorManager;
    public TowerStats towerStats;
    public UserMessage userMessage;
    public BuildingUnitConstants buildingUnitConstants;
    public Camera sceneCamera;

    public bool isGameActive {get; private set;}

    public static GameSingletons GetGameSingletonsInstance() {
        return GameObject.FindGameObjectWithTag(Tags.gameController).GetComponent<GameSingletons>();
    }

    void Awake() {
        isGameActive = true;
    }

    void OnLevelLoad() {
        Debug.Log("GameSingletons Level loading.");
        Reset();
    }

    void OnDestroy() {
        Reset();
    }

    /// <summary>
    /// Only six references are cleared; the floor manager, stats, message, constants and camera
    /// references stay set.
    /// </summary>
    void Reset() {
        wallet = null;
        officeDemandBehavior = null;
        cafeDemand = null;
        time = null;
        pathfinder = null;
        randomSim = null;
        isGameActive = false;
    }
}
