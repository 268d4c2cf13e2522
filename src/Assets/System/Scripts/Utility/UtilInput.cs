using UnityEngine;
using UnityEngine.EventSystems;

public static class UtilInput {

	// true on the frame a press starts somewhere that is not a UI element
	public static bool IsMouseDownOutsideOfUI() {
		if (!Input.GetMouseButtonDown(0)) {
			return false;
		}
		EventSystem eventSystem = EventSystem.current;
		if (eventSystem == null) {
			return true;
		}
		return Input.touchCount > 0 ? !eventSystem.IsPointerOverGameObject(Input.GetTouch(0).fingerId) : !eventSystem.IsPointerOverGameObject();
	}
}
