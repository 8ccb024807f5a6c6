// Stand-in for the Cinemachine package's CinemachineConfiner (not Cinemachine): it holds the
// camera's bounding shape, which the game saves and moves between map areas.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineConfiner : MonoBehaviour
    {
        public Collider2D m_BoundingShape2D;
    }
}
