/*
 * Spawns random lunch groups from outside the tower to rented cafes during a daily hour window.
 * Elapsed game seconds are split into whole minutes plus a carried remainder, and each minute gets
 * one chance roll with weekday or weekend odds. A hit picks a random outside node and a random
 * connected cafe, creates a group from the prefab and starts it with the time passed since that
 * minute, so it appears already underway.
 */
using UnityEngine;
using System;

[SerializeAll]
public class RandomPeopleSimulator : Singleton
{
    public int[] randomLunchingTime = new int[2] { 10, 14 };
    /// <summary>
    /// Chance per game minute on weekdays; the weekend value is used on weekends.
    /// </summary>
    public float randomLunchProbability = 0.03f;
    public float randomLunchWeekendProbability = 0.1f;
    /// <summary>
    /// Seconds short of a full minute, carried to the next frame.
    /// </summary>
    private double randomLunchTimeRemainder = 0;

    /// <summary>
    /// Day of year on which the minute count was last rebuilt from the window start.
    /// </summary>
    public int dayLastCalculated = 0;
    public GameObject officeGroupPrefab;
    
	// Update is called once per frame
	void Update ()
    {
        if (singletons.time.Paused)
        {
            return;
        }
        // Randomized cafe goers
        if (singletons.cafeDemand.rentedCafes.Count > 0)
        {
            if (singletons.time.IsValueInRange(randomLunchingTime, singletons.time.time.Hour))
            {
                // deltaTime is taken in seconds: a remainder of 50 plus a delta of 25 gives 75, so
                // one minute with 15 seconds carried.
                double totalMinutes = singletons.time.deltaTime + randomLunchTimeRemainder;
                int minutesSinceRandomLunchBegan = (int)Math.Floor(totalMinutes / 60.0);
                randomLunchTimeRemainder = totalMinutes - (60 * minutesSinceRandomLunchBegan);
                // On the first frame in the window on a new day, the count is rebuilt from the
                // window's start hour instead, so at 10:03:20 three minutes are rolled and 20
                // seconds carried.
                if (dayLastCalculated != singletons.time.time.DayOfYear)
                {
                    DateTime dt = singletons.time.TodayAtHourMinute(randomLunchingTime[0], 0);
                    TimeSpan timeSince = singletons.time.time.Subtract(dt);
                    minutesSinceRandomLunchBegan = (int)Math.Floor(timeSince.TotalMinutes);
                    randomLunchTimeRemainder = timeSince.TotalSeconds - (60 * minutesSinceRandomLunchBegan);
                    dayLastCalculated = singletons.time.time.DayOfYear;
                }
                // One roll per whole minute counted this frame.
                for (int i = 0; i < minutesSinceRandomLunchBegan; i++)
                {
                    float rand = UnityEngine.Random.Range(0.0f, 1.0f);
                    if ((singletons.time.IsWeekday && rand < randomLunchProbability) ||
                        (singletons.time.IsWeekend && rand < randomLunchWeekendProbability))
                    {
                        int index = UnityEngine.Random.Range(0, singletons.pathfinder.OutsideNodes.Count);
                        GraphNode<PathNode> node = singletons.pathfinder.OutsideNodes[index];
                        CafeBehavior cafe = RandomConnectedCafe();
                        if (cafe == null)
                        {
                            // With no connected cafe the remaining minutes of this frame are not
                            // rolled.
                            break;
                        }
                        GameObject ogObj = (GameObject)Instantiate(officeGroupPrefab, node.nodeValue.Position, Quaternion.identity);
                        OfficeGroup og = ogObj.GetComponent<OfficeGroup>();
                        Path path = singletons.pathfinder.FindPath(node, cafe.rootNode);
                        og.source = node;
                        og.timeToWait = 60;
                        og.timeDoneEating = DateTime.MaxValue;
                        // The integer Range excludes its maximum, giving 2 or 3 people.
                        og.personCount = UnityEngine.Random.Range(2, 4);
                        // Minute i of N lies (N - 1 - i) minutes plus the remainder in the past;
                        // with N = 3 and 20 seconds carried, i = 0 simulates 140 seconds and i = 2
                        // simulates 20.
                        if(!og.StartOnPath(path, (minutesSinceRandomLunchBegan - 1 - i) * 60 + (float)randomLunchTimeRemainder,
                            (int)TransitBuildingInAndOutSockets.ENTERING_BUILDING_ONE))
                        {
                            Debug.LogError("Random cafe goer couldn't start on their path.");
                        }
                        // Copies the backdated departure, which StartOnPath sets only when it
                        // succeeds.
                        og.creationTime = og.departureTime;
                    }
                }
            }
        }
	}

    /// <summary>
    /// Picks from a copy of the rented cafes, dropping each disconnected pick, until a connected
    /// one is found; null when none are left.
    /// </summary>
    private CafeBehavior RandomConnectedCafe()
    {
        System.Collections.Generic.List<CafeBehavior> cafes = new System.Collections.Generic.List<CafeBehavior>(singletons.cafeDemand.rentedCafes);
        while (cafes.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, cafes.Count);
            CafeBehavior cafe = cafes[index];
            if (!cafe.Disconnected)
            {
                return cafe;
            }
            cafes.Remove(cafe);
        }
        return null;
    }
}
