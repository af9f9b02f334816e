/*
 * Plays the collision sound on every contact. It switches the mesh to the active material while
 * touching an object tagged thieves or cops, and back to normal when that contact ends.
 */
using UnityEngine;

public class BotCollider : MonoBehaviour
{
    public Material active;
    public Material normal;
    public AudioSource collisionSound;

    void OnCollisionEnter(Collision collision){
        collisionSound.Play();

        if(collision.gameObject.tag == "thieves" || collision.gameObject.tag == "cops")
            GetComponent<MeshRenderer>().material = active;
    }

    void OnCollisionExit(Collision collision){
        if(collision.gameObject.tag == "thieves" || collision.gameObject.tag == "cops")
            GetComponent<MeshRenderer>().material = normal;
    }
}
