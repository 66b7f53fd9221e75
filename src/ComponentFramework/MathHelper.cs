/*
 * Clamps value into min..max; if min exceeds max, max wins.
 */
namespace ComponentFramework;

using System;

public static class MathHelper
{
    public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
}
