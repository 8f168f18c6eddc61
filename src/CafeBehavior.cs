using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

[SerializeAll]
public class CafeBehavior : BuildingUnit
{
  const float happinessFromMovingIn = 5f, happinessFromSameOrLessRent = 10f, happinessFromRentIncrease = -20f,
  happinessFromRentDecrease = 10f;
  const float happinessFromLowServedCount = -1f, happinessFromAverageServedCount = 1f, happinessFromHighServedCount = 1.5f, happinessFromVeryHighServedCount = 2f;
  const int LOW_SERVED_COUNT = 50, AVERAGE_SERVED_COUNT = 100, HIGH_SERVED_COUNT = 200;

  protected const int MENU_INDEX_EVICT = 0;
  protected const int MENU_INDEX_DEMOLISH = 1;
  int _rentLevel;
  public int RentLevel
  {
    get
    {
      return _rentLevel;
    }

    set
    {
      // Rejects only values above rents.Length, so RentLevel == rents.Length is accepted and the
      // rent getter would then index past the end of rents.
      if (value < 0 || value > rents.Length)
        throw new Exception("Rent level must be between 0 and " + rents.Length);

      _rentLevel = value;
    }
  }

  public int[] rents = { 100, 200, 300, 400, 500 };
  public int rent
  {
    get
    {
      // Indexes rents directly, so a rents array replaced after OnStart leaves the menu built from
      // the old one.
      return rents[RentLevel];
    }
  }

  public int lastWeekRent;

  public int maxOccupancy = 20;
  public int minutesToEat = 15;
  public int currentOccupancy;
  public int availableSeats
  {
    get
    {
      // Goes negative only if occupancy exceeds maxOccupancy; AddGroup and the seating loop in
      // Update only seat a group when this is at least its size.
      return maxOccupancy - currentOccupancy;
    }
  }

  public int revenuePerEater = 3;
  public bool occupied;

  public int totalServed = 0;
  public int totalServedToday = 0, totalServedYesterday = 0;

  public List<OfficeGroup> eatingGroups = new List<OfficeGroup>();

  /// <summary>
  /// OfficeGroups added here are prioritized by time of arrival.
  /// </summary>
  public PriorityQueue<DateTime, OfficeGroup> waitingGroups = new PriorityQueue<DateTime, OfficeGroup>();
  public int waitingPopulation;

  public int timeToCleanTable = 1;

  [NonSerialized]
  private List<int> leavingGroupCounts = new List<int>();
  [NonSerialized]
  private List<DateTime> leavingGroupTime = new List<DateTime>();

  protected override void OnStart()
  {
    base.OnStart();
    singletons.time.NewDay += OnNewDay;

    // Make rent menu items.
    int arraySize = rents.Length + 2;
    menuItems = new string[arraySize];
    menuCallbackMethods = new Action[arraySize];
    menuCallbackNames = null;
    menuItemsEnabled = new bool[arraySize];

    for (int i = 0; i < rents.Length; ++i)
    {
      menuItems[i] = string.Format("Set rent to {0}", rents[i].ToString("C", Wallet.nfi));
      // Copies the loop variable so each lambda keeps its own level; capturing i would make every
      // menu item use the value i has after the loop ends.
      int ri = i;
      menuCallbackMethods[i] = () => { SetRent(ri); };
      // Level 0 starts as the current rent, so its item starts disabled; SetRent keeps exactly the
      // current level disabled.
      menuItemsEnabled[i] = (i != 0);
    }

    menuItems[rents.Length] = string.Format("Evict ({0})", (-rent).ToString("C", Wallet.nfi));
    menuCallbackMethods[rents.Length] = Evict;
    menuItemsEnabled[rents.Length] = false;

    menuItems[rents.Length + 1] = "Demolish";
    menuCallbackMethods[rents.Length + 1] = Demolish;
    menuItemsEnabled[rents.Length + 1] = true;

    // This shouldn't be moved; as it blindly putting it in the set will cause
    // no entries if there were already entries in the set.
    if (LevelSerializer.IsDeserializing)
      return;

    // A new cafe starts unrented; Occupy moves it from emptyCafes to rentedCafes.
    singletons.cafeDemand.emptyCafes.Add(this);
  }

  /// <summary>
  /// Adds the rent to the funds and updates the evict and demolish menu labels.
  /// </summary>
  public void PayRent()
  {
    // lastWeekRent records what was actually paid, so a later rent change does not alter the Evict
    // refund or the Demolish funds check.
    singletons.wallet.AddFunds(rent, gameObject);
    lastWeekRent = rent;
    menuItems[rents.Length] = string.Format("Evict ({0})", (-rent).ToString("C", Wallet.nfi));
    menuItems[rents.Length + 1] = string.Format("Demolish ({0})", (-rent).ToString("C", Wallet.nfi));
  }

  /// <summary>
  /// Puts this cafe back into circulation.  This is typically called after
  /// it's been through construction.
  /// </summary>
  public void Occupy()
  {
    if (!enabled)
      throw new Exception("Tried to occupy a disabled cafe!");

    PayRent();
    singletons.cafeDemand.emptyCafes.Remove(this);
    singletons.cafeDemand.rentedCafes.Add(this);

    AddHappiness(happinessFromMovingIn, "Cafe opened.");

    occupied = true;
    menuItemsEnabled[rents.Length] = true;
  }

  /// <summary>
  /// Removes this cafe from circulation.
  /// </summary>
  public void Deoccupy()
  {
    singletons.cafeDemand.emptyCafes.Add(this);
    singletons.cafeDemand.rentedCafes.Remove(this);
    totalServed = 0;
    totalServedToday = 0;
    totalServedYesterday = 0;
    occupied = false;
    menuItemsEnabled[rents.Length] = false;
    menuItems[rents.Length + 1] = "Demolish";
  }

  public void Evict()
  {
    // Eviction refunds last week's rent, so it does nothing unless the wallet can cover that
    // amount.
    if (occupied && singletons.wallet.funds >= lastWeekRent)
    {
      singletons.wallet.RemoveFunds(lastWeekRent, gameObject);
      Deoccupy();
    }
  }

  /// <summary>
  /// Sets this cafe's rent to the rentLevel'th item in the rents array.
  /// </summary>
  /// <param name="rentLevel"></param>
  private void SetRent(int rentLevel)
  {
    if (occupied)
    {
      // Happiness scales with how many levels the rent moves: going from level 1 to 3 gives -20 ×
      // 2 = -40, going from 3 to 1 gives +10 × 2 = +20.
      if (rentLevel > RentLevel)
        AddHappiness(happinessFromRentIncrease * (rentLevel - RentLevel), "Rent increased.");
      else
        AddHappiness(happinessFromRentDecrease * (RentLevel - rentLevel), "Rent decreased.");
    }

    // Re-enables the old level and disables the new one before RentLevel changes, because both
    // indices are needed here.
    menuItemsEnabled[RentLevel] = true;
    menuItemsEnabled[rentLevel] = false;

    RentLevel = rentLevel;
  }

  /// <returns>True if the group was successfully added to this cafe, False otherwise.</returns>
  public bool AddGroup(OfficeGroup potentialGroup, DateTime arrivalTime)
  {
    lock (this)
    {
      // A group bigger than the whole cafe can never be seated, so it is refused instead of being
      // queued forever.
      if (maxOccupancy < potentialGroup.personCount)
        return false;

      // If we got to this point in the method, this thread got the lock first.
      if (availableSeats >= potentialGroup.personCount)
      {
        SeatGroup(potentialGroup, arrivalTime);

        // Seated.
        return true;
      }

      const int maxWaitTime = 15;
      // Groups that cannot wait 15 minutes are turned away; queued groups are ordered by
      // arrivalTime.
      if (potentialGroup.CanWait(maxWaitTime))
      {
        waitingGroups.Enqueue(arrivalTime, potentialGroup);
        waitingPopulation += potentialGroup.personCount;

        // Waiting.
        return true;
      }

      // Best stay where you are, then.
      return false;
    }
  }

  private void SeatGroup(OfficeGroup groupToSeat, DateTime startTime)
  {
    // Seating the same group twice would count its people twice in currentOccupancy.
    if (eatingGroups.Contains(groupToSeat))
      throw new Exception(string.Format("Eating groups already contains group #{0}", groupToSeat.ID));

    // Seat them.
    groupToSeat.timeDoneEating = startTime.AddMinutes(minutesToEat);

    eatingGroups.Add(groupToSeat);
    currentOccupancy += groupToSeat.personCount;
  }

  private void Update()
  {
    leavingGroupCounts.Clear();
    leavingGroupTime.Clear();

    // Only the head of eatingGroups is checked, so this assumes earlier-seated groups finish
    // first; that holds only because minutesToEat is the same for every group and start times do
    // not go backwards.
    while (eatingGroups.Count > 0 && eatingGroups[0].timeDoneEating.CompareTo(singletons.time.time) < 0)
    {
      OfficeGroup groupToLeave = eatingGroups[0];
      if (eatingGroups.Remove(groupToLeave))
      {
        // Remove the groups to seat later if a new group comes in
        // while these groups are transitting the elevator.
        leavingGroupCounts.Add(groupToLeave.personCount);
        leavingGroupTime.Add(groupToLeave.timeDoneEating);

        totalServed += groupToLeave.personCount;
        totalServedToday += groupToLeave.personCount;

        // ReturnHome may fail if the OfficeGroup has been put to sleep
        // during the night.
        if (!groupToLeave.ReturnHome(this, groupToLeave.timeDoneEating))
        {
          Debug.Log("Unable to return this lunch group to its office.");
          if (!Disconnected)
          {
            if (!groupToLeave.StartOnPath(singletons.pathfinder.FindPath(rootNode, singletons.pathfinder.GetRandomOutsideNode()), groupToLeave.timeDoneEating, 0))
            {
              Debug.Log("Failed to send this lunch group to a random outside node, too.");
              Destroy(groupToLeave.gameObject);
            }
          }
          else
            Destroy(groupToLeave.gameObject);
        }
      }
      else
        throw new Exception("Something went wrong in CafeBehavior::Update.");
    }

    for (int i = 0; i < leavingGroupCounts.Count; ++i)
    {
      // Each departure frees seats in the order groups left, and waiting groups are seated
      // starting timeToCleanTable minutes after that group finished, not at the current frame
      // time.
      currentOccupancy -= leavingGroupCounts[i];

      // Try to seat waiting customers.
      while (waitingGroups.Count > 0 && waitingGroups.Peek().personCount <= availableSeats)
      {
        OfficeGroup groupToSeat = waitingGroups.Dequeue();

        // Table needs to be cleaned before seating.
        SeatGroup(groupToSeat, leavingGroupTime[i].AddMinutes(timeToCleanTable));

        waitingPopulation -= groupToSeat.personCount;
      }
    }

    // Update the menu stuff.
    menuItemsEnabled[rents.Length + 1] = (pathsThatEndHere.Count == 0) && (eatingGroups.Count == 0) && (waitingGroups.Count == 0) && (singletons.wallet.funds >= lastWeekRent);
    menuItemsEnabled[rents.Length] = menuItemsEnabled[rents.Length + 1] && occupied;
  }

  private void OnNewDay(DateTime time)
  {
    // Weekly rent is settled on Monday; a cafe with negative happiness moves out instead of
    // paying.
    if (time.DayOfWeek == DayOfWeek.Monday && occupied)
    {
      // rent is the level in effect now, so a rent cut since last payment also earns this bonus.
      if (rent <= lastWeekRent)
        AddHappiness(happinessFromSameOrLessRent, "Rent stayed the same from week to week.");

      if (happiness < 0)
        Deoccupy();
      else
        PayRent();
    }

    // The day that just ended is credited at revenuePerEater per person: 120 served × 3 = 360 in
    // funds.
    if (totalServedToday != 0)
      singletons.wallet.AddFunds(revenuePerEater * totalServedToday, gameObject);

    // Bands: under 50 gives -1, 50–99 gives +1, 100–199 gives +1.5, 200 and over gives +2. This
    // runs even for cafes that are not occupied.
    if (totalServedToday < LOW_SERVED_COUNT)
      AddHappiness(happinessFromLowServedCount, string.Format("Only served {0} people yesterday.", totalServedToday));
    else if (totalServedToday < AVERAGE_SERVED_COUNT)
      AddHappiness(happinessFromAverageServedCount, string.Format("Served {0} people yesterday.", totalServedToday));
    else if (totalServedToday < HIGH_SERVED_COUNT)
      AddHappiness(happinessFromHighServedCount, string.Format("We're happy we served {0} people yesterday.", totalServedToday));
    else
      AddHappiness(happinessFromVeryHighServedCount, string.Format("We're ecstatic we served {0} people yesterday.", totalServedToday));

    totalServedYesterday = totalServedToday;
    totalServedToday = 0;
  }

  private void OnDestroy()
  {
    // Checks each reference because this may run while the scene is being torn down.
    if(singletons != null && singletons.cafeDemand != null)
    {
      if(singletons.cafeDemand.emptyCafes != null)
        singletons.cafeDemand.emptyCafes.Remove(this);
      
      if (singletons.cafeDemand.rentedCafes != null)
        singletons.cafeDemand.rentedCafes.Remove(this);
    }

    if(singletons != null && singletons.time != null)
      singletons.time.NewDay -= OnNewDay;
  }

  public override string InfoString()
  {
    StringBuilder sb = new StringBuilder();

    sb.AppendFormat("Rent: ${0}", rent);
    if (occupied)
    {
      sb.AppendLine();
      sb.AppendFormat("Occupancy: {0} / {1}\n", currentOccupancy, maxOccupancy);
      sb.AppendFormat("People waiting: {0} Groups Waiting: {1}\n", waitingPopulation, waitingGroups.Count);
      sb.AppendFormat("Served today: {0}\n", totalServedToday);
      sb.AppendFormat("Served yesterday: {0}\n", totalServedYesterday);
      sb.AppendFormat("Total served: {0}", totalServed);
    }

    return sb.ToString();
  }

  public override void CallArrivalEvent(int socketIndex, OfficeGroup og, DateTime arrivalTime)
  {
    switch (socketIndex)
    {
      // Left coming out of a floor.
      case (int)TransitBuildingInAndOutSockets.ENTERING_BUILDING_ONE:
        // Whether the group is seated, queued or refused, the result is ignored here.
        AddGroup(og, arrivalTime);
        break;

      default:
        base.CallArrivalEvent(socketIndex, og, arrivalTime);
        break;
    }
  }

  /// <summary>
  /// So the CafeBehavior has this list of OfficeGroups, eatingGroups.  
  /// There's one more such reference, in OfficeGroup::transitCollection.
  /// After this CafeBehavior is deserialized, there isn't any guarantee
  /// that the references in eatingGroups will be equal to the ones in
  /// OfficeGroup::transitCollection which the OfficeGroups use to self-
  /// simulate while in a transit building.  So this method fixes that.
  /// 
  /// Any reference to an OfficeGroup outside of OfficeGroup::transitCollection
  /// may now be broken.
  /// </summary>
  private void OnDeserialized()
  {
    SerializationHelpers.Uniquify(eatingGroups);
  }

  protected override void OnDemolish() {
    base.OnDemolish();
    // This effectively puts the cafe out of circulation and refunds the rent paid for it.
    if (occupied)
      Evict();
  }
}

[SerializeAll]
public class PriorityQueue<K, V> where K : IComparable
{
  List<Tuple<K, V>> _list;
  public PriorityQueue()
  {
    _list = new List<Tuple<K, V>>();
  }

  public void Enqueue(K key, V value)
  {
    lock (_list)
    {
      Tuple<K, V> tupleToAdd = new Tuple<K, V>(key, value);

      if (_list.Count == 0)
        _list.Add(tupleToAdd);
      else
      {
        // Keys equal to the last one go to the end, so groups with the same arrival time keep
        // their insertion order.
        if (key.CompareTo(_list[_list.Count - 1].first) >= 0)
        {
          // Faster path when the key belongs at the end.
          _list.Add(tupleToAdd);
        }
        else
        {
          // Binary search for a location to insert this value.
          int index = GetInsertIndex(key, 0, _list.Count - 1);

          _list.Insert(index, tupleToAdd);
        }
      }
    }
  }

  /// <summary>
  /// O(log n)
  /// </summary>
  private int GetInsertIndex(K key, int low, int high)
  {
    // The search is limited to about ceil(log2 n) + 1 steps; e.g. 5 entries gives 3 + 1 = 4 steps.
    for (int count = Mathf.CeilToInt(Mathf.Log(_list.Count, 2)) + 1, i = 0; i < count; ++i)
    {
      int mid = (low + high) / 2;
      int comparisonResult = key.CompareTo(_list[mid].first);

      // If they're equal, return the index greater than mid
      if (comparisonResult == 0)
        return mid + 1;

      // If key is less than _list[mid], return mid
      // If key is greater than _list[mid],
      // ... and keys at mid and mid + 1 are equal, return mid + 1
      // ... or keys at mid and mid + 1 aren't equal, return mid + 1
      if (comparisonResult < 0)
      {
        if (mid == low)
          return mid;

        high = mid - 1;
      }
      else
      {
        if (mid == high || mid == _list.Count)
          return mid + 1;

        low = mid + 1;
      }
    }

    throw new Exception("Unable to find the slot in enough steps!");
  }

  public V Peek()
  {
    lock (_list)
    {
      if (_list.Count == 0)
        throw new Exception("Can't peek at an empty PriorityQueue!");

      return _list[0].second;
    }
  }

  public V Dequeue()
  {
    lock (_list)
    {
      if (_list.Count == 0)
        throw new Exception("Cannot dequeue an empty PriorityQueue.");

      V returnValue = _list[0].second;
      _list.RemoveAt(0);

      return returnValue;
    }
  }

  public int Count
  {
    get
    {
      return _list.Count;
    }
  }
}
