using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Quariza.Utils.Diagnostics;
using Quariza.Utils;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Factory class that returns instances of IDataManager for the specified table
	/// </summary>
	public class DataManagerFactory : IDataManagerFactory
	{
		// Local members
		protected IDbConnection m_DBConnection;
		protected DatabaseType m_DatabaseType;
		protected string m_ConnectionString;
		protected string m_XMLFileName;
        protected string m_ServiceXMLFileName;
		/// <summary>
		/// When true, one connection is opened in the constructor and handed to every manager. It
		/// is not closed after each command, only in Dispose.
		/// </summary>
		protected bool m_ShareConnection;

		private static TraceSwitch sm_TraceLevel = new TraceSwitch("DataAccessLayer",	"Tracing switch for the " + 
																						"Data Access Layer");

		/// <summary>
		/// Construction - DataManagerFactory
		/// </summary>
		public DataManagerFactory(IConfiguration configuration)
		{
			// The "Data/GeneralSettings" section must be handled by DataConfigHandler, or the cast
			// fails. A shared connection is opened here, so a bad connection string fails at
			// construction rather than on first use.
			using (MethodTracer methodTracer = 
					   sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// Get the application configuration
				DataConfig dataConfig = 
					(DataConfig) configuration.GetConfig("Data/GeneralSettings");

				// Get configuration information
				this.m_DatabaseType = dataConfig.DatabaseType;
				this.m_ConnectionString = dataConfig.ConnectionString;
				this.m_ShareConnection = dataConfig.ShareConnection;
				this.m_XMLFileName = dataConfig.XMLFileName;
                this.m_ServiceXMLFileName = dataConfig.ServiceXMLFileName;

				// Grab the connection
				m_DBConnection = null;
				if(methodTracer != null)
				{
					// TraceConnectionString is used so the password is not traced.
					methodTracer.TraceVerbose(dataConfig.TraceConnectionString);
				}

				if(this.m_ShareConnection == true)
				{
					this.m_DBConnection = this.CreateConnection();
				}
			}
		}

		/// <summary>
		/// DatabaseConnection - returns a connection, that owns it depends on the setting of 
		/// shareConnection (if yes the factory owns it).  Please notice the the factory will close
		/// the connection upon destruction if it owns it.
		/// </summary>
		public IDbConnection DatabaseConnection
		{
			get
			{
				// Without sharing, every read opens a new connection that the caller must close.
				// The data managers do this when ReleaseConnection is true.
				if(m_ShareConnection == true)
				{
					return m_DBConnection;
				}

				// Create a new connection
				return CreateConnection();
			}
		}

		/// <summary>
		/// XMLFileName - in case the database type is XML, this property should 
		/// hold the XML file name.
		/// </summary>
		public string XMLFileName
		{
			get
			{
				return m_XMLFileName;
			}
		}

		/// <summary>
		/// ServiceXMLFileName - in case the database type is XML, this property should 
		/// hold the XML service file name.
		/// </summary>
		public string ServiceXMLFileName
		{
			get
			{
				return m_ServiceXMLFileName;
			}
		}

		/// <summary>
		/// ReleaseConnection - whether we release the connection that we hold.
		/// This property was created to make it easy to call releaseConnection
		/// in each of the implementation.
		/// </summary>
		public bool ReleaseConnection
		{
			get
			{
				// True exactly when each caller gets its own connection from DatabaseConnection.
				if(m_ShareConnection == true)
					return false;

				return true;
			}
		}

		private IDbConnection CreateConnection()
		{
			using (sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// Local variables
				IDbConnection result = null;
				// Create the connection
				switch(m_DatabaseType)
				{
					// The connection is returned already open. GetNextId relies on this when it
					// calls BeginTransaction.
					case DatabaseType.SQLServer:
					{
						// Create connection
						result = new SqlConnection(m_ConnectionString);
						
						// Open it
						result.Open();

						// return back
						break;
					}
					// Oracle, Access and Invalid get no connection, so this method returns null
					// for them.
					case DatabaseType.Oracle:
					{
						break;
					}
					case DatabaseType.Access:
					{
						break;
					}
				}

				return result;
			}
		}

		#region IDataManagerFactory implementation

		/// <summary>
		/// CreateDataManager - creates an instance of IDataManager given a type that is
		/// passed as a parameter
		/// </summary>
		public IDataManager CreateDataManager(DataManagerType managerType)
		{
			// Local members
			IDataManager dataManager = null;

			using (sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// Returns null for any manager and database combination not listed. Table managers
				// are created only for SQL Server. The policy, template and listener managers are
				// created whatever the database type.
				switch(managerType)
				{
					case DataManagerType.UserAccount:
					{
						switch(m_DatabaseType)
						{
							case DatabaseType.Oracle:
							{
								break;
							}
							case DatabaseType.Access:
							{
								break;
							}
							case DatabaseType.SQLServer:
							{
								dataManager = new SqlServerUserAccountDataManager(this);
								break;
							}
							default:
							{
								break;
							}
						}
						break;
					}

					case DataManagerType.UserAccountHistory:
					{
						switch(m_DatabaseType)
						{
							case DatabaseType.Oracle:
							{
								break;
							}
							case DatabaseType.Access:
							{
								break;
							}
							case DatabaseType.SQLServer:
							{
								dataManager = new SqlServerUserAccountHistoryDataManager(this);
								break;
							}
							default:
							{
								break;
							}
						}
						break;
					}

					case DataManagerType.Question:
					{
						switch(m_DatabaseType)
						{
							case DatabaseType.Oracle:
							{
								break;
							}
							case DatabaseType.Access:
							{
								break;
							}
							case DatabaseType.SQLServer:
							{
								dataManager = new SqlServerQuestionDataManager(this);
								break;
							}
							default:
							{
								break;
							}
						}
						break;
					}

					case DataManagerType.QuestionAnswer:
					{
						switch(m_DatabaseType)
						{
							case DatabaseType.Oracle:
							{
								break;
							}
							case DatabaseType.Access:
							{
								break;
							}
							case DatabaseType.SQLServer:
							{
								dataManager = new SqlServerQuestionAnswerDataManager(this);
								break;
							}
							default:
							{
								break;
							}
						}
						break;
					}

                    case DataManagerType.ChallengePolicy:
                    {
                        dataManager = new ChallengePolicyDataManager(this);
                        break;
                    }

                    case DataManagerType.PasswordResetUsagePolicy:
                    {
                        dataManager = new PasswordResetPolicyDataManager(this);
                        break;
                    }

                    case DataManagerType.LoggingPolicy:
                    {
                        dataManager = new LoggingPolicyDataManager(this);
                        break;
                    }

                    case DataManagerType.WorkOrderTemplate:
                    {
                        dataManager = new WorkOrderTemplateDataManager(this);
                        break;
                    }
                   
                    case DataManagerType.EMailListener:
                    {
                        dataManager = new EMailListenerDataManager(this);
                        break;
                    }
  
                 
					default:
					{
						break;
					}
				}
			}
			return dataManager;
		}

		/// <summary>
		/// Dispose - Dipose the factory
		/// </summary>
		public void Dispose()
		{
			// Only the shared connection belongs to the factory, and per-call connections are
			// closed by the managers.
			if(this.m_ShareConnection && m_DBConnection != null)
			{
				m_DBConnection.Close();
			}
		}

		#endregion
	}
}
