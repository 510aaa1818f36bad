/*
 * Names the three kinds of output a premium batch can produce.
 */
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public enum PremiumBatchKind
{
    Techo,
    Diff,
    Monthly
}
