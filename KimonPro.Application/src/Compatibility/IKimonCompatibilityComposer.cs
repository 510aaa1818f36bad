/*
 * Defines composing a compatibility document from a two-person request.
 */
namespace KimonPro.Application.Compatibility;

public interface IKimonCompatibilityComposer
{
    KimonCompatibilityDocument Compose(KimonCompatibilityRequest request);
}
