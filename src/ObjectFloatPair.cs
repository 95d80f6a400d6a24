/*
 * Serializable GameObject and float pair for Unity inspector fields.
 */
using UnityEngine;

[System.Serializable]
public class ObjectFloatPair : Pair<GameObject, float> {

    public ObjectFloatPair(GameObject first, float second) : base(first, second) {

    }

}
