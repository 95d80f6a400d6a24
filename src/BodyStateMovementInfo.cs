/// <summary>
/// Movement settings of one body state. Without ContinuousStep the body is pushed only on the
/// run animation's step event.
/// </summary>
public class BodyStateMovementInfo
{
    public float SpeedMultiplier = 1f;
    public float JumpForceMultiplier = 1f;
    public bool ContinuousStep = true;
}
