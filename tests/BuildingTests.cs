/*
 * Exercises building through the Play driver. Each test starts a fresh scene, runs two frames,
 * then picks units from the builder bar, clicks cells and buttons by label, and checks funds, the
 * drawn screen text and the live behaviours. Offices counts only enabled offices, so a unit still
 * held on the cursor is left out, while All counts it too. RunUntil steps frames until a game
 * condition holds and fails the test if it never does.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Building from the bar, floors, selection and the units' menus.</summary>
public class BuildingTests {
  /// <summary>
  /// An office picked from the bar but not yet placed is disabled, so it is missing here while
  /// All&lt;OfficeBehavior&gt;() still counts it; this is why BuildFromTheBar sees 3 here but 4
  /// from All.
  /// </summary>
  static OfficeBehavior[] Offices(Play p) {
    return p.All<OfficeBehavior>().Where(o => o.enabled).ToArray();
  }

  /// <summary>Runs one-second frames until the condition holds (at most max frames).</summary>
  static Play RunUntil(Play p, Func<bool> done, float seconds = 1f, int max = 200) {
    for (int i = 0; i < max && !done(); i++) {
      p.Run(1, seconds);
    }
    Assert.True(done());
    return p;
  }

  /// <summary>
  /// Projects a world point through the scene camera to the pixel a user would click, for targets
  /// that are not on a cell, such as a walking group.
  /// </summary>
  static Play ClickAt(Play p, Vector3 world) {
    return p.ClickPixel(p.Singletons.sceneCamera.WorldToScreenPoint(world));
  }

  [Fact]
  public void BuildFromTheBar() {
    Play p = new Play().Run(2);
    p.Build("Office", 0, 0);
    Assert.Equal(19000, p.Funds);
    Assert.Single(Offices(p));

    // A second office on the same cell is refused and nothing is charged, and while that unit
    // stays held the bar's purchase buttons are drawn off.
    p.Build("Office", 0, 0);
    Assert.True(p.Shows("Can't place a property too close to another property."));
    Assert.Equal(19000, p.Funds);
    Assert.True(p.Shows("[Office ($1,000)|off]  [Cafe ($2,000)|off]"));
    // Cancelling drops the held office entirely: All, which also counts disabled offices, finds
    // only the placed one.
    p.Button("Cancel Building Placement").Run();
    Assert.True(p.Shows("Canceled property placement."));
    Assert.True(p.Shows("[Office ($1,000)]"));
    Assert.Single(p.All<OfficeBehavior>());

    // A right click (mouse button 1) with the cafe held places nothing and charges nothing.
    p.Button("Cafe ($2,000)").ClickCell(1, 1, 1);
    Assert.Empty(p.All<CafeBehavior>());
    Assert.Equal(19000, p.Funds);

    // With Ctrl held each placement picks up another office. Two more placements take 19000 to
    // 17000 and leave 3 placed offices plus a 4th held one, which the right click on cell 2, 2
    // then discards.
    Host.Hold(KeyCode.LeftControl);
    p.Build("Office", 3, 0).ClickCell(3, 3);
    Host.Release(KeyCode.LeftControl);
    Assert.Equal(17000, p.Funds);
    Assert.Equal(3, Offices(p).Length);
    Assert.Equal(4, p.All<OfficeBehavior>().Length);
    p.ClickCell(2, 2, 1);
    Assert.Equal(3, p.All<OfficeBehavior>().Length);

    // At 1500 only units priced at or under the funds stay on: Office $1,000 and Stairs $500, not
    // Cafe $2,000 or Elevator $3,000.
    p.Singletons.wallet.funds = 1500;
    p.Run();
    Assert.True(p.Shows("[Office ($1,000)]  [Cafe ($2,000)|off]  [Stairs ($500)]  [Elevator ($3,000)|off]"));
  }

  /// <summary>Above floor 0 a unit must stand on another.</summary>
  [Fact]
  public void OfficeOnFloor1OnlyAboveAnotherProperty() {
    Play p = new Play().Run(2);
    // The stairs ($500) and the office ($1,000) account for the 1,500 spent. The office on cell 0,
    // 0 of floor 1 has the stairs below it; cell 1, 1 has nothing below it.
    p.Build("Stairs", 0, 0).Button("Floor Up");
    p.Build("Office", 0, 0);
    Assert.Equal(18500, p.Funds);
    Assert.Equal(1, Assert.Single(Offices(p)).FloorNumber);
    p.Build("Office", 1, 1);
    Assert.True(p.Shows("Must place a property directly above another property."));
    Assert.Equal(18500, p.Funds);
    Assert.Single(Offices(p));
  }

  [Fact]
  public void FloorUpOnlyOnceStairsReachIt() {
    Play p = new Play().Run(2);
    // Both floor buttons are off until stairs are built. On floor 1 Up turns off and Down on, and
    // back on floor 0 it is the reverse.
    Assert.True(p.Shows("[Floor Up|off]"));
    Assert.True(p.Shows("[Floor Down|off]"));
    p.Build("Stairs", 1, 1);
    Assert.True(p.Shows("[Floor Up]"));
    p.Button("Floor Up").Run();
    Assert.Equal(1, p.Singletons.floorManager.CurrentFloor);
    Assert.True(p.Shows("[Floor Up|off]"));
    Assert.True(p.Shows("[Floor Down]"));
    p.Button("Floor Down").Run();
    Assert.Equal(0, p.Singletons.floorManager.CurrentFloor);
    Assert.True(p.Shows("[Floor Up]"));
    Assert.True(p.Shows("[Floor Down|off]"));
    // Moving the view adds no second set of walk nodes to floors that have theirs.
    foreach (float y in new[] { 0.5f, 1f }) {
      Assert.Single(p.Singletons.pathfinder.NearestNode(new Vector3(2f, y, 0f)).nodeValue.CornerBuildings);
    }
  }

  [Fact]
  public void SelectAnOfficeAndAGroup() {
    Play p = new Play().Run(2);
    p.Build("Office", 3, 3).ClickCell(3, 3);
    Assert.True(p.Shows("{Office}"));
    Assert.True(p.Shows("<neutralFace0>"));
    Assert.True(p.Shows("Rent: $200"));
    Assert.True(p.Shows("[Set rent to $300]"));
    OfficeBehavior office = Offices(p)[0];
    // Waits for tenants before looking for an office group.
    RunUntil(p, () => office.occupied);
    // A group walking over the foundation, not under the office (cell 3, 3 spans x and z 1 to 2).
    Func<OfficeGroup, bool> clear = g => Math.Abs(g.transform.position.x) < 1.9f && Math.Abs(g.transform.position.z) < 1.9f &&
      (g.transform.position.x < 0.8f || g.transform.position.z < 0.8f);
    // Short 0.1-second frames, so a group is caught while it is still inside the clear area rather
    // than after it has stepped past.
    RunUntil(p, () => p.All<OfficeGroup>().Any(clear), 0.1f);
    // Pausing keeps the chosen group where its position is read, so the projected pixel still
    // lands on it.
    p.Button("Paused");
    OfficeGroup group = p.All<OfficeGroup>().First(clear);
    ClickAt(p, group.transform.position);
    Assert.True(p.Shows("Office group of size " + group.personCount));
    p.ClickCell(3, 3).Button("Show Logs").Run();
    Assert.True(p.Shows("Happy:  Moved in to new office!"));
    Assert.True(p.Shows("<neutralFace1>"));
    Assert.True(p.Shows("[Show Menu]"));
    Assert.False(p.Shows("[Set rent to $300]"));
  }

  [Fact]
  public void OfficeSetRentEvictDemolish() {
    Play p = new Play().Run(2);
    // Walk graph size before the office exists; after Demolish the counts must match again, so
    // demolition removes every node and edge the office added.
    int nodes = p.Singletons.pathfinder.NodeCount, edges = p.Singletons.pathfinder.EdgeCount;
    p.Build("Office", 1, 1).ClickCell(1, 1).Button("Set rent to $600").Run();
    Assert.True(p.Shows("[Set rent to $600|off]"));
    Assert.True(p.Shows("[Set rent to $200]"));
    Assert.True(p.Shows("Rent: $600"));
    OfficeBehavior office = Offices(p)[0];
    RunUntil(p, () => office.occupied && office.currentPopulation == office.maxPopulation);
    // 19000 after the $1,000 office, plus $600, the rent set above, by the time the office is
    // full.
    Assert.Equal(19600, p.Funds);
    // Evicting repays that $600, 19600 back to 19000, and the tower's population drops to 0.
    p.Button("Evict (-$600)").Run();
    Assert.False(office.occupied);
    Assert.Equal(19000, p.Funds);
    Assert.Equal(0, p.Singletons.towerStats.population);
    Assert.True(p.Shows("[Evict (-$600)|off]"));
    p.Button("Demolish").Run();
    Assert.Empty(p.All<OfficeBehavior>());
    Assert.DoesNotContain(office, p.Singletons.floorManager[0]);
    Assert.Equal(nodes, p.Singletons.pathfinder.NodeCount);
    Assert.Equal(edges, p.Singletons.pathfinder.EdgeCount);
    Assert.False(p.Shows("Rent:"));
  }

  /// <summary>Demand rents the cafe at $100, then again at $200 right after the eviction.</summary>
  [Fact]
  public void CafeSetRentEvictDemolish() {
    Play p = new Play().Run(2);
    p.Build("Cafe", 1, 1).ClickCell(1, 1);
    CafeBehavior cafe = p.All<CafeBehavior>()[0];
    RunUntil(p, () => cafe.occupied);
    // The $2,000 cafe takes funds to 18000, and its first $100 rent takes them to 18100.
    Assert.Equal(18100, p.Funds);
    p.Button("Set rent to $200").Run();
    Assert.True(p.Shows("[Set rent to $200|off]"));
    Assert.True(p.Shows("[Set rent to $100]"));
    Assert.True(p.Shows("Rent: $200"));
    // Button already runs a frame, so the $100 refund (18100 to 18000) shows without Run. Two more
    // frames let demand rent the cafe again at the new $200, giving 18200.
    p.Button("Evict (-$100)");
    Assert.False(cafe.occupied);
    Assert.Equal(18000, p.Funds);
    p.Run(2);
    Assert.True(cafe.occupied);
    Assert.Equal(18200, p.Funds);
    // Demolishing the occupied cafe repays the $200 rent, back to 18000, and takes it off the
    // demand's rented list.
    p.Button("Demolish (-$200)").Run();
    Assert.Equal(18000, p.Funds);
    Assert.Empty(p.All<CafeBehavior>());
    Assert.DoesNotContain(cafe, p.Singletons.floorManager[0]);
    Assert.Empty(p.Singletons.cafeDemand.rentedCafes);
  }

  [Fact]
  public void StairsDemolishCutsFloor1Off() {
    Play p = new Play().Run(2);
    // Office $1,000 and stairs $500 make 18500; the click on cell 1, 1 selects the stairs.
    p.Build("Office", 0, 0).Build("Stairs", 1, 1).ClickCell(1, 1);
    Assert.True(p.Shows("Staircase #"));
    p.Button("Demolish").Run();
    Assert.Empty(p.All<StairBehavior>());
    Assert.Empty(p.Singletons.floorManager[1]);
    // With the stairs gone the floor 1 office is refused, and funds stay at 18500.
    p.Button("Floor Up").Build("Office", 0, 0);
    Assert.True(p.Shows("Must place a property so that it can be accessed from the outside."));
    Assert.Equal(18500, p.Funds);
    Assert.Single(Offices(p));
  }

  [Fact]
  public void ElevatorFloorsCarsDemolish() {
    Play p = new Play().Run(2);
    // Stairs $500, two elevators at $3,000 each and stairs on floor 1 above cell 0, 0 spend 7,000
    // in all, giving 13000.
    p.Build("Stairs", 3, 0).Build("Elevator", 0, 0).Build("Elevator", 2, 0);
    p.Button("Floor Up").Build("Stairs", 0, 0).Button("Floor Down");
    Assert.Equal(13000, p.Funds);
    // The elevator on cell 0, 0 cannot grow upward, because the floor 1 stairs sit above it, nor
    // downward below floor 0.
    p.ClickCell(0, 0).Button("Add Floor Up").Run();
    Assert.True(p.Shows("Can't add floor to elevator; there's something above it."));
    p.Button("Add Floor Down").Run();
    Assert.True(p.Shows("Can't add floor to elevator; can't go below floor 0...for now."));
    p.ClickCell(2, 0).Button("Add Floor Up").Run();
    Assert.True(p.Shows("Serving floors 0 through 1, total of 2"));
    ElevatorBehavior elevator = p.All<ElevatorBehavior>().Single(e => e.HighestFloorServed == 1);
    Assert.Contains(elevator, p.Singletons.floorManager[1]);
    // Five cars at $500 take 13000 to 10500 and reach the cap of six cars, after which the button
    // is off.
    for (int i = 0; i < 5; i++) {
      p.Button("Add Elevator Car (-$500)");
    }
    p.Run();
    Assert.Equal(10500, p.Funds);
    Assert.Equal(6, elevator.CarCount);
    Assert.True(p.Shows("Number of cars: 6/6"));
    Assert.True(p.Shows("[Add Elevator Car (-$500)|off]"));
    // Demolishing this elevator removes it with its cars; the elevator on cell 0, 0 and its single
    // car remain.
    p.Button("Demolish").Run();
    Assert.Single(p.All<ElevatorBehavior>());
    Assert.Single(p.All<ElevatorCarBehavior>());
    Assert.DoesNotContain(elevator, p.Singletons.floorManager[1]);
    // At 400 the remaining elevator cannot afford a $500 car.
    p.Singletons.wallet.funds = 400;
    p.ClickCell(0, 0);
    Assert.True(p.Shows("Number of cars: 1/6"));
    Assert.True(p.Shows("[Add Elevator Car (-$500)|off]"));
  }

  /// <summary>
  /// A path registers with the building it ends at and the transit it rides: commuters to an office
  /// on floor 1 keep the stairs' and the office's Demolish off until they are in.
  /// </summary>
  [Fact]
  public void PathsInUseBlockDemolishOfTheirEndAndTheirTransit() {
    Play p = new Play().Run(2);
    p.Build("Stairs", 0, 0).Button("Floor Up").Build("Office", 0, 0).ClickCell(0, 0);
    OfficeBehavior office = Offices(p)[0];
    // Three frames after move-in, commuters are still on their way up, so the office's Demolish is
    // drawn off.
    RunUntil(p, () => office.occupied).Run(3);
    Assert.True(p.Shows("[Demolish (-$200)|off]"));
    p.Button("Floor Down").ClickCell(0, 0);
    Assert.True(p.Shows("Staircase #"));
    // Pressing Demolish while it is off does nothing: the stairs the commuters ride remain.
    p.Button("Demolish").Run();
    Assert.Single(p.All<StairBehavior>());
    Assert.True(p.Shows("[Demolish|off]"));
    // Once the office is full no path is in use, so both Demolish buttons come back on.
    RunUntil(p, () => office.currentPopulation == office.maxPopulation).Run();
    Assert.True(p.Shows("[Demolish]"));
    p.Button("Floor Up").ClickCell(0, 0);
    Assert.True(p.Shows("[Demolish (-$200)]"));
  }

  /// <summary>
  /// The bar's guards: no floor change while holding a unit, no placement on the bar itself, and
  /// Ctrl repeats while funds still cover the cost, as a button does.
  /// </summary>
  [Fact]
  public void BuilderBarGuardsFloorsTheBarAreaAndCtrlRepeatFunds() {
    Play p = new Play().Run(2);
    p.Build("Stairs", 0, 0);
    Assert.True(p.Shows("[Floor Up]"));
    p.Button("Office ($1,000)").Run();
    Assert.True(p.Shows("[Floor Up|off]"));
    // The pixel 512, 75 is on the bar, so the held office is neither placed nor paid for; the
    // right click afterwards drops it.
    p.ClickPixel(new Vector2(512, 75));
    Assert.Equal(19500, p.Funds);
    Assert.Empty(Offices(p));
    p.ClickCell(1, 1, 1);

    // 2000 covers one office. After it is placed, the remaining 1000 still covers another, so Ctrl
    // picks up a second one, held and unpaid; this gives two offices and leaves the bar off.
    p.Singletons.wallet.funds = 2000;
    Host.Hold(KeyCode.RightControl);
    p.Build("Office", 2, 2);
    Host.Release(KeyCode.RightControl);
    Assert.Equal(1000, p.Funds);
    Assert.Equal(2, p.All<OfficeBehavior>().Length);
    Assert.True(p.Shows("[Office ($1,000)|off]"));
  }

  /// <summary>
  /// While a unit is selected, clicks outside the tower's rectangle are ignored; a rent rise on an
  /// occupied office costs 10 happiness a level; Evict and Demolish need funds to repay the rent.
  /// </summary>
  [Fact]
  public void OfficeMenuFollowsSelectionRentHappinessAndFunds() {
    Play p = new Play().Run(2);
    p.Build("Office", 1, 1);
    OfficeBehavior office = Offices(p)[0];
    RunUntil(p, () => office.occupied && office.currentPopulation == office.maxPopulation);
    p.ClickCell(1, 1);
    // This pixel falls outside the tower's rectangle, so the office stays selected and its menu
    // open.
    p.ClickPixel(new Vector2(100, 400));
    Assert.True(p.Shows("[Evict (-$200)]"));
    // $200 to $400 is two rent levels, so happiness falls by 20.
    float before = office.happiness;
    p.Button("Set rent to $400").Button("Show Logs").Run();
    Assert.Equal(before - 20f, office.happiness);
    Assert.True(p.Shows("Sad:  Rent increased."));
    p.Button("Show Menu");
    // At 199 the funds are $1 short of repaying the $200 rent, so Evict and Demolish turn off.
    p.Singletons.wallet.funds = 199;
    p.Run();
    Assert.True(p.Shows("[Evict (-$200)|off]"));
    Assert.True(p.Shows("[Demolish (-$200)|off]"));
  }

  /// <summary>A floor added to an elevator joins the floor's walkways to floor 0.</summary>
  [Fact]
  public void ElevatorFloorUpConnectsTheNewFloor() {
    Play p = new Play().Run(2);
    // The $3,000 elevator on cell 0, 0 is extended to floor 1 before anything is built there.
    p.Build("Office", 1, 0).Build("Elevator", 0, 0).ClickCell(0, 0).Button("Add Floor Up");
    p.Button("Floor Up").Build("Office", 1, 0);
    Assert.Equal(2, Offices(p).Length);
    Assert.False(Offices(p)[1].Disconnected);
  }
}
