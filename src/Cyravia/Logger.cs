namespace Cyravia
{
	/// <summary>
	/// Defines a model for some log writing method.
	/// </summary>
	public delegate void Logger(string msg);
}
