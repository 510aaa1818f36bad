// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

/// <summary>
/// 顧客と鑑定記録を暗号化 SQLite に保存する。鑑定記録は顧客の削除と一緒に消える（ON DELETE CASCADE）。
/// 日時は UTC の往復形式で保存するので、文字列の並びがそのまま時刻の並びになる。
/// </summary>
public sealed class SqliteCustomerRepository(ISqliteConnectionFactory connections) : ICustomerRepository
{
    public Task EnsureSchemaAsync(CancellationToken cancellationToken) =>
        SqliteValues.ExecuteAsync(connections, """
            CREATE TABLE IF NOT EXISTS customers (
                customer_id  TEXT PRIMARY KEY,
                display_name TEXT NOT NULL,
                kana         TEXT NOT NULL DEFAULT '',
                birth_date   TEXT NOT NULL,
                birth_time   TEXT NULL,
                gender       INTEGER NOT NULL DEFAULT 0,
                contact      TEXT NOT NULL DEFAULT '',
                memo         TEXT NOT NULL DEFAULT '',
                created_at   TEXT NOT NULL,
                updated_at   TEXT NOT NULL
            );
            CREATE TABLE IF NOT EXISTS reading_sessions (
                session_id    TEXT PRIMARY KEY,
                customer_id   TEXT NOT NULL REFERENCES customers(customer_id) ON DELETE CASCADE,
                rule_set_id   TEXT NOT NULL DEFAULT '',
                theme         TEXT NOT NULL DEFAULT '',
                question      TEXT NOT NULL DEFAULT '',
                chart_summary TEXT NOT NULL DEFAULT '',
                reading_text  TEXT NOT NULL DEFAULT '',
                output_path   TEXT NOT NULL DEFAULT '',
                memo          TEXT NOT NULL DEFAULT '',
                created_at    TEXT NOT NULL
            );
            CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer_created
                ON reading_sessions (customer_id, created_at DESC);
            """, cancellationToken);

    public async Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken cancellationToken)
    {
        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT c.customer_id, c.display_name, c.kana, c.birth_date, c.birth_time, c.gender, c.updated_at,
                   (SELECT s.theme FROM reading_sessions s
                     WHERE s.customer_id = c.customer_id
                     ORDER BY s.created_at DESC, s.rowid DESC LIMIT 1) AS last_theme
              FROM customers c
             WHERE $keyword = ''
                OR c.display_name LIKE $pattern ESCAPE '\'
                OR c.kana LIKE $pattern ESCAPE '\'
             ORDER BY c.updated_at DESC, c.rowid DESC
             LIMIT $limit OFFSET $offset;
            """;
        var keyword = (query.Keyword ?? "").Trim();
        command.Parameters.AddWithValue("$keyword", keyword);
        command.Parameters.AddWithValue("$pattern", SqliteValues.ContainsPattern(keyword));
        command.Parameters.AddWithValue("$limit", query.Limit > 0 ? query.Limit : -1);
        command.Parameters.AddWithValue("$offset", Math.Max(0, query.Offset));

        var items = new List<CustomerListItemDto>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            items.Add(new CustomerListItemDto(
                reader.GetString(0), reader.GetString(1), reader.GetString(2), SqliteValues.ReadDate(reader, 3),
                SqliteValues.ReadTime(reader, 4), (Gender)reader.GetInt32(5),
                SqliteValues.ReadNullableString(reader, 7), SqliteValues.ReadTimestamp(reader, 6)));
        }

        return items;
    }

    public async Task<CustomerListItemDto> CreateAsync(CreateCustomerRequest request, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        var customer = new CustomerListItemDto(
            "C-" + Guid.NewGuid().ToString("N"), request.DisplayName.Trim(), (request.Kana ?? "").Trim(),
            request.BirthDate, request.BirthTime, request.Gender, null, now);

        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO customers (customer_id, display_name, kana, birth_date, birth_time, gender, contact, memo, created_at, updated_at)
            VALUES ($id, $name, $kana, $birthDate, $birthTime, $gender, $contact, $memo, $now, $now);
            """;
        command.Parameters.AddWithValue("$id", customer.CustomerId);
        command.Parameters.AddWithValue("$name", customer.DisplayName);
        command.Parameters.AddWithValue("$kana", customer.Kana);
        command.Parameters.AddWithValue("$birthDate", SqliteValues.Date(customer.BirthDate));
        command.Parameters.AddWithValue("$birthTime", SqliteValues.Time(customer.BirthTime));
        command.Parameters.AddWithValue("$gender", (int)customer.Gender);
        command.Parameters.AddWithValue("$contact", request.Contact ?? "");
        command.Parameters.AddWithValue("$memo", request.Memo ?? "");
        command.Parameters.AddWithValue("$now", SqliteValues.Timestamp(now));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        return customer;
    }

    public async Task DeleteAsync(string customerId, CancellationToken cancellationToken)
    {
        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM customers WHERE customer_id = $id;";
        command.Parameters.AddWithValue("$id", customerId);
        if (await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
        {
            throw new KeyNotFoundException("顧客が見つかりません: " + customerId);
        }
    }

    public async Task AddSessionAsync(CreateReadingSessionRequest request, CancellationToken cancellationToken)
    {
        var now = SqliteValues.Timestamp(DateTimeOffset.UtcNow);
        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        await using (var insert = connection.CreateCommand())
        {
            insert.Transaction = transaction;
            insert.CommandText = """
                INSERT INTO reading_sessions
                       (session_id, customer_id, rule_set_id, theme, question, chart_summary, reading_text, output_path, memo, created_at)
                VALUES ($id, $customerId, $ruleSetId, $theme, $question, $chartSummary, $readingText, $outputPath, $memo, $createdAt);
                """;
            insert.Parameters.AddWithValue("$id", "S-" + Guid.NewGuid().ToString("N"));
            insert.Parameters.AddWithValue("$customerId", request.CustomerId);
            insert.Parameters.AddWithValue("$ruleSetId", request.RuleSetId ?? "");
            insert.Parameters.AddWithValue("$theme", request.Theme ?? "");
            insert.Parameters.AddWithValue("$question", request.Question ?? "");
            insert.Parameters.AddWithValue("$chartSummary", request.ChartSummary ?? "");
            insert.Parameters.AddWithValue("$readingText", request.ReadingText ?? "");
            insert.Parameters.AddWithValue("$outputPath", request.OutputPath ?? "");
            insert.Parameters.AddWithValue("$memo", request.Memo ?? "");
            insert.Parameters.AddWithValue("$createdAt", now);
            await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        await using (var touch = connection.CreateCommand())
        {
            touch.Transaction = transaction;
            touch.CommandText = "UPDATE customers SET updated_at = $updatedAt WHERE customer_id = $customerId;";
            touch.Parameters.AddWithValue("$updatedAt", now);
            touch.Parameters.AddWithValue("$customerId", request.CustomerId);
            await touch.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<ReadingSessionDto>> ListSessionsAsync(string customerId, int limit, CancellationToken cancellationToken)
    {
        await using var connection = await connections.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT rule_set_id, theme, created_at FROM reading_sessions
             WHERE customer_id = $customerId
             ORDER BY created_at DESC, rowid DESC
             LIMIT $limit;
            """;
        command.Parameters.AddWithValue("$customerId", customerId);
        command.Parameters.AddWithValue("$limit", limit > 0 ? limit : -1);

        var sessions = new List<ReadingSessionDto>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            sessions.Add(new ReadingSessionDto(reader.GetString(0), reader.GetString(1), SqliteValues.ReadTimestamp(reader, 2)));
        }

        return sessions;
    }
}
