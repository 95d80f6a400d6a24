using System.Collections.ObjectModel;
using UnityEngine;

namespace SweetMeat
{
    /// <summary>
    /// Unlocks the achievements earned by dying. The character's dead events call the two handlers.
    /// </summary>
    public static class Achievements
    {
        public static CharacterController characterController;

        private static float deadTime;
        private static bool restInPeaceSent;

        /// <summary>
        /// Every death is one step of both death-count achievements. Dying with no arm and no leg left
        /// unlocks its own achievement.
        /// </summary>
        public static void CharacterDead()
        {
            deadTime = 0;
            restInPeaceSent = false;
            Backend.IncrementAchievement(AchievementsManager.DIE_10_TIMES, 1);
            Backend.IncrementAchievement(AchievementsManager.DIE_100_TIMES, 1);

            ReadOnlyCollection<bool> parts = characterController.BodyPartsActive;
            if (!parts[BodyParts.LEFT_ARM] && !parts[BodyParts.RIGHT_ARM] && !parts[BodyParts.LEFT_LEG] && !parts[BodyParts.RIGHT_LEG])
            {
                Backend.DispatchAchievement(AchievementsManager.DIE_WITHOUT_LIMBS);
            }
        }

        /// <summary>
        /// Runs every frame while the character is dead. Staying dead for five seconds of game time in
        /// one death unlocks the rest-in-peace achievement once for that death.
        /// </summary>
        public static void CharacterDeadUpdate()
        {
            deadTime += Time.deltaTime;
            if (deadTime >= 5 && !restInPeaceSent)
            {
                restInPeaceSent = true;
                Backend.DispatchAchievement(AchievementsManager.REST_IN_PEACE);
            }
        }
    }
}
