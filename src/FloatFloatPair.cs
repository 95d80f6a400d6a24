/*
 * Serializable float pair that Unity can store in inspector fields.
 */
using UnityEngine;

[System.Serializable]
public class FloatFloatPair : Pair<float, float> {

    public FloatFloatPair(float first, float second) : base(first, second) {

    }

}
