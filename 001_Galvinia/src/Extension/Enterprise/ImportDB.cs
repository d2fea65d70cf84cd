/*
 * Runs the database step that completes an import. CompleteImport calls the composerCompleteImport
 * stored procedure through the base class's Execute helper and returns its scalar result.
 */
using System.Data.SqlClient;
using EPiServer.DataAccess;
using System.Data;

namespace Galvinia.Extension.Enterprise
{
    public class ImportDB : DataAccessBase
    {
        /// <summary>
        /// Invokes the composerCompleteImport stored procedure and returns the number of completed pages.
        /// </summary>
        public int CompleteImport()
        {
            return Execute<int>(delegate()
            {
                IDbCommand cmd = CreateCommand("composerCompleteImport");
                // Allows 120 seconds.
                cmd.CommandTimeout= 120;
                object result = cmd.ExecuteScalar();
                // A missing or DBNull result is returned as 0.
                if (result != null && result != System.DBNull.Value)
                {
                    return (int)result;
                }
                else
                {
                    return 0;
                }
            });            
        }
    }
}
