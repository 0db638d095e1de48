using System;
using System.Collections.Generic;
using System.Xml;
using Quariza.Utils;
using Xunit;

// The exception subscribers and the trace listeners are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quariza.UAMS.DataAccess.Tests
{
	/// <summary>
	/// What a caller of the library hands to DataManagerFactory: its Data/GeneralSettings section.
	/// </summary>
	class TestConfiguration : IConfiguration
	{
		private readonly DataConfig m_DataConfig;

		public TestConfiguration(string generalSettings)
		{
			m_DataConfig = Settings(generalSettings);
		}

		public object GetConfig(string sectionName)
		{
			return sectionName == "Data/GeneralSettings" ? m_DataConfig : null;
		}

		public static DataConfig Settings(string generalSettings)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(generalSettings);
			return (DataConfig)new DataConfigHandler().Create(null, null, document.DocumentElement);
		}
	}

	/// <summary>
	/// Records the exceptions that the library fires.
	/// </summary>
	class RecordingSubscriber : IExceptionSubscriber
	{
		public readonly List<Exception> Errors = new List<Exception>();

		public void OnError(Exception exception)
		{
			Errors.Add(exception);
		}
	}
}
