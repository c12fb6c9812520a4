namespace Cyravia
{
	/// <summary>
	/// Channel and pulse constants shared by the pattern, the device buffer and the time editors.
	/// Times are in microseconds. Rows come in OFF/ON pairs, OFF first.
	/// </summary>
	public class Util
	{
		public const int nChannels_ = 8;
		public const uint maxCoolingPulses = 8;
		public const uint maxLaserPulses = 8;

		public const int stateOff_ = 0;
		public const int stateOn_ = 1;
		public const int firstOneStatePulseIndex_ = 1;

		/// <summary>
		/// Four bytes for every pulse slot of all eight channels (ConstructBuffer).
		/// </summary>
		public const uint bytesToSend_ = 4 * (nChannels_ / 2) * (maxCoolingPulses + maxLaserPulses);

		public const double coolingOnIncrement_ = 0.01;
		public const int coolingOnDecimals_ = 2;
		public const double coolingOnMinimum_ = 0;
		public const double coolingOnMaximum_ = 1000000;

		public const double coolingOffIncrement_ = 0.01;
		public const int coolingOffDecimals_ = 2;
		public const double coolingOffMinimum_ = 0;
		public const double coolingOffMaximum_ = 1000000;

		public const double laserOnIncrement_ = 0.01;
		public const int laserOnDecimals_ = 2;
		public const double laserOnMinimum_ = 0;
		public const double laserOnMaximum_ = 1000;

		public const double laserOffIncrement_ = 0.01;
		public const int laserOffDecimals_ = 2;
		public const double laserOffMinimum_ = 0;
		public const double laserOffMaximum_ = 1000000;
	}
}
