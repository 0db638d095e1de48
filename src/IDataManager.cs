using System.Data;

namespace Quariza.UAMS
{
    #region "Interface IDataManager"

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
    public interface IDataManager
    {
        #region "Property(ies)"
        /// <summary>
        /// Name of the table the manager works on; implementations without a table may return null.
        /// </summary>
        string TableName{ get; }
        #endregion

        #region "Method(s)"
        /// <summary>
        /// Returns the record with the given id as a DataSet.
        /// </summary>
        DataSet Find(int id);
        void Insert(IDataManagerParameters parameters);
        void Delete(int id); 
        void Update(IDataManagerParameters parameters);
        DataSet GetAll();
        /// <summary>
        /// Returns the id to assign to the next inserted record.
        /// </summary>
        int GetNextId();
        #endregion
    }
    #endregion
}
