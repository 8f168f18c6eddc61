/*
 * Models a rentable office: a tenant moves in through Occupy, pays rent at each workweek start and
 * sends its people in and out as groups on the workday, lunch and week events hooked up in
 * AddEvents. Happiness comes from moving in, rent changes and lunch length. If happiness is
 * negative at the week start, the tenant leaves through Deoccupy; if it is positive at a workday
 * end, it adds office demand. People count in currentPopulation only while inside; returning
 * groups are added back when they reach socket 0 and Enter runs. The menu has one entry per rent
 * level, then Evict, then Demolish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class OfficeBehavior : BuildingUnit
{
  /// <summary>
  /// Happiness deltas; the lunch ones are multiplied by the group's person count, and the
  /// rent-change ones by the number of levels moved.
  /// </summary>
  public const float happinessFromMovingIn = 5f;
  public const float happinessFromSameOrLessRent = 5f;
  public const float happinessFromRentIncrease = -10f;
  public const float happinessFromRentDecrease = +5f;
  public const float happinessFromNoLunch = -5f;
  public const float happinessFromShortLunch = 0.5f;
  public const float happinessFromMediumLunch = 0f;
  public const float happinessFromLongLunch = -1f;

  /// <summary>
  /// Minutes from a lunch group's creation to its return: under 60 is short, under 90 medium,
  /// anything longer is long.
  /// </summary>
  public const float LUNCH_DURATION_SHORT = 60;
  public const float LUNCH_DURATION_MEDIUM = 90;
  public const float LUNCH_DURATION_LONG = 120;

  // Menu indices
  const int MENU_INDEX_EVICT = 0;
  const int MENU_INDEX_DEMOLISH = 1;

  public Material emptyMaterial;
  public Material occupiedMaterial;

  /// <summary>
  /// Max basic renting rights
  /// </summary>
  public int[] rents;

  private int _rentLevel;
  /// <summary>
  /// The level of rent currently set.
  /// [0, rents.Length - 1]
  /// </summary>
  public int RentLevel
  {
    get { return _rentLevel; }
    set
    {
      if (value < 0 || value > rents.Length)
        throw new Exception("Rent level must be between 0 and " + rents.Length);

      _rentLevel = value;
    }
  }
  public int rent
  {
    get { return rents[RentLevel]; }
  }

  /// <summary>
  /// This office cannot be occupied by more than maxPopulation people.
  /// </summary>
  public int maxPopulation;
  /// <summary>
  /// On move-in, maxPopulation is basePopulation plus one draw per rent level up to the current
  /// one; integer Random.Range excludes its maximum, so each draw is 2 to 4 with these defaults.
  /// </summary>
  public int basePopulation = 5;
  public int populationPerRentMin = 2;
  public int populationPerRentMax = 5;

  private int _currentPopulation;
  /// <summary>
  /// The number of people currently in the offices. Each
  /// member of the office is assigned a desk.
  /// </summary>
  public int currentPopulation
  {
    get { return _currentPopulation; }
    // The setter pushes only the difference into the tower-wide population, so every assignment,
    // including a reset to 0, must go through it to keep both totals matched.
    set
    {
      lock (singletons.towerStats)
      {
        singletons.towerStats.population += value - _currentPopulation;
      }
      _currentPopulation = value;
    }
  }

  /// <summary>
  /// Rent collected at the last PayRent: what eviction or demolition costs, and the baseline for
  /// the week-start bonus.
  /// </summary>
  private int lastWeekRent;

  public bool occupied;
  /// <summary>
  /// When the current tenant moved in; groups made before that belong to an earlier tenant.
  /// </summary>
  private DateTime occupiedSince;
  /// <summary>
  /// Demand this tenant has added so far, capped by MaxDemandPerOffice and reset on Deoccupy.
  /// </summary>
  private float totalDemandAdded;

  /// <summary>
  /// Sizes of lunch groups still waiting to leave, drained by Update one group per five game
  /// minutes.
  /// </summary>
  Queue<int> lunchQueue = new Queue<int>();
  CafeBehavior yesterdaysLunch;
  Path lunchPath;
  public GameObject officeGroupPrefab;
  DateTime nextLunchGroupLeaveTime;

  protected override void OnAwake()
  {
    base.OnAwake();
    // A loaded office keeps its saved state; OnStart picks its material from occupied.
    if (!LevelSerializer.IsDeserializing)
      renderer.material = emptyMaterial;
  }

  protected override void OnStart()
  {
    base.OnStart();
    // Menu layout: indices 0 to rents.Length - 1 set each rent level, rents.Length evicts and
    // rents.Length + 1 demolishes.
    int numItems = rents.Length + 2;
    menuItems = new string[numItems];
    menuCallbackMethods = new Action[numItems];
    menuCallbackNames = null;
    menuItemsEnabled = new bool[numItems];
    for (int i = 0; i < rents.Length; i++)
    {
      menuItems[i] = string.Format("Set rent to {0}", rents[i].ToString("C", Wallet.nfi));
      // The copy gives each closure its own level; capturing the shared loop variable would make
      // every button use its final value.
      int rentLevel = i;
      menuCallbackMethods[i] = () => { SetRent(rentLevel); };

      // This button should be enabled only if it's not the current rent level.
      menuItemsEnabled[i] = i != RentLevel;
    }
    menuItems[rents.Length] = string.Format("Evict ({0})", (-rent).ToString("C", Wallet.nfi));
    menuCallbackMethods[rents.Length] = Evict;
    // Evict starts disabled; Occupy enables it and Update recomputes it each frame.
    menuItemsEnabled[rents.Length] = false;

    menuItems[rents.Length + 1] = "Demolish";
    menuCallbackMethods[rents.Length + 1] = Demolish;
    menuItemsEnabled[rents.Length + 1] = true;

    if (LevelSerializer.IsDeserializing)
    {
      if (occupied)
      {
        renderer.material = occupiedMaterial;
        AddEvents();
      }
      else
        renderer.material = emptyMaterial;
    }
    else
    {
      // We didn't get here by deserializing. This behavior is a new addition to the game, and it didn't exist when the level was saved.
      singletons.officeDemandBehavior.emptyOffices.Add(this);
    }
  }

  private void Update()
  {
    if (!singletons.time.Paused && lunchQueue.Count > 0)
    {
      // At most one group leaves per frame, so a long frame delays the later groups.
      if (nextLunchGroupLeaveTime.CompareTo(singletons.time.time) <= 0)
      {
        int size = lunchQueue.Dequeue();
        // The group is stamped with its scheduled leave time rather than the current time, so the
        // lunch length measured in Enter starts when it was due to go.
        OfficeGroup og = CreateOfficeGroup(size, this, nextLunchGroupLeaveTime);
        if (!og.StartOnPath(lunchPath, nextLunchGroupLeaveTime, (int)TransitBuildingInAndOutSockets.ENTERING_BUILDING_ONE))
          Debug.LogError("Unable to start a lunch group on its path.");
        // Socket 0 is routed to Enter by CallArrivalEvent, so the group is counted back in on its
        // return.
        og.SetReturnArrivalSocket(0);
        currentPopulation -= og.personCount;
        nextLunchGroupLeaveTime = nextLunchGroupLeaveTime.AddMinutes(5);
      }
    }
    // Demolish needs no paths ending here and enough funds to repay last week's rent; Evict also
    // needs a tenant.
    menuItemsEnabled[rents.Length + 1] = (pathsThatEndHere.Count == 0 && singletons.wallet.funds >= lastWeekRent);
    menuItemsEnabled[rents.Length] = menuItemsEnabled[rents.Length + 1] && occupied;
  }

  private void OnDestroy()
  {
    if (singletons != null &&
        singletons.officeDemandBehavior != null)
    {
      if (singletons.officeDemandBehavior.emptyOffices != null)
        singletons.officeDemandBehavior.emptyOffices.Remove(this);
      if (singletons.officeDemandBehavior.occupiedOffices != null)
        singletons.officeDemandBehavior.occupiedOffices.Remove(this);
    }

    if (occupied)
      RemoveEvents();
  }

  public void Evict()
  {
    // Eviction pays back last week's rent; without enough funds nothing happens.
    if (occupied && singletons.wallet.funds >= lastWeekRent)
    {
      singletons.wallet.RemoveFunds(lastWeekRent, gameObject);
      Deoccupy();
    }
  }

  override protected void OnDemolish()
  {
    // Make sure not to leave anyone homeless.
    // If you can't pay (or the office is empty),
    //   okay to tear down
    if (occupied)
      Evict();
  }

  public void Occupy(DateTime occupyTime)
  {
    if (!enabled)
      throw new System.Exception("Tried to occupy a disabled office!");

    renderer.material = occupiedMaterial;
    SetDimness(dimnessLevel);
    // The first week's rent is collected at once, which also sets lastWeekRent.
    PayRent();
    // Groups created before this moment are turned away by Enter.
    occupiedSince = occupyTime;
    singletons.officeDemandBehavior.emptyOffices.Remove(this);
    singletons.officeDemandBehavior.occupiedOffices.Add(this);
    AddEvents();
    AddHappiness(happinessFromMovingIn, "Moved in to new office!");

    maxPopulation = basePopulation;
    // Example: at RentLevel 1 there are two draws, say 3 and 4, giving 5 + 3 + 4 = 12 people.
    for (int i = 0; i < RentLevel + 1; i++)
      maxPopulation += UnityEngine.Random.Range(populationPerRentMin, populationPerRentMax);

    // Starting from 0 makes the whole maxPopulation walk in from outside.
    currentPopulation = 0;
    CreateAndSendEnteringGroups(occupyTime);

    menuItemsEnabled[rents.Length] = true;
    menuItems[rents.Length + 1] = string.Format("Demolish ({0})", (-rent).ToString("C", Wallet.nfi));

    occupied = true;
  }

  public void Deoccupy()
  {
    renderer.material = emptyMaterial;
    singletons.officeDemandBehavior.emptyOffices.Add(this);
    singletons.officeDemandBehavior.occupiedOffices.Remove(this);
    RemoveEvents();
    happiness = 0;
    totalDemandAdded = 0;
    maxPopulation = 0;
    // Setting this to 0 through the setter removes these people from the tower total; those
    // still waiting to go to lunch go nowhere.
    currentPopulation = maxPopulation;
    lunchQueue.Clear();

    menuItemsEnabled[rents.Length] = false;
    menuItems[rents.Length + 1] = "Demolish";

    occupied = false;
  }

  public void PayRent()
  {
    singletons.wallet.AddFunds(rent, gameObject);
    lastWeekRent = rent;
    menuItems[rents.Length] = string.Format("Evict ({0})", (-lastWeekRent).ToString("C", Wallet.nfi));
    menuItems[rents.Length + 1] = string.Format("Demolish ({0})", (-lastWeekRent).ToString("C", Wallet.nfi));
  }

  private void SetRent(int rentLevel)
  {
    // Higher rent - unhappier, and it can be increased quickly at the cost of happiness
    // Lower rent - happier
    //  +5 happiness if rent is the same as last week
    // It should always be possible, however, to increase the rent past the tenents' threshold (as set by the player)
    if (occupied)
    {
      // Example: raising from level 0 to 2 costs 20 happiness; lowering from 2 to 0 gives 10.
      if (rentLevel > RentLevel)
        AddHappiness(happinessFromRentIncrease * (rentLevel - RentLevel), "Rent increased.");
      else
        AddHappiness(happinessFromRentDecrease * (RentLevel - rentLevel), "Rent decreased.");
    }

    // The old button is re-enabled before the new one is disabled, so choosing the current level
    // leaves it disabled.
    menuItemsEnabled[this.RentLevel] = true;
    menuItemsEnabled[rentLevel] = false;
    this.RentLevel = rentLevel;
  }

  private void AddEvents()
  {
    if (singletons.time != null)
    {
      singletons.time.WorkweekStart += OnWorkWeekStart;
      singletons.time.WorkdayStart += OnWorkdayStart;
      singletons.time.WorkdayEnd += OnWorkdayEnd;
      singletons.time.LunchtimeStart += OnLunchStart;
    }
  }

  private void RemoveEvents()
  {
    if (singletons.time != null)
    {
      singletons.time.WorkweekStart -= OnWorkWeekStart;
      singletons.time.WorkdayStart -= OnWorkdayStart;
      singletons.time.WorkdayEnd -= OnWorkdayEnd;
      singletons.time.LunchtimeStart -= OnLunchStart;
    }
  }

  private void OnWorkWeekStart(DateTime gt)
  {
    if (occupied)
    {
      // Keeping or cutting rent earns the bonus before the happiness check, so it can keep a
      // tenant from leaving.
      if (rent <= lastWeekRent)
        AddHappiness(happinessFromSameOrLessRent, "Rent stayed the same from week to week.");
      if (happiness < 0)
        Deoccupy();
      else
        PayRent();
    }
  }

  private void OnWorkdayStart(DateTime gt)
  {
    CreateAndSendEnteringGroups(gt);
  }

  private void OnWorkdayEnd(DateTime gt)
  {
    // Example: happiness 20 gives 2, which is then trimmed by the daily cap and by what remains of
    // MaxDemandPerOffice.
    if (happiness > 0 && totalDemandAdded < OfficeDemandBehavior.MaxDemandPerOffice)
    {
      float demandToAdd = Mathf.Min(happiness / 10f, OfficeDemandBehavior.MaxDemandPerOfficePerDay,
        OfficeDemandBehavior.MaxDemandPerOffice - totalDemandAdded);
      singletons.officeDemandBehavior.officeDemand += demandToAdd;
      totalDemandAdded += demandToAdd;
    }

    CreateAndSendLeavingGroups(gt);
  }

  private void OnLunchStart(DateTime gt)
  {
    // Create and send people to a cafe for lunch
    if (!singletons.time.IsWeekday)
      return;

    // The same cafe is reused every day, with a 5% chance of looking again. FindNearestCafe skips
    // yesterday's cafe unless it is the only one.
    if (yesterdaysLunch == null || UnityEngine.Random.Range(0, 1f) < 0.05f)
    {
      // Find a cafe to go to
      CafeBehavior cafe = FindNearestCafe();
      if (cafe == null)
      {
        AddHappiness(happinessFromNoLunch, "Couldn't find anywhere to eat lunch.");
        return;
      }
      yesterdaysLunch = cafe;
    }

    CreateLunchGroups();
    // The path is looked up every lunch, even when the same cafe is reused.
    lunchPath = singletons.pathfinder.FindPath(this, yesterdaysLunch);
    // The first group is due at the first lunch hour; Update sends the rest five minutes apart.
    nextLunchGroupLeaveTime = singletons.time.TodayAtHourMinute(GameTime.LunchHours[0], 0);

  }

  private CafeBehavior FindNearestCafe()
  {
    List<CafeBehavior> cafes = singletons.cafeDemand.rentedCafes;
    CafeBehavior closest = null;
    float shortestDistance = float.PositiveInfinity;
    for (int i = 0; i < cafes.Count; i++)
    {
      CafeBehavior cafe = cafes[i];
      if (yesterdaysLunch == cafe && cafes.Count > 1)
        continue;
      // Straight-line distance plus 4 per floor apart, so a cafe on another floor costs more than
      // one equally far on this floor.
      float city_block_distance =
        Vector3.Distance(transform.position, cafes[i].transform.position) +
        4 * Mathf.Abs(cafe.FloorNumber - FloorNumber);
      if (city_block_distance < shortestDistance)
      {
        closest = cafe;
        shortestDistance = city_block_distance;
      }
    }
    return closest;
  }

  private void CreateLunchGroups()
  {
    int numPeopleRemaining = currentPopulation;
    int groupSize;
    while (numPeopleRemaining > 0)
    {
      // Random.Range(2, 4) gives 2 or 3; once 5 or fewer remain, they go as one last group.
      // Example: 7 people split as 3 then 4, or 2 then 5.
      groupSize = numPeopleRemaining > 5 ? UnityEngine.Random.Range(2, 4) : numPeopleRemaining;
      lunchQueue.Enqueue(groupSize);
      numPeopleRemaining -= groupSize;
    }
  }

  private int[] SplitPopulation(int population, int size)
  {
    int[] popCounts = new int[size];
    int remainingPopulation = population;
    int numPeoplePerGroup = remainingPopulation / size;
    for (int i = 0; i < size; i++)
    {
      // Each slot gets population / size, and the slot of the last outside node takes whatever
      // remains; both callers pass the outside node count as size. Example: 11 over 3 nodes gives
      // 3, 3, 5.
      popCounts[i] = (i == singletons.pathfinder.OutsideNodes.Count - 1) ? remainingPopulation : numPeoplePerGroup;
      remainingPopulation -= popCounts[i];
    }
    return popCounts;
  }

  private void CreateAndSendEnteringGroups(DateTime sendTime)
  {
    // Only the missing people are sent, so the arrivals fill the office up to maxPopulation.
    int[] popCounts = SplitPopulation(maxPopulation - currentPopulation, singletons.pathfinder.OutsideNodes.Count);
    StartCoroutine(SendEnteringGroups(popCounts, sendTime));
  }

  IEnumerator<int> SendEnteringGroups(int[] groupPopulation, DateTime sendTime)
  {
    // The first yield puts off sending by a frame; after that one group goes per frame.
    yield return 0;
    for (int i = 0; i < groupPopulation.Length; i++)
    {
      CreateAndSendGroup(groupPopulation[i], i, false, sendTime);
      yield return 0;
    }
  }

  IEnumerator<int> SendLeavingGroups(int[] groupPopulation, DateTime sendTime)
  {
    yield return 0;
    for (int i = 0; i < groupPopulation.Length; i++)
    {
      CreateAndSendGroup(groupPopulation[i], i, true, sendTime);
      yield return 0;
    }
  }

  private OfficeGroup CreateAndSendGroup(int population, int nodeIndex, bool outgoing, DateTime sendTime)
  {
    // A disconnected office sends nobody, and an empty slot creates no group.
    if (Disconnected)
      return null;

    OfficeGroup og = null;
    if (population > 0)
    {
      GraphNode<PathNode> outsideFloor = singletons.pathfinder.OutsideNodes[nodeIndex];
      og = CreateOfficeGroup(population, this, sendTime);
      Path path = null;
      if (outgoing)
      {
        path = singletons.pathfinder.FindPath(rootNode, outsideFloor);
        if (!og.StartOnPath(path, sendTime, -1))
          Debug.LogError("Unable to start an outgoing group on its path, despite being connected.");
        // Leaving people drop out of the count as they are sent; incoming ones are added only in
        // Enter.
        currentPopulation -= population;
      }
      else
      {
        // Teleport the group to their location
        path = singletons.pathfinder.FindPath(outsideFloor, rootNode);
        // Incoming groups appear at the outside node, whose node replaces this office as their
        // source; Enter uses that to tell them from returning lunch groups.
        og.transform.position = outsideFloor.nodeValue.Position;
        og.source = outsideFloor;

        if (!og.StartOnPath(path, sendTime, 0))
          Debug.LogError("Unable to start an incoming group on its path, despite being connected.");
      }
    }
    return og;
  }

  private void CreateAndSendLeavingGroups(DateTime sendTime)
  {
    int[] popCounts = SplitPopulation(currentPopulation, singletons.pathfinder.OutsideNodes.Count);
    StartCoroutine(SendLeavingGroups(popCounts, sendTime));
  }

  private OfficeGroup CreateOfficeGroup(int size, OfficeBehavior source, DateTime creationTime)
  {
    GameObject ogObj = (GameObject)Instantiate(officeGroupPrefab, rootNode.nodeValue.Position, Quaternion.identity);
    OfficeGroup og = ogObj.GetComponent<OfficeGroup>();
    og.personCount = size;
    og.timeToWait = 15;
    og.timeDoneEating = DateTime.MaxValue;
    og.source = source.rootNode;
    og.creationTime = creationTime;
    return og;
  }

  public void Enter(OfficeGroup og, DateTime enterTime)
  {
    // A group of a tenant that has moved out does not come back in.
    if (!occupied || og.creationTime < occupiedSince)
    {
      Destroy(og.gameObject);
      return;
    }
    // An arrival that would exceed maxPopulation throws rather than being clamped.
    int potentialPopulation = currentPopulation + og.personCount;
    if (potentialPopulation > maxPopulation)
      throw new Exception(
        string.Format("Office population is too high. Max: {0} Potential: {1}",
        maxPopulation, potentialPopulation));

    currentPopulation = potentialPopulation;
    AddHappiness(og.carriedHappiness * og.personCount, og.carriedHappinessReason);

    // This office was the only thing the original group visited.
    // That means they're an incoming group, and we can process their lunch statistics.
    if (og.source == rootNode)
    {
      // Only lunch groups get here, since entering groups have an outside node as source. Example:
      // 3 people back after 45 minutes add 1.5 happiness.
      float lunchDuration = (float)og.arrivalTime.Subtract(og.creationTime).TotalMinutes;
      int lunchDurationAsInt = Mathf.RoundToInt(lunchDuration);
      string sPlural = (lunchDurationAsInt == 1) ? string.Empty : "s";
      if (lunchDuration < LUNCH_DURATION_SHORT)
      {
        AddHappiness(happinessFromShortLunch * og.personCount, 
          string.Format("Lunch only took {0} minute{1}!", lunchDurationAsInt, sPlural));
      }
      else if( lunchDuration < LUNCH_DURATION_MEDIUM )
      {
        AddHappiness(happinessFromMediumLunch * og.personCount,
          string.Format("Lunch took {0} minute{1}.", lunchDurationAsInt, sPlural));
      }
      else
      {
        AddHappiness(happinessFromLongLunch * og.personCount,
          string.Format("Lunch took {0} minute{1}.", lunchDurationAsInt, sPlural));
      }
    }
    Destroy(og.gameObject);
  }

  public override string InfoString()
  {
    return string.Format("Rent: ${0}\nPopulation: {1} / {2}", rent, currentPopulation, maxPopulation);
  }

  public override void CallArrivalEvent(int socketIndex, OfficeGroup og, DateTime arrivalTime)
  {
    // Socket 0 is the office entrance; other sockets go to the base handling.
    switch (socketIndex)
    {
      case 0:
        Enter(og, arrivalTime);
        break;
      default:
        base.CallArrivalEvent(socketIndex, og, arrivalTime);
        break;
    }
  }

  override protected void OnPathAdded()
  {
    base.OnPathAdded();
    // Any path ending here blocks demolition; OnPathRemoved re-enables it once none remain, and
    // Update adds the funds check back on the next frame.
    menuItemsEnabled[rents.Length + 1] = false;
  }

  override protected void OnPathRemoved()
  {
    base.OnPathRemoved();
    menuItemsEnabled[rents.Length + 1] = (pathsThatEndHere.Count == 0);
  }
}
