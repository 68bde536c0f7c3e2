// Stand-in for the maker's framework: the NHibernate set-up over a SQLite database file, with the
// one session the program keeps.
using System.Data.Common;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.Attributes;
using NHibernate.Tool.hbm2ddl;

namespace JalvaTor.Framework.dao.factory
{
    public static class DaoFactory
    {
        private static ISessionFactory sessionFactory;
        private static ISession session;

        /// <summary>
        /// Maps the framework's models and those of the given assemblies, creates the schema when
        /// the database file does not exist yet and opens the session.
        /// </summary>
        public static void Init(string databaseFile, params Assembly[] mappedAssemblies)
        {
            bool createSchema = !File.Exists(databaseFile);
            Configuration cfg = new Configuration();
            cfg.DataBaseIntegration(db =>
            {
                db.Dialect<SQLiteDialect>();
                db.Driver<SqliteDriver>();
                db.ConnectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString();
                db.KeywordsAutoImport = Hbm2DDLKeyWords.None;
            });
            cfg.AddInputStream(HbmSerializer.Default.Serialize(typeof(DaoFactory).Assembly));
            foreach (Assembly assembly in mappedAssemblies)
                cfg.AddInputStream(HbmSerializer.Default.Serialize(assembly));
            if (createSchema)
                new SchemaExport(cfg).Create(false, true);
            if (session != null)
                session.Dispose();
            if (sessionFactory != null)
                sessionFactory.Dispose();
            sessionFactory = cfg.BuildSessionFactory();
            session = sessionFactory.OpenSession();
        }

        public static ISession GetSession()
        {
            return session;
        }
    }

    /// <summary>NHibernate driver for Microsoft.Data.Sqlite.</summary>
    public class SqliteDriver : ReflectionBasedDriver
    {
        public SqliteDriver()
            : base("Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite.SqliteConnection", "Microsoft.Data.Sqlite.SqliteCommand")
        {
        }

        public override bool UseNamedPrefixInSql { get { return true; } }
        public override bool UseNamedPrefixInParameter { get { return true; } }
        public override string NamedPrefix { get { return "@"; } }
        public override bool SupportsMultipleOpenReaders { get { return false; } }

        public override DbConnection CreateConnection()
        {
            SqliteConnection connection = (SqliteConnection) base.CreateConnection();
            // SQLite's own lower() folds ASCII only; ignore-case filters compare Cyrillic text.
            connection.CreateFunction("lower", (string text) => text == null ? null : text.ToLowerInvariant());
            return connection;
        }
    }
}
