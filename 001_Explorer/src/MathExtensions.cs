/*
 * Gives a remainder in [0, m) for positive m even when x is negative: Negmod(-1, 5) is (-1 + 5) %
 * 5 = 4.
 */
using UnityEngine;

public static class MathExtensions
{
    public static int Negmod(int x, int m)
    {
        return (x % m + m) % m;
    }
}
