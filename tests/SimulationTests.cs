using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Tenants, people, the clock and disconnection, run at fast frames, then the rules they rest on.
/// Day 1 is Monday; each test also checks that no "Error:" line was logged.
/// </summary>
public class SimulationTests : IDisposable {
  readonly TextWriter stderr = Console.Error;
  readonly StringWriter errors = new StringWriter();

  public SimulationTests() {
    Console.SetError(errors);
    UnityEngine.Random.InitState(8);
  }

  public void Dispose() {
    Console.SetError(stderr);
  }

  void NoErrors() {
    Assert.DoesNotContain("Error:", errors.ToString());
  }

  static DateTime At(int day, int hour, int minute = 0) {
    return new DateTime(1, 1, day, hour, minute, 0);
  }

  /// <summary>Runs frames (1 s = 5 game minutes at Normal) until the clock reaches t.</summary>
  static Play Until(Play p, DateTime t, float seconds = 1f) {
    while (p.Singletons.time.time < t) {
      p.Run(1, seconds);
    }
    return p;
  }

  static OfficeGroup Group(Play p, GraphNode<PathNode> source, int people) {
    GameObject go = (GameObject)UnityEngine.Object.Instantiate(p.scene.officeGroupPrefab, source.nodeValue.Position, Quaternion.identity);
    OfficeGroup g = go.GetComponent<OfficeGroup>();
    g.source = source;
    g.personCount = people;
    return g;
  }

  [Fact]
  public void TenantsRentFromDemandPayWeeklyAddDemandAndAnUnhappyCafeLeaves() {
    Play p = new Play().Run(2);
    p.Build("Office", 0, 0).Build("Cafe", 3, 0);
    OfficeBehavior office = p.All<OfficeBehavior>().Single();
    CafeBehavior cafe = p.All<CafeBehavior>().Single();
    OfficeDemandBehavior demand = p.Singletons.officeDemandBehavior;
    Until(p, At(1, 7, 55));
    Assert.False(office.occupied || cafe.occupied);
    int funds = p.Funds;
    Until(p, At(1, 8, 5));
    Assert.True(office.occupied && cafe.occupied);
    Assert.Equal(funds + 200 + 100, p.Funds);
    Assert.Equal(15f, demand.officeDemand);
    Assert.Equal(3.0, p.Singletons.cafeDemand.cafeDemand);

    Until(p, At(1, 17, 55));
    float before = demand.officeDemand, happiness = office.happiness;
    Assert.True(happiness > 0);
    Until(p, At(1, 18, 5));
    Assert.Equal(before + happiness / 10f, demand.officeDemand, 3);

    Until(p, At(1, 23, 55));
    funds = p.Funds;
    int served = cafe.totalServedToday;
    Assert.True(served > 0);
    Until(p, At(2, 0, 5));
    Assert.Equal(funds + 3 * served, p.Funds);

    // Raising the cafe's rent from $100 to $500 makes it unhappy: next Monday it leaves unpaid.
    p.ClickCell(3, 0).Button("Set rent to $500");
    Until(p, At(8, 0, 5));
    Assert.False(cafe.occupied);
    Assert.Equal(100, cafe.lastWeekRent);
    funds = p.Funds;
    Until(p, At(8, 8, 5));
    Assert.True(office.occupied);
    Assert.False(cafe.occupied);
    Assert.Equal(funds + 200, p.Funds);
    NoErrors();
  }

  /// <summary>
  /// The office is on floor 1 above the near cafe, reached by stairs; the far cafe is rented first.
  /// Random cafe-goers are set to come from 10:00 to 11:00 only, so they are done before lunch.
  /// </summary>
  [Fact]
  public void CommutersLunchersAndCafeGoersWalkAndRideTheStairs() {
    Play p = new Play().Run(2);
    p.Singletons.randomSim.randomLunchingTime = new[] { 10, 11 };
    p.Singletons.randomSim.randomLunchProbability = 0.2f;
    p.Build("Cafe", 3, 0).Build("Cafe", 0, 0).Build("Stairs", 1, 0).Button("Floor Up").Build("Office", 0, 0);
    OfficeBehavior office = p.All<OfficeBehavior>().Single();
    CafeBehavior far = p.All<CafeBehavior>()[0], near = p.All<CafeBehavior>()[1];
    TowerStats stats = p.Singletons.towerStats;
    Until(p, At(1, 7, 55));
    Assert.Equal(0, stats.population);

    bool onStairs = false;
    while (p.Singletons.time.time < At(1, 8, 40)) {
      p.Run(1, 0.1f);
      onStairs |= p.All<OfficeGroup>().Any(g => g.transform.position.y > 0.55f && g.transform.position.y < 0.95f);
    }
    Assert.True(onStairs);
    Assert.True(office.occupied);
    Assert.Equal(office.maxPopulation, office.currentPopulation);
    Assert.Equal(office.maxPopulation, stats.population);

    Until(p, At(1, 10, 59), 0.1f);
    Assert.True(near.totalServedToday + far.totalServedToday > 0);

    bool atNear = false, atFar = false;
    while (p.Singletons.time.time < At(1, 12, 30)) {
      p.Run(1, 0.1f);
      atNear |= near.eatingGroups.Any(g => g.source == office.rootNode);
      atFar |= far.eatingGroups.Any(g => g.source == office.rootNode);
    }
    Assert.True(atNear);
    Assert.False(atFar);
    Assert.Equal(office.maxPopulation, office.currentPopulation);
    Assert.Contains(office.happinessReasons, r => r.second.StartsWith("Lunch only took"));

    Until(p, At(1, 18, 40));
    Assert.Equal(0, office.currentPopulation);
    Assert.Equal(0, stats.population);

    // Evicted while its people are out at lunch: demand lets the office again, and the old
    // tenant's groups neither leave from it nor come back into it.
    Until(p, At(2, 11, 6));
    p.ClickCell(0, 0).Button("Evict (-$200)");
    Assert.False(office.occupied);
    Until(p, At(2, 14));
    Assert.Equal(office.maxPopulation, office.currentPopulation);
    Assert.Equal(office.maxPopulation, stats.population);
    NoErrors();
  }

  /// <summary>A week at SuperDuperFast in 3-minute frames, then pause and unpause.</summary>
  [Fact]
  public void ClockFiresDayAndWeekEventsAtTheirHoursAndPauses() {
    Play p = new Play().Run();
    GameTime time = p.Singletons.time;
    List<string> fired = new List<string>();
    Action<string, DateTime> log = (name, t) => fired.Add(string.Format("{0} {1:ddd HH:mm}{2}", name, t,
      time.time >= t && time.time < t.AddMinutes(3) ? "" : " late"));
    time.Sunrise += t => log("Sunrise", t);
    time.Sunset += t => log("Sunset", t);
    time.NewDay += t => log("NewDay", t);
    time.LunchtimeStart += t => log("Lunch", t);
    time.WorkweekStart += t => log("Workweek", t);
    time.WorkdayStart += t => log("WorkdayStart", t);
    time.WorkdayEnd += t => log("WorkdayEnd", t);
    p.Button("SuperDuperFast");
    Until(p, At(8, 8, 30), 0.05f);

    Assert.Equal(new[] { "Sunrise Mon 06:00", "Workweek Mon 08:00", "WorkdayStart Mon 08:00", "Lunch Mon 11:00",
      "WorkdayEnd Mon 18:00", "Sunset Mon 20:00", "NewDay Tue 00:00" }, fired.Take(7));
    Assert.DoesNotContain(fired, f => f.EndsWith("late"));
    Assert.Equal(new[] { "Workweek Mon 08:00", "Workweek Mon 08:00" }, fired.Where(f => f.StartsWith("Workweek")));
    Assert.Equal(6, fired.Count(f => f.StartsWith("WorkdayStart")));
    Assert.Equal(5, fired.Count(f => f.StartsWith("WorkdayEnd")));
    Assert.DoesNotContain(fired, f => f.StartsWith("Workday") && (f.Contains("Sat") || f.Contains("Sun")));
    Assert.Equal(new[] { 7, 8, 7, 7 }, new[] { "Lunch", "Sunrise", "Sunset", "NewDay" }.Select(n => fired.Count(f => f.StartsWith(n))));

    // The menu pauses and gives back the speed it found; the Paused button and a speed key too.
    Host.Press("OpenMenu");
    DateTime frozen = p.Run().Singletons.time.time;
    Assert.True(time.Paused);
    Assert.Equal(frozen, p.Run(5).Singletons.time.time);
    Host.Press("OpenMenu");
    p.Run(2);
    Assert.Equal(GameTime.GameSpeed.SuperDuperFast, time.speed);
    Assert.Equal(360, (time.time - frozen).TotalSeconds, 2);
    p.Button("Paused").Run(3);
    Assert.True(time.Paused);
    Assert.Equal(720, (time.time - frozen).TotalSeconds, 2);
    Host.Press("Alpha2");
    p.Run(2);
    Assert.Equal(726, (time.time - frozen).TotalSeconds, 2);
    NoErrors();
  }

  [Fact]
  public void DemolishingTheOnlyStairsCutsOffTheFloorAboveUntilNewStairsAreBuilt() {
    Play p = new Play().Run(2);
    p.Build("Office", 0, 0).Build("Stairs", 1, 0).Button("Floor Up").Build("Office", 0, 0);
    OfficeBehavior lower = p.All<OfficeBehavior>()[0], upper = p.All<OfficeBehavior>()[1];
    p.Button("Floor Down").ClickCell(1, 0).Button("Demolish");
    p.Run();
    Assert.Empty(p.All<StairBehavior>());
    Assert.True(upper.Disconnected);
    Assert.False(lower.Disconnected);
    p.Button("Floor Up").Run();
    Assert.True(p.Shows("<noConnection>"));
    Until(p, At(1, 8, 30));
    Assert.True(lower.occupied);
    Assert.False(upper.occupied);

    p.Button("Floor Down").Build("Stairs", 1, 0);
    Assert.False(upper.Disconnected);
    p.Button("Floor Up").Run();
    Assert.False(p.Shows("<noConnection>"));
    p.Run(3, 1f);
    Assert.True(upper.occupied);
    NoErrors();
  }

  /// <summary>
  /// Transit: under 15 minutes +0.1 a person, under 30 none, else -1 (groups walked from outside
  /// with a backdated departure). Lunch: under 60 minutes +0.5 a person, under 90 none, else -1.
  /// </summary>
  [Fact]
  public void TransitAndLunchTimesFallIntoTheirHappinessBands() {
    Play p = new Play().Run(2);
    p.Build("Office", 0, 0);
    OfficeBehavior office = p.All<OfficeBehavior>().Single();
    Until(p, At(1, 18, 30));
    Assert.Equal(0, office.currentPopulation);

    GraphNode<PathNode> outside = p.Singletons.pathfinder.OutsideNodes[0];
    foreach ((int minutes, float change, string text) in new[] { (0, 0.1f, "in just "),
        (10, 0f, "in 1"), (30, -1f, "in 3") }) {
      OfficeGroup g = Group(p, outside, 2);
      Assert.True(g.StartOnPath(p.Singletons.pathfinder.FindPath(outside, office.rootNode), 0f, -1));
      g.departureTime = g.departureTime.AddMinutes(-minutes);
      while (g != null) {
        p.Run(1, 0.1f);
      }
      Assert.Equal(change, g.carriedHappiness);
      Assert.Contains("from outside the tower to its destination " + text, g.carriedHappinessReason);
    }
    Assert.Equal(0, p.Singletons.towerStats.population);

    foreach ((int minutes, float change, string text) in new[] { (59, 0.5f, "Lunch only took 59 minutes!"),
        (60, 0f, "Lunch took 60 minutes."), (89, 0f, "Lunch took 89 minutes."),
        (90, -1f, "Lunch took 90 minutes.") }) {
      OfficeGroup g = Group(p, office.rootNode, 1);
      g.creationTime = At(1, 12);
      g.arrivalTime = g.creationTime.AddMinutes(minutes);
      float before = office.happiness;
      office.Enter(g, g.arrivalTime);
      Assert.Equal(before + change, office.happiness, 4);
      Assert.Equal(text, office.happinessReasons.Last().second);
    }
    p.Run();
    Assert.Equal(4, office.currentPopulation);
    Assert.Equal(4, p.Singletons.towerStats.population);
    NoErrors();
  }

  /// <summary>
  /// X is kept at happiness 100 (3 demand a workday, 15 a tenancy); Z and W are unhappy, W after a
  /// rent rise, so only Z gets the same-rent bonus on Monday. Y, built on Saturday, waits for a weekday.
  /// </summary>
  [Fact]
  public void WeeklyRentKeepsOrLosesTenantsAndDemandIsCappedAndSpentOnWeekdays() {
    Play p = new Play().Run(2);
    p.Build("Office", 0, 0).Build("Office", 3, 0).Build("Office", 0, 3);
    OfficeBehavior[] o = p.All<OfficeBehavior>();
    OfficeBehavior x = o[0], z = o[1], w = o[2];
    OfficeDemandBehavior demand = p.Singletons.officeDemandBehavior;
    demand.officeDemand = 14.9f;
    p.ClickCell(0, 0).Button("Set rent to $600");
    Until(p, At(1, 8, 30));
    Assert.False(x.occupied);
    Assert.True(z.occupied && w.occupied);
    Assert.Equal(4.9f, demand.officeDemand, 4);
    demand.officeDemand = 15f;
    p.Run();
    Assert.True(x.occupied);
    Assert.Equal(0f, demand.officeDemand);

    p.ClickCell(0, 3).Button("Set rent to $300");
    x.happiness = 100;
    z.happiness = w.happiness = 0;
    Until(p, At(1, 18, 5));
    Assert.Equal(3f, demand.officeDemand);
    Until(p, At(4, 18, 5));
    Assert.Equal(12f, demand.officeDemand);
    Until(p, At(6, 8, 5));
    Assert.Equal(15f, demand.officeDemand);
    p.Build("Office", 3, 3);
    OfficeBehavior y = p.All<OfficeBehavior>()[3];
    Until(p, At(7, 23, 0));
    Assert.False(y.occupied);
    Assert.Equal(15f, demand.officeDemand);

    demand.officeDemand = 0;
    z.happiness = w.happiness = -3;
    int funds = p.Funds;
    Until(p, At(8, 8, 5));
    Assert.True(x.occupied && z.occupied);
    Assert.Contains(z.happinessReasons, r => r.second.StartsWith("Rent stayed"));
    Assert.DoesNotContain(w.happinessReasons, r => r.second.StartsWith("Rent stayed"));
    Assert.False(w.occupied);
    Assert.Equal(0, w.currentPopulation);
    Assert.Equal(funds + 600 + 200, p.Funds);
    Until(p, At(8, 18, 5));
    Assert.True(x.happiness > 10);
    Assert.Equal(0f, demand.officeDemand);
    NoErrors();
  }

  /// <summary>
  /// Groups of 12, 12 and 5 reach the elevator together: one merged call; the car takes the first
  /// 12 only (the 5 waits behind the 12 that does not fit), rides up, lets it off on floor 1 and
  /// comes back for the other two.
  /// </summary>
  [Fact]
  public void ElevatorCallsMergeAndCarsLoadUpToCapacityRideAndLetOff() {
    Play p = new Play().Run(2);
    p.Singletons.randomSim.randomLunchProbability = 0;
    p.Build("Elevator", 3, 0).ClickCell(3, 0).Button("Add Floor Up");
    p.Build("Cafe", 2, 0).Button("Floor Up").Build("Office", 2, 0);
    ElevatorBehavior elevator = p.All<ElevatorBehavior>().Single();
    ElevatorCarBehavior car = p.All<ElevatorCarBehavior>().Single();
    OfficeBehavior office = p.All<OfficeBehavior>().Single();
    p.Run();
    GraphNode<PathNode> outside = p.Singletons.pathfinder.OutsideNodes[0];
    OfficeGroup[] groups = new[] { 12, 12, 5 }.Select(n => Group(p, outside, n)).ToArray();
    foreach (OfficeGroup g in groups) {
      Assert.True(g.StartOnPath(p.Singletons.pathfinder.FindPath(outside, office.rootNode), 0f, -1));
    }
    List<OfficeGroup> waiting = elevator.GroupsGoingDirectionFromFloor(0, ElevatorDirection.Up);
    while (waiting.Count == 0) {
      p.Run(1, 0.05f);
    }
    Assert.Equal(groups, waiting);
    Assert.Contains("Number of floor calls: 1", elevator.InfoString());

    p.Run(1, 0.05f);
    Assert.Equal(new[] { groups[0] }, car.transportingGroups);
    Assert.Equal(12, car.occupancy);
    Assert.Equal(new[] { groups[1], groups[2] }, waiting);
    Assert.Contains("Number of floor calls: 1", elevator.InfoString());
    Assert.Same(car.transform, groups[0].transform.parent);
    Assert.Equal(car.transform.position.y, groups[0].transform.position.y, 4);
    Assert.True(car.transform.position.y > 0.5f);

    while (car.occupancy > 0) {
      p.Run(1, 0.05f);
    }
    Assert.Equal(1, car.currentFloor);
    Assert.Null(groups[0].transform.parent);
    Assert.True(groups[0] == null || groups[0].transform.position.y == 1f);
    while (groups.Any(g => g != null)) {
      p.Run(1, 0.05f);
    }
    Assert.Empty(waiting);
    Assert.Contains("Number of floor calls: 0", elevator.InfoString());
    Assert.Equal(0, p.Singletons.towerStats.population);

    // A group bigger than a car keeps waiting, and the empty car does not answer its call over
    // and over within one frame.
    OfficeGroup big = Group(p, outside, 21);
    Assert.True(big.StartOnPath(p.Singletons.pathfinder.FindPath(outside, office.rootNode), 0f, -1));
    Thread frames = new Thread(() => p.Run(100, 0.05f)) { IsBackground = true };
    frames.Start();
    Assert.True(frames.Join(10000));
    Assert.Equal(new[] { big }, waiting);
    Assert.Equal(0, car.occupancy);
    NoErrors();
  }
}
