using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tests.Support
{
	/// <summary>What a player does on a screen, and the scene's references read by name.</summary>
	public static class Ui
	{
		/// <summary>Taps a UI object, as the player does.</summary>
		public static void Click(Component target)
		{
			ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}

		/// <summary>A serialized field's value (the scene's reference), read by name.</summary>
		public static T Get<T>(object target, string field)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(target);
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
