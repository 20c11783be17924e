// Stand-in for the endpoint agent service, not the agent: writes the detection-log SQLite files
// whose paths it sends to the console, for a detection-log request and for a manual scan that
// found threats.
using Microsoft.Data.Sqlite;
using UiBridge;

namespace AgentStandIn;

internal static class DetectionLogFile
{
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "UiBridge.DetectionLogs");

    // The tables of the console's EvdeVia.Models.DetectionLogDbContext: one per set, a column per
    // entity property, enums as their numbers. The tests read a written file back through it.
    private const string Schema = """
        CREATE TABLE AntiMalwareLogSet (Id INTEGER PRIMARY KEY, TraceId TEXT NOT NULL, Time INTEGER NOT NULL,
            SecurityThreat TEXT NOT NULL, Path TEXT NOT NULL, Result INTEGER NOT NULL);
        CREATE TABLE WebReputationLogSet (Id INTEGER PRIMARY KEY, Time INTEGER NOT NULL, Target TEXT NOT NULL,
            RiskLevel INTEGER NOT NULL, Path TEXT NOT NULL, Result INTEGER NOT NULL);
        CREATE TABLE FirewallLogSet (Id INTEGER PRIMARY KEY, Time INTEGER NOT NULL, RemoteHost TEXT NOT NULL,
            Direction INTEGER NOT NULL, Rule INTEGER NOT NULL, Result INTEGER NOT NULL);
        CREATE TABLE DeviceControlLogSet (Id INTEGER PRIMARY KEY, Time INTEGER NOT NULL, Device INTEGER NOT NULL,
            Target TEXT NOT NULL, AccessedBy TEXT NOT NULL, Permission INTEGER NOT NULL);
        """;

    /// <summary>
    /// The state's entries of one detection type, with their ages turned into times.
    /// </summary>
    public static string WriteLogs(AgentState state, DetectionType type)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return Write((connection, transaction) =>
        {
            switch (type)
            {
                case DetectionType.AntiMalware:
                    foreach (var e in state.AntiMalwareLogs)
                    {
                        Insert(connection, transaction, "INSERT INTO AntiMalwareLogSet (TraceId, Time, SecurityThreat, Path, Result) VALUES ('', $0, $1, $2, $3)",
                               now - e.AgeSeconds, e.SecurityThreat, e.Path, (int)e.Result);
                    }
                    break;
                case DetectionType.WebReputation:
                    foreach (var e in state.WebReputationLogs)
                    {
                        Insert(connection, transaction, "INSERT INTO WebReputationLogSet (Time, Target, RiskLevel, Path, Result) VALUES ($0, $1, $2, $3, $4)",
                               now - e.AgeSeconds, e.Target, (int)e.RiskLevel, e.Path, (int)e.Result);
                    }
                    break;
                case DetectionType.Firewall:
                    foreach (var e in state.FirewallLogs)
                    {
                        Insert(connection, transaction, "INSERT INTO FirewallLogSet (Time, RemoteHost, Direction, Rule, Result) VALUES ($0, $1, $2, $3, $4)",
                               now - e.AgeSeconds, e.RemoteHost, (int)e.Direction, (int)e.Rule, (int)e.Result);
                    }
                    break;
                case DetectionType.DeviceControl:
                    foreach (var e in state.DeviceControlLogs)
                    {
                        Insert(connection, transaction, "INSERT INTO DeviceControlLogSet (Time, Device, Target, AccessedBy, Permission) VALUES ($0, $1, $2, $3, $4)",
                               now - e.AgeSeconds, (int)e.Device, e.Target, e.AccessedBy, (int)e.Permission);
                    }
                    break;
            }
        });
    }

    /// <summary>
    /// A scan's detections, tagged with its request id.
    /// </summary>
    public static string WriteScanDetections(string requestId, IEnumerable<(ThreatPattern Threat, string Path)> detections)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return Write((connection, transaction) =>
        {
            foreach (var (threat, path) in detections)
            {
                Insert(connection, transaction, "INSERT INTO AntiMalwareLogSet (TraceId, Time, SecurityThreat, Path, Result) VALUES ($0, $1, $2, $3, $4)",
                       requestId, now, threat.SecurityThreat, path, (int)threat.Result);
            }
        });
    }

    private static string Write(Action<SqliteConnection, SqliteTransaction> fill)
    {
        Directory.CreateDirectory(Folder);
        // A new file each time: the console may still have an earlier one open.
        string path = Path.Combine(Folder, $"{Guid.NewGuid()}.db");
        // Not pooled, so that the file is closed when this returns.
        using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        connection.Open();
        using var transaction = connection.BeginTransaction();
        using (var command = connection.CreateCommand())
        {
            command.Transaction = transaction;
            command.CommandText = Schema;
            command.ExecuteNonQuery();
        }
        fill(connection, transaction);
        transaction.Commit();
        return path;
    }

    private static void Insert(SqliteConnection connection, SqliteTransaction transaction, string sql, params object[] values)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++)
        {
            command.Parameters.AddWithValue($"${i}", values[i]);
        }
        command.ExecuteNonQuery();
    }
}
