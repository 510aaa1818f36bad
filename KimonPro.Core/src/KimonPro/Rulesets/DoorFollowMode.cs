namespace KimonPro.Rulesets;

/// <summary>八門が九星に従う動き方。</summary>
public enum DoorFollowMode
{
    /// <summary>宮リング 1→8→3→4→9→2→7→6 の順送り。</summary>
    RigidRing,
    /// <summary>陰遁時に逆行する。</summary>
    ReverseInYin,
}
