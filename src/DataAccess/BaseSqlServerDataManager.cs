using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Base class that implements some common functions shared by all
	/// SQL server data managers
	/// </summary>
	public class BaseSqlServerDataManager : IDataManager
	{
		// Local members
		protected IDataManagerFactory m_ManagerFactory = null;
		/// <summary>
		/// Set by subclasses. Find puts it straight into the SQL text, and GetNextId uses it as the
		/// TI_IdGenerator key, falling back to an empty name when it is null.
		/// </summary>
		protected string m_TableName = null;

		// Apply this throughout the file
		private static TraceSwitch sm_TraceLevel = new TraceSwitch("DataAccessLayer", "Tracing switch for the " +
			"Data Access Layer");

		public BaseSqlServerDataManager(IDataManagerFactory managerFactory)
		{
			// The tracer exists only when the switch is at Error level or above. A using statement
			// on null is allowed and disposes nothing.
			using (sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// just transfer these to class members
				m_ManagerFactory = managerFactory;
			}
		}

		public string TableName
		{
			get
			{
				return m_TableName;
			}
		}

		// Runs the command specified and returns a data set
		protected DataSet RunQueryCommand(SqlCommand command)
		{
			// Every failure is rethrown as DataAccessLayerException with DALErrorCode.Unexpected.
			// Subscribers are not notified here; that is left to callers such as Find.
			using (MethodTracer methodTracer = 
					   sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// local variables
				DataSet dataSet = null;

				// Get the connection
				SqlConnection connection = 
					(SqlConnection) this.m_ManagerFactory.DatabaseConnection;
				
				try
				{
					// The factory hands out an already opened connection, so the adapter fills
					// through it directly.
					command.Connection = connection;
										
					// Create and fill the adapter
					SqlDataAdapter sqlAdapter = new SqlDataAdapter(command);
					dataSet = new DataSet();
					sqlAdapter.Fill(dataSet);
				}
				catch(Exception e)
				{
					// Create exception and log it
					DataAccessLayerException theException = new DataAccessLayerException
						(DALErrorCode.Unexpected, e);
					if (methodTracer != null)
					{
						methodTracer.TraceError(theException);
					}
					throw theException;
				}
				finally
				{
					// A shared connection belongs to the factory and is reused by other managers,
					// so it is closed only when this call got its own connection.
					if(m_ManagerFactory.ReleaseConnection)
						connection.Close();
				}


				
				return dataSet;
			}
		}

		// Runs the command specified and returns nothing
		protected void RunNonQueryCommand(SqlCommand command)
		{
			using (MethodTracer methodTracer = 
					   sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// Get the connection
				SqlConnection connection = 
					(SqlConnection) this.m_ManagerFactory.DatabaseConnection;
				
				try
				{
					// ExecuteNonQuery runs on the open connection from the factory, and the
					// rows-affected count is discarded.
					command.Connection = connection;
					
					// Run the command
					command.ExecuteNonQuery();

				}
				catch(Exception e)
				{
					// Create exception and log it
					DataAccessLayerException theException = new DataAccessLayerException
						(DALErrorCode.Unexpected, e);
					if (methodTracer != null)
					{
						methodTracer.TraceError(theException);
					}
					throw theException;
				}
				finally
				{
					if(m_ManagerFactory.ReleaseConnection)
						connection.Close();
				}

			}
		}

		/// <summary>
		/// Returns the next Id for m_TableName from TI_IdGenerator and advances the counter,
		/// wrapping back to SeedValue after MaxIdValue. With SeedValue 1 and MaxIdValue 3, calls
		/// return 1, 2, 3. NextIdValue is then 4, so the next call resets it and returns 1 again.
		/// </summary>
		public int GetNextId()
		{
			using (MethodTracer methodTracer = 
					   sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// Local variables
				int Id = 0;
				SqlConnection connection = null;

				try
				{	
					string rotationStatement;
					string selectStatement;
					string incrementStatement;
					string tableName = m_TableName ?? "";

					// construct the three statements
					// Definition of columns in the TI_IdGenerator table:
					// SeedValue (defines when the ids are rotated)
					// NextIdValue (the next candidate value for the Id)
					// MaxIdValue (defines a wrapper from where you can't increment any more)
					rotationStatement = "UPDATE TI_IdGenerator SET NextIdValue = SeedValue WHERE" +
						" TableName = @TableName AND (NextIdValue > MaxIdValue OR" +
						" NextIdValue < SeedValue)";
					selectStatement = "SELECT NextIdValue FROM TI_IdGenerator WHERE TableName = @TableName";
					// The increment is skipped once NextIdValue is above MaxIdValue. The rotation
					// step at the start of the next call brings it back into range.
					incrementStatement = "UPDATE TI_IdGenerator SET NextIdValue = NextIdValue + 1 WHERE NextIdValue <=" +
						" MaxIdValue AND" + " TableName = @TableName";

					// Grab the connection
					connection = (SqlConnection)m_ManagerFactory.DatabaseConnection;

					bool exitWithTimeoutError = false;
					bool loop = true;
					int num_deadlocks = 0;
					while(loop)
					{
						// The three statements run in one serializable transaction so two callers
						// cannot read the same NextIdValue before either increments it. Deadlocks
						// this can cause are retried below.
						SqlTransaction txn = connection.BeginTransaction(System.Data.IsolationLevel.Serializable);
						try
						{
							// Create the first command
							SqlCommand rotationCommand = new SqlCommand(rotationStatement, connection, txn);
							rotationCommand.Parameters.AddWithValue("@TableName", tableName);
							
							// Run the first command - makes sure we get a valid Id even if
							// the limit was reached and we have to get back to the seed again.
							rotationCommand.ExecuteNonQuery();
							
							// Grab the new value
							SqlCommand selectCommand = new SqlCommand(selectStatement, connection, txn);
							selectCommand.Parameters.AddWithValue("@TableName", tableName);
							// If TI_IdGenerator has no row for the table, ExecuteScalar returns
							// null and this cast throws. That ends up as DALErrorCode.Unexpected.
							Id = (int) selectCommand.ExecuteScalar();
							
							// Increment the Id for next time
							SqlCommand incrementCommand = new SqlCommand(incrementStatement, connection, txn);
							incrementCommand.Parameters.AddWithValue("@TableName", tableName);
							incrementCommand.ExecuteNonQuery();

							txn.Commit();
							loop = false;
						}
						catch (Exception e)
						{
							txn.Rollback();
							// Only a deadlock (error 1205) is tried again; any other error is reported.
							if (!(e is SqlException) || ((SqlException)e).Number != 1205)
								throw;
							// Allows up to six retries, sleeping 100, 200 … 600 ms (2.1 s in
							// total). A seventh deadlock gives up with DALErrorCode.TooBusy.
							if (num_deadlocks > 5)
							{
								exitWithTimeoutError = true;
								break;
							}
							else
							{
								num_deadlocks++;
								System.Threading.Thread.Sleep(num_deadlocks * 100);
							}
						}
					}

					if (exitWithTimeoutError)
					{
						DataAccessLayerException theException = new DataAccessLayerException(DALErrorCode.TooBusy);
						throw theException;
					}
				}
				catch (DataAccessLayerException dalException)
				{
					// Already-wrapped exceptions, including TooBusy, pass through without being
					// wrapped again or traced.
					throw dalException;
				}
				catch (Exception e)
				{
					// Create exception and log it
					DataAccessLayerException theException = new DataAccessLayerException
						(DALErrorCode.Unexpected, e);
					if (methodTracer != null)
					{
						methodTracer.TraceError(theException);
					}
					throw theException;
				}
				finally
				{
					// connection stays null if fetching it failed. It is closed only when it was
					// obtained and is not shared.
					if (connection != null && this.m_ManagerFactory.ReleaseConnection)
						connection.Close();
				}

				return Id;
			}
		}
		
		public void Initialize()
		{
		}

		/// <summary>
		/// Reads the single row with the given Id from m_TableName. Errors from RunQueryCommand
		/// arrive already wrapped and are rethrown as they are; anything else is wrapped, traced
		/// and sent to the registered subscribers.
		/// </summary>
		public virtual DataSet Find(int id)
		{
			using (MethodTracer methodTracer = 
					   sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
			{
				// Local variables
				DataSet result = null;

				try
				{
					// Create the command
					string statement = "SELECT * FROM " + m_TableName + " WHERE Id = @Id";
					SqlCommand command = new SqlCommand(statement);

					// Create the parameters
					command.Parameters.Add("@Id", SqlDbType.Int).Value = id;
					
					// Run the command
					result = RunQueryCommand(command);
				}
				catch(DataAccessLayerException dalException)
				{
					throw dalException;
				}
				catch(Exception e)
				{
					// Create exception and log it
					DataAccessLayerException theException = new DataAccessLayerException
						(DALErrorCode.Unexpected, e);
					if (methodTracer != null)
					{
						methodTracer.TraceError(theException);
					}
					theException.FireOnError();
					throw theException;
				}

				return result;
			}
		}
		public virtual void Insert(IDataManagerParameters parameters)
		{}

		public virtual void Delete(int id)
		{}

		public virtual void Update(IDataManagerParameters parameters)
		{}
		
		public virtual DataSet GetAll()
		{
			return null;
		}

	}
}
