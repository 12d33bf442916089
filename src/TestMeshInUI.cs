/*
 * At startup, hands this object's MeshFilter mesh to its CanvasRenderer so the UI draws that mesh;
 * both components must be present.
 */
using UnityEngine;

/////////////////////////////////////////////////////////
public class TestMeshInUI : MonoBehaviour
{
    /////////////////////////////////////////////////////////
    void Start()
    {
        MeshFilter mesh = gameObject.GetComponent<MeshFilter>();
        Mesh MyMesh = mesh.mesh;
        CanvasRenderer ScaleBar = gameObject.GetComponent<CanvasRenderer>(); 
        ScaleBar.SetMesh(MyMesh);
    }

    /////////////////////////////////////////////////////////
    void Update()
    {
    }
}
