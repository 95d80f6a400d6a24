using System.Collections.Generic;

namespace SweetMeat
{
    /// <summary>
    /// How the runner moves, from the title data: speeds in m/s, the speed ramp, jumps and fall
    /// gravity, and one entry per body state in statesInfos ("Normal", "OneLeg", "NoLegs",
    /// "Creeping", "CreepingNoArms").
    /// </summary>
    public class MovementInfo
    {
        public float InitialAnimationTimeScale = 1f;
        public float MaxAnimationTimeScale = 2f;
        public float InitialSpeed = 6f;
        public float MaxSpeed = 12f;
        public float MaxSpeedInSeconds = 60f;
        public float JumpForce = 10f;
        public float FallGravityScale = 2f;
        public float LongJumpForceRatio = 0.03f;
        public float LongJumpTimeout = 0.3f;
        public Dictionary<string, BodyStateMovementInfo> statesInfos = new Dictionary<string, BodyStateMovementInfo>();
    }
}
