using UnityEngine;

public class Swap_first_person : MonoBehaviour
{

    public Camera top;
    public Camera first_person;
    private bool  isfirst;
    // Start is called before the first frame update
    void Start()
    {
        isfirst = false;
    }

    // Update is called once per frame
    void Update()
    {
        
        
        if (Input.GetKeyDown(KeyCode.F))
        {
            if (!isfirst)
            {
                // Only the top camera is toggled; the first-person view shows once the top camera
                // is gone.
                top.gameObject.SetActive(false);
            }
            else {
                top.gameObject.SetActive(true);
            }
            isfirst = !isfirst;

        }
    }
}
