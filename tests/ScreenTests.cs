/*
 * Checks the speed bar and speed keys, the menu and how it pauses the clock, camera rotation, the
 * sun's pose over a day, floating money labels, path node markers, the sound and music keys, and
 * PauseMenu's buttons, each test on a fresh Play. Tests press buttons or keys through Play and
 * Host, run frames, then read the clock, transforms, singletons or the text transcript. Clock
 * checks turn one frame's clock difference into game seconds. Where a test reads the log,
 * Console.Error is swapped for a StringWriter and restored in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The speed keys and bar, the menu, camera, sun, money, nodes, toggles and PauseMenu.</summary>
public class ScreenTests {
  /// <summary>Runs one frame of 0.1 real seconds and gives the game seconds that passed in it.</summary>
  static double GameSecondsInAFrame(Play play) {
    // The clock is read through play.Singletons before and after one frame, so a paused clock
    // gives exactly 0.
    DateTime before = play.Singletons.time.time;
    play.Run();
    return (play.Singletons.time.time - before).TotalSeconds;
  }

  static Play Key(Play play, string name) {
    // The key is only queued here, and the frame run next reads it; Play is returned so calls can
    // chain.
    Host.Press(name);
    return play.Run();
  }

  static void AssertOver(FloatingMoneyBehavior money, GameObject unit) {
    // The label must sit within half a unit of the unit sideways and at least a quarter unit above
    // it.
    Assert.InRange(money.transform.position.x - unit.transform.position.x, -0.5f, 0.5f);
    Assert.True(money.transform.position.y >= unit.transform.position.y + 0.25f);
  }

  [Fact]
  public void SpeedKeyAndButtonSetGameSecondsPerFrameAndKeysDoNothingWithTheMenuOpen() {
    Play play = new Play().Run().Button("Slow");
    // Per 0.1 s frame, Slow gives 6 game seconds, Alpha3 (Normal) gives 30 and Fast gives 90.
    Assert.Equal(6, GameSecondsInAFrame(play), 3);
    Key(play, "Alpha3");
    Assert.Equal(30, GameSecondsInAFrame(play), 3);
    Assert.True(play.Shows("[Paused]  [Slow]  [Normal|off]  [Fast]  [SuperDuperFast]"));
    play.Button("Fast");
    Assert.Equal(90, GameSecondsInAFrame(play), 3);
    play.Button("Menu").Run();
    // With the menu open the key is ignored, so the clock stays stopped and Fast is still the
    // speed to go back to.
    Key(play, "Alpha5");
    Assert.Equal(0, GameSecondsInAFrame(play));
    Assert.True(play.Shows("[Paused|off]  [Slow|off]  [Normal|off]  [Fast|off]  [SuperDuperFast|off]"));
    play.Button("Back to Game");
    Assert.Equal(90, GameSecondsInAFrame(play), 3);
  }

  [Fact]
  public void MenuByButtonOrKeyPausesTheClockAndBackToGameRunsItUnlessPausedBefore() {
    Play play = new Play().Run().Button("Menu").Run();
    Assert.True(play.Shows("Menu!"));
    Assert.True(play.Shows("[Office ($1,000)|off]"));
    // Opening the menu stops the clock before Options or Help are used.
    Assert.Equal(0, GameSecondsInAFrame(play));
    play.Button("Options");
    Assert.True(play.Shows("[Options|off]"));
    play.Button("Help").Run();
    Assert.True(play.Shows("Offices are open from 8 AM to 6 PM every weekday."));
    Assert.True(play.Shows("Stairs connect two floors, and can be built on top of."));
    // Back to Game from the menu restores Normal, 30 game seconds a frame.
    play.Button("Back to Menu").Run().Button("Back to Game");
    Assert.Equal(30, GameSecondsInAFrame(play), 3);
    Assert.False(play.Shows("Menu!"));

    // OpenMenu toggles the menu, so pressing it twice resumes the clock.
    Key(play, "OpenMenu");
    Assert.True(play.Shows("Menu!"));
    Assert.Equal(0, GameSecondsInAFrame(play));
    Key(play, "OpenMenu");
    Assert.False(play.Shows("Menu!"));
    Assert.Equal(30, GameSecondsInAFrame(play), 3);

    // Paused was chosen before the menu opened, so leaving the menu keeps it paused.
    play.Button("Paused").Button("Menu").Run().Button("Back to Game");
    Assert.Equal(0, GameSecondsInAFrame(play));
    Assert.True(play.Shows("[Paused|off]"));
  }

  [Fact]
  public void RotateCameraTurnsItNinetyDegreesOverFramesWithTheButtonsOffAndCcwTurnsItBack() {
    Play play = new Play().Run();
    Transform camera = play.scene.mainCamera.transform;
    Quaternion start = camera.rotation;
    // After 5 frames the turn is about half done at 45 degrees, and both rotate buttons stay off
    // until it ends.
    play.Button("Rotate Camera CW").Run(5);
    Assert.InRange(Quaternion.Angle(start, camera.rotation), 44f, 46f);
    Assert.True(play.Shows("[Rotate Camera CW|off]  [Rotate Camera CCW|off]"));
    play.Run(10);
    Assert.InRange(Quaternion.Angle(start, camera.rotation), 89.5f, 90.5f);
    Assert.True(play.Shows("[Rotate Camera CW]  [Rotate Camera CCW]"));
    play.Button("Rotate Camera CCW").Run(15);
    Assert.True(Quaternion.Angle(start, camera.rotation) < 0.5f);
    // A full turn and its reverse leave the camera at its start position (0, 10, 0).
    Assert.True((camera.position - new Vector3(0f, 10f, 0f)).magnitude < 0.01f);
  }

  /// <summary>Frames of one real second at Normal speed are five game minutes, from 05:30.</summary>
  [Fact]
  public void SunlightTurnsFromSunriseThroughNoonToSunsetAndHoldsTheSunsetPoseAtNight() {
    Quaternion sunrise = Quaternion.Euler(0f, 130f, 106f), noon = Quaternion.Euler(60f, 180f, 210f),
      sunset = Quaternion.Euler(0f, 230f, 314f);
    // 7 one-second frames take 35 minutes, to 06:05, so the sun is near its sunrise pose but not
    // on it.
    Play play = new Play().Run(7, 1f);
    Transform sun = play.scene.sun.transform;
    Assert.InRange(Quaternion.Angle(sunrise, sun.rotation), 0.5f, 10f);
    // 90 frames in all are 450 minutes after 05:30, which is 13:00, the noon pose.
    play.Run(83, 1f);
    Assert.Equal(13, play.Singletons.time.time.Hour);
    Assert.True(Quaternion.Angle(noon, sun.rotation) < 0.5f);
    // At 16:30 the sun is between poses, at least 10 degrees from both noon and sunset.
    play.Run(42, 1f);
    Assert.True(Quaternion.Angle(noon, sun.rotation) > 10f && Quaternion.Angle(sunset, sun.rotation) > 10f);
    play.Run(42, 1f);
    Assert.Equal(20, play.Singletons.time.time.Hour);
    Assert.True(Quaternion.Angle(sunset, sun.rotation) < 0.5f);
    // 84 more frames, 420 minutes, bring the clock from 20:00 to 03:00, and the sunset pose holds
    // through the night.
    play.Run(84, 1f);
    Assert.Equal(3, play.Singletons.time.time.Hour);
    Assert.True(Quaternion.Angle(sunset, sun.rotation) < 0.5f);
  }

  [Fact]
  public void PurchaseAndRentShowTheirAmountOverTheUnitAndItGoesAwayByItself() {
    Play play = new Play().Run().Build("Office", 0, 0).Run();
    GameObject office = play.All<OfficeBehavior>().Single().gameObject;
    Assert.Contains("-$1,000", Host.Transcript);
    AssertOver(play.All<FloatingMoneyBehavior>().Single(), office);
    // The purchase label is gone by itself 11 frames later.
    play.Run(11);
    Assert.DoesNotContain("-$1,000", Host.Transcript);
    Assert.Empty(play.All<FloatingMoneyBehavior>());

    play.Run(29, 1f);
    int funds = play.Funds;
    // The loop waits, up to 100 frames, for funds to change, which is the office's $200 rent.
    for (int i = 0; i < 100 && play.Funds == funds; i++) {
      play.Run();
    }
    // One more frame runs so the rent label is shown before the checks.
    play.Run();
    Assert.Equal(funds + 200, play.Funds);
    Assert.Contains("$200", Host.Transcript);
    AssertOver(play.All<FloatingMoneyBehavior>().Single(), office);
    play.Run(11);
    Assert.DoesNotContain("$200", Host.Transcript);
  }

  [Fact]
  public void ShowNodesMarksEachGraphNodeAndRemoveNodesTakesAllAway() {
    Play play = new Play().Run().Build("Office", 0, 0).Build("Stairs", 1, 0);
    // Markers are found by their instance name and given as positions.
    Func<Vector3[]> markers = () => play.All<Renderer>().Where(r => r.gameObject.name == "NodeMarker(Clone)")
      .Select(r => r.transform.position).ToArray();
    play.Button("Show Nodes").Run();
    Assert.True(play.Singletons.pathfinder.NodeCount > 4);
    // Both position lists are sorted by their string form, so order does not matter.
    Assert.Equal(play.Singletons.pathfinder.NodePositions().OrderBy(p => p.ToString()), markers().OrderBy(p => p.ToString()));
    Assert.True(play.Shows("[Remove Nodes]"));
    play.Button("Remove Nodes");
    // Markers go at once, while the button label changes only after the next frame.
    Assert.Empty(markers());
    play.Run();
    Assert.True(play.Shows("[Show Nodes]"));
  }

  [Fact]
  public void MusicAndSoundKeysFlipTheGlobalOptions() {
    Play play = new Play().Run();
    GlobalOptions options = GlobalOptions.singleton;
    // Starting values are recorded so the test holds whatever the options start as.
    bool music = options.enableMusic, sound = options.enableSound;
    Key(play, "ToggleMusic");
    Assert.Equal((!music, sound), (options.enableMusic, options.enableSound));
    Key(play, "ToggleSound");
    Assert.Equal((!music, !sound), (options.enableMusic, options.enableSound));
    // Both keys are pressed before a single frame, so both options flip back together.
    Host.Press("ToggleMusic");
    Key(play, "ToggleSound");
    Assert.Equal((music, sound), (options.enableMusic, options.enableSound));
  }

  [Fact]
  public void PauseMenuSaveGameLogsTheNameAndLoadGameStaysOff() {
    Play play = new Play().Run();
    TextWriter stderr = Console.Error;
    StringWriter log = new StringWriter();
    Console.SetError(log);
    try {
      // The button is pressed while Console.Error goes to the log, to catch the save message.
      play.Button("Save Game");
    } finally {
      Console.SetError(stderr);
    }
    Assert.Contains("Saving game as test0", log.ToString());
    play.Run();
    // Save Game stays on after the save, while Load Game and Delete All Saves stay off.
    Assert.True(play.Shows("[Save Game]\n[Load Game|off]\n[Delete All Saves|off]"));
  }
}
