/*
 * Simulates and draws a player vehicle whose gravity is recomputed every physics step to point
 * toward the world X axis, with steering acting sideways along X. FixedUpdate takes an orientation
 * sample for smoothing, reads touch or keyboard input, counts grounded wheels, applies wind and
 * monster scaling, and teleports the body when it leaves the play area. It then runs either the
 * running step or the crashed step, depending on m_eState. Update makes a separate render object
 * follow the physics body with a smoothed rotation and drives engine audio. Crash and Respawn
 * switch between states, while powerup timers are set from outside and counted down in the running
 * step, with the score kept in the user's data object.
 */
using System;
using UnityEngine;

/// <summary>
/// Start reads a Rigidbody and BoxCollider from m_physicsObject and a MeshRenderer from
/// m_renderObject's children, so both objects must be assigned before the scene starts.
/// </summary>
public class Player : MonoBehaviour {
    /// <summary>
    /// Ready and Crashed share FixedUpdateCrashed. Demo has no branch in FixedUpdate, so only the
    /// shared input, wind and teleport work runs for it.
    /// </summary>
    public enum State {
        Demo,
        Running,
        Crashed,
        Ready
    }

    /// <summary>
    /// Teleports run in two phases: Disappear shrinks the body to zero scale, then it is moved and
    /// Reappear grows it back to one. None means no teleport is running, which lets scoring and the
    /// bounds check proceed.
    /// </summary>
    private enum TeleportState {
        None,
        Disappear,
        Reappear
    }

    /// <summary>
    /// PressStart is an anchor that trails PressCurrent by at most one unit, so the X gap between
    /// them is the steering input. Touch gives positions in scaled units and the keyboard gives ±1
    /// on X.
    /// </summary>
    private struct ControlData {
        public Vector3 v3PressStart;
        public Vector3 v3PressCurrent;
        public Vector3 v3PressDelta;
        public bool bIsPressed;
    }

    /// <summary>
    /// fScoreAtStart holds the score at takeoff, with 0 meaning no jump is recorded. FixedUpdate
    /// fills it on the first airborne step and ClearJumpStats zeroes it on landing.
    /// </summary>
    private struct JumpStats {
        public float fScoreAtStart;
        public float fRoll;
        public float fPitch;
    }

    [SerializeField] private string m_vehicleName = string.Empty;
    [SerializeField] private float m_fGravity = 9.8f;
    [SerializeField] private float m_fGravityOnGround = 1.0f;
    [SerializeField] private float m_fSpeed = 1.0f;
    [SerializeField] private float m_fTouchSensitivity = 128.0f;
    [SerializeField] private float m_fTurnAmount = 60;
    [SerializeField] private float m_fVisualTurnAmount = 30.0f;
    [SerializeField] private Vector3 m_v3COMOffset = Vector3.zero;
    [SerializeField] private float m_fRenderSmoothing = 3.0f;
    [SerializeField] private float m_fWheelieStabilisation = 0.001f;
    [SerializeField] private float m_fMaxJumpPower = 10.0f;
    [SerializeField] private float m_fMaxTimeStuck = 0.5f;
    [SerializeField] private GameObject m_physicsObject = null;
    [SerializeField] private GameObject m_renderObject = null;
    [SerializeField] private BRIVOBEXWheel[] m_wheels = null;
    [SerializeField] private AudioClip m_engineSound = null;
    [SerializeField] private AudioClip m_impactSound = null;
    [SerializeField] private AudioClip m_impactGroundSound = null;
    [SerializeField] private bool m_bWindInAir = false;
    [SerializeField] private bool m_bWindOnGround = false;
    [SerializeField] private float m_fEngineVolume = 0.6f;
    [SerializeField] private float m_fIdlePitch = 0.5f;
    [SerializeField] private float m_fMinEnginePitch = 0.5f;
    [SerializeField] private float m_fMaxEnginePitch = 3.0f;
    [SerializeField] private bool m_bEnableFlightEmitter = true;

    /// <summary>
    /// Wind weight from 0 to 1. The air or ground wind flags set it to 1 and it decays by 2 per
    /// second, so wind keeps acting for up to half a second after the flag's condition ends.
    /// </summary>
    private float m_fAffectedByWind;
    private AudioSource m_audioSource;
    private AudioSource m_audioSourceEffects;
    private Material m_baseMaterial;
    private MeshRenderer m_baseRenderer;
    private Vector3 m_v3RespawnPosition = Vector3.zero;
    private Quaternion m_qRespawnRotation = Quaternion.identity;
    private Rigidbody m_rigidBody;
    private BoxCollider m_boxCollider;
    /// <summary>
    /// Number of wheels reporting ground contact this physics step. Zero means airborne for
    /// gravity, stabilising, audio and IsOnGround.
    /// </summary>
    private int m_nOnGround;
    private float m_fTimeInAir;
    private int m_nFrontWheelsOnGround;
    private int m_nBackWheelsOnGround;
    private int m_nWheelCount;
    private float m_fCrashResetTimer;
    private float m_fStuckTimer;
    /// <summary>
    /// Squared distance from the world X axis, refreshed in FixedUpdateRunning. The bounds check
    /// treats anything above 2000, about 44.7 units, as out of play.
    /// </summary>
    private float m_fRadiusSqrd;
    private float m_fGameTime;
    private float m_fStateTime;
    /// <summary>
    /// Unit vector from the body toward the X axis, recomputed by ApplyGravity. The defaults here
    /// matter only before the first gravity step.
    /// </summary>
    private Vector3 m_v3Gravity = -Vector3.up;
    private Vector3 m_v3WorldForward = Vector3.up;
    private Vector3 m_v3GroundNormal = -Vector3.forward;
    private Vector3 m_v3GroundForward = Vector3.up;
    private Vector3 m_v3GroundRight = Vector3.right;
    private Vector3 m_v3ForceForward = Vector3.up;
    private Vector3 m_v3PositionNoX = Vector3.zero;
    private Vector3 m_v3GroundPoint = Vector3.zero;
    /// <summary>
    /// Distance along gravity from a point two units above the body to the terrain, so a body
    /// resting on the ground reads about two plus its clearance. It feeds air gravity, fly lift and
    /// jump height.
    /// </summary>
    private float m_fGroundDistance;
    /// <summary>
    /// Highest m_fGroundDistance seen during the current airborne stretch. ApplyGravity resets it
    /// to 0 while any wheel is grounded.
    /// </summary>
    private float m_fJumpMaxHeight;
    private Vector3 m_v3WindTransformed = Vector3.zero;
    private int m_nCurrentScoreTest;
    private bool m_bNewHiScore;
    private GameObject m_smokeEmitter;
    private GameObject m_flyingEmitter;
    private GameObject m_explosionEmitter;
    private GameObject m_fireEmitter;
    /// <summary>
    /// Object colliders whose collisions with the box collider are switched off during
    /// invincibility. Only the first m_nCollidersIgnoredCount entries are live.
    /// </summary>
    private Collider[] m_collidersIgnored;
    private int m_nCollidersIgnoredCount;
    private bool m_bExploded;
    /// <summary>
    /// Countdown to the crash explosion; zero or below means none is pending. Respawn arms it with
    /// 0.75, so an ordinary crash explodes 0.75 seconds later, while 0.001 explodes on the next
    /// crashed step.
    /// </summary>
    private float m_fExplosionTime = -1;
    /// <summary>
    /// A head-on hit with an object opens a window of 0.2 seconds. If speed drops low while it is
    /// open, FixedUpdateRunning crashes the player.
    /// </summary>
    private float m_fPotentialCrashTime;
    private JumpStats m_jumpStats;
    /// <summary>
    /// Pixels-to-units scale for touch input, filled by OnScreenResize from the screen density.
    /// </summary>
    private Vector3 m_v3PressScale = new Vector3(1, 1, 1);
    /// <summary>
    /// The last proximity score kind, its object and the running total. Together they chain
    /// repeated Under, Over or Near Miss awards into one growing announcement.
    /// </summary>
    private Announcer.Priority m_ePreviousScoreType;
    private GameObject m_previousScoreObject;
    private int m_nPreviousScoreAmount;
    private ControlData m_controlData;
    private Player.State m_eState;

    /// <summary>
    /// Upper bound on samples in the orientation ring buffer. The buffer is allocated at this size,
    /// and InitialiseSmoothingData decides how many slots are used.
    /// </summary>
    private const int m_knMaxSmoothingFrames = 20;
    private struct SmoothingTransform {
        public Vector3 right;
        public Vector3 up;
        public Vector3 forward;
    }
    private struct SmoothingData {
        public SmoothingTransform[] transformList;
        public int nCurrentTransform;
        public int nTransformCount;
    };
    /// <summary>
    /// Ring buffer of recent physics-body axes. UpdateSmoothingData writes one sample per physics
    /// step and GetSmoothedDirection averages them for rendering.
    /// </summary>
    private SmoothingData m_smoothingData;

    /// <summary>
    /// Powerup timers in seconds, counted down in FixedUpdateRunning; a positive value means the
    /// powerup is active.
    /// </summary>
    private float m_fBoostTime;
    private float m_fMonsterTime;
    private float m_fFlyTime;
    private float m_fInvincibleTime;
    private int m_nUserId;
    private UserData m_userData;
    private Vector3 m_v3TeleportPosition;
    private TeleportState m_eTeleportState = TeleportState.None;
    private bool m_bPreviousHugeAir = false;
    private Transform m_transformRespawn;
    /// <summary>
    /// Tap-to-respawn progress in FixedUpdateCrashed: 0 waits for release, 1 for press and 2 for
    /// release. 3, set after a respawn, is idle until Crash resets it to 0.
    /// </summary>
    private int m_nRespawnTapState = 0;

    public string GetVehicleName() {
        return m_vehicleName;
    }

    void Start() {
        m_rigidBody = m_physicsObject.GetComponent<Rigidbody>();
        // Shifts the rigidbody's computed centre of mass by the configured offset, which changes
        // how readily the vehicle pitches and rolls.
        m_rigidBody.centerOfMass = m_rigidBody.centerOfMass + m_v3COMOffset;
        m_physicsObject.AddComponent<PlayerRigidBody>();
        m_boxCollider = m_physicsObject.GetComponent<BoxCollider>();

        m_userData = Game.GetUserData(m_nUserId);

        // Each wheel is given the terrain layers and bound to this rigidbody and player before any
        // physics step counts their contacts.
        m_nWheelCount = m_wheels.Length;
        for (int c = 0; c < m_nWheelCount; c++) {
            m_wheels[c].SetGroundLayerMask(Game.knLayerAllTerrainMask);
            m_wheels[c].SetParent(m_rigidBody, this);
        }

        m_nCollidersIgnoredCount = 0;
        // Sized to the world's object limit, which OnCustomCollisionEnter checks before adding, so
        // entries never run past the end.
        m_collidersIgnored = new Collider[WorldMesh.k_nMaxObjects];
        for (int c = 0; c < WorldMesh.k_nMaxObjects; c++) {
            m_collidersIgnored[c] = null;
        }

        m_baseRenderer = m_renderObject.GetComponentInChildren<MeshRenderer>();
        // Keeps the renderer's own material so invincibility flashing can swap to another material
        // and back.
        m_baseMaterial = m_baseRenderer.material;

        // Crash needs m_baseRenderer, which is set above. It resets the run fields and reports the
        // run as ended with an empty message, then the state is overwritten to Ready so
        // tap-to-respawn handles the first start.
        Crash(string.Empty);
        m_eState = Player.State.Ready;

        ClearJumpStats();

        // Each emitter is loaded by resource name and parented to the render object, so it follows
        // the smoothed visual rather than the physics body.
        m_smokeEmitter = (GameObject)Instantiate(Resources.Load("SmokeEmitter", typeof(GameObject)));
        m_smokeEmitter.transform.SetParent(m_renderObject.transform);
        m_smokeEmitter.transform.localPosition = Vector3.up * 0.1f;
        m_smokeEmitter.transform.localRotation = Quaternion.identity;

        m_explosionEmitter = (GameObject)Instantiate(Resources.Load("ExplosionEmitter", typeof(GameObject)));
        m_explosionEmitter.transform.SetParent(m_renderObject.transform);
        m_explosionEmitter.transform.localPosition = Vector3.up * 0.1f;
        m_explosionEmitter.transform.localRotation = Quaternion.identity;

        m_fireEmitter = (GameObject)Instantiate(Resources.Load("FireEmitter", typeof(GameObject)));
        m_fireEmitter.transform.SetParent(m_renderObject.transform);
        m_fireEmitter.transform.localPosition = Vector3.up * 0.1f;
        m_fireEmitter.transform.localRotation = Quaternion.identity;

        if (m_bEnableFlightEmitter) {
            m_flyingEmitter = (GameObject)Instantiate(Resources.Load("FlyingEmitter", typeof(GameObject)));
            m_flyingEmitter.transform.SetParent(m_renderObject.transform);
            m_flyingEmitter.transform.localPosition = Vector3.forward * -0.1f;
            m_flyingEmitter.transform.localRotation = Quaternion.identity;
        }

        // Two sources are added: a looping engine source whose pitch UpdateAudio drives, and a
        // non-looping source for impacts and the explosion.
        m_audioSource = gameObject.AddComponent<AudioSource>();
        if (m_audioSource != null && m_engineSound != null) {
            m_audioSource.clip = m_engineSound;
            m_audioSource.loop = true;
            m_audioSource.volume = Game.GetVolume() * m_fEngineVolume;
            m_audioSource.Play();
        }

        m_audioSourceEffects = gameObject.AddComponent<AudioSource>();
        if (m_audioSourceEffects != null) {
            m_audioSourceEffects.loop = false;
        }

        // The buffer must be allocated before UpdateSmoothingData writes the first sample. That
        // sample makes the first render rotation match the body.
        InitialiseSmoothingData();
        UpdateSmoothingData();

        OnScreenResize();
    }

    /// <summary>
    /// Returns zero before Start has found the rigidbody; GetMagnitudeSquared and GetPosition guard
    /// the same way.
    /// </summary>
    public Vector3 GetVelocity() {
        if (m_rigidBody == null) {
            return Vector3.zero;
        }

        return m_rigidBody.velocity;
    }

    public float GetMagnitudeSquared() {
        if (m_rigidBody == null) {
            return 0.0f;
        }

        return m_rigidBody.velocity.sqrMagnitude;
    }

    public void OnScreenResize() {
        // Scales screen pixels by dpi so a given physical finger movement steers the same on any
        // screen.
        // A platform that cannot tell its density reports 0; the 96 dpi reference stands in then.
        float fDpi = Screen.dpi > 0.0f ? Screen.dpi : 96.0f;
        // Worked example: sensitivity 128 at 96 dpi gives 2 × 1.333 / 96 ≈ 0.0278. UpdateTouch's
        // extra factor of 2.5 then makes one unit about 14.4 pixels, and at 192 dpi one unit is
        // about 28.8 pixels, the same finger distance.
        m_v3PressScale.x = 2.0f * (m_fTouchSensitivity / 96.0f) / fDpi;
        m_v3PressScale.y = 2.0f * (m_fTouchSensitivity / 96.0f) / fDpi;
    }

    private void ClearJumpStats() {
        m_jumpStats.fScoreAtStart = 0.0f;
        m_jumpStats.fRoll = 0.0f;
        m_jumpStats.fPitch = 0.0f;
    }

    /// <summary>
    /// Runs only when no mouse button or touch is held. D is read after A, so holding both steers
    /// right. PressStart at zero makes the steering gap exactly ±1, the same maximum that touch
    /// allows.
    /// </summary>
    private void UpdateKeyboard() {
        m_controlData.bIsPressed = false;

        if (Input.GetKey(KeyCode.A)) {
            m_controlData.bIsPressed = true;
            m_controlData.v3PressDelta = -Vector3.right - m_controlData.v3PressCurrent;
            m_controlData.v3PressCurrent = -Vector3.right;
            m_controlData.v3PressStart = Vector3.zero;
        }
        if (Input.GetKey(KeyCode.D)) {
            m_controlData.bIsPressed = true;
            m_controlData.v3PressDelta = Vector3.right - m_controlData.v3PressCurrent;
            m_controlData.v3PressCurrent = Vector3.right;
            m_controlData.v3PressStart = Vector3.zero;
        }
    }
    /// <summary>
    /// Returns true while the primary button or touch is held. The first held frame anchors
    /// PressStart at the pointer, and later frames drag the anchor along so it stays within one
    /// unit of the pointer.
    /// </summary>
    private bool UpdateTouch() {
        if (Input.GetMouseButton(0)) {
            Vector3 v3NewPos = new Vector3(
                Input.mousePosition.x * m_v3PressScale.x * 2.5f,
                Input.mousePosition.y * m_v3PressScale.y * 2.5f,
                0
            );

            if (m_controlData.bIsPressed) {
                // Example: with the anchor at (0,0) and the pointer at (3,0) the gap is 3, so the
                // anchor moves to (2,0) and the steering gap becomes 1.
                if ((v3NewPos - m_controlData.v3PressStart).magnitude > 1.0f) {
                    m_controlData.v3PressStart = v3NewPos - (v3NewPos - m_controlData.v3PressStart).normalized;
                }

                m_controlData.v3PressDelta = v3NewPos - m_controlData.v3PressCurrent;
                m_controlData.v3PressCurrent = v3NewPos;
            } else {
                m_controlData.v3PressDelta = Vector3.zero;
                m_controlData.v3PressStart = v3NewPos;
                m_controlData.v3PressCurrent = v3NewPos;
                m_controlData.bIsPressed = true;
            }

            return true;
        } else {
            // On release only bIsPressed is cleared. PressStart and PressCurrent keep their last
            // values, which the tap check in FixedUpdateCrashed reads after the release.
            m_controlData.bIsPressed = false;
        }

        return false;
    }

    /// <summary>
    /// Runs every physics step in every state. While pressed, lateral force comes from the X gap
    /// between pointer and anchor. While released, the body's X velocity is set to the wind's X
    /// part, so sideways drift stops.
    /// </summary>
    private void UpdateControls() {
        if (!UpdateTouch()) {
            UpdateKeyboard();
        }
        if (m_controlData.bIsPressed) {
            // Steering weakens the longer the body is airborne: 1 on the ground and 0.25 after 0.1
            // seconds in the air. Flying uses a fixed 0.2.
            float fTurnScale = 1.0f / (1.0f + m_fTimeInAir * 30.0f);
            if (m_fFlyTime > 0.0f) {
                fTurnScale = 0.2f;
            }

            float fTurn = (m_controlData.v3PressCurrent.x - m_controlData.v3PressStart.x) * m_fTurnAmount * fTurnScale * Time.fixedDeltaTime;
            // When wind opposes steering, the steering absorbs it first. A turn of 0.5 against a
            // wind of -0.2 leaves a turn of 0.3. A turn of 0.1 against a wind of -0.3 zeroes the
            // turn and leaves a wind of -0.2.
            float fWind = Vector3.Dot(m_v3WindTransformed, Vector3.right);
            if (fTurn > 0.0f && fWind < 0.0f) {
                float fTest = fTurn + fWind;
                if (fTest < 0.0f) {
                    fTurn = 0.0f;
                    fWind = fTest;
                } else {
                    fTurn += fWind;
                }
            } else if (fTurn < 0.0f && fWind > 0.0f) {
                float fTest = fTurn + fWind;
                if (fTest > 0.0f) {
                    fTurn = 0.0f;
                    fWind = fTest;
                } else {
                    fTurn += fWind;
                }
            }

            // Wind is a velocity change, independent of mass. The turn uses the default force
            // mode, so it is divided by mass and scaled by the step.
            m_rigidBody.AddForce(Vector3.right * fWind, ForceMode.VelocityChange);
            m_rigidBody.AddForce(Vector3.right * fTurn);
        } else {
            float fWind = Vector3.Dot(m_v3WindTransformed, Vector3.right);
            // Near-zero wind is treated as none, so tiny components cannot leave a small sideways
            // drift.
            if (m_v3WindTransformed.sqrMagnitude < 0.00001f) {
                fWind = 0.0f;
            }

            // A change of -(vx - wind) leaves X velocity equal to the wind's X part: vx 2 with a
            // wind of 0.5 gets -1.5.
            m_rigidBody.AddForce(Vector3.right * -(m_rigidBody.velocity.x - fWind), ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// Moves the render object onto the body each frame and turns it either toward the raw crashed
    /// rotation or toward the averaged orientation, which hides physics jitter.
    /// </summary>
    void Update() {
        m_renderObject.transform.position = m_rigidBody.transform.position;

        // Rotation speed grows as the ground normal and this object's up diverge: the factor is 1
        // when aligned, 2 at right angles and 3 when opposite.
        float fLerpValue = m_fRenderSmoothing * Time.deltaTime * (2.0f - Vector3.Dot(m_v3GroundNormal, transform.up));

        if (m_eState == Player.State.Crashed) {
            // For the first half second of a crash the visual turns toward the tumbling body by
            // fLerpValue plus 50 × state time degrees per frame, for example fLerpValue + 20 at
            // 0.4 seconds. After that it snaps to the body.
            if (m_fStateTime > 0.5f) {
                m_renderObject.transform.rotation = m_rigidBody.transform.rotation;
            } else {
                m_renderObject.transform.rotation = Quaternion.RotateTowards(m_renderObject.transform.rotation, m_physicsObject.transform.rotation, fLerpValue + m_fStateTime * 50);
            }
        } else {
            SmoothingTransform forward = GetSmoothedDirection();
            m_renderObject.transform.LookAt(m_renderObject.transform.position + forward.forward, forward.up);
        }

        UpdateAudio();
    }

    private void UpdateAudio() {
        if (m_audioSource == null) {
            return;
        }

        // Pitch follows speed: a minimum of 0.5 at speed 5 gives 2.0. While airborne it is raised
        // to at least min + max × (time in air + 0.5). With a maximum of 3 that is 2.0 at takeoff,
        // and it reaches the cap after about a third of a second.
        float fPitch = m_fMinEnginePitch + m_rigidBody.velocity.magnitude * 0.3f;
        if (m_nOnGround <= 0) {
            fPitch = Mathf.Max(m_fMinEnginePitch + m_fMaxEnginePitch * (m_fTimeInAir + 0.5f), fPitch);
        }

        // Outside Running the engine sits at a fixed idle pitch regardless of speed.
        if (m_eState != State.Running) {
            fPitch = m_fIdlePitch;
        } else {
            fPitch = Mathf.Clamp(fPitch, m_fMinEnginePitch, m_fMaxEnginePitch);
        }

        m_audioSource.volume = Game.GetVolume() * m_fEngineVolume;
        m_audioSource.pitch = fPitch;
    }

    /// <summary>
    /// Order matters. Wind is computed before UpdateControls uses it, and wheel counts come before
    /// the airborne checks and the state step. The bounds teleport runs before the teleport
    /// animation, so a new teleport starts shrinking in the same step.
    /// </summary>
    void FixedUpdate() {
        Game game = Game.GetInstance();
        // Nothing runs until the game instance exists.
        if (game == null) {
            return;
        }

        // One orientation sample per physics step, taken before any of this step's forces are
        // applied.
        UpdateSmoothingData();

        // Position with X removed is the radial offset from the world X axis, used later for the
        // squared radius.
        m_v3PositionNoX = m_rigidBody.position;
        m_v3PositionNoX.x = 0.0f;

        WorldMesh worldMesh = game.GetWorldMesh();
        GameCamera camera = game.GetGameCamera();

        float fWidth = worldMesh.GetWidth();

        // Wind becomes a per-step velocity change scaled by the wind weight, which still holds
        // last step's value at this point.
        m_v3WindTransformed = (game.GetWorld().GetWindVelocity(m_v3WorldForward, -m_v3Gravity) * Time.fixedDeltaTime) * m_fAffectedByWind;
        // Wind along X fades toward the sides: cos(0) = 1 at the centre and cos(1) ≈ 0.54 where
        // |x| equals half the width.
        float fWindDecay = Mathf.Cos(Mathf.Abs(m_rigidBody.transform.position.x * 2.0f) / fWidth);
        m_v3WindTransformed.x *= fWindDecay;

        UpdateControls();

        m_nOnGround = 0;
        m_nFrontWheelsOnGround = 0;
        m_nBackWheelsOnGround = 0;
        // A wheel whose position flags include both Back and Front counts toward both tallies,
        // while m_nOnGround counts each grounded wheel once.
        for (int c = 0; c < m_nWheelCount; c++) {
            m_wheels[c].SetGroundDirection(m_v3Gravity);
            if (m_wheels[c].IsOnGround()) {
                ++m_nOnGround;
                int nPosition = (int)m_wheels[c].GetPosition();
                if ((nPosition & (int)BRIVOBEXWheel.Position.Back) != 0) {
                    ++m_nBackWheelsOnGround;
                }

                if ((nPosition & (int)BRIVOBEXWheel.Position.Front) != 0) {
                    ++m_nFrontWheelsOnGround;
                }
            }
        }

        if (m_nOnGround == 0) {
            m_fTimeInAir += Time.fixedDeltaTime;
            // Caps outward speed during a jump: an upward speed of 14 with a maximum of 10 gets a
            // change of 4 along gravity, leaving 10.
            float fVel = Vector3.Dot(m_rigidBody.velocity, -m_v3Gravity);
            if (fVel > m_fMaxJumpPower) {
                m_rigidBody.AddForce(m_v3Gravity * (fVel - m_fMaxJumpPower), ForceMode.VelocityChange);
            }

            // Records the score at takeoff once per jump. The landing branch clears it, and the
            // air-score limit in FixedUpdateRunning depends on that.
            if (m_jumpStats.fScoreAtStart <= 0.0f) {
                m_jumpStats.fScoreAtStart = GetScore();
            }

            if (m_bWindInAir) {
                m_fAffectedByWind = 1.0f;
            }
        } else {
            // Jump stats are cleared only on the first grounded step after air time, since
            // m_fTimeInAir is zeroed straight afterwards.
            if (m_fTimeInAir > 0.0f) {
                ClearJumpStats();
            }

            m_fTimeInAir = 0.0f;

            // Halves the velocity component heading into the ground each grounded step: moving at
            // 4 toward the axis removes 2.
            float fSpeed = Vector3.Dot(m_rigidBody.velocity, m_v3Gravity.normalized) * 0.5f;
            if (fSpeed > 0.0f) {
                m_rigidBody.AddForce(m_v3Gravity * -fSpeed, ForceMode.VelocityChange);
                Debug.DrawLine(m_rigidBody.transform.position, m_rigidBody.transform.position + (m_v3Gravity * -fSpeed), Color.red);
            }

            if (m_bWindOnGround) {
                m_fAffectedByWind = 1.0f;
            }
        }

        if (m_fAffectedByWind > 0.0f) {
            // Wind is held off for the first second of a state, so a fresh respawn is not pushed
            // at once. The weight still decays from 1 to 0 over half a second unless it is
            // renewed.
            if (m_fStateTime > 1.0f) {
                m_rigidBody.AddForce(m_v3WindTransformed, ForceMode.VelocityChange);
            }
            m_fAffectedByWind -= Time.fixedDeltaTime * 2.0f;

            if (m_fAffectedByWind < 0.0f) {
                m_fAffectedByWind = 0;
            }
        }

        // Monster mode scales the render and physics objects together by one unit per second, up
        // to the game's monster amount. Once the timer runs out they shrink back to 1 at the same
        // rate.
        if (m_fMonsterTime > 0.0f) {
            m_fMonsterTime -= Time.fixedDeltaTime;
            if (m_fMonsterTime < 0.0f) {
                m_fMonsterTime = 0;
            }
            if (m_renderObject.transform.localScale.x < game.GetMonsterAmount()) {
                Vector3 v3Scale = m_renderObject.transform.localScale + (Vector3.one * Time.fixedDeltaTime);
                m_renderObject.transform.localScale = v3Scale;
                m_physicsObject.transform.localScale = v3Scale;
            }
        } else if (m_renderObject.transform.localScale.x > 1.0f) {
            Vector3 v3Scale = m_renderObject.transform.localScale - (Vector3.one * Time.fixedDeltaTime);
            if (v3Scale.x < 1.0f) {
                v3Scale = Vector3.one;
            }
            m_renderObject.transform.localScale = v3Scale;
            m_physicsObject.transform.localScale = v3Scale;
        }


        // Skipped while the camera is locked or a teleport is running. The player is moved when
        // farther than about 44.7 units from the X axis, beyond half the width on X, or when the
        // line from the camera to the terrain below hits the cabinet layer.
        if (camera.GetMode() != GameCamera.Mode.CameraLocked && m_eTeleportState == TeleportState.None) {
            RaycastHit hitInfo;
            bool bHit = Physics.Raycast(m_rigidBody.transform.position, m_v3Gravity, out hitInfo, 1000.0f, Game.knLayerAllTerrainMask);
            Vector3 v3NewTarget = hitInfo.point;

            if (m_fRadiusSqrd > 2000.0f
                || Mathf.Abs(m_rigidBody.transform.position.x) > worldMesh.GetWidth() * 0.5f
                || (bHit && Physics.Raycast(camera.transform.position, (v3NewTarget - camera.transform.position).normalized, out hitInfo, 1000.0f, Game.knLayerCabinet))) {
                // The target is at the opposite X edge: positive x goes to -width/2 and x ≤ 0 goes
                // to +width/2, then 0.5 units back inside.
                float fXDirection = 1.0f;
                if (m_rigidBody.transform.position.x > 0.0f) {
                    fXDirection = -1.0f;
                }

                Vector3 v3Point = m_rigidBody.transform.position;
                v3Point.x = fWidth * 0.5f * fXDirection;
                // Scaling Y and Z by 100 moves the probe far out along the same radial line, so
                // the ray cast toward the axis against any layer finds the outermost surface at
                // that angle. The hit is then lifted 0.01 units back out.
                v3Point.y *= 100.0f;
                v3Point.z *= 100.0f;

                if (Physics.Raycast(v3Point, m_v3Gravity, out hitInfo, 1000.0f)) {
                    v3Point = camera.ConstrainToMaxVisiblePlayArea(hitInfo.point - (m_v3Gravity * 0.01f));
                } else {
                    // With no hit the probe returns to the player's radius and moves one unit
                    // outward from the axis before the camera clamps it.
                    v3Point.y *= 0.01f;
                    v3Point.z *= 0.01f;
                    v3Point -= m_v3Gravity;
                    v3Point = camera.ConstrainToMaxVisiblePlayArea(v3Point);
                }

                v3Point.x -= 0.5f * fXDirection;
                Teleport(v3Point);
            }
        }

        // Shrink and grow both run at 4 units of scale per second, so each phase takes about a
        // quarter of a second from scale 1.
        if (m_eTeleportState != TeleportState.None) {
            float fScale = m_renderObject.transform.localScale.x;
            if (m_eTeleportState == TeleportState.Disappear) {
                fScale -= 4.0f * Time.fixedDeltaTime;
                if (fScale <= 0.0f) {
                    m_rigidBody.transform.position = m_v3TeleportPosition;
                    m_renderObject.transform.position = m_v3TeleportPosition;

                    // Stands the body upright at the target: up points away from the X axis, and
                    // forward is right × up, the direction of travel around the axis.
                    Vector3 v3Normal = m_v3TeleportPosition;
                    v3Normal.x = 0.0f;
                    v3Normal.Normalize();

                    Quaternion newRotation = Quaternion.LookRotation(Vector3.Cross(Vector3.right, v3Normal).normalized, v3Normal);
                    m_rigidBody.transform.rotation = newRotation;
                    m_renderObject.transform.rotation = newRotation;

                    // Velocities are cleared so the body carries none of its old motion to the new
                    // place.
                    m_rigidBody.velocity = Vector3.zero;
                    m_rigidBody.angularVelocity = Vector3.zero;

                    // Only after two seconds in the state does a target within one unit of either
                    // X edge get a 0.5 push back toward the centre.
                    if (m_fStateTime > 2.0f) {
                        if (m_v3TeleportPosition.x > fWidth * 0.5f - 1.0f) {
                            m_rigidBody.AddForce(-Vector3.right * 0.5f, ForceMode.VelocityChange);
                        } else if (m_v3TeleportPosition.x < -fWidth * 0.5f + 1.0f) {
                            m_rigidBody.AddForce(Vector3.right * 0.5f, ForceMode.VelocityChange);
                        }
                    }

                    ResetSmoothingData(); // to prevent rotation smoothing from rotating between our teleport location

                    m_eTeleportState = TeleportState.Reappear;
                } else {
                    SetScale(fScale);
                }
            } else if (m_eTeleportState == TeleportState.Reappear) {
                fScale += 4.0f * Time.fixedDeltaTime;
                if (fScale >= 1.0f) {
                    SetScale(1.0f);
                    m_eTeleportState = TeleportState.None;
                } else {
                    SetScale(fScale);
                }
            }
        }

        // Demo has no case here, so only the shared work above runs for it.
        switch (m_eState) {
            case State.Running:
                FixedUpdateRunning();
            break;
            case State.Crashed:
            case State.Ready:
                FixedUpdateCrashed();
            break;
        }
    }

    /// <summary>
    /// Only starts the shrink; FixedUpdate moves the body once the scale reaches zero. A call
    /// during a teleport replaces the target and shrinks from the current scale.
    /// </summary>
    public void Teleport(Vector3 v3Position) {
        m_eTeleportState = TeleportState.Disappear;
        m_v3TeleportPosition = v3Position;
    }

    public void SetScale(float fScale) {
        SetScale(new Vector3(fScale, fScale, fScale));
    }

    /// <summary>
    /// Physics and render objects are kept at the same scale so the collider matches what is drawn.
    /// </summary>
    public void SetScale(Vector3 v3Scale) {
        m_renderObject.transform.localScale = v3Scale;
        m_physicsObject.transform.localScale = v3Scale;
    }

    public void SetRespawnTransform(Transform respawn) {
        m_transformRespawn = respawn;
    }

    /// <summary>
    /// Called from both the running and the crashed steps, so gravity also acts on a crashed or
    /// waiting body.
    /// </summary>
    private void ApplyGravity() {
        m_v3Gravity = -m_rigidBody.transform.position;
        m_v3Gravity.x = 0.0f;
        m_v3Gravity.Normalize();

        if (m_nOnGround > 0) {
            // The force mode scales by mass and step, and the 60 × step factor is 1 at a 60 Hz
            // step. With 0.02 second steps the multiplier is 1.2.
            m_rigidBody.AddForce((m_v3Gravity * m_fGravityOnGround) * 60.0f * Time.fixedDeltaTime);
            m_fJumpMaxHeight = 0.0f;
        } else {
            // Airborne gravity strengthens with height: a ground distance of 2 gives 1.6 times,
            // and 6 or more gives the cap of 2.8 times.
            float fGravityScale = 1.0f + Mathf.Clamp(m_fGroundDistance, 0.0f, 6.0f) * 0.3f;
            m_rigidBody.AddForce((m_v3Gravity * m_fGravity * fGravityScale) * 60.0f * Time.fixedDeltaTime);
            if (m_fGroundDistance > m_fJumpMaxHeight) {
                m_fJumpMaxHeight = m_fGroundDistance;
            }
        }
    }

    /// <summary>
    /// Reports the base strength ApplyGravity uses, without the height scaling.
    /// </summary>
    public float GetGravityPower() {
        if (m_nOnGround > 0) {
            return m_fGravityOnGround;
        }
        return m_fGravity;
    }

    public Vector3 GetGravity() {
        return m_v3Gravity;
    }

    public Vector3 GetPosition() {
        if (m_rigidBody == null) {
            return Vector3.zero;
        }
        return m_rigidBody.transform.position;
    }

    /// <summary>
    /// Applies corrective torques from wheel heights: roll from left against right, pitch from
    /// front against back. A yaw torque either turns the body toward its travel on the ground or
    /// removes spin in the air.
    /// </summary>
    private void Stabilise() {
        float fHeightRight = 0.0f;
        float fHeightLeft = 0.0f;
        float fHeightFront = 0.0f;
        float fHeightBack = 0.0f;

        BRIVOBEXWheel.Position frontmostPosition = BRIVOBEXWheel.Position.Center;
        float fFrontmostDistance = 0.0f;

        for (int c = 0; c < m_nWheelCount; c++) {
            int nPosition = (int)m_wheels[c].GetPosition();
            Vector3 v3Difference = m_wheels[c].transform.position - m_v3GroundPoint;
            float fHeight = 0.0f;
            // In the air, heights are taken along the outward direction from the world origin. On
            // the ground, they are taken from the ground hit point along the ground normal.
            if (m_nOnGround <= 0) {
                fHeight = Vector3.Dot(m_wheels[c].transform.position, -m_v3Gravity);
            } else {
                fHeight = Vector3.Dot(v3Difference, m_v3GroundNormal);
            }

            if ((nPosition & (int)(BRIVOBEXWheel.Position.Back)) != 0) {
                fHeightBack += fHeight;
            }
            if ((nPosition & (int)(BRIVOBEXWheel.Position.Front)) != 0) {
                fHeightFront += fHeight;
            }

            if ((nPosition & (int)(BRIVOBEXWheel.Position.Right)) != 0) {
                fHeightRight += fHeight;
            }
            if ((nPosition & (int)(BRIVOBEXWheel.Position.Left)) != 0) {
                fHeightLeft += fHeight;
            }

            float fDistance = Vector3.Dot(v3Difference, m_v3GroundForward);
            if (fDistance > fFrontmostDistance) {
                frontmostPosition = (BRIVOBEXWheel.Position)nPosition;
                fFrontmostDistance = fDistance;
            }
        }

        // Corrections use x × |x|, squared with the sign kept, so small tilts get little torque
        // and large ones much more. A left-right difference of 0.1 gives a scale of 1 and a torque
        // of 1 × stabilisation.
        float fLeftRightScale = (fHeightLeft - fHeightRight) * 10.0f;
        float fFrontBackScale = (fHeightFront - fHeightBack) * 15.0f;

        // Roll is corrected only while the front-back scale is negative or fewer than three wheels
        // are grounded.
        if (fFrontBackScale < 0.0f || m_nOnGround < 3) {
            m_rigidBody.AddRelativeTorque(Vector3.forward * fLeftRightScale * Mathf.Abs(fLeftRightScale) * -m_fWheelieStabilisation, ForceMode.VelocityChange);
        }

        // Pitch is corrected only with fewer than three wheels grounded, and positive corrections
        // are cut to 80 percent. In the air, below a scale of 1.8, a tenth of the pitch spin is
        // also removed each step.
        if (m_nOnGround < 3 && Mathf.Abs(fFrontBackScale) > 0.0f) {
            if (fFrontBackScale > 0.0f) {
                fFrontBackScale *= 0.8f;
            }

            if (m_nOnGround <= 0 && fFrontBackScale < 1.8f) {
                m_rigidBody.AddTorque(Vector3.Dot(m_rigidBody.angularVelocity, m_rigidBody.transform.right) * -0.1f * m_rigidBody.transform.right, ForceMode.VelocityChange);
            }
            m_rigidBody.AddRelativeTorque(Vector3.right * fFrontBackScale * Mathf.Abs(fFrontBackScale) * m_fWheelieStabilisation, ForceMode.VelocityChange);
        }

        float fVel = 0.0f;
        // Airborne and not flying leaves fVel at 0, which strips all spin about body up below.
        // Flying turns the body at up to 5 degrees per step toward an up vector leaned by X speed.
        // On the ground fVel is twice the alignment of body up with the ground normal.
        if (m_nOnGround <= 0 && m_fFlyTime <= 0.0f) {
            fVel = 0.0f;
        } else if (m_fFlyTime > 0.0f) {
            Quaternion newRotation = new Quaternion();

            Vector3 v3Up = -m_v3Gravity + (m_rigidBody.velocity.x * Vector3.right);
            v3Up.Normalize();
            newRotation.SetLookRotation(m_v3WorldForward, v3Up);

            m_rigidBody.transform.rotation = Quaternion.RotateTowards(m_rigidBody.transform.rotation, newRotation, 5.0f);
        } else {
            fVel = Vector3.Dot(m_rigidBody.transform.up, m_v3GroundNormal) * 2.0f;
        }

        // Above 0.8, with body up within about 66 degrees of the ground normal, the yaw torque
        // follows how far the travel direction points along body right. Near-zero velocity uses
        // world forward instead.
        if (fVel > 0.8f) {
            Vector3 v3Vel = m_rigidBody.velocity;
            float fGravityVelocity = Vector3.Dot(v3Vel, m_v3Gravity);
            v3Vel += m_v3Gravity * fGravityVelocity;
            if (v3Vel.sqrMagnitude <= 0.01f) {
                v3Vel = m_v3WorldForward;
            }
            v3Vel.Normalize();
            float fTorque = Vector3.Dot(v3Vel, m_rigidBody.transform.right);
            m_rigidBody.AddTorque(m_rigidBody.transform.up * fTorque * m_fVisualTurnAmount, ForceMode.VelocityChange);
        } else {
            if (m_nOnGround <= 0) {
                m_rigidBody.AddTorque(Vector3.Dot(m_rigidBody.angularVelocity, m_rigidBody.transform.up) * -1.0f * m_rigidBody.transform.up, ForceMode.VelocityChange);
            }
        }

    }

    /// <summary>
    /// Turns collisions back on for every recorded collider and empties the list, null entries
    /// included.
    /// </summary>
    private void UnIgnoreColliders() {
        for (int c = 0; c < m_nCollidersIgnoredCount; c++) {
            if (m_collidersIgnored[c] != null) {
                Physics.IgnoreCollision(m_boxCollider, m_collidersIgnored[c], false);
            }
            m_collidersIgnored[c] = null;
        }
        m_nCollidersIgnoredCount = 0;
    }

    private void EndInvincibility() {
        m_fInvincibleTime = 0.0f;
        UnIgnoreColliders();
        m_baseRenderer.material = m_baseMaterial;
    }

    /// <summary>
    /// Running step in order: gravity and stabilising, timers, the ground probe, the driving force,
    /// air and trick scoring, proximity scoring, then the stuck and crash checks.
    /// </summary>
    private void FixedUpdateRunning() {
        ApplyGravity();
        Stabilise();
        GameHud hud = GameHud.GetInstance();

        m_fGameTime += Time.fixedDeltaTime;
        m_fStateTime += Time.fixedDeltaTime;

        float fBoostSpeed = 0.0f;
        if (m_fBoostTime > 0.0f) {
            m_fBoostTime -= Time.fixedDeltaTime;
            if (m_fBoostTime < 0.0f) {
                m_fBoostTime = 0;
            }
            // Boost fades in its final stretch. With speed 1 and a maximum boost of 2, 5 seconds
            // left gives 2 (capped) and 0.5 seconds left gives 0.5.
            fBoostSpeed = m_fSpeed * m_fBoostTime;
            float fMaxBoost = Game.GetInstance().GetSpeedBoostAmount();
            if (fBoostSpeed > m_fSpeed * fMaxBoost) {
                fBoostSpeed = m_fSpeed * fMaxBoost;
            }
        }

        if (m_fFlyTime > 0.0f) {
            m_fFlyTime -= Time.fixedDeltaTime;

            // Lift falls with height, from 6 at the ground to 0 at six units. Below the fly
            // height, a further 6 per second outward and 3 percent of any falling speed are added
            // as velocity change.
            float fForce = (6.0f - Mathf.Clamp(m_fGroundDistance, 0.0f, 6.0f)) * 1.0f;
            m_rigidBody.AddForce(-m_v3Gravity * fForce * Time.fixedDeltaTime);
            if (m_fGroundDistance < Game.GetInstance().GetFlyHeight()) {
                float fDownVel = Vector3.Dot(m_v3Gravity, m_rigidBody.velocity);
                if (fDownVel > 0.0f) {
                    m_rigidBody.AddForce(-m_v3Gravity * fDownVel * 0.03f, ForceMode.VelocityChange);
                }
                m_rigidBody.AddForce(-m_v3Gravity * 6.0f * Time.fixedDeltaTime, ForceMode.VelocityChange);
            }

            // Flying sets a forward speed bonus only when no boost is active.
            if (fBoostSpeed <= 0.0f) {
                fBoostSpeed = m_fSpeed * Game.GetInstance().GetFlySpeedAmount();
            }

            // All spin is cancelled on the step the flight ends.
            if (m_fFlyTime < 0.0f) {
                m_fFlyTime = 0.0f;
                m_rigidBody.AddTorque(-m_rigidBody.angularVelocity, ForceMode.VelocityChange);
            }
        }

        if (m_fInvincibleTime > 0.0f) {
            m_fInvincibleTime -= Time.fixedDeltaTime;
            // Flashing toggles every tenth of a second. With 1.25 seconds left the value is 12,
            // which is even, so the invincible material shows; 1.15 gives 11 and the base
            // material.
            int nSec = (int)(m_fInvincibleTime * 10.0f);
            if ((nSec & 1) == 1) {
                m_baseRenderer.material = m_baseMaterial;
            } else {
                m_baseRenderer.material = Game.GetInstance().GetInvincibleMaterial();
            }

            if (m_fInvincibleTime <= 0.0f) {
                EndInvincibility();
            }
        }


        // World forward is right × outward, the way around the X axis. Ground right uses last
        // step's ground vectors, before the probe below refreshes them.
        m_v3WorldForward = Vector3.Cross(Vector3.right, -m_v3Gravity).normalized;
        m_v3GroundRight = Vector3.Cross(m_v3GroundNormal, m_v3GroundForward).normalized;

        RaycastHit ray;
        // The probe starts two units above the body so it still finds the surface when the body
        // dips into it. A miss keeps last step's ground values.
        Vector3 v3Origin = m_physicsObject.transform.position - (m_v3Gravity * 2.0f);
        if (Physics.Raycast(v3Origin, m_v3Gravity, out ray, 10000.0f, Game.knLayerAllTerrainMask)) {
            m_v3GroundPoint = ray.point;
            m_v3GroundNormal = ray.normal;
            m_v3GroundForward = Vector3.Cross(Vector3.right, m_v3GroundNormal).normalized;
            m_fGroundDistance = ray.distance;
        }


        // The driving direction defaults to ground forward and is replaced by the wheel ground
        // direction that points most outward. Wheels reporting a zero vector are skipped.
        m_v3ForceForward = m_v3GroundForward;
        float fLowestAngle = -1000000.0f;
        for (int c = 0; c < m_nWheelCount; c++) {
            Vector3 v3GroundForward = m_wheels[c].GetGroundForward();
            if (v3GroundForward.sqrMagnitude > 0.0f) {
                float fDot = Vector3.Dot(-m_v3Gravity, v3GroundForward);
                if (fDot > fLowestAngle) {
                    fLowestAngle = fDot;
                    m_v3ForceForward = v3GroundForward;
                }
            }
        }

        float fMinForce = Vector3.Dot(m_v3WindTransformed, m_v3WorldForward);
        float fVelocity = Vector3.Dot(m_rigidBody.velocity, m_v3WorldForward);

        // fSpeed is the change needed to reach the target in one step, where the target is speed +
        // boost + forward wind. At speed 1, with no boost or wind and a forward speed of 0.6, it
        // is 0.4.
        float fSpeed = m_fSpeed + fBoostSpeed + fMinForce - fVelocity;
        // Driving is held off during the shrink phase within the first second of a state, which
        // covers the teleport that Respawn starts.
        if (m_eTeleportState != TeleportState.Disappear || m_fStateTime > 1.0f) {
            if (m_nOnGround <= 0) {
                m_rigidBody.AddForce(m_v3WorldForward * fSpeed, ForceMode.VelocityChange);
            } else {
                // Dividing by the alignment makes the push along the slope give the needed change
                // along world forward: needing 0.4 at an alignment of 0.5 pushes 0.8 along the
                // slope.
                float fDot = Vector3.Dot(m_v3WorldForward, m_v3ForceForward);
                if (fDot != 0.0f) {
                    fSpeed /= fDot;
                }
                m_rigidBody.AddForce(m_v3ForceForward * fSpeed, ForceMode.VelocityChange);
            }
        }

        float fPreviousRadius = m_fRadiusSqrd;
        m_fRadiusSqrd = m_v3PositionNoX.sqrMagnitude;

        float fScoreAmount = 1.0f;
        bool bPreviousHugeAir = m_bPreviousHugeAir;
        m_bPreviousHugeAir = false;
        // No air or trick score for the first two seconds of a run.
        if (m_fGameTime > 2.0f) {
            // The radius bonus stops once a jump has earned 2000 since takeoff. On the ground
            // fScoreAtStart is 0, so there it stops once the total score reaches 2000.
            if (GetScore() - m_jumpStats.fScoreAtStart < 2000.0f) {
                float fAir = Mathf.Abs(m_fRadiusSqrd - fPreviousRadius);
                // The bonus grows with the square of the change in squared radius and shrinks with
                // air time beyond one second. A change of 0.1 in one step adds 0.01 × 10000 = 100,
                // and half that after two seconds in the air.
                fScoreAmount += (fAir * fAir * 10000.0f) / Mathf.Clamp(m_fTimeInAir, 1.0f, 1000000.0f);
            }

            if (m_fBoostTime > 0.0f) {
                fScoreAmount += 800;
            }
            if (m_fMonsterTime > 0.0f) {
                fScoreAmount += 200;
            }

            // Height announcements are skipped while flying. The huge-air challenge counts once
            // per streak of huge-air steps, while the announcement repeats each step until
            // landing.
            if (m_fFlyTime <= 0.0f) {
                if (m_fJumpMaxHeight > 6.0f) {
                    GameHud.GetInstance().Announce("HUGE Air", Announcer.Priority.HugeAir);
                    if (!bPreviousHugeAir) {
                        ChallengeManager.AddHugeAir();
                    }
                    m_bPreviousHugeAir = true;
                } else if (m_fJumpMaxHeight > 3.0f) {
                    GameHud.GetInstance().Announce("Big Air");
                }
            }
        }

        // Each step adds the amount × step time × 0.1, plus a flat 0.005. With an amount of 1 and
        // 0.02 second steps that is 0.002 + 0.005, and AddScore drops both while a teleport runs.
        AddScore(fScoreAmount * Time.fixedDeltaTime * 0.1f);
        AddScore(0.005f); // distance traveled

        // Probes start 0.05 above the body and run only while the stuck timer is zero. The first
        // match wins: an object outward scores Under, then one toward the axis within the origin's
        // distance from the world origin minus one, then one within 0.2 on either side on X.
        Vector3 v3ScoreOrigin = m_physicsObject.transform.position + m_physicsObject.transform.up*0.05f;
        if (m_fStuckTimer <= 0.0f) {
            RaycastHit hitInfo;
            if (Physics.Raycast(v3ScoreOrigin, -m_v3Gravity, out hitInfo, 1000.0f, Game.knLayerAllObjectsMask)) {
                // The running total restarts when the kind changes and grows while it repeats. The
                // challenge counter bumps on a kind change or a new object, so staying under one
                // object counts once while the display shows 200, 400, 600.
                if (m_ePreviousScoreType != Announcer.Priority.UnderObject) {
                    m_nPreviousScoreAmount = 0;
                    ChallengeManager.AddUnderObject();
                } else if (m_previousScoreObject != hitInfo.collider.gameObject) {
                    ChallengeManager.AddUnderObject();
                }
                m_nPreviousScoreAmount += 200;

                GameHud.GetInstance().Announce("Under", Announcer.Priority.UnderObject, m_nPreviousScoreAmount);
                m_ePreviousScoreType = Announcer.Priority.UnderObject;
                m_previousScoreObject = hitInfo.collider.gameObject;

                AddScore(200);
            } else if (Physics.Raycast(v3ScoreOrigin, m_v3Gravity, out hitInfo, v3ScoreOrigin.magnitude - 1.0f, Game.knLayerAllObjectsMask)) {
                if (m_ePreviousScoreType != Announcer.Priority.OverObject) {
                    m_nPreviousScoreAmount = 0;
                    ChallengeManager.AddJumpOver();
                } else if (m_previousScoreObject != hitInfo.collider.gameObject) {
                    ChallengeManager.AddJumpOver();
                }
                m_nPreviousScoreAmount += 50;
                GameHud.GetInstance().Announce("Over", Announcer.Priority.OverObject, m_nPreviousScoreAmount);
                m_ePreviousScoreType = Announcer.Priority.OverObject;
                m_previousScoreObject = hitInfo.collider.gameObject;

                AddScore(50);
            } else if (Physics.Raycast(v3ScoreOrigin, Vector3.right, out hitInfo, 0.2f, Game.knLayerAllObjectsMask)) {
                if (m_ePreviousScoreType != Announcer.Priority.NearMiss) {
                    m_nPreviousScoreAmount = 0;
                    ChallengeManager.AddNearMiss();
                } else if (m_previousScoreObject != hitInfo.collider.gameObject) {
                    ChallengeManager.AddNearMiss();
                }
                m_nPreviousScoreAmount += 20;
                GameHud.GetInstance().Announce("Near Miss", Announcer.Priority.NearMiss, m_nPreviousScoreAmount);
                m_ePreviousScoreType = Announcer.Priority.NearMiss;
                m_previousScoreObject = hitInfo.collider.gameObject;

                AddScore(20);
            } else if (Physics.Raycast(v3ScoreOrigin, -Vector3.right, out hitInfo, 0.2f, Game.knLayerAllObjectsMask)) {
                if (m_ePreviousScoreType != Announcer.Priority.NearMiss) {
                    m_nPreviousScoreAmount = 0;
                    ChallengeManager.AddNearMiss();
                } else if (m_previousScoreObject != hitInfo.collider.gameObject) {
                    ChallengeManager.AddNearMiss();
                }
                m_nPreviousScoreAmount += 20;
                GameHud.GetInstance().Announce("Near Miss", Announcer.Priority.NearMiss, m_nPreviousScoreAmount);
                m_ePreviousScoreType = Announcer.Priority.NearMiss;
                m_previousScoreObject = hitInfo.collider.gameObject;

                AddScore(20);
            } else if (m_ePreviousScoreType != Announcer.Priority.None) {
                m_ePreviousScoreType = Announcer.Priority.None;
                m_previousScoreObject = null;
                m_nPreviousScoreAmount = 0;
            }
        }

        if (hud) {
            hud.SetScoreText((int)GetScore());
        }

        // Speed under about 0.32 counts as stuck. The crash comes after m_fMaxTimeStuck, after
        // 0.12 seconds airborne once the state is a second old, or at once while a head-on window
        // is open. An early crash also sets the explosion for the next crashed step.
        if (m_rigidBody.velocity.sqrMagnitude < 0.1f) {
            m_fStuckTimer += Time.fixedDeltaTime;
            if (m_fStuckTimer > m_fMaxTimeStuck || (m_nOnGround <= 0 && m_fStuckTimer > 0.12f && m_fStateTime > 1.0f || m_fPotentialCrashTime > 0.0f)) {
                if (m_fStuckTimer < m_fMaxTimeStuck) {
                    m_fExplosionTime = 0.001f;
                }
                Crash("Stuck!", false);
            }
        } else {
            m_fStuckTimer = 0.0f;
        }

        // The head-on window runs down only after the check above, so a hit followed by a slow
        // step within 0.2 seconds crashes the player.
        if (m_fPotentialCrashTime > 0.0f) {
            m_fPotentialCrashTime -= Time.fixedDeltaTime;
            if (m_fPotentialCrashTime < 0.0f) {
                m_fPotentialCrashTime = 0.0f;
            }
        }
    }

    /// <summary>
    /// Also serves the Ready state. Gravity keeps acting, a pending explosion goes off when its
    /// timer runs out, and a deliberate tap on the terrain respawns the player there.
    /// </summary>
    private void FixedUpdateCrashed() {
        ApplyGravity();
        m_fStateTime += Time.fixedDeltaTime;

        if (m_fExplosionTime > 0.0f) {
            m_fExplosionTime -= Time.fixedDeltaTime;
            if (m_fExplosionTime <= 0.0f) {
                m_bExploded = true;

                // The pop is mostly outward, with up to 0.3 of random jitter on each axis, applied
                // as a velocity change of six times that vector.
                Vector3 v3Force = -m_v3Gravity + new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
                m_rigidBody.AddForce(v3Force * 6.0f, ForceMode.VelocityChange);
                Game game = Game.GetInstance();
                if (game != null) {
                    AudioClip explosion = game.GetExplosionSound();
                    if (m_audioSourceEffects != null && explosion != null) {
                        float fVolume = 1.0f;
                        m_audioSourceEffects.volume = fVolume * Game.GetVolume();
                        m_audioSourceEffects.clip = explosion;
                        m_audioSourceEffects.Play();
                    }
                }
            }
        }

        // While the UI is above the full level, taps are ignored and the sequence restarts from
        // waiting for release.
        if (Game.GetUiLevel() > Game.UiLevel.Full) {
            m_controlData.bIsPressed = false;
            m_nRespawnTapState = 0;
        } else if (Game.IsFlyInComplete() == true) {
            // Requiring release, press, then release means a press held over from driving cannot
            // respawn; only a fresh tap does. UpdateControls keeps filling the control data in
            // these states.
            switch (m_nRespawnTapState) {
                case 0:
                    // need to release the finger/mouse first
                    if (m_controlData.bIsPressed == false) {
                        m_nRespawnTapState = 1;
                    }
                break;
                case 1:
                    // now wait for press
                    if (m_controlData.bIsPressed == true) {
                        m_nRespawnTapState = 2;
                    }
                break;
                case 2:
                    // now wait for release
                    if (m_controlData.bIsPressed == false) {
                        m_nRespawnTapState = 0;

                        if (GameOverHud.GetInstance().IsButtonPressed() == false) {
                            // A drag of 0.9 units or more, or a press on a game-over button, does
                            // not count as a tap. The respawn point is 0.5 units outward from the
                            // terrain hit under the pointer.
                            Vector3 vecDelta = m_controlData.v3PressCurrent - m_controlData.v3PressStart;
                            if (vecDelta.magnitude < 0.9f) {
                                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                                RaycastHit hit;
                                if (Physics.Raycast(ray, out hit, 1000000000.0f, Game.knLayerAllTerrainMask)) {
                                    Vector3 v3Normal = hit.point;
                                    v3Normal.x = 0.0f;
                                    v3Normal.Normalize();

                                    m_v3RespawnPosition = hit.point + (v3Normal * 0.5f);

                                    m_nRespawnTapState = 1;
                                    Respawn(m_v3RespawnPosition);
                                    // State 3 falls to the default case, so further taps do
                                    // nothing until the next Crash resets it to 0.
                                    m_nRespawnTapState = 3;
                                }
                            }
                        }
                    }
                break;

                default:
                break;
            }
        }
    }

    /// <summary>
    /// Used for real crashes and by Start. bInstant sets the explosion for the next crashed step;
    /// otherwise the timer left by Respawn decides, and the field default of -1 means no explosion.
    /// </summary>
    public void Crash(string message, bool bInstant = false) {
        m_eState = State.Crashed;
        m_nRespawnTapState = 0;

        m_fCrashResetTimer = 10.0f;
        m_fStateTime = 0.0f;
        m_fPotentialCrashTime = 0.0f;

        m_baseRenderer.material = m_baseMaterial;

        // Clears the proximity chain so the next run's first award starts a new count.
        m_ePreviousScoreType = Announcer.Priority.None;
        m_nPreviousScoreAmount = 0;

        EndInvincibility();

        if (bInstant) {
            m_fExplosionTime = 0.001f;
        }

        if (GameOverHud.GetInstance() != null) {
            GameOverHud.GetInstance().SetGameOverMessage(message);
        }
        Game.GetInstance().OnRunEnd();
    }

    public void TeleportToRespawn() {
        Teleport(m_transformRespawn.position);
    }

    /// <summary>
    /// Both this and TeleportToRespawn read m_transformRespawn, which SetRespawnTransform must have
    /// set first.
    /// </summary>
    public void Respawn() {
        Respawn(m_transformRespawn.position);
    }

    /// <summary>
    /// Resets all powerup timers and visuals, starts a teleport to the new position and zeroes the
    /// score before reporting that the run has started. m_bNewHiScore is cleared first so a new
    /// high score can be announced again.
    /// </summary>
    public void Respawn(Vector3 v3NewPos) {
        m_eState = State.Running;
        m_fStateTime = 0.0f;
        m_fBoostTime = 0.0f;
        m_fMonsterTime = 0.0f;
        m_fFlyTime = 0.0f;
        m_fInvincibleTime = 0.0f;
        m_fPotentialCrashTime = 0.0f;
        // Arms the explosion so the next ordinary crash explodes 0.75 seconds after it.
        m_fExplosionTime = 0.75f;
        m_bExploded = false;

        m_baseRenderer.material = m_baseMaterial;

        m_renderObject.transform.localScale = Vector3.one;
        m_physicsObject.transform.localScale = Vector3.one;

        m_bNewHiScore = false;

        EndInvincibility();

        // Teleport only records the target. The body moves once the shrink finishes, and scoring
        // stays off until the grow completes.
        Teleport(v3NewPos);
        m_controlData.bIsPressed = false;

        Game game = Game.GetInstance();

        m_rigidBody.velocity = Vector3.zero;
        m_rigidBody.angularVelocity = Vector3.zero;

        m_fGameTime = 0.0f;
        m_fStuckTimer = 0.0f;
        m_nOnGround = 0;
        // SetScore is used directly, since AddScore would ignore points during the teleport just
        // started.
        SetScore(0.0f);

        game.OnRunStart();
    }

    public bool IsOnGround() {
        return m_nOnGround > 0;
    }

    /// <summary>
    /// Points are dropped while any teleport phase runs.
    /// </summary>
    public void AddScore(float points) {
        if (m_eTeleportState != TeleportState.None) {
            return;
        }

        float fScore = GetScore();
        fScore += points;
        SetScore(fScore);
    }

    /// <summary>
    /// Only ever lengthens the boost; AddBoostTime stacks time instead.
    /// </summary>
    public void SetBoostTime(float fTime) {
        if (m_fBoostTime < fTime) {
            m_fBoostTime = fTime;
        }
    }

    public void AddBoostTime(float fTime) {
        m_fBoostTime += fTime;
    }

    /// <summary>
    /// Kicks the body along its own up axis, then makes sure a boost of at least the game's
    /// jump-boost time is running.
    /// </summary>
    public void JumpBoost() {
        m_rigidBody.AddRelativeForce(
            Vector3.up * Game.GetInstance().GetJumpBoostAmount(),
            ForceMode.VelocityChange
        );

        SetBoostTime(Game.GetInstance().GetJumpBoostSpeedTime());
    }

    /// <summary>
    /// Starting monster mode from none gives a hop of 1 along body up. The timer is then
    /// overwritten, so this can also shorten it, and each call with monster and flight both active
    /// increments an achievement.
    /// </summary>
    public void SetMonsterModeTime(float fTime) {
        if (m_fMonsterTime <= 0.0f) {
            m_rigidBody.AddRelativeForce(Vector3.up, ForceMode.VelocityChange);
        }

        m_fMonsterTime = fTime;
        if (m_fMonsterTime > 0.0f && m_fFlyTime > 0.0f) {
            GameAchievements.IncrementAchievement("CggIqfT4wBIQAhAH", 1, true);
        }
    }

    /// <summary>
    /// Like SetMonsterModeTime, but adds to the remaining time.
    /// </summary>
    public void AddMonsterModeTime(float fTime) {
        if (m_fMonsterTime <= 0.0f) {
            m_rigidBody.AddRelativeForce(Vector3.up, ForceMode.VelocityChange);
        }

        m_fMonsterTime += fTime;
        if (m_fMonsterTime > 0.0f && m_fFlyTime > 0.0f) {
            GameAchievements.IncrementAchievement("CggIqfT4wBIQAhAH", 1, true);
        }
    }

    /// <summary>
    /// Only lengthens flight, but the achievement check runs even when the time is unchanged.
    /// </summary>
    public void SetFlyTime(float fTime) {
        if (m_fFlyTime < fTime) {
            m_fFlyTime = fTime;
        }

        if (m_fMonsterTime > 0.0f && m_fFlyTime > 0.0f) {
            GameAchievements.IncrementAchievement("CggIqfT4wBIQAhAH", 1, true);
        }
    }

    public void AddFlyTime(float fTime) {
        m_fFlyTime += fTime;

        if (m_fMonsterTime > 0.0f && m_fFlyTime > 0.0f) {
            GameAchievements.IncrementAchievement("CggIqfT4wBIQAhAH", 1, true);
        }
    }

    public bool IsFlying() {
        return m_fFlyTime > 0.0f;
    }

    /// <summary>
    /// Only lengthens invincibility and shows the invincible material when it does; the flashing in
    /// FixedUpdateRunning takes over from there.
    /// </summary>
    public void SetInvincibleTime(float fTime) {
        if (m_fInvincibleTime < fTime) {
            m_fInvincibleTime = fTime;
            m_baseRenderer.material = Game.GetInstance().GetInvincibleMaterial();
        }
    }

    /// <summary>
    /// Shows the invincible material only when starting from none with a positive amount, then adds
    /// the time.
    /// </summary>
    public void AddInvincibleTime(float fTime) {
        if (m_fInvincibleTime <= 0.0f && fTime > 0.0f) {
            m_baseRenderer.material = Game.GetInstance().GetInvincibleMaterial();
        }

        m_fInvincibleTime += fTime;
    }

    /// <summary>
    /// The best is compared before it is raised, so the announcement fires once per run, the first
    /// time the score passes the stored best. A best of 0 gives no announcement, and neither does a
    /// missing HUD.
    /// </summary>
    private void SetScore(float score) {
        if (m_bNewHiScore == false) {
            GameHud hud = GameHud.GetInstance();
            if (hud != null) {
                int nHiScore = m_userData.GetHiScore();
                if (score > nHiScore && nHiScore > 0) {
                    m_bNewHiScore = true;
                    hud.Announce("New HiScore", Announcer.Priority.HighScore);

                    Game game = Game.GetInstance();
                    if (game != null) {
                        game.FirePartyCannon(Game.knCelebrationFlagHighScore);
                    }
                }
            }
        }

        // The stored best is raised on every call that exceeds it, so it rises along with the
        // score during a run.
        m_userData.m_fScore.Set(score);
        if (score > m_userData.GetHiScore()) {
            m_userData.SetHiScore(score);
        }
    }

    public float GetScore() {
        return m_userData.m_fScore.Get();
    }

    public State GetState() {
        return m_eState;
    }

    /// <summary>
    /// Handles contacts passed in from outside: the impact sound, a crash on landing upside down, a
    /// head-on window for objects, and passing through objects while invincible.
    /// </summary>
    public void OnCustomCollisionEnter(Collision collision) {
        AudioClip impact = null;
        if (collision.gameObject.layer == Game.knLayerTerrain) {
            impact = m_impactGroundSound;
        } else {
            impact = m_impactSound;
        }

        if (m_audioSourceEffects != null && impact != null) {
            // Volume is half the impulse, capped at 1: an impulse of 1 gives 0.5 and anything from
            // 2 up gives full volume. A new sound cuts in only when the source is idle or the new
            // volume is louder.
            float fVolume = Mathf.Clamp(collision.impulse.magnitude * 0.5f, 0.0f, 1.0f);
            if (fVolume > 0.0f) {
                if (m_audioSourceEffects.isPlaying == false || fVolume > m_audioSourceEffects.volume) {
                    m_audioSourceEffects.volume = fVolume * Game.GetVolume();
                    m_audioSourceEffects.clip = impact;
                    m_audioSourceEffects.Play();
                }
            }
        }

        if (m_eState == State.Running && m_eTeleportState == TeleportState.None) {
            if (collision.gameObject.layer == Game.knLayerTerrain) {
                // Upside down means body up points toward the axis and against the contact normal.
                // This crash explodes on the next crashed step.
                if (Vector3.Dot(m_rigidBody.transform.up, m_v3Gravity) > 0.0f && Vector3.Dot(m_rigidBody.transform.up, collision.contacts[0].normal) < 0.0f) {
                    m_fExplosionTime = 0.001f;
                    Crash("Flipped!", false);
                }
            } else if (collision.gameObject.layer == Game.knLayerObjects && m_fInvincibleTime <= 0.0f && m_fStateTime > 0.5f && Vector3.Dot(collision.contacts[0].normal, m_v3Gravity) < 0.0f) {
                Vector3 v3Vel = m_rigidBody.velocity;
                float fDot = Vector3.Dot(v3Vel, m_v3Gravity);
                v3Vel += m_v3Gravity * -fDot;

                Vector3 v3Normal = collision.contacts[0].normal;
                fDot = Vector3.Dot(v3Normal, m_v3Gravity);
                v3Normal += m_v3Gravity * -fDot;
                v3Normal.Normalize();

                if (Vector3.Dot(v3Normal, v3Vel.normalized) < -0.9f) {
                    m_fPotentialCrashTime = 0.2f;
                }
            }
        }

        // While invincible, each distinct object collider is recorded up to the array size,
        // collision with it is switched off, and an equal and opposite impulse cancels the impact.
        if (m_fInvincibleTime > 0.0f && m_nCollidersIgnoredCount < WorldMesh.k_nMaxObjects && collision.gameObject.layer == Game.knLayerObjects) {
            int nIndex = 0;
            for (; nIndex < m_nCollidersIgnoredCount; nIndex++) {
                if (m_collidersIgnored[nIndex] == collision.collider) {
                    break;
                }
            }

            if (nIndex == m_nCollidersIgnoredCount) {
                m_collidersIgnored[m_nCollidersIgnoredCount++] = collision.collider;
                Physics.IgnoreCollision(m_boxCollider, collision.collider, true);

                m_rigidBody.AddForce(-collision.impulse, ForceMode.Impulse);
            }
        }
    }
    public void OnCustomCollisionExit(Collision collision) {

    }
    public void OnCustomCollisionStay(Collision collision) {

    }

    public GameObject GetRenderObject() {
        return m_renderObject;
    }

    public bool IsExploded() {
        return m_bExploded;
    }

    private void InitialiseSmoothingData() {
        // Samples cover about 0.1 seconds: 5 at a 0.02 second step and 10 at 0.01, capped at 20. A
        // step longer than 0.1 seconds gives 0, and the smoothed direction then falls back to the
        // body's axes.
        m_smoothingData.nTransformCount = (int)(0.1f / Time.fixedDeltaTime);
        if (m_smoothingData.nTransformCount > m_knMaxSmoothingFrames) {
            m_smoothingData.nTransformCount = m_knMaxSmoothingFrames;
        }

        if (m_smoothingData.transformList == null) {
            m_smoothingData.transformList = new SmoothingTransform[m_knMaxSmoothingFrames];
        }
        for (int c = 0; c < m_knMaxSmoothingFrames; c++) {
            m_smoothingData.transformList[c].right = Vector3.zero;
            m_smoothingData.transformList[c].up = Vector3.zero;
            m_smoothingData.transformList[c].forward = Vector3.zero;
        }
        m_smoothingData.nCurrentTransform = 0;
    }

    /// <summary>
    /// Sums the sampled axes and normalises them, which averages the directions. When every sum is
    /// near zero, as with no samples, the body's current axes are used.
    /// </summary>
    private SmoothingTransform GetSmoothedDirection() {
        SmoothingTransform transform;

        transform.right = Vector3.zero;
        transform.up = Vector3.zero;
        transform.forward = Vector3.zero;

        for (int c = 0; c < m_smoothingData.nTransformCount; c++) {
            transform.right += m_smoothingData.transformList[c].right;
            transform.up += m_smoothingData.transformList[c].up;
            transform.forward += m_smoothingData.transformList[c].forward;
        }

        if (transform.right.sqrMagnitude < 0.01f && transform.up.sqrMagnitude < 0.01f && transform.forward.sqrMagnitude < 0.01f) {
            transform.right = m_rigidBody.transform.right;
            transform.up = m_rigidBody.transform.up;
            transform.forward = m_rigidBody.transform.forward;
        }

        transform.right.Normalize();
        transform.up.Normalize();
        transform.forward.Normalize();

        return transform;
    }

    /// <summary>
    /// Overwrites the oldest slot and wraps at nTransformCount, so only that many of the allocated
    /// slots are ever used.
    /// </summary>
    private void UpdateSmoothingData() {
        m_smoothingData.transformList[m_smoothingData.nCurrentTransform].right = m_rigidBody.transform.right;
        m_smoothingData.transformList[m_smoothingData.nCurrentTransform].up = m_rigidBody.transform.up;
        m_smoothingData.transformList[m_smoothingData.nCurrentTransform].forward = m_rigidBody.transform.forward;
        m_smoothingData.nCurrentTransform++;
        if (m_smoothingData.nCurrentTransform >= m_smoothingData.nTransformCount) {
            m_smoothingData.nCurrentTransform = 0;
        }
    }

    /// <summary>
    /// Clears every slot, then seeds one sample from the body, so the average equals the current
    /// orientation straight away.
    /// </summary>
    private void ResetSmoothingData() {
        for (int c = 0; c < m_knMaxSmoothingFrames; c++) {
            m_smoothingData.transformList[c].right = Vector3.zero;
            m_smoothingData.transformList[c].up = Vector3.zero;
            m_smoothingData.transformList[c].forward = Vector3.zero;
        }

        m_smoothingData.nCurrentTransform = 0;

        UpdateSmoothingData();
    }
}
