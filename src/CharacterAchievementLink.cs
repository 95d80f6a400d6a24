/*
 * Hooks Achievements onto the sibling CharacterController while this component is enabled, sharing
 * the controller and its death events.
 */
using UnityEngine;
using SweetMeat;

public class CharacterAchievementLink : MonoBehaviour {

    private void OnEnable() {
        Achievements.characterController = GetComponent<CharacterController>();
        GetComponent<CharacterController>().OnDead.AddListener(Achievements.CharacterDead);
        GetComponent<CharacterController>().OnDeadUpdate.AddListener(Achievements.CharacterDeadUpdate);
    }

    private void OnDisable() {
        // Unsubscribing mirrors OnEnable, but Achievements.characterController is not cleared
        // here.
        GetComponent<CharacterController>().OnDead.RemoveListener(Achievements.CharacterDead);
        GetComponent<CharacterController>().OnDeadUpdate.RemoveListener(Achievements.CharacterDeadUpdate);
    }
}
