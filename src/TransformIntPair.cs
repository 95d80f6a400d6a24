/*
 * Serializable Transform and int pair for Unity inspector fields.
 */
using UnityEngine;

[System.Serializable]
public class TransformIntPair : Pair<Transform, int> {

    public TransformIntPair(Transform first, int second) : base(first, second) {

    }
}
