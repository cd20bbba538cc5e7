// Stand-in for UberLogger's UberLoggerAppWindow (global namespace): the in-game log console. The game only
// switches it on and off through Behaviour.enabled; there is no screen to draw it on.
using UnityEngine;

public class UberLoggerAppWindow : MonoBehaviour
{
}
