/// <summary>
/// FIRE is 0, the enum's default value.
/// </summary>
public enum BurnTypes
{
    FIRE,
    ACID
}
