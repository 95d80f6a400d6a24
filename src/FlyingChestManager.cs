/*
 * Decides when to bring a flying chest out of the pool. Each threat activation from the
 * TerrainBuilder raises a threat count stored in PlayerPrefs. If no chest is out and none has been
 * collected this session, it also rolls whether to spawn and picks a target distance 2 to 14
 * ahead. Distance updates from PlayerGameplayStatus spawn the chest once that distance is reached,
 * and return it to the pool once the character is 15 units past it. Listeners are added in
 * OnEnable and removed in OnDisable.
 */
using SweetMeat;
using UnityEngine;
using WeltaTro;

public class FlyingChestManager : MonoBehaviour {

    [SerializeField] private GameObject characterGO;

    private TerrainBuilder terrainBuilder;
    private PlayerGameplayStatus playerGameplayStatus;

    private int chestNameHash;
    private int chestInstantiationDistance;

    private int currentDistance;

    private GameObject chest;
    private bool mustInstantiate;

    // Use this for initialization
    void Awake () {
        terrainBuilder = GetComponent<TerrainBuilder>();
        playerGameplayStatus = GetComponent<PlayerGameplayStatus>();
        chestNameHash = "flying-chest".GetHashCode();
    }

    private void OnEnable() {
        terrainBuilder.threatActivationListeners += ThreatActivated;
        playerGameplayStatus.intDistanceListeners += DistanceUpdated;
    }

    private void OnDisable() {
        terrainBuilder.threatActivationListeners -= ThreatActivated;
        playerGameplayStatus.intDistanceListeners -= DistanceUpdated;
    }

    private void DistanceUpdated(int distance) {
        currentDistance = distance;
        if (chest != null) {
            // A chest that is out takes priority, so no new spawn is checked until the current one
            // has been freed.
            if (characterGO.transform.position.x - chest.transform.position.x >= 15) {
                Pool.FreeInstance(chest);
                chest = null;
            }
        } else if (mustInstantiate && currentDistance >= chestInstantiationDistance) {
            chest = Pool.GetInstance(chestNameHash);
            FlyingChestController controller = chest.GetComponent<FlyingChestController>();
            // The chest spawns 10 units ahead of and 20 units above the character, moving 1%
            // faster than the character's actual speed.
            controller.Setup(characterGO.transform.position.x + 10, characterGO.transform.position.y + 20, characterGO.GetComponent<CharacterController>().ActualSpeed * 1.01f);
            mustInstantiate = false;
        }
    }

    private void ThreatActivated(Threat threat) {
        int threatsCount = PlayerPrefs.GetInt("threatsCount", 0);
        threatsCount++;
        PlayerPrefs.SetInt("threatsCount", threatsCount);
        // The stored count goes up even when no chest may spawn.
        if (Session.isChestCollected || chest != null) {
            return;
        }
        // The chance is threatsCount / 5, capped at 1. The first threat gives 0.2, and from the
        // fifth threat on a spawn is certain. A chest video must also be ready.
        mustInstantiate = Random.value <= Mathf.Min(threatsCount / 5.0f, 1) && Backend.IsChestVideoReady();
        // The integer Random.Range excludes its upper bound, so the gap ahead is 2 to 14.
        chestInstantiationDistance = currentDistance + Random.Range(2, 15);
    }
}
