using UnityEngine;

// When this UI element is enabled, it is moved in front of its siblings
public class BringToFront : MonoBehaviour {

    /// <summary>
    /// Last sibling draws on top in a UI hierarchy.
    /// </summary>
    void OnEnable()
    {
        transform.SetAsLastSibling();
    }
	
}
