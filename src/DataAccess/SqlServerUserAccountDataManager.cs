/*
 * Stores and queries user accounts in PR_UserAccount. It supports lookup by id or by domain and
 * user name, full, active and inactive listings, counts, full inserts and updates, and a narrower
 * read and write of just the enabled state. Domain and user names are upper-cased both when
 * written and when searched, so lookups match whatever case the caller uses. Most methods build a
 * parameterised SqlCommand for the base class's RunQueryCommand or RunNonQueryCommand. A
 * DataAccessLayerException passes through untouched; any other exception is wrapped with
 * DALErrorCode.Unexpected, traced if the DataAccessLayer switch allows errors, passed to
 * FireOnError and rethrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
    public class SqlServerUserAccountDataManager : BaseSqlServerDataManager,
        IUserAccountDataManager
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

        public SqlServerUserAccountDataManager(IDataManagerFactory managerFactory) :
            base(managerFactory)
        {
            // Sets the inherited m_TableName to PR_UserAccount, inside a tracer that exists only
            // when error tracing is switched on.
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                // Init member variables.
                m_TableName = "PR_UserAccount";
            }
        }

        #endregion Constructors

        #region IUserAccountDataManager Members

        /// <summary>
        /// Both arguments are upper-cased before binding, to match the upper-cased values Insert
        /// and Update store. For example, domain "corp" and user "user1" search for CORP and USER1.
        /// A null argument makes ToUpper throw NullReferenceException, which the catch below wraps
        /// as Unexpected.
        /// </summary>
        public DataSet FindUserAccountByDomainAndName(
            string domain, string userName)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = 
                        "SELECT * FROM PR_UserAccount " + 
                        "WHERE DomainName = @DomainName " + 
                        "AND UserName = @UserName";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    // The VarChar sizes 30 and 40 match those Insert and Update use for the same
                    // columns.
                    command.Parameters.Add("@DomainName",
                        SqlDbType.VarChar, 30).Value = domain.ToUpper();
                    command.Parameters.Add("@UserName", 
                        SqlDbType.VarChar, 40).Value = userName.ToUpper();

                    ds = RunQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    // A DataAccessLayerException is passed on unchanged, so it is not wrapped,
                    // traced or fired twice.
                    throw dale;
                }
                catch (Exception e)
                {
                    // Wraps any other failure, including a NullReferenceException from the ToUpper
                    // calls above.
                    DataAccessLayerException dale = 
                        new DataAccessLayerException(DALErrorCode.Unexpected, e);

                    if (trace != null)
                    {
                        trace.TraceError(dale);
                    }

                    // FireOnError runs before the rethrow, so it runs whether or not the caller
                    // later catches the exception.
                    dale.FireOnError();
                    throw dale;
                }

                return ds;
            }
        }

        public DataSet GetQuestionsForUserAccount(int userAccountId)
        {
            return null;
        }

        public DataSet GetAnswersForQuestion(int userAccountId, int questionId)
        {
            return null;
        }

        /// <summary>
        /// COUNT(Id) counts the rows whose Id is not NULL. It returns exactly one row even when the
        /// table is empty, with the value 0 in that case, so Rows[0][0] is always present.
        /// </summary>
        public int GetNumberOfRegisteredUserAccounts()
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                int result = 0;

                try
                {
                    string strSQLQuery = 
                        "SELECT COUNT(Id) FROM PR_UserAccount";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    DataSet ds = RunQueryCommand(command);

                    // SQL Server returns COUNT as int, which matches this unboxing cast; a value
                    // of another type would throw InvalidCastException and be wrapped below.
                    result = (int)ds.Tables[0].Rows[0][0];
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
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

        /// <summary>
        /// Counts only rows whose IsActive is 1. Rows with IsActive 0 or NULL are left out, so this
        /// count never exceeds GetNumberOfRegisteredUserAccounts.
        /// </summary>
        public int GetNumberOfActiveRegisteredUserAccounts()
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                int result = 0;

                try
                {
                    string strSQLQuery = 
                        "SELECT COUNT(Id) FROM PR_UserAccount WHERE IsActive = 1";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    DataSet ds = RunQueryCommand(command);

                    result = (int)ds.Tables[0].Rows[0][0];
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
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
        #endregion IUserAccountDataManager Methods

        #region BaseSqlServerDataManager Overrides

        /// <summary>
        /// SELECT * returns every column, so the layout of the returned DataSet follows the table
        /// definition rather than this code. An unknown id yields no rows.
        /// </summary>
        public override DataSet Find(int id)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = "SELECT * FROM PR_UserAccount WHERE Id = @Id";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                    ds = RunQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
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
        /// Inserts one complete account row from a parameter set that must hold all seven keys.
        /// </summary>
        public override void Insert(IDataManagerParameters parameters)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                try
                {
                    string sqlQuery = "INSERT INTO PR_UserAccount " +
                    "( Id, DomainName, UserName, EmailAddress, IsEnabled, IsActive, DisabledUntil ) " +
                    "VALUES( @Id, @DomainName, @UserName, @EmailAddress, @IsEnabled, @IsActive, @DisabledUntil )";

                    SqlCommand command = new SqlCommand(sqlQuery);

                    command.Parameters.Add("@Id", 
                        SqlDbType.Int).Value = parameters["Id"].ParameterValue;
                    // DomainName and UserName are converted with ToString and then ToUpper, so
                    // stored names are upper case, which FindUserAccountByDomainAndName relies on.
                    // A null value for either throws NullReferenceException, which is wrapped
                    // below as Unexpected. The remaining values are bound as given.
                    command.Parameters.Add("@DomainName", 
                        SqlDbType.VarChar, 30).
                        Value = parameters["DomainName"].ParameterValue.ToString().ToUpper();
                    command.Parameters.Add("@UserName", 
                        SqlDbType.VarChar, 40).
                        Value = parameters["UserName"].ParameterValue.ToString().ToUpper();
                    command.Parameters.Add("@EmailAddress", 
                        SqlDbType.VarChar, 60).Value = parameters["EmailAddress"].ParameterValue;
                    command.Parameters.Add("@IsEnabled",  
                        SqlDbType.Bit).Value = parameters["IsEnabled"].ParameterValue;
                    command.Parameters.Add("@IsActive",  
                        SqlDbType.Bit).Value = parameters["IsActive"].ParameterValue;
                    // DisabledUntil is bound as DateTime. Together with IsEnabled it forms the
                    // pair that GetEnabled reads and UpdateEnabled writes.
                    command.Parameters.Add("@DisabledUntil",  
                        SqlDbType.DateTime).Value = parameters["DisabledUntil"].ParameterValue;

                    RunNonQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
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
            }
        }

        /// <summary>
        /// Reads only IsEnabled and DisabledUntil for one account, the same two columns
        /// UpdateEnabled writes. An unknown id yields no rows.
        /// </summary>
        public DataSet GetEnabled(int userAccountId)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = "SELECT IsEnabled, DisabledUntil " +
                        "FROM PR_UserAccount WHERE Id = @Id";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    command.Parameters.Add("@Id",
                        SqlDbType.Int).Value = userAccountId;

                    ds = RunQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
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
        /// Changes only IsEnabled and DisabledUntil and leaves the names, e-mail address and
        /// IsActive as they are. Callers can therefore enable or disable an account with a
        /// parameter set holding just Id, IsEnabled and DisabledUntil, instead of the full set
        /// Update needs.
        /// </summary>
        public void UpdateEnabled(IDataManagerParameters parameters)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                try
                {
                    string strSQLQuery = 
                        "UPDATE PR_UserAccount " +
                        "SET IsEnabled = @IsEnabled, " +
                        "DisabledUntil = @DisabledUntil " +
                        "WHERE Id = @Id";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    // Id is used only in the WHERE clause. A value that matches no row leaves the
                    // table unchanged.
                    command.Parameters.Add("@Id", 
                        SqlDbType.Int).Value = parameters["Id"].ParameterValue;
                    command.Parameters.Add("@IsEnabled",  
                        SqlDbType.Bit).Value = parameters["IsEnabled"].ParameterValue;
                    command.Parameters.Add("@DisabledUntil",  
                        SqlDbType.DateTime).Value = parameters["DisabledUntil"].ParameterValue;
                    
                    RunNonQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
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
            }
        }

        /// <summary>
        /// Rewrites every column except Id for the matching row, so the parameter set must hold all
        /// seven keys. An Id that matches no row changes nothing.
        /// </summary>
        public override void Update(IDataManagerParameters parameters)
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ? 
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                try
                {
                    string strSQLQuery = 
                        "UPDATE PR_UserAccount " +
                        "SET DomainName = @DomainName, " +
                        "UserName = @UserName, " +
                        "EmailAddress = @EmailAddress, " +
                        "IsEnabled = @IsEnabled, " +
                        "IsActive = @IsActive, " +
                        "DisabledUntil = @DisabledUntil " +
                        "WHERE Id = @Id";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    command.Parameters.Add("@Id", 
                        SqlDbType.Int).Value = parameters["Id"].ParameterValue;
                    // The names are upper-cased the same way as in Insert, so an update cannot
                    // store a mixed-case name that the domain and name lookup would miss.
                    command.Parameters.Add("@DomainName", 
                        SqlDbType.VarChar, 30).
                        Value = parameters["DomainName"].ParameterValue.ToString().ToUpper();
                    command.Parameters.Add("@UserName", 
                        SqlDbType.VarChar, 40).
                        Value = parameters["UserName"].ParameterValue.ToString().ToUpper();
                    command.Parameters.Add("@EmailAddress", 
                        SqlDbType.VarChar, 60).Value = parameters["EmailAddress"].ParameterValue;
                    command.Parameters.Add("@IsEnabled", 
                        SqlDbType.Bit).Value = parameters["IsEnabled"].ParameterValue;
                    command.Parameters.Add("@IsActive", 
                        SqlDbType.Bit).Value = parameters["IsActive"].ParameterValue;
                    command.Parameters.Add("@DisabledUntil", 
                        SqlDbType.DateTime).Value = parameters["DisabledUntil"].ParameterValue;
                    
                    RunNonQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    // A DataAccessLayerException is rethrown unchanged, and only other exceptions
                    // reach the wrapping block below.
                    throw dale;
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
            }
        }

        /// <summary>
        /// Returns every account row with every column, active or not. There is no ORDER BY, so the
        /// row order is not guaranteed.
        /// </summary>
        public override DataSet GetAll()
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = 
                        "SELECT * FROM PR_UserAccount";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    ds = RunQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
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
        /// The IsActive = 1 filter selects the same rows that
        /// GetNumberOfActiveRegisteredUserAccounts counts.
        /// </summary>
        public DataSet GetAllActive()
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = 
                        "SELECT * FROM PR_UserAccount WHERE IsActive = 1";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    ds = RunQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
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
        /// The IsActive = 0 filter selects inactive accounts. Together with GetAllActive it covers
        /// every row whose IsActive is not NULL, because a NULL matches neither filter.
        /// </summary>
        public DataSet GetAllInactive()
        {
            using (MethodTracer trace = (sm_TraceLevel.TraceError) ?
                (new MethodTracer(this.GetType(), new StackFrame())) : null)
            {
                DataSet ds = null;

                try
                {
                    string strSQLQuery = 
                        "SELECT * FROM PR_UserAccount WHERE IsActive = 0";

                    SqlCommand command = new SqlCommand(strSQLQuery);

                    ds = RunQueryCommand(command);
                }
                catch (DataAccessLayerException dale)
                {
                    throw dale;
                }
                catch (Exception e)
                {
                    // Any exception other than a DataAccessLayerException is wrapped here with
                    // DALErrorCode.Unexpected and keeps the original as its inner cause.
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
        #endregion BaseSqlServerDataManager Methods
    }
}
