/*
 * Base MonoBehaviour for objects that have an info panel and a right-click menu. Awake fetches the
 * shared singletons before calling OnAwake, so subclasses can use them from OnAwake onward; Start
 * forwards to OnStart. The menu is described by parallel arrays read at the same index: item
 * labels, enabled flags, and either a callback delegate or a message name for each item.
 * ShowContextMenu does nothing while the menu is disabled.
 */
using System;
using UnityEngine;

public abstract class OnRightClickContextMenu : MonoBehaviour
{
	protected bool showContextMenu;

	public string[] menuItems;
	public string[] menuCallbackNames;
	public Action[] menuCallbackMethods;
	public bool[] menuItemsEnabled;
	public GUISkin menuSkin;

	protected GameSingletons singletons;
	protected bool contextMenuEnabled = true;

	protected OnRightClickContextMenu()
	{
	}

	private void Awake()
	{
		singletons = GameSingletons.GetGameSingletonsInstance();
		OnAwake();
	}

	protected virtual void OnAwake()
	{
	}

	private void Start()
	{
		OnStart();
	}

	protected virtual void OnStart()
	{
	}

	public void ShowContextMenu()
	{
		if (contextMenuEnabled)
		{
			showContextMenu = true;
		}
	}

	public void HideContextMenu()
	{
		showContextMenu = false;
	}

	public void EnableContextMenu()
	{
		contextMenuEnabled = true;
	}

	public void DisableContextMenu()
	{
		if (contextMenuEnabled)
		{
			HideContextMenu();
		}

		contextMenuEnabled = false;
	}

	public abstract string InfoString();

	public virtual void RenderInfo()
	{
		string info = InfoString();
		// An empty or null info string draws nothing.
		if (!string.IsNullOrEmpty(info))
		{
			GUILayout.Label(info);
		}
	}

	/// <summary>
	/// Requires menuItems to be non-null. The toggle button hides or shows the item list.
	/// </summary>
	public virtual void RenderContextMenu()
	{
		if (menuItems.Length != 0)
		{
			// Reset
			GUI.enabled = true;

			string label = showContextMenu ? "Hide Menu" : "Show Menu";
			if (GUILayout.Button(label))
			{
				showContextMenu = !showContextMenu;
			}

			if (showContextMenu)
			{
				for (int i = 0; i < menuItems.Length; i++)
				{
					// menuItemsEnabled must be at least as long as menuItems.
					GUI.enabled = menuItemsEnabled[i];
					if (GUILayout.Button(menuItems[i]))
					{
						if (menuCallbackMethods != null && menuCallbackMethods[i] != null)
						{
							menuCallbackMethods[i]();
						}
						else if (menuCallbackNames != null)
						{
							// Sends the name up the transform hierarchy via SendMessageUpwards.
							SendMessageUpwards(menuCallbackNames[i]);
						}
						else
						{
							Debug.LogError("How did we get here? Item #:" + i);
						}
					}
				}
			}
		}
	}
}
