/*
 * Simulates one bee flying along a planned list of hive-local points, starting at the hive
 * entrance. Each Step call steers toward the current point, adds sine-based wind noise, caps speed
 * and moves. It then picks a travel state from the distance to that point, which decides braking
 * and when to move to the next point. Intermediate points are passed on the fly, plant points are
 * hovered at for a while, and slowdown points are braked into. When a slowdown point at the
 * entrance is held long enough, ShouldBeDespawned is set for the owner to remove the bee.
 */
using System;
using System.Linq;
using System.Numerics;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using RoamingBees.Utilities;

namespace RoamingBees.Particles
{
    public class InternalBeeParticle : IBeeParticle
    {
        /// <summary>
        /// Never stored; GetTravelState derives the state from the current distance on every call.
        /// </summary>
        enum TravelState
        {
            FastTraveling,
            Approaching,
            Hovering,
            IntermediateWaypoint,
            Idle
        }

        private readonly BeePlannedPathPoint[] path;
        /// <summary>
        /// Total simulated time; it drives the wing flap phase and the one-second hold at the
        /// entrance.
        /// </summary>
        private float totalDt = 0;
        private int currentTargetIndex = 0;

        public InternalBeeParticle(
            Vector3 beehiveEntrancePosition,
            Vector3 frontDirection,
            BeePlannedPathPoint[] path
        )
        {
            this.path = path;

            MaxSpeedTraveling = 2f;
            TargetSpeedApproaching = 0.3f;
            TargetSpeedHovering = 0.1f;
            TargetSpeedReturning = 0.02f;
            SpeedChangeTimeSeconds = 1f;
            IntermediateWaypointDistanceThreshold = 0.6f;
            ApproachingDistanceThreshold = 2.5f;
            HoverDistanceThreshold = 0.3f;
            BeehiveEntrancePosition = beehiveEntrancePosition;
            Position = beehiveEntrancePosition;
            // The bee leaves at 0.3 along the front direction plus 0.1 upward. It starts still if
            // no usable direction is given.
            Velocity = frontDirection.Length() > 0.01f
                ? (Vector3.Normalize(frontDirection) * 0.3f + Vector3.UnitY * 0.1f)
                : Vector3.Zero;
            DesiredTimeAtTarget = 4;
        }

        public float MaxSpeedTraveling { get; }
        public float TargetSpeedApproaching { get; }
        public float TargetSpeedHovering { get; }
        public float TargetSpeedReturning { get; }
        public float SpeedChangeTimeSeconds { get; }
        public float IntermediateWaypointDistanceThreshold { get; }
        public float ApproachingDistanceThreshold { get; }
        public float HoverDistanceThreshold { get; }
        public Vector3 BeehiveEntrancePosition { get; }
        public Vector3 Position { get; private set; }
        public Vector3 Velocity { get; private set; }
        public Vector3 AccelerationDirection { get; private set; }
        public float AccelerationMagnitude { get; private set; }
        /// <summary>
        /// Becomes null once the index walks past the last point. From then on the bee only drifts.
        /// </summary>
        public BeePlannedPathPoint? Target { get => currentTargetIndex < path.Length ? path[currentTargetIndex] : null; }
        public Vector3? NextTarget { get; private set; }
        public float TimeAtTarget { get; private set; }
        public float DesiredTimeAtTarget { get; }
        public bool ShouldBeDespawned { get; private set; }
        public int Ticks { get; private set; }

        public void Step(float dt, float windSpeed)
        {
            Ticks += 1;
            totalDt += dt;
            // Steering uses the position from before this step's movement.
            SetAccelerationTowardsTarget();
            if (AccelerationDirection.Length() > 0.1f)
            {
                // A zero direction is skipped so Normalize is never handed a zero vector. The
                // magnitude is limited to [0, 2].
                Velocity += Vector3.Normalize(AccelerationDirection) * dt * Math.Clamp(AccelerationMagnitude, 0f, 2f);
            }

            Config config = Config.Instance;
            // Noise strength moves linearly from the base to the maximum as wind speed goes from 0
            // to 1.
            float windNoise = config.BaseWindNoiseStrength + windSpeed * (config.MaxWindNoiseStrength - config.BaseWindNoiseStrength);
            var accelerationNoise = GetAccelerationNoise(windSpeed);
            if (accelerationNoise.Length() > 0.01f)
            {
                Velocity += Vector3.Normalize(accelerationNoise) * windNoise * dt;
            }

            if (Velocity.Length() > MaxSpeedTraveling)
            {
                Velocity = Vector3.Normalize(Velocity) * MaxSpeedTraveling;
            }
            Position += Velocity * dt;

            // With no target left, no state handling runs, so a bee whose path ends away from the
            // entrance is never flagged here.
            if (Target == null)
            {
                return;
            }

            var travelState = GetTravelState();
            // Intermediate points are passed within 0.6 blocks without slowing and without
            // hovering.
            if (travelState == TravelState.IntermediateWaypoint)
            {
                currentTargetIndex += 1;
                TimeAtTarget = 0;
                return;
            }

            if (travelState == TravelState.Hovering)
            {
                TimeAtTarget += dt;
                var isMovingAwayOrSideways = IsMovingAwayOrSideways();
                // At plant points the bee eases toward hover speed and moves on after the desired
                // time. At slowdown points it brakes twice as fast, down to 0 when off course, and
                // checks for the end of the trip.
                if (!Target.Value.IsSlowdown)
                {
                    DecreaseVelocityTowardsSpeed(isMovingAwayOrSideways ? TargetSpeedHovering / 1f : TargetSpeedHovering, dt);
                    HandleBeingAtPlantTarget();

                }
                else
                {
                    DecreaseVelocityTowardsSpeed(isMovingAwayOrSideways ? 0 : TargetSpeedHovering, dt * 2);
                    HandleEndOfJourney();
                }
            }

            if (travelState == TravelState.Approaching)
            {
                var isMovingAwayOrSideways = IsMovingAwayOrSideways();
                // Within 2.5 blocks the bee eases toward 0.3, or toward 0.02 for slowdown points,
                // and toward 0 when off course.
                var toApproachSpeed = Target.Value.IsSlowdown ? TargetSpeedReturning : TargetSpeedApproaching;
                DecreaseVelocityTowardsSpeed(isMovingAwayOrSideways ? 0 : toApproachSpeed, dt);
            }
        }

        public bool GetWingPhase()
        {
            // Flips every 1/16 s. At totalDt 0.07, 0.07 × 16 = 1.12 truncates to 1, which is odd,
            // so the result is false.
            return (int)(totalDt * 16f) % 2 == 0;
        }

        private void HandleEndOfJourney()
        {
            // Only reached from the hovering state, so Target is not null here.
            var targetDistance = Vector3.Distance(Target.Value.Position, Position);
            // Gets called often at the end when the bees move so slow it barely changes, switch to next target
            if (Target.Value.Position != BeehiveEntrancePosition && targetDistance < 0.1f && TimeAtTarget > 1)
            {
                currentTargetIndex += 1;
                TimeAtTarget = 0;
            }

            // Reached the hive entrance
            if (Target.Value.Position == BeehiveEntrancePosition && TimeAtTarget > 1 && Vector3.Distance(BeehiveEntrancePosition, Position) < 0.1f)
            {
                ShouldBeDespawned = true;
            }
        }

        private void HandleBeingAtPlantTarget()
        {
            // The entrance is never left by this path, so a bee parked there keeps hovering.
            if (TimeAtTarget <= DesiredTimeAtTarget || Target.Value.Position == BeehiveEntrancePosition)
            {
                return;
            }

            TimeAtTarget = 0;
            currentTargetIndex += 1;
        }

        private void DecreaseVelocityTowardsSpeed(float toSpeed, float dt)
        {
            var currentSpeed = Velocity.Length();
            if (currentSpeed < 0.01f)
            {
                return;
            }

            // Blends a fraction 2·dt of the gap each call while keeping the direction. At speed 2,
            // target 0.3 and dt 0.02, 2 + (−1.7 × 0.04) = 1.932.
            var fraction = Math.Clamp(dt * 2, 0, 1);
            var newSpeed = currentSpeed + (toSpeed - currentSpeed) * fraction;
            Velocity = Vector3.Normalize(Velocity) * newSpeed;
        }

        private bool IsMovingAwayOrSideways()
        {
            if (Target == null || Velocity.Length() < 0.01f)
            {
                return false;
            }

            var directionToTarget = Target.Value.Position - Position;
            if (directionToTarget.Length() < 0.01f)
            {
                return false;
            }
            var dirVelNorm = Vector3.Normalize(Velocity);
            var dirToTargetNorm = Vector3.Normalize(directionToTarget);
            // The dot is the cosine of the angle to the target. 0.97 is about 14° off course and
            // 0.6 about 53°.
            var dot = Vector3.Dot(dirVelNorm, dirToTargetNorm);

            if (Target.Value.IsSlowdown)
            {
                // We want the bees to fly away as soon as a tiny bit more slowdown would change course
                return dot < 0.97;
            }

            // Check if moving away from or perpendicular to target
            return dot < 0.6;
        }

        private void SetAccelerationTowardsTarget()
        {
            // Keep small idle circling acceleration while no target, unless they still are at the entrance
            var distanceTraveled = Vector3.Distance(BeehiveEntrancePosition, Position);
            // During the first second near the entrance the bee does not steer. It only keeps a
            // weak push along its current velocity.
            if (Target == null || ((totalDt <= 1) && distanceTraveled <= 0.1))
            {
                if (Velocity.LengthSquared() > 0.1)
                {
                    AccelerationDirection = Vector3.Normalize(Velocity);
                    AccelerationMagnitude = 0.01f;
                }

                return;
            }

            var directionToTarget = Target.Value.Position - Position;
            if (directionToTarget.Length() > 0.01f)
            {
                directionToTarget = Vector3.Normalize(directionToTarget);
                AccelerationDirection = directionToTarget;
                // The base pull toward a target is 0.7. It is raised to 1.0 for slowdown points
                // and lowered to 0.3 when approaching or 0.1 when hovering.
                AccelerationMagnitude = 0.7f;
            }
            else
            {
                AccelerationDirection = Vector3.Zero;
                AccelerationMagnitude = 0f;
            }

            if (Target.Value.IsSlowdown)
            {
                AccelerationMagnitude = 1.0f;
                return;
            }

            var travelState = GetTravelState();
            if (travelState == TravelState.Approaching)
            {
                AccelerationMagnitude = 0.3f;
            }

            if (travelState == TravelState.Hovering)
            {
                AccelerationMagnitude = 0.1f;
            }
        }

        private Vector3 GetAccelerationNoise(float windSpeed)
        {
            // Noise is switched off near slowdown points so the bee can settle onto them.
            if ((GetTravelState() == TravelState.Hovering || GetTravelState() == TravelState.Approaching) && Target != null && Target.Value.IsSlowdown)
            {
                return Vector3.Zero;
            }

            Config config = Config.Instance;
            float windFrequency = config.BaseWindFrequency + windSpeed * config.BaseWindFrequency * config.WindFrequencyMultiplier;
            // The angle depends on how many steps ran, not on elapsed time. The server's 50
            // sub-steps per tick each advance it.
            var angle = Ticks * windFrequency;
            float x = MathF.Sin(angle);
            float y = MathF.Sin(angle * 1.3f + 2.1f);
            float z = MathF.Sin(angle * 0.7f + 4.2f);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Checked in priority order: a near intermediate point (0.6), then hover range (0.3), then
        /// approach range (2.5), then fast travel.
        /// </summary>
        private TravelState GetTravelState()
        {
            if (Target == null)
            {
                return TravelState.Idle;
            }

            var targetDistance = Vector3.Distance(Position, Target.Value.Position);
            if (Target.Value.IsIntermediate && targetDistance < IntermediateWaypointDistanceThreshold)
            {
                return TravelState.IntermediateWaypoint;
            }

            if (targetDistance < HoverDistanceThreshold)
            {
                return TravelState.Hovering;
            }

            if (targetDistance < ApproachingDistanceThreshold)
            {
                return TravelState.Approaching;
            }

            return TravelState.FastTraveling;
        }
    }
}
