using System.Data;

namespace Quariza.UAMS
{
    #region "Interface IPolicyDataManager"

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
    public interface IPolicyDataManager : IDataManager
    {
        /// <summary>
        /// Returns the policy values held by this manager.
        /// </summary>
        DataSet GetPolicy();
    }
    #endregion
}
