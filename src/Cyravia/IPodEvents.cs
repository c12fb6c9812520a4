namespace Cyravia
{
	/// <summary>
	/// Defines a USB connection lost event.
	/// </summary>
	public interface IPodEvents
	{
		/// <summary>
		/// Called when a connection to FTDI chip is lost.
		/// </summary>
		/// <param name="ex"><see cref="T:FTDIException"/> with some information about the error.</param>
		void podUsbConnectionLostEvent(FTDIException ex);
	}

}
