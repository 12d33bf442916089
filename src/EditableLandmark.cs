using UnityEngine;

/// <summary>
/// Landmark are the singleton 3d models that act as landmark when traveling around locations.
/// </summary>
[ExecuteInEditMode]
public class EditableLandmark : MonoBehaviour
{

}
