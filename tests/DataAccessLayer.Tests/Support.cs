using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

	static class TestFiles
	{
		/// <summary>
		/// A path that the build recorded in the test assembly: RepositoryRoot or SqlServerStandIn.
		/// </summary>
		public static string Metadata(string key)
		{
			return typeof(TestFiles).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(attribute => attribute.Key == key).Value;
		}

		/// <summary>
		/// A parameter set as the callers build one, from key and value pairs.
		/// </summary>
		public static DataManagerParameters Parameters(params object[] keysAndValues)
		{
			DataManagerParameters parameters = new DataManagerParameters();
			for (int i = 0; i < keysAndValues.Length; i += 2)
			{
				object value = keysAndValues[i + 1];
				DataManagerParameterType type = value is int ? DataManagerParameterType.Integer
					: value is bool ? DataManagerParameterType.Boolean
					: value is DateTime ? DataManagerParameterType.Date
					: value is double ? DataManagerParameterType.Double
					: DataManagerParameterType.String;
				parameters.Add((string)keysAndValues[i], new DataManagerParameter(type, value));
			}
			return parameters;
		}
	}
}
