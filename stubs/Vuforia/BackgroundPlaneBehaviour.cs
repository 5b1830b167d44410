// Stand-in for Vuforia's BackgroundPlaneBehaviour: the plane the camera picture is drawn on; nothing is drawn here.
using UnityEngine;

namespace Vuforia
{
    public class BackgroundPlaneBehaviour : MonoBehaviour
    {
    }
}
