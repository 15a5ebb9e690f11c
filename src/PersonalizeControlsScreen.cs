using UnityEngine;

public class PersonalizeControlsScreen : MonoBehaviour
{

  private void Awake()
  {
    // Skips the IMGUI layout pass, since this screen draws no OnGUI layout.
    useGUILayout = false;
  }

  // Use this for initialization
  private void Start() { }

  // Update is called once per frame
  private void Update() { }
}
