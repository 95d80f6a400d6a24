/*
 * Serializable GameObject and int pair; ChunkObject reads them as prefab and weight.
 */
using UnityEngine;

[System.Serializable]
public class ObjectIntPair : Pair<GameObject, int> {

    public ObjectIntPair(GameObject first, int second) : base(first, second) {

    }
}
