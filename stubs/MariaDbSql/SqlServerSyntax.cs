/*
 * Stand-in glue for SQL Server: an EF6 command interceptor, registered in Web.config, that lets
 * MariaDB (which replaces SQL Server here) run SQL written for SQL Server with the same meaning.
 * In queries that name [dbo]. tables (GetAllStat's, run as a reader) it drops the [dbo]. prefix,
 * turns [name] quoting into `name`, GETDATE() - N (N days ago) into NOW() - INTERVAL N DAY and
 * GETDATE() into NOW().
 */
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Text.RegularExpressions;

namespace MariaDbSql
{
    public class SqlServerSyntax : DbCommandInterceptor
    {
        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            Rewrite(command);
        }

        static void Rewrite(DbCommand command)
        {
            string sql = command.CommandText;
            if (sql == null || sql.IndexOf("[dbo].", System.StringComparison.OrdinalIgnoreCase) < 0)
                return;
            sql = Regex.Replace(sql, @"\[dbo\]\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"GETDATE\(\)\s*-\s*(\d+)", "(NOW() - INTERVAL $1 DAY)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"GETDATE\(\)", "NOW()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\[(\w+)\]", "`$1`");
            command.CommandText = sql;
        }
    }
}
