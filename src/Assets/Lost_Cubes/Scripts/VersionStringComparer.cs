using System;
using System.Collections.Generic;

// compares "1.3.1"-style versions part by part: 1 when x is newer, -1 when y is newer
public class VersionStringComparer : IComparer<string>
{
	public int Compare(string x, string y)
	{
		string[] a = (x ?? "").Split('.');
		string[] b = (y ?? "").Split('.');
		for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
		{
			int va = i < a.Length ? Part(a[i]) : 0;
			int vb = i < b.Length ? Part(b[i]) : 0;
			if (va != vb)
				return va > vb ? 1 : -1;
		}
		return 0;
	}

	static int Part(string s)
	{
		int v;
		return int.TryParse(s, out v) ? v : 0;
	}
}
