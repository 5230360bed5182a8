using Brarovo.Card.Domain.BO.Mapping;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;
using NHibernate.Transaction;
using Npgsql;
using Environment = NHibernate.Cfg.Environment;

namespace Brarovo.Card.Domain
{
    /// <summary>Builds the NHibernate session factory on PostgreSQL and brings the schema up to date.</summary>
    public static class Database
    {
        public static ISessionFactory Open(string connectionString)
        {
            var configuration = new Configuration();
            configuration.DataBaseIntegration(db =>
            {
                db.Dialect<PostgreSQL83Dialect>();
                db.Driver<NpgsqlDriver>();
                // Transactions are the session manager's own: an ambient System.Transactions one (which
                // WCF may leave on a pool thread) is not joined.
                db.ConnectionString = new NpgsqlConnectionStringBuilder(connectionString) { Enlist = false }.ToString();
                db.KeywordsAutoImport = Hbm2DDLKeyWords.AutoQuote;
            });
            configuration.SetProperty(Environment.TransactionStrategy, typeof(AdoNetTransactionFactory).AssemblyQualifiedName);
            configuration.AddMapping(MappingFactory.Create());
            new SchemaUpdate(configuration).Execute(false, true);
            ISessionFactory factory = configuration.BuildSessionFactory();
            using (ISession session = factory.OpenSession())
            {
                session.CreateSQLQuery("create sequence if not exists revision_seq").ExecuteUpdate();
            }
            return factory;
        }
    }
}
