/*
 * Converts Vector2 and Vector3 values to and from comma-separated text in the invariant culture,
 * so "." is the decimal separator whatever the machine's locale. All parsing goes through
 * ParseComponents, which requires exactly the expected number of parts. The nullable parser and
 * the list parser are both built on ParseVector3.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Vectors in the scene documents: "x,y,z" (invariant culture), lists separated by ';' (see MiscUtils.ListToString)
public static class VectorUtils
{
	public static string VectorToString(Vector3 vector)
	{
		return Format(vector.x) + "," + Format(vector.y) + "," + Format(vector.z);
	}

	public static string VectorToString(Vector2 vector)
	{
		return Format(vector.x) + "," + Format(vector.y);
	}

	public static Vector3 ParseVector3(string value)
	{
		float[] components = ParseComponents(value, 3);
		return new Vector3(components[0], components[1], components[2]);
	}

	public static Vector3? ParseNullableVector3(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return null;
		}

		try
		{
			return ParseVector3(value);
		}
		catch (FormatException)
		{
			// A malformed string such as "1,2" gives null here instead of throwing.
			return null;
		}
	}

	public static Vector2 ParseVector2(string value)
	{
		float[] components = ParseComponents(value, 2);
		return new Vector2(components[0], components[1]);
	}

	public static List<Vector3> ParseVector3List(string value)
	{
		var vectors = new List<Vector3>();
		// "1,2,3;;4,5,6;" gives two vectors, because empty entries are dropped, and an empty
		// string gives an empty list.
		foreach (string vector in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			vectors.Add(ParseVector3(vector));
		}
		return vectors;
	}

	private static string Format(float value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	private static float[] ParseComponents(string value, int count)
	{
		if (value == null)
		{
			throw new ArgumentNullException(nameof(value));
		}

		string[] parts = value.Split(',');
		// A trailing comma counts as an extra part, so "1,2,3," has four parts and is rejected
		// when three are expected.
		if (parts.Length != count)
		{
			throw new FormatException($"Expected {count} comma separated values: \"{value}\"");
		}

		var components = new float[count];
		for (int i = 0; i < count; ++i)
		{
			// NumberStyles.Float accepts surrounding spaces, a sign and an exponent, so " 1,
			// 2e3,-3" parses as (1, 2000, -3).
			components[i] = float.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		return components;
	}
}
