using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Cyravia
{
    /// <summary>
    /// Kind of a timing channel: even channels drive cooling (camera), odd ones a laser.
    /// </summary>
    public enum ChannelType { Cooling, Laser }

    /// <summary>
    /// Contains and serves the data -- timing and polarity for each timing channel.
    /// </summary>
    public class PulsePattern
    {


        /// <summary>
        /// A container of <see cref="Pulse"/> objects.
        /// </summary>
        public ArrayList channels_;



        #region STATIC DATA MEMBERS

        /// <summary>
        /// A container of maximum allowed DC times for channels.
        /// </summary>
        public static double[] maxDcTimes_ = { -1, -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// A container of maximum allowed DC times for channels in HS-Mode.
        /// </summary>
        public static double[] maxHSDcTimes_ = { -1, -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// A container of absolute DC times for channels.
        /// </summary>
        public static double[] absoluteDcTimes_ = { -1, -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// A container of maximum allowed total ON times for channels.
        /// </summary>
        public static double[] totalTmTimes_ = { -1, -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// A container of minimum allowed cooling times for channels.
        /// </summary>
        public static double[] tcTimes_ = { -1, -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// A container of maximum allowed cooling function times for channels.
        /// </summary>
        public static double[] tmTimes_ = { -1, -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// A container of voltages belonging to channels.
        /// </summary>
        /// <remarks>Is initialized to 4 voltages of 0.</remarks>
        public static int[] voltages_ = { 0, 0, 0, 0 };

        /// <summary>
        /// Frequency of channel 1 and channel 2 in HS-Mode
        /// </summary>
        public static double highSpeedFreq_ = 0.0;

        /// <summary>
        /// Channel Sets 1 and 2 are in HS-Mode
        /// </summary>
        public static bool hsMode_ = false;

        /// <summary>
        /// The enabled state of each channel
        /// </summary>
        public static bool[] channelsEnabled_ = { true, true, true, true, true, true, true, true };

        /// <summary>
        /// The container of numbers of pulses shown, which are bound to channels.
        /// </summary>
        public static uint[] showPulses_ = { Util.maxCoolingPulses, Util.maxLaserPulses, Util.maxCoolingPulses, Util.maxLaserPulses, Util.maxCoolingPulses, Util.maxLaserPulses, Util.maxCoolingPulses, Util.maxLaserPulses };

        /// <summary>
        /// The container of <see cref="ChannelType"/>s bound to channels.
        /// </summary>
        public static ChannelType[] channelsTypes = { ChannelType.Cooling, ChannelType.Laser, ChannelType.Cooling, ChannelType.Laser, ChannelType.Cooling, ChannelType.Laser, ChannelType.Cooling, ChannelType.Laser };

        /// <summary>
        /// A container of DC values which are used to calculate time welch takes for cooling off heads.
        /// </summary>
        public static double[] coolingTimeEqDcs_ = { -1, -1, -1, -1, -1, -1, -1, -1 };

        #endregion

        /// <summary>
        /// Create a default pulse pattern with the given number of channels.
        /// </summary>
        /// <param name="nChannels">The number of channels</param>
        /// <returns>An instance of <see cref="PulsePattern"/>.</returns>
        public static PulsePattern CreateDefault(int nChannels)
        {
            // At most eight channels
            if (nChannels > Util.nChannels_ || nChannels < 1)
            {
                // Out-of-range counts fall back to eight, not to the nearest limit.
                nChannels = Util.nChannels_;
            }

            PulsePattern pulsePattern = new PulsePattern();

            for (int i = 0; i != nChannels; ++i)
            {
                // Even indices are cooling and odd are laser, the same alternation used by the
                // static type table.
                if ((i % 2) == 0)
                {
                    pulsePattern.channels_.Add(CreateChannelDefault(ChannelType.Cooling));
                }
                else
                {
                    pulsePattern.channels_.Add(CreateChannelDefault(ChannelType.Laser));
                }
            }
            return pulsePattern;
        }

        /// <summary>
        /// Sets the maximum allowed DC time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel being assigned the value</param>
        /// <param name="time">The time (in microseconds) to be assigned to the channel</param>
        public static void SetMaxDcTime(int channelIndex, double time)
        {
            maxDcTimes_[channelIndex] = time;
        }

        /// <summary>
        /// Get the maximum allowed DC time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel index being queried</param>
        /// <returns>The maximum allowed DC time for the channel in microseconds</returns>
        public static double GetMaxDcTime(int channelIndex)
        {
            return maxDcTimes_[channelIndex];
        }

        /// <summary>
        /// Sets the maximum allowed DC time for a given channel in HS-Mode
        /// </summary>
        /// <param name="channelIndex">The channel being assigned the value</param>
        /// <param name="time">The time (in microseconds) to be assigned to the channel</param>
        public static void SetMaxHSDcTime(int channelIndex, double time)
        {
            maxHSDcTimes_[channelIndex] = time;
        }

        /// <summary>
        /// Get the maximum allowed DC time for a given channel in HS-Mode
        /// </summary>
        /// <param name="channelIndex">The channel index being queried</param>
        /// <returns>The maximum allowed DC time for the channel in microseconds</returns>
        public static double GetMaxHSDcTime(int channelIndex)
        {
            return maxHSDcTimes_[channelIndex];
        }

        /// <summary>
        /// Sets the absolute DC time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel being assigned the value</param>
        /// <param name="time">The time (in microseconds) to be assigned to the channel</param>
        public static void SetAbsoluteDcTime(int channelIndex, double time)
        {
            absoluteDcTimes_[channelIndex] = time;
        }

        /// <summary>
        /// Get the absolute DC time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel index being queried</param>
        /// <returns>The absolute DC time for the channel in microseconds</returns>
        public static double GetAbsoluteDcTime(int channelIndex)
        {
            return absoluteDcTimes_[channelIndex];
        }

        /// <summary>
        /// Sets the minimum allowed Tc time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel being assigned the value</param>
        /// <param name="time">The time (in microseconds) to be assigned to the channel</param>
        public static void SetTcTime(int channelIndex, double time)
        {
            tcTimes_[channelIndex] = time;
        }

        /// <summary>
        /// Get the minimum allowed Tc time for a given channel.
        /// </summary>
        /// <param name="channelIndex">The channel index</param>
        /// <returns>The minimum allowed Tc time for the channel in microseconds</returns>
        public static double GetTcTime(int channelIndex)
        {
            return tcTimes_[channelIndex];
        }

        /// <summary>
        /// Sets the allowed Tm time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel being assigned the value</param>
        /// <param name="time">The time (in microseconds) to be assigned to the channel</param>
        public static void SetTmTime(int channelIndex, double time)
        {
            tmTimes_[channelIndex] = time;
        }

        /// <summary>
        /// Get the allowed Tm time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel index</param>
        /// <returns>The maximum allowed Tm time for the channel in microseconds</returns>
        public static double GetTmTime(int channelIndex)
        {
            return tmTimes_[channelIndex];
        }

        /// <summary>
        /// Sets the maximum allowed Total Tm time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel being assigned the value</param>
        /// <param name="time">The time (in microseconds) to be assigned to the channel</param>
        public static void SetTotalTmTime(int channelIndex, double time)
        {
            totalTmTimes_[channelIndex] = time;
        }

        /// <summary>
        /// Get the maximum allowed Total Tm time for a given channel
        /// </summary>
        /// <param name="channelIndex">The channel index</param>
        /// <returns>The maximum allowed Total Tm time for the channel in microseconds</returns>
        public static double GetTotalTmTime(int channelIndex)
        {
            return totalTmTimes_[channelIndex];
        }

        /// <summary>
        /// Sets the voltage of given channel
        /// </summary>
        /// <param name="voltageIndex">The container index of the channel</param>
        /// <param name="value">The voltage value in V as recorded from the command line output.</param>
        public static void SetVoltage(int voltageIndex, int value)
        {
            voltages_[voltageIndex] = value;
        }

        /// <summary>
        /// Set the voltages for all the channels
        /// </summary>
        /// <param name="voltages">The voltages of all turnkeys</param>
        public static void SetLaserVoltages(double[] voltages)
        {
            // Throws if more than four voltages are passed; Convert.ToInt32 rounds half to even.
            for (int i = 0; i < voltages.Length; i++)
            {
                voltages_[i] = Convert.ToInt32(voltages[i]);
            }
        }

        /// <summary>
        /// Gets the voltage of given channel
        /// </summary>
        /// <param name="voltageIndex">The container index of the channel</param>
        /// <returns>The voltage of the channel in V as recorded from the command line output</returns>
        public static int GetVoltage(int voltageIndex)
        {
            return voltages_[voltageIndex];
        }

        /// <summary>
        /// Sets the time equivalent DC for cooling off heads
        /// </summary>
        /// <param name="idx">The cooling head index</param>
        /// <param name="dcValue">The DC value to be used as cooling off time equivalent</param>
        public static void SetCoolingTimeEqDc(int idx, double dcValue)
        {
            // Negative values are stored as zero.
            if (dcValue < 0.0)
            {
                dcValue = 0.0;
            }
            coolingTimeEqDcs_[idx] = dcValue;
        }

        /// <summary>
        /// Gets the time equivalent DC for cooling off heads
        /// </summary>
        /// <param name="idx">The cooling head index</param>
        /// <returns>The DC value being used as cooling off time equivalent</returns>
        public static double GetCoolingTimeEqDc(int idx)
        {
            return coolingTimeEqDcs_[idx];
        }

        private bool AddPulse(int channel, String parseString)
        {
            Pulse pulse = new Pulse();
            ArrayList ch = GetChannel(channel);
            // Expects exactly "state time multiplier" separated by single spaces; any other count
            // adds nothing and reports failure.
            String[] split = parseString.Split(" ".ToCharArray());
            bool success = false;
            if ((split != null) && (split.Length == 3))
            {
                pulse.SetState(Convert.ToInt32(split[0]));
                pulse.SetTime(Convert.ToDouble(split[1]));
                int multiplier = Convert.ToInt32(split[2]);
                pulse.SetMultiplier(multiplier);
                // Multipliers below 1 are stored as 1.
                if(multiplier < 1)
                {
                    pulse.SetMultiplier(1);
                }
                // Validation runs before the limits below are assigned, so it clamps against
                // whatever limits a new Pulse starts with.
                ValidatePulse(pulse);
                
                // Channel type is taken from even/odd position, not from channelsTypes.
                if ((channel % 2) == 0) // cooling
                {                
                    if (pulse.GetState() == Util.stateOn_) // ON
                    {
                        pulse.increment_ = Util.coolingOnIncrement_;
                        pulse.decimals_ = Util.coolingOnDecimals_;
                        pulse.max_ = Util.coolingOnMaximum_;
                        pulse.min_ = Util.coolingOnMinimum_;
                    }
                    else // OFF
                    {
                        pulse.increment_ = Util.coolingOffIncrement_;
                        pulse.decimals_ = Util.coolingOffDecimals_;
                        pulse.max_ = Util.coolingOffMaximum_;
                        pulse.min_ = Util.coolingOffMinimum_;
                    }
                }
                else // laser
                {        
                    if (pulse.GetState() == Util.stateOn_) // ON
                    {
                        pulse.increment_ = Util.laserOnIncrement_;
                        pulse.decimals_ = Util.laserOnDecimals_;
                        pulse.max_ = Util.laserOnMaximum_;
                        pulse.min_ = Util.laserOnMinimum_;
                    }
                    else // OFF
                    {
                        pulse.increment_ = Util.laserOffIncrement_;
                        pulse.decimals_ = Util.laserOffDecimals_;
                        pulse.max_ = Util.laserOffMaximum_;
                        pulse.min_ = Util.laserOffMinimum_;
                    }
                }
                
                success = true;
                ch.Add(pulse);
            }
            return success;
        }




        /// <summary>
        /// Add the given pulse to the channel container.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulse">A <see cref="Pulse"/> instance.</param>
        public void AddPulse(int channelIndex, Pulse pulse)
        {            
            GetChannel(channelIndex).Add(pulse);        
        }

        /// <summary>
        /// Insert pulse with state OFF and time 0.
        /// </summary>
        /// <param name="channelIndex">The index of the channel where the pulse shall be inserted.</param>
        /// <param name="pulseIndex">The index of the position within the channel.</param>
        /// <returns>The <see cref="Pulse"/> instance of the inserted pulse.</returns>
        public Pulse InsertPulse(int channelIndex, int pulseIndex)
        {
            ArrayList channel = GetChannel(channelIndex);
            Pulse pulse = new Pulse(Util.stateOff_, 0.0, 1);
            // Throws if pulseIndex is beyond the end of the channel, as ArrayList.Insert does.
            channel.Insert(pulseIndex, pulse);
            // Callers receive a copy; changing it does not alter the stored pulse.
            return pulse.Clone();
        }

        /// <summary>
        /// Remove the puls at the specified position from the channel container.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        public void RemovePulse(int channelIndex, int pulseIndex)
        {
            GetChannel(channelIndex).RemoveAt(pulseIndex);
        }

        /// <summary>
        /// Replace the last pulse of the channel by an OFF pulse holding the duty cycle time.
        /// </summary>        
        /// <param name="channelIndex">The index of the channel to act on.</param>
        /// <param name="speedMode">Switch for considering high speed mode.</param>
        /// <returns>The duty cycle time in micro seconds.</returns>
        public double DcUpdate(int channelIndex, SpeedMode speedMode)
        {
            ArrayList ch = GetChannel(channelIndex);
            if (ch.Count > 0)
            {
                // The last pulse is always replaced, so this assumes the channel ends with the
                // slot reserved for the DC OFF time; calling it twice does not accumulate.
                ch.RemoveAt(ch.Count - 1);
            }
            Pulse p = new Pulse(); // create a new pulse (time = 0.0) which is to append
            p.SetState(Util.stateOff_); 
            // The DC time is computed after the last pulse is removed so the old DC time is not
            // counted in the cycle.
            p.SetTime(DoDcCheck(channelIndex, speedMode));
            p.SetMultiplier(1);
            ch.Add(p);
            return p.GetTime();
        }

        /// <summary>
        /// Counts the number of channels that are present in the container.
        /// </summary>
        /// <returns>The number of channels.</returns>
        public int GetChannelCount()
        {
            return channels_.Count;
        }

        #region MODULE 2 & 3

        /// <summary>
        /// Gets the state of a channel to be enabled
        /// </summary>
        /// <param name="channelIndex">The container index of the channel</param>
        /// <returns>True if the channel is enabled or false if the channel is disabled</returns>
        public static bool GetChannelEnabled(int channelIndex)
        {
            return channelsEnabled_[channelIndex];
        }

        /// <summary>
        /// Sets the state of a channel to be enabled or disabled
        /// </summary>
        /// <param name="channelIndex">The container index of the channel</param>
        /// <param name="enabled">The state of the channel to be enabled (true) 
        /// or disabled (false)</param>
        public static void SetChannelEnabled(int channelIndex, bool enabled)
        {
           channelsEnabled_[channelIndex] = enabled;
        }

        /// <summary>
        /// Gets the number of pulses of a channel to be shown
        /// </summary>
        /// <param name="channelIndex">The container index of the channel</param>
        /// <returns>The number of pulses to be shown of the channel</returns>
        public static int GetChannelShowPulses(int channelIndex)
        {
            return (int)showPulses_[channelIndex];
        }

        /// <summary>
        /// Sets the number of pulses of a channel to be shown
        /// </summary>
        /// <param name="channelIndex">The container index of the channel</param>
        /// <param name="pulses">The number of pulses to be shown of the channel</param>
        public static void SetChannelShowPulses(int channelIndex, int pulses)
        {
            // Set the upper limit to a channel which is either a cooling or a laser channel.
            uint max;
            ChannelType type = channelsTypes[channelIndex];
            if (type == ChannelType.Cooling)
            {
                max = Util.maxCoolingPulses;
            }
            else
            {
                max = Util.maxLaserPulses;
            }
            // Clamps to 0 below and to the type maximum above.
            pulses = pulses < 0 ? 0 : pulses;
            pulses = pulses > max ? (int)max : pulses;
            showPulses_[channelIndex] = (uint)pulses;
        }


        /// <summary>
        /// Gets the type of a channel (cooling or laser)
        /// </summary>
        /// <param name="channelIndex">The container index of the channel</param>
        /// <returns>The channel type</returns>
        public static ChannelType GetChannelType(int channelIndex)
        {
            return channelsTypes[channelIndex];
        }

        /// <summary>
        /// Sets the type of a channel (cooling or laser)
        /// </summary>
        /// <param name="channelIndex">The container index of the channel</param>
        /// <param name="type">The channel type to be set</param>
        public static void SetChannelType(int channelIndex, ChannelType type)
        {
            channelsTypes[channelIndex] = type;
        }

        #endregion

        /// <summary>
        /// Counts the channel pairs of an even index channel and the next higher channel
        /// whereas at least one channel of the pair must be enabled.
        /// </summary>
        /// <returns>The number of camera-laser channel pairs.</returns>
        public static int GetNumberOfEnabledCameraLaserChannelPairs()
        {        
            // The loop below is written for exactly four cooling/laser pairs.
            Debug.Assert(Util.nChannels_ == 8);
            int nPairs = 0;
            for (int idx = 0; idx < Util.nChannels_; idx = (idx + 2))  
            {                
                if (channelsEnabled_[idx] || channelsEnabled_[idx + 1])
                {
                    ++nPairs;
                }
            }
            return nPairs;
        }

        /// <summary>
        /// Returns the time of the given channel in microseconds.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <returns>The channel time in micro seconds.</returns>
        public double GetChannelTimeInMicroSeconds(int channelIndex)
        {
            double timeInMicroSeconds = 0.0;
            ArrayList ch = GetChannel(channelIndex);
            for (int pulseIdx = 0; pulseIdx != ch.Count; ++pulseIdx)
            {
                Pulse currentPulse = GetPulse(channelIndex, pulseIdx);
                timeInMicroSeconds += (currentPulse.GetMultiplier() 
                    * currentPulse.GetTime());
            }
            return timeInMicroSeconds;
        }

        /// <summary>
        /// Calculate the pulse time in micro seconds of given channel plus the respective 
        /// DC time. DC value is set to gain in HS-Mode as intended.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="speedMode">Switch for considering high speed mode.</param>
        /// <returns>
        /// The channel time in micro seconds including DC as added by the backend.
        /// </returns>
        public double GetChannelDCTimeInMicroSeconds(int channelIndex, SpeedMode speedMode)
        {
            return DoDcCheck(channelIndex, speedMode) + GetChannelTimeInMicroSeconds(channelIndex);
        }

        /// <summary>
        /// Return the frequency of given channel (without DC).
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <returns>The frequency in Hz.</returns>
        public double GetChannelFrequency(int channelIndex)
        {
            // An empty channel gives 1/0, which is positive infinity for doubles rather than an
            // exception.
            return 1.0 / (GetChannelTimeInMicroSeconds(channelIndex) / 1e6);
        }

        /// <summary>
        /// Return the frequency of given channel plus the respective DC.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="speedMode">Switch for considering high speed mode.</param>
        /// <returns>
        /// Frequency using the duty cycle regarding to the channel time.
        /// </returns>
        public double GetChannelDCFrequency(int channelIndex, SpeedMode speedMode)
        {
            // The DC correction lengthens the cycle and thereby lowers the frequency; 0 total time
            // again yields infinity.
            return 1.0 / ((DoDcCheck(channelIndex, speedMode) + GetChannelTimeInMicroSeconds(channelIndex)) / 1e6);
        }

        /// <summary>
        /// Return the frequency of given channel plus the respective absolute DC.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <returns>The frequency in Hz.</returns>
        public double GetChannelAbsoluteDCFrequency(int channelIndex)
        {
            return 1.0 / ((DoAbsoluteDcCheck(channelIndex) + GetChannelTimeInMicroSeconds(channelIndex)) / 1e6);
        }

        /// <summary>
        /// Find the channel that limits the conjugated MLS.
        /// </summary>
        /// <returns>The index of the limiting channel.</returns>
        public uint GetLimitingChannel()
        {
            // Starting at -1 makes even a zero-length first channel win the first comparison; ties
            // keep the lower index.
            double max = -1.0;
            int limitingChannel = 0;
            for (int channel = 0; channel < channels_.Count; ++channel)
            {
                double timeInMicroSeconds = GetChannelTimeInMicroSeconds(channel);
                if (timeInMicroSeconds > max)
                {
                    limitingChannel = channel;
                    max = timeInMicroSeconds;
                }
            }

            return (uint)limitingChannel;
        }

        /// <summary>
        /// Get the maximum overall MLS cycle time of the channels that require the
        /// largest overall MLS cycle time.
        /// </summary>
        /// <param name="speedMode">Switch for considering high speed mode.</param>
        /// <returns>The index of the limiting channel as unsigned int.</returns>
        public uint GetLimitingDCChannel(SpeedMode speedMode)
        {
            double max = -1.0;
            int limitingChannel = 0;
            for (int channel = 0; channel < channels_.Count; ++channel)
            {
                // Compares cycle times including the DC correction, so a short channel with a high
                // duty cycle can still become the limiting one.
                double nominalCycleTime = DoDcCheck(channel, speedMode) + GetChannelTimeInMicroSeconds(channel);
                if (nominalCycleTime > max)
                {
                    limitingChannel = channel;
                    max = nominalCycleTime;
                }
            }

            return (uint)limitingChannel;
        }

        /// <summary>
        /// Get the maximum possible MLS cycle time of the channels that require the
        /// largest MLS overall cycle time.
        /// </summary>
        /// <returns>The index of the limiting channel as unsigned int.</returns>
        public uint GetLimitingDCAbsoluteChannel()
        {
            double max = -1.0;
            int limitingChannel = 0;
            for (int channel = 0; channel < channels_.Count; ++channel)
            {
                double nominalCycleTime = DoAbsoluteDcCheck(channel) + GetChannelTimeInMicroSeconds(channel);
                if (nominalCycleTime > max)
                {
                    limitingChannel = channel;
                    max = nominalCycleTime;
                }
            }

            return (uint)limitingChannel;
        }

        /// <summary>
        /// Increment the pulse time at the indicated position by one.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <returns>The incremented pulse time in micro seconds.</returns>
        public double IncrementPulseTime(int channelIndex, int pulseIndex)
        {
            Pulse pulse = GetPulse(channelIndex, pulseIndex);            
            pulse.SetTime(pulse.GetTime() + 1.0);
            ValidatePulse(pulse);
            return pulse.GetTime();
        }

        /// <summary>
        /// Set the pulse time at the indicated position to the given value.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>        
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <param name="timeInMicroSeconds">The new pulse time in micro seconds.</param>
        /// <returns>The new pulse time in micro seconds.</returns>
        public double SetPulseTime(int channelIndex, int pulseIndex, decimal timeInMicroSeconds)
        {
            Pulse pulse = GetPulse(channelIndex, pulseIndex);
            // Rounds to two decimals, matching the precision kept by ConstructBuffer.
            timeInMicroSeconds = Decimal.Round(timeInMicroSeconds, 2);

            ValidatePulse(pulse);

            // Limits are compared against time times multiplier, so the stored time is divided
            // back, e.g. max 100 with multiplier 4 clamps the time to 25.
            if ((timeInMicroSeconds * pulse.multiplier_) > (decimal)(pulse.max_))
            {
                timeInMicroSeconds = (decimal)(pulse.max_/pulse.multiplier_);
            }
            else if ((timeInMicroSeconds * pulse.multiplier_) < (decimal)(pulse.min_))
            {
                timeInMicroSeconds = (decimal)(pulse.min_/pulse.multiplier_);
            }
            pulse.SetTime(Decimal.ToDouble(timeInMicroSeconds));
            ValidatePulse(pulse);

            return pulse.GetTime();
        }

        /// <summary>
        /// Get the pulse time at the indicated position.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>        
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <returns>The pulse time in micro seconds.</returns>
        public double GetPulseTime(int channelIndex, int pulseIndex)
        {
            Pulse pulse = GetPulse(channelIndex, pulseIndex);            
            ValidatePulse(pulse);
            return pulse.GetTime();
        }

        /// <summary>
        /// Increment the pulse multiplier at the given position by one.
        /// </summary>
        /// <param name="channelIndex">The index distinguishing the channels.</param>
        /// <param name="pulseIndex">The index distinguishing the pulses.</param>
        /// <returns>The new multiplier.</returns>
        public int IncrementPulseMultiplier(int channelIndex, int pulseIndex)
        {
            Pulse pulse = GetPulse(channelIndex, pulseIndex);
            pulse.SetMultiplier(pulse.GetMultiplier() + 1);
            ValidatePulse(pulse);
            return pulse.GetMultiplier();
        }

        /// <summary>
        /// Set the pulse at the given position to the given value.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>        
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <param name="value">The value to store.</param>
        /// <returns>The new multiplier bound to the pulse.</returns>
        public int SetPulseMultiplier(int channelIndex, int pulseIndex, int value)
        {
            Pulse pulse = GetPulse(channelIndex, pulseIndex);
            pulse.SetMultiplier(value);
            ValidatePulse(pulse);
            return pulse.GetMultiplier();
        }

        /// <summary>
        /// Retrieve the multiplier of the pulse at the indicated position.
        /// </summary>
        /// <param name="channelIndex">The channel which is indexed in the PulsePattern container.</param>
        /// <param name="pulseIndex">The pulse index within the channel.</param>
        /// <returns>The multiplier bound to the pulse.</returns>
        public int GetPulseMultiplier(int channelIndex, int pulseIndex)
        {
            Pulse pulse = GetPulse(channelIndex, pulseIndex);
            ValidatePulse(pulse);
            return pulse.GetMultiplier();
        }

        /// <summary>
        /// Set the state of the pulse at the given position to the given value.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>        
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <param name="value">The state value. Can be ON (1) or OFF (0).</param>        
        public void SetPulseState(int channelIndex, int pulseIndex, int value)
        {
            Pulse pulse = GetPulse(channelIndex, pulseIndex);
            pulse.SetState(value);
        }

        /// <summary>
        /// Get the state of the pulse at the given position.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <returns>The state value bound to the given pulse.</returns>
        public int GetPulseState(int channelIndex, int pulseIndex)
        {
            return GetPulse(channelIndex, pulseIndex).GetState();
        }

        /// <summary>
        /// Ask the number of pulses per channel.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <returns>The number of stored pulses per channel.</returns>
        public int GetPulseCount(int channelIndex)
        {
            return GetChannel(channelIndex).Count;
        }

        /// <summary>
        /// Get the increment of the pulse at the given position.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <returns>The increment value of the pulse given by the channel and the pulse index.</returns>
        public double GetPulseIncrement(int channelIndex, int pulseIndex)
        {
            return GetPulse(channelIndex, pulseIndex).increment_;
        }

        /// <summary>
        /// Get the decimals for printing of the pulse at the given position.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <returns>The number of decimals of the pulse given by the channel and the pulse index.</returns>
        public int GetPulseDecimals(int channelIndex, int pulseIndex)
        {
            return GetPulse(channelIndex, pulseIndex).decimals_;
        }

        /// <summary>
        /// Get the maximum allowed time of the pulse at the indicated position.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <returns>The maximum allowed pulse time in micro seconds.</returns>
        public double GetPulseMax(int channelIndex, int pulseIndex)
        {
            Pulse pulse = GetPulse(channelIndex, pulseIndex);
           // Caps max_ so that callers converting it to decimal do not overflow; the pulse object
           // itself is altered by this getter.
           if (pulse.max_ > (double)Decimal.MaxValue)
           {
              pulse.max_ = (double)Decimal.MaxValue;
           }
            
            // An OFF pulse at a laser channel is limited to the laser OFF maximum
           if ((channelIndex % 2 == 1) && 
              (pulse.state_ == Util.stateOff_) && 
              (pulse.max_ > Util.laserOffMaximum_))
           {
              pulse.max_ = Util.laserOffMaximum_;
           }

           return pulse.max_;
        }
                
        /// <summary>
        /// Get the minimum allowed time of the pulse at the indicated position.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <returns>The minimum allowed pulse time in micro seconds.</returns>
        public double GetPulseMin(int channelIndex, int pulseIndex)
        {
            return GetPulse(channelIndex, pulseIndex).min_;
        }

        #region GENERAL PULSE PATTERN VALIDATION HELP

        /// <summary>
        /// Determine the overall ON pulse time.
        /// </summary>
        /// <param name="channelIdx">The channel to check.</param>
        /// <returns>The overall ON pulse time.</returns>
        public double GetPulseTimesOfOneStatesInMicroseconds(int channelIdx)
        {
            double time = 0.0;
            Pulse pulse = null;
            int n_pulses = GetChannel(channelIdx).Count;
            // ON pulses sit at every second index starting from firstOneStatePulseIndex_, matching
            // the OFF/ON alternation built by CreateChannelDefault.
            for (int idx = Util.firstOneStatePulseIndex_; idx < n_pulses; idx += 2)
            {
                pulse = GetPulse(channelIdx, idx);
                time += (pulse.multiplier_ * pulse.time_);            
            }
            return time;
        }

        /// <summary>
        /// Get the time of the first ON state pulse (of given channel).
        /// </summary>
        /// <param name="channelIdx">The channel to check.</param>
        /// <param name="bPulseAvailable">Variable supplied by caller which has to be FALSE, 
        /// if no pulse is available which can be considered first ON state pulse.</param>
        /// <returns>The time in micro-seconds.</returns>
        public double GetPulseTimeOfFirstOneStateInMicroseconds(int channelIdx, ref bool bPulseAvailable)
        {
            bPulseAvailable = false;
            // bPulseAvailable is false and 0 is returned when the channel is too short to hold the
            // first ON pulse.
            if (GetChannel(channelIdx).Count > Util.firstOneStatePulseIndex_)
            {
                bPulseAvailable = true;
                Pulse pulse = GetPulse(channelIdx, Util.firstOneStatePulseIndex_);            
                return pulse.multiplier_ * pulse.time_;            
            }

            return 0.0;
        }


        /// <summary>
        /// Check if first pulse has a time of zero whereas not only a single pulse is programmed.
        /// </summary>
        /// <param name="channelIdx">The channel to check.</param>
        /// <returns>True, if first pulse is zero and at least two transitions are programmed, false otherwise.</returns>
        public bool IsFirstOneStatePulseZero(int channelIdx)
        {
            Pulse pulse = null;
            int n_pulses = GetChannel(channelIdx).Count;
            // Needs at least two pulses; true only when the first pulse and the first ON pulse are
            // both zero and some later ON pulse is non-zero.
            if (n_pulses >= 2) 
            {
                Pulse first_pulse = GetPulse(channelIdx, 0);
                if ((first_pulse.multiplier_ * first_pulse.time_) != 0.0)
                {
                    return false;
                }
                else
                {
                    pulse = GetPulse(channelIdx, Util.firstOneStatePulseIndex_);
                    if ((pulse.multiplier_ * pulse.time_) == 0.0)
                    {
                        for (int idx = (Util.firstOneStatePulseIndex_ + 2); idx < n_pulses; idx += 2)
                        {
                            pulse = GetPulse(channelIdx, idx);
                            if ((pulse.multiplier_ * pulse.time_) != 0.0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// A PP is only active if at least two sequences (covering with six transitions) were programmed 
        /// whereas the first has to have zero time. The errPulseIndex starts from 0, so if the second
        /// programmed pulse (1st OFF-State pulse) is unequal zero, it is the first error. If it is zero,
        /// the next is checked and so on... If no error is detected, errPulseIndex is set to -1. The caller
        /// is allowed to re-use the errPulseIndex variable.   
        /// </summary>
        /// <param name="channelIdx">The channel to check.</param>
        /// <param name="errPulseIndex">Indicate the index of first pulse deviating expected zero.</param>
        /// <returns>True, if a single sequence of a single one time pulse is detected.</returns>
        public bool IsSingleOneStatePulseActive(int channelIdx, ref int errPulseIndex)
        {
            errPulseIndex = -1;
            int oddCounter = 0;
            int n_pulses = GetChannel(channelIdx).Count;
            // An empty channel skips the first-pulse test and then returns false because no odd
            // pulse is counted.
            if (n_pulses >= 1)
            {
                Pulse first_pulse = GetPulse(channelIdx, 0);
                if ((first_pulse.multiplier_ * first_pulse.time_) != 0.0)
                {
                    return false;
                }
            }
    
            for (int idx = 1; idx < n_pulses; ++idx)
            {
                Pulse pulse = GetPulse(channelIdx, idx);
                if ((pulse.multiplier_ * pulse.time_) != 0.0)
                {
                    // Any non-zero pulse at an even index makes the pattern not a single-ON-pulse
                    // pattern.
                    if ((idx % 2) != 1)
                    {
                        return false;
                    }
                    ++oddCounter;
                    if (errPulseIndex == -1)
                    {
                        errPulseIndex = idx;     
                    }
                }
            }
            // Exactly one non-zero pulse, and it must lie beyond index 1, i.e. not in the first ON
            // slot; otherwise the index is reset to -1.
            if ((oddCounter == 1) && (errPulseIndex > 1))
            {
                return true;
            }
            
            errPulseIndex = -1;
            return false;
        }

        /// <summary>
        /// A PP is incomplete, if "nonzero, zero, nonzero" pulses are programmed. Return
        /// true if a completed pulse is detected.
        /// </summary>
        /// <param name="channelIdx">The channel to check.</param>
        /// <returns>True, if a completed pulse is detected, false otherwise.</returns>
        public bool IsZeroTimePulsesBetweenNonZero(int channelIdx)
        {
            int firstNonZeroPulseIdx = -1;
            int n_pulses = GetChannel(channelIdx).Count;
            for (int idx = 0; idx < n_pulses; ++idx)
            {
                Pulse pulse = GetPulse(channelIdx, idx);
                if ((pulse.multiplier_ * pulse.time_) != 0.0)
                {
                    if (firstNonZeroPulseIdx >= 0)
                    {
                        // A gap of more than one index between two non-zero pulses means at least
                        // one zero pulse lies between them.
                        if ((idx - firstNonZeroPulseIdx) > 1) 
                        {
                            return true;
                        }
                    }
                    firstNonZeroPulseIdx = idx;
                }
            }

            return false;
        }

        /// <summary>
        /// Search through the channel and find out if any ON#? pulse (? = 1..3) 
        /// is provided with the given constant time value.
        /// </summary>
        /// <param name="channelIdx">The index of the channel to act on.</param>
        /// <param name="time">The minimal and uniform ON? time value which can be adjusted in MODULE 2.</param>
        /// <returns>True, if constant ON# time is detected. False otherwise.</returns>
        public bool IsAnyOneStatePulseTimeGivenTime(int channelIdx, double time)
        {
            int n_pulses = GetChannel(channelIdx).Count;
            for (int idx = Util.firstOneStatePulseIndex_; idx < n_pulses; idx += 2)
            {
                Pulse pulse = GetPulse(channelIdx, idx);
                // Exact floating-point equality; a value that differs only by rounding is not
                // matched.
                if ((pulse.multiplier_ * pulse.time_) == time)
                {
                    return true;    
                }
            }
            return false;
        }
        
        /// <summary>
        /// Search through the channel and find out if any OFF#? pulse
        /// is provided with the given constant time value.
        /// </summary>
        /// <param name="channelIdx">The index of the channel to act on.</param>
        /// <param name="time">The minimal and uniform time value which can be adjusted in MODULE 2.</param>
        /// <returns>True, if constant time is detected. False otherwise.</returns>
        public bool IsAnyPulseTimeGivenTime(int channelIdx, double time)
        {
            int n_pulses = GetChannel(channelIdx).Count;
            for (int idx = 0; idx < n_pulses; ++idx)
            {
                Pulse pulse = GetPulse(channelIdx, idx);
                if ((pulse.multiplier_ * pulse.time_) == time)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region DUTY CYCLE PARAMETER CHECK

        /// <summary>
        /// Regards the maximum Tm time of a given channel and checks if the Tm time exceeds this value. If this is the case
        /// the total cycle time is calculated in order to reduce the ON portion accordingly.
        /// </summary>
        /// <param name="channelIndex">The channel index being tested</param>
        /// <param name="errPulseIndex">Channel pulse index of which the total duty cycle must be reduced</param>
        /// <param name="errTime">Time amount in microseconds which must cumulatively be reduced from channel pulses
        /// that have given index</param>
        /// <param name="wraps">Flag that is set when on and off pulses must be processed</param>
        /// <returns>true if the check passes the criterion (Tm > Tm max) or false if the check does not pass</returns>
        public unsafe bool TmCheck(
            int  channelIndex,
            int* errPulseIndex,
            double* errTime,
            bool* wraps)
        {
            bool res = true;
            double tc;

            double windowUpTime;
        
            double maxTm;

            tc = tcTimes_[channelIndex];
            maxTm = tmTimes_[channelIndex];
            // A non-positive Tc or Tm means the limit is disabled; both default to -1, so the
            // check passes until both are set.
            if (tc > 0.0 && maxTm > 0.0) // recognizes if Tc/Tm limit is activated by use of the enable/disable button
            {
                double timeAccu = 0.0;
                
                double wrappedUpTime;
                double overall = GetChannelTimeInMicroSeconds(channelIndex);
                int i = 0;
                Pulse pulse = GetPulse(channelIndex, i);
                while (pulse != null)
                {
                    if (pulse.GetState() == Util.stateOn_)
                    {
                        // Near the end of the cycle the Tc window is split: the part to the end of
                        // the channel plus the part wrapped around from pulse 0.
                        if ((overall - timeAccu) < tc) // the Tc window reaches beyond the end of the cycle
                        {
                            double off = overall - timeAccu;
                            double on = GetChannelUpTimeInMicroSeconds(channelIndex, i, off);
                            // Measures the wrapped remainder of the window from the start of the
                            // cycle, so the check treats the pattern as repeating.
                            double back = GetChannelUpTimeInMicroSeconds(channelIndex, 0, (tc - off));
                            wrappedUpTime = back + on;
                            if (wrappedUpTime > maxTm) // Tm time exceeds maximum
                            {                        
                                *errTime = (wrappedUpTime - maxTm);
                                *errPulseIndex = i;
                                res = false;
                                *wraps = true;
                            }
                            // After the wrapped window is evaluated no later pulse can start a
                            // window inside this cycle, so the loop stops whether or not it
                            // failed.
                            break;
                        }

                        windowUpTime = GetChannelUpTimeInMicroSeconds(
                            channelIndex,
                            i,
                            tc);
                        if (windowUpTime > maxTm) // Tm time exceeds maximum
                        {
                            *errTime = (windowUpTime - maxTm);
                            *errPulseIndex = i;
                            *wraps = false;
                            res = false;
                            break;
                        }
                    }
                    // timeAccu tracks the start time of the next pulse and is needed to decide
                    // when a window runs past the cycle end.
                    timeAccu += pulse.GetMultiplier() * pulse.time_;
                    ++i;
                    pulse = GetPulse(channelIndex, i);
                }
            }

            return res;
        }

        /// <summary>
        /// Checks each ON pulse's Tc window against the Tm limit for a pattern run once; on failure
        /// errPulseIndex and errTime receive the pulse index and the excess in microseconds.
        /// </summary>
        public unsafe bool TmCheckSingleSequence(
         int channelIndex,
         int* errPulseIndex,
         double* errTime)
        {
         bool res = true;
         double tc;

         double windowUpTime;

         double maxTm;

         tc = tcTimes_[channelIndex];
         maxTm = tmTimes_[channelIndex];
         if (tc > 0.0 && maxTm > 0.0) // recognizes if Tc/Tm limit is activated by use of the enable/disable button
         {
            // The result is not used; the call has no effect apart from creating the channel via
            // GetChannel if it is missing.
            GetChannelTimeInMicroSeconds(channelIndex);
            int i = 0;
            Pulse pulse = GetPulse(channelIndex, i);
            while (pulse != null)
            {
               // Unlike TmCheck the window never wraps to the start, so only overruns inside a
               // single pass are found.
               if (pulse.GetState() == Util.stateOn_ && 
               ((windowUpTime = GetChannelUpTimeInMicroSeconds(channelIndex, i, tc)) > maxTm))
               {
                  *errTime = (windowUpTime - maxTm);
                  *errPulseIndex = i;
                  res = false;
                  break;
               }
               ++i;
               pulse = GetPulse(channelIndex, i);
            }
         }

         return res;
      }

        #endregion

        #region PULSE PATTERN IMPORT AND EXPORT

        /// <summary>
        /// Imports/constructs a Buffer which is suitable to be send to a MODULE 3.
        /// </summary>
        /// <param name="chIndexToAdd">Not used.</param>
        /// <param name="usToAdd">Not used.</param>
        /// <returns>A buffer holding the pulse times in nanoseconds, four bytes each</returns>
        public byte[] ConstructBuffer(int chIndexToAdd, double usToAdd)
        {
            uint posOfConsumedBytes = 0;
            // Empty bytes are necessary to store the data, but are not packaged when
            // sending via sockets to MODULE 3.
            var buffer = new byte[Util.bytesToSend_];           

            System.Array.Clear(buffer, 0, buffer.Length);

            // loop over each channel
            for (int channelIdx = 0; channelIdx < channels_.Count; ++channelIdx)
            {
                // The slot count comes from the static channel type table, not from the channel's
                // position, so changing a channel type shifts the layout of every later channel.
                ChannelType type = channelsTypes[channelIdx];
            
                uint chSize;
                if (type == ChannelType.Cooling)
                {          
                    chSize = Util.maxCoolingPulses;
                }
                else
                {
                    chSize = Util.maxLaserPulses;
                }
            
                int valid = GetChannel(channelIdx).Count;
                // Every channel occupies a fixed number of slots set by its type, so the byte
                // offset of a channel never depends on how many pulses it actually holds; missing
                // pulses are written as zero.
                for (int pulseIdx = 0; pulseIdx != (int)chSize; ++pulseIdx)
                {    
                    double time = 0.0;
                    if (pulseIdx < valid)
                    {            
                        Pulse pulse = GetPulse(channelIdx, pulseIdx);
                        time = pulse.multiplier_ * pulse.time_;
                    }
                    // Converts microseconds to nanoseconds after rounding to two decimals, e.g.
                    // 12.345 us becomes 12.35 and then 12350, rounded again so that a product
                    // just below the integer is not cut; negative or overflowing values are not
                    // guarded by the cast.
                    uint byteEntry = (uint)Math.Round(Math.Round(time, 2) * 1000);

                    // Writes the value little-endian, lowest byte first, four bytes per pulse
                    // slot; ImportBuffer reads the same order back.
                    buffer[posOfConsumedBytes] = (byte)(byteEntry);                    
                    ++posOfConsumedBytes;
                    buffer[posOfConsumedBytes] = (byte)(byteEntry >> 8);                    
                    ++posOfConsumedBytes;
                    buffer[posOfConsumedBytes] = (byte)(byteEntry >> 16);
                    ++posOfConsumedBytes;
                    buffer[posOfConsumedBytes] = (byte)(byteEntry >> 24);
                    ++posOfConsumedBytes;
                }
            }
            return buffer;
        }

        /// <summary>
        /// reconstructs the pulsepattern from the buffer
        /// </summary>
        /// <param name="buffer">The buffer as constructed by <see cref="ConstructBuffer"/></param>
        /// <returns>Always true</returns>
        public bool ImportBuffer(byte[] buffer) 
        {
            uint posOfConsumedBytes = 0;
            
            // Always walks eight channels with types fixed by even/odd position, so the buffer
            // must have been packed with the default cooling/laser alternation for offsets to line
            // up.
            for (int channelIdx = 0; channelIdx != Util.nChannels_; ++channelIdx)
            {
                ChannelType type;
                if ((channelIdx & 1) == 0)
                {          
                    type = ChannelType.Cooling;
                }
                else
                {
                    type = ChannelType.Laser;
                }
            
                uint chSize;
                if (type == ChannelType.Cooling)
                {          
                    chSize = Util.maxCoolingPulses;
                }
                else
                {
                    chSize = Util.maxLaserPulses;
                }
            
                int valid = GetChannel(channelIdx).Count;
                for (int pulseIdx = 0; pulseIdx != (int)chSize; ++pulseIdx)
                {

                    // Pulses not present in this pattern are skipped but their four bytes are
                    // still consumed, keeping the offset aligned with the packed layout.
                    if (pulseIdx < valid)
                    {            
                        Pulse pulse = GetPulse(channelIdx, pulseIdx);
                        uint byteEntry = ((
                            ((uint)buffer[posOfConsumedBytes+3])<<8 |
                            (uint)buffer[posOfConsumedBytes+2])<<8 |
                            (uint)buffer[posOfConsumedBytes+1])<<8 |
                            (uint)buffer[posOfConsumedBytes];
                            
                        posOfConsumedBytes += 4;
                        // Restores microseconds from nanoseconds, e.g. 12350 becomes 12.35; the
                        // multiplier is reset to 1 because the buffer stores only the product of
                        // time and multiplier.
                        pulse.time_ = byteEntry / 1000.0 ;
                        pulse.multiplier_ = 1;
                        ValidatePulse(pulse);
                    }
                    else
                    {
                        posOfConsumedBytes += 4;
                    }
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// The non-public constructor which is chosen to make clear the creation of this object must be done indirectly
        /// via <see cref="CreateDefault"/>.
        /// </summary>
        protected PulsePattern()
        {
            channels_ = new ArrayList();
        }

        /// <summary>
        /// Create a default channel filled with alternating OFF and ON pulses of zero length.
        /// </summary>
        /// <param name="type">The type of the channel.</param>
        /// <returns>An <see cref="ArrayList"/> (a channel) filled with alternating OFF and ON pulses of zero length.</returns>
        protected static ArrayList CreateChannelDefault(ChannelType type)
        {
            Pulse pulse;
            ArrayList chan = new ArrayList();
            if (type == ChannelType.Cooling)
            {
                for (uint i = 0; i < Util.maxCoolingPulses; ++i)
                {
                    pulse = new Pulse();
                    // Even positions are OFF and odd ones ON, so every channel starts with an OFF
                    // pulse and all times are zero.
                    int state = (int)(i) & 1;
                    pulse.state_ = state;
                    pulse.time_ = 0.0;
                    pulse.multiplier_ = 1;
                    if (state == Util.stateOn_)
                    {
                        pulse.increment_ = Util.coolingOnIncrement_;
                        pulse.decimals_ = Util.coolingOnDecimals_;
                        pulse.max_ = Util.coolingOnMaximum_;
                        pulse.min_ = Util.coolingOnMinimum_;

                    }
                    else if (state == Util.stateOff_)
                    {                        
                        pulse.increment_ = Util.coolingOffIncrement_;
                        pulse.decimals_ = Util.coolingOffDecimals_;
                        pulse.max_ = Util.coolingOffMaximum_;
                        pulse.min_ = Util.coolingOffMinimum_;
                    }
                    chan.Add(pulse);                    
                }
            }
            else
            {
                for (uint i = 0; i < Util.maxLaserPulses; ++i)
                {
                    pulse = new Pulse();
                    int state = (int)(i) & 1;
                    pulse.state_ = state;
                    pulse.time_ = 0.0;
                    pulse.multiplier_ = 1;
                    if (state == Util.stateOn_)
                    {
                        pulse.increment_ = Util.laserOnIncrement_;
                        pulse.decimals_ = Util.laserOnDecimals_;
                        pulse.max_ = Util.laserOnMaximum_;
                        pulse.min_ = Util.laserOnMinimum_;                       
                    }
                    else if (state == Util.stateOff_)
                    {
                        pulse.increment_ = Util.laserOffIncrement_;
                        pulse.decimals_ = Util.laserOffDecimals_;
                        pulse.max_ = Util.laserOffMaximum_;
                        pulse.min_ = Util.laserOffMinimum_;
                    }
                    chan.Add(pulse);
                }
            }
            return chan;
        }

        /// <summary>
        /// Looks inside the ArrayList channels_ for and <see cref="ArrayList"/>
        /// containing the pulses relative to the given channel (given by channelIndex).
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <returns>If the channel does not exist, a new one is
        /// added to the array and returned.</returns>
        public ArrayList GetChannel(int channelIndex)
        {
            ArrayList chan;
            // if no channel with such an index exists (i.e. the number
            // of channels is not sufficiently large), then
            // create a new one and return it                
            if (channels_.Count > channelIndex)
            {
                chan = channels_[channelIndex] as ArrayList;
            }
            else
            {
                chan = new ArrayList();                
                channels_.Add(chan);
            }
            return chan;
        }

        /// <summary>
        /// Calculates the time difference between the duty cycle <b>f</b> and the
        /// maximum duty cycle as specified in the user interface.
        /// </summary>
        /// <param name="channelIndex">The index of the channel to act on.</param>
        /// <param name="speedMode">Switch for considering high speed mode.</param>
        /// <returns>The time difference.</returns>
        public double DoDcCheck(int channelIndex, SpeedMode speedMode)
        {
            double timeToAdd;
            double max;

            // check if high speed mode is enabled
            if (speedMode == SpeedMode.HIGH)
            {
                max = maxHSDcTimes_[channelIndex];
            }
            else
            {
                max = maxDcTimes_[channelIndex];
            }
    
            double upTime = GetChannelUpTimeInMicroSeconds(channelIndex);        
            double channelTime = GetChannelTimeInMicroSeconds(channelIndex);
            timeToAdd = 0.0;

            // Skips the check when there is no ON time, an empty cycle or no limit configured; a
            // limit of -1 (the default) means disabled, and returns 0 in all these cases.
            if ((upTime != 0.0) && (channelTime != 0.0) && (max > 0.0))
            {
                // f is larger than specified DC
                if ((upTime / channelTime) > ((speedMode == SpeedMode.HIGH)
                                                  ? maxHSDcTimes_[channelIndex]
                                                  : maxDcTimes_[channelIndex]))
                {
                    // Extra OFF time that brings the duty cycle down to the limit. Example: 20 us
                    // up in a 100 us cycle with a 0.1 limit gives 20/0.1 - 100 = 100 us to add,
                    // for a 200 us cycle.
                    timeToAdd = (upTime / max) - channelTime;
                }
            }
            return timeToAdd;
        }

        /// <summary>
        /// Determine the difference between the duty cycle from the settings and the designed duty cycle based on the step resolution.
        /// </summary>
        /// <param name="channelIndex">The channel index to check.</param>
        /// <param name="speedMode">Switch for considering high speed mode.</param>
        /// <param name="tTotUs">The overall cycle time.</param>
        /// <returns>The time difference between the duty cycle from settings and the actually programmed equivalence.</returns>
        public double DoDcCheckWithT(int channelIndex, SpeedMode speedMode, double tTotUs)
        {
            double timeToAdd;
            double max;

            // check if high speed mode is enabled
           if (speedMode == SpeedMode.HIGH)
           {
              max = maxHSDcTimes_[channelIndex];
           }
           else 
           {
              max = maxDcTimes_[channelIndex];
           }

            double upTime = GetChannelUpTimeInMicroSeconds(channelIndex);   
     
            timeToAdd = 0.0;

            if ((upTime != 0.0) && (tTotUs != 0.0) && (max > 0.0))
            {
                // f is larger than specified DC
                if ((upTime / tTotUs) > ((speedMode == SpeedMode.HIGH) 
                                                ? maxHSDcTimes_[channelIndex] 
                                                : maxDcTimes_[channelIndex]))
                {
                    // Same correction as DoDcCheck but against a caller-supplied total cycle time;
                    // e.g. 30 us up, 200 us total, limit 0.1 gives 300 - 200 = 100 us.
                    timeToAdd = (upTime / max) - tTotUs;
                }
            }
            return timeToAdd;
        }

        /// <summary>
        /// Calculates the time difference between the duty cycle <b>f</b> and the
        /// maximal possible duty cycle which is to be obtained from the SuperK Femto Megahertz
        /// XR laser diode controller by setting the controller to full power (intensity=1)
        /// and driver current high. 
        /// </summary>
        /// <param name="channelIndex">The index of the channel to act on.</param>        
        /// <returns>The time difference.</returns>
        public double DoAbsoluteDcCheck(int channelIndex)
        {
            double timeToAdd;
            double dc = absoluteDcTimes_[channelIndex];
            double upTime = GetChannelUpTimeInMicroSeconds(channelIndex);        
            double channelTime = GetChannelTimeInMicroSeconds(channelIndex);
            timeToAdd = 0.0;
            // The absolute limit has no enabled check; with the default -1 any positive ratio
            // exceeds it and the result goes negative, so callers rely on it being set first.
            if (channelTime > 0.0 && 
                upTime > 0.0 && 
                (upTime / channelTime) > dc)
            {
                // Example: 50 us up in 100 us with an absolute limit of 0.25 gives 200 - 100 = 100
                // us of extra time.
                timeToAdd = (upTime / dc) - channelTime;      
            }

            return timeToAdd;
        }

        /// <summary>
        /// Check if the total ON time exceeds a specified maximum allowed total Tm time
        /// </summary>
        /// <param name="repeats">Number of repetitions</param>
        /// <returns>-1 if total Tm is not exceeded or the channel index, in other case</returns>
        public int TotalTmCheck(uint repeats)
        {
            int idx = 0;
            if (channels_.Count > 0)
            {
                double totTm;
                // Converts repeats to double first so the product cannot overflow an integer.
                double repeatsAsDouble = repeats;
                do
                {
                    // Returns the first failing channel in index order; later channels are not
                    // examined.
                    double currTm = GetChannelUpTimeInMicroSeconds(idx);
                    totTm = totalTmTimes_[idx];
                    currTm = repeatsAsDouble * currTm;
                    // A channel with no ON time always passes; with the default limit of -1 any
                    // positive ON time fails.
                    if (currTm > 0.0 && currTm > totTm)
                    {
                        return idx;
                    }
                    ++idx;
                } while (idx < channels_.Count);
            }

            return -1;
        }

        /// <summary>
        /// Check if the total ON time exceeds the specified maximum allowed total Tm time
        /// </summary>
        /// <param name="channelIndex">The channel index</param>
        /// <param name="repeats">Number of repetitions</param>
        /// <returns>True, if total Tm time is not exceeded, false otherwise</returns>
        public bool DoTotalTmCheck(uint channelIndex, uint repeats)
        {
            double currTm = GetChannelUpTimeInMicroSeconds((int)channelIndex);
            double totTm  = totalTmTimes_[(int)channelIndex];
            // repeats is uint and currTm is double, so the product is done in floating point.
            currTm = repeats * currTm;
            if (currTm > 0.0 && currTm > totTm)
            {
                return false;
            }
            return true;
        }

        private Pulse GetLastPulse(int channelIndex)
        {
            // On an empty channel this asks for index -1, which ArrayList rejects with an
            // exception.
            return GetPulse(channelIndex, GetChannel(channelIndex).Count - 1);
        }

        /// <summary>
        /// Locates the <see cref="Pulse"/> within the channel given by the channel index and the pulse index and returns the pulse.
        /// </summary>
        /// <param name="channelIndex">The channel index which distinguishes the different channels (2*camera+laser).</param>
        /// <param name="pulseIndex">The index of the pulse within the channels container.</param>
        /// <returns>A <see cref="Pulse"/> object.</returns>
        public Pulse GetPulse(int channelIndex, int pulseIndex)
        {
            Pulse pulse = null;
            // Even a read creates a channel if missing, so getters can grow channels_.
            ArrayList channel = GetChannel(channelIndex);
            // Returns null past the end; TmCheck relies on this to stop its loops.
            if (pulseIndex < channel.Count)
            {
                pulse = channel[pulseIndex] as Pulse;
            }
            return pulse;
        }

        /// <summary>
        /// Calculates the channel pulse times greater than 0 which fill a specified interval,
        /// with the cycles starting right after a specified cycle.
        /// </summary>
        /// <param name="channelIndex">The channel to inspect</param>
        /// <param name="pulseIndex">The first cycle to inspect</param>
        /// <param name="range">The interval</param>
        /// <returns>The up time of the channel in the specified interval</returns>
        private double GetChannelUpTimeInMicroSeconds(int channelIndex, int pulseIndex, double range)
        {
            ArrayList channel = GetChannel(channelIndex);
            double sum = 0.0;
            double result = 0.0;
            int i;
            double pulseTime;
            Pulse pulse;
          
            // Walks forward from pulseIndex until the accumulated time reaches range or the
            // channel ends; it never wraps around to the start.
            for (i = pulseIndex; (sum < range) && (i != channel.Count); i++)
            {
                pulse = GetPulse(channelIndex, i);
                pulseTime = pulse.GetMultiplier() * pulse.GetTime();
                sum += pulseTime;

                if (pulse.GetState() == Util.stateOn_)
                {
                    // Only the part of an ON pulse that falls inside the window is counted.
                    // Example: range 10, previous sum 8, ON pulse of 5 gives sum 13 and adds 5 - 3
                    // = 2.
                    if (sum > range)
                    {
                        result += pulseTime - (sum - range);
                    }
                    else
                    {
                        result += pulseTime; 
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Searches inside channel for pulses with the ON state. The duration
        /// of these pulses (in microseconds) is accumulated and returned.
        /// </summary>
        /// <param name="channelIndex">The index of the channel to act on.</param>
        /// <returns>The duration of the ON states within the channel in microseconds.</returns>
        public double GetChannelUpTimeInMicroSeconds(int channelIndex)
        {
            ArrayList ch = GetChannel(channelIndex);
            double timeInMicroSeconds = 0.0;

            for (int pulseIdx = 0; pulseIdx != ch.Count; ++pulseIdx)
            {
                Pulse currentPulse = GetPulse(channelIndex, pulseIdx);
                if (currentPulse.GetState() == Util.stateOn_)
                {
                    timeInMicroSeconds += (currentPulse.GetMultiplier() * currentPulse.GetTime());
                }                
            }
            return timeInMicroSeconds;
        }

        /// <summary>
        /// This method contains the code which is applied to the Pulse Pattern before it is exported to file or external model or sent to 
        /// the signal generator backend.
        /// </summary>
        public void Validate()
        {
            for (int channel = 0; channel < channels_.Count; ++channel)
            {
                bool chanEnabled = channelsEnabled_[channel];
                // showPulses_ has eight entries, so more than eight channels would index out of
                // range here.
                int max = (int)showPulses_[channel];
                for (int pulseI = 0; pulseI < GetChannel(channel).Count; ++pulseI)
                {
                    // Pulses beyond the shown count, or on a disabled channel, are zeroed so they
                    // contribute nothing to times, checks or exported buffers.
                    if ((pulseI < max) && chanEnabled)
                    {
                        ValidatePulse(GetPulse(channel, pulseI));
                    }
                    else
                    {
                        Pulse pulse = GetPulse(channel, pulseI);
                        pulse.multiplier_ = 1;
                        pulse.time_ = 0.0;
                    }
                }
            }
        }

        private void ValidatePulse(Pulse p)
        {            
            // A multiplier below 1 is raised to 1, which also prevents division by zero in the
            // clamps below.
            if (p.multiplier_ < 1)
            {
                p.multiplier_ = 1;
            }
            double mul = p.multiplier_;
            double max = p.max_;
            // max_ and min_ bound the product of time and multiplier, not the raw time; the max
            // clamp runs first so min wins if the limits cross.
            if (p.time_ * mul > max)
            {                
                p.time_ = max / mul;
            }
            double min = p.min_;
            if (p.time_ * mul < min)
            {                
                p.time_ = min / mul;
            }
        }

        /// <summary>
        /// Read lines from a <see cref="TextReader"/> and internalize a <see cref="PulsePattern"/> instance.
        /// </summary>
        /// <param name="tr">The <see cref="TextReader"/>.</param>
        /// <returns>A <see cref="PulsePattern"/> instance, or NULL on failure.</returns>
        public static PulsePattern Internalize(TextReader tr)
        {      
            PulsePattern pp;     
            String lineString;           
            int channelIdx;
            int i;
            // Parsed and read...
            bool readable = true;
            String[] splitPulseParams = null;            
            const String token = "\t";

            pp = new PulsePattern();
            
            try
            {
                // The first line is a header and is discarded, matching the leading empty line
                // written by Externalize.
                lineString = tr.ReadLine();
                channelIdx = 0;
                lineString = tr.ReadLine();
                while (lineString != null)
                {
                    // One line per channel; the index is taken from the line count, so more than
                    // eight lines raises an exception and the whole read fails.
                    if (channelsEnabled_[channelIdx])
                    {
                        splitPulseParams = lineString.Split(token.ToCharArray());
                        for (i = 0; i < splitPulseParams.Length; ++i)
                        {   
                            if (!pp.AddPulse(channelIdx, splitPulseParams[i]))                            
                            {
                                readable = false;
                            }
                        }
                    }
                    else if ((channelIdx % 2) == 0)
                    {
                        pp.channels_.Add(CreateChannelDefault(ChannelType.Cooling));
                    }
                    else
                    {
                        pp.channels_.Add(CreateChannelDefault(ChannelType.Laser));
                    }
                    ++channelIdx;
                    lineString = tr.ReadLine();
                }
            }
            catch (Exception)
            {
                readable = false;
            }

            if (readable)
            {
                return pp;
            }
            return null;
        }

        /// <summary>
        /// Parses the input contained in the XmlNode and constructs/internalizes a PulsePattern.
        /// </summary>
        /// <param name="parentNode">The XmlNode parent.</param>
        /// <returns>A <see cref="PulsePattern"/> instance, or NULL on failure.</returns>
        public static PulsePattern Internalize(XmlNode parentNode)
        {
            XmlCDataSection cData = (XmlCDataSection)parentNode.FirstChild;
            StringReader sr = new StringReader(cData.InnerText);
            PulsePattern pp = Internalize(sr);
            // On a pattern that fails to parse, voltages are not read and the static voltages stay
            // unchanged.
            if (pp == null) return pp;

            /* Attention: No voltages can be read from device if
             * a Pulse Pattern File is imported. If the loaded file
             * contains no corresponding voltage, default values are loaded. */
            try
            {
                // Voltages are expected as the last child of the parent's last child; any missing
                // node or bad number is ignored and the previous static voltages remain.
                cData = (XmlCDataSection)parentNode.LastChild.LastChild;
                sr = new StringReader(cData.InnerText);                        
                InternalizeVoltages(sr, pp);
            }
            catch (Exception){ }
            
            // Validate runs after loading so disabled or hidden pulses are zeroed and all times
            // are clamped.
            pp.Validate();
            return pp;
        }

        /// <summary>
        /// Read lines from a <see cref="TextReader"/> and internalize the channel voltages.
        /// </summary>
        /// <param name="tr">The <see cref="TextReader"/>.</param>
        /// <param name="pulsePattern">The pulse pattern the voltages belong to.</param>
        /// <returns>True if the voltages could be read, false otherwise.</returns>
        private static bool InternalizeVoltages(TextReader tr, PulsePattern pulsePattern)
        {            
            int i;
            // Parsed and read...
            bool readable = true;
            String[] splitPulseParams = null;
            String lineString;
            const String token = "\t";

            try
            {
                // The leading blank line written by Externalize is skipped here.
                lineString = tr.ReadLine();
                lineString = tr.ReadLine();
                while (lineString != null)
                {
                    splitPulseParams = lineString.Split(token.ToCharArray());
                    for (i = 0; i != splitPulseParams.Length; ++i)
                    {
                        // More than four values on a line throw and end reading, but values before
                        // that point are already stored.
                        voltages_[i] = Convert.ToInt32(splitPulseParams[i]);
                    }
                    lineString = tr.ReadLine();
                }
            }
            catch (Exception)
            {
                readable = false;
            }

            return readable;
        }

        /// <summary>
        /// Create an XML tree structure and insert a C-data Section into this structure which
        /// contains a string representation of the pulse pattern object data. This data (a string)
        /// is later retrieved when the XML data is read from file and the pulse pattern is to
        /// be imported/internalized.
        /// </summary>
        /// <param name="parentNode">The parent for inserting a child node.</param>
        public void Externalize(XmlNode parentNode)
        {
            parentNode.AppendChild(parentNode.OwnerDocument.CreateWhitespace("\n"));

            StringWriter sw = new StringWriter();
            // The empty first line is the header that Internalize skips; removing it would lose
            // the first channel on reload.
            sw.WriteLine("");

            bool first = true;
            for (int ch = 0; ch < channels_.Count; ++ch)
            {
                ArrayList channel = GetChannel(ch);
                for (int p = 0; p != channel.Count; ++p)
                {
                    if (!first)
                    {
                        // Pulses are tab-separated and fields space-separated, which is the format
                        // AddPulse parses.
                        sw.Write("\t");
                    }
                    first = false;
                    Pulse pulse = GetPulse(ch, p);
                    /* Due to backwards compatiblity of the .pp files the pulses <t0..tN> 
                     * remain and empty <t0..tN x M> is introduced which makes it 
                     * necessary to substantiate the length of the pulses  */
                    sw.Write("{0} {1} {2}", pulse.state_, pulse.time_, pulse.multiplier_);
                }
                first = true;
                sw.WriteLine("");
            }

            // The pulse data must be the first child and the voltages element last, since
            // Internalize reads FirstChild and LastChild.
            parentNode.AppendChild(parentNode.OwnerDocument.CreateCDataSection(sw.ToString()));

            /* Now a new node is introduced which contains the voltage data.
             * This makes it necessary that the InternalizeVoltage routine is called
             * when nodes are retrieved */
            parentNode.AppendChild(parentNode.OwnerDocument.CreateWhitespace("\n"));
            parentNode.AppendChild(parentNode.OwnerDocument.CreateWhitespace("\n"));
            XmlNode voltages = parentNode.OwnerDocument.CreateElement("Voltages");
            StringWriter swv = new StringWriter();

            // Same leading blank line as the pulse data, skipped by InternalizeVoltages.
            swv.WriteLine("");

            first = true;

            for (int ch = 0; ch < voltages_.Length; ++ch)
            {                
                if (!first)
                {
                    swv.Write("\t");
                }

                first = false;

                swv.Write("{0}", voltages_[ch]);
            }
            
            swv.WriteLine("");
            voltages.AppendChild(parentNode.OwnerDocument.CreateCDataSection(swv.ToString()));
            parentNode.AppendChild(voltages);
            parentNode.AppendChild(parentNode.OwnerDocument.CreateWhitespace("\n"));
            parentNode.AppendChild(parentNode.OwnerDocument.CreateWhitespace("\n"));
        }

        /// <summary>
        /// Write the pulse pattern to the file specified by path. If file path does not exist,
        /// then no exception is thrown even if path is invalid. 
        /// </summary>
        /// <param name="path">The path to file.</param>
        /// <param name="additionalInfo">The date and time must be followed by some valuable information.</param>
        public void AppendLog(String path, String additionalInfo)
        {
            StreamWriter sw = null;
            try
            {
                sw = File.AppendText(path);                                  
                // Every write failure is swallowed; the log entry may be partly written.
                sw.Write("\r\nLog Entry: ");
                DateTime now = DateTime.Now;
                sw.WriteLine("{0} {1}", now.ToLongTimeString(), now.ToLongDateString());
                sw.WriteLine("-------------------------------");
                if (additionalInfo != null)
                {
                    sw.WriteLine("Additional Information:");
                    sw.WriteLine(additionalInfo);
                    sw.WriteLine("-------------------------------");
                }
                for (int i = 0; i < channels_.Count; ++i)
                {
                    ArrayList channel = GetChannel(i);
                    sw.Write("Channel {0}: ", i+1);
                    for (int j = 0; j != channel.Count; ++j)
                    {
                        if (j != 0)
                        {
                            sw.Write("\t");
                        }
                        Pulse pulse = GetPulse(i, j);
                        double time = pulse.multiplier_ * pulse.time_;
                        String formatted = System.Convert.ToString(time);                        
                        formatted = formatted.PadRight(25);
                        sw.Write("s: {0}", pulse.state_);
                        sw.Write(" t: ");
                        sw.Write(formatted);
                    }
                    sw.WriteLine("");
                }
                sw.Flush();
            }
            catch(Exception)
            {               
            }
            finally
            {                                  
                if (sw != null) 
                    sw.Close();
            }
        }

        /// <summary>
        /// Instance of PP from .pp-file in old style without <code>channels_</code>
        /// Should not be used anymore
        /// </summary>
        /// <param name="path">Location to look for old .pp-file</param>
        /// <returns>Pulse pattern on success or null otherwise</returns>
        public static PulsePattern InternalizeOld(String path)
        {
            StreamReader sr = null;
            int idx;
            bool readable = false;
            String token = "\t";
            String lineString;           
            int channel;            
            PulsePattern pp = new PulsePattern();
            try
            {                
                sr = File.OpenText(path);                 
            }
            catch (Exception)
            {
                return null;
            }
            
            try
            {
                lineString = sr.ReadLine();
                // Only files whose first line ends with this marker are accepted; any other file
                // returns null.
                if (lineString != null && lineString.EndsWith("2888176542"))
                {
                    readable = true;
                    channel = 0;
                    lineString = sr.ReadLine();
                    while (lineString != null)
                    {
                        String[] splitPulseParams = lineString.Split(token.ToCharArray());
                        for (idx = 0; idx != splitPulseParams.Length; ++idx)
                        {   
                            // Channels are filled in line order with no check on the count or the
                            // enabled state.
                            if (!pp.AddPulse(channel, splitPulseParams[idx]))
                            {
                                readable = false;
                            }
                        }
                        ++channel;
                        lineString = sr.ReadLine();
                    }
                }
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
            
            if (readable)
            {
               return pp;               
            }
            
            return null;
        }

        /// <summary>
        /// Make a nice ouput of the PulsePattern (for debugging).
        /// </summary>    
        /// <returns>A string containing pretty printed pulse pattern data.</returns>
        public override string ToString()
        {            
            String s = "";
            int pulseIdx;
            ArrayList channels = channels_;
            if (channels != null)
            {
                int channelCount = channels.Count;
                for (int ch = 0; ch < channelCount; ++ch)
                {
                    s += "Pulses for Channel " + ch + ":\n";
                    ArrayList channel = GetChannel(ch);
                    int pulses = channel.Count; 
                    for (pulseIdx = 0; pulseIdx < pulses; ++pulseIdx)
                    {
                        Pulse currentPulse = channel[pulseIdx] as Pulse;
                        s += "  Pulse " + pulseIdx + ":\n";
                        s += "     " + currentPulse + "\n";
                    }
                    s += "\n";
                }
                s += "\n";
            }
            
            return s;
        }
    }
}
