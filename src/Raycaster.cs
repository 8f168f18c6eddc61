/*
 * On a mouse click, casts a ray from this object's camera and opens the context menu of the object
 * hit or of its parent, closing the one opened before. The static previousHit holds the open menu,
 * and while one is open only clicks inside interactionRect are handled. Raycasting is switched off
 * at start when the in-game menu is showing.
 */
using UnityEngine;

[SerializeAll]
public class Raycaster : MonoBehaviour
{
    public static OnRightClickContextMenu previousHit = null;
    public Rect interactionRect = new Rect();
    public bool showInteractionRect = false;
    public static bool AllowRaycasting = true;

    private void Start()
    {
        if (InGameMenu.showMenu)
        {
            AllowRaycasting = false;
        }
    }

    void Update()
    {
        if (!AllowRaycasting)
        {
            return;
        }
        // Either mouse button opens or closes menus.
        if (Input.mousePresent && (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(0)))
        {
            // With a menu open, clicks outside interactionRect leave everything as it is.
            if (previousHit == null || 
                interactionRect.Contains(MyUI.MousePositionToUIPosition(Input.mousePosition)))
            {
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    OnRightClickContextMenu hitContextMenu = hit.collider.GetComponent<OnRightClickContextMenu>();
                    // Hide the old menu before showing the new one, so at most one context menu is
                    // ever visible; a hit with no menu leaves none open.
                    if (previousHit != null && previousHit != hitContextMenu)
                    {
                        previousHit.HideContextMenu();
                        previousHit = null;
                    }
                    // Falls back to the parent when the hit collider sits on a child object.
                    if (hitContextMenu == null && hit.collider.transform.parent != null)
                    {
                        hitContextMenu = hit.collider.transform.parent.GetComponent<OnRightClickContextMenu>();
                    }
                    if (hitContextMenu != null)
                    {
                        hitContextMenu.ShowContextMenu();
                        previousHit = hitContextMenu;
                    }
                }
                else
                {
                    // A click that hits nothing closes the open menu.
                    if (previousHit != null)
                    {
                        previousHit.HideContextMenu();
                        previousHit = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the interaction rect as a button when showInteractionRect is set.
    /// </summary>
    void OnGUI()
    {
        if (showInteractionRect)
        {
            UnityEngine.GUI.Button(interactionRect, "Interaction Rect");
        }
    }
}
