/*
 * Runs a robot enemy as a state machine ticked every frame. The robot walks toward its attack spot
 * near the player, plays an attack and fires if the player is still in range, then walks again.
 * The alive callback switches to dieing once health reports death. Each update callback returns a
 * qualified state name and returns its own when nothing changes.
 */
using UnityEngine;
using UnityEngine.AI;

public class RoboterComponent : MonoBehaviour
{
    private StateMachine stateMachine = new StateMachine();
    private AttackComponent attackComponent;
    private HealthComponent healthComponent;
    private WeaponComponent weaponComponent;

    private State aliveState;
    private State moveState;
    private State attackState;
    private State dieingState;

    void Start()
    {
        attackComponent = GetComponent<AttackComponent>();
        healthComponent = GetComponent<HealthComponent>();
        weaponComponent = GetComponentInChildren<WeaponComponent>();

        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");

        var agent = GetComponent<NavMeshAgent>();
        var animator = GetComponentInChildren<Animator>();

        // The lambdas read attackState, moveState and dieingState when they run, not when they are
        // created, so states assigned further down are already set by then.
        aliveState = StateFactory.create(stateMachine, "alive",
        (self) =>
        {
            string nextStateQualifiedName = self.getQualifiedName();
            if (healthComponent.isDead())
            {
                nextStateQualifiedName = dieingState.getQualifiedName();
            }

            return nextStateQualifiedName;
        });

        // move and attack are created under aliveState, while dieing has no parent.
        moveState = StateFactory.create(stateMachine, aliveState, "move",
        (self) =>
        {
            string nextStateQualifiedName = self.getQualifiedName();

            // The destination is refreshed on every tick, so the agent follows a moving player.
            agent.destination = attackComponent.getAttackPosition(playerObject);
            if (attackComponent.isInRange(playerObject))
            {
                nextStateQualifiedName = attackState.getQualifiedName();

            }

            return nextStateQualifiedName;
        });

        // This local is shared by the two attack callbacks. The first sets it to now plus the
        // length of the clip on animator layer 0, and the second waits for that time.
        float attackAnimationEndTime = 0f;
        attackState = StateFactory.create(stateMachine, aliveState, "attack",
        (self) =>
        {
            animator.SetBool("attack", true);
            var stateInfo = animator.GetCurrentAnimatorClipInfo(0);
            attackAnimationEndTime = Time.time + stateInfo[0].clip.length;
        },
        (self) =>
        {
            string nextStateQualifiedName = self.getQualifiedName();
            if (Time.time >= attackAnimationEndTime)
            {
                // The shot is skipped if the player left range during the animation, but the robot
                // returns to moving either way.
                if (attackComponent.isInRange(playerObject))
                {
                    weaponComponent.shoot();
                }
                nextStateQualifiedName = moveState.getQualifiedName();
            }

            return nextStateQualifiedName;
        },
        (self) =>
        {
            animator.SetBool("attack", false);
        });

        float dieingAnimationEndTime = 0f;
        dieingState = StateFactory.create(stateMachine, "dieing",
        (self) =>
        {
            animator.SetBool("dieing", true);
            agent.isStopped = true;
            var stateInfo = animator.GetCurrentAnimatorClipInfo(0);
            dieingAnimationEndTime = Time.time + stateInfo[0].clip.length;
        },
        (self) =>
        {
            string nextStateQualifiedName = self.getQualifiedName();

            // dieing never returns another state's name, so the robot stays in it, and the dead
            // flag is set once the clip has run.
            if (Time.time >= dieingAnimationEndTime)
            {
                animator.SetBool("dead", true);
            }
            return nextStateQualifiedName;
        });

        stateMachine.setCurrentState(moveState.getQualifiedName());
    }

    void Update()
    {
        stateMachine.update();
    }
}
