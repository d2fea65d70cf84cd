// Stand-in for the community module's data access (EPiServer.Common.Data): the site's own stored
// procedures run on PostgreSQL through Npgsql, with the connection string that the site's config
// names; plus the cache, the validator and the factory base that the site's own entities build on.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using EPiServer.Common.Data;
using Npgsql;

namespace EPiServer.Common.Data
{
    public delegate void TransactionCode();

    [Flags]
    public enum SupportedOperations
    {
        None = 0,
        Read = 1
    }

    /// <summary>
    /// Runs stored functions on the site's database: the connection string named by the appSetting
    /// cms:connectionStringName (EPiServerDB when unset). Calls made inside RunInTransaction share
    /// one connection and transaction on the calling thread.
    /// </summary>
    public class DatabaseHandler
    {
        [ThreadStatic]
        private static NpgsqlTransaction _transaction;

        public static readonly DatabaseHandler Instance = new DatabaseHandler();

        private static string _connectionString;

        /// <summary>Read once: outside a web server, Mono's System.Web takes over the configuration once it is touched.</summary>
        private static string ConnectionString
        {
            get
            {
                if (_connectionString != null)
                {
                    return _connectionString;
                }
                string name = ConfigurationManager.AppSettings["cms:connectionStringName"] ?? "EPiServerDB";
                var setting = ConfigurationManager.ConnectionStrings[name];
                if (setting == null)
                {
                    throw new ConfigurationErrorsException("The site's config has no connection string named " + name + ".");
                }
                return _connectionString = setting.ConnectionString;
            }
        }

        /// <summary>Runs the code in a transaction, committed when it returns and rolled back when it throws; nested calls join the outer one.</summary>
        public void RunInTransaction(TransactionCode code)
        {
            if (_transaction != null)
            {
                code();
                return;
            }
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                _transaction = connection.BeginTransaction();
                try
                {
                    code();
                    _transaction.Commit();
                }
                catch
                {
                    _transaction.Rollback();
                    throw;
                }
                finally
                {
                    _transaction = null;
                }
            }
        }

        /// <summary>Calls the function with the values as its parameters, in order; the reader closes its connection when it is disposed.</summary>
        public DbDataReader GetReader(string procedure, params object[] parameters)
        {
            if (_transaction != null)
            {
                return Command(_transaction.Connection, procedure, parameters).ExecuteReader();
            }
            var connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return Command(connection, procedure, parameters).ExecuteReader(CommandBehavior.CloseConnection);
        }

        public object GetScalar(string procedure, params object[] parameters)
        {
            return Run(procedure, parameters, c => c.ExecuteScalar());
        }

        public int ExecuteNonQuery(string procedure, params object[] parameters)
        {
            return Run(procedure, parameters, c => c.ExecuteNonQuery());
        }

        private static T Run<T>(string procedure, object[] parameters, Func<NpgsqlCommand, T> execute)
        {
            if (_transaction != null)
            {
                using (var command = Command(_transaction.Connection, procedure, parameters))
                {
                    return execute(command);
                }
            }
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                using (var command = Command(connection, procedure, parameters))
                {
                    return execute(command);
                }
            }
        }

        /// <summary>SELECT * FROM procedure(@p0, @p1, ...): a function returning a set or a value.</summary>
        private static NpgsqlCommand Command(NpgsqlConnection connection, string procedure, object[] parameters)
        {
            parameters = parameters ?? new object[0];
            var names = Enumerable.Range(0, parameters.Length).Select(i => "@p" + i).ToArray();
            var command = new NpgsqlCommand("SELECT * FROM " + procedure + "(" + string.Join(", ", names) + ")", connection, _transaction);
            for (int i = 0; i < parameters.Length; i++)
            {
                command.Parameters.AddWithValue(names[i], parameters[i] ?? DBNull.Value);
            }
            return command;
        }
    }

    /// <summary>The base of the factories that read and write entities: they set an added entity's ID and keep the cache right.</summary>
    public abstract class FrameworkFactoryBase
    {
        protected static void UpdateEntity(IEntity entity, int newId)
        {
            ((EntityBase)entity).ID = newId;
            UpdateEntity(entity);
        }

        protected static void UpdateEntity(IEntity entity)
        {
            Cache.CacheHandler.Instance.RemoveCachedObject(entity);
        }

        protected static void RemoveEntity(IEntity entity)
        {
            Cache.CacheHandler.Instance.RemoveCachedObject(entity);
        }
    }
}

namespace EPiServer.Common.Cache
{
    public interface ICacheable
    {
        string[] CacheKey { get; }
    }

    /// <summary>Objects cached under keys of several parts; removing a key removes every key that starts with it.</summary>
    public class CacheHandler
    {
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        public static readonly CacheHandler Instance = new CacheHandler();

        private static string Join(string[] key) { return string.Join("\u001f", key) + "\u001f"; }

        /// <summary>The object cached under the key, or else what the delegate returns for the arguments (cached when not null).</summary>
        public object GetCachedObject(Delegate getter, object[] args, string[] cacheKey)
        {
            string key = Join(cacheKey);
            lock (_cache)
            {
                object value;
                if (_cache.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            object result = getter.DynamicInvoke(args);
            if (result != null)
            {
                lock (_cache)
                {
                    _cache[key] = result;
                }
            }
            return result;
        }

        public void RemoveCachedObject(string[] cacheKey)
        {
            string key = Join(cacheKey);
            lock (_cache)
            {
                foreach (var stale in _cache.Keys.Where(k => k.StartsWith(key, StringComparison.Ordinal)).ToList())
                {
                    _cache.Remove(stale);
                }
            }
        }

        /// <summary>Removes the entity under its own key and every cached copy of it.</summary>
        public void RemoveCachedObject(IEntity entity)
        {
            var cacheable = entity as ICacheable;
            if (cacheable != null && cacheable.CacheKey != null)
            {
                RemoveCachedObject(cacheable.CacheKey);
            }
            lock (_cache)
            {
                foreach (var stale in _cache.Where(p => p.Value is IEntity && p.Value.GetType() == entity.GetType() && ((IEntity)p.Value).ID == entity.ID).Select(p => p.Key).ToList())
                {
                    _cache.Remove(stale);
                }
            }
        }
    }
}

namespace EPiServer.Common
{
    public static class EntityValidator
    {
        public static bool IsValidId(int id)
        {
            return id > 0;
        }

        public static void ValidateIsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>The entity must have been stored (have an ID).</summary>
        public static void ValidateIsCommittedEntity(IEntity entity, string name)
        {
            ValidateIsNotNull(entity, name);
            if (!IsValidId(entity.ID))
            {
                throw new ArgumentException("The entity has not been stored yet.", name);
            }
        }
    }
}

namespace EPiServer.Common.Exceptions
{
    public class FrameworkException : Exception
    {
        public FrameworkException(string message) : base(message) { }
        public FrameworkException(string message, Exception inner) : base(message, inner) { }
    }
}
