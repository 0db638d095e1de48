using System.Data;

namespace Quariza.UAMS
{
    #region "Interface IQuestionAnswerDataManager"

    /// <summary>
    /// Interface for a data manager that is able to apply the four basic SQL 
    /// commands to a table stored in a database (Insert, Select, Update, Delete).
    /// </summary>
    /// <remarks>
    /// <para>
    /// 1) This Interface reference should be used instead of accessing a 
    /// class that implements it.
    /// </para>
    /// <para>
    /// 2) All class that implement this interface need to provide the 
    /// representation for all commands as described in the UAMS DAL specification.
    /// </para>
	/// </remarks>
    public interface IQuestionAnswerDataManager : IDataManager
    {
        #region "Method(s)"
        /// <summary>
        /// Returns every stored answer of the given account.
        /// </summary>
        DataSet GetAllQuestionAnswersForUserAccount(int userAccountId);
        /// <summary>
        /// These overloads store or change several answer records in one call.
        /// </summary>
        void Insert(IDataManagerParametersCollection parametersCollection);
        void Update(IDataManagerParametersCollection parametersCollection);
        void DeleteAnswersForUserAccount(int userAccountId);
        #endregion
    }
    #endregion
}
