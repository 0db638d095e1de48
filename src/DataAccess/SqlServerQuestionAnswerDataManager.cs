/*
 * Reads and writes a user account's answers to challenge questions in PR_ChallengeAnswer, and
 * joins them to PR_ChallengeQuestion when reading. Each method builds a parameterised SqlCommand
 * and hands it to the base class's RunQueryCommand or RunNonQueryCommand. Insert and Update take a
 * collection and run one shared command once per item, passing the answer text through
 * AnswerSecurity.Encrypt first. Outside DeleteAnswersForUserAccount, any exception is wrapped in a
 * DataAccessLayerException with DALErrorCode.Unexpected. It is traced when the static switch
 * allows error tracing, passed to FireOnError and rethrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
    public class SqlServerQuestionAnswerDataManager : BaseSqlServerDataManager,
        IQuestionAnswerDataManager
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

        /// <summary>
        /// Passes the factory to the base class and points the inherited m_TableName at the answers
        /// table, the same table the SQL below writes to.
        /// </summary>
        public SqlServerQuestionAnswerDataManager(IDataManagerFactory managerFactory) :
            base(managerFactory)
        {
            // Init member variables.
            m_TableName = "PR_ChallengeAnswer";
        }

        #endregion Constructors

        #region IQuestionAnswerDataManager Members

        public DataSet GetAllQuestionAnswersForUserAccount(
            int userAccountId)
        {
            // A MethodTracer is created only when the switch named DataAccessLayer is at Error
            // level or higher. Otherwise trace is null, which a using block accepts without
            // calling Dispose, so the catch block checks for null before tracing.
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    // The comma join with the Q.Id condition acts as an inner join. An answer
                    // whose ChallengeQuestionId matches no question is left out, and an account
                    // with no answers yields no rows. Q and A both contribute Id, Text and
                    // DisplayOrder, so the result carries pairs of same-named columns.
                    string strSQLQuery = 
                        "SELECT Q.Id, Q.Text, Q.DisplayOrder, Q.Active, A.Id, A.Text, A.DisplayOrder " + 
                        "FROM PR_ChallengeQuestion Q, PR_ChallengeAnswer A " + 
                        "WHERE A.UserAccountId = @UserAccountId " + 
                        "AND A.ChallengeQuestionId = Q.Id";

                    SqlCommand command = new SqlCommand(strSQLQuery);
                    // The account id is bound as an Int parameter rather than placed in the SQL
                    // text.
                    command.Parameters.Add("@UserAccountId",
                        SqlDbType.Int).Value = userAccountId;

                    ds = RunQueryCommand(command);
                }
                catch (Exception e)
                {
                    // Any failure, whether from building the command or from running it, becomes
                    // an Unexpected DataAccessLayerException that carries the original exception.
                    DataAccessLayerException dale = 
                        new DataAccessLayerException(DALErrorCode.Unexpected, e);

                    if (trace != null)
                    {
                        trace.TraceError(dale);
                    }

                    // FireOnError is called before the rethrow, so it runs whether or not a caller
                    // later catches the exception.
                    dale.FireOnError();
                    throw dale;
                }

                return ds;
            }
        }

        public void Insert(IDataManagerParametersCollection parametersCollection)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(GetType(), new StackFrame())) : null)
            {
                try
                {
                    string sqlQuery = "INSERT INTO PR_ChallengeAnswer " +
                        "( Id, UserAccountId, ChallengeQuestionId, Text, DisplayOrder ) " +
                        "VALUES( @Id, @UserAccountId, @ChallengeQuestionId, @Text, @DisplayOrder )";

                    // One AnswerSecurity instance serves every item in the collection.
                    AnswerSecurity answerEncrypt = new AnswerSecurity();
                    
                    SqlCommand command = new SqlCommand(sqlQuery);

                    // The parameters are added once in this order and then filled by index in the
                    // loop. Indexes 0 to 4 must stay aligned with @Id, @UserAccountId,
                    // @ChallengeQuestionId, @Text and @DisplayOrder. Reordering these Adds without
                    // changing the indexes would write values into the wrong columns.
                    command.Parameters.Add("@Id", SqlDbType.Int);
                    command.Parameters.Add("@UserAccountId", SqlDbType.Int);
                    command.Parameters.Add("@ChallengeQuestionId", SqlDbType.Int);
                    command.Parameters.Add("@Text", SqlDbType.VarChar, 100);
                    command.Parameters.Add("@DisplayOrder", SqlDbType.Int);

                    // Each item overwrites the five values of the same command and is executed on
                    // its own. An empty collection runs nothing. If the third item fails, the loop
                    // stops after the first two have already been executed.
                    foreach (IDataManagerParameters parameters in parametersCollection)
                    {
                        command.Parameters[0].Value = parameters["Id"].ParameterValue;
                        command.Parameters[1].Value = parameters["UserAccountId"].ParameterValue;
                        command.Parameters[2].Value = parameters["ChallengeQuestionId"].ParameterValue;
                        // Only Text is passed through Encrypt. The cast to string throws
                        // InvalidCastException for a non-string value, and the catch below wraps
                        // that exception.
                        command.Parameters[3].Value = answerEncrypt.Encrypt(
                            (string)parameters["Text"].ParameterValue);
                        command.Parameters[4].Value = parameters["DisplayOrder"].ParameterValue;

                        RunNonQueryCommand(command);
                    }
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
        /// Works the same way as Insert, one execution per item, but matches rows by Id.
        /// UserAccountId and ChallengeQuestionId are rewritten as well, so each item must carry all
        /// five keys. An item whose Id matches no row updates nothing.
        /// </summary>
        public void Update(IDataManagerParametersCollection parametersCollection)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(GetType(), new StackFrame())) : null)
            {
                try
                {
                    string strSQLQuery =  "UPDATE PR_ChallengeAnswer " +
                        "SET UserAccountId = @UserAccountId, " + 
                        "ChallengeQuestionId = @ChallengeQuestionId, " +
                        "Text = @Text, " +
                        "DisplayOrder = @DisplayOrder " +
                        "WHERE Id = @Id";
                    SqlCommand command = new SqlCommand(strSQLQuery);

                    AnswerSecurity answerEncrypt = new AnswerSecurity();

                    // The index order matches Insert's, and the loop below relies on it.
                    command.Parameters.Add("@Id", SqlDbType.Int);
                    command.Parameters.Add("@UserAccountId", SqlDbType.Int);
                    command.Parameters.Add("@ChallengeQuestionId", SqlDbType.Int);
                    command.Parameters.Add("@Text", SqlDbType.VarChar, 100);
                    command.Parameters.Add("@DisplayOrder", SqlDbType.Int);

                    foreach (IDataManagerParameters parameters in parametersCollection)
                    {
                        command.Parameters[0].Value = parameters["Id"].ParameterValue;
                        command.Parameters[1].Value = parameters["UserAccountId"].ParameterValue;
                        command.Parameters[2].Value = parameters["ChallengeQuestionId"].ParameterValue;
                        command.Parameters[3].Value = answerEncrypt.Encrypt(
                            (string)parameters["Text"].ParameterValue);
                        command.Parameters[4].Value = parameters["DisplayOrder"].ParameterValue;

                        RunNonQueryCommand(command);
                    }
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
        /// Removes every answer row for the account in a single statement. Errors from
        /// RunNonQueryCommand reach the caller as thrown, without the wrap, trace and FireOnError
        /// steps the other methods apply.
        /// </summary>
        public void DeleteAnswersForUserAccount(int userAccountId)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(GetType(), new StackFrame())) : null)
            {
                {
                    string strSQLQuery = "DELETE FROM PR_ChallengeAnswer WHERE " + 
                        "UserAccountId = @UserAccountId";
                    SqlCommand command = new SqlCommand(strSQLQuery);
                    command.Parameters.Add("@UserAccountId",
                        SqlDbType.Int).Value = userAccountId;

                    RunNonQueryCommand(command);
                }
            }
        }

        /// <summary>
        /// Looks up one answer by the answer's own Id and joins it to its question. It also returns
        /// A.UserAccountId, which GetAllQuestionAnswersForUserAccount does not. An unknown id gives
        /// no rows rather than an error.
        /// </summary>
        public override DataSet Find(int id)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = 
                        "SELECT Q.Id, Q.Text, Q.DisplayOrder, Q.Active, " + 
                        "A.Id, A.UserAccountId, A.Text, A.DisplayOrder " + 
                        "FROM PR_ChallengeQuestion Q, PR_ChallengeAnswer A " + 
                        "WHERE Q.Id = A.ChallengeQuestionId " + 
                        "AND A.Id = @QuestionAnswerId";

                    SqlCommand command = new SqlCommand(strSQLQuery);
                    command.Parameters.Add("@QuestionAnswerId",
                        SqlDbType.Int).Value = id;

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
        #endregion IQuestionAnswerDataManager Methods
    }
}
