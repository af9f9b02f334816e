/*
 * Cycles through the lights one at a time. Each light ramps up to a peak that depends on the
 * distance to player_pos, then ramps back down before the next one starts. Start zeroes every
 * light and picks a random first light; FixedUpdate recomputes the peak each step and switches
 * between rising and falling.
 */
using UnityEngine;

public class CopLightCOntroller : MonoBehaviour
{
    public float light_incSpeed = 1;

    public Light[] lights;

    private float peakIntensity;
    private Light curr_Light;
    private bool increase_Intensity;
    private int curr_index;

     public Transform player_pos;
    public float MaxIntensity;
   
    public float MinIntensity;
    
    public float minDistance;

    float getIntensity(float distance){
        if(distance < minDistance){
            return MaxIntensity;
        }

        // Beyond minDistance, intensity drops by a factor of e per extra unit, floored at
        // MinIntensity. For example, Max 8, minDistance 5 and distance 7 give about 1.08.
        float intensity = MaxIntensity * Mathf.Exp(-distance + minDistance);

        if (intensity < MinIntensity){

            intensity = MinIntensity;
        }

        return intensity;
    }
    // Start is called before the first frame update
    void Start()
    {
        peakIntensity = getIntensity(Vector3.Distance(transform.position, player_pos.position));

        foreach(Light lit in lights){
            lit.intensity = 0;
        }

        increase_Intensity = true;
        curr_index = Random.Range(0,lights.Length);
        curr_Light = lights[curr_index];
    }

    void FixedUpdate()
    {
        peakIntensity = getIntensity(Vector3.Distance(transform.position, player_pos.position));

        // A falling light below 0.2 is zeroed, and the next light in array order starts rising.
        if(!increase_Intensity && curr_Light.intensity < 0.2){
            increase_Intensity = true;
            
            curr_Light.intensity = 0;

            curr_index = (curr_index + 1)%lights.Length;
            curr_Light = lights[curr_index];
        }

        // The peak can drop as the player moves away, which immediately turns a rising light to
        // falling.
        if(curr_Light.intensity >= peakIntensity){
            increase_Intensity = false;
        }

        if(increase_Intensity){
            curr_Light.intensity += light_incSpeed * Time.deltaTime;
        }
        else{
            curr_Light.intensity -= light_incSpeed * Time.deltaTime;
        }
        
    }

    
}
