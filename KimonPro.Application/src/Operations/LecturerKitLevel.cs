/*
 * Names the two difficulty levels a lecturer kit can target.
 */
namespace KimonPro.Application.Operations;

public enum LecturerKitLevel
{
    Beginner,
    Intermediate
}
