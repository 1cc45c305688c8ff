/*
 * Displays a numeric badge: nonzero counts update the optional text mesh and activate the object,
 * while zero deactivates it.
 */
using UnityEngine;

public class UIBadge : MonoBehaviour {

    public tk2dTextMesh TextMesh;

    // UNITY METHODS

    void Start() {

    }

    // PUBLIC METHODS

    public void Show(int badgeAmount) {
        // Only zero hides the badge; negative counts are still shown.
        if (badgeAmount == 0) {
            Hide();
            return;
        }

        if (TextMesh != null) {
            TextMesh.text = badgeAmount.ToString();
        }

        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }
}
