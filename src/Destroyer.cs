/*
 * Destroys any game object that collides with this one.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour
{
    void OnCollisionEnter(Collision collision){
        Destroy(collision.gameObject);
    }

}
