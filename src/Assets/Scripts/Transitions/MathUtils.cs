using UnityEngine;
using System.Globalization;

public class MathUtils
{
	public delegate float EaseEquation( float start, float end, float t );

	public static float Linear( float start, float end, float t )
	{
		return start + (end - start) * t;
	}

	public static float EaseInOutQuad( float start, float end, float t )
	{
		t *= 2;
		if (t < 1)
			return start + (end - start) / 2 * t * t;
		t -= 1;
		return start - (end - start) / 2 * (t * (t - 2) - 1);
	}

	public static EaseEquation GetEaseEquationByName( string name, string xmlFile )
	{
		switch (name.Trim())
		{
		case "Linear":
			return Linear;
		case "EaseInOutQuad":
			return EaseInOutQuad;
		}
		Utils.LogError( "Unknown ease equation:" + name + ": " + xmlFile );
		return EaseInOutQuad;
	}

	// "x,y,z,w" as in the transition XML; missing components are 0
	public static Vector4 ParseVector4( string s )
	{
		float[] v = new float[4];
		string[] parts = s.Split( ',' );
		for (int i = 0; i < parts.Length && i < 4; i++)
			v[i] = float.Parse( parts[i].Trim(), CultureInfo.InvariantCulture );
		return new Vector4( v[0], v[1], v[2], v[3] );
	}
}
