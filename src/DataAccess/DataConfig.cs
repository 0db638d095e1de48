using System;
using System.Xml;
using Quariza.Utils;
using Quariza.Utils.Diagnostics; 
using System.Diagnostics;

using TrackItSDK;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// The implementation of the configuration object for data access
	/// </summary>
	/// <example>
	/// The following example shows a UAMS.exe.config file that is used 
	/// with this class.
	/// 
	/// 	-- UAMS.exe.config --
	/// 
	///	<configuration>
	///		<configSections>
	///			<sectionGroup name="Data">
	///				<section name="GeneralSettings" type="Quariza.UAMS.DataAccess.DataConfigHandler, DataAccessLayer" />
	///			</sectionGroup>
	///			</configSections>
	///
	///		<Data>
	///			<GeneralSettings source="External" shareConnection="no" databaseType="SqlServer" connectionString="Data Source=dbserver.example;Database=UAMS1;User ID=dbuser;Password=YOUR_PASSWORD" />
	///		</Data>
	///		
	///		</configuration>
	///		
	/// 	----
	/// </example>
	public class DataConfig
	{
		// Local members
		private DatabaseType m_DatabaseType;
		/// <summary>
		/// Stays null when source is neither "External" nor "TrackIt", or when the section is not
		/// GeneralSettings.
		/// </summary>
		private string m_ConnectionString;
		/// <summary>
		/// Holds the connection details without the password so they can be traced. It is empty for
		/// the External source.
		/// </summary>
		private string m_TraceConnectionString;
		private bool m_ShareConnection;
		private string m_XMLFileName;
        private string m_ServiceXMLFileName;
        /// <summary>
        /// Initialised to empty rather than null, so the property returns "" unless the TrackIt
        /// source is used.
        /// </summary>
        private string m_TrackItConfigFileName = "";
		
		private static TraceSwitch sm_TraceLevel = new TraceSwitch("DataAccessLayer", "Tracing switch for the " +
																						"Data Access Layer");

		/// <summary>
		/// Construction - Creates the configuration object for data access
		/// </summary>
		/// <param name="section"></param>
		public DataConfig(XmlNode section)
		{
			// The source attribute chooses where connection details come from. "External" reads
			// them from the section itself, and "TrackIt" reads them from the SDK configuration
			// file named by configFilePath. A missing required attribute throws and is reported as
			// DALErrorCode.Unexpected after notifying subscribers.
			using (MethodTracer methodTracer = sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// A section with any other name leaves every setting at its default and throws
				// nothing.
				try
				{
					// Locals
					string shareConnection;

					// We need at least general settings
					if(String.Compare(section.Name, "GeneralSettings", true) == 0)
					{
                        //Get information source storing the data
                        string source = section.Attributes["source"].Value;

                        // External source 
                        if (string.Compare(source, "External", true) == 0)
                        {
                            // An unrecognised databaseType becomes DatabaseType.Invalid rather
                            // than an error.
                            string databaseType = section.Attributes["databaseType"].Value;
                            m_DatabaseType = GetDBTypeFromString(databaseType);
                            m_ConnectionString = section.Attributes["connectionString"].Value;
                            m_TraceConnectionString = "";
                        }

                        //TrackIt DB as WorkOrder source
                        else if (string.Compare(source, "TrackIt", true) == 0)
                        {
                            // Get configuration from TrackIt
                            m_TrackItConfigFileName = section.Attributes["configFilePath"].Value;

                            TrackItApplicationClass trackItApplication = new TrackItApplicationClass();
                            trackItApplication.DeveloperIdentification.Identify("Internal SDK User", "Password Reset", "YOUR_TRACKIT_DEVELOPER_KEY");
                            trackItApplication.Configuration.ConfigFile = m_TrackItConfigFileName;
                            // The type, server, database and credentials all come from the SDK
                            // configuration file. The password is used only to build the
                            // connection string.
                            string databaseType = (string)trackItApplication.Configuration.GetValue("DatabaseTypeString");
                            m_DatabaseType = GetDBTypeFromString(databaseType);                            
                            string serverName = (string)trackItApplication.Configuration.GetValue("TrackitServerName");
                            string databaseName = (string)trackItApplication.Configuration.GetValue("TrackitDatabaseName");
                            string dBUserName = (string)trackItApplication.Configuration.GetValue("TrackitDatabaseUserName");
                            string dBUserPassword = (string)trackItApplication.Configuration.GetValue("TrackitDatabaseUserPassword");
                            m_ConnectionString = AssembleConnectionString(m_DatabaseType, serverName, databaseName, dBUserName, dBUserPassword);

                            // The password is left out so this string can be written to the trace.
                            m_TraceConnectionString = " DBTYPE = " + databaseType + " SERVER = " + serverName + " DBNAME = " + databaseName + " USER = " + dBUserName;
                        }

                        // Get ShareConnection flag
                        shareConnection = section.Attributes["shareConnection"].Value;
                        // Only "yes" in any casing shares the connection. Any other value means
                        // each call opens its own. The attribute is required for both sources.
                        if (String.Compare(shareConnection, "yes", true) == 0)
                            m_ShareConnection = true;
                        else
                            m_ShareConnection = false;

						// Optional; it is left null when absent, and the factory passes that on as
						// XMLFileName.
						if (section.Attributes["xmlFileName"] != null)
						{
							m_XMLFileName = section.Attributes["xmlFileName"].Value;
						}

                        if (section.Attributes["serviceXMLFileName"] != null)
                        {
                            m_ServiceXMLFileName = section.Attributes["serviceXMLFileName"].Value;
                        }
					}
				}
				catch (Exception e)
				{
					DataAccessLayerException theException = new DataAccessLayerException
																(DALErrorCode.Unexpected, e);
					if (methodTracer != null)
					{
						methodTracer.TraceError(theException);
					}
					theException.FireOnError();
					throw theException;
				}
			}
		}
		
		/// <summary>
		/// Validate - validates if the configuration file section is valid
		/// </summary>
		/// <param name="section"></param>
		/// <returns></returns>
		public static bool Validate(XmlNode section)
		{
			// Accepts every section. Problems show up only when the constructor reads a missing
			// attribute.
			return true;
		}

		/// <summary>
		/// DatabaseType - returns the type of database for which the out application
		/// will create a data manager
		/// </summary>
		public DatabaseType DatabaseType
		{
			get
			{
				return m_DatabaseType;
			}
		}


		/// <summary>
		/// ConnectionString - returns the connections string to the database specified by DatabaseType
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return m_ConnectionString;
			}
		}

		/// <summary>
		/// TraceConnectionString - returns the trace connections string to the database specified by DatabaseType (secure information masked out)
		/// </summary>
		public string TraceConnectionString
		{
			get
			{
				return m_TraceConnectionString;
			}
		}
		
		/// <summary>
		/// ShareConnection - returns whether the connection is shared among all the
		/// managers.  This will depend on the type of database.
		/// </summary>
		public bool ShareConnection
		{
			get
			{
				return m_ShareConnection;
			}
		}

		/// <summary>
		/// XMLFileName - returns the name of the XML file should be available when the database type is XML.
		/// If it's not, the implementation should return null
		/// </summary>
		public string XMLFileName
		{
			get 
			{
				return m_XMLFileName;
			}
		}

        /// <summary>
        /// TrackItConfigFileName - returns the name of the file that contains information about the TrackIt DB
        /// </summary>
        public string TrackItConfigFileName
        {
            get
            {
                return m_TrackItConfigFileName;
            }
        }

        /// <summary>
        /// ServiceXMLFileName - returns the name of the XML service file should be available when the database type is XML.
        /// If it's not, the implementation should return null
        /// </summary>
        public string ServiceXMLFileName
        {
            get
            {
                return m_ServiceXMLFileName;
            }
        }

        /// <summary>
        /// GetDBTypeFromString converts the database type specification from a string to a DBType.
        /// </summary>
        /// <param name="dataBaseTypeString">a string that specifies the database type</param>
        /// <returns>the DB type corresponding to the input string</returns>
        private DatabaseType GetDBTypeFromString(string dataBaseTypeString) 
        {
            // Matching is case-insensitive. "SqlServer" and "Sql Server" both mean SQL Server, and
            // null or any other string yields DatabaseType.Invalid.
            DatabaseType dBType = DatabaseType.Invalid;
            if (String.Compare(dataBaseTypeString, "SqlServer", true) == 0 || string.Compare(dataBaseTypeString, "Sql Server", true) == 0)
            {
                dBType = DatabaseType.SQLServer;
            }
            else if (String.Compare(dataBaseTypeString, "Access", true) == 0)
            {
                dBType = DatabaseType.Access;
            }
            return dBType;
        }

        /// <summary>
        /// AssembleConnectionString appends individual database parameters in order to produce a valid connection string.
        /// </summary>
        /// <param name="databaseType">the type of the database that will be connected to</param>
        /// <param name="serverName">the name of the server as specified on the input</param>
        /// <param name="databaseName">the name of the database as specified on the input</param>
        /// <returns>a connection string most likely used with DataManagerFactory.CreateConnection</returns>
        private string AssembleConnectionString(DatabaseType databaseType, string serverName, string databaseName, string dBUserName, string dBUserPassword)
        {
            string connectionString = "";

            // Only SQL Server is assembled, and other types give an empty string. For example,
            // server "db1", database "UAMS", user "u" and password "p" give "Data Source=db1
            // ;Database=UAMS ;User ID=u ;Password=p".
            switch (databaseType)
            {
                case DatabaseType.SQLServer:
                    connectionString = "Data Source=" + serverName +
                                       " ;Database=" + databaseName +
                                       " ;User ID=" + dBUserName +
                                       " ;Password=" + dBUserPassword;

                    break;
            }

            return connectionString;
        }
    }
}
