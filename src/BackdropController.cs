/*
 * Publishes one scene-assigned Image through a static field so any code can show or hide it as a
 * backdrop, or place an actor beside it. The static calls need an instance's Start to have run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackdropController : MonoBehaviour
{
    [SerializeField]
    private Image backdrop;

    static private Image backdropImage;


    private void Start()
    {
        backdropImage = backdrop;
        backdropImage.enabled = false;
    }

    static public void Show()
    {
        backdropImage.enabled = true;
    }
    static public void Hide()
    {
        backdropImage.enabled = false;
    }
    static public void OverlayActor(GameObject actor)
    {
        actor.transform.SetParent(backdropImage.transform.parent);
        actor.transform.localScale = Vector3.one;

        RectTransform actorRectTransform = actor.GetComponent<RectTransform>();
        // Zeroed offsets make the actor stretch exactly over its anchors, so the actor must carry
        // a RectTransform.
        actorRectTransform.offsetMin = actorRectTransform.offsetMax = Vector2.zero;
    }
}
