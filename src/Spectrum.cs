/*
 * Reads the spectrum of an AudioSource into freqData each frame and exposes its mean and its sum.
 * Start allocates the buffer and only logs an error when the sample count is not a power of two.
 */
using UnityEngine;

public class Spectrum : MonoBehaviour
{
    public AudioSource audioSource;
    public int numOfSamples = 128;
    public float[] freqData;
    public float[] band;
    public GameObject[] g;

    // Use this for initialization
    void Start()
    {
        freqData = new float[numOfSamples];

        int n = freqData.Length;
        CheckPowerOfTwo(n);
    }

    void CheckPowerOfTwo(int n)
    {
        // n & (n - 1) clears the lowest set bit, leaving zero only for powers of two and for zero.
        // For example, 128 & 127 is 0, while 100 & 99 is 96 and is reported.
        if ((n & (n - 1)) != 0)
        {
            Debug.LogError("freqData length " + n + " is not a power of 2!!! Min: 64, Max: 8192.");
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (audioSource != null)
        {
            // Reads channel 0 with a rectangular window, overwriting freqData in place; the data
            // is left as it was when no source is set.
            audioSource.GetSpectrumData(freqData, 0, FFTWindow.Rectangular);
        }
    }

    public float Volume
    {
        get
        {
            float vol = 0f;
            for (int i = 0; i < freqData.Length; i++)
            {
                vol += freqData[i];
            }
            // This is the mean over all bins; FrequencySum below is the same total without the
            // division.
            return vol / freqData.Length;
        }
    }

    public float FrequencySum
    {
        get
        {
            float vol = 0f;
            for (int i = 0; i < freqData.Length; i++)
            {
                vol += freqData[i];
            }
            return vol;
        }
    }
}
