/// <summary>
/// Integer indices 0 to 8 naming nine body parts: two head, three torso, two arm and two leg.
/// </summary>
public class BodyParts {
	public const int UPPER_HEAD = 0;
	public const int LOWER_HEAD = 1;
	public const int UPPER_TORSO = 2;
	public const int MID_TORSO = 3;
	public const int LOWER_TORSO = 4;
	public const int LEFT_ARM = 5;
	public const int RIGHT_ARM = 6;
	public const int LEFT_LEG = 7;
	public const int RIGHT_LEG = 8;
}
