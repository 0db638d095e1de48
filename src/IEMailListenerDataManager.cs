using System.Data;

namespace Quariza.UAMS
{
    #region "Interface IEmailListenerDataManager"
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
    public interface IEMailListenerDataManager : IDataManager
    {
        /// <summary>
        /// Reads the mail template for an event and status within the given mail system.
        /// </summary>
        DataSet GetTemplate( string eMailSystemType, string userAccountEvent, string eventStatus );
		DataSet GetSettings( string eMailSystemType );
        /// <summary>
        /// Writes back template or settings values passed by key in the parameter set.
        /// </summary>
        void UpdateTemplate(IDataManagerParameters parameters);
        void UpdateSettings(IDataManagerParameters parameters);
    }
    #endregion
}
