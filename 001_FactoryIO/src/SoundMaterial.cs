/// <summary>
/// What a body sounds like when it hits another; the collision sounds are chosen per pair, which is ordered by
/// these values.
/// </summary>
public enum SoundMaterial
{
    none,
    cardboard,
    wood,
    plastic,
    metal,
    rubber
}
