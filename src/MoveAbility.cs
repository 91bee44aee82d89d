/*
 * Moves an animal's rigidbody from moveDirection, where z is forward throttle and x is turn rate.
 * As a PassiveAbility, Act runs on its refresh loop: it clamps the input, sets horizontal velocity
 * and yaw in Move, then drives the animator's moveForward float and an optional sideways lean of
 * the model. FixedUpdate separately tilts the body toward the ground normal when rotateToGround is
 * set, and Update switches between the movement and idle audio clips by speed. CheckItem and
 * UncheckItem track ground and water objects reported through landTrigger, and touching either can
 * show the fly button while the ability is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveAbility : PassiveAbility
{
    /// <summary>
    /// Act rewrites moveDirection in place (scaling negative z, normalizing), so unless another
    /// writer resets it each time, a negative z shrinks again on every Act.
    /// </summary>
    [Header("Move")]
	public Vector3 moveDirection;
	public bool rotateToGround;
	public LayerMask layerMask;

    public float moveSpeed = 1;
    public float speedMultiplyer = 1;
    public float rotateSpeed = 90;

    public bool rotateZ;
    public float zRotateAngle = 30;
    public float zRotateOffset = 2;
    /// <summary>
    /// Scale applied to backward input: z = -1 becomes -0.3.
    /// </summary>
    public float maxMoveBackSpeed = 0.3f;
    public bool rotationSlowsAnimation;
    /// <summary>
    /// Cap on the y of the blended forward vector when aligning to the ground, limiting how steeply
    /// the body can point upward.
    /// </summary>
    public float maxUpCoefficient = 0.6f;

    public AudioClip moveSound, idleSound;
    protected AudioSource moveAudioSource;

    /// <summary>
    /// Horizontal velocity from the last Move, kept for subclasses.
    /// </summary>
    protected Vector3 totalVelocity;


    /// <summary>
    /// Squared speed; 0.8 and 0.3 correspond to roughly 0.89 and 0.55 units per second.
    /// </summary>
    private float velocity;
    private Vector3 lastPosition;
    private bool moveSoundPlaying;

    private int groundLayer;
    private int waterLayer;

    /// <summary>
    /// Ground objects currently touching landTrigger; water objects are accepted but not stored.
    /// </summary>
    private List<GameObject> groundsList;
    public PlayerTriggerCollider landTrigger;
    public GameObject flyButton;

    public override void AbilityAwake()
    {
        base.AbilityAwake();
        // Falls back to the animal's shared AudioSource when this object has none.
        moveAudioSource = GetComponent<AudioSource>();
        if (moveAudioSource == null)
        {
            moveAudioSource = animal.audioSource;
        }
        groundsList = new List<GameObject>();
        // NameToLayer returns -1 when the layer is not defined, which then matches no object.
        groundLayer = LayerMask.NameToLayer("Ground");
        waterLayer = LayerMask.NameToLayer("Water");
        if (landTrigger != null)
        {
            landTrigger.itemCheckers.Add(this);
        }
    }

    protected virtual void FixedUpdate()
    {
        if (rotateToGround)
        {
            RaycastHit hit;
            // Ray starts 0.2 units up along the body's own up axis and is cast along its down axis
            // for 10 units.
            Ray ray = new Ray(animal.transform.position + animal.transform.up * 0.2f, -animal.transform.up);
            if (Physics.Raycast(ray, out hit, 10, layerMask, QueryTriggerInteraction.Ignore))
            {
                // Up and forward are blended 8 * deltaTime of the way toward the hit surface each
                // step; Cross(right, normal) is the forward tangent to that surface.
                Vector3 newUp = Vector3.Lerp(animal.transform.up, hit.normal, Time.deltaTime * 8);
                Vector3 newForward = Vector3.Lerp(animal.transform.forward, Vector3.Cross(animal.transform.right, hit.normal), Time.deltaTime * 8);

                if (newForward.y > maxUpCoefficient)
                {
                    newForward.y = maxUpCoefficient;
                }

                animal.transform.LookAt(animal.transform.position + newForward, newUp);
                animal.transform.eulerAngles = animal.transform.eulerAngles.XY();
                
            }
            else
            {
                // When the body-relative ray misses, for example while strongly tilted, a
                // straight-down ray with 100 units of range is tried instead.
                ray.direction = -Vector3.up;
                if (Physics.Raycast(ray, out hit, 100, layerMask, QueryTriggerInteraction.Ignore))
                {
                    Vector3 newUp = Vector3.Lerp(animal.transform.up, hit.normal, Time.deltaTime * 8);
                    Vector3 newForward = Vector3.Lerp(animal.transform.forward, Vector3.Cross(animal.transform.right, hit.normal), Time.deltaTime * 8);
                    if (newForward.y > maxUpCoefficient)
                    {
                        newForward.y = maxUpCoefficient;
                    }
                    animal.transform.LookAt(animal.transform.position + newForward, newUp);
                    animal.transform.eulerAngles = animal.transform.eulerAngles.XY();
                }
            }
        }
    }

    protected virtual void Update()
    {
        if (moveSound != null)
        {
            velocity = animal.rb.velocity.sqrMagnitude;
            // Between 0.3 and 0.8 nothing changes, which keeps the clip from flickering near one
            // threshold.
            if (velocity >= 0.8f)
            {
                if (!moveAudioSource.isPlaying || moveAudioSource.clip != moveSound)
                {
                    // The clip is only swapped when it is not already playing, so it is not
                    // restarted every frame.
                    moveAudioSource.Pause();
                    moveAudioSource.clip = moveSound;
                    moveAudioSource.volume = 1;
                    moveAudioSource.Play();
                }
            }
            else if (velocity < 0.3f)
            {
                if (idleSound != null)
                {
                    if (!moveAudioSource.isPlaying || moveAudioSource.clip != idleSound)
                    {
                        moveAudioSource.Pause();
                        moveAudioSource.clip = idleSound;
                        moveAudioSource.volume = 1;
                        moveAudioSource.Play();
                    }
                }
                else
                {
                    // With no idle clip, slow movement just pauses the move sound.
                    moveAudioSource.Pause();
                }
            }
        }

        if (animal != null)
        {
            lastPosition = animal.transform.position;
        }
    }

    public override void Act()
    {
        base.Act();

        if (moveDirection.z < 0)
        {
            moveDirection.z *= maxMoveBackSpeed;
        }
        if (moveDirection.magnitude > 1)
        {
            moveDirection.Normalize();
        }

        Move();
        UpdateAnimator();
    }

    protected virtual void UpdateAnimator()
    {
        if (animal.animator)
        {
            float strafeVelocity = Mathf.Abs(moveDirection.x);
            // Strafe counts only above 0.3 and is stripped from the stored value before smoothing
            // at 12 * deltaTime, then added back, so turning in place still plays the walk cycle;
            // with x = 0.5, z = 0 and stored 0.5 the base is 0, stays 0, and the result is 0.5.
            float forward = Mathf.Lerp(animal.animator.GetFloat("moveForward") - (strafeVelocity > 0.3f ? strafeVelocity : 0), moveDirection.z * speedMultiplyer, Time.deltaTime * 12);
            float animatorValue = forward + (strafeVelocity > 0.3f ? strafeVelocity : 0);

            // While the joystick is pulled back, smoothing is skipped and raw z is used, with
            // strafe removed again when the result is above -0.1.
            if (animatorValue > 0 && Player.Instance.joystick.y < 0)
            {
                animatorValue = moveDirection.z + (strafeVelocity > 0.3f ? strafeVelocity : 0);
                if (animatorValue > -0.1f && strafeVelocity > 0.1f)
                {
                    animatorValue -= strafeVelocity;
                }
            }

            // Backward animation is floored at -0.3.
            if (animatorValue < -0.3f)
            {
                animatorValue = -0.3f;
            }

            animal.animator.SetFloat("moveForward", animatorValue);
            RotateModel(animatorValue);
        }
    }

    protected virtual void Move()
    {
        float slopeSpeedCoefficient = 1.0f;

        var forward = animal.transform.forward;
        if (forward.y > 0)
        {
            // Only when facing uphill does the body's tilt slow it: 30 degrees gives 1 - 30/90,
            // about 0.67 speed.
            slopeSpeedCoefficient = 1.0f - Vector3.Angle(Vector3.up, animal.transform.up) / 90.0f;
        }
        totalVelocity = animal.transform.forward.XZ().normalized * moveDirection.z * moveSpeed * speedMultiplyer * slopeSpeedCoefficient;
        animal.rb.velocity = totalVelocity + animal.rb.velocity.Y();
        // Yaw step is x * rotateSpeed * refreshTime, e.g. 1 * 90 * 0.02 = 1.8 degrees per physics
        // step.
        animal.transform.eulerAngles += Vector3.up * moveDirection.x * rotateSpeed * refreshTime;
        
    }

    private void RotateModel(float forward)
    {
        if (forward > 0 && rotateZ)
        {
            Transform model = animal.animator.transform;

            // Lean target, e.g. -30 * 1 * 0.5 = -15 degrees; when the current angle reads above
            // 180 it becomes 345 so the Lerp over raw Euler values does not sweep the long way.
            var targetAngle = -zRotateAngle * forward * moveDirection.x;
            var eulers = model.eulerAngles;

            if (eulers.z > 180)
            {
                targetAngle += 360;
            }

            model.eulerAngles = Vector3.Lerp(model.eulerAngles, model.eulerAngles.XY(targetAngle), Time.deltaTime * 4);

            var angle = model.eulerAngles.z;

            if (angle > 180)
            {
                angle -= 360;
            }

            // The lean, mapped to -180..180, is scaled to a position offset: -15 * 2 / 30 = -1.
            angle *= (zRotateOffset / zRotateAngle);

            model.localPosition = model.localPosition.YZ(angle);
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        if (animal.animator)
        {
            animal.animator.SetInteger("moveType", 0);
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        if (animal.animator)
        {
            Transform model = animal.animator.transform;
            // Resets the model's lean and offset so a pose from RotateModel does not persist while
            // movement is off.
            model.localRotation = Quaternion.identity;
            model.localPosition = Vector3.zero;
        }
    }

    public override bool CheckItem(GameObject item)
    {
        if (item.layer == groundLayer || item.layer == waterLayer)
        {
            if (item.layer == groundLayer)
            {
                groundsList.Add(item);
            }
            if (active && flyButton)
            {
                // The fly button is shown here but not hidden in UncheckItem.
                flyButton.SetActive(true);
            }
            return true;
        }
        return false;
    }

    public override void UncheckItem (GameObject item)
    {
        base.UncheckItem(item);
        if (item.layer == groundLayer)
        {
            groundsList.Remove(item);
        }
    }
}
