// Stand-in for Unity's prefab assets (not a Unity API): a prefab is shipped as XML and built here into GameObjects.
// <GameObject name position> holds child GameObjects; any other element adds the component of that
// type name, its attributes setting public fields or properties (numbers, bools, strings, enums, "x,y,z" vectors,
// "r,g,b,a" colours, arrays separated by ';' or ','; a field of an Object type takes a Resources path).
using System;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
	public static class Prefab
	{
		public static GameObject Build(XmlElement e)
		{
			return BuildObject(e, null);
		}

		static GameObject BuildObject(XmlElement e, Transform parent)
		{
			GameObject go = new GameObject(e.GetAttribute("name"), true);
			if (parent != null) go.transform.SetParentRaw(parent);
			if (e.HasAttribute("position")) go.transform.localPosition = (Vector3)Parse(typeof(Vector3), e.GetAttribute("position"));
			foreach (XmlNode node in e.ChildNodes)
			{
				XmlElement c = node as XmlElement;
				if (c == null) continue;
				if (c.Name == "GameObject") { BuildObject(c, go.transform); continue; }
				Type type = Player.FindType(c.Name);
				if (type == null) throw new ArgumentException("Prefab: unknown component " + c.Name);
				Component comp = go.AddComponent(type);
				foreach (XmlAttribute a in c.Attributes) Set(comp, a.Name, a.Value);
			}
			return go;
		}

		static void Set(object target, string member, string value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(target, Parse(f.FieldType, value)); return; }
				PropertyInfo p = t.GetProperty(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (p != null) { p.SetValue(target, Parse(p.PropertyType, value)); return; }
			}
			throw new ArgumentException("Prefab: " + target.GetType().Name + " has no " + member);
		}

		static object Parse(Type type, string s)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			if (type == typeof(string)) return s;
			if (type == typeof(int)) return int.Parse(s, ci);
			if (type == typeof(uint)) return uint.Parse(s, ci);
			if (type == typeof(float)) return float.Parse(s, ci);
			if (type == typeof(bool)) return bool.Parse(s);
			if (type.IsEnum) return Enum.Parse(type, s, true);
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color))
			{
				string[] p = s.Split(',');
				float[] v = new float[4];
				for (int i = 0; i < p.Length; i++) v[i] = float.Parse(p[i], ci);
				if (type == typeof(Vector2)) return new Vector2(v[0], v[1]);
				if (type == typeof(Vector3)) return new Vector3(v[0], v[1], v[2]);
				if (type == typeof(Vector4)) return new Vector4(v[0], v[1], v[2], v[3]);
				return new Color(v[0], v[1], v[2], p.Length > 3 ? v[3] : 1);
			}
			if (type.IsArray)
			{
				Type item = type.GetElementType();
				string[] parts = s.Length == 0 ? new string[0] : s.Split(s.Contains(";") || item.IsValueType && !item.IsPrimitive && !item.IsEnum ? ';' : ',');
				Array a = Array.CreateInstance(item, parts.Length);
				for (int i = 0; i < parts.Length; i++) a.SetValue(Parse(item, parts[i].Trim()), i);
				return a;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (s.Length == 0) return null;
				GameObject prefab = (GameObject)Resources.Load(s);
				if (prefab == null) throw new ArgumentException("Prefab: no Resources/" + s);
				return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
			}
			throw new ArgumentException("Prefab: cannot set a " + type.Name);
		}
	}
}
