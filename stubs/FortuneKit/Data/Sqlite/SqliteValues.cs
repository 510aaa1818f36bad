// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>日時・日付の保存形式（UTC の往復形式、yyyy-MM-dd、HH:mm:ss）と読み戻し。</summary>
internal static class SqliteValues
{
    public static string Timestamp(DateTimeOffset value) =>
        value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);

    public static DateTimeOffset ReadTimestamp(SqliteDataReader reader, int ordinal) =>
        DateTimeOffset.Parse(reader.GetString(ordinal), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

    public static string Date(DateOnly value) => value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public static DateOnly ReadDate(SqliteDataReader reader, int ordinal) =>
        DateOnly.ParseExact(reader.GetString(ordinal), "yyyy-MM-dd", CultureInfo.InvariantCulture);

    public static object Time(TimeOnly? value) =>
        value is { } time ? time.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : DBNull.Value;

    public static TimeOnly? ReadTime(SqliteDataReader reader, int ordinal) =>
        reader.IsDBNull(ordinal) ? null : TimeOnly.ParseExact(reader.GetString(ordinal), "HH:mm:ss", CultureInfo.InvariantCulture);

    public static string? ReadNullableString(SqliteDataReader reader, int ordinal) =>
        reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);

    /// <summary>LIKE の % と _ をそのままの文字として探すための書き換え（エスケープ文字は \）。</summary>
    public static string ContainsPattern(string keyword) =>
        "%" + keyword.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";

    /// <summary>接続を開き、SQL（表の用意など値を取らない文）を流す。</summary>
    public static async Task ExecuteAsync(ISqliteConnectionFactory connections, string sql, CancellationToken cancellationToken)
    {
        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
