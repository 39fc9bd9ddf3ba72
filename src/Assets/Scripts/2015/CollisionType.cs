/// <summary>
/// Seven collision types, numbered 0 to 6 in declared order, Brick first.
/// </summary>
public enum CollisionType
{
    Brick,
    Metal,
    Wood,
    Grass,
    Straw,
    NotMulti,
    Concrete
}
