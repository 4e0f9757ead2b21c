// Stand-in for TouchScript's TuioInput (plain: TUIO network touch input is not received; see README).
using UnityEngine;

namespace TouchScript.InputSources
{
    /// <summary>
    /// Input source for TUIO touch tables. Plain: the component only exists to be found and
    /// enabled/disabled (NavController); touches come from UnityEngine.Input through TouchManager.
    /// </summary>
    public class TuioInput : MonoBehaviour
    {
    }
}
