/*
 * Drives a bot toward random targets on the ground, detouring or braking around nearby vehicles.
 * Update draws a new target on arrival. FixedUpdate gathers nearby colliders through BotAvoider
 * and steers either straight at the target or by raycast bearings. It then sets speed from braking
 * distance and the deceleration flags, and applies an emergency hand brake from two short rays
 * before moving the rigidbody. current_speed is public so engine audio and other bots can read it.
 */
using UnityEngine;

public class BotMover : MonoBehaviour
{   
    public float steerSpeed = 0.5f;
    public float maxSpeed;
    public float acceleration;
    public float deceleration;
    public float handBrake_dec;
    public Transform ground;
    public Rigidbody rb;
    [Range(0.0f, 1.0f)]
    public float land_fraction = 0.5f;
    [Range(0.0f, 1.0f)]
    public float target_minDistance;
    public float viewRadius = 50;
    [Range(0.0f, 360.0f)]
    public float viewAngle = 90f;
    public BotAvoider avoider;
    public LayerMask toDetect;
    public LayerMask toEmergencyDetect;
    public Transform[] raycasting_points;
    public Transform[] Emergency_ray_points;
    /// <summary>
    /// Can go negative through deceleration or collisions; BotEngineAudioController treats zero or
    /// less as stopped.
    /// </summary>
    [HideInInspector]
    public float current_speed;
    /// <summary>
    /// Steering angle in degrees, kept between physics steps. In a step where no branch assigns it,
    /// the previous value is reused.
    /// </summary>
    private float angle = 0;
    /// <summary>
    /// The Vector2's y component holds world z; the same holds for ground_pos and temp_target_pos.
    /// </summary>
    private Vector2 target_pos;
    private Vector2 ground_pos;
    private float ground_xHalfWidth;
    private float ground_zHalfWidth;
    private Vector2 temp_target_pos;
    private float emergency_distance;

    // Start is called before the first frame update
    void Start()
    {
        avoider.viewRadius = viewRadius;
        avoider.viewAngle = viewAngle;
        ground_pos = new Vector2(ground.position.x, ground.position.z);
        // Half-extents are five times the world scale. For example, a scale of 4 gives a
        // half-width of 20 units.
        ground_xHalfWidth = ground.lossyScale.x * 5;
        ground_zHalfWidth = ground.lossyScale.z * 5;
        // Reach of the emergency rays: half the bot's height plus 0.7. For example, a height scale
        // of 1 gives 1.2.
        emergency_distance = transform.lossyScale.y/2 + 0.7f;
        // Starting the target on the bot itself puts it within 1 unit, so the first Update draws a
        // real target.
        target_pos = new Vector2(transform.position.x, transform.position.z);
        temp_target_pos = new Vector2(transform.position.x, transform.position.z);
    }

    void generate_Target(){
        int draws = 0;
        do {
            // land_fraction scales the half-widths, so the range shrinks toward the ground centre.
            target_pos = new Vector2(Random.Range(-ground_xHalfWidth* land_fraction + ground_pos.x, ground_xHalfWidth* land_fraction + ground_pos.x),
                                    Random.Range(-ground_zHalfWidth*land_fraction + ground_pos.y, ground_zHalfWidth*land_fraction + ground_pos.y));
        }
        // Rejects targets inside a box of target_minDistance times the half-size around the bot;
        // if that box covers the whole range, the 100th draw is kept.
        while(++draws < 100 && target_pos.x > -target_minDistance*ground_xHalfWidth+transform.position.x && target_pos.x < target_minDistance*ground_xHalfWidth+transform.position.x
                && target_pos.y > -target_minDistance*ground_zHalfWidth+transform.position.z && target_pos.y < target_minDistance*ground_zHalfWidth+transform.position.z );
    }

    /// <summary>
    /// Arrival is measured against temp_target_pos, which FixedUpdate refreshes from target_pos;
    /// inside 1 unit a new target is drawn.
    /// </summary>
    void Update(){
        if(getDistance() < 1){
            generate_Target();
        }
    }

    /// <summary>
    /// Distance in the XZ plane only; height is ignored.
    /// </summary>
    float getDistance(){
        return Mathf.Sqrt((temp_target_pos.x - transform.position.x) * (temp_target_pos.x - transform.position.x) 
        + (temp_target_pos.y - transform.position.z)*(temp_target_pos.y - transform.position.z));
    }

    /// <summary>
    /// World yaw toward the target. Atan2 of dx over dz makes 0 point along +Z and 90 along +X; for
    /// example, dx = 1 and dz = 1 gives 45.
    /// </summary>
    float getAngle(){
        return Mathf.Atan2(temp_target_pos.x - transform.position.x, 
                           temp_target_pos.y - transform.position.z)*Mathf.Rad2Deg;
    }

    private float getRelativeAngle(Vector3 vec){
        return Mathf.DeltaAngle(getHeadingAngle(transform.forward), Mathf.Atan2(vec.x - transform.position.x, vec.z - transform.position.z) * Mathf.Rad2Deg);
    }

    private float getHeadingAngle(Vector3 vec){
        return Mathf.Atan2(vec.x , vec.z) * Mathf.Rad2Deg;
    }

    void FixedUpdate()
    {
        bool decelerate = false;

        // The sphere may include the bot's own collider, and FindNearest can read a second entry,
        // so it only runs with two or more hits (226).
        Collider[] visible_bots = avoider.FindVisibleTargets(toDetect);
        temp_target_pos = target_pos;
        float dist_from_obstacle = 0;
        Collider nearest_obstacle = null;

        if(visible_bots.Length > 1){
            nearest_obstacle = avoider.FindNearest(visible_bots);
        }


        bool accelerate = true;

        // Stops accelerating once the distance needed to stop at this rate, v²/2a, reaches the
        // distance left. For example, with a = 2 and 4 units left, the threshold is 16, so a speed
        // of 4 stops accelerating.
        if((acceleration*2*getDistance()) <= current_speed*current_speed && current_speed > 0){
            accelerate = false;
        } else if(current_speed < maxSpeed)
        {
            accelerate = true;
        }
        

        // With no obstacle, or with the target closer than the obstacle, the bot heads straight
        // for it: target yaw minus body yaw.
        if(nearest_obstacle == null || getDistance() < avoider.distance(nearest_obstacle.transform.position)){
            angle = getAngle() - rb.rotation.eulerAngles.y;
        }
        else {
            bool detect = false;
            int inner_count = 0;
            int removed = 0;
            float heading_dot = 0;
            bool inner = true;
            bool ahead_hit = false;
            float inner_sum = 0;

            foreach(Transform ray in raycasting_points){
                // Sums every ray's bearing relative to the heading; rays later judged passable are
                // subtracted out again.
                inner_sum += getRelativeAngle(transform.position + ray.forward);

                heading_dot = 0;
                RaycastHit hit;
                if(Physics.Raycast(ray.position, ray.forward, out hit, viewRadius, toDetect)){
                    // 1 means the hit object faces the same way as the ray, and -1 means it faces
                    // straight back toward it.
                    heading_dot = Vector3.Dot(hit.collider.transform.forward, ray.forward);

                    // Only a ray pointing exactly along the bot's forward counts toward
                    // inner_count.
                    if(ray.forward == transform.forward){
                        ahead_hit = true;
                        inner_count++;
                    }
                    
                    detect = true;

                    // Brakes if the hit is within 2 units, or if the hit vehicle is slower and not
                    // oncoming (dot above -0.5). Non-player hits must carry a BotMover and player
                    // hits a PlayerMover, or the speed read throws.
                    if(hit.distance < 2f || ((hit.collider.tag != "player" && hit.collider.GetComponent<BotMover>().current_speed < current_speed && heading_dot > -0.5f) || (hit.collider.tag == "player" && hit.collider.GetComponent<PlayerMover>().current_speed < current_speed && heading_dot > -0.5f)))
                    {
                        decelerate = true;
                    }
                    else if(heading_dot < 1f && heading_dot > -0.5f){
                        angle = getAngle() - rb.rotation.eulerAngles.y;
                    }
                    else{
                        dist_from_obstacle += hit.distance;
                        inner_sum -= getRelativeAngle(transform.position + ray.forward);
                        removed++;
                        
                        inner = false;
                    }
                    

                }
                    
            }

            // This chain decides decelerate for the whole block. For example, with five ray
            // points, a hit on the single forward ray gives 1 == 5 − 4, so the bot brakes.
            if(inner_count == raycasting_points.Length - 4 && ahead_hit){
                decelerate = true;
            }
            else if(!inner){
                // Steers to the mean bearing of the rays still counted. For example, rays at -30,
                // 0 and 30 with the 30 ray excluded give (-30 + 0)/2 = -15.
                angle = inner_sum/(raycasting_points.Length - removed);
                decelerate = false;
            } else {
                decelerate = false;
            }

            if(!detect){
                angle = getAngle() - rb.rotation.eulerAngles.y;
            }

           // Averages the excluded rays' hit distances over all rays except forward-aligned hits.
           dist_from_obstacle = dist_from_obstacle / (raycasting_points.Length - inner_count);
        }
        

        // Brakes regardless of the rays when the nearest obstacle's centre is within 0.6 units.
        if(nearest_obstacle != null && Vector3.Distance(transform.position, nearest_obstacle.transform.position) < 0.6f){
            decelerate = true;
        }

        // A single wrap into the range ±180. For example, 270 becomes -90.
        if(angle > 180){
            angle -= 360;
        }
        else if(angle < -180){
            angle += 360;
        }


        // The turn grows with the remaining angle and with obstacle distance. For example, angle
        // 90, steerSpeed 0.5, distance 0 and a 0.02 step give about 0.0157, which Rotate uses as
        // degrees.
        float moving_angle = angle*(steerSpeed + dist_from_obstacle)*Time.deltaTime*Mathf.Deg2Rad;
        
        
       

        // With the target roughly perpendicular (85 to 95 degrees either side), the bot stops
        // accelerating so it slows through the turn.
        if((angle > 85 && angle < 95) || (angle < -85 && angle > -95)){
            accelerate = false;
        }

        // At or above maxSpeed the else branch lowers speed, so the speed hovers around the limit.
        if(accelerate && current_speed < maxSpeed){
            current_speed += acceleration*Time.deltaTime; 
        } else{
            current_speed -= acceleration*Time.deltaTime;
        }

        if(decelerate)
        {
            current_speed -= deceleration*Time.deltaTime;
        }

        

        bool emergency_brake = false;

        // Requires at least two emergency ray points, and only checks the first two.
        if (Physics.Raycast(Emergency_ray_points[0].position, Emergency_ray_points[0].forward, out _, emergency_distance, toEmergencyDetect) || Physics.Raycast(Emergency_ray_points[1].position, Emergency_ray_points[1].forward, out _, emergency_distance, toEmergencyDetect)){
            emergency_brake = true;
        }

        if(emergency_brake) {
            // The hand brake acts only above -1.5 and clamps at zero. For example, a speed of -1
            // becomes 0, while -2 is left alone.
            if(current_speed > -1.5f){
                current_speed -= handBrake_dec * Time.deltaTime;

                if(current_speed < 0){
                    current_speed = 0;
                }
            }
        }

        // Uses the heading from before this step's rotation, and moves the rigidbody position
        // directly rather than through forces.
        Vector3 movement = transform.forward * current_speed * Time.deltaTime;
        transform.Rotate(Vector3.up * moving_angle);

        rb.position += movement;
        
    }

    void OnCollisionEnter(Collision collision){
        // Cuts speed by the impulse times the step. For example, an impulse of 10 with a 0.02 step
        // removes 0.2.
        current_speed -= collision.impulse.magnitude*Time.deltaTime;
    }
}
