using System.Collections;
using UnityEngine;

/// <summary>
/// Makes a freshly dropped item hop a few times, each lower and quicker, and settle where it
/// started.
/// </summary>
public class BounceEffect : MonoBehaviour
{
    public float bounceHeight = 0.5f;
    public float bounceDuration = 0.4f;
    public int bounceCount = 2;

    public void StartBounce()
    {
        StartCoroutine(BounceHandler());
    }

    private IEnumerator BounceHandler()
    {
        Vector3 startPosition = transform.position;
        float height = bounceHeight;
        float duration = bounceDuration;

        for (int i = 0; i < bounceCount; i++)
        {
            // One hop: up and back down along a parabola
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                float progress = t / duration;
                transform.position = startPosition + Vector3.up * (4f * height * progress * (1f - progress));
                yield return null;
            }
            height *= 0.5f;
            duration *= 0.5f;
        }

        transform.position = startPosition;
    }
}
