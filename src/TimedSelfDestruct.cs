/*
 * Destroys its game object once TimeToLast seconds of Unity frame time have passed, counting down
 * by Time.deltaTime; zero or less destroys it on the first update.
 */
using UnityEngine;

[SerializeAll]
public class TimedSelfDestruct : MonoBehaviour
{
    public float TimeToLast = 0;

    void Update()
    {
        TimeToLast -= Time.deltaTime;
        if (TimeToLast <= 0)
        {
            Destroy(gameObject);
        }
    }
}
