/*
 * Asset that stores a list of saved flight plans, each tied to a platform index.
 */
using UnityEngine;

public class FlightPlans : ScriptableObject {
    public FlightPlanSave[] List;
}

[System.Serializable]
public class FlightPlanSave {
    public int Platform;
    public AutoLander2.FlightPlan FlightPlan;
}
