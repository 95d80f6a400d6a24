/// <summary>
/// What a call-to-action banner does when tapped. Implementations need a public parameterless
/// constructor, since banners create them by type name.
/// </summary>
public interface CTAAction
{
    void Activate(string data);
}
