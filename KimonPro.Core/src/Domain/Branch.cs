/*
 * Twelve branches with implicit values 0 (Ne) through 11 (I).
 */
namespace KimonPro.Core.Domain;

/// <summary>地支。Ne=子、Ushi=丑、Tora=寅、U=卯、Tatsu=辰、Mi=巳、Uma=午、Hitsuji=未、Saru=申、Tori=酉、Inu=戌、I=亥。</summary>
public enum Branch
{
    Ne, Ushi, Tora, U, Tatsu, Mi, Uma, Hitsuji, Saru, Tori, Inu, I,
}
