using System;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The scene's UI root: owns the DialogManager and opens the common dialogs.
/// </summary>
public class UILogic : MonoBehaviour
{
	private DialogManager manager;

	public DialogManager DialogManager
	{
		get
		{
			if (manager == null)
			{
				manager = new DialogManager(transform);
			}
			return manager;
		}
	}

	public GenericDialog ShowGenericDialog(string title, string text, Action onAction, bool showXButton = false, bool closeOnAction = true)
	{
		GenericDialog dialog = DialogManager.CreateDialog<GenericDialog>("GenericDialog");
		dialog.Init(title, text, onAction, showXButton, closeOnAction);
		DialogManager.Queue(dialog);
		return dialog;
	}

	public GenericTextDialog ShowGenericTextDialog(string text, Action onAction, Action onClose = null, bool showHeader = true, bool playSound = true, bool showXButton = false)
	{
		GenericTextDialog dialog = DialogManager.CreateDialog<GenericTextDialog>("GenericTextDialog");
		dialog.Init(text, onAction, onClose, showHeader, playSound, showXButton);
		DialogManager.Queue(dialog);
		return dialog;
	}

	/// <summary>
	/// The store opens without the manager's scale-in, since VIPPurchaseDialog.Open animates itself.
	/// </summary>
	public VIPPurchaseDialog ShowPurchaseDialog(string source)
	{
		VIPPurchaseDialog dialog = DialogManager.CreateDialog<VIPPurchaseDialog>("VIPPurchaseDialog");
		dialog.Initialize(source);
		DialogManager.Queue(dialog, false);
		return dialog;
	}

	public SaleDialog ShowSaleDialog()
	{
		return DialogManager.CreateAndQueueDialog<SaleDialog>("SaleDialog", true);
	}

	public MenuDialog OpenMenu(string source)
	{
		MenuDialog dialog = DialogManager.CreateDialog<MenuDialog>("MenuDialog");
		dialog.Init(source);
		DialogManager.Queue(dialog);
		return dialog;
	}
}

/// <summary>
/// Makes dialogs from the views under Resources/DialogPrefabs and shows one at a time: a queued
/// dialog opens when the one before it closes.
/// </summary>
public class DialogManager
{
	private readonly Transform Root;
	private readonly List<KeyValuePair<DialogView, bool>> Pending = new List<KeyValuePair<DialogView, bool>>();

	public DialogView Current { get; private set; }

	public DialogManager(Transform root)
	{
		Root = root;
	}

	public T CreateDialog<T>(string name) where T : DialogView
	{
		GameObject prefab = Resources.Load("DialogPrefabs/" + name) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("No dialog prefab " + name);
			return null;
		}

		GameObject dialog = UnityEngine.Object.Instantiate(prefab) as GameObject;
		dialog.name = name;
		dialog.transform.SetParent(Root, false);
		return dialog.GetComponent<T>();
	}

	public T CreateAndQueueDialog<T>(string name, bool animate) where T : DialogView
	{
		T dialog = CreateDialog<T>(name);
		Queue(dialog, animate);
		return dialog;
	}

	/// <summary>
	/// Opens the dialog now when none is open (scaling it in when animate is set), else hides it
	/// until its turn.
	/// </summary>
	public void Queue(DialogView dialog, bool animate = true)
	{
		if (dialog == null)
		{
			return;
		}

		if (Current != null)
		{
			dialog.gameObject.SetActive(false);
			Pending.Add(new KeyValuePair<DialogView, bool>(dialog, animate));
			return;
		}

		Show(dialog, animate);
	}

	private void Show(DialogView dialog, bool animate)
	{
		Current = dialog;
		dialog.Closed += OnDialogClosed;
		dialog.Open();
		if (animate)
		{
			Vector3 scale = dialog.transform.localScale;
			dialog.transform.localScale = scale * 0.2f;
			HOTween.To(dialog.transform, 0.3f, new TweenParms().Prop("localScale", scale).Ease(EaseType.EaseOutQuad));
		}
	}

	private void OnDialogClosed(DialogView dialog)
	{
		dialog.Closed -= OnDialogClosed;
		Current = null;
		while (Pending.Count > 0)
		{
			KeyValuePair<DialogView, bool> next = Pending[0];
			Pending.RemoveAt(0);
			if (next.Key != null)
			{
				Show(next.Key, next.Value);
				return;
			}
		}
	}
}
