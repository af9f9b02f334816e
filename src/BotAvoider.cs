/*
 * Gives a bot a sphere query for nearby colliders and a way to pick the nearest one inside its
 * field of view. Both use viewRadius and viewAngle, which BotMover copies in during its Start, so
 * until then the sphere has radius zero.
 */
using UnityEngine;

public class BotAvoider : MonoBehaviour
{
    [HideInInspector]
    public float viewRadius;
    [HideInInspector]
    public float viewAngle;
    

    public Collider[] FindVisibleTargets(LayerMask layerMask)
    {   
        
        return Physics.OverlapSphere(transform.position , viewRadius, layerMask);
    }

    public float distance(Vector3 position){
        return Vector3.Distance(transform.position, position);
    }

    private float getRelativeAngle(Vector3 vec){
        // Bearing of a point relative to the bot's heading in degrees; 0 means straight ahead, and
        // the result is wrapped to ±180.
        return Mathf.DeltaAngle(getHeadingAngle(transform.forward), Mathf.Atan2(vec.x - transform.position.x, vec.z - transform.position.z)*Mathf.Rad2Deg);
    }

    private float getHeadingAngle(Vector3 vec){
        return Mathf.Atan2(vec.x , vec.z)*Mathf.Rad2Deg;
    }

    /// <summary>
    /// Expects at least two entries; BotMover only calls this when the sphere found more than one.
    /// The seed entry is returned unchanged unless a later entry is closer, at nonzero distance and
    /// inside the view cone.
    /// </summary>
    public Collider FindNearest(Collider[] entities){
        Collider nearest = entities[0];

        // A collider at exactly the bot's position cannot seed the minimum, so the second entry is
        // used as the starting candidate instead.
        if(distance(nearest.transform.position) == 0){
            nearest = entities[1];
        }

        float min_distance = distance(nearest.transform.position);

        foreach(Collider entity in entities){

            // The cone test compares the bearing with half the view angle. For example, viewAngle
            // 90 accepts bearings from -45 to 45 degrees.
            if(distance(entity.transform.position) < min_distance && distance(entity.transform.position) > 0 && Mathf.Abs(getRelativeAngle(entity.transform.position)) < viewAngle/2){
                nearest = entity;
                min_distance = distance(entity.transform.position);
            }
            
        }

        return nearest;
    }

    public Vector3 DirFromAngle(float angleInDegrees, bool angleIsGlobal)
    {
        // A local angle becomes a world yaw by adding the object's Y rotation. For example, 30
        // local with a yaw of 90 gives 120.
        if(!angleIsGlobal){
            angleInDegrees += transform.eulerAngles.y;
        }

        // Returns the unit vector at that angle.
        return new Vector3(
            Mathf.Sin(angleInDegrees * Mathf.Deg2Rad),
            0,
            Mathf.Cos(angleInDegrees * Mathf.Deg2Rad)
        );
    }
}
