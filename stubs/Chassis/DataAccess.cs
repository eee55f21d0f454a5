// Stand-in for the in-house chassis: database connection settings, bound from the "Database" section.
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.DataAccess
{
    public interface IDatabaseConfig
    {
        IEnumerable<ConnectionData> Connections { get; }
    }

    public class ConnectionData
    {
        public string Name { get; set; }

        public string DataBase { get; set; }

        public string Server { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    internal sealed class DatabaseConfig : IDatabaseConfig
    {
        public List<ConnectionData> Connections { get; set; }

        IEnumerable<ConnectionData> IDatabaseConfig.Connections => this.Connections ?? Enumerable.Empty<ConnectionData>();
    }
}
