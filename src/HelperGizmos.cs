using UnityEngine;

public class HelperGizmos : MonoBehaviour
{
    public BotAvoider avoider;
    private float viewRadius;

    // Start is called before the first frame update
    void Start()
    {
        // Read once in Start, so the line is only drawn at that length in play mode and is zero
        // while editing.
        viewRadius = avoider.viewRadius;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * viewRadius);
    }
}
