/*
 * Places the plant prefab on terrain, finding its height the same way as the cow. A spot is
 * accepted only when the ray down from y 100 hits a Terrain collider tagged Floor, and no
 * clearance ray cast from the hit point touches anything. Three slanted or upward rays look for
 * terrain or platforms above. Four rays cast downward from higher up look for overhanging
 * platforms only. The clearances are built in Awake, or on first use if CanPlaceInstance runs
 * first.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlantGenerator : PrefabGenerator
{
    /// <summary>
    /// A ray whose Origin is relative to the ground hit point.
    /// </summary>
    public class Clearance {
        public Vector3	Origin;
        public Vector3	Direction;
        public float	Distance;
        public int		LayerMask;

        public Clearance(Vector3 origin, Vector3 direction, float distance, int layerMask) {
            Origin		= origin;
            Direction	= direction;
            Distance	= distance;
            LayerMask	= layerMask;
        }
    }

    public List<Clearance>	Clearances;

    #region Logic
    void Awake () {
        CreateCleareances();
    }

    void CreateCleareances() {
        var		LayerMask		= 1 << UnityEngine.LayerMask.NameToLayer("Terrain");
        var		LayerMaskPlat	= 1 << UnityEngine.LayerMask.NameToLayer("Platform");
        // For example, the first ray starts 0.1 above the hit and runs 5 units along (0.7, 1), on
        // both layers.
        Clearances	= new List<Clearance>{
            new Clearance(new Vector3(0, 0.1f), new Vector3(0.7f, 1), 5, LayerMask | LayerMaskPlat),
            new Clearance(new Vector3(0, 0.1f), new Vector3(-0.7f, 1), 5, LayerMask | LayerMaskPlat),
            new Clearance(new Vector3(0, 0.1f), new Vector3(0, 1), 5, LayerMask | LayerMaskPlat),

            new Clearance(new Vector3(1, 4), new Vector3(0, -1), 3, LayerMaskPlat),
            new Clearance(new Vector3(0, 2), new Vector3(0, -1), 3, LayerMaskPlat),
            new Clearance(new Vector3(0, 3), new Vector3(-1f, -1), 5, LayerMaskPlat),
            new Clearance(new Vector3(0, 4), new Vector3(-0.5f, -1), 5, LayerMaskPlat)
        };
    }

    public override GameObject Prefab {
        get {
            return Game.Instance.CurrentCustomizer.Plant != null ?
                Game.Instance.CurrentCustomizer.Plant :
                Game.Instance.DefaultPlant;
        }
    }

    protected override Vector3 GetPositionAtX (float x) {
        int 	LayerMask = 1 << UnityEngine.LayerMask.NameToLayer("Terrain");
        float	y = 0;
        RaycastHit	hit = new RaycastHit();
        if (Physics.Raycast(new Vector3(x, 100, 0), Vector3.down, out hit, 100, LayerMask))
            y = hit.point.y;
        return new Vector3(x, y) + Offset;
    }

    protected override bool CanPlaceInstance(float x) {
        // Covers calls made before Awake has run.
        if (Clearances == null)
            CreateCleareances();
        RaycastHit	hit	= new RaycastHit();
        int			LayerMask = 1 << UnityEngine.LayerMask.NameToLayer("Terrain");
        if (!Physics.Raycast(new Vector3(x, 100, 0), Vector3.down, out hit, 100, LayerMask))
            return false;
        // Terrain without the Floor tag is rejected even when it was hit.
        if (!hit.collider.gameObject.CompareTag("Floor"))
            return false;

        foreach (var Clearance in Clearances) {
            if (Physics.Raycast(Clearance.Origin + hit.point, Clearance.Direction, Clearance.Distance,
                                       Clearance.LayerMask))
                return false;
        }

        return true;
    }
    #endregion
}
