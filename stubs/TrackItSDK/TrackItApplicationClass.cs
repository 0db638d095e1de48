// Stand-in for the Track-It SDK, a COM library of the Track-It help-desk host program, which cannot
// be had here. It holds only the members DataConfig calls. Like a licence server it recognises no
// developer key: Identify always refuses, and so does GetValue, as nothing was identified.
using System;

namespace TrackItSDK
{
	/// <summary>
	/// The SDK's application object: the developer identification and the configuration it guards.
	/// </summary>
	public class TrackItApplicationClass
	{
		private readonly DeveloperIdentification m_DeveloperIdentification = new DeveloperIdentification();
		private readonly Configuration m_Configuration = new Configuration();

		public DeveloperIdentification DeveloperIdentification
		{
			get { return m_DeveloperIdentification; }
		}

		public Configuration Configuration
		{
			get { return m_Configuration; }
		}
	}

	/// <summary>
	/// Identifies the calling developer by name, product and licence key.
	/// </summary>
	public class DeveloperIdentification
	{
		public void Identify(string developerName, string productName, string developerKey)
		{
			throw new UnauthorizedAccessException("The developer key is not recognised.");
		}
	}

	/// <summary>
	/// The Track-It configuration values, readable only by an identified developer.
	/// </summary>
	public class Configuration
	{
		public string ConfigFile { get; set; }

		public object GetValue(string name)
		{
			throw new UnauthorizedAccessException("No developer is identified: " + name + " cannot be read.");
		}
	}
}
