/*
 * Measures frame rate by averaging per-frame rates over each updateInterval window and, when a
 * Text is assigned, writes the quality level index, that rate and a fixed placeholder into it.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class FpsDisplay : MonoBehaviour
{
    public float updateInterval = 0.5F;
     
    [SerializeField]
    private Text displayText;

    private float accum = 0;
    private int frames = 0;
    private float timeleft;

    private string readout = String.Empty;

    private void Start()
    {
        Application.targetFrameRate = 120;
        timeleft = updateInterval;

        if (displayText != null)
        {
            displayText.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        timeleft -= Time.deltaTime;
        // Each frame adds its own rate, so the readout is the mean of per-frame rates: 30 frames
        // of 1/60 s at timeScale 1 add 1800, and 1800 / 30 gives 60.00 FPS.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            float fps = accum / frames;
            readout = String.Format("{0:F2} FPS", fps);
            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;

            if (displayText != null)
            {
                displayText.text = 
                    String.Format
                    (
                        "QL: {0}; {1}; L: {2}",
                        QualitySettings.GetQualityLevel(),
                        readout,
                        "Unavailable"
                    );
            }
        }
    }
}
