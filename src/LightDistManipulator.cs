/*
 * Sets the Light's intensity every physics step from the distance to player_pos. It is full
 * MaxIntensity within minDistance, then falls by a factor of e per extra unit with no floor.
 */
using UnityEngine;

public class LightDistManipulator : MonoBehaviour
{
    private Light light;
    public Transform player_pos;
    public float MaxIntensity;
    
    public float minDistance;
    // Start is called before the first frame update
    void Start()
    {
        light = GetComponent<Light>();
    }

    float getIntensity(float distance){
        if(distance < minDistance){
            return MaxIntensity;
        }

        return MaxIntensity * Mathf.Exp(-distance + minDistance);
    }

    void FixedUpdate()
    {
        light.intensity = getIntensity(Vector3.Distance(transform.position, player_pos.position));
    }
}
