/*
 * Moves the player vehicle from input. Update samples the horizontal, vertical and Jump axes.
 * FixedUpdate turns them into an acceleration, applies it within the forward and reverse limits,
 * moves the rigidbody position along the heading and yaws by the horizontal input.
 */
using UnityEngine;

public class PlayerMover : MonoBehaviour
{   

    public float steerSpeed = 0.5f;
    public Camera follower_Camera;
    public float maxSpeed;
    public float maxRevSpeed;
    public float acceleration;
    public float deceleration;
    public float handBrake_dec;
    public Rigidbody rb;
    private Vector2 movements;
    private bool handBrake;
    [HideInInspector]
    public float current_speed;
    private float angle_turn = 0.5f;

    // Start is called before the first frame update
    void Start()
    {
        current_speed = 0;
        movements = Vector2.zero;
    }

    // Update is called once per frame
    void Update()
    {
        
        movements = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        // The hand brake counts only when the Jump axis reads exactly 1.
        handBrake = (Input.GetAxis("Jump") == 1);
    }

    void FixedUpdate()
    {
        float current_acc = 0;
        if(movements.y > 0){
            current_acc = acceleration;
        }
        else if(movements.y < 0){
            current_acc = -deceleration;
        }

        // The hand brake overrides the throttle and pushes speed toward zero from either side. One
        // step can overshoot past zero, and the next step pushes it back.
        if(handBrake){
            if(current_speed > 0){
                current_acc = -handBrake_dec;
            }
            else if (current_speed < 0){
                current_acc = handBrake_dec;
            }
            else{
                current_acc = 0;
            }
        }
        

        // Speed changes only while throttling below the limit in that direction or while braking;
        // with no input it stays constant.
        if((movements.y > 0 && current_speed < maxSpeed) || ((movements.y < 0 && current_speed > -maxRevSpeed  && !handBrake) || handBrake)){
            current_speed += current_acc * Time.deltaTime;
        }

        Vector3 movement = transform.forward * current_speed * Time.deltaTime;
        rb.position += movement;

        // The turn does not depend on speed, so the car turns even when stopped. For example,
        // steerSpeed 100, a 0.02 step and full input give 1 degree.
        float angle = angle_turn * steerSpeed * Time.deltaTime * movements.x;
        transform.Rotate(new Vector3(0, angle, 0));

        
    }
}
