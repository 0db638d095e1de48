/*
 * Stores and queries per-account history rows in the PR_UserAccountHistory SQL Server table, keyed
 * by account, action and action result. Each method builds a parameterized SQL statement and
 * passes it to the inherited RunQueryCommand or RunNonQueryCommand, then reads any result from the
 * returned DataSet. The count, latest-entry and insert methods turn unexpected exceptions into a
 * DataAccessLayerException with code Unexpected. They trace it when a tracer exists, fire its
 * error event and rethrow it. The delete method has no handler, so its exceptions pass through
 * unchanged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Data manager for the user account history table stored in SQL Server.
	/// </summary>
	public class SqlServerUserAccountHistoryDataManager: BaseSqlServerDataManager, IUserAccountHistoryDataManager
	{
		#region "Fields"

        // Trace switches:
        private static TraceSwitch sm_TraceLevel = new TraceSwitch("DataAccessLayer", "Tracing switch for the Data Access Layer");

		#endregion

		#region "Constructor(s)"

		public SqlServerUserAccountHistoryDataManager(IDataManagerFactory managerFactory):base(managerFactory)
		{
			// The tracer exists only when the DataAccessLayer switch is at Error level or above; a
			// using block over null is legal in C# and disposes nothing.
			using( sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
			{
				m_TableName = "PR_UserAccountHistory";
			}
		}

		#endregion

		/// <summary>
		/// Counts the account's entries for one action and result whose ActionDate is strictly
		/// later than lowerTimeBoundary, so an entry stamped exactly at the boundary is left out;
		/// for example, entries at 10:00 and 10:05 with a boundary of 10:00 give 1.
		/// </summary>
		public int GetHistoryEntryCount(int userAccountId, int actionId, int actionResultId, DateTime lowerTimeBoundary)
		{
			using ( MethodTracer tracer = sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
			{
				int count = 0;

				try
				{
					StringBuilder queryCommand = new StringBuilder("SELECT COUNT(Id) FROM [");
					queryCommand.Append("PR_UserAccountHistory");
					queryCommand.Append("] WHERE UserAccountId = @UserAccountId AND ActionId = @ActionId AND ActionResultId = @ActionResultId AND ActionDate > @LowerTimeBoundary ");

					SqlCommand sqlQuery = new SqlCommand(queryCommand.ToString());
					sqlQuery.Parameters.Add("@UserAccountId", SqlDbType.Int).Value = userAccountId;
					sqlQuery.Parameters.Add("@ActionId", SqlDbType.Int).Value = actionId;
					sqlQuery.Parameters.Add("@ActionResultId", SqlDbType.Int).Value = actionResultId;
					sqlQuery.Parameters.Add("@LowerTimeBoundary", SqlDbType.DateTime).Value = lowerTimeBoundary;

					DataSet resultset = this.RunQueryCommand(sqlQuery);
					// COUNT returns one row even when nothing matches, so an empty history reads
					// as 0 rather than failing; the SQL int unboxes directly to int.
					count = (int) resultset.Tables[0].Rows[0][0];
				}
				catch ( Exception exception )
				{
					DataAccessLayerException wrapper = new DataAccessLayerException(DALErrorCode.Unexpected,exception);

					if (tracer != null)
						tracer.TraceError(wrapper);

					wrapper.FireOnError();
					throw wrapper;
				}

				return count;
			}
		}

		/// <summary>
		/// Removes every history row for the account, action and result combination, whatever its
		/// date; with no try/catch here, a failure from RunNonQueryCommand reaches the caller
		/// unwrapped.
		/// </summary>
		public void DeleteAll(int userAccountId, int actionId, int actionResultId)
		{
			using ( sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
			{
				StringBuilder deleteCommand = new StringBuilder( "DELETE FROM [" );
				deleteCommand.Append( "PR_UserAccountHistory" );
                deleteCommand.Append("] WHERE UserAccountId = @UserAccountId AND ActionId = @ActionId AND ActionResultId = @ActionResultId");

				SqlCommand sqlDelete = new SqlCommand( deleteCommand.ToString() );
				sqlDelete.Parameters.Add("@UserAccountId", SqlDbType.Int).Value = userAccountId;
				sqlDelete.Parameters.Add("@ActionId", SqlDbType.Int).Value = actionId;
				sqlDelete.Parameters.Add("@ActionResultId", SqlDbType.Int).Value = actionResultId;
            
                this.RunNonQueryCommand( sqlDelete );
			}
		}

		/// <summary>
		/// Returns the rows of the combination whose ActionDate equals the latest ActionDate of
		/// that same combination; two entries sharing the maximum date both come back, and with no
		/// entries MAX yields NULL, the equality never holds and the table is empty.
		/// </summary>
		public DataSet GetLatestHistoryEntry(int userAccountId, int actionId, int actionResultId)
		{
			using ( MethodTracer tracer = sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
			{
				DataSet dataset = null;

				try
				{
					StringBuilder queryCommand = new StringBuilder("SELECT * FROM [");
					queryCommand.Append("PR_UserAccountHistory");
                    queryCommand.Append("] WHERE UserAccountId = @UserAccountId AND ActionId = @ActionId AND ActionResultId = @ActionResultId AND ActionDate = ( SELECT MAX(ActionDate) FROM [");
					queryCommand.Append("PR_UserAccountHistory");
                    queryCommand.Append("] WHERE UserAccountId = @MaxUserAccountId" 
                        + " AND ActionId = @MaxActionId" 
                        + " AND ActionResultId = @MaxActionResultId )");

					SqlCommand sqlQuery = new SqlCommand(queryCommand.ToString());
					sqlQuery.Parameters.Add("@UserAccountId", SqlDbType.Int).Value = userAccountId;
					sqlQuery.Parameters.Add("@ActionId", SqlDbType.Int).Value = actionId;
					sqlQuery.Parameters.Add("@ActionResultId", SqlDbType.Int).Value = actionResultId;
					// The subquery has its own parameter names carrying the same three values, so
					// the outer and inner filters always select the same combination.
					sqlQuery.Parameters.Add("@MaxUserAccountId", SqlDbType.Int).Value = userAccountId;
					sqlQuery.Parameters.Add("@MaxActionId", SqlDbType.Int).Value = actionId;
					sqlQuery.Parameters.Add("@MaxActionResultId", SqlDbType.Int).Value = actionResultId;

					dataset = this.RunQueryCommand(sqlQuery);
				}
                catch ( DataAccessLayerException dalException )
                {
                    // Exceptions that are already of the DAL type are passed on as they are, so
                    // the general handler below does not wrap them a second time.
                    throw dalException;
                }
                catch ( Exception exception )
				{
					DataAccessLayerException wrapper = new DataAccessLayerException(DALErrorCode.Unexpected,exception);

					if (tracer != null)
						tracer.TraceError(wrapper);

					wrapper.FireOnError();
					throw wrapper;
				}

				return dataset;
			}
		}

		/// <summary>
		/// Adds one history row from the parameter collection, looked up by the keys Id,
		/// UserAccountId, ActionId, ActionResultId, ActionDate and Text; the Id comes from the
		/// caller and is written into the Id column rather than generated here.
		/// </summary>
		public override void Insert(IDataManagerParameters parameters)
		{
			using ( MethodTracer tracer = sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
			{
				try
				{
					StringBuilder insertCommand = new StringBuilder("INSERT INTO [");
					insertCommand.Append("PR_UserAccountHistory");
					insertCommand.Append("] ( Id, ");
					insertCommand.Append("UserAccountId, ");
					insertCommand.Append("ActionId, ");
					insertCommand.Append("ActionResultId, ");
					insertCommand.Append("ActionDate, ");
					insertCommand.Append("Text ) ");
					insertCommand.Append("VALUES( ");
					insertCommand.Append("@Id, ");
					insertCommand.Append("@UserAccountId, ");
					insertCommand.Append("@ActionId, ");
					insertCommand.Append("@ActionResultId, ");
					insertCommand.Append("@ActionDate, ");
					insertCommand.Append("@Text )");

					SqlCommand sqlInsert = new SqlCommand( insertCommand.ToString() );
					sqlInsert.Parameters.Add("@Id",       SqlDbType.Int     ).Value = parameters["Id"      ].ParameterValue;
					sqlInsert.Parameters.Add("@UserAccountId", SqlDbType.Int ).Value = parameters["UserAccountId"].ParameterValue;
					sqlInsert.Parameters.Add("@ActionId", SqlDbType.Int     ).Value = parameters["ActionId"].ParameterValue;
					sqlInsert.Parameters.Add("@ActionResultId", SqlDbType.Int     ).Value = parameters["ActionResultId"].ParameterValue;
					sqlInsert.Parameters.Add("@ActionDate",  SqlDbType.DateTime).Value = parameters["ActionDate"].ParameterValue;
					sqlInsert.Parameters.Add("@Text", SqlDbType.VarChar,100).Value= parameters["Text"].ParameterValue;
                
					this.RunNonQueryCommand(sqlInsert);
				}
				catch ( Exception exception )
				{
					DataAccessLayerException wrapper = new DataAccessLayerException(DALErrorCode.Unexpected,exception);

					if (tracer != null)
						tracer.TraceError(wrapper);

					wrapper.FireOnError();
					throw wrapper;
				}
			}
		}
	}
}
