global using System.Data;
global using GardeTro.Dal;
global using GardeTro.Dal.Security;
global using Npgsql;
using CALLAREL.Common.Modules.Security.Library;
using Microsoft.Extensions.DependencyInjection;

namespace GardeTro.DalPg;

/// <summary>
/// Base of the PostgreSQL data access classes: holds the connection string and runs SQL whose
/// values are always parameters. Each call opens its own connection, so an ambient
/// TransactionScope enlists it.
/// </summary>
public abstract class PgDal(string connectionString)
{
    /// <summary>SET clause part that gives a row a new concurrency token.</summary>
    protected const string NewToken = "last_changed = uuid_send(gen_random_uuid())";

    /// <summary>Ids of the roles of the login in parameter @login.</summary>
    protected const string RolesOf =
        "SELECT role_id FROM user_roles JOIN users USING (user_id) WHERE login_name = @login";

    protected string ConnectionString { get; set; } = connectionString;

    protected NpgsqlConnection Open()
    {
        var cn = new NpgsqlConnection(ConnectionString);
        cn.Open();
        return cn;
    }

    protected static NpgsqlCommand Command(NpgsqlConnection cn, string sql, params (string, object?)[] args)
    {
        var cmd = new NpgsqlCommand(sql, cn);
        foreach (var (name, value) in args)
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return cmd;
    }

    /// <summary>Pairs comma separated parameter names with their values.</summary>
    protected static (string, object?)[] Args(string names, params object?[] values) =>
        names.Split(',').Zip(values, (n, v) => (n, v)).ToArray();

    protected static List<T> Read<T>(NpgsqlCommand cmd, Func<NpgsqlDataReader, T> map)
    {
        using var rd = cmd.ExecuteReader();
        var list = new List<T>();
        while (rd.Read())
            list.Add(map(rd));
        return list;
    }

    protected List<T> Query<T>(string sql, Func<NpgsqlDataReader, T> map, params (string, object?)[] args)
    {
        using var cn = Open();
        using var cmd = Command(cn, sql, args);
        return Read(cmd, map);
    }

    protected int Execute(string sql, params (string, object?)[] args)
    {
        using var cn = Open();
        using var cmd = Command(cn, sql, args);
        return cmd.ExecuteNonQuery();
    }

    /// <summary>The first row; throws KeyNotFoundException when there is none.</summary>
    protected T Row<T>(string sql, Func<NpgsqlDataReader, T> map, params (string, object?)[] args) =>
        Query(sql, map, args) is [var first, ..] ? first : throw new KeyNotFoundException("No such row.");

    /// <summary>The first row of a token checked update; none means a stale or deleted row.</summary>
    protected T Checked<T>(string sql, Func<NpgsqlDataReader, T> map, params (string, object?)[] args) =>
        Query(sql, map, args) is [var first, ..] ? first
            : throw new DBConcurrencyException("The row was changed or deleted by someone else.");

    protected static T? Get<T>(NpgsqlDataReader r, int i) => r.IsDBNull(i) ? default : r.GetFieldValue<T>(i);

    /// <summary>Ends the active sessions of a login; returns how many ended.</summary>
    protected int EndSessions(string login) => Execute(
        "UPDATE running_sessions SET is_active = false WHERE is_active AND user_id IN " +
        "(SELECT user_id FROM users WHERE login_name = @login)", ("login", login));
}

/// <summary>
/// Registers the PostgreSQL data access classes.
/// </summary>
public static class DalPgServiceCollectionExtensions
{
    public static IServiceCollection AddGardeTroPostgres(this IServiceCollection services, string connectionString)
    {
        ArgumentException.ThrowIfNullOrEmpty(connectionString);
        var cs = connectionString;
        return services
            .AddTransient<IMenuCardDal>(_ => new MenuCardDal(cs))
            .AddTransient<IMenuCardJSONInfoDal>(_ => new MenuCardJSONInfoDal(cs))
            .AddTransient<IRoleDal>(_ => new RoleDal(cs))
            .AddTransient<IRoleTypeDal>(_ => new RoleTypeDal(cs))
            .AddTransient<IRoleMenuDal>(_ => new RoleMenuDal(cs))
            .AddTransient<IUserEditDal>(_ => new UserEditDal(cs))
            .AddTransient<IUserRoleDal>(_ => new UserRoleDal(cs))
            .AddTransient<IRunningSessionDal>(_ => new RunningSessionDal(cs))
            .AddTransient<IKillSessionDal>(_ => new KillSessionDal(cs))
            .AddTransient<IResetPasswordDal>(_ => new ResetPasswordDal(cs))
            .AddTransient<IMenuDal>(_ => new MenuDal(cs))
            .AddTransient<ISecurityPinDal>(_ => new SecurityPinDal(cs))
            .AddTransient<ICredentialValidatorDal>(_ => new CredentialValidatorDal(cs))
            .AddTransient<ILogoutValidatorDal>(_ => new LogoutValidatorDal(cs))
            .AddTransient<IResetPassAttrib, ResetPassAttrib>();
    }
}
