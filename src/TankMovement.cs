/*
 * Keeps a tank within a distance band around the object named "Player" and drives it by moving its
 * own transform. A NavMeshAgent only plans the path. Each Update commits to approaching,
 * retreating or holding, points the agent at a destination, and takes the desired heading from the
 * agent's steeringTarget. A three-state machine then turns the hull before it drives. The turret
 * then turns toward the player, but only while the player lies within turretMaxAngle of the hull's
 * forward direction. Animator flags are always written as a full set through SetAnimation.
 */
using UnityEngine;

public class TankMovement : MonoBehaviour
{

    GameObject player;
    private UnityEngine.AI.NavMeshAgent agent;
    private Animator animator;

    [Header("Distance Settings")]
    public float targetDistance = 20f;
    public float minDistance = 10f;
    public float maxDistance = 30f;

    [Header("Movement")]
    public float moveSpeed = 4f;

    [Header("Turning")]
    public float turnSpeed = 40f;
    public float turnThreshold = 10f;
    public float maxMoveTurnAngle = 45f;

    [Header("Turret Tracking")]
    public Transform turret;
    public float turretTurnSpeed = 60f;
    public float turretMaxAngle = 90f;

    enum MoveState { Idle, Turning, Moving }
    /// <summary>
    /// With moveDirection at 0 the desired direction is the hull's own forward, so the first
    /// Turning frame sees an angle of 0 and switches to Moving at once.
    /// </summary>
    private MoveState currentState = MoveState.Turning;

    private int moveDirection; // 1 = forward, -1 = backward, 0 = maintain

    // Animation bool names — must match the Animator controller parameters
    private const string ANIM_FORWARD = "MoveForward";
    private const string ANIM_BACKWARD = "MoveBackward";
    private const string ANIM_TURN_LEFT = "TurnLeft";
    private const string ANIM_TURN_RIGHT = "TurnRight";
    private const string ANIM_IDLE = "Idle";

    void Start()
    {
        player = GameObject.Find("Player");
        animator = GetComponent<Animator>();

        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        // The agent neither moves nor rotates the tank; Update copies the real position into
        // agent.nextPosition each frame.
        agent.updateRotation = false;
        agent.updatePosition = false;
    }

    void Update()
    {
        if (player == null) return;

        // --- Player position ---
        Vector3 playerDir = (player.transform.position - transform.position).normalized;
        float playerAngle = Vector3.Angle(transform.forward, playerDir);
        float distance = Vector3.Distance(transform.position, player.transform.position);

        // When the player is nearly behind the tank (more than 160°) and within 30 units, the tank
        // stops. The early return also skips turret tracking for that frame.
        if (playerAngle > 160f && distance <= 30f)
        {
            moveDirection = 0;
            currentState = MoveState.Idle;
            SetAnimation(false, false, false, false, true);
            return;
        }

        // --- Decide direction ---
        // Direction is committed until distance target is reached.
        // moveDirection: 1 = toward player, -1 = away from player, 0 = no movement

        // Commit to a direction when not currently moving
        if (moveDirection == 0)
        {
            // A direction is only chosen while the tank holds, which gives a dead band. With
            // defaults 10/20/30, a tank at 35 units approaches until it is 20 units away, and
            // nothing new is chosen while it stays between 10 and 30 units.
            if (distance < minDistance)
                moveDirection = -1;
            else if (distance > maxDistance)
                moveDirection = 1;
        }

        // Check if the target distance is reached — stop movement
        if (moveDirection == 1 && distance <= targetDistance)
            moveDirection = 0;
        if (moveDirection == -1 && distance >= targetDistance)
            moveDirection = 0;

        // The agent plans from where the tank really is, since it does not move the tank itself.
        agent.nextPosition = transform.position;

        if (moveDirection == 1)
        {
            agent.SetDestination(player.transform.position);
        }
        else if (moveDirection == -1)
        {
            Vector3 awayFromPlayer = (transform.position - player.transform.position).normalized;
            // The flee point lies targetDistance units away from the player and is snapped to the
            // NavMesh within 5 units. If no point is found there, the agent keeps its previous
            // destination.
            Vector3 fleeTarget = transform.position + awayFromPlayer * targetDistance;
            if (UnityEngine.AI.NavMesh.SamplePosition(fleeTarget, out UnityEngine.AI.NavMeshHit fleeHit, 5f, UnityEngine.AI.NavMesh.AllAreas))
                agent.SetDestination(fleeHit.position);
        }

        // --- Compute desired movement direction from NavMesh path ---
        Vector3 pathDir = agent.steeringTarget - transform.position;
        pathDir.y = 0f;

        // This return also skips turret tracking while the tank is next to its steering target.
        if (pathDir.magnitude < 0.1f)
        {
            // Close to target — stop
            currentState = MoveState.Idle;
            SetAnimation(false, false, false, false, true);
            return;
        }

        pathDir.Normalize();

        Vector3 desiredForwardDir;
        if (moveDirection == 1)
            desiredForwardDir = pathDir;
        else if (moveDirection == -1)
            desiredForwardDir = -pathDir;
        else
            desiredForwardDir = transform.forward;

        float angle = Vector3.Angle(transform.forward, desiredForwardDir);

        // --- State machine ---
        switch (currentState)
        {
            // Idle is left only once a direction has been chosen. The new state is handled from
            // the next frame on.
            case MoveState.Idle:
                SetAnimation(false, false, false, false, true);
                if (moveDirection != 0)
                {
                    if (angle > maxMoveTurnAngle)
                        currentState = MoveState.Turning;
                    else
                        currentState = MoveState.Moving;
                }
                break;

            case MoveState.Turning:
                HandleTurning(desiredForwardDir, angle);
                break;

            case MoveState.Moving:
                HandleMoving(desiredForwardDir, angle);
                break;
        }

        // --- Turret tracks the player ---
        if (turret != null && player != null)
        {
            Vector3 toPlayer = player.transform.position - turret.position;
            toPlayer.y = 0f;

            if (toPlayer.sqrMagnitude > 0.001f)
            {
                toPlayer.Normalize();

                Vector3 localDir = transform.InverseTransformDirection(toPlayer);
                // Atan2 of the local x and z gives the yaw relative to the hull's forward
                // direction. Beyond turretMaxAngle (90° by default) the turret keeps its last
                // rotation.
                float angleFromForward = Mathf.Abs(Mathf.Atan2(localDir.x, localDir.z) * Mathf.Rad2Deg);

                if (angleFromForward <= turretMaxAngle)
                {
                    Quaternion turretTargetRot = Quaternion.LookRotation(toPlayer, Vector3.up);
                    turret.rotation = Quaternion.RotateTowards(turret.rotation, turretTargetRot, turretTurnSpeed * Time.deltaTime);
                }
            }
        }
    }

    void HandleTurning(Vector3 desiredDir, float angle)
    {
        Quaternion targetRot = Quaternion.LookRotation(desiredDir);

        // With Y pointing up, a positive Y in forward × desired means the target lies to the
        // right; for example, forward (0,0,1) × right (1,0,0) gives (0,1,0).
        float cross = Vector3.Cross(transform.forward, desiredDir).y;
        bool turningRight = cross > 0f;
        bool turningLeft = cross < 0f;

        // Play turn animation
        SetAnimation(false, false, turningLeft, turningRight, false);

        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, turnSpeed * Time.deltaTime);

        // The angle was measured before this frame's rotation. A threshold of 10° against the 45°
        // re-turn limit keeps the tank from flipping between turning and moving.
        if (angle < turnThreshold)
            currentState = MoveState.Moving;
    }

    void HandleMoving(Vector3 desiredDir, float angle)
    {
        if (angle > maxMoveTurnAngle)
        {
            currentState = MoveState.Turning;
            return;
        }

        // Smoothly correct heading while moving
        Quaternion targetRot = Quaternion.LookRotation(desiredDir);
        // While driving, the heading is corrected at 30% of turnSpeed, which is 12° per second
        // with the default 40.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, turnSpeed * 0.3f * Time.deltaTime);

        // Play move animation
        if (moveDirection == 1)
            SetAnimation(true, false, false, false, false);
        else if (moveDirection == -1)
            SetAnimation(false, true, false, false, false);
        else
            SetAnimation(false, false, false, false, true);

        // Move body along its current forward axis
        transform.position += transform.forward * moveSpeed * moveDirection * Time.deltaTime;
    }

    /// <summary>
    /// All five flags are written on every call, so only the flags passed as true stay on.
    /// </summary>
    void SetAnimation(bool forward, bool backward, bool turnLeft, bool turnRight, bool idle)
    {
        if (animator == null) return;

        animator.SetBool(ANIM_FORWARD, forward);
        animator.SetBool(ANIM_BACKWARD, backward);
        animator.SetBool(ANIM_TURN_LEFT, turnLeft);
        animator.SetBool(ANIM_TURN_RIGHT, turnRight);
        animator.SetBool(ANIM_IDLE, idle);
    }
}
