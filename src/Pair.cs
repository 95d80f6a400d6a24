/*
 * Serializable holder of two public fields that compares by value. Both fields are compared with
 * object.Equals, so two null fields count as equal.
 */
using UnityEngine;

[System.Serializable]
public class Pair<F, S> {
    [SerializeField]
    public F first;
    [SerializeField]
    public S second;

    public Pair(F first, S second) {
        this.first = first;
        this.second = second;
    }

    public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) {
            return false;
        }
        // The as cast also accepts subclasses, so an ObjectIntPair can equal a Pair<GameObject,
        // int> holding the same values.
        var other = obj as Pair<F, S>;
        if (other == null) {
            return false;
        }
        return Equals(other);
    }

    bool Equals(Pair<F, S> other) {
        return object.Equals(this.first, other.first) &&
            object.Equals(this.second, other.second);
    }
}
