/*
 * Simulates one bee particle flying along a planned list of path points from a hive entrance and
 * back. Each Step call first steers toward the current point, then adds wind noise, caps the speed
 * and moves the position. The distance to the point then sets a travel state that either advances
 * the index or brakes the bee. Intermediate points are passed once the bee is close; plant points
 * are hovered for a set time; slowdown points brake harder, and when the point is the entrance
 * they end with ShouldBeDespawned. Ticks and the accumulated time drive both the noise and the
 * wing flap.
 */
using System;
using System.Linq;
using System.Numerics;
using NorneRex.BlockEntities;

namespace NorneRex.Particles;

public class InternalBeeParticle(
    Vector3 beehiveEntrancePosition,
    Vector3 frontDirection,
    BeePlannedPathPoint[] path) : IBeeParticle
{
    private readonly BeePlannedPathPoint[] path = path;
    private float totalDt = 0;
    /// <summary>
    /// This is an index into path, and moving it past the last entry makes Target null.
    /// </summary>
    private int currentTargetIndex = 0;

    public float MaxSpeedTraveling { get; } = 2f;
    public float TargetSpeedApproaching { get; } = 0.3f;
    public float TargetSpeedHovering { get; } = 0.1f;
    public float TargetSpeedReturning { get; } = 0.02f;
    public float SpeedChangeTimeSeconds { get; } = 0.1f * 10; // 10 ticks
    public float IntermediateWaypointDistanceThreshold { get; } = 0.6f;
    public float ApproachingDistanceThreshold { get; } = 2.5f;
    public float HoverDistanceThreshold { get; } = 0.3f;
    public Vector3 BeehiveEntrancePosition { get; } = beehiveEntrancePosition;
    public Vector3 Position { get; private set; } = beehiveEntrancePosition;
    /// <summary>
    /// The bee starts at 0.3 along the normalized front direction plus 0.1 upward. A near-zero
    /// direction starts it at rest.
    /// </summary>
    public Vector3 Velocity { get; private set; } = (frontDirection.Length() > 0.01f)
        ? (Vector3.Normalize(frontDirection) * 0.3f) + (Vector3.UnitY * 0.1f)
        : Vector3.Zero;
    public Vector3 AccelerationDirection { get; private set; } = Vector3.Zero;
    public float AccelerationMagnitude { get; private set; } = 0;
    public BeePlannedPathPoint? Target => currentTargetIndex < path.Length ? path[currentTargetIndex] : null;
    public Vector3? NextTarget { get; private set; } = null;
    public float TimeAtTarget { get; private set; } = 0;
    public float DesiredTimeAtTarget { get; } = 4;
    public bool ShouldBeDespawned { get; private set; } = false;
    public int Ticks { get; private set; } = 0;

    private enum TravelState
    {
        FastTraveling,
        Approaching,
        Hovering,
        IntermediateWaypoint,
        Idle,
    }

    public void Step(float dt, float windSpeed)
    {
        Ticks += 1;
        totalDt += dt;
        SetAccelerationTowardsTarget();
        // The steering push is scaled by dt with its magnitude held to 0 to 2. A zero direction,
        // as set when sitting on the target, adds nothing.
        if (AccelerationDirection.Length() > 0.1f)
        {
            Velocity += Vector3.Normalize(AccelerationDirection) * dt * Math.Clamp(AccelerationMagnitude, 0f, 2f);
        }

        var config = Config.Instance;
        // Noise strength blends from base to max with wind speed. For example, base 0.1, max 0.5
        // and wind 0.5 give 0.3.
        var currentWindNoiseStrength = config.BaseWindNoiseStrength
            + (windSpeed * (config.MaxWindNoiseStrength - config.BaseWindNoiseStrength));
        var accelerationNoise = GetAccelerationNoise(windSpeed);
        if (accelerationNoise.Length() > 0.01f)
        {
            Velocity += Vector3.Normalize(accelerationNoise) * currentWindNoiseStrength * dt;
        }

        // Speed is capped at 2 units per second after both steering and noise are applied.
        if (Velocity.Length() > MaxSpeedTraveling)
        {
            Velocity = Vector3.Normalize(Velocity) * MaxSpeedTraveling;
        }

        Position += Velocity * dt;

        // Once the path is used up, the bee keeps drifting on its velocity and noise but gets no
        // more steering.
        if (!Target.HasValue)
        {
            return;
        }

        var travelState = GetTravelState();

        // Reaching an intermediate point moves on straight away and skips braking for this step.
        if (travelState == TravelState.IntermediateWaypoint)
        {
            currentTargetIndex += 1;
            TimeAtTarget = 0;
            return;
        }
        if (travelState == TravelState.Hovering)
        {
            TimeAtTarget += dt;
            var movingAway = IsMovingAwayOrSideways();
            if (!Target.Value.IsSlowdown)
            {
                var targetSpeed = movingAway ? TargetSpeedHovering / 1f : TargetSpeedHovering;
                DecreaseVelocityTowardsSpeed(targetSpeed, dt);
                HandleBeingAtPlantTarget();
            }
            else
            {
                // At a slowdown point, drifting off course brakes toward zero at twice the normal
                // rate.
                var targetSpeed = movingAway ? 0f : TargetSpeedHovering;
                DecreaseVelocityTowardsSpeed(targetSpeed, dt * 2f);
                HandleEndOfJourney();
            }
            return;
        }
        if (travelState == TravelState.Approaching)
        {
            var movingAway = IsMovingAwayOrSideways();
            // A bee approaching a slowdown point eases to 0.02, and other points to 0.3. If it is
            // heading away or sideways, it slows toward 0 so it can turn back.
            var targetSpeed = Target.Value.IsSlowdown ? TargetSpeedReturning : TargetSpeedApproaching;
            DecreaseVelocityTowardsSpeed(movingAway ? 0f : targetSpeed, dt);
        }
    }

    public bool GetWingPhase()
    {
        // The phase flips every 1/16 second: a total of 0.10 s gives 1 (false) and 0.13 s gives 2
        // (true).
        return ((int)(totalDt * 16) % 2) == 0;
    }

    private void HandleEndOfJourney()
    {
        var targetDistance = Vector3.Distance(Target.Value.Position, Position);
        // A slowdown point other than the entrance is passed after more than 1 s within 0.1 of it.
        var atIntermediateWaypoint = Target.Value.Position != BeehiveEntrancePosition
            && targetDistance < 0.1f && TimeAtTarget > 1f;
        if (atIntermediateWaypoint)
        {
            currentTargetIndex += 1;
            TimeAtTarget = 0;
        }

        // Despawn needs more than 1 s within 0.1 of the entrance. The index is not advanced, so
        // Target stays on the entrance.
        if (Target.Value.Position == BeehiveEntrancePosition && TimeAtTarget > 1
            && Vector3.Distance(BeehiveEntrancePosition, Position) < 0.1f)
        {
            ShouldBeDespawned = true;
        }
    }

    private void HandleBeingAtPlantTarget()
    {
        // Plant points are left after more than DesiredTimeAtTarget seconds (4) of hovering, and
        // the entrance is never left this way.
        if (TimeAtTarget > DesiredTimeAtTarget && Target.Value.Position != BeehiveEntrancePosition)
        {
            TimeAtTarget = 0;
            currentTargetIndex += 1;
        }
    }

    private void DecreaseVelocityTowardsSpeed(float toSpeed, float dt)
    {
        var currentSpeed = Velocity.Length();
        if (currentSpeed < 0.01f)
        {
            return;
        }
        // Speed moves a share of the way toward the goal, with that share being dt times 2 and at
        // most 1. For example, speed 1.0, goal 0.3 and dt 0.05 give 1.0 - 0.7 × 0.1 = 0.93. Below
        // 0.01 speed, the direction cannot be normalized, so nothing changes.
        var timeScale = Math.Clamp(dt * 2f, 0f, 1f);
        var newSpeed = currentSpeed + ((toSpeed - currentSpeed) * timeScale);
        Velocity = Vector3.Normalize(Velocity) * newSpeed;
    }

    private bool IsMovingAwayOrSideways()
    {
        if (!Target.HasValue || Velocity.Length() < 0.01f)
        {
            return false;
        }
        var toTarget = Target.Value.Position - Position;
        if (toTarget.Length() < 0.01f)
        {
            return false;
        }
        var velocityDir = Vector3.Normalize(Velocity);
        var targetDir = Vector3.Normalize(toTarget);
        // The dot product of the two unit vectors is the cosine of the angle between them.
        // Slowdown points count anything beyond about 14° (0.97) as off course, and other points
        // anything beyond about 53° (0.6).
        var dot = Vector3.Dot(velocityDir, targetDir);
        if (Target.Value.IsSlowdown)
        {
            return dot < 0.97f;
        }
        return dot < 0.6f;
    }

    private void SetAccelerationTowardsTarget()
    {
        var distanceToBeehive = Vector3.Distance(BeehiveEntrancePosition, Position);
        var hasLeftBeehive = totalDt > 1f || distanceToBeehive > 0.1f;
        // While the bee is still within 0.1 of the entrance during its first second, no new
        // steering is set, so the initial velocity carries it out.
        if (!Target.HasValue || (!hasLeftBeehive && totalDt <= 1f))
        {
            return;
        }
        var acceleration = Target.Value.Position - Position;
        if (acceleration.Length() > 0.01f)
        {
            acceleration = Vector3.Normalize(acceleration);
            AccelerationDirection = acceleration;
            AccelerationMagnitude = 0.7f;
        }
        else
        {
            AccelerationDirection = Vector3.Zero;
            AccelerationMagnitude = 0f;
        }

        // The pull is 1 toward slowdown points. For other points it is 0.3 when approaching, 0.1
        // when hovering, and 0.7 otherwise.
        var travelState = GetTravelState();
        if (Target.Value.IsSlowdown)
        {
            AccelerationMagnitude = 1;
        }
        else
        {
            if (travelState == TravelState.Approaching)
            {
                AccelerationMagnitude = 0.3f;
            }
            if (travelState == TravelState.Hovering)
            {
                AccelerationMagnitude = 0.1f;
            }
        }
    }

    private Vector3 GetAccelerationNoise(float windSpeed)
    {
        var target = Target;
        // Noise is turned off near a slowdown point so the bee can settle precisely on it.
        if (GetTravelState() is TravelState.Approaching or TravelState.Hovering
            && target.HasValue && target.Value.IsSlowdown)
        {
            return Vector3.Zero;
        }

        var config = Config.Instance;
        // The frequency is base × (1 + wind × multiplier). The three sines use different rates and
        // phase offsets per axis. The result depends only on Ticks and wind, so particles at the
        // same tick get the same noise.
        float freq = config.BaseWindFrequency + (windSpeed * config.BaseWindFrequency * config.WindFrequencyMultiplier);
        float t = Ticks * freq;
        float x = MathF.Sin(t);
        float y = MathF.Sin(t * 1.3f + 2.1f);
        float z = MathF.Sin(t * 0.7f + 4.2f);
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// States are checked in this order: intermediate under 0.6, hover under 0.3, approach under
    /// 2.5, else fast travel. An intermediate point at 0.5 is therefore passed rather than hovered,
    /// and a plant at 1.0 is approached.
    /// </summary>
    private TravelState GetTravelState()
    {
        if (!Target.HasValue)
        {
            return TravelState.Idle;
        }
        var distanceToTarget = Vector3.Distance(Position, Target.Value.Position);
        if (Target.Value.IsIntermediate && distanceToTarget < IntermediateWaypointDistanceThreshold)
        {
            return TravelState.IntermediateWaypoint;
        }
        if (distanceToTarget < HoverDistanceThreshold)
        {
            return TravelState.Hovering;
        }
        if (distanceToTarget < ApproachingDistanceThreshold)
        {
            return TravelState.Approaching;
        }
        return TravelState.FastTraveling;
    }
}
