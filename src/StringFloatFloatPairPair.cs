/// <summary>
/// Serializable Pair of a string and a FloatFloatPair, both handed to the base constructor.
/// </summary>
[System.Serializable]
public class StringFloatFloatPairPair : Pair<string,FloatFloatPair> {
	public StringFloatFloatPairPair(string first, FloatFloatPair second) : base(first, second) {}
}
