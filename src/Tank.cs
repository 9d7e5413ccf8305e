/*
 * Drives a tank enemy that holds a distance band to the player. It advances when farther than
 * maxDistance, backs away when nearer than minDistance, and in both cases stops at targetDistance.
 * The NavMeshAgent only plans the path. The tank moves its own transform through an Idle, Turning
 * and Moving switch, while the turret yaws toward the player within a limited arc.
 */
using UnityEngine;
using UnityEngine.AI;

public class Tank : MonoBehaviour
{
    GameObject player;
    NavMeshAgent agent;
    Animator animator;

    [Header("Turret Tracking")]
    public Transform turret;

    enum MoveState { Idle, Turning, Moving }
    MoveState currentState = MoveState.Turning;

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

    public float turretTurnSpeed = 60f;
    public float turretMaxAngle = 90f;

    private int moveDirection = 0;

    const string ANIM_FORWARD = "MoveForward";
    const string ANIM_BACKWARD = "MoveBackward";
    const string ANIM_TURN_LEFT = "TurnLeft";
    const string ANIM_TURN_RIGHT = "TurnRight";
    const string ANIM_IDLE = "Idle";

    void Start()
    {
        player = GameObject.Find("Player");
        animator = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();

        agent.updateRotation = false;
        agent.updatePosition = false;
    }

    void Update()
    {
        if (player == null) return;

        Vector3 toPlayer = (player.transform.position - transform.position).normalized;
        float angleToPlayer = Vector3.Angle(transform.forward, toPlayer);
        float distanceToPlayer = Vector3.Distance(transform.position, player.transform.position);

        // A player more than 160 degrees off the hull's front and within 30 units halts the tank,
        // and this return also skips the turret update.
        if (angleToPlayer > 160f && distanceToPlayer <= 30f)
        {
            moveDirection = 0;
            currentState = MoveState.Idle;
            SetAnimation(false, false, false, false, true);
            return;
        }

        // A direction is picked only while stopped, which gives hysteresis. With the defaults 10,
        // 20 and 30, a player at 35 starts an advance that runs until 20, and a player at 8 starts
        // a retreat that runs until 20. Between 10 and 30, a stopped tank stays put.
        if (moveDirection == 0)
        {
            if (distanceToPlayer < minDistance) moveDirection = -1;
            else if (distanceToPlayer > maxDistance) moveDirection = 1;
        }

        if (moveDirection == 1 && distanceToPlayer <= targetDistance) moveDirection = 0;
        if (moveDirection == -1 && distanceToPlayer >= targetDistance) moveDirection = 0;

        // The agent plans from where the tank really is, since it does not move the tank itself.
        agent.nextPosition = transform.position;

        if (moveDirection == 1)
        {
            agent.SetDestination(player.transform.position);
        }
        else if (moveDirection == -1)
        {
            Vector3 awayDir = (transform.position - player.transform.position).normalized;
            // The retreat goal lies targetDistance beyond the tank, directly away from the player,
            // snapped to the NavMesh within 5 units. If no point is found, the old destination
            // stays.
            if (NavMesh.SamplePosition(transform.position + awayDir * targetDistance, out NavMeshHit hit, 5f, NavMesh.AllAreas))
            {
                agent.SetDestination(hit.position);
            }
        }

        // steeringTarget is the next corner of the planned path, so the tank heads for that corner
        // rather than the final goal.
        Vector3 desiredDir = agent.steeringTarget - transform.position;
        desiredDir.y = 0f;

        // Within 0.1 units of the corner the tank idles, and the turret is again not updated this
        // frame.
        if (desiredDir.magnitude < 0.1f)
        {
            currentState = MoveState.Idle;
            SetAnimation(false, false, false, false, true);
            return;
        }

        desiredDir.Normalize();

        Vector3 moveDir;
        // When backing away, the hull faces opposite to the path direction, toward the player, and
        // HandleMoving then drives it backward along its forward axis.
        if (moveDirection == 1) moveDir = desiredDir;
        else if (moveDirection == -1) moveDir = -desiredDir;
        else moveDir = transform.forward;

        float angle = Vector3.Angle(transform.forward, moveDir);

        switch (currentState)
        {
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
                HandleTurning(moveDir, angle);
                break;

            case MoveState.Moving:
                HandleMoving(moveDir, angle);
                break;
        }

        if (turret != null && player != null)
        {
            Vector3 toPlayerTurret = player.transform.position - turret.position;
            toPlayerTurret.y = 0f;

            if (toPlayerTurret.sqrMagnitude > 0.001f)
            {
                toPlayerTurret.Normalize();

                // The yaw is taken relative to the hull. The turret follows only while the player
                // is within turretMaxAngle either side of the hull's front, and otherwise keeps
                // its last rotation.
                Vector3 localDir = transform.InverseTransformDirection(toPlayerTurret);
                float targetYaw = Mathf.Atan2(localDir.x, localDir.z) * Mathf.Rad2Deg;

                if (Mathf.Abs(targetYaw) <= turretMaxAngle)
                {
                    Quaternion targetRot = Quaternion.LookRotation(toPlayerTurret, Vector3.up);
                    turret.rotation = Quaternion.RotateTowards(
                        turret.rotation,
                        targetRot,
                        turretTurnSpeed * Time.deltaTime
                    );
                }
            }
        }
    }

    void HandleTurning(Vector3 desiredDir, float angle)
    {
        Quaternion targetRot = Quaternion.LookRotation(desiredDir);
        // In Unity's left-handed frame, a positive y cross means the target is to the right. The
        // value named turnLeft is therefore passed as the TurnRight parameter, and the reverse.
        float cross = Vector3.Cross(transform.forward, desiredDir).y;

        bool turnLeft = cross > 0f;
        bool turnRight = cross < 0f;

        SetAnimation(false, false, turnRight, turnLeft, false);

        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, turnSpeed * Time.deltaTime);

        // angle was measured before this frame's rotation. Once it is below turnThreshold, 10
        // degrees by default, the tank starts moving.
        if (angle < turnThreshold)
            currentState = MoveState.Moving;
    }

    void HandleMoving(Vector3 desiredDir, float angle)
    {
        // Leaving Moving needs more than maxMoveTurnAngle, while leaving Turning needs less than
        // turnThreshold, so the tank does not flip between the two near a single bound.
        if (angle > maxMoveTurnAngle)
        {
            currentState = MoveState.Turning;
            return;
        }

        Quaternion targetRot = Quaternion.LookRotation(desiredDir);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, turnSpeed * 0.3f * Time.deltaTime);

        if (moveDirection == 1) SetAnimation(true, false, false, false, false);
        else if (moveDirection == -1) SetAnimation(false, true, false, false, false);
        else SetAnimation(false, false, false, false, true);

        // A moveDirection of -1 drives backward, and 0 leaves the tank in place.
        transform.position += transform.forward * moveSpeed * moveDirection * Time.deltaTime;
    }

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
