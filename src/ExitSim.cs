using UnityEngine;

public class ExitSim : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape)){
            // Has no effect inside the editor; it only quits a built player.
            Application.Quit();
        }
    }
}
