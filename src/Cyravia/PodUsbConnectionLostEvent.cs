namespace Cyravia
{

	/// <summary>
	/// Defines a model for callback witch informs the gui code about a USB packet write error.
	/// </summary>
	/// <remarks>
	/// "See IPodEvents.podUsbConnectionLostEvent()."
	/// </remarks>
	/// <param name="ex">Reason of the failure. All subsequent calls to the Pod object will fail with FTDIException witch also
	/// contains the reason of the failure.</param>
	public delegate void PodUsbConnectionLostEvent(FTDIException ex);
}
