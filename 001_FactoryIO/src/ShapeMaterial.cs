/// <summary>
/// What a shape is made of, as sensors and machines tell it; the values stay below 32 because sensors keep a set
/// of them as bits.
/// </summary>
public enum ShapeMaterial
{
    none,
    plasticProductBase,
    plasticProductLid,
    metalProductBase,
    metalProductLid,
    plasticRawMaterial,
    metalRawMaterial,
    mirror,
    button,
    receiver,
    slope,
    synchronismChecker,
    tank
}
