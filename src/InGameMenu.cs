/*
 * Draws an in-game menu opened by the OpenMenu input or a Menu button. Opening pauses game time if
 * it was running, turns off raycasting, and disables buttons on the listed UIWithButtons; closing
 * undoes each of these. While open, OnGUI draws a background and then one page chosen by the
 * MenuState: main menu, save, load, options, or help. Pages switch by setting state, and every
 * sub-page returns through RenderBackToMenuButton.
 */
using UnityEngine;

public class InGameMenu : MonoBehaviour {
  /// <summary>
  /// Static, so the open state is shared by every instance.
  /// </summary>
  public static bool showMenu;
  public int menuButtonX;
  public int menuButtonY;
  public int menuButtonW;
  public int menuButtonH;
  public Texture menuBackground;
  public int menuY;
  public int menuW;
  public int menuH;
  public int inMenuButtonW;
  public GUISkin inGameSkin;
  public GUISkin inMenuSkin;
  public GameSingletons singletons;
  public UIWithButtons[] uiWithButtons;

  private MenuState state;
  /// <summary>
  /// Records whether this menu did the pausing, so closing never unpauses a game the player had
  /// already paused.
  /// </summary>
  private bool pausedOnShowMenu;

  private string saveGameName = string.Empty;
  public int pixelsBetweenRows = 3;
  public int saveGameTextWidth;
  public int nameColumnW;
  public int whenColumnW;
  public int loadButtonW;
  public int deleteButtonW;
  private Vector2 loadScrollPosition = Vector2.zero;
  private Vector2 helpScrollPosition = Vector2.zero;

  private enum MenuState {
    MainMenu,
    SaveGame,
    LoadGame,
    Options,
    Help
  }

  /// <summary>
  /// Help text, shown in order by RenderHelp.
  /// </summary>
  private string[] generalFacts = new string[] {
    "Properties can be built by clicking the appropriate button on the bottom of the screen, and then clicking where you want to place it in the tower.",
    "You can only place properties where they would be connected to another property by at least one corner. At the start of the game, the only places you can place a property are the four corners of the tower.",
    "While placing properties, you can hold down 'Ctrl' to be able to continuously place properties.",
    "Game speed can be controlled by the buttons at the top of the screen, or by pressing 1 through 5 on the keyboard."
  };
  private string[] officeFacts = new string[] {
    "Offices are open from 8 AM to 6 PM every weekday.",
    "Unoccupied offices will become occupied during working hours, assuming there is enough demand for offices at the given rental price point.",
    "Every Monday morning at 8am, all happy offices that were rented prior to that day will pay their rent.",
    "Unhappy offices move out at the beginning of week instead of paying rent.",
    "Office demand is increased at the end of every day when happy office workers get off work, go to a happy hour somewhere, and tell other folks how great it is to work in their tower.",
    "There is a per-office cap for how much office demand a single office can generate, in total."
  };
  private string[] lunchFacts = new string[] {
    "Every weekday at 11 AM, if there are any cafes in the building, the workers from every office will start leaving for lunch every 5 minutes.",
    "If there are no cafes at lunchtime, each office will become slightly unhappier.",
    "Once an office has picked a cafe for lunch, its occupants will continue to go to that cafe every day,even if there are closer cafes that were built later.",
    "Other ways offices can become happier or sadder:",
    "-if it takes too long for workers to reach the office from entering the tower,",
    "-if a lunch break (including transit time) takes too long",
    "-when rent is raised"
  };
  private string[] cafeFacts = new string[] {
    "Aside from being necessary to feed office workers, cafes will bring in non-tower-residents for lunch.",
    "Every day at midnight, cafes give you money per person served the previous day."
  };
  private string[] transitFacts = new string[] {
    "Stairs and elevators are the only way for people in your tower to get between floors.",
    "You cannot build on a higher floor until you have a connection between existing floors and the new floor.",
    "Even once you have access to a new floor, you can only build directly above existing properties.",
    "Stairs connect two floors, and can be built on top of.",
    "Elevators can serve multiple floors, and you can have multiple elevator cars inside a single elevator shaft.",
    "They will attempt to serve whoever as been waiting for an elevator the longest, and will pick up passengers going in the same direction on intermediate floors.",
  };

  void Update() {
    if (Input.GetButtonDown("OpenMenu")) {
      this.ToggleMenu();
    }
  }

  private void EnableMenu() {
    showMenu = true;
    // Opening always starts at the main page, whatever page was left open before.
    this.state = MenuState.MainMenu;
    Raycaster.AllowRaycasting = false;
    if (!this.singletons.time.Paused) {
      this.singletons.time.Pause();
      this.pausedOnShowMenu = true;
    }
    // Disables other UI buttons while the menu is open.
    for (int i = 0; i < uiWithButtons.Length; i++) {
      uiWithButtons[i].DisableButtons();
    }
  }

  private void DisableMenu() {
    showMenu = false;
    Raycaster.AllowRaycasting = true;
    if (this.pausedOnShowMenu) {
      this.singletons.time.Unpause();
      this.pausedOnShowMenu = false;
    }
    for (int i = 0; i < uiWithButtons.Length; i++) {
      uiWithButtons[i].EnableButtons();
    }
  }

  private void ToggleMenu() {
    if (showMenu) {
      this.DisableMenu();
    } else {
      this.EnableMenu();
    }
  }

  void OnGUI() {
    if (!showMenu) {
      GUI.skin = this.inGameSkin;
      if (GUI.Button(MyUI.UIRect(this.menuButtonX, this.menuButtonY, this.menuButtonW, this.menuButtonH), "Menu")) {
        this.EnableMenu();
      }
    } else {
      GUI.skin = this.inMenuSkin;
      // The background texture is drawn at its own size from the top-left corner of the screen.
      GUI.BeginGroup(new Rect(0, 0, Screen.width, Screen.height));
      GUI.Label(new Rect(0, 0, menuBackground.width, menuBackground.height), menuBackground);
      GUI.EndGroup();
      // Centred horizontally. For example, with a screen width of 1024 and menuW 400, x is 312;
      // the area's height is the screen height minus menuY and menuH.
      GUILayout.BeginArea(new Rect((Screen.width - this.menuW) / 2, this.menuY, this.menuW, Screen.height - this.menuY - this.menuH));
      GUILayout.Label("Menu!", "boldLabel");
      GUILayout.Label(string.Empty);
      switch (this.state) {
        case MenuState.MainMenu: {
          this.RenderMainMenu();
          break;
        }
        case MenuState.SaveGame: {
          this.RenderSaveGame();
          break;
        }
        case MenuState.LoadGame: {
          this.RenderLoadGame();
          break;
        }
        case MenuState.Options: {
          this.RenderOptions();
          break;
        }
        case MenuState.Help: {
          this.RenderHelp();
          break;
        }
      }
      GUILayout.EndArea();
    }
  }

  private void RenderMainMenu() {
    if (MyUI.FixedWidthCenteredButton("Save Game", this.inMenuButtonW)) {
      this.state = MenuState.SaveGame;
    }
    if (MyUI.FixedWidthCenteredButton("Load Game", this.inMenuButtonW)) {
      this.state = MenuState.LoadGame;
    }
    // Options stays disabled; GUI.enabled is restored right after so later buttons are clickable.
    GUI.enabled = false;
    if (MyUI.FixedWidthCenteredButton("Options", this.inMenuButtonW)) {
      this.state = MenuState.Options;
    }
    GUI.enabled = true;
    if (MyUI.FixedWidthCenteredButton("Help", this.inMenuButtonW)) {
      this.state = MenuState.Help;
    }
    GUILayout.Label(string.Empty);
    if (MyUI.FixedWidthCenteredButton("Back to Game", this.inMenuButtonW)) {
      this.DisableMenu();
    }
  }

  private void RenderSaveGame() {
    GUILayout.Label("Enter a name for your save:");
    // The text field accepts at most 32 characters.
    this.saveGameName = MyUI.CenteredGUI(() => GUILayout.TextField(this.saveGameName, 32, GUILayout.Width(this.saveGameTextWidth)));
    // Saving is allowed only with a non-empty name.
    GUI.enabled = this.saveGameName.Length > 0;
    if (MyUI.FixedWidthCenteredButton("Save Game", this.inMenuButtonW)) {
      LevelSerializer.SaveGame(this.saveGameName);
      this.state = MenuState.MainMenu;
      // Clears the name so the next save starts from an empty field.
      this.saveGameName = string.Empty;
    }
    GUI.enabled = true;
    this.RenderBackToMenuButton();
  }

  private void RenderLoadGame() {
    GUILayout.BeginVertical();
    // Saves are listed for the current player name only.
    if (LevelSerializer.SavedGames[LevelSerializer.PlayerName].Count == 0) {
      GUILayout.Label("No saved games to load!");
    } else {
      GUILayout.Label("Pick a game to load:\n");
      GUILayout.BeginHorizontal();
      GUILayout.Label("Name:", GUILayout.Width(this.nameColumnW));
      GUILayout.Label("Time:", GUILayout.Width(this.whenColumnW));
      GUILayout.EndHorizontal();
      // The scroll position is kept in a field, since OnGUI rebuilds the view every frame.
      this.loadScrollPosition = GUILayout.BeginScrollView(this.loadScrollPosition, false, false, GUILayout.ExpandHeight(false));
      for (int i = 0; i < LevelSerializer.SavedGames[LevelSerializer.PlayerName].Count; i++) {
        LevelSerializer.SaveEntry save = LevelSerializer.SavedGames[LevelSerializer.PlayerName][i];
        GUILayout.BeginHorizontal();
        GUILayout.Label(save.Name, GUILayout.Width(this.nameColumnW));
        GUILayout.Label(save.When.ToString(), GUILayout.Width(this.whenColumnW));
        if (GUILayout.Button("Load", GUILayout.Width(this.loadButtonW))) {
          save.Load();
          // Loading returns to the main page, but the menu stays open; raycasting is turned off
          // here as well.
          Raycaster.AllowRaycasting = false;
          this.state = MenuState.MainMenu;
        }
        if (GUILayout.Button("Delete", GUILayout.Width(this.deleteButtonW))) {
          // The next entry slides into this index, so it is stepped back to draw that one too.
          save.Delete();
          i--;
        }
        GUILayout.EndHorizontal();
        GUILayout.Space(this.pixelsBetweenRows);
      }
      GUILayout.EndScrollView();
    }
    this.RenderBackToMenuButton();
    GUILayout.EndVertical();
  }

  private void RenderOptions() {
    this.RenderBackToMenuButton();
  }

  private void RenderHelp() {
    // Help can be longer than the area, so it scrolls.
    this.helpScrollPosition = GUILayout.BeginScrollView(this.helpScrollPosition, GUILayout.ExpandHeight(false));
    GUILayout.Label("Help!\n", "boldLabel");
    this.PrintFacts(this.generalFacts);
    GUILayout.Label("\nOffices!\n", "boldLabel");
    this.PrintFacts(this.officeFacts);
    GUILayout.Label("\nLunchtime!\n", "boldLabel");
    this.PrintFacts(this.lunchFacts);
    GUILayout.Label("\nCafes!\n", "boldLabel");
    this.PrintFacts(this.cafeFacts);
    GUILayout.Label("\nStairs! And elevators!\n", "boldLabel");
    this.PrintFacts(this.transitFacts);
    GUILayout.EndScrollView();
    this.RenderBackToMenuButton();
  }

  private void PrintFacts(string[] facts) {
    for (int i = 0; i < facts.Length; i++) {
      GUILayout.Label(facts[i]);
      // Spacing goes only between facts, not after the last one.
      if (i != facts.Length - 1) {
        GUILayout.Space(this.pixelsBetweenRows);
      }
    }
  }

  private void RenderBackToMenuButton() {
    // An empty label is used as a spacer above the button.
    GUILayout.Label(string.Empty);
    if (MyUI.FixedWidthCenteredButton("Back to Menu", this.inMenuButtonW)) {
      this.state = MenuState.MainMenu;
    }
  }
}
