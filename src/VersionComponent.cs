/*
 * The Start coroutine fills a TMP label with the text of the "version" resource, then polls the
 * SDK once a second until the core user id is nonzero and puts it in front; for example, id 42
 * gives "42 " followed by the version text. It stops early when the label or the resource is
 * missing.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class VersionComponent : MonoBehaviour
{
    [SerializeField]
    TMP_Text m_Text = null;

    long m_CoreUserId;

    IEnumerator Start()
    {
        if (null == m_Text)
            yield break;

        // Initial it with the version data
        var ta = Resources.Load<TextAsset>("version");
        if (null == ta)
        {
            Debug.LogWarning("Missing version file.");
            yield break;
        }

        var ver = ta.text;
        m_Text.text = ver;

        // Then poll for core user id
        while (0 == m_CoreUserId)
        {
            // The wait comes before each query, so the id is first read one second after the
            // version text appears.
            yield return new WaitForSeconds(1f);
            m_CoreUserId = ValleMex.ValleMex.GetCoreUserId();
        }

        ver = m_CoreUserId + " " + ver;
        m_Text.text = ver;
    }
}
