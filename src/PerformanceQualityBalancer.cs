/*
 * Adjusts the quality level at runtime based on measured frame rate. Update keeps a rolling
 * average of per-frame FPS over short intervals in the fps field. Separately, a timer created in
 * Start fires repeatedly and, on each firing, raises or lowers QualitySettings by one step
 * according to the latest fps value. It stops adjusting after samplesToTake firings.
 */
using System;
using UnityEngine;

public class PerformanceQualityBalancer : MonoBehaviour
{
  private TimeProvider time;

  [SerializeField]
  private float updateInterval = 0.5F;
  [SerializeField]
  private int samplesToTake = 6;
  [SerializeField]
  private float secondsBetweenSamples = 15;

  private float accum = 0; // FPS accumulated over the interval
  private int frames = 0; // Frames drawn over the interval
  private float timeleft; // Left time for current interval
  private float fps;
  private int currentSample = 0;

  private void Start()
  {
    Application.targetFrameRate = 60;

    var provider = GameObject.FindWithTag("Provider");
    time = provider.GetComponent<TimeProvider>();

    // The Stopped handler restarts this same timer with StartOver, so one timer runs all the
    // samples one after another; with the defaults there are at most 6 checks.
    var sampleTimer = new Timer(time, secondsBetweenSamples, 0.0f);
    sampleTimer.Stopped += (object sender, EventArgs e) =>
     {
       if (currentSample < samplesToTake)
       {
         // Above 50 FPS, quality rises one step; below 25 FPS, it drops one step; from 25 to 50
         // inclusive, only the rate is logged.
         if (fps > 50)
         {
           int qualityLevel = QualitySettings.GetQualityLevel();
           // Quality never rises above level 6 here, and the check at the lower branch never drops
           // it below level 1.
           if (qualityLevel < 6)
           {
             QualitySettings.SetQualityLevel(qualityLevel + 1);
             UnityEngine.Debug.Log(String.Format("Quality was set to {0}. Framerate was {1}. Quality is now set to {2}", QualitySettings.names[qualityLevel], fps, QualitySettings.names[QualitySettings.GetQualityLevel()]));
           }
         }
         else if (fps < 25)
         {
           int qualityLevel = QualitySettings.GetQualityLevel();
           if (qualityLevel > 1)
           {
             QualitySettings.SetQualityLevel(qualityLevel - 1);
             UnityEngine.Debug.Log(String.Format("Quality was set to {0}. Framerate was {1}. Quality is now set to {2}", QualitySettings.names[qualityLevel], fps, QualitySettings.names[QualitySettings.GetQualityLevel()]));
           }
         }
         else
         {
           UnityEngine.Debug.Log(String.Format("Framerate is {0}. Quality is set to: {1}", fps, QualitySettings.names[QualitySettings.GetQualityLevel()]));
         }
         currentSample++;
         sampleTimer.StartOver(0);
       }
     };
    sampleTimer.Start();
  }

  private void Update()
  {
    timeleft -= Time.deltaTime;
    // timeScale divided by deltaTime is this frame's FPS, scaled by timeScale.
    accum += Time.timeScale / Time.deltaTime;
    ++frames;

    // Interval ended - start new interval
    if (timeleft <= 0.0)
    {
      // fps is the mean of the per-frame rates, not frames divided by time; for example, frames of
      // 0.02s and 0.04s give (50+25)/2 = 37.5. Because timeleft starts at 0, the first frame sets
      // fps from that frame alone.
      fps = accum / frames;
      timeleft = updateInterval;
      accum = 0.0F;
      frames = 0;
    }
  }
}
