using System;
using System.Data;

namespace Quariza.UAMS
{
    #region "Interface IUserAccountHistoryDataManager"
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
    public interface IUserAccountHistoryDataManager:IDataManager
    {
        /// <summary>
        /// Counts entries for the account, action and result recorded after the given time.
        /// </summary>
        int GetHistoryEntryCount(int userAccountId, int actionId, int actionResultId, DateTime lowerTimeBoundary);
        /// <summary>
        /// Returns the entry or entries with the latest action date for the three ids.
        /// </summary>
        DataSet GetLatestHistoryEntry(int userAccountId, int actionId, int actionResultId);
        void DeleteAll(int userAccountId, int actionId, int actionResultId);
    }
    #endregion
}
