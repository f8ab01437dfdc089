/*
 * Rounds floats and vector components to two decimal places.
 */
using UnityEngine;

public class DisplayHelper
{
    /// <summary>
    /// Scales by 100, rounds and scales back: 1.234 becomes 123.4, then 123, then 1.23; Mathf.Round
    /// sends halves to the even integer, so 0.125 gives 0.12.
    /// </summary>
    public static float PixelPerfectRound(float value)
    {
        return Mathf.Round(value * 100.0f) / 100.0f;
    }

    public static Vector2 PixelPerfectRound(Vector2 vector)
    {
        return new Vector2
        {
            x = PixelPerfectRound(vector.x),
            y = PixelPerfectRound(vector.y)
        };
    }

    /// <summary>
    /// Only x and y are rounded; z is copied unchanged.
    /// </summary>
    public static Vector3 PixelPerfectRound(Vector3 vector)
    {
        Vector3 newVector;
        newVector.x = PixelPerfectRound(vector.x);
        newVector.y = PixelPerfectRound(vector.y);
        newVector.z = vector.z;
        return newVector;
    }
}
