using System.Data;

namespace Quariza.UAMS
{
    #region "Interface IUserAccountDataManager"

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
    public interface IUserAccountDataManager : IDataManager
    {
        #region "Method(s)"
        /// <summary>
        /// Looks up an account by its domain and user name pair.
        /// </summary>
        DataSet FindUserAccountByDomainAndName(string domain, string userName);
        DataSet GetQuestionsForUserAccount(int userAccountId);
        DataSet GetAnswersForQuestion(int userAccountId, int questionId);
        DataSet GetEnabled(int userAccountId);
        DataSet GetAllActive();
        DataSet GetAllInactive();
        /// <summary>
        /// Counts all registered accounts; the next method counts only active ones.
        /// </summary>
        int GetNumberOfRegisteredUserAccounts();
        int GetNumberOfActiveRegisteredUserAccounts();
        void UpdateEnabled(IDataManagerParameters parameters);
        #endregion
    }
    #endregion
}
