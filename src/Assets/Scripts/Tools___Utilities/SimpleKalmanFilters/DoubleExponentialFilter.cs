/*
 * Smooths a stream of Vector2 observations with Brown's double exponential smoothing and
 * extrapolates along the trend. observe updates the single- and double-smoothed values S and
 * S_prime, and predict combines them into a level plus a slope times tau. predict throws before
 * the first observe and after reset.
 */
using UnityEngine;
using System;
//
// Brown double-exponential
//

public class BaseFilter
{
	const float MIN_DES_ALPHA = 0.0001f;
    protected float alpha;
    protected bool has_observations;

    public BaseFilter(float _alpha = 1.0f) 
	{ 
        has_observations = false;
        // Values below 0.0001, including 0 and negatives, become 0.0001.
        if(_alpha < MIN_DES_ALPHA)
        {
            _alpha = MIN_DES_ALPHA;
        }        
		alpha = _alpha;
    }

    public void set_alpha(float _alpha)
    {
        if (_alpha < MIN_DES_ALPHA)
        {
            _alpha = MIN_DES_ALPHA;
        }
		alpha = _alpha;
    }

    public void reset() { has_observations = false; }
    public bool can_predict() { return has_observations; }
}

public class DoubleExponentialFilterVector2 : BaseFilter
{
    protected Vector2 S;
    protected Vector2 S_prime;

    public DoubleExponentialFilterVector2(float _alpha = 1.0f) 
        : base(_alpha)
    { }

    /// <summary>
    /// add a Vector2 observation
    /// </summary>
    /// <param name="x">The observation object e.g. new Vector2(x_, y_)</param>
    public void observe(Vector2 x)
    {
        if (!this.has_observations)
        {
            // The first observation seeds both averages with the same value, so the trend starts
            // at zero.
            S = x;
            S_prime = x;
            this.has_observations = true;
        }
        else
        {
            S = x * this.alpha + S * (1 - this.alpha);
            S_prime = S * this.alpha + S_prime * (1 - this.alpha);
        }
    }

    // tau can be float in [0, 1], indicating distance between the two values stored in the members
    public Vector2 predict(float tau = 0)
    {
        if (!has_observations)
        {
            throw new Exception("DoubleExponentialFilterFloat::predict(): zero observations");
        }

        // With alpha 1, S is the latest observation and the alpha / (1 - alpha) factor would
        // divide by zero, so S is returned as is.
        if (alpha == 1.0)
        {
            return S;
        }

        // Predictions at the whole steps on either side of tau are blended linearly. With alpha
        // 0.5 after observing (0,0) then (2,0), S is (1,0) and S_prime is (0.5,0), so tau 0 gives
        // (1.5,0), tau 1 gives (2,0) and tau 0.5 gives (1.75,0).
        float leftTau = Mathf.Floor(tau);
        float rightTau = Mathf.Ceil(tau);

        float delta_tau = tau - leftTau;

        Vector2 predLeft = (2 + ((alpha * leftTau) / (1 - alpha))) * S - (1 + ((alpha * leftTau) / (1 - alpha))) * S_prime;

        Vector2 predRight = (2 + ((alpha * rightTau) / (1 - alpha))) * S - (1 + ((alpha * rightTau) / (1 - alpha))) * S_prime;

        return getInterpolated(predLeft, predRight, delta_tau);
    }

    private Vector2 getInterpolated(Vector2 self, Vector2 pnt, float p)
    {
        return new Vector2(self.x * (1 - p) + pnt.x * p, self.y * (1 - p) + pnt.y * p);
    }
}
