/*
 * Holds the settings of a pulse generator unit and moves them between XML (ReadSettings,
 * WriteSettings), a fixed-layout settings byte buffer (read by ImportPulsePattern, built by
 * PrepareGeneration) and a readable summary. PrepareGeneration validates a PulsePattern against
 * channel limits and keeps the largest computed cooling time over enabled channels. It then sends
 * the buffer through the Pod. Some setters change more than one field, so the order of assignments
 * decides the result. Channel enablement, voltages and limits come from type-level PulsePattern
 * calls, not from a pattern instance.
 */
using System;
using System.Xml;

namespace Cyravia {
    // The setting enums below index the text arrays of WriteSettings, which fixes their order.
    public enum SpeedMode { NORMAL, HIGH }

    /// <summary>
    /// SetExtTriggerType picks EXTERNAL for either edge type and INTERNAL for NONE.
    /// </summary>
    public enum TriggerMode { INTERNAL, EXTERNAL }

    /// <summary>
    /// In the device buffer INFINITE is written as NO_TRIGGER and REPEAT as INTERNAL_REPEAT, with
    /// intRepeatStopAfter_ as the count.
    /// </summary>
    public enum IntTriggerMode { INFINITE, REPEAT }

    /// <summary>
    /// With INTERNAL_SETTINGS, PrepareGeneration takes the count from the internal settings and
    /// writes 0 when the internal mode is INFINITE.
    /// </summary>
    public enum ExtTriggerMode { INFINITE, REPEAT, INTERNAL_SETTINGS }

    /// <summary>
    /// In the buffer FALLING_EDGE is written as 0 and both other values as 1, so NONE reads back as
    /// RISING_EDGE unless an internal trigger code resets it.
    /// </summary>
    public enum ExtTriggerType { NONE, RISING_EDGE, FALLING_EDGE }

    /// <summary>
    /// Trigger mode byte at the start of the device settings buffer.
    /// </summary>
    public enum USBTrigger_Mode : byte
    {
        /// <summary>
        /// Corresponds to internal triggering with IntTriggerMode.INFINITE.
        /// </summary>
        NO_TRIGGER = 0x00,
        /// <summary>
        /// ImportPulsePattern treats INTERNAL_INF like INTERNAL_REPEAT, and both load as
        /// IntTriggerMode.REPEAT. PrepareGeneration never writes INTERNAL_INF.
        /// </summary>
        INTERNAL_INF = 0x01,
        INTERNAL_REPEAT = 0x02,
        /// <summary>
        /// EXTERNAL_INF pairs with ExtTriggerMode.REPEAT and EXTERNAL_NO_REPEAT with
        /// ExtTriggerMode.INFINITE, both when the buffer is written and when it is read.
        /// </summary>
        EXTERNAL_INF = 0x03,
        EXTERNAL_NO_REPEAT = 0x04,
        EXTERNAL_INTERNAL_SETTINGS = 0x05
    }

    public class PulseGenerator {
        /// <summary>
        /// Receives the settings buffer and the generate command. It is assigned only in the
        /// constructors.
        /// </summary>
        private Pod pod_;

        private SpeedMode speedMode_;
        private TriggerMode triggerMode_;
        private IntTriggerMode intTriggerMode_;
        private ExtTriggerMode extTriggerMode_;
        private ExtTriggerType extTriggerType_;
        /// <summary>
        /// Internal repeat rate in Hz. Every path that assigns it keeps it within 1 to 1000000.
        /// </summary>
        private double intRepeatFreq_;
        /// <summary>
        /// Count written to the buffer for INTERNAL_REPEAT, and for INTERNAL_SETTINGS when the
        /// internal mode is REPEAT.
        /// </summary>
        private uint intRepeatStopAfter_;
        /// <summary>
        /// Count written to the buffer for the two plain external trigger codes.
        /// </summary>
        private uint extContStopAfter_;
        /// <summary>
        /// Length of a high-speed run in seconds. Multiplied by freqHighSpeed_, it gives the
        /// sequence count PrepareGeneration writes in high-speed mode.
        /// </summary>
        private double repeatForHighSpeedSeconds_;
        private bool frequencyHighSpeedEnabled_;
        private double freqHighSpeed_;
        /// <summary>
        /// Delay in microseconds. The buffer carries it multiplied by 1000 as a whole number.
        /// </summary>
        private double triggerDelayUs_;
        /// <summary>
        /// One flag per channel, allocated anew by RestoreDefaultSettings. SetRunOnce and
        /// GetRunOnce index it without a range check.
        /// </summary>
        private bool[] runOnceFlags_;
        /// <summary>
        /// Cooling setting in seconds. 0 means Module1.DEFAULT_COOLING_TIME_SECONDS is used
        /// instead.
        /// </summary>
        private uint coolingTime_;

        /// <summary>
        /// Result of the last PrepareGeneration in seconds. A negative value means none was
        /// computed, and the getters then fall back to the setting.
        /// </summary>
        private double optimalCoolingTime_;
        /// <summary>
        /// Upper clamp for SetRepeatForHighSpeedSeconds, fixed at construction.
        /// </summary>
        private double maxHighSpeedRepeatTimeSec_;

        private ILogger logger_;
		
        /// <summary>
        /// Direction of a frequency change for ValidateRepeatFreq. NONE applies no correction.
        /// </summary>
        public enum Going {
            NONE, UP, DOWN
        }

        // ------------------------------------------------

        public PulseGenerator(Pod pod, double maxHighSpeedRepeatInSec, ILogger logger)
        {
            // RestoreDefaultSettings below sets the other fields again. Only pod_, the repeat-time
            // limit and the logger are kept from here.
            pod_ = pod;
            triggerDelayUs_ = 0;
            coolingTime_ = 0;
            optimalCoolingTime_ = -1;
            maxHighSpeedRepeatTimeSec_ = maxHighSpeedRepeatInSec;
            logger_ = logger;

            RestoreDefaultSettings();
        }

        /// <summary>
        /// Same as the other constructor but with no logger, so AppendText writes nothing.
        /// </summary>
        public PulseGenerator(Pod pod, double maxHighSpeedRepeatInSec)
        {
            pod_ = pod;
            triggerDelayUs_ = 0;
            coolingTime_ = 0;
            optimalCoolingTime_ = -1;
            maxHighSpeedRepeatTimeSec_ = maxHighSpeedRepeatInSec;

            logger_ = null;
            
            RestoreDefaultSettings();
        }

        /// <summary>
        /// Resets every setting except the Pod, the logger and the high-speed repeat limit.
        /// ReadSettings calls it before parsing and again on any parse failure.
        /// </summary>
        public void RestoreDefaultSettings()
        {
            speedMode_ = SpeedMode.NORMAL;
            triggerMode_ = TriggerMode.INTERNAL;
            intTriggerMode_ = IntTriggerMode.INFINITE;
            extTriggerType_ = ExtTriggerType.NONE;
            extTriggerMode_ = ExtTriggerMode.REPEAT;

            intRepeatFreq_ = 1;
            intRepeatStopAfter_ = 1;
            extContStopAfter_ = 1;

            repeatForHighSpeedSeconds_ = 1;
            freqHighSpeed_ = 1;
            frequencyHighSpeedEnabled_ = false;
            triggerDelayUs_ = 0;
            coolingTime_ = 0;
            optimalCoolingTime_ = -1;

            // The array length follows Util.nChannels_, which also bounds the run-once indices
            // ReadSettings accepts.
            runOnceFlags_ = new bool[Util.nChannels_];

            for (int i = 0; i < runOnceFlags_.Length; i++)
                runOnceFlags_[i] = false;
        }

        // ------------------------------------------------

        public bool ReadSettings(XmlNode node)
        {
            // Starting from defaults means an absent element keeps its default value rather than
            // the previous setting.
            RestoreDefaultSettings();

            try
            {
                // A path starting with // searches the whole document that node belongs to, not
                // only the subtree under node, and only the first match is read.
                XmlElement elem = node.SelectSingleNode("//Speed") as XmlElement;

                if (elem != null)
                {
                    // GetAttribute returns an empty string, not null, for a missing attribute, so
                    // the null tests below always pass. An empty numeric attribute makes Convert
                    // throw, and the catch then restores defaults and returns false.
                    string modeStr = elem.GetAttribute("Mode");
                    string freqStr = elem.GetAttribute("Frequency");
                    string freqEnabStr = elem.GetAttribute("FrequencyEnabled");
                    string repeatForStr = elem.GetAttribute("RepeatFor");
                    string runOnceStr = elem.GetAttribute("RunOnce");

                    if (modeStr != null)
                    {
                        // Any value other than exactly High selects NORMAL. HIGH also forces both
                        // trigger modes to INFINITE, but the Trigger elements read afterwards
                        // overwrite them.
                        if (modeStr.Equals("High"))
                            SetSpeedModeAndUpdateTriggerModes(SpeedMode.HIGH);
                        else
                            SetSpeedModeAndUpdateTriggerModes(SpeedMode.NORMAL);
                    }

                    if (freqStr != null)
                    {
                        // Convert uses the current culture, as WriteSettings does, so a file reads
                        // back only under a culture with the same decimal separator. The value is
                        // clamped, e.g. 0.2 becomes 1 and 2000000 becomes 1000000.
                        double newValue = Convert.ToDouble(freqStr);
                        double returnValue = newValue;

                        if (newValue < 1.0)
                            returnValue = 1.0;
                        else if (newValue > 1000000.0)
                            returnValue = 1000000.0;

                        freqHighSpeed_ = returnValue;
                    }

                    // Unlike the other attributes, an empty value here is accepted and means
                    // false. Other values must be strings Convert.ToBoolean accepts, such as True
                    // or False.
                    if (freqEnabStr != null && freqEnabStr != "")
                    {
                        frequencyHighSpeedEnabled_ = Convert.ToBoolean(freqEnabStr);
                    }
                    else
                    {
                        frequencyHighSpeedEnabled_ = false;
                    }

                    if (repeatForStr != null)
                    {
                        // Stored as read, without the clamp SetRepeatForHighSpeedSeconds applies.
                        repeatForHighSpeedSeconds_ = Convert.ToDouble(repeatForStr);
                    }

                    // Comma-separated channel indices, e.g. "2,5" sets flags 2 and 5. An empty
                    // string splits into one empty entry, which is skipped. A list with more than
                    // eight entries is ignored entirely, and only indices 0 to 7 set a flag.
                    if (runOnceStr != null)
                    {
                        string[] runOnceArray = runOnceStr.Split(",".ToCharArray());

                        if (runOnceArray != null)
                        {
                            if (runOnceArray.Length <= Util.nChannels_)
                            {
                                for (int i = 0; i < runOnceArray.Length; i++)
                                {
                                    uint chanIdx;

                                    if (runOnceArray[i] != null && !runOnceArray[i].Trim().Equals(""))
                                    {
                                        // A negative or non-numeric entry throws, which sends the
                                        // whole read to the catch.
                                        chanIdx = Convert.ToUInt32(runOnceArray[i]);

                                        if (chanIdx < Util.nChannels_)
                                            runOnceFlags_[chanIdx] = true;
                                    }
                                }
                            }
                        }
                    }
                }


                elem = node.SelectSingleNode("//Trigger//Internal") as XmlElement;

                if (elem != null)
                {
                    string modeStr = elem.GetAttribute("Mode");
                    string freqStr = elem.GetAttribute("Frequency");
                    string stopStr = elem.GetAttribute("StopAfter");

                    // Any mode other than Infinite, including an empty one, selects REPEAT.
                    if (modeStr.Equals("Infinite"))
                        intTriggerMode_ = IntTriggerMode.INFINITE;
                    else
                        intTriggerMode_ = IntTriggerMode.REPEAT;

                    if (freqStr != null)
                    {
                        // Parsed as written by WriteSettings, fraction included. The result is
                        // then clamped to 1..1000000 Hz.
                        double newFreqValue = Convert.ToDouble(freqStr);
                        double returnedFrequency = newFreqValue;

                        if (newFreqValue > 1000000)
                            returnedFrequency = 1000000.0;
                        else if (newFreqValue < 1)
                            returnedFrequency = 1.0;

                        intRepeatFreq_ = returnedFrequency;
                    }

                    if (stopStr != null)
                    {
                        // Not range-checked, so 0 is stored as given.
                        intRepeatStopAfter_ = Convert.ToUInt32(stopStr);
                    }
                }

                elem = node.SelectSingleNode("//Trigger//External") as XmlElement;

                if (elem != null)
                {
                    string triggerTypeStr = elem.GetAttribute("TriggerType");
                    string modeStr = elem.GetAttribute("Mode");
                    string stopStr = elem.GetAttribute("StopAfter");
                    string delayStr = elem.GetAttribute("TriggerDelay");

                    // SetExtTriggerType also sets the trigger mode: an edge selects EXTERNAL and
                    // None selects INTERNAL. An unrecognized type leaves both at their defaults.
                    if (triggerTypeStr.Equals("RisingEdge"))
                        SetExtTriggerType(ExtTriggerType.RISING_EDGE);
                    else if (triggerTypeStr.Equals("FallingEdge"))
                        SetExtTriggerType(ExtTriggerType.FALLING_EDGE);
                    else if (triggerTypeStr.Equals("None"))
                        SetExtTriggerType(ExtTriggerType.NONE);

                    // Unlike the internal mode, an unrecognized value leaves the default REPEAT.
                    if (modeStr.Equals("Infinite"))
                        extTriggerMode_ = ExtTriggerMode.INFINITE;
                    else if (modeStr.Equals("Repeat"))
                        extTriggerMode_ = ExtTriggerMode.REPEAT;
                    else if (modeStr.Equals("InternalSettings"))
                        extTriggerMode_ = ExtTriggerMode.INTERNAL_SETTINGS;

                    if (stopStr != null)
                    {
                        extContStopAfter_ = Convert.ToUInt32(stopStr);
                    }

                    // Stored in microseconds without a range check.
                    if (delayStr != null)
                        triggerDelayUs_ = Convert.ToDouble(delayStr);
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception discards everything read so far, so a partly read file leaves no
                // settings behind.
                RestoreDefaultSettings();
                return false;
            }
        }

        // ------------------------------------------------

        public void WriteSettings(XmlNode parentNode)
        {
            // Each array is indexed by the enum value cast to int: ExtTriggerType.FALLING_EDGE is
            // 2 and writes FallingEdge. ReadSettings matches these same strings.
            string[] triggerTypeTextValues = new string[] { "None", "RisingEdge", "FallingEdge" };
            string[] extModeTextValues = new string[] { "Infinite", "Repeat", "InternalSettings" };
            string[] intModeTextValues = new string[] { "Infinite", "Repeat" };
            string[] speedModeTextValues = new string[] { "Normal", "High" };

            // Elements are created through parentNode.OwnerDocument, which is null when parentNode
            // is itself an XmlDocument, so parentNode must be a node inside a document.
            XmlElement speedElem = parentNode.OwnerDocument.CreateElement("Speed");

            speedElem.SetAttribute("Mode", speedModeTextValues[(int)speedMode_]);
            // Written with the current culture, which ReadSettings must share to parse it back.
            speedElem.SetAttribute("Frequency", freqHighSpeed_.ToString());
            speedElem.SetAttribute("FrequencyEnabled", frequencyHighSpeedEnabled_.ToString());
            speedElem.SetAttribute("RepeatFor", Convert.ToString(repeatForHighSpeedSeconds_));

            // Builds the indices of set flags as a comma list: flags 2 and 5 give 2,5. No set flag
            // gives an empty attribute, which ReadSettings reads back as no flags.
            string csvRunOnceStr = "";
            for (int i = 0; i < runOnceFlags_.Length; i++)
            {
                if (runOnceFlags_[i])
                    csvRunOnceStr += Convert.ToString(i) + ",";
            }

            if (csvRunOnceStr.EndsWith(","))
                csvRunOnceStr = csvRunOnceStr.Substring(0, csvRunOnceStr.Length - 1); // remove tail

            speedElem.SetAttribute("RunOnce", csvRunOnceStr);
            parentNode.AppendChild(speedElem);

            // Internal and External sit under one Trigger element, matching the
            // //Trigger//Internal and //Trigger//External paths ReadSettings selects.
            XmlElement triggerElem = parentNode.OwnerDocument.CreateElement("Trigger");
            XmlElement internalElem = parentNode.OwnerDocument.CreateElement("Internal");
            XmlElement externalElem = parentNode.OwnerDocument.CreateElement("External");
            
            internalElem.SetAttribute("Mode", intModeTextValues[(int)intTriggerMode_]);
            internalElem.SetAttribute("Frequency", Convert.ToString(intRepeatFreq_));
            internalElem.SetAttribute("StopAfter", Convert.ToString(intRepeatStopAfter_));
            externalElem.SetAttribute("TriggerType", triggerTypeTextValues[(int)extTriggerType_]);
            externalElem.SetAttribute("Mode", extModeTextValues[(int)extTriggerMode_]);
            externalElem.SetAttribute("StopAfter", Convert.ToString(extContStopAfter_));
            externalElem.SetAttribute("TriggerDelay", triggerDelayUs_.ToString());
            
            triggerElem.AppendChild(internalElem);
            triggerElem.AppendChild(externalElem);

            parentNode.AppendChild(triggerElem);
        }

        // ------------------------------------------------
        // Configure pulse generator programmatically

        public void SetSpeedMode(SpeedMode mode)
        {
            // Changes only the speed and leaves both trigger modes as they are.
            speedMode_ = mode;
        }

        public void SetSpeedModeAndUpdateTriggerModes(SpeedMode mode)
        {
            // Entering HIGH forces both trigger modes to INFINITE. Switching to NORMAL does not
            // restore the earlier modes.
            if (mode == SpeedMode.HIGH)
            {
                intTriggerMode_ = IntTriggerMode.INFINITE;
                extTriggerMode_ = ExtTriggerMode.INFINITE;
            }

            speedMode_ = mode;
        }

        public SpeedMode GetSpeedMode()
        {
            return speedMode_;
        }

        public void SetTriggerMode(TriggerMode mode)
        {
            triggerMode_ = mode;
        }

        public TriggerMode GetTriggerMode()
        {
            return triggerMode_;
        }

        public void SetIntTriggerMode(IntTriggerMode mode)
        {
            intTriggerMode_ = mode;
        }

        public IntTriggerMode GetIntTriggerMode()
        {
            return intTriggerMode_;
        }

        public void SetExtTriggerMode(ExtTriggerMode mode)
        {
            extTriggerMode_ = mode;
        }

        public ExtTriggerMode GetExtTriggerMode()
        {
            return extTriggerMode_;
        }

        public void SetExtTriggerType(ExtTriggerType type) {
            // The trigger source follows the type: NONE selects INTERNAL and either edge selects
            // EXTERNAL. SetTriggerMode can still change the source on its own afterwards.
            if (type == ExtTriggerType.NONE)
                triggerMode_ = TriggerMode.INTERNAL;
            else
                triggerMode_ = TriggerMode.EXTERNAL;

            extTriggerType_ = type;
        }

        public ExtTriggerType GetExtTriggerType() {
            return extTriggerType_;
        }

        public double GetInternalRepeatFrequency()
        {
            return intRepeatFreq_;
        }

        /// <summary>
        /// Clamps to 1..1000000 Hz, e.g. 0.5 becomes 1.
        /// </summary>
        public void SetInternalRepeatFreq(double value)
        {
            double settingValue = value;

            if (value > 1000000.0)
                settingValue = 1000000.0;
            else if (value < 1.0)
                settingValue = 1.0;

            intRepeatFreq_ = settingValue;
        }

        /// <summary>
        /// Same clamp as the double overload, applied after converting the decimal to double.
        /// </summary>
        public void SetInternalRepeatFreq(decimal value)
        {
            double settingValue = decimal.ToDouble(value);

            if (settingValue > 1000000.0)
                settingValue = 1000000.0;
            else if (settingValue < 1.0)
                settingValue = 1.0;

            intRepeatFreq_ = settingValue;
        }

        /// <summary>
        /// Snaps a requested rate to one whose period is a whole number of ticks of the 100 MHz
        /// clock (10 ns each). A step UP or DOWN then moves the period by at least one tick.
        /// </summary>
        public int ValidateRepeatFreq(int newValue, int oldValue, Going going)
        {
            // The new period is truncated and the old one rounded. Going DOWN from 1000000 to
            // 999999 gives 100 new ticks and 100 old ticks, so new ticks become 101 and the result
            // is 100000000 / 101 = 990099.
            int newPeriodTicks = (int)((1.0 / newValue) * 100000000.0);
            int oldPeriodTicks = (int)Math.Round((1.0 / oldValue) * 100000000.0, 0);

            if (going == Going.UP)
            {
                // Going UP the period must shrink, so a period not shorter than the old one is set
                // one tick below it.
                if (oldPeriodTicks <= newPeriodTicks)
                    newPeriodTicks = oldPeriodTicks - 1;
            }
            else if (going == Going.DOWN)
            {
                if (oldPeriodTicks >= newPeriodTicks)
                    newPeriodTicks = oldPeriodTicks + 1;
            }
            // Integer division truncates the rate. Both inputs must be non-zero, and zero ticks,
            // e.g. from a rate above 100000000, throw DivideByZeroException.
            return 100000000 / newPeriodTicks; // 100 MHz
        }

        public void SetInternalRepeatStopAfter(uint stopAfter)
        {
            intRepeatStopAfter_ = stopAfter;
        }

        public uint GetInternalRepeatStopAfter()
        {
            return intRepeatStopAfter_;
        }

        public void SetExtContStopAfter(uint stopAfter)
        {
            extContStopAfter_ = stopAfter;
        }

        public uint GetExtContStopAfter()
        {
            return extContStopAfter_;
        }

        public void SetRunOnce(int channelIndex, bool runOnce)
        {
            // The index is not checked, so one outside the array throws IndexOutOfRangeException.
            runOnceFlags_[channelIndex] = runOnce;
        }

        public bool GetRunOnce(int channelIndex)
        {
            return runOnceFlags_[channelIndex];
        }

        /// <summary>
        /// Clamps to 1..1000000 Hz and returns the value actually stored, e.g. 0 returns 1.
        /// </summary>
        public double SetFrequencyHighSpeed(double freq)
        {
            if (freq < 1.0)
                freq = 1.0;
            else if (freq > 1000000.0)
                freq = 1000000.0;

            freqHighSpeed_ = freq;
            return freq;
        }

        public double GetFrequencyHighSpeed()
        {
            return freqHighSpeed_;
        }

        public void SetFrequencyHighSpeedEnabled(bool enabled)
        {
            frequencyHighSpeedEnabled_ = enabled;
        }

        public bool GetFrequencyHighSpeedEnabled()
        {
            return frequencyHighSpeedEnabled_;
        }

        /// <summary>
        /// Clamps to between 0.00001 s and the limit given at construction. The lower bound is
        /// tested first, so a limit below 0.00001 never applies.
        /// </summary>
        public void SetRepeatForHighSpeedSeconds(decimal repeatForInSeconds)
        {
            double newValue = decimal.ToDouble(repeatForInSeconds);

            if (newValue < 0.00001)
            {
                newValue = 0.00001;
            }
            else if (newValue > maxHighSpeedRepeatTimeSec_)
            {
                newValue = maxHighSpeedRepeatTimeSec_;
            }

            repeatForHighSpeedSeconds_ = newValue;
        }

        public decimal GetRepeatForHighSpeedSeconds()
        {
            return (decimal)repeatForHighSpeedSeconds_;
        }

        public void SetTriggerDelayUs(double value)
        {
            triggerDelayUs_ = value;
        }

        public void SetTriggerDelayUs(decimal delayInMicroSeconds)
        {
            // Neither overload checks the range. The value is stored in microseconds.
            triggerDelayUs_ = (double)delayInMicroSeconds;
        }

        public decimal GetTriggerDelayUs(){
            return new decimal(triggerDelayUs_);
        }

        // ------------------------------------------------

        public PulsePattern ImportPulsePattern(byte[] buffer)
        {
            // Loads settings and an eight-channel pattern from a device buffer. Layout: byte 0 is
            // the trigger mode, bytes 1-4 the voltages of channels 0-3, byte 5 the external edge,
            // 6-9 the frequency, 10-13 the repeat count and 14-17 the trigger delay. Channel data
            // starts at byte 18, and the flags sit at SETTINGS_BUFFER_SIZE - 1. Multi-byte values
            // are little-endian. A null buffer returns the default pattern and leaves the settings
            // unchanged.
            PulsePattern pulses = PulsePattern.CreateDefault(Util.nChannels_);

            if (buffer == null)
                return pulses;

            // Flags are read first because the speed mode set from them can change both trigger
            // modes, which the trigger-code branches below then overwrite.
            byte flags = buffer[Module1.SETTINGS_BUFFER_SIZE - 1];

            // FLAG_HIGH_SPEED == 1
            if ((flags & 1) != 0)
                SetSpeedModeAndUpdateTriggerModes(SpeedMode.HIGH);
            else
                SetSpeedModeAndUpdateTriggerModes(SpeedMode.NORMAL);
                
            // FLAG_HIGH_SPEED_FREQ_ENABLED == 2
            if ((flags & 2) != 0)
                frequencyHighSpeedEnabled_ = true;
            else
                frequencyHighSpeedEnabled_ = false;

            // A code outside the enum matches no branch below, so the trigger fields keep their
            // earlier values. The voltages that follow go through static PulsePattern calls, not
            // into the returned pattern.
            USBTrigger_Mode trigMode = (USBTrigger_Mode)buffer[0];

            // voltages
            PulsePattern.SetVoltage(0, buffer[1]);
            PulsePattern.SetVoltage(1, buffer[2]);
            PulsePattern.SetVoltage(2, buffer[3]);
            PulsePattern.SetVoltage(3, buffer[4]);

            byte extTrigSetting = buffer[5];
            // Little-endian assembly: bytes 6 to 9 holding 232, 3, 0, 0 give 3 * 256 + 232 = 1000.
            // PrepareGeneration writes the field with BitConverter, whose byte order follows the
            // machine.
            UInt32 frequencyValue = (UInt32)((((((
                buffer[9] << 8) +
                buffer[8]) << 8) +
                buffer[7]) << 8) +
                buffer[6]);
            UInt32 repeatCount = (UInt32)((((((
                buffer[13] << 8) +
                buffer[12]) << 8) +
                buffer[11]) << 8) +
                buffer[10]);

            // Only 0 means falling edge and any other byte reads as rising. The internal branches
            // below then reset the type to NONE.
            if (extTrigSetting == 0)
                extTriggerType_ = ExtTriggerType.FALLING_EDGE;
            else
                extTriggerType_ = ExtTriggerType.RISING_EDGE;

            // The one frequency field fills both the internal rate and the high-speed rate, each
            // clamped to 1..1000000 Hz, because PrepareGeneration writes whichever rate the active
            // speed mode uses.
            if(trigMode == USBTrigger_Mode.INTERNAL_INF || trigMode == USBTrigger_Mode.INTERNAL_REPEAT) {
                triggerMode_ = TriggerMode.INTERNAL;
                intTriggerMode_ = IntTriggerMode.REPEAT;
                SetExtTriggerType(ExtTriggerType.NONE);
                double unsignedFreqValue = frequencyValue;

                double freqReturnValue = unsignedFreqValue;

                if (unsignedFreqValue > 1000000.0)
                    freqReturnValue = 1000000.0;
                else if (unsignedFreqValue < 1.0)
                    freqReturnValue = 1.0;

                intRepeatFreq_ = freqReturnValue;

                // "Frequency" is used for HS repeat rate, so we adjust here.
                double hsFreqReturnValue = unsignedFreqValue;

                if (hsFreqReturnValue < 1.0)
                    hsFreqReturnValue = 1.0;
                else if (hsFreqReturnValue > 1000000.0)
                    hsFreqReturnValue = 1000000.0;

                freqHighSpeed_ = hsFreqReturnValue;

                // The buffer count belongs to the internal mode here, so the external count resets
                // to 1.
                intRepeatStopAfter_ = repeatCount;
                extContStopAfter_ = 1;
            }
            else if (trigMode == USBTrigger_Mode.NO_TRIGGER) {
                triggerMode_ = TriggerMode.INTERNAL;
                intTriggerMode_ = IntTriggerMode.INFINITE;
                SetExtTriggerType(ExtTriggerType.NONE);
                double unsignedFreqValue = frequencyValue;
                double freqReturnValue = unsignedFreqValue;

                if (unsignedFreqValue > 1000000.0)
                    freqReturnValue = 1000000.0;
                else if (unsignedFreqValue < 1.0)
                    freqReturnValue = 1.0;

                intRepeatFreq_ = freqReturnValue;

                // "Frequency" is used for HS repeat rate, so we adjust here.
                double hsFreqReturnValue = unsignedFreqValue;

                if (hsFreqReturnValue < 1.0)
                    hsFreqReturnValue = 1.0;
                else if (hsFreqReturnValue > 1000000.0)
                    hsFreqReturnValue = 1000000.0;

                freqHighSpeed_ = hsFreqReturnValue;

                intRepeatStopAfter_ = 1;
                extContStopAfter_ = 1;
            }
            else if (trigMode == USBTrigger_Mode.EXTERNAL_INF){
                // Both rates reset to 1 instead of taking the frequency field, and the buffer
                // count becomes the external stop-after count.
                triggerMode_ = TriggerMode.EXTERNAL;
                extTriggerMode_ = ExtTriggerMode.REPEAT;
                intRepeatFreq_ = 1;
                freqHighSpeed_ = 1;
                intRepeatStopAfter_ = 1;
                extContStopAfter_ = repeatCount;
            }else if (trigMode == USBTrigger_Mode.EXTERNAL_NO_REPEAT) {
                triggerMode_ = TriggerMode.EXTERNAL;
                extTriggerMode_ = ExtTriggerMode.INFINITE;
                intRepeatFreq_ = 1;

                double hsFreqReturnValue = frequencyValue;

                if (hsFreqReturnValue < 1.0)
                    hsFreqReturnValue = 1.0;
                else if (hsFreqReturnValue > 1000000.0)
                    hsFreqReturnValue = 1000000.0;

                freqHighSpeed_ = hsFreqReturnValue;
                intRepeatStopAfter_ = 1;
                extContStopAfter_ = 1;
            }else if (trigMode == USBTrigger_Mode.EXTERNAL_INTERNAL_SETTINGS) { // 0x05
                triggerMode_ = TriggerMode.EXTERNAL;
                extTriggerMode_ = ExtTriggerMode.INTERNAL_SETTINGS;

                // A count of 0 is how PrepareGeneration writes INFINITE, so it reads back as
                // INFINITE with stop-after 1.
                if (repeatCount == 0) {
                    intRepeatStopAfter_ = 1;
                    intTriggerMode_ = IntTriggerMode.INFINITE;
                }
                else {
                    intRepeatStopAfter_ = repeatCount;
                    intTriggerMode_ = IntTriggerMode.REPEAT;
                }

                // frequencyHighSpeedEnabled_ was already loaded from the flags. When it is set,
                // the frequency field is kept only as the high-speed rate.
                if (frequencyHighSpeedEnabled_)
                {
                    intRepeatFreq_ = 1;
                }
                else
                {
                    double unsignedFreqValue = frequencyValue;

                    double freqReturnValue = unsignedFreqValue;

                    if (unsignedFreqValue > 1000000.0)
                        freqReturnValue = 1000000.0;
                    else if (unsignedFreqValue < 1.0)
                        freqReturnValue = 1.0;

                    intRepeatFreq_ = freqReturnValue;
                }

                // "Frequency" is used for HS repeat rate, so we adjust here.
                double hsFreqReturnValue = frequencyValue;

                if (hsFreqReturnValue < 1.0)
                    hsFreqReturnValue = 1.0;
                else if (hsFreqReturnValue > 1000000.0)
                    hsFreqReturnValue = 1000000.0;

                freqHighSpeed_ = hsFreqReturnValue;
            }

            // Runs for every trigger code and recovers the repeat time as count divided by the
            // high-speed rate, the inverse of hsRepeats in PrepareGeneration: 500 sequences at
            // 1000 Hz give 0.5 s. A count of 0 gives 0, which the setter raises to 0.00001 s.
            decimal repeatValue = (decimal)((1.0 / freqHighSpeed_) * repeatCount);
            SetRepeatForHighSpeedSeconds(repeatValue);

            UInt32 triggerDelayValue = (UInt32)((((((
                buffer[17] << 8) +
                buffer[16]) << 8) +
                buffer[15]) << 8) +
                buffer[14]);

            // offs starts one below the data start because the loop pre-increments it, so the
            // first byte read is buffer[18].
            int offs = 17;
            // The buffer holds the delay in thousandths of a microsecond, so 2500 becomes 2.5.
            triggerDelayUs_ = triggerDelayValue / 1000.0;

            // pulses
            byte[] channPulseBuf = new byte[Module1.CHANNEL_DATA_SIZE];
        
            for (int i = 0; i < channPulseBuf.Length; i++)
            {
                channPulseBuf[i] = buffer[++offs];
            }

            // Only the channel bytes reach the pattern. Every other setting from the buffer is
            // stored in this generator.
            pulses.ImportBuffer(channPulseBuf);
            return pulses;
        }

        // ------------------------------------------------

        public void Generate()
        {
            // Sends the generate command with fixed arguments. No settings are checked or sent
            // here.
            pod_.Generate(false, true);
        }

        public void SetBufferLimit(uint limit)
        {
        }

        /// <summary>
        /// Checks the pattern on every enabled channel against the limits that are configured,
        /// sends it with the settings to the unit and returns the unit's answer (99 = armed). A
        /// pattern the unit must not run throws ChannelConstraintException or
        /// BufferConstraintException. Also sets the optimal cooling time for the run.
        /// </summary>
        public unsafe int PrepareGeneration(PulsePattern pattern)
        {
            // Zero-time pulse rules are checked for all enabled channels before any timing check,
            // so those errors are reported first.
            CheckChannelConstraints(pattern);

            // Only enabled channels count. A total of 0 means there is nothing to send, which
            // throws BUFFER_EMPTY.
            double patternTimeUs = 0;
            for (int chnIdx = 0; chnIdx < pattern.GetChannelCount(); chnIdx++)
            {
                if (PulsePattern.GetChannelEnabled(chnIdx))
                    patternTimeUs += pattern.GetChannelTimeInMicroSeconds(chnIdx);
            }
            if (patternTimeUs == 0)
                throw new BufferConstraintException(BufferConstraintException.ErrorCode.BUFFER_EMPTY);

            // Sequences in one high-speed run.
            uint hsRepeats = (uint)Math.Round(repeatForHighSpeedSeconds_ * freqHighSpeed_);
            // hsRepeats rounds seconds times rate, e.g. 0.5 s at 1000 Hz gives 500. The maximum
            // starts at -1, so if no channel computes a cooling time, optimalCoolingTime_ stays
            // marked as not computed.
            double optimalCoolingTime = -1;

            for (int chnIdx = 0; chnIdx < pattern.GetChannelCount(); chnIdx++)
            {
                if (!PulsePattern.GetChannelEnabled(chnIdx))
                    continue;

                uint chn = (uint)chnIdx;
                int errPulse = 0;
                double errTime = 0;
                bool wraps = false;
                // TmCheck also fills errPulse and errTime, but only wraps is used, to choose the
                // continuous variant of the active-time error.
                if (!pattern.TmCheck(chnIdx, &errPulse, &errTime, &wraps))
                    throw new ChannelConstraintException(wraps ? ChannelConstraintException.ErrorCode.ACTIVE_TIME_EXC_CONT
                                                               : ChannelConstraintException.ErrorCode.ACTIVE_TIME_EXC, chn);

                // In normal speed, the internal trigger rate must not exceed the channel's
                // duty-cycle frequency when a DC limit is set for that channel.
                if (speedMode_ == SpeedMode.NORMAL)
                {
                    double dcFreq = pattern.GetChannelDCFrequency(chnIdx, SpeedMode.NORMAL);
                    if (PulsePattern.GetMaxDcTime(chnIdx) > 0 && intRepeatFreq_ > dcFreq)
                        throw new ChannelConstraintException(ChannelConstraintException.ErrorCode.DC, chn, dcFreq);
                }
                else if (frequencyHighSpeedEnabled_)
                {
                    // These checks run only in high speed with the high-speed frequency enabled.
                    // Without it, only TmCheck and the cooling time apply to the channel. The
                    // total active time is checked across all hsRepeats sequences, and only when a
                    // total limit is set.
                    double totalTm = PulsePattern.GetTotalTmTime(chnIdx);
                    if (totalTm > 0 && !pattern.DoTotalTmCheck(chn, hsRepeats))
                        throw new ChannelConstraintException(ChannelConstraintException.ErrorCode.HS_ACTIVE_TIME_EXC, chn, totalTm);

                    double hsDcFreq = pattern.GetChannelDCFrequency(chnIdx, SpeedMode.HIGH);
                    if (PulsePattern.GetMaxHSDcTime(chnIdx) > 0 && freqHighSpeed_ > hsDcFreq)
                        throw new ChannelConstraintException(ChannelConstraintException.ErrorCode.HS_DC, chn, hsDcFreq);

                    double sequenceFreq = pattern.GetChannelFrequency(chnIdx);
                    if (freqHighSpeed_ > sequenceFreq)
                        throw new ChannelConstraintException(ChannelConstraintException.ErrorCode.HS_FREQ, chn, sequenceFreq);

                    // The channel time must end at least 0.05 µs before the period does. At 100000
                    // Hz the period is 10 µs, so a channel time above 9.95 µs throws.
                    double periodUs = 1000000.0 / freqHighSpeed_;
                    if (pattern.GetChannelTimeInMicroSeconds(chnIdx) > periodUs - 0.05)
                        throw new ChannelConstraintException(ChannelConstraintException.ErrorCode.HW_BUG_50NS, chn, periodUs);
                }

                bool computed = false;
                // Fallback values come back with computed false and are skipped, so only real
                // estimates enter the maximum.
                double coolingTime = ComputeOptimalCoolingTime(chn, pattern, &computed);
                if (computed && coolingTime > optimalCoolingTime)
                    optimalCoolingTime = coolingTime;
            }
            // Stored before the buffer is built, so it changes even if the write below fails. An
            // exception above leaves the previous value.
            optimalCoolingTime_ = optimalCoolingTime;

            // The buffer ImportPulsePattern reads.
            USBTrigger_Mode trigMode;
            uint repeats;
            // Maps the modes to the buffer trigger codes and picks the count that belongs to the
            // chosen code.
            if (triggerMode_ == TriggerMode.INTERNAL)
            {
                trigMode = (intTriggerMode_ == IntTriggerMode.INFINITE) ? USBTrigger_Mode.NO_TRIGGER : USBTrigger_Mode.INTERNAL_REPEAT;
                repeats = intRepeatStopAfter_;
            }
            else if (extTriggerMode_ == ExtTriggerMode.INTERNAL_SETTINGS)
            {
                trigMode = USBTrigger_Mode.EXTERNAL_INTERNAL_SETTINGS;
                repeats = (intTriggerMode_ == IntTriggerMode.INFINITE) ? 0 : intRepeatStopAfter_;
            }
            else
            {
                trigMode = (extTriggerMode_ == ExtTriggerMode.REPEAT) ? USBTrigger_Mode.EXTERNAL_INF : USBTrigger_Mode.EXTERNAL_NO_REPEAT;
                repeats = extContStopAfter_;
            }
            // In high speed the count field carries the sequence count, replacing the count the
            // trigger mode chose.
            if (speedMode_ == SpeedMode.HIGH)
                repeats = hsRepeats;

            byte[] buffer = new byte[Module1.SETTINGS_BUFFER_SIZE];
            buffer[0] = (byte)trigMode;
            for (int i = 0; i < 4; i++)
                buffer[1 + i] = (byte)PulsePattern.GetVoltage(i);
            // NONE is written as 1, the same as RISING_EDGE.
            buffer[5] = (byte)((extTriggerType_ == ExtTriggerType.FALLING_EDGE) ? 0 : 1);
            // There is one frequency field, filled from the rate of the active speed mode.
            // Math.Round rounds halves to even, so 2.5 becomes 2.
            double frequency = (speedMode_ == SpeedMode.HIGH) ? freqHighSpeed_ : intRepeatFreq_;
            BitConverter.GetBytes((uint)Math.Round(frequency)).CopyTo(buffer, 6);
            BitConverter.GetBytes(repeats).CopyTo(buffer, 10);
            // The delay goes in as thousandths of a microsecond: 2.5 µs is written as 2500.
            BitConverter.GetBytes((uint)Math.Round(triggerDelayUs_ * 1000.0)).CopyTo(buffer, 14);
            // The pattern bytes start at 18, where the copy loop of ImportPulsePattern begins. The
            // flags byte is written afterwards, so it always ends up in the last position.
            pattern.ConstructBuffer(0, 0).CopyTo(buffer, 18);
            // FLAG_HIGH_SPEED == 1, FLAG_HIGH_SPEED_FREQ_ENABLED == 2
            buffer[Module1.SETTINGS_BUFFER_SIZE - 1] = (byte)(((speedMode_ == SpeedMode.HIGH) ? 1 : 0) | (frequencyHighSpeedEnabled_ ? 2 : 0));

            return pod_.WriteSettingsMx(buffer);
        }

        public string GetStateInformationString() {
            String str;

            // The default case applies only to values cast outside the enum.
            switch (speedMode_)
            {
                case SpeedMode.NORMAL:
                    {
                        str = "Speed: Normal, ";
                        break;
                    }
                case SpeedMode.HIGH:
                    {
                        str = String.Format("Speed: High (repeat-for: {0}, freq: {1}, trigger-delay: {2}), ", (decimal)repeatForHighSpeedSeconds_, freqHighSpeed_, triggerDelayUs_);
                        break;
                    }
                default:
                    {
                        str = "Speed: UNKNOWN, ";
                        break;
                    }
            }
            
            switch (triggerMode_)
            {
                case TriggerMode.INTERNAL:
                {
                    str += "Trigger: Internal ";
                    switch (intTriggerMode_)
                    {
                        case IntTriggerMode.INFINITE:
                            {
                                str += "Infinite";
                                break;
                            }
                        case IntTriggerMode.REPEAT:
                            {
                                String freqStr = Convert.ToString(intRepeatFreq_);
                                String stopAfterStr = Convert.ToString(intRepeatStopAfter_);

                                str += "Repeat, Trigger Frequency: " + freqStr + " Hz, ";
                                str += "Stop After: " + stopAfterStr;

                                break;
                            }
                    }
                    break;
                }
                case TriggerMode.EXTERNAL:
                {
                    // An external trigger with type NONE prints plain External.
                    switch (extTriggerType_)
                    {
                        case ExtTriggerType.RISING_EDGE:
                            {
                                str += "Trigger: External Rising Edge ";
                                break;
                            }
                        case ExtTriggerType.FALLING_EDGE:
                            {
                                str += "Trigger: External Falling Edge ";
                                break;
                            }
                        default:
                            {
                                str += "Trigger: External ";
                                break;
                            }
                    }

                    switch (extTriggerMode_)
                    {
                        case ExtTriggerMode.INFINITE:
                            {
                                str += "Infinite";
                                break;
                            }
                        case ExtTriggerMode.REPEAT:
                            {
                                String stopAfterStr = Convert.ToString(extContStopAfter_);
                                str += "Repeat, Stop After: " + stopAfterStr;
                                break;
                            }
                        // This text follows the edge text, giving for example: Trigger: External
                        // Rising Edge Trigger: External Internal Settings,
                        case ExtTriggerMode.INTERNAL_SETTINGS:
                            {
                                str += "Trigger: External Internal Settings, ";
                                break;
                            }

                    }

                    break;
                }
            }
             
            return str;
        }

        /// <summary>
        /// Same value as GetTriggerDelayUs, returned as double.
        /// </summary>
        public double GetSettingTriggerOffsetUs()
        {
            return triggerDelayUs_;
        }

        public void SetSettingCoolingTimeInSeconds(uint value)
        {
            uint maxValue = Module1.MAX_COOLING_TIME_SECONDS;

            // 0 selects the default before the maximum is applied, so this call never stores 0.
            // Values above MAX_COOLING_TIME_SECONDS are cut to it.
            if (value == 0)
                value = Module1.DEFAULT_COOLING_TIME_SECONDS;

            value = (value > maxValue) ? maxValue : value;

            coolingTime_ = value;
        }

        public uint GetSettingCoolingTimeSeconds()
        {
            return coolingTime_;
        }

        public uint GetCurrentCoolingTimeInSeconds()
        {
            double returnValue;
            double opt = optimalCoolingTime_;

            // A negative optimum means PrepareGeneration computed none. Otherwise the optimum is
            // rounded up to whole seconds, e.g. 2.1 becomes 3.
            if (opt < 0.0)
            {
                // If never calculated, use cooling time setting.
                uint settingCoolingTime = coolingTime_;
                if (settingCoolingTime > 0)
                    returnValue = settingCoolingTime;
                else
                    returnValue = Module1.DEFAULT_COOLING_TIME_SECONDS;

                return (uint)returnValue;
            }
            else
            {
                return (uint)Math.Ceiling(opt);
            }
        }

        /// <summary>
        /// Makes the same choice as GetCurrentCoolingTimeInSeconds but returns the optimum
        /// unrounded.
        /// </summary>
        public double GetCurrentCoolingTimeInSecondsFloat()
        {
            double returnValue;
            double opt = optimalCoolingTime_;

            if (opt < 0.0)
            {
                // If never calculated, use cooling time setting.
                uint settingCoolingTime = coolingTime_;
                if (settingCoolingTime > 0)
                    returnValue = settingCoolingTime;
                else
                    returnValue = Module1.DEFAULT_COOLING_TIME_SECONDS;

                return returnValue;
            }
            else
            {
                return opt;
            }
        }

        /// <summary>
        /// Ignores any computed optimum and returns only the setting or the default.
        /// </summary>
        public double GetSafeCoolingTimeInSeconds()
        {
            uint settingCoolingTime = coolingTime_;

            if (settingCoolingTime > 0)
                return settingCoolingTime;
            else
                return Module1.DEFAULT_COOLING_TIME_SECONDS;
        }

        public bool CanOptimizeCoolingTime()
        {
            // Optimizing needs high speed together with internal triggering or an external trigger
            // in INTERNAL_SETTINGS mode.
            bool hsMode = speedMode_ == SpeedMode.HIGH;

            bool trigModeOk;

            if ((triggerMode_ == TriggerMode.INTERNAL) || (extTriggerMode_ == ExtTriggerMode.INTERNAL_SETTINGS))
                trigModeOk = true;
            else
                trigModeOk = false;

            if (hsMode && trigModeOk)
                return true;
            else
                return false;
        }

        public void CheckChannelConstraints(PulsePattern pattern)
        {
            // Can't set UpTime or DwellTime='ZeroTime' as first pulse(Cannot change the 'OneTime' to 'ZeroTime')
            int chanIdx;
            int chanCount = pattern.GetChannelCount();

            for (chanIdx = 0; chanIdx < chanCount; ++chanIdx) {
                if (!PulsePattern.GetChannelEnabled(chanIdx))
                    continue;

                if (pattern.IsFirstOneStatePulseZero(chanIdx)) {
                    throw new ChannelConstraintException(ChannelConstraintException.ErrorCode.FIRST_1_STATE_TIME_ZERO, (uint)chanIdx);
                }

                // Can't set ZeroTime to second pulse after first pulse.
                bool zeroTimeBetweenNonZeroPulses;
                zeroTimeBetweenNonZeroPulses = pattern.IsZeroTimePulsesBetweenNonZero(chanIdx);
                if (zeroTimeBetweenNonZeroPulses) {
                    throw new ChannelConstraintException(ChannelConstraintException.ErrorCode.MIDDLE_STATE_TIME_ZERO, (uint)chanIdx);
                }
            }

            // Cannot set a channel's any time to 20 ns because of HW bug.

            if (PulsePattern.GetChannelEnabled(1))
            {
                // Only channel 1 gets this check. 0.02 is in microseconds, the unit of the pattern
                // times.
                bool twentyNanoSecondsSelected;
                twentyNanoSecondsSelected = pattern.IsAnyPulseTimeGivenTime(1, 0.02);
                if (twentyNanoSecondsSelected) { // 20ns
                    throw new ChannelConstraintException(ChannelConstraintException.ErrorCode.HW_BUG_LASER_1_DOES_NOT_SUPPORT_20NS, 1, 0.02);
                }
            }
        }

        private void AppendText(String msg) {
            // Reading the field once makes the null test and the call use the same reference.
            var logger = logger_; // thread-safe copy
            if(logger != null)
                logger.Append(msg);
        }

        private void AppendText(String label, String msg) {
            var logger = logger_; // thread-safe copy
            if(logger != null)
                logger.Append(label, msg);
        }

        /// <summary>
        /// Estimates a laser channel's cooling time in seconds and sets *bWasComputedOk only when
        /// the estimate is used. Every other path returns the setting or the default with the flag
        /// left false.
        /// </summary>
        private unsafe double ComputeOptimalCoolingTime(uint chnIdx, PulsePattern pulses, bool* bWasComputedOk)
        {
            *bWasComputedOk = false;

            if (pulses == null || chnIdx >= pulses.GetChannelCount())
                return coolingTime_ > 0 ? coolingTime_ : Module1.DEFAULT_COOLING_TIME_SECONDS;

            if (!PulsePattern.GetChannelEnabled((int)chnIdx) ||
                PulsePattern.GetChannelType((int)chnIdx) != ChannelType.Laser) {
                // Unit: seconds
                return coolingTime_ > 0 ? coolingTime_ : Module1.DEFAULT_COOLING_TIME_SECONDS;
            }

            if (CanOptimizeCoolingTime())
            {
                double totalWorkTime = repeatForHighSpeedSeconds_;

                // The equilibrium DC time.
                double offTimeEqDc = PulsePattern.GetCoolingTimeEqDc((int)chnIdx);
                if (offTimeEqDc <= 0) {
                    // Unit: seconds
                    return coolingTime_ > 0 ? coolingTime_ : Module1.DEFAULT_COOLING_TIME_SECONDS;
                }

                double freq;

                if (frequencyHighSpeedEnabled_)
                {
                    freq = freqHighSpeed_;
                }
                else
                {
                    // Without the high-speed frequency, the rate comes from the channel's
                    // high-speed DC time: 200 µs gives 5000 Hz, and a DC time of 0 gives rate 0.
                    double dcTimeUs = pulses.GetChannelDCTimeInMicroSeconds((int)chnIdx, SpeedMode.HIGH);
                    freq = (dcTimeUs == 0.0) ? 0 : (1000000.0 / dcTimeUs);
                }

                double onTimeUs = pulses.GetChannelUpTimeInMicroSeconds((int)chnIdx);

                double onTimeSec = onTimeUs / 1000000.0;
                // Total on-time over a run divided by the channel's equilibrium value: at 1000 Hz
                // for 2 s with 50 µs on-time and GetCoolingTimeEqDc of 0.05, opt = 1000 * 2 *
                // 0.00005 / 0.05 = 2.
                double opt = freq * totalWorkTime * onTimeSec / offTimeEqDc;

                // The cap is applied before the checks below.
                if (opt > Module1.MAX_COOLING_TIME_SECONDS)
                    opt = Module1.MAX_COOLING_TIME_SECONDS;

                // A zero estimate counts as computed only when the on-time is zero. A zero rate
                // with nonzero on-time falls through to the setting.
                if (opt > 0 || onTimeSec == 0) // If on-time = 0, cool no time.
                {
                    *bWasComputedOk = true;
                    return opt;
                }
            }

            // Unit: seconds
            return coolingTime_ > 0 ? coolingTime_ : Module1.DEFAULT_COOLING_TIME_SECONDS;
        }
    }
}
