/*
 * Holds one pulse of a sequence: its state, its duration, a repeat multiplier, and the editing
 * increment, range and decimal count for its value. The (state, camera) constructor and
 * setDefaults choose those editing limits from Module1 constants by channel kind and state. The
 * other constructors use fixed defaults.
 */
namespace Cyravia
{
  using System.Runtime.InteropServices;
  using System;
  using static Module1;

  public class Pulse
  {
      public int state_;
      public double time_;
      public int multiplier_;
      public double increment_;
      public double min_;
      public double max_;
      public int decimals_;
  public Pulse(int pulseState, [MarshalAs(UnmanagedType.U1)] bool bIsCamera)
  {
    setDefaults(pulseState, bIsCamera);
  }
  /// <summary>
  /// Chains to the parameterless constructor, so increment, range and decimals keep its generic
  /// defaults rather than channel-specific limits.
  /// </summary>
  public Pulse(int pulseState, double time, int multiplier) : this()
  {
    state_ = pulseState;
    time_ = time;
    multiplier_ = multiplier;
  }
  public Pulse()
  {
    state_ = 0;
    time_ = 0;
    multiplier_ = 1;
    increment_ = 0.01;
    min_ = 0;
    max_ = 7.922816251426434e+27;
    decimals_ = 2;
  }

  /// <summary>
  /// All fields are value types, so the shallow copy shares no state with the original.
  /// </summary>
  public Pulse Clone()
 {
    return MemberwiseClone() as Pulse;
  }

  public int GetState() { return state_; }
  public void SetState(int state) { state_ = state; }
  public double GetTime() { return time_; }
  public void SetTime(double time) { time_ = time; }
  public int GetMultiplier() { return multiplier_; }
  public void SetMultiplier(int multiplier) { multiplier_ = multiplier; }

  public double GetTimeInMicroSeconds()
    {
      return time_;
    }

  public double GetPulseTimeInMicroSeconds()
    {
      // Gives the total duration of the repeats; for example, time 2.5 and multiplier 4 give 10.
      return multiplier_*time_;
    }

  public void setDefaults(int pulseState, [MarshalAs(UnmanagedType.U1)] bool bIsCamera)
    {
      // Caps the state at 1 but lets negative values through, so any non-zero state then takes the
      // state-1 limits below.
      pulseState = Math.Min(1, pulseState);
      state_ = pulseState;
      time_ = 0;
      multiplier_ = 1;
      if(bIsCamera==false)
      {
        if(pulseState==0)
          {
            increment_ = INCREMENT_LED_MIN;
            decimals_ = DECIMALS_LED_MIN;
            max_ = MAX_LED_MIN;
            min_ = MIN_LED_MIN;
          }
        else
        {
          increment_ = INCREMENT_LED_MAX;
          decimals_ = DECIMALS_LED_MAX;
          max_ = MAX_LED_MAX;
          min_ = MIN_LED_MAX;
        }
      }
      else
      {
        if(pulseState==0)
          {
            increment_ = INCREMENT_CAM_MIN;
            decimals_ = DECIMALS_CAM_MIN;
            max_ = MAX_CAM_MIN;
            min_ = MIN_CAM_MIN;
          }
        else
        {
          increment_ = INCREMENT_CAM_MAX;
          decimals_ = DECIMALS_CAM_MAX;
          max_ = MAX_CAM_MAX;
          min_ = MIN_CAM_MAX;
        }
      }
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.U1)]
    public bool isStateHigh()
    {
      // A negative state counts as neither high nor low.
      return state_ > 0;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.U1)]
    public bool isStateLow()
    {
      return state_ == 0;
    }

    public override string ToString()
    {
      return "State=" + state_ + ", t=" + time_ + ", mul=" + multiplier_ + ", inc=" + increment_ 
        + ", min=" + min_ + ", max=" + max_ + ", decs=" + decimals_;
    }
  }
}
