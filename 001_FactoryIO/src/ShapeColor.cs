/// <summary>
/// The colour of an item's shape, as the vision sensor tells it.
/// </summary>
public enum ShapeColor
{
    none,
    blue,
    green,
    metal
}
