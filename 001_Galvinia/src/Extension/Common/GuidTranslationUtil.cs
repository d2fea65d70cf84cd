/*
 * Maps an original Guid to a new Guid through the GuidTranslation table in the database named by
 * the configured connection string. Each call opens and disposes its own connection. AddReference
 * runs a delete followed by an insert in one batch, so an original id keeps a single row after the
 * call. Translate reads one NewID for the original and returns Guid.Empty when no row matches.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using EPiServer.Configuration;

namespace Galvinia.Extension.Common
{
    internal class GuidTranslationUtil
    {
        public static Guid Translate(Guid g)
        {
            return ResolveFromDb(g);
        }

        public static void AddReference(Guid oldGuid, Guid newGuid)
        {
            AddGuidReferenceToDb(oldGuid, newGuid);
        }

        private static void AddGuidReferenceToDb(Guid originalGuid, Guid newGuid)
        {
            string connStr = ConfigurationManager.ConnectionStrings[Settings.Instance.ConnectionStringName].ConnectionString;
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();
    
                // The delete runs before the insert so that re-adding an original id replaces its
                // mapping instead of creating a second row.
                SqlCommand cmd = new SqlCommand
                {
                    Connection = conn,
                    CommandText = "DELETE FROM GuidTranslation " +
                                  "WHERE [OriginalID] = @originalId; " +
                                  "INSERT INTO GuidTranslation ([OriginalID], [NewID]) " +
                                  "VALUES (@originalId, @newId)",
                    CommandType = CommandType.Text
                };
    
                cmd.Parameters.Add(new SqlParameter("@originalId", originalGuid));
                cmd.Parameters.Add(new SqlParameter("@newId", newGuid));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Uses TOP 1, so if several rows exist for one original id only one of them is returned.
        /// </summary>
        private static Guid ResolveFromDb(Guid g)
        {
            string connStr = ConfigurationManager.ConnectionStrings[Settings.Instance.ConnectionStringName].ConnectionString;
            // Stays Guid.Empty when the reader finds no row.
            Guid guid = Guid.Empty;
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();

                SqlCommand cmd = new SqlCommand
                {
                    Connection = conn,
                    CommandText = "SELECT TOP 1 NewID FROM GuidTranslation " +
                                  "WHERE OriginalID = @originalGuid",
                    CommandType = CommandType.Text
                };
                cmd.Parameters.Add(new SqlParameter("@originalGuid", g));

                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    guid = reader.GetGuid(0);
                }
            }

            return guid;
        }
    }
}
