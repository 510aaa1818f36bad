// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Practice;

/// <summary>
/// 予約を暗号化 SQLite に保存し、売上を集計する。予約日時は UTC で保存し、月の区切りは現地時刻で数える。
/// </summary>
public sealed class SqlitePracticeRepository(ISqliteConnectionFactory connections) : IPracticeRepository
{
    private const string Columns = "appointment_id, customer_name, scheduled_at, fee, theme, status, memo";

    public Task EnsureSchemaAsync(CancellationToken cancellationToken) =>
        SqliteValues.ExecuteAsync(connections, """
            CREATE TABLE IF NOT EXISTS appointments (
                appointment_id TEXT PRIMARY KEY,
                customer_name  TEXT NOT NULL,
                scheduled_at   TEXT NOT NULL,
                fee            INTEGER NOT NULL DEFAULT 0,
                theme          TEXT NOT NULL DEFAULT '',
                status         TEXT NOT NULL DEFAULT '',
                memo           TEXT NOT NULL DEFAULT '',
                created_at     TEXT NOT NULL
            );
            CREATE INDEX IF NOT EXISTS ix_appointments_scheduled ON appointments (scheduled_at);
            """, cancellationToken);

    public async Task<AppointmentDto> CreateAsync(CreateAppointmentRequest request, CancellationToken cancellationToken)
    {
        var appointment = new AppointmentDto(
            "A-" + Guid.NewGuid().ToString("N"), request.CustomerName.Trim(), request.ScheduledAt, request.Fee,
            request.Theme ?? "", request.Status ?? "", request.Memo ?? "");

        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = $"""
            INSERT INTO appointments ({Columns}, created_at)
            VALUES ($id, $name, $scheduledAt, $fee, $theme, $status, $memo, $createdAt);
            """;
        command.Parameters.AddWithValue("$id", appointment.AppointmentId);
        command.Parameters.AddWithValue("$name", appointment.CustomerName);
        command.Parameters.AddWithValue("$scheduledAt", SqliteValues.Timestamp(appointment.ScheduledAt));
        command.Parameters.AddWithValue("$fee", appointment.Fee);
        command.Parameters.AddWithValue("$theme", appointment.Theme);
        command.Parameters.AddWithValue("$status", appointment.Status);
        command.Parameters.AddWithValue("$memo", appointment.Memo);
        command.Parameters.AddWithValue("$createdAt", SqliteValues.Timestamp(DateTimeOffset.UtcNow));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        return appointment;
    }

    /// <summary>登録の新しい順（同時刻は後から登録した方が先）。</summary>
    public async Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit, CancellationToken cancellationToken)
    {
        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = $"SELECT {Columns} FROM appointments ORDER BY created_at DESC, rowid DESC LIMIT $limit;";
        command.Parameters.AddWithValue("$limit", limit > 0 ? limit : -1);

        var items = new List<AppointmentDto>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            items.Add(new AppointmentDto(
                reader.GetString(0), reader.GetString(1), SqliteValues.ReadTimestamp(reader, 2).ToLocalTime(),
                reader.GetInt32(3), reader.GetString(4), reader.GetString(5), reader.GetString(6)));
        }

        return items;
    }

    public async Task<RevenueSummaryDto> GetSummaryAsync(DateTimeOffset now, CancellationToken cancellationToken)
    {
        var monthStart = LocalMonthStart(now, 0);
        var nextMonthStart = LocalMonthStart(now, 1);
        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT COUNT(CASE WHEN scheduled_at >= $monthStart AND scheduled_at < $nextMonthStart THEN 1 END),
                   COALESCE(SUM(CASE WHEN scheduled_at >= $monthStart AND scheduled_at < $nextMonthStart THEN fee END), 0),
                   COUNT(*),
                   COALESCE(SUM(fee), 0),
                   COUNT(CASE WHEN scheduled_at > $now THEN 1 END)
              FROM appointments;
            """;
        command.Parameters.AddWithValue("$monthStart", SqliteValues.Timestamp(monthStart));
        command.Parameters.AddWithValue("$nextMonthStart", SqliteValues.Timestamp(nextMonthStart));
        command.Parameters.AddWithValue("$now", SqliteValues.Timestamp(now));
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        await reader.ReadAsync(cancellationToken).ConfigureAwait(false);
        return new RevenueSummaryDto(reader.GetInt32(0), reader.GetInt64(1), reader.GetInt32(2), reader.GetInt64(3), reader.GetInt32(4));
    }

    public async Task<IReadOnlyList<MonthlyRevenueDto>> GetMonthlyAsync(DateTimeOffset now, int months, CancellationToken cancellationToken)
    {
        if (months <= 0)
        {
            return [];
        }

        var rangeStart = LocalMonthStart(now, 1 - months);
        var rangeEnd = LocalMonthStart(now, 1);
        var rows = new List<(DateTimeOffset ScheduledAt, long Fee)>();
        await using (var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false))
        await using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT scheduled_at, fee FROM appointments WHERE scheduled_at >= $from AND scheduled_at < $to;";
            command.Parameters.AddWithValue("$from", SqliteValues.Timestamp(rangeStart));
            command.Parameters.AddWithValue("$to", SqliteValues.Timestamp(rangeEnd));
            await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                rows.Add((SqliteValues.ReadTimestamp(reader, 0).ToLocalTime(), reader.GetInt64(1)));
            }
        }

        var result = new List<MonthlyRevenueDto>(months);
        for (var i = 1 - months; i <= 0; i++)
        {
            var start = LocalMonthStart(now, i).LocalDateTime;
            var inMonth = rows.Where(r => r.ScheduledAt.Year == start.Year && r.ScheduledAt.Month == start.Month).ToList();
            result.Add(new MonthlyRevenueDto(
                start.ToString("yyyy/MM", CultureInfo.InvariantCulture), inMonth.Count, inMonth.Sum(r => r.Fee)));
        }

        return result;
    }

    /// <summary>now の属する現地の月から monthOffset か月ずらした月の 1 日 0:00（現地時刻）。</summary>
    private static DateTimeOffset LocalMonthStart(DateTimeOffset now, int monthOffset)
    {
        var local = now.ToLocalTime();
        var first = new DateTime(local.Year, local.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(monthOffset);
        return new DateTimeOffset(first);
    }
}
