using UnityEngine;

public class BounceEffect : MonoBehaviour
{
    // SKELETON: written in full by the inventory issue
    public void StartBounce() { }
}
