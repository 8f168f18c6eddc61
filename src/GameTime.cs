/*
 * Runs the game clock. Each frame it advances a DateTime by real elapsed time scaled by the
 * current speed. It then compares the new time with the previous frame's time and fires events
 * when sunrise, sunset, lunch, a new day, a workday start or end, or a workweek start has been
 * crossed. Hour windows are half-open and tested with IsValueInRange, and the properties apply the
 * same tests to the current time. Pause and Unpause swap the speed with a remembered previous
 * speed.
 */
using UnityEngine;
using System;

public class GameTime : Singleton {

	/// <summary>
	/// Starts on 1 January of year 1 at 05:30, just before sunrise at 6.
	/// </summary>
	public DateTime time = new DateTime(1, 1, 1, 5, 30, 0);
	public DateTime previousFrameTime = new DateTime(1, 1, 1, 5, 30, 29);

    [DoNotSerialize]
	public event TimeEventDelegate WorkweekStart;
    [DoNotSerialize]
    public event TimeEventDelegate WorkdayStart;
    [DoNotSerialize]
    public event TimeEventDelegate WorkdayEnd;
    [DoNotSerialize]
    public event TimeEventDelegate LunchtimeStart;
    [DoNotSerialize]
    public event TimeEventDelegate NewDay;
    [DoNotSerialize]
    public event TimeEventDelegate Sunrise;
    [DoNotSerialize]
    public event TimeEventDelegate Sunset;

    public static int[] WorkHours = {8, 18};
    public static int[] SunHours = {6, 20};
    public static int[] LunchHours = {11, 13};
    public const int SunMidpoint = 13;

    public delegate void TimeEventDelegate(DateTime time);

    public enum GameSpeed {
    	Paused = 0, Slow = 1, Normal = 2, Fast = 3, SuperDuperFast = 4
    };

    public const int NumGameSpeeds = 5;
    public GameSpeed speed;
    /// <summary>
    /// Speed restored by Unpause; since speed defaults to Paused, the enum's zero value, a first
    /// unpause with no other speed set goes to Slow.
    /// </summary>
    public GameSpeed previousSpeed = GameSpeed.Slow;

    public double deltaTime {get; private set;}
    public bool Paused {get {return speed == GameSpeed.Paused;}}
    public bool IsWorktime {get {return IsWorkTime(this.time);}}
    public bool IsLunchtime {get {return IsLunchTime(this.time);}}
    public bool IsWeekday {get {return IsDayAWeekDay(this.time.DayOfWeek);}}
    public bool IsWeekend {get {return IsDayAWeekendDay(this.time.DayOfWeek);}}
    public bool isSunny {get {return IsSunny(this.time);}}

    /// <summary>
    /// Game seconds per real second, indexed by speed, so it needs NumGameSpeeds entries.
    /// </summary>
    public double[] gameSecondPerSecond = {0.0, 60.0, 300.0, 900.0, 3600.0};

    void Awake() {
	   this.deltaTime = 0;
	}

	// Update is called once per frame
	void Update () {
        // At Normal speed and 60 frames per second, 300 × 1/60 advances the clock 5 game seconds
        // per frame.
        deltaTime = gameSecondPerSecond[(int)speed] * Time.deltaTime;

        // Determine if sunrise or sunset occurred since last frame
        previousFrameTime =  this.time;
		this.time = this.time.AddSeconds(deltaTime);
        if (IsSunny(this.time)) {
            if (!IsSunny(previousFrameTime)) {
                // Events carry the nominal boundary time, here 6:00 on the current date, and not
                // the exact frame time.
                FireSunrise(TodayAtHour(SunHours[0]));
            }
        } else if (IsSunny(previousFrameTime)) {
            FireSunset(TodayAtHour(SunHours[1]));
        }

        // Determine if lunch has started since last frame
        if (IsLunchTime(this.time) && !IsLunchTime(previousFrameTime)) {
            FireLunchtimeStart(TodayAtHour(LunchHours[0]));
        }

        // Determine if it's a new day
        if (this.time.Day != previousFrameTime.Day) {
            // Comparing the day of month catches midnight; the event gets 00:00 of the new day.
            FireNewDay(TodayAtHour(0));
        }

        // Determine if Workweek has started
        if (IsDayAWeekendDay (this.time.DayOfWeek)) {
            // Weekend frames return here, so no workday or workweek events fire on Saturday or
            // Sunday.
            return;
    	}
    	if (!IsWorkTime(previousFrameTime)) {
            // Start of workday
    		if (IsWorkTime(this.time)) {
                // Start of Workweek (Monday)
                if (this.time.DayOfWeek == DayOfWeek.Monday) {
    				    // On Monday the workweek event fires before the workday start.
    				    FireWorkweekStart(TodayAtHour(WorkHours[0]));
    			}
    			FireWorkdayStart(TodayAtHour(WorkHours[0]));
    		}
    	} else if (!IsWorkTime(this.time)) {
            // End of workday
    		FireWorkdayEnd(TodayAtHour(WorkHours[1]));
		}
    }

    private bool IsDayAWeekDay(DayOfWeek day) {
        return ! IsDayAWeekendDay(day);
    }

    private bool IsDayAWeekendDay(DayOfWeek day) {
        return day == DayOfWeek.Saturday || day == DayOfWeek.Sunday;
    }

    private bool IsWorkTime(DateTime dt) {
        return IsValueInRange(WorkHours, dt.Hour);
    }

    private bool IsLunchTime(DateTime dt) {
        return IsValueInRange(LunchHours, dt.Hour);
    }

    private bool IsSunny(DateTime dt) {
        return IsValueInRange(SunHours, dt.Hour);
    }

    public DateTime TodayAtHour(int hour) {
    	return TodayAtHourMinute(hour, 0);
    }

    public DateTime TodayAtHourMinute(int hour, int minute) {
    	return new DateTime(time.Year, time.Month, time.Day, hour, minute, 0);
    }

    public override string ToString() {
    	// With the starting time this reads Year 1, Day 1, Monday, 05:30.
    	return string.Format(
    		"Year {0}, Day {1}, {4}, {2}:{3}",
    		this.time.Year, this.time.DayOfYear, 
    		this.time.Hour.ToString("D2"), this.time.Minute.ToString("D2"),
    		this.time.DayOfWeek
    		);
    }

    public bool IsValueInRange(int[] range, int value) {
        // Half-open range from start to end: with 8 and 18, hour 17 is in and 18 is out; a start
        // above the end wraps past midnight, so 22 and 4 take in 23 and 2; equal bounds match
        // nothing.
        bool result = (range[0] < range[1] && range[0] <= value && value < range[1]) ||
                (range[0] > range[1] && (range[0] <= value || value < range[1]));
        return result;
    }

    public void Pause() {
        // Returns early so a second Pause doesn't overwrite previousSpeed with Paused.
        if (Paused) {
            return;
        }
        previousSpeed = speed;
        speed = GameSpeed.Paused;
    }

    public void Unpause() {
        if (!Paused) {
            return;
        }
        speed = previousSpeed;
    }

    public void TogglePause() {
        if (Paused) {
            Unpause();
        } else {
            Pause();
        }
    }

	// Event firing methods. Must check if events are assigned otherwise firing goes boom.
	private void FireWorkweekStart(DateTime newtime) {
		if (WorkweekStart != null) {
            WorkweekStart(newtime);
        }
	}

	private void FireWorkdayStart(DateTime newtime) {
		if (WorkdayStart != null) {
            WorkdayStart(newtime);
        }
	}

	private void FireWorkdayEnd(DateTime newtime) {
		if (WorkdayEnd != null) {
           	WorkdayEnd(newtime);
       	}
	}

    private void FireLunchtimeStart(DateTime newtime) {
        if (LunchtimeStart != null) {
            LunchtimeStart(newtime);
        }
    }

    private void FireNewDay(DateTime newtime) {
        if (NewDay != null) {
            NewDay(newtime);
        }
    }

    private void FireSunrise(DateTime newtime) {
        if (Sunrise != null) {
            Sunrise(newtime);
        }
    }

    private void FireSunset(DateTime newtime) {
        if (Sunset != null) {
            Sunset(newtime);
        }
    }

}
