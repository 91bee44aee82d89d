/*
 * Small helpers for collections, vectors and text, plus an inspector attribute. RandomItem returns
 * default for an empty list or array. Otherwise it picks one element with the integer Range, which
 * excludes its maximum, so any index from 0 to Count - 1 can come up. The axis helpers each build
 * a new vector from chosen components of v and zero or replace the others.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Extensions
{
	public static T RandomItem<T>(this List<T> list)
	{
		return list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static T RandomItem<T>(this T[] array)
	{
		return array.Length == 0 ? default : array[UnityEngine.Random.Range(0, array.Length)];
	}

	public static Vector3 XZ(this Vector3 v)
	{
		return new Vector3(v.x, 0, v.z);
	}

	public static Vector3 XZ(this Vector3 v, Vector3 yFrom)
	{
		return new Vector3(v.x, yFrom.y, v.z);
	}

	public static Vector3 Y(this Vector3 v)
	{
		return new Vector3(0, v.y, 0);
	}

	public static Vector3 XY(this Vector3 v)
	{
		return new Vector3(v.x, v.y, 0);
	}

	public static Vector3 XY(this Vector3 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}

	public static Vector3 YZ(this Vector3 v, float x)
	{
		return new Vector3(x, v.y, v.z);
	}

	public static Vector3 RandomizeXZ(this Vector3 v, float radius)
	{
		return v + new Vector3(UnityEngine.Random.Range(-radius, radius), 0, UnityEngine.Random.Range(-radius, radius));
	}

	// Reads what Vector3.ToString wrote: "(x, y, z)".
	public static Vector3 Vector3FromString(this string s)
	{
		// For "(1.00, 2.50, -3.00)" the split gives "1.00", " 2.50" and " -3.00". float.Parse
		// accepts the leading spaces, and fewer than three parts throws.
		string[] parts = s.Trim('(', ')').Split(',');
		return new Vector3(Parse(parts[0]), Parse(parts[1]), Parse(parts[2]));
	}

	static float Parse(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}

/// <summary>
/// Colours a field's background in the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ColorBackground : Attribute
{
	public enum ColorType { DebugOnly }

	public ColorType type;

	public ColorBackground(ColorType type)
	{
		this.type = type;
	}
}
