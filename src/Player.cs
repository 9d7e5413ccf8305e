/*
 * Moves and animates the player through a state machine built entirely in Start and advanced once
 * per frame from Update. Each state is made with StateFactory from lambdas: most set an animator
 * flag, return the qualified name of the state to be in next, and clear the flag again. The parent
 * state "alive" turns the player toward the point under the mouse and hands over to "dieing" once
 * the HealthComponent reports death. Speeds and max health are rebuilt from base values captured
 * in Start plus GameProgress bonuses by ApplySavedStats, which UpgradePickup also calls.
 */
using System;
using UnityEngine;

public class Player : MonoBehaviour
{
    [Header("Movement Base Values")]
    public float slideSpeed = 10f;
    public float walkSpeed = 10f;
    public float runSpeed = 12f;
    public float slideDuration = 0.45f;
    public float slideCooldown = 1.2f;

    public KeyCode aimKey = KeyCode.Mouse1;

    public KeyCode runKey = KeyCode.LeftShift;
    public KeyCode shootKey = KeyCode.Mouse0;
    public KeyCode slideKey = KeyCode.LeftControl;

    [Header("Sound")]
    public AudioSource slideSound;
    public AudioClip slideClip1;
    public AudioClip slideClip2;
    public ParticleSystem slideDust;
    public LayerMask aimLayerMask;

    private StateMachine stateMachine = new StateMachine();
    /// <summary>
    /// The base values are taken from the inspector values in Start, so ApplySavedStats adds
    /// bonuses to unmodified numbers instead of stacking them. With walkSpeed 10 and a bonus of 2,
    /// every call yields 12.
    /// </summary>
    private float baseSlideSpeed;
    private float baseWalkSpeed;
    private float baseRunSpeed;
    private float baseMaxHealth;
    /// <summary>
    /// The earliest Time.time at which the run state may start a new slide. The slide state sets it
    /// when it is entered.
    /// </summary>
    private float nextSlideTime;
    private UIManager_Spiel uiManager;
    /// <summary>
    /// Makes sure ShowGameOver is called once, even though the dying state keeps running until the
    /// object is deactivated.
    /// </summary>
    private bool gameOverShown = false;

    private Rigidbody rb;
    private HealthComponent healthComponent;
    private WeaponComponent weaponComponent;

    private State aliveState, idleState, idleAimState, idleAimShootState, walkState, walkShootState, runState, slideState, dieingState;

    void Start()
    {
        healthComponent = GetComponent<HealthComponent>();
        weaponComponent = GetComponentInChildren<WeaponComponent>();
        rb = GetComponent<Rigidbody>();
        uiManager = FindObjectOfType<UIManager_Spiel>();
        var animator = GetComponentInChildren<Animator>();
        // This capture must happen before ApplySavedStats, which reads these base fields.
        baseWalkSpeed = walkSpeed;
        baseRunSpeed = runSpeed;
        baseSlideSpeed = slideSpeed;
        baseMaxHealth = healthComponent.maxHealth;

        ApplySavedStats();

        // Only damage refreshes the health bar here; the explicit call below draws the starting
        // value.
        healthComponent.addDamageListener((damage, isCritical) =>
        {
            if (uiManager != null)
                uiManager.UpdatePlayerHealthBar(healthComponent.getHealth(), healthComponent.maxHealth);
        });
        if (uiManager != null)
            uiManager.UpdatePlayerHealthBar(healthComponent.getHealth(), healthComponent.maxHealth);

        // Returns the idle state's name unless the player is dead, in which case it returns the
        // dying state's name. The aiming rotation runs on every update of this state.
        aliveState = StateFactory.create(stateMachine, "alive",
            self =>
            {
                String result = idleState.getQualifiedName();

                // Cast ray from mouse position into the scene
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // The ray reaches 100 units and hits only aimLayerMask. If nothing is hit, the
                // rotation is left as it was.
                if (Physics.Raycast(ray, out RaycastHit hit, 100f, aimLayerMask))
                {
                    // Project hit point onto the horizontal plane
                    Vector3 lookDir = hit.point - transform.position;
                    lookDir.y = 0f;
                    // This skips LookRotation when the cursor hits almost straight above or below
                    // the player, where the flattened direction is near zero.
                    if (lookDir.sqrMagnitude > 0.001f)
                        transform.rotation = Quaternion.LookRotation(lookDir);
                }

                if (healthComponent.isDead())
                    result = dieingState.getQualifiedName();
                return result;
            });
        idleState = StateFactory.create(stateMachine, aliveState, "idle",
            self => { animator.SetBool("idle", true); },
            self =>
            {
                // Aiming is checked before movement, so holding the aim key keeps the player
                // standing in the aim state even while movement keys are held.
                String result = self.getQualifiedName();
                if (isAim())
                    result = idleAimState.getQualifiedName();
                else if (isWalk())
                {
                    if (isRun())
                        result = runState.getQualifiedName();
                    else
                        result = walkState.getQualifiedName();
                }
                return result;
            },
            self => { animator.SetBool("idle", false); });
        idleAimState = StateFactory.create(stateMachine, idleState, "aim",
            self => { animator.SetBool("idleAim", true); },
            self =>
            {
                String result = self.getQualifiedName();
                if (!isAim())
                    result = idleState.getQualifiedName();
                // This check comes after the aim check, so holding shoot goes to the shoot state
                // even on a frame where aim was just released.
                if (isShoot())
                    result = idleAimShootState.getQualifiedName();
                return result;
            },
            self => { animator.SetBool("idleAim", false); });
        idleAimShootState = StateFactory.create(stateMachine, idleAimState, "shoot",
            self => { animator.SetBool("idleAimShoot", true); },
            self =>
            {
                String result = self.getQualifiedName();
                // Fires on every update of this state; shooting stops only when the shoot key is
                // released.
                weaponComponent.shoot();
                if (!isShoot())
                    result = idleAimState.getQualifiedName();
                return result;
            },
            self => { animator.SetBool("idleAimShoot", false); });
        walkState = StateFactory.create(stateMachine, aliveState, "walk",
            self => { animator.SetBool("walk", true); },
            self =>
            {
                String result = self.getQualifiedName();
                walk();
                if (!isWalk())
                    result = idleState.getQualifiedName();
                else if (isRun())
                    result = runState.getQualifiedName();
                // Shooting overrides the idle or run choice made above for this frame.
                if (isShoot())
                    result = walkShootState.getQualifiedName();
                return result;
            },
            self => { animator.SetBool("walk", false); });
        // Unlike the other child states, this one sets and clears no animator flag of its own.
        walkShootState = StateFactory.create(stateMachine, walkState, "shoot",
            self =>
            {
                String result = self.getQualifiedName();
                walk();
                shoot();
                if (!isShoot())
                    result = walkState.getQualifiedName();
                return result;
            });
        runState = StateFactory.create(stateMachine, aliveState, "run",
            self => { animator.SetBool("run", true); },
            self =>
            {
                String result = self.getQualifiedName();
                run();
                // A slide can only begin from running, on the frame the slide key goes down, and
                // only once the cooldown time has passed.
                if (!isWalk())
                    result = idleState.getQualifiedName();
                else if (!isRun())
                    result = walkState.getQualifiedName();
                else if (Input.GetKeyDown(slideKey) && Time.time >= nextSlideTime)
                    result = slideState.getQualifiedName();
                return result;
            },
            self => { animator.SetBool("run", false); });
        // This local is shared by the slide lambdas and holds the time at which the slide ends.
        float slideEndTime = 0f;
        slideState = StateFactory.create(stateMachine, runState, "slide",
            self =>
            {
                animator.SetBool("slide", true);
                // The cooldown runs from the start of the slide. With the defaults of 0.45 s and
                // 1.2 s, the next slide can begin 0.75 s after this one ends.
                slideEndTime = Time.time + slideDuration;
                nextSlideTime = Time.time + slideCooldown;
                // Random.Range with int arguments excludes its maximum, so this gives 0 or 1 with
                // even chance.
                AudioClip slideClip = UnityEngine.Random.Range(0, 2) == 0 ? slideClip1 : slideClip2;
                if (slideSound != null && slideClip != null)
                    slideSound.PlayOneShot(slideClip);
                if (slideDust != null)
                    slideDust.Play();
            },
            self =>
            {
                // The slide follows the current input direction. With no movement input the
                // horizontal velocity becomes zero.
                slide();
                // Back to run, which goes on to walk or idle as the input says.
                if (Time.time >= slideEndTime)
                    return runState.getQualifiedName();
                return self.getQualifiedName();
            },
           self => { animator.SetBool("slide", false); });

        float playerDieingAnimationEndTime = 0f;
        dieingState = StateFactory.create(stateMachine, "dieing",
            self =>
            {
                animator.SetBool("dieing", true);
                // The end time is the length of whatever clip animator layer 0 reports at the
                // moment the flag is set.
                playerDieingAnimationEndTime = Time.time + animator.GetCurrentAnimatorClipInfo(0)[0].clip.length;
            },
            self =>
            {
                // When the time is up, game over is shown at most once and the object is
                // deactivated, which also stops Update and the state machine.
                if (Time.time >= playerDieingAnimationEndTime)
                {
                    if (!gameOverShown && uiManager != null)
                    {
                        gameOverShown = true;
                        uiManager.ShowGameOver();
                    }
                    gameObject.SetActive(false);
                }
                return self.getQualifiedName();
            });

        stateMachine.setCurrentState("alive");
    }


    /// <summary>
    /// This refills health to the new maximum, so any caller also heals the player fully.
    /// </summary>
    public void ApplySavedStats()
    {
        walkSpeed = baseWalkSpeed + GameProgress.BonusPlayerMoveSpeed;
        runSpeed = baseRunSpeed + GameProgress.BonusPlayerMoveSpeed;
        slideSpeed = baseSlideSpeed + GameProgress.BonusPlayerMoveSpeed;

        healthComponent.maxHealth = baseMaxHealth + GameProgress.BonusPlayerHealth;
        healthComponent.setCurrentHealth(healthComponent.maxHealth);
    }

    private bool isAim()
    {
        return Input.GetKey(aimKey);
    }

    private bool isShoot()
    {
        return Input.GetKey(shootKey);
    }

    public Vector3 getWalkDirection()
    {
        float x = Input.GetAxisRaw("Horizontal");
        float z = Input.GetAxisRaw("Vertical");
        // The clamp keeps diagonal input at full length 1 rather than longer. For example, (1,0,1)
        // has a length of about 1.41 and becomes about (0.71,0,0.71).
        return Vector3.ClampMagnitude(new Vector3(x, 0f, z), 1f);
    }

    public bool isWalk()
    {
        // A squared threshold of 0.01 means the stick must move more than 0.1 before it counts as
        // walking.
        return getWalkDirection().sqrMagnitude > 0.01f;
    }

    public bool isRun()
    {
        return Input.GetKey(runKey);
    }

    public void walk()
    {
        move(walkSpeed);
    }

    public void run()
    {
        move(runSpeed);
    }

    public void slide()
    {
        move(slideSpeed);
    }

    private void move(float speed)
    {
        Vector3 moveVelocity = getWalkDirection() * speed;
        // The current vertical velocity is kept, so gravity and falling keep working while the
        // horizontal velocity is replaced every frame.
        rb.linearVelocity = new Vector3(moveVelocity.x, rb.linearVelocity.y, moveVelocity.z);
    }

    private void shoot()
    {
        weaponComponent.shoot();
    }

    void Update()
    {
        stateMachine.update();
    }
}
