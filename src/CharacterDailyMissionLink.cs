/*
 * Copies the character's latest body and movement states into static fields of
 * SweetMeat.DailyMission and forwards integer distance updates from the serialized
 * PlayerGameplayStatus to DailyMission.UpdateDistance. Subscriptions are added in OnEnable and
 * removed in OnDisable; Awake fetches the CharacterController on this object first.
 */
using UnityEngine;

public class CharacterDailyMissionLink : MonoBehaviour {
    private CharacterController controller;

    [SerializeField] private PlayerGameplayStatus playerGameplayStatus;

    private void Awake() {
        controller = GetComponent<CharacterController>();
    }

    private void OnEnable() {
        controller.changeBodyStateListeners += CharacterBodyStateMachineChangedState;
        controller.changeMovementStateListeners += CharacterMovementStateMachineChangedState;
        playerGameplayStatus.intDistanceListeners += SweetMeat.DailyMission.UpdateDistance;
    }

    private void OnDisable() {
        controller.changeBodyStateListeners -= CharacterBodyStateMachineChangedState;
        controller.changeMovementStateListeners -= CharacterMovementStateMachineChangedState;
        playerGameplayStatus.intDistanceListeners -= SweetMeat.DailyMission.UpdateDistance;
    }

    /// <summary>
    /// Only the new state is kept; the previous one is ignored.
    /// </summary>
    public void CharacterBodyStateMachineChangedState(CharacterBodyStateMachine oldState, CharacterBodyStateMachine newState) {
        SweetMeat.DailyMission.characterBodyState = newState;
    }

    public void CharacterMovementStateMachineChangedState(CharacterMovementStateMachine oldState, CharacterMovementStateMachine newState) { 
        SweetMeat.DailyMission.characterMovementState = newState;
    }
}
