/// <summary>
/// The avatar types; their names are the avatar type strings.
/// </summary>
public enum AvatarType
{
    BEAR,
    CAT,
    DOG,
    FROG,
    OWL
}
