using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Helpers on GameObject, MonoBehaviour and RectTransform.
/// </summary>
public static class ComponentExtensions
{
	/// <summary>
	/// The coroutine last started per behaviour and iterator type by StopAndStartCoroutine; the
	/// table lets destroyed behaviours go.
	/// </summary>
	private static readonly ConditionalWeakTable<MonoBehaviour, Dictionary<Type, Coroutine>> m_runningRoutines = new ConditionalWeakTable<MonoBehaviour, Dictionary<Type, Coroutine>>();

	public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		if (component == null)
		{
			component = gameObject.AddComponent<T>();
		}
		return component;
	}

	/// <summary>
	/// Components of the children and deeper descendants, without the object's own ones.
	/// </summary>
	public static T[] GetComponentsInChildrenOnly<T>(this GameObject gameObject, bool includeInactive = false) where T : Component
	{
		List<T> components = new List<T>(gameObject.GetComponentsInChildren<T>(includeInactive));
		components.RemoveAll(c => c.gameObject == gameObject);
		return components.ToArray();
	}

	/// <summary>
	/// Restarts the named coroutine: any run of it on this behaviour is stopped first.
	/// </summary>
	public static Coroutine StopAndStartCoroutine(this MonoBehaviour behaviour, string methodName)
	{
		behaviour.StopCoroutine(methodName);
		return behaviour.StartCoroutine(methodName);
	}

	/// <summary>
	/// Restarts a coroutine: the run last started here from the same iterator method is stopped
	/// first. A fresh iterator never equals the running one, so runs are matched by iterator type.
	/// </summary>
	public static Coroutine StopAndStartCoroutine(this MonoBehaviour behaviour, IEnumerator routine)
	{
		Dictionary<Type, Coroutine> routines = m_runningRoutines.GetOrCreateValue(behaviour);
		Type routineType = routine.GetType();
		Coroutine running;
		if (routines.TryGetValue(routineType, out running) && running != null)
		{
			behaviour.StopCoroutine(running);
		}
		running = behaviour.StartCoroutine(routine);
		routines[routineType] = running;
		return running;
	}

	/// <summary>
	/// Places a UI rect over a world point seen by the main camera. The rect's parent is expected at
	/// the canvas centre; screenOffset is added in canvas units and the rect is scaled uniformly.
	/// A point behind the camera puts the rect outside the canvas.
	/// </summary>
	public static void FollowWorldTransform(this RectTransform rectTransform, Vector3 worldPosition, Vector3 screenOffset, Vector2 canvasSize, float scale = 1f)
	{
		Camera camera = Camera.main;
		if (rectTransform == null || camera == null)
		{
			return;
		}

		Vector3 viewportPoint = camera.WorldToViewportPoint(worldPosition);
		Vector3 localPosition = new Vector3((viewportPoint.x - 0.5f) * canvasSize.x, (viewportPoint.y - 0.5f) * canvasSize.y, 0f) + screenOffset;
		if (viewportPoint.z < 0f)
		{
			localPosition = new Vector3(canvasSize.x * 2f, canvasSize.y * 2f, 0f);
		}
		localPosition.z = 0f;
		rectTransform.localPosition = localPosition;
		rectTransform.localScale = Vector3.one * scale;
	}

	/// <summary>
	/// Whether the rect lies entirely inside the container on screen. A null camera means a
	/// screen-space overlay canvas, whose world corners already are screen points.
	/// </summary>
	public static bool IsContainedIn(this RectTransform rectTransform, RectTransform container, Camera camera)
	{
		if (rectTransform == null || container == null)
		{
			return false;
		}

		Rect inner = GetScreenRect(rectTransform, camera);
		Rect outer = GetScreenRect(container, camera);
		const float tolerance = 0.5f;
		return inner.xMin >= outer.xMin - tolerance && inner.xMax <= outer.xMax + tolerance
			&& inner.yMin >= outer.yMin - tolerance && inner.yMax <= outer.yMax + tolerance;
	}

	internal static Rect GetScreenRect(RectTransform rectTransform, Camera camera)
	{
		Vector3[] corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		for (int i = 0; i < corners.Length; i++)
		{
			Vector3 point = camera != null ? camera.WorldToScreenPoint(corners[i]) : corners[i];
			min = Vector2.Min(min, point);
			max = Vector2.Max(max, point);
		}
		return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
	}
}
