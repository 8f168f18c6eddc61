/*
 * Tracks a pool of cafe demand and, on each unpaused frame during weekday work hours, spends it to
 * occupy empty cafes whose rent-level cost it can cover.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
public class CafeDemand : Singleton {
    public double cafeDemand;
    public List<CafeBehavior> emptyCafes = new List<CafeBehavior>();
    public List<CafeBehavior> rentedCafes = new List<CafeBehavior>();

    public double initialCafeDemand = 5;
    // Cafe rent level can range from 0 to 4 inclusive.
    public double[] demandCostForRentLevel = {2.0, 3.0, 4.0, 5.0, 6.0};

    void Awake() {
        if (LevelSerializer.IsDeserializing) {
            return;
        }

        cafeDemand = initialCafeDemand;
    }

    void Update() {
        if (!singletons.time.Paused) {
            RentUpCafes();
        }
    }

    void RentUpCafes() {
        if (cafeDemand >= demandCostForRentLevel[0]
            && singletons.time.IsWorktime && singletons.time.IsWeekday) {
            for (int i = 0 ; i < emptyCafes.Count ; i++) {
                CafeBehavior cBehavior = emptyCafes[i];
                if (!cBehavior.enabled || cBehavior.Disconnected) {
                    continue;
                }
                // With demand 5, a level-0 cafe costs 2 and leaves 3, and then a level-1 cafe
                // costs 3 and leaves 0; RentLevel must index this table.
                if (cafeDemand >= demandCostForRentLevel[cBehavior.RentLevel]) {
                    cafeDemand -= demandCostForRentLevel[cBehavior.RentLevel];
                    cBehavior.Occupy();
                    // Steps back so the same index is read again; once the occupied cafe has left
                    // emptyCafes, that index holds the next cafe.
                    i--;
                }
            }
        }
    }

    void OnDestroy() {
        emptyCafes.Clear();
        emptyCafes = null;
        rentedCafes.Clear();
        rentedCafes = null;
    }
}
