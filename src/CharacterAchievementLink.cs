using UnityEngine;
using SweetMeat;

public class CharacterAchievementLink : MonoBehaviour {

    private void OnEnable() {
        // Shared through Achievements, so the most recently enabled character is the one it sees.
        Achievements.characterController = GetComponent<CharacterController>();
        var onDeadListener = GetComponent<CharacterController>().OnDead;
        onDeadListener.AddListener(Achievements.CharacterDead);

        var onDeadUpdateListener = GetComponent<CharacterController>().OnDeadUpdate;
        onDeadUpdateListener.AddListener(Achievements.CharacterDeadUpdate);
    }

    /// <summary>
    /// Removes exactly the handlers OnEnable added, so re-enabling does not stack duplicate
    /// handlers.
    /// </summary>
    private void OnDisable() {
        var onDeadListener = GetComponent<CharacterController>().OnDead;
        onDeadListener.RemoveListener(Achievements.CharacterDead);

        var onDeadUpdateListener = GetComponent<CharacterController>().OnDeadUpdate;
        onDeadUpdateListener.RemoveListener(Achievements.CharacterDeadUpdate);
    }
}
