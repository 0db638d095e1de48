/*
 * Manages the list of challenge questions in PR_ChallengeQuestion. It lists all questions or only
 * active ones, ordered by DisplayOrder, finds the highest DisplayOrder, and inserts or updates
 * single rows. Each method builds a parameterised SqlCommand and runs it through the base class's
 * RunQueryCommand or RunNonQueryCommand. Other exceptions are wrapped in a
 * DataAccessLayerException with DALErrorCode.Unexpected, traced when the DataAccessLayer switch
 * allows errors, passed to FireOnError and rethrown. Insert and Update rethrow an existing
 * DataAccessLayerException unchanged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
    public class SqlServerQuestionDataManager : BaseSqlServerDataManager,
        IQuestionDataManager
    {
        #region Data Members

        /// <summary>
        /// Used so that all elements of this class has the same
        /// trace level.
        /// </summary>
        private static readonly TraceSwitch sm_TraceLevel = 
            new TraceSwitch("DataAccessLayer", "Tracing switch for the Data Access Layer");

        #endregion Data Members

        #region Constructors

        public SqlServerQuestionDataManager(IDataManagerFactory managerFactory) :
            base(managerFactory)
        {
            // The tracer wraps the table-name assignment when error tracing is on, following the
            // same null-when-off pattern as the methods.
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                // Init member variables.
                m_TableName = "PR_ChallengeQuestion";
            }
        }

        #endregion Constructors

        #region IQuestionDataManager Members

        /// <summary>
        /// The Active = 1 filter keeps only active questions, sorted by DisplayOrder. Questions
        /// that share a DisplayOrder come back in no defined order relative to each other.
        /// </summary>
        public DataSet GetAllActiveQuestions()
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = "SELECT Id, Text, DisplayOrder, Active " + 
                        "FROM PR_ChallengeQuestion " + 
                        "WHERE Active = 1 " + 
                        "ORDER BY DisplayOrder";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    ds = RunQueryCommand(command);
                }
                catch (Exception e)
                {
                    DataAccessLayerException dale = 
                        new DataAccessLayerException(DALErrorCode.Unexpected, e);

                    if (trace != null)
                    {
                        trace.TraceError(dale);
                    }

                    dale.FireOnError();
                    throw dale;
                }

                return ds;
            }
        }

        /// <summary>
        /// Runs the same query as GetAllActiveQuestions without the Active filter, so inactive
        /// questions are included in the ordered list.
        /// </summary>
        public DataSet GetAllQuestions()
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = "SELECT Id, Text, DisplayOrder, Active " + 
                        "FROM PR_ChallengeQuestion " + 
                        "ORDER BY DisplayOrder";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    ds = RunQueryCommand(command);
                }
                catch (Exception e)
                {
                    DataAccessLayerException dale = 
                        new DataAccessLayerException(DALErrorCode.Unexpected, e);

                    if (trace != null)
                    {
                        trace.TraceError(dale);
                    }

                    dale.FireOnError();
                    throw dale;
                }

                return ds;
            }
        }

        /// <summary>
        /// Returns the largest DisplayOrder in the table, or 0 when the table is empty. For
        /// example, rows with orders 1, 2 and 5 give 5.
        /// </summary>
        public int GetLastQuestionIndex()
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                int result = 0;

                try
                {
                    string strSQLQuery = "SELECT MAX(DisplayOrder) " + 
                        "FROM PR_ChallengeQuestion";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    // MAX without GROUP BY always yields exactly one row, so Rows[0] exists even
                    // for an empty table. The (int) cast requires the column to come back as an
                    // int; any other type throws InvalidCastException, which is wrapped below.
                    DataSet ds = RunQueryCommand(command);

                    // When the table is empty, MAX returns a DBNull and the result stays 0.
                    if (ds.Tables[0].Rows[0][0] != DBNull.Value)
                        result = (int)ds.Tables[0].Rows[0][0];
                }
                catch (Exception e)
                {
                    DataAccessLayerException dale = 
                        new DataAccessLayerException(DALErrorCode.Unexpected, e);

                    if (trace != null)
                    {
                        trace.TraceError(dale);
                    }

                    dale.FireOnError();
                    throw dale;
                }

                return result;
            }
        }
        #endregion IQuestionDataManager Members

        #region BaseSqlServerDataManager Overrides

        /// <summary>
        /// Takes a single parameter set and binds each value by name, so the order of the Adds does
        /// not matter here. Text is sent as VarChar 200 and Active as Bit.
        /// </summary>
        public override void Insert(IDataManagerParameters parameters)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                try
                {
                    string sqlQuery = "INSERT INTO PR_ChallengeQuestion " +
                        "( Id, Text, DisplayOrder, Active ) " +
                        "VALUES( @Id, @Text, @DisplayOrder, @Active )";
                    
                    SqlCommand command = new SqlCommand(sqlQuery);

                    // Each value is read from the parameter set under the key that matches its
                    // column name.
                    command.Parameters.Add("@Id", 
                        SqlDbType.Int).Value = parameters["Id"].ParameterValue;
                    command.Parameters.Add("@Text", 
                        SqlDbType.VarChar, 200).Value = parameters["Text"].ParameterValue;
                    command.Parameters.Add("@DisplayOrder",
                        SqlDbType.Int).Value = parameters["DisplayOrder"].ParameterValue;
                    command.Parameters.Add("@Active",
                        SqlDbType.Bit).Value = parameters["Active"].ParameterValue;

                    RunNonQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    // An exception that is already a DataAccessLayerException is rethrown as is.
                    // It is not wrapped, traced or fired a second time.
                    throw dale;
                }
                catch (Exception e)
                {
                    DataAccessLayerException dale = 
                        new DataAccessLayerException( DALErrorCode.Unexpected, e );

                    if (trace != null)
                    {
                        trace.TraceError( dale );
                    }

                    dale.FireOnError();
                    throw dale;
                }
            }
        }

        /// <summary>
        /// Rewrites Text, DisplayOrder and Active for the row whose Id matches. Id itself is never
        /// changed, and an unknown Id affects no rows.
        /// </summary>
        public override void Update(IDataManagerParameters parameters)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                try
                {
                    string strSQLQuery =  "UPDATE PR_ChallengeQuestion " +
                        "SET Text = @Text, " +
                        "DisplayOrder = @DisplayOrder, " +
                        "Active = @Active " +
                        "WHERE Id = @Id";
                    
                    SqlCommand command = new SqlCommand(strSQLQuery);

                    command.Parameters.Add("@Id", 
                        SqlDbType.Int).Value = parameters["Id"].ParameterValue;
                    command.Parameters.Add("@Text", 
                        SqlDbType.VarChar, 200).Value = parameters["Text"].ParameterValue;
                    command.Parameters.Add("@DisplayOrder", 
                        SqlDbType.Int).Value = parameters["DisplayOrder"].ParameterValue;
                    command.Parameters.Add("@Active", 
                        SqlDbType.Bit).Value = parameters["Active"].ParameterValue;
                    
                    RunNonQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    // Passes an existing DataAccessLayerException through, as Insert does.
                    throw dale;
                }
                catch (Exception e)
                {
                    DataAccessLayerException dale = 
                        new DataAccessLayerException( DALErrorCode.Unexpected, e );
                    
                    if (trace != null)
                    {
                        trace.TraceError( dale );
                    }

                    dale.FireOnError();
                    throw dale;
                }
            }
        }
        #endregion BaseSqlServerDataManager Methods
    }
}
