using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Save, load and delete through InGameMenu, with the save plug-in's stand-in keeping snapshots.
/// A load replaces every scene object, so these tests find them again rather than through
/// play.Singletons.
/// </summary>
public class SaveLoadTests {
  private static Play Start() {
    LevelSerializer.SavedGames[LevelSerializer.PlayerName].Clear();
    return new Play().Run(2);
  }

  private static T One<T>(Play play) where T : class {
    return Assert.Single(play.All<T>());
  }

  private static DateTime Clock(Play play) {
    return One<GameTime>(play).time;
  }

  private static void Save(Play play, string name) {
    play.Button("Menu").Run().Button("Save Game").Run();
    Host.TypeText(name);
    play.Run().Button("Save Game").Run().Button("Back to Game").Run();
  }

  /// <summary>Loads the newest save, opening the menu first unless it is open.</summary>
  private static Play Load(Play play, bool menuOpen = false) {
    if (!menuOpen) {
      play.Button("Menu").Run();
    }
    return play.Button("Load Game").Run().Button("Load").Run();
  }

  private static void RunUntil(Play play, DateTime time) {
    for (int i = 0; i < 2000 && Clock(play) < time; i++) {
      play.Run(1, 0.25f);
    }
  }

  [Fact]
  public void LoadBringsBackTheSavedTowerAndFundsAndTheClockRunsOn() {
    Play play = Start().Build("Office", 0, 0).Run(2);
    Vector3 firstOffice = One<OfficeBehavior>(play).transform.position;
    Save(play, "first");
    play.Build("Office", 3, 0).Run(2);
    Assert.Equal(2, play.All<OfficeBehavior>().Length);
    Assert.True(play.Shows("Funds: $18,000"));

    Load(play).Run();
    // The menu shows its main page, and the bars stay off while it shows.
    Assert.Contains("[Save Game]", Host.Transcript);
    Assert.Contains("[Options|off]", Host.Transcript);
    Assert.True(play.Shows("[Normal|off]") && play.Shows("[Office ($1,000)|off]"));
    OfficeBehavior office = One<OfficeBehavior>(play);
    Assert.Equal(firstOffice, office.transform.position);
    Assert.True(play.Shows("Funds: $19,000"));
    // The floor list and the path graph are the restored ones: the second office's cell is free.
    Assert.Contains(office, One<FloorManager>(play)[0]);
    Assert.DoesNotContain(One<FloorManager>(play)[0], unit => unit is OfficeBehavior && unit != office);

    DateTime loaded = Clock(play);
    // The menu had paused the clock at the save; Back to Game keeps it paused until a speed is picked.
    play.Button("Back to Game").Run(10);
    Assert.Equal(loaded, Clock(play));
    play.Button("Normal").Run(10);
    Assert.True(Clock(play) > loaded);
    play.Build("Office", 3, 0).Run(2);
    Assert.Equal(2, play.All<OfficeBehavior>().Length);
    Assert.True(play.Shows("Funds: $18,000"));
  }

  [Fact]
  public void SaveNeedsANameAndDeleteEmptiesTheLoadList() {
    Play play = Start();
    play.Button("Menu").Run().Button("Save Game").Run();
    Assert.Contains("[Save Game|off]", Host.Transcript);
    Host.TypeText("doomed");
    play.Run();
    Assert.DoesNotContain("[Save Game|off]", Host.Transcript);
    play.Button("Save Game").Run().Button("Load Game").Run();
    Assert.True(play.Shows("doomed"));
    Assert.Equal("doomed", Assert.Single(LevelSerializer.SavedGames[LevelSerializer.PlayerName]).Name);

    play.Button("Delete").Run();
    Assert.True(play.Shows("No saved games to load!"));
    Assert.False(play.Shows("[Load]"));
    Assert.Empty(LevelSerializer.SavedGames[LevelSerializer.PlayerName]);
  }

  /// <summary>
  /// An office occupied at the save, loaded twice: its clock events are hooked again (lunch,
  /// workday end and start), the cafe's NewDay runs at midnight, and no message throws.
  /// </summary>
  [Fact]
  public void LoadedOccupiedOfficeAndCafeGoThroughTheirDayAgain() {
    TextWriter stderr = Console.Error;
    StringWriter errors = new StringWriter();
    Console.SetError(errors);
    try {
      Play play = Start().Build("Office", 0, 0).Build("Cafe", 3, 0);
      Host.Press("Alpha4");
      for (int i = 0; i < 500 && !One<OfficeBehavior>(play).occupied; i++) {
        play.Run();
      }
      Assert.True(One<OfficeBehavior>(play).occupied);
      Save(play, "busy");
      DateTime saved = Clock(play);
      play.Run(200);

      Load(play);
      Load(play, true).Button("Back to Game").Run();
      Host.Press("Alpha4");
      OfficeBehavior office = One<OfficeBehavior>(play);
      CafeBehavior cafe = One<CafeBehavior>(play);
      Assert.True(office.occupied);
      Assert.True(Clock(play) < saved.AddMinutes(10));

      DateTime monday = saved.Date;
      RunUntil(play, monday.AddHours(19));
      Assert.Contains(office.happinessReasons, reason => reason.second.StartsWith("Lunch"));
      Assert.Equal(0, office.currentPopulation);
      RunUntil(play, monday.AddHours(34));
      Assert.Contains(cafe.happinessReasons, reason => reason.second.Contains("served"));
      Assert.True(office.maxPopulation > 0);
      Assert.Equal(office.maxPopulation, office.currentPopulation);
      Assert.DoesNotContain("Error", errors.ToString());
    } finally {
      Console.SetError(stderr);
    }
  }
}
