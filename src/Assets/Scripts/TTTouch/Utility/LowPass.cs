/*
 * Smooths a stream of floats with double exponential smoothing and extrapolates it forward. Each
 * call to observe adds a sample, and the first sample seeds both averages. predict returns the
 * trend-adjusted estimate tau steps ahead.
 */
using System;

public class DoubleExponentialFilterFloat : BaseFilter
{
    protected float S;
    protected float S_prime;

    public DoubleExponentialFilterFloat(float _alpha = 1f)
        : base(_alpha)
    {
    }

    public void observe(float x)
    {
        if (!has_observations)
        {
            S = S_prime = x;
            has_observations = true;
        }
        else
        {
            S = x * alpha + S * (1f-alpha);
            S_prime = S * alpha + S_prime * (1f-alpha);
        }
    }

    public float predict(float tau = 0.0f)
    {
        if (!has_observations)
        {
            throw new Exception("DoubleExponentialFilter<T>::predict(): zero observations");
        }

        // With alpha 1 the smoothed value is the last sample, and returning early avoids dividing
        // by 1 - alpha, which would be 0.
        if (alpha == 1.0f)
        {
            return S;
        }

        float Af = UnityEngine.Mathf.Floor(tau);
        float Ac = UnityEngine.Mathf.Ceil(tau);

        float diff = tau - Af;

        // Example: with alpha 0.5, observing 0 then 2 gives S 1 and S_prime 0.5, so predict(0) is
        // 1.5, predict(1) is 2, and predict(0.5) blends the two to 1.75.
        float Pf = (2f + alpha * Af / (1 - alpha)) * S - (1f + alpha * Af / (1 - alpha)) * S_prime;
        float Pc = (2f + alpha * Ac / (1 - alpha)) * S - (1f + alpha * Ac / (1 - alpha)) * S_prime;

        return Pf * (1f - diff) + Pc * (diff);
    }
}
