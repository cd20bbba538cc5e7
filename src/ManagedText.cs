/*
 * On Start, registers this object's TextMeshPro text, or else its legacy UI Text, with the text
 * manager under key. An empty key only logs and skips registration.
 */
using UnityEngine;
using TMPro;

public class ManagedText : MonoBehaviour
{
    public string key = string.Empty;

    void Start()
    {
        if (key == string.Empty) {
            Debug.Log(this.ToString() + " has no key assigned");
            return;
        }

        if (gameObject.GetComponent<TMP_Text>()) {
            TextManager.Instance.Register(gameObject.GetComponent<TMP_Text>(), key);
        } else {
            TextManager.Instance.UnityRegister(gameObject.GetComponent<UnityEngine.UI.Text>(), key);
        }
    }
}
