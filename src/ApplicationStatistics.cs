/*
 * Measures frames per second by counting Update calls and, once at least a second of UTC
 * wall-clock time has passed since the window began, storing frames divided by elapsed seconds and
 * starting a new window. The live component is reachable through the static Instance set in Awake,
 * and MeasuredFrameRate stays 0 until the first window closes.
 */
using System;
using UnityEngine;

public class ApplicationStatistics : MonoBehaviour
{
    public float m_frameRateMeasurePeriod = 1.0f;  // Period in seconds for how often we print the frame rate
    
    public static ApplicationStatistics Instance
    {
        get { return m_instance; }
    }

    public float MeasuredFrameRate
    {
        get { return m_measuredFrameRate; }
    }

    public string MeasuredFrameRateString
    {
        get { return m_measuredFrameRate.ToString("F2"); }
    }
    
    private int m_frameCount;
    private long m_frameCountMeasureStartTime;
    private float m_measuredFrameRate;
    private static ApplicationStatistics m_instance = null;

    private void Awake()
    {
        // A second copy removes only its own component, so the first one stays as Instance.
        if (m_instance != null)
        {
            Logger.LogError("ApplicationStatistics already exists\n");
            Destroy(this);
            return;
        }
        m_instance = this;
    }

    private void Start()
    {
        // Init the count
        m_frameCount = 0;
        m_frameCountMeasureStartTime = DateTime.UtcNow.Ticks;
        m_measuredFrameRate = 0.0f;
    }

    private void Update()
    {
        // Check the frame rate
        m_frameCount++;
        long diff = DateTime.UtcNow.Ticks;

        // Elapsed time is counted in whole milliseconds, so sub-millisecond parts are dropped.
        long deltaTime = (diff - m_frameCountMeasureStartTime) / TimeSpan.TicksPerMillisecond;
        // for every "Measure Period" seconds
        if (deltaTime >= 1000L)
        {
            // Example: 75 frames over 1250 ms gives 75 / 1.25 = 60 fps.
            m_measuredFrameRate = m_frameCount / (deltaTime / 1000.0f);
            
            // reset the count
            m_frameCount = 0;
            // The next window starts from the timestamp read this frame, so no time falls between
            // two windows.
            m_frameCountMeasureStartTime = diff;
        }
    }
}
