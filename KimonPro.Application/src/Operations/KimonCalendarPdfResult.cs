/*
 * Outcome of writing a calendar PDF: its path, size, page count, time and message.
 */
using System;

namespace KimonPro.Application.Operations;

public sealed record KimonCalendarPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
