/*
 * Adds a component whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class AIChase : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
