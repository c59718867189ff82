/*
 * Places the cow prefab on terrain. Its height comes from a downward ray from y 100 onto the
 * Terrain layer, plus Offset. A placement is allowed only when that ray hits and three short rays
 * under the cow's footprint hit nothing.
 */
using UnityEngine;

public class CowGenerator : PrefabGenerator
{
    public GameObject	Cow;
    public override GameObject Prefab {
        get {
            return Cow;
        }
    }
    /// <summary>
    /// If nothing is hit within 100 units, y stays 0.
    /// </summary>
    protected override Vector3 GetPositionAtX (float x) {
        int 	LayerMask = 1 << UnityEngine.LayerMask.NameToLayer("Terrain");
        float	y = 0;
        RaycastHit	hit = new RaycastHit();
        if (Physics.Raycast(new Vector3(x, 100, 0), Vector3.down, out hit, 100, LayerMask))
            y = hit.point.y;
        return new Vector3(x, y) + Offset;
    }

    protected override bool CanPlaceInstance(float x) {
        RaycastHit	hit	= new RaycastHit();
        int			LayerMask = 1 << UnityEngine.LayerMask.NameToLayer("Terrain");
        if (!Physics.Raycast(new Vector3(x, 100, 0), Vector3.down, out hit, 100, LayerMask))
            return false;
            
        Vector3	Pos = new Vector3(x, hit.point.y) + Offset;

        // Scaled by 1.5, the footprint points are (-1.02, -0.69) and (1.35, -0.69) from Pos, with
        // Middle between them. Each ray starts 10 above its point and travels 9.8, so terrain or a
        // platform more than 0.2 above the point rejects the spot.
        float	Length = 10;
        int		LayerMaskPlatform = 1 << UnityEngine.LayerMask.NameToLayer("Platform");
        Vector3	Left	= new Vector3(-0.68f, -0.46f) * 1.5f + Pos;
        Vector3	Right	= new Vector3(0.9f, -0.46f) * 1.5f + Pos;
        Vector3	Middle	= (Left + Right)/2;
        if (Physics.Raycast(Left + Vector3.up * Length, Vector3.down, out hit, Length - 0.2f, LayerMask | LayerMaskPlatform))
            return false;
        if (Physics.Raycast(Middle + Vector3.up * Length, Vector3.down, out hit, Length - 0.2f, LayerMask | LayerMaskPlatform))
            return false;
        if (Physics.Raycast(Right + Vector3.up * Length, Vector3.down, out hit, Length - 0.2f, LayerMask | LayerMaskPlatform))
            return false;
            
        return true;
    }
}
