/*
 * Button handler that opens the cheats panel when a CheatsManager instance exists.
 */
using UnityEngine;

public class CheatsTrigger : MonoBehaviour
{
   public void OnClick()
    {
        if (CheatsManager.Instance)
            CheatsManager.Instance.Show();
    }

}
