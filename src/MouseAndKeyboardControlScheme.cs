/*
 * Reads mouse and keyboard input each frame and drives the local player's avatar: look, move,
 * ascend and the goop toggle. Awake starts the scheme locked and, through the match provider,
 * fills in the character and soaker once the local player joins. Update calls the character
 * without a null check, so it must stay locked until that join has happened. While locked,
 * MoveInput and LookInput report zero, and Update only resets the mouse skip flag.
 */
using UnityEngine;

public class MouseAndKeyboardControlScheme : MonoBehaviour, IControlScheme
{
    public bool invertLook;
    public float horizontalLookSpeed;
    public float verticalLookSpeed;
    VelocityClient client;
    CharacterMovement character;
    GoopSoaker drencher;
    Vector2 moveVector;
    Vector2 lookVector;
    bool skippedFirstNonZeroValue;

    public bool IsLocked
    {
        get;
        set;
    }

    public Vector2 MoveInput
    {
        get
        {
            return IsLocked ? Vector2.zero : moveVector;
        }
    }

    public Vector2 LookInput
    {
        get
        {
            return IsLocked ? Vector2.zero : lookVector;
        }
    }

    void Reset()
    {
        horizontalLookSpeed = 5f;
        verticalLookSpeed = 3f;
    }

    void Awake()
    {
        // Starting locked keeps Update from calling into character before the join handler has set
        // it.
        IsLocked = true;
        client = FindObjectOfType<VelocityClient>();
        FindObjectOfType<MatchProvider>().ProvideMatch<Match>(match => {
            match.PlayerJoined += (sender, e) => {
                if (e.IsLocalPlayer) {
                    character = e.Player.Avatar.GetComponent<CharacterMovement>();
                    drencher = e.Player.Avatar.GetComponentInChildren<GoopSoaker>();
                }
            };
        });
    }

    void Update()
    {
        if (IsLocked) {
            skippedFirstNonZeroValue = false;
        }
        else {
            // After each unlock, the first frame with a nonzero Mouse Y is skipped, and lookVector
            // keeps its previous value for that frame.
            if (!skippedFirstNonZeroValue && Input.GetAxis("Mouse Y") != 0f) {
                skippedFirstNonZeroValue = true;
            }
            else {
                lookVector = new Vector2(
                    Input.GetAxis("Mouse X") * horizontalLookSpeed,
                    (invertLook ? -1 : 1) * Input.GetAxis("Mouse Y") * verticalLookSpeed
                );
            }
            character.Look(lookVector);
            moveVector = new Vector2(
                Input.GetAxis("Horizontal"),
                Input.GetAxis("Vertical")
            );
            character.Move(moveVector);
            if (Input.GetKeyDown(KeyCode.Space))
            {
                character.Ascend();
            }
            if (Input.GetKeyUp(KeyCode.Space))
            {
                character.ReleaseAscend();
            }
            // A left click toggles the soaker only when the client allows gooping; otherwise it
            // stops it. Both need a found, enabled soaker.
            if (Input.GetMouseButtonDown(0)) {
                if (client.AllowsGooping) {
                    if (drencher != null && drencher.enabled) {
                        drencher.Toggle();
                    }
                }
                else if (drencher != null && drencher.enabled) {
                    drencher.StopSpewing();
                }
            }
        }
    }
}
