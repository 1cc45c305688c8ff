// Stand-in for HOTween (tweening library): one tweened field or property, read and written by reflection.
using System;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
	/// <summary>Moves one member from its start value to an end value; values are handled as arrays of components
	/// (number, Vector3, Color, or a Quaternion as Euler angles).</summary>
	internal class PropTween
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		readonly string name;
		readonly object endValue;
		readonly bool relative;
		object target;
		PropertyInfo property;
		FieldInfo fieldInfo;
		double[] from;
		double[] to;

		internal PropTween(string name, object endValue, bool relative)
		{
			this.name = name;
			this.endValue = endValue;
			this.relative = relative;
		}

		Type MemberType
		{
			get { return property != null ? property.PropertyType : fieldInfo.FieldType; }
		}

		/// <summary>Finds the member on the target; a missing one is reported and then left alone.</summary>
		internal void Bind(object tweenTarget)
		{
			target = tweenTarget;
			for (Type t = target.GetType(); t != null && property == null && fieldInfo == null; t = t.BaseType)
			{
				property = t.GetProperty(name, Flags);
				fieldInfo = property == null ? t.GetField(name, Flags) : null;
			}
			if (property == null && fieldInfo == null)
			{
				Debug.LogWarning("HOTween: " + target.GetType().Name + " has no fieldInfo or property " + name);
			}
		}

		internal void Start()
		{
			if (property == null && fieldInfo == null)
			{
				return;
			}
			from = ToArray(property != null ? property.GetValue(target) : fieldInfo.GetValue(target));
			double[] end = ToArray(endValue);
			to = new double[from.Length];
			for (int i = 0; i < from.Length; i++)
			{
				to[i] = relative ? from[i] + end[i] : end[i];
			}
		}

		internal void Apply(double eased)
		{
			if (from == null)
			{
				return;
			}
			var v = new double[from.Length];
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = from[i] + (to[i] - from[i]) * eased;
			}
			object value = FromArray(v, MemberType);
			if (property != null)
			{
				property.SetValue(target, value);
			}
			else
			{
				fieldInfo.SetValue(target, value);
			}
		}

		static double[] ToArray(object value)
		{
			if (value is Vector3 v)
			{
				return new double[] { v.x, v.y, v.z };
			}
			if (value is Color c)
			{
				return new double[] { c.r, c.g, c.b, c.a };
			}
			if (value is Quaternion q)
			{
				return ToArray(q.eulerAngles);
			}
			return new double[] { Convert.ToDouble(value) };
		}

		static object FromArray(double[] v, Type type)
		{
			if (type == typeof(Vector3))
			{
				return new Vector3((float)v[0], (float)v[1], (float)v[2]);
			}
			if (type == typeof(Color))
			{
				return new Color((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
			}
			if (type == typeof(Quaternion))
			{
				return Quaternion.Euler(new Vector3((float)v[0], (float)v[1], (float)v[2]));
			}
			return type == typeof(double) ? v[0] : Convert.ChangeType(v[0], type);
		}
	}
}
