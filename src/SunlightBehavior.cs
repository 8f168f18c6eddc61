/*
 * Rotates the sun light through the day by interpolating between fixed sunrise, noon and sunset
 * rotations using game time. Sunrise and sunset events from the game time switch this on and off,
 * and at sunset the light is fixed at the sunset rotation.
 */
using UnityEngine;
using System;

public class SunlightBehavior : MonoBehaviour
{
    protected GameSingletons singletons;

    private Quaternion rotationSunrise;
    private Quaternion rotationNoon;
    private Quaternion rotationSunset;

    private TimeSpan sunrise;
    private TimeSpan noon;
    private double halfSunnyDayInSeconds;
    public bool inDaylight = false;

    private void Awake()
    {
        rotationSunrise = Quaternion.Euler(0, 130f, 106f);
        rotationNoon = Quaternion.Euler(60, 180, 210);
        rotationSunset = Quaternion.Euler(0, 230f, 314f);

        sunrise = new TimeSpan(GameTime.SunHours[0], 0, 0);
        noon = new TimeSpan(GameTime.SunMidpoint, 0, 0);
        // Morning runs from the sunrise hour to the midpoint hour, and the afternoon uses the same
        // length after noon.
        halfSunnyDayInSeconds = (noon - sunrise).TotalSeconds;
    }

    // Use this for initialization
    void Start()
    {
        singletons = GameSingletons.GetGameSingletonsInstance();
        // Subscribed here because singletons is fetched in Start.
        singletons.time.Sunset += OnSunset;
        singletons.time.Sunrise += OnSunrise;
    }

    // Update is called once per frame
    void Update()
    {
        if (inDaylight)
        {
            Quaternion rotBefore = Quaternion.identity;
            Quaternion rotAfter = Quaternion.identity;
            double fMorningAfternoon = 0.0;
            if (singletons.time.time.Hour < GameTime.SunMidpoint)
            {
                rotBefore = rotationSunrise;
                rotAfter = rotationNoon;
                // If sunrise were at 6 and noon at 12, 9:00 gives 3 hours out of 6, so 0.5;
                // Quaternion.Lerp clamps the fraction to 0 through 1.
                fMorningAfternoon = (singletons.time.time.TimeOfDay - sunrise).TotalSeconds / halfSunnyDayInSeconds;
            }
            else
            {
                rotBefore = rotationNoon;
                rotAfter = rotationSunset;
                fMorningAfternoon = (singletons.time.time.TimeOfDay - noon).TotalSeconds / halfSunnyDayInSeconds;
            }
            transform.rotation = Quaternion.Lerp(rotBefore, rotAfter, (float)fMorningAfternoon);
        }
    }

    void OnSunrise(DateTime dt)
    {
        inDaylight = true;
    }

    void OnSunset(DateTime dt)
    {
        inDaylight = false;
        transform.rotation = rotationSunset;
    }
}
