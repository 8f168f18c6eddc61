/*
 * Keeps a pool of office demand and, on unpaused frames during weekday work hours, spends it to
 * occupy empty offices, with the cost set by each office's rent level.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
public class OfficeDemandBehavior : Singleton {

    public const float MaxDemandPerOffice = 15.0f;
    /// <summary>
    /// Per-day share of the per-office maximum: 15 / 5 = 3.
    /// </summary>
    public const float MaxDemandPerOfficePerDay = MaxDemandPerOffice / 5.0f;

    public float officeDemand;
    public GUISkin menuSkin;

    public List<OfficeBehavior> emptyOffices = new List<OfficeBehavior>();
    public List<OfficeBehavior> occupiedOffices = new List<OfficeBehavior>();

    public float initialOfficeDemand = 20.0f;
    /// <summary>
    /// Indexed by RentLevel 0 to 4; a starting demand of 20 could pay for a level-2 office at 10
    /// and then a level-0 office at 5, leaving 5.
    /// </summary>
    public float[] demandCostForRent = {5.0f, 7.5f, 10.0f, 12.5f, 15.0f};

    void Awake() {
        if (LevelSerializer.IsDeserializing) {
            return;
        }
        officeDemand = initialOfficeDemand;
    }

    void Update() {
        if (!singletons.time.Paused) {
            BuyUpOffices();
        }
    }

    void BuyUpOffices() {
        if (officeDemand >= demandCostForRent[0]
            && singletons.time.IsWorktime && singletons.time.IsWeekday) {
            for (int i = 0 ; i < this.emptyOffices.Count ; i++) {
                OfficeBehavior oBehavior = this.emptyOffices[i];
                if (!oBehavior.enabled || oBehavior.Disconnected) {
                    continue;
                }
                if (this.officeDemand >= demandCostForRent[oBehavior.RentLevel]) {
                    officeDemand -= demandCostForRent[oBehavior.RentLevel];
                    // The office is stamped with the current game time when it is occupied.
                    oBehavior.Occupy(singletons.time.time);
                    i--;
                }
            }
        }
    }

    void OnDestroy() {
        // Unlike the cafe pool, the lists are left alone while deserializing.
        if (LevelSerializer.IsDeserializing) {
            return;
        }
        this.emptyOffices.Clear();
        this.emptyOffices = null;
        this.occupiedOffices.Clear();
        this.occupiedOffices = null;
    }

    void OnDeserialized() {
        emptyOffices.Uniquify();
        occupiedOffices.Uniquify();
    }
}
