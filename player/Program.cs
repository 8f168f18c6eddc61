/*
 * Builds the scene once, then reads standard input line by line until "quit" or end of input. Each
 * trimmed, non-empty line goes to Run, which splits it into a command word and an argument, checks
 * the argument and drives Host. Any error text Run returns is printed.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: builds the scene, then runs frames from the commands typed on standard input, one a
/// line.
/// </summary>
public static class Program {
  public static void Main() {
    Scene.Build();
    string line;
    // ReadLine gives null at end of input, which ends the loop the same way as quit.
    while ((line = Console.ReadLine()) != null) {
      line = line.Trim();
      if (line == "quit") {
        break;
      }
      // Only non-empty lines reach Run, so its split always yields a words[0].
      if (line.Length > 0) {
        string error = Run(line);
        if (error != null) {
          Console.WriteLine(error);
        }
      }
    }
  }

  /// <summary>
  /// Runs one command; returns the error to say, or null.
  /// </summary>
  public static string Run(string line) {
    // At most two pieces, so "type hello world" keeps "hello world" whole; the rest can start with
    // spaces, hence the Trim below.
    string[] words = line.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
    string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
    string[] numbers = argument.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    int frames;
    // seconds keeps 0.1 when run gets no second number: "run 5" calls Host.Frame(0.1f) five times.
    float x, y, seconds = 0.1f;
    KeyCode key;
    switch (words[0]) {
      case "run":
        // A negative count passes this check and runs no frames.
        if (numbers.Length == 0 || !int.TryParse(numbers[0], out frames) ||
            (numbers.Length > 1 && !float.TryParse(numbers[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))) {
          return "usage: run N [S]";
        }
        for (int i = 0; i < frames; i++) {
          Host.Frame(seconds);
        }
        return null;
      case "mouse":
        if (numbers.Length != 2 || !float.TryParse(numbers[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
            !float.TryParse(numbers[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
          return "usage: mouse X Y";
        }
        Host.SetMouse(x, y);
        return null;
      case "click":
        // No argument means a left click, sent as button 0; right is button 1.
        if (argument != string.Empty && argument != "left" && argument != "right") {
          return "usage: click [left|right]";
        }
        Host.Click(argument == "right" ? 1 : 0);
        return null;
      case "key":
        if (argument == string.Empty) {
          return "usage: key NAME";
        }
        Host.Press(argument);
        return null;
      case "hold":
      case "release":
        // Enum.TryParse matches KeyCode member names such as Alpha1 or LeftControl,
        // case-sensitively.
        if (!Enum.TryParse(argument, out key)) {
          return "no such key: " + argument;
        }
        if (words[0] == "hold") {
          Host.Hold(key);
        } else {
          Host.Release(key);
        }
        return null;
      case "button":
        // A live button appears in the transcript as "[name]" and an off one as "[name|off]"; only
        // a live one is clicked.
        if (Host.Transcript.Exists(l => l.Contains("[" + argument + "]"))) {
          Host.ClickButton(argument);
          return null;
        }
        return Host.Transcript.Exists(l => l.Contains("[" + argument + "|off]")) ? "button is off: " + argument : "no such button: " + argument;
      case "type":
        Host.TypeText(argument);
        return null;
      case "screen":
        Console.WriteLine(string.Join(Environment.NewLine, Host.Transcript));
        return null;
      default:
        return "unknown command: " + words[0];
    }
  }
}
