using System;
using System.Data;

namespace Quariza.UAMS
{

    #region "Interface IDataManagerFactory"

    /// <summary>
    /// This interface need to be implemented by any factory in charge of creating 
    /// the data managers for a specific database. 
    /// <p>
    ///	For example if we need to support 2 databases "Stockholm" and "Lyon"
    /// we will need to create 2 factories, one called StockholmDataManagerFactory
    /// and another one called LyonDataManagerFactory. Both will have to implement
    /// the IDataManagerFactory to be usable by the DAL.
    /// </p>
    /// </summary>
    public interface IDataManagerFactory:IDisposable
    {
        #region "Property(ies)"
        /// <summary>
        /// Shared connection the created managers run their commands against.
        /// </summary>
        IDbConnection DatabaseConnection{ get ; }
        /// <summary>
        /// Path of the XML configuration file read and rewritten by the XML-based managers.
        /// </summary>
        string XMLFileName{ get; }
        bool ReleaseConnection{ get; }
        string ServiceXMLFileName{ get; }
        #endregion

        #region "Method(s) Factory"
        /// <summary>
        /// Builds the data manager matching the requested type for this factory's database.
        /// </summary>
        IDataManager CreateDataManager( DataManagerType managerType);
        #endregion
    }
    #endregion
}
