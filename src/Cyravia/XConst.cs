namespace Cyravia
{
	/// <summary>
	/// Layout sizes of the channel panels built by createPulsePanel, in pixels at 100 % scale.
	/// </summary>
	public class XConst
	{
		// Time box and multiplier box side by side behind the 0/1 label, plus the scroll bar.
		public const int CHANNEL_PANEL_FULL_WIDTH = 166;
		public const int MULTIPLIER_BOX_WIDTH = 35;
		// Height of a channel panel above and below its pulse rows: header, labels and F line.
		public const int CHANNEL_PANEL_TOP_LOCATION = 110;
	}
}
