// Stand-in for 2D Toolkit (tk2d) UI: buttons, toggles and text input are driven by the host or a test through
// Click() / Type(text) (there is no touch input); each raises its event, then sends its message to its target.
using System;
using UnityEngine;

/// <summary>A clickable item.</summary>
[RequireComponent(typeof(Collider))]
public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName;

	public event Action OnClick;

	/// <summary>Stand-in call: a click; ignored while the item is inactive, disabled or its collider is off.</summary>
	public void Click()
	{
		Collider hitArea = GetComponent<Collider>();
		if (!enabled || !gameObject.activeInHierarchy || (hitArea != null && !hitArea.enabled))
		{
			return;
		}
		tk2dUIMessage.Raise(OnClick);
		tk2dUIMessage.Send(sendMessageTarget, SendMessageOnClickMethodName, this);
	}
}

/// <summary>An on/off button; setting IsOn from code raises nothing.</summary>
public class tk2dUIToggleButton : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnToggleMethodName;

	public event Action<tk2dUIToggleButton> OnToggle;

	public bool IsOn { get; set; }

	/// <summary>Stand-in call: a click flips IsOn.</summary>
	public void Click()
	{
		if (!enabled || !gameObject.activeInHierarchy)
		{
			return;
		}
		IsOn = !IsOn;
		tk2dUIMessage.Raise(() => OnToggle?.Invoke(this));
		tk2dUIMessage.Send(sendMessageTarget, SendMessageOnToggleMethodName, this);
	}
}

/// <summary>A text box; setting Text from code raises nothing.</summary>
public class tk2dUITextInput : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnTextChangeMethodName;

	public string Text { get; set; } = string.Empty;

	/// <summary>Stand-in call: the user types the whole new text.</summary>
	public void Type(string newText)
	{
		if (!enabled || !gameObject.activeInHierarchy)
		{
			return;
		}
		Text = newText ?? string.Empty;
		tk2dUIMessage.Send(sendMessageTarget, SendMessageOnTextChangeMethodName, this);
	}
}

static class tk2dUIMessage
{
	/// Runs a script's handlers as the engine does: what they throw is logged and the game goes on.
	internal static void Raise(Action handlers)
	{
		try
		{
			handlers?.Invoke();
		}
		catch (Exception e)
		{
			Debug.LogError(e.ToString());
		}
	}

	internal static void Send(GameObject target, string method, object sender)
	{
		if (target != null && !string.IsNullOrEmpty(method))
		{
			target.SendMessage(method, sender);
		}
	}
}

/// <summary>Scrolls contentContainer along one axis: Value 0..1 moves it over ContentLength - VisibleAreaLength.</summary>
public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes { XAxis, YAxis }

	public GameObject contentContainer;
	public Axes scrollAxes = Axes.YAxis;
	public float VisibleAreaLength;
	public float PageSize;

	float contentLength;
	float value;

	public float ContentLength
	{
		get { return contentLength; }
		set
		{
			contentLength = value;
			MoveContent();
		}
	}

	public float Value
	{
		get { return value; }
		set
		{
			this.value = Mathf.Clamp01(value);
			MoveContent();
		}
	}

	public void SetScrollPercentWithoutEvent(float percent)
	{
		Value = percent;
	}

	/// <summary>Extent along the scroll axis of the content's sprites and committed text meshes (the renderers
	/// whose bounds they supply), from the container origin.</summary>
	public float MeasureContentLength()
	{
		float origin = Along(contentContainer.transform.position);
		float min = origin;
		float max = origin;
		foreach (Renderer r in contentContainer.GetComponentsInChildren<Renderer>())
		{
			if (r.BoundsSource != null)
			{
				Bounds b = r.bounds;
				min = Mathf.Min(min, Along(b.min));
				max = Mathf.Max(max, Along(b.max));
			}
		}
		return max - min;
	}

	float Along(Vector3 v)
	{
		return scrollAxes == Axes.XAxis ? v.x : v.y;
	}

	void MoveContent()
	{
		float offset = value * Mathf.Max(0f, contentLength - VisibleAreaLength);
		Transform content = contentContainer.transform;
		Vector3 p = content.localPosition;
		if (scrollAxes == Axes.XAxis)
		{
			p.x = -offset;
		}
		else
		{
			p.y = offset;
		}
		content.localPosition = p;
	}
}
