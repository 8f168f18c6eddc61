/*
 * Creates every object the game starts with: first the unit templates, each with its renderer,
 * collider, mesh filter and behaviour values, then the live objects that refer to them. The game
 * controller carries all shared components and hands them to GameSingletons. The camera looks down
 * on a 4 by 4 foundation, and the UI components get their screen rectangles. Build resets screen
 * size and statics before either step, and the constants tie cell, pixel and world positions
 * together.
 */
using System;
using UnityEngine;

/// <summary>
/// Builds what the Unity scene and its prefabs held, with the inspector values the scripts need.
/// The art is blank placeholders: named textures, empty meshes and materials.
/// </summary>
public class Scene {
  public const int ScreenWidth = 1024;
  public const int ScreenHeight = 768;
  /// <summary>
  /// The camera looks straight down from above the tower centre; screen x follows world x and
  /// screen y follows world z, PixelsPerUnit pixels a unit.
  /// </summary>
  public const float PixelsPerUnit = 100f;

  public GameObject gameController, mainCamera, foundation, ui, sun, persistentInput;
  public GameObject officePrefab, cafePrefab, stairsPrefab, elevatorPrefab, elevatorCarPrefab, bankBodyPrefab,
    officeGroupPrefab, nodePrefab, floatingMoneyPrefab;
  public GameSingletons singletons;

  /// <summary>
  /// The pixel (from the bottom-left) of the centre of cell (column, row) on the current floor,
  /// columns and rows 0 to 3 from the tower's -x, -z corner.
  /// </summary>
  public static Vector2 CellPixel(int column, int row) {
    // Worked through: cell (0, 0) is at (362, 234) and cell (3, 3) at (662, 534), so the 4 by 4
    // cells cover pixels 312 to 712 across and 184 to 584 up.
    return new Vector2(ScreenWidth / 2f + (column - 1.5f) * PixelsPerUnit, ScreenHeight / 2f + (row - 1.5f) * PixelsPerUnit);
  }

  public static Scene Build() {
    Host.Clear();
    // Screen is set before anything is built, so UI rectangles and camera rays use 1024 by 768.
    Screen.width = ScreenWidth;
    Screen.height = ScreenHeight;
    // Unity starts a play session with fresh statics.
    InGameMenu.showMenu = false;
    Raycaster.previousHit = null;
    Raycaster.AllowRaycasting = true;
    Scene scene = new Scene();
    // Prefabs come first, because BuildObjects hands floatingMoneyPrefab, officeGroupPrefab,
    // nodePrefab and the four unit prefabs to its components.
    scene.BuildPrefabs();
    scene.BuildObjects();
    return scene;
  }

  /// <summary>
  /// prefab picks between a template from Host.Prefab and a plain new object. Either way localScale
  /// also sizes the collider, which is the unit cube scaled by it, so raycasts hit exactly the
  /// scaled box.
  /// </summary>
  private static GameObject Unit(string name, string tag, Vector3 scale, bool prefab = true) {
    GameObject go = prefab ? Host.Prefab(name) : new GameObject(name);
    go.tag = tag;
    go.transform.localScale = scale;
    go.AddComponent<Renderer>().material = new Material(name + "Material");
    go.AddComponent<Collider>();
    go.AddComponent<MeshFilter>().mesh = new Mesh(name + "Mesh");
    return go;
  }

  /// <summary>
  /// Names run from 0: Faces("sadFace", 2) makes sadFace0 and sadFace1, each 32 by 32.
  /// </summary>
  private static Texture[] Faces(string name, int count) {
    Texture[] faces = new Texture[count];
    for (int i = 0; i < count; i++) {
      faces[i] = new Texture(name + i, 32, 32);
    }
    return faces;
  }

  private void BuildPrefabs() {
    // One cell wide and deep and half a unit tall, the same height as the foundation.
    Vector3 unitSize = new Vector3(1f, 0.5f, 1f);

    nodePrefab = Host.Prefab("NodeMarker");
    nodePrefab.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
    nodePrefab.AddComponent<Renderer>();
    nodePrefab.AddComponent<MeshFilter>();

    floatingMoneyPrefab = Host.Prefab("FloatingMoney");
    FloatingMoneyBehavior money = floatingMoneyPrefab.AddComponent<FloatingMoneyBehavior>();
    money.velocity = new Vector3(0f, 0.5f, 0f);
    money.fadeTime = 1f;
    money.textStyle = new GUIStyle("floatingMoney");
    money.positiveFull = Color.green;
    // The fade colours are the full colours with alpha 0.
    money.positiveFade = new Color(0f, 1f, 0f, 0f);
    money.negativeFull = Color.red;
    money.negativeFade = new Color(1f, 0f, 0f, 0f);
    floatingMoneyPrefab.AddComponent<TimedSelfDestruct>().TimeToLast = 1f;

    officeGroupPrefab = Host.Prefab("OfficeGroup");
    officeGroupPrefab.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
    officeGroupPrefab.AddComponent<Collider>();
    officeGroupPrefab.AddComponent<OfficeGroup>();
    GameObject person = Host.Prefab("Person");
    person.AddComponent<Renderer>().material = new Material("PersonMaterial");
    // Person becomes a child of the group template, so it is part of each copy made from it.
    person.transform.parent = officeGroupPrefab.transform;

    // Unit templates follow the templates they refer to: officeGroupPrefab exists before the
    // office takes it, and the car and bank body exist before the elevator.
    officePrefab = Unit("Office", Tags.office, unitSize);
    OfficeBehavior office = officePrefab.AddComponent<OfficeBehavior>();
    office.unitName = "Office";
    office.isUnitNameEditable = true;
    office.cost = 1000;
    office.rents = new int[] { 200, 300, 400, 500, 600 };
    office.officeGroupPrefab = officeGroupPrefab;
    office.emptyMaterial = new Material("OfficeEmpty");
    office.occupiedMaterial = new Material("OfficeOccupied");

    cafePrefab = Unit("Cafe", Tags.cafe, unitSize);
    CafeBehavior cafe = cafePrefab.AddComponent<CafeBehavior>();
    cafe.unitName = "Cafe";
    cafe.isUnitNameEditable = true;
    cafe.cost = 2000;

    stairsPrefab = Unit("Stairs", "Untagged", unitSize);
    StairBehavior stairs = stairsPrefab.AddComponent<StairBehavior>();
    stairs.cost = 500;
    stairs.useHappiness = false;

    bankBodyPrefab = Unit("ElevatorBankBody", Tags.elevatorBankBody, unitSize);

    // The car's scale and its size field hold the same 0.25 by 0.5 by 0.25.
    elevatorCarPrefab = Unit("ElevatorCar", Tags.elevatorCar, new Vector3(0.25f, 0.5f, 0.25f));
    ElevatorCarBehavior car = elevatorCarPrefab.AddComponent<ElevatorCarBehavior>();
    car.cost = 500;
    car.speed = 0.02f;
    car.useHappiness = false;
    car.size = new Vector3(0.25f, 0.5f, 0.25f);

    elevatorPrefab = Unit("Elevator", Tags.elevatorBank, unitSize);
    ElevatorBehavior elevator = elevatorPrefab.AddComponent<ElevatorBehavior>();
    elevator.cost = 3000;
    elevator.useHappiness = false;
    elevator.elevatorCarPrefab = elevatorCarPrefab;
    elevator.bankBodyPrefab = bankBodyPrefab;
  }

  private void BuildObjects() {
    gameController = new GameObject("GameController");
    gameController.tag = Tags.gameController;
    singletons = gameController.AddComponent<GameSingletons>();
    Wallet wallet = gameController.AddComponent<Wallet>();
    // Play starts with 20000 in funds; the cheapest unit here costs 500 and the elevator 3000.
    wallet.funds = 20000;
    wallet.floatingMoneyPrefab = floatingMoneyPrefab;
    OfficeDemandBehavior officeDemand = gameController.AddComponent<OfficeDemandBehavior>();
    CafeDemand cafeDemand = gameController.AddComponent<CafeDemand>();
    GameTime time = gameController.AddComponent<GameTime>();
    time.speed = GameTime.GameSpeed.Normal;
    Pathfinder pathfinder = gameController.AddComponent<Pathfinder>();
    RandomPeopleSimulator randomSim = gameController.AddComponent<RandomPeopleSimulator>();
    randomSim.officeGroupPrefab = officeGroupPrefab;
    FloorManager floorManager = gameController.AddComponent<FloorManager>();
    floorManager.buildPlane = new GameObject("BuildPlane");
    // y 0.5 is the foundation's top face, since the foundation sits at y 0.25 and is 0.5 tall.
    floorManager.buildPlane.transform.position = new Vector3(0f, 0.5f, 0f);
    TowerStats towerStats = gameController.AddComponent<TowerStats>();
    UserMessage userMessage = gameController.AddComponent<UserMessage>();
    // The message line sits at the top, 310 across, just over the speed bar at y 30.
    userMessage.messageX = 310;
    userMessage.messageY = 2;
    userMessage.messageW = 400;
    userMessage.messageH = 25;
    BuildingUnitConstants constants = gameController.AddComponent<BuildingUnitConstants>();
    constants.SadFaces = Faces("sadFace", 2);
    constants.NeutralFaces = Faces("neutralFace", 3);
    constants.HappyFaces = Faces("happyFace", 2);
    constants.NoConnection = new Texture("noConnection", 32, 32);

    mainCamera = new GameObject("Main Camera");
    mainCamera.tag = Tags.mainCamera;
    // Euler(90, 0, 0) turns the camera's forward to world -y and its up to world +z, so from y 10
    // it looks straight down on the foundation with screen up along +z.
    mainCamera.transform.position = new Vector3(0f, 10f, 0f);
    mainCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
    Camera camera = mainCamera.AddComponent<Camera>();
    // This matches PixelsPerUnit, so CellPixel's positions land on the cells. The interaction
    // rectangle below is CellPixel's 312 to 712 across and 184 to 584 up, flipped to GUI space,
    // which on a 768-high screen is again 184 to 584.
    camera.pixelsPerUnit = PixelsPerUnit;
    // The tower's cells, in GUI space (y down from the top).
    mainCamera.AddComponent<Raycaster>().interactionRect = new Rect(312, 184, 400, 400);

    // Each component is wired into singletons only after all of them exist; other code reaches
    // them through GameSingletons.
    singletons.wallet = wallet;
    singletons.officeDemandBehavior = officeDemand;
    singletons.cafeDemand = cafeDemand;
    singletons.time = time;
    singletons.pathfinder = pathfinder;
    singletons.randomSim = randomSim;
    singletons.floorManager = floorManager;
    singletons.towerStats = towerStats;
    singletons.userMessage = userMessage;
    singletons.buildingUnitConstants = constants;
    singletons.sceneCamera = camera;

    // false builds the foundation as a plain object, not a template; 4 by 0.5 by 4 covers columns
    // and rows 0 to 3, from -2 to 2 on x and z.
    foundation = Unit("Foundation", Tags.foundation, new Vector3(4f, 0.5f, 4f), false);
    foundation.transform.position = new Vector3(0f, 0.25f, 0f);
    Foundation foundationUnit = foundation.AddComponent<Foundation>();
    foundationUnit.size = new Vector3(4f, 0.5f, 4f);
    foundationUnit.unitName = "Foundation";
    foundationUnit.useHappiness = false;

    GUISkin skin = new GUISkin("GameSkin");
    ui = new GameObject("UI");
    BuilderBar builderBar = ui.AddComponent<BuilderBar>();
    builderBar.menuSkin = skin;
    builderBar.sceneCamera = camera;
    builderBar.buildingUnitPrefabs = new GameObject[] { officePrefab, cafePrefab, stairsPrefab, elevatorPrefab };
    // Labels give the unit name and its cost formatted with Wallet.nfi, so cost 1000 shows as
    // ($1,000). Each template must carry a component that GetComponent<BuildingUnit> finds, or
    // this line throws.
    builderBar.gc = Array.ConvertAll(builderBar.buildingUnitPrefabs, prefab => new GUIContent(
      string.Format("{0} ({1})", prefab.name, prefab.GetComponent<BuildingUnit>().cost.ToString("C", Wallet.nfi))));
    builderBar.barX = 5;
    builderBar.barMinusY = 150;
    builderBar.barHeight = 150;

    InGameUI inGameUI = ui.AddComponent<InGameUI>();
    inGameUI.infoBarX = 2;
    inGameUI.infoBarY = 2;
    inGameUI.infoBarWidth = 300;
    inGameUI.infoBarHeight = 50;
    inGameUI.unitInfoX = -300;
    inGameUI.unitInfoY = 60;
    inGameUI.unitInfoWidth = 295;
    inGameUI.unitInfoHeight = 500;
    inGameUI.rotationButtonX = 2;
    inGameUI.rotationButtonY = 60;
    inGameUI.rotationButtonWidth = 300;
    inGameUI.rotationButtonHeight = 30;
    inGameUI.cameraObject = mainCamera;
    inGameUI.rotationSpeed = 90f;
    inGameUI.menuSkin = skin;

    GameSpeedBar speedBar = ui.AddComponent<GameSpeedBar>();
    speedBar.barX = 310;
    speedBar.barY = 30;
    speedBar.barWidth = 400;
    speedBar.barHeight = 25;
    speedBar.menuSkin = skin;

    InGameMenu menu = ui.AddComponent<InGameMenu>();
    menu.menuButtonX = -105;
    menu.menuButtonY = 2;
    menu.menuButtonW = 100;
    menu.menuButtonH = 30;
    // The menu background is the full 1024 by 768 screen.
    menu.menuBackground = new Texture("menuBackground", ScreenWidth, ScreenHeight);
    menu.menuY = 50;
    menu.menuW = 500;
    menu.menuH = 50;
    menu.inMenuButtonW = 200;
    menu.inGameSkin = skin;
    menu.inMenuSkin = new GUISkin("MenuSkin");
    menu.singletons = singletons;
    // These three UIs derive from UIWithButtons, so the menu can switch their buttons off and on.
    menu.uiWithButtons = new UIWithButtons[] { builderBar, inGameUI, speedBar };
    menu.saveGameTextWidth = 300;
    menu.nameColumnW = 150;
    menu.whenColumnW = 150;
    menu.loadButtonW = 60;
    menu.deleteButtonW = 60;

    PathNodeRevealer revealer = ui.AddComponent<PathNodeRevealer>();
    revealer.boxX = 2;
    revealer.boxY = 95;
    revealer.boxW = 150;
    revealer.boxH = 30;
    revealer.nodePrefab = nodePrefab;
    revealer.singletons = singletons;

    PauseMenu pauseMenu = ui.AddComponent<PauseMenu>();
    pauseMenu.saveButtonX = 2;
    pauseMenu.saveButtonY = 130;
    pauseMenu.saveButtonW = 150;
    pauseMenu.saveButtonH = 30;
    pauseMenu.loadButtonX = 2;
    pauseMenu.loadButtonY = 165;
    pauseMenu.loadButtonW = 150;
    pauseMenu.loadButtonH = 30;
    pauseMenu.deleteButtonX = 2;
    pauseMenu.deleteButtonY = 200;
    pauseMenu.deleteButtonW = 150;
    pauseMenu.deleteButtonH = 30;

    sun = new GameObject("Sun");
    sun.AddComponent<SunlightBehavior>();

    persistentInput = new GameObject("PersistentInputManager");
    persistentInput.AddComponent<PersistentInputManager>();
  }
}
