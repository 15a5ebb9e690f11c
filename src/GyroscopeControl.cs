using UnityEngine;

/// <summary>
/// Exposes processed raw MEMS gyroscope readings for various hardware platforms and settings.
/// </summary>
public class GyroscopeControl : MonoBehaviour {

    public float neutralTiltAngularOffset;
    public float neutralTiltAngularSpan;
    public float activeTiltAngularSpan;
    public float neutralTurnAngularSpan;
    public float activeTurnAngularSpan;

    private float rawTilt;
    private float rawTurn;

    /// <summary>
    /// Gets the calculated tilt clamped in [-1, 1].
    /// </summary>
    /// <value>The tilt.</value>
    public float Tilt { get; protected set; }

    /// <summary>
    /// Gets the calculated turn clamped in [-1, 1].
    /// </summary>
    /// <value>The turn.</value>
    public float Turn { get; protected set; }

    private void Reset() {
        neutralTiltAngularOffset = 10;
        neutralTiltAngularSpan = 5;
        activeTiltAngularSpan = 10;
        neutralTurnAngularSpan = 3;
        activeTurnAngularSpan = 25;
    }

    private void Start() {
        Input.gyro.enabled = true;
    }

    private void Update() {
        var attitude = (Quaternion.AngleAxis(90, Vector3.right) * Input.gyro.attitude).eulerAngles;

        // Shifting by 180 and wrapping keeps the level position near 180, away from the 0/360
        // seam.
        rawTilt = (attitude.x + 180).Wrap(0, 360);
        var tiltDelta = rawTilt - (180 + neutralTiltAngularOffset);
        // With offset 10, neutral span 5 and active span 10, a raw value of 197 gives delta 7, so
        // (7 - 2.5) / 10 = 0.45. Within ±2.5 of 190 the tilt is 0, and past 12.5 it clamps to ±1.
        Tilt = Mathf.Sign(tiltDelta) * (Mathf.Max(0, Mathf.Abs(tiltDelta) - 0.5f * neutralTiltAngularSpan) / activeTiltAngularSpan).Clamp(0, 1);

        // Same with turn. Turn is essentially a mirrored tilt, because
        // the left/right tilt joysticks are perpendicular to the
        // evaluated dimension.
        rawTurn = 360 - attitude.z;
        var turnDelta = rawTurn - 180;
        // With neutral span 3 and active span 25, a turn delta of 14.5 gives (14.5 - 1.5) / 25 =
        // 0.52.
        Turn = Mathf.Sign(turnDelta) * (Mathf.Max(0, Mathf.Abs(turnDelta) - 0.5f * neutralTurnAngularSpan) / activeTurnAngularSpan).Clamp(0, 1);
    }
}
