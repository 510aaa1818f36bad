/*
 * Identifies one client by display name, customer id and birth date.
 */
namespace KimonPro.Application.Compatibility;

public sealed record KimonCompatibilityPerson(string DisplayName, string CustomerId, DateOnly BirthDate);
