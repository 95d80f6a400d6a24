/// <summary>
/// Whether a call-to-action banner may be shown now. Implementations need a public parameterless
/// constructor, since they are created by type name.
/// </summary>
public interface CTACondition
{
    bool CheckCondition();
}
