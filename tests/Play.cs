using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the player's scene as a user would: frames, buttons by label, clicks on cell pixels.
/// </summary>
public class Play {
  public readonly Scene scene = Scene.Build();

  public GameSingletons Singletons { get { return scene.singletons; } }
  public int Funds { get { return scene.singletons.wallet.funds; } }
  public string Screen { get { return string.Join("\n", Host.Transcript); } }

  public Play Run(int frames = 1, float seconds = 0.1f) {
    for (int i = 0; i < frames; i++) {
      Host.Frame(seconds);
    }
    return this;
  }

  /// <summary>Clicks an on-screen button, which must be drawn, and runs that frame.</summary>
  public Play Button(string label) {
    Assert.Contains(Host.Transcript, line => line.Contains("[" + label + "]") || line.Contains("[" + label + "|off]"));
    Host.ClickButton(label);
    return Run();
  }

  /// <summary>Moves the mouse over a cell of the current floor and clicks it.</summary>
  public Play ClickCell(int column, int row, int mouseButton = 0) {
    return ClickPixel(Scene.CellPixel(column, row), mouseButton);
  }

  /// <summary>Moves the mouse to a pixel (from the bottom-left) and clicks there (press, then release).</summary>
  public Play ClickPixel(Vector2 pixel, int mouseButton = 0) {
    Host.SetMouse(pixel.x, pixel.y);
    Run();
    Host.Click(mouseButton);
    return Run(2);
  }

  /// <summary>Picks a unit from the builder bar by its name and places it on a cell.</summary>
  public Play Build(string unit, int column, int row) {
    string label = Host.Transcript.SelectMany(l => l.Split("  ")).First(b => b.StartsWith("[" + unit + " (")).Trim('[', ']');
    return Button(label).ClickCell(column, row);
  }

  public bool Shows(string text) {
    return Screen.Contains(text);
  }

  public T[] All<T>() where T : class {
    return Host.FindAll<T>().ToArray();
  }
}
