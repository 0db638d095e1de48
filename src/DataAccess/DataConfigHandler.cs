using System.Configuration;
using System.Xml;
using Quariza.Utils;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Attaches to the configuration manager and creates the data configuration object 
	/// </summary>
	public class DataConfigHandler : IConfigurationSectionHandler
	{
		public DataConfigHandler()
		{

		}

		/// <summary>
		/// create - creates the data configuration object
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="configContext"></param>
		/// <param name="section"></param>
		/// <returns></returns>
		public object Create(object parent, object configContext, XmlNode section)
		{
            //Validate section
            DataConfig.Validate(section);

			// create the data configuration
			DataConfig dataConfig = new DataConfig(section);			
			// A new DataConfig is built on every call, and parent and configContext play no part.
			// Errors from the constructor surface as DataAccessLayerException.
			return dataConfig;
		}
	}
}
