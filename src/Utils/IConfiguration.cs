namespace Quariza.Utils
{
	/// <summary>
	/// Gives the library its caller's configuration sections; the caller hands in the implementation.
	/// </summary>
	public interface IConfiguration
	{
		/// <summary>
		/// Returns the object built for the named section, such as "Data/GeneralSettings".
		/// </summary>
		object GetConfig(string sectionName);
	}
}
