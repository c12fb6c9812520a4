namespace Cyravia
{
	/// <summary>
	/// Defines a model for callback function used with Pod runner thread.
	/// </summary>
	/// <param name="status">Pod status code.</param>
	public delegate void PodClient(int status);
}
