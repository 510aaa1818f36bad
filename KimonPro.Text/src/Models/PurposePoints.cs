/*
 * Immutable record of six strings, one each from Work to Travel.
 */
namespace KimonPro.Text.Models;

public sealed record PurposePoints(
    string Work,
    string Money,
    string Love,
    string Health,
    string Relationship,
    string Travel);
