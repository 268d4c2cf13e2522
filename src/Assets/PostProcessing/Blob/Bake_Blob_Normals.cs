/*
 * Writes four weights into each vertex tangent of this object's mesh, one weight per direction
 * field. Each weight is the vertex position's dot product with that direction, clamped at zero.
 * The mesh is then uploaded and the component removes itself.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class Bake_Blob_Normals : MonoBehaviour
{
    /// <summary>
    /// From http://answers.unity3d.com/questions/237821/tangent-to-vertex-offset-color-transition.html
    /// </summary>
    public Vector3 direction1 = Vector3.up;
    public Vector3 direction2 = Vector3.left;
    public Vector3 direction3 = Vector3.right;
    public Vector3 direction4 = Vector3.forward;

    void Start()
    {
        direction1.Normalize();
        direction2.Normalize();
        direction3.Normalize();
        direction4.Normalize();
        MeshFilter filter = GetComponent<MeshFilter>();
        Mesh mesh = filter.mesh;
        Vector3[] verts = mesh.vertices;
        Vector4[] tangents = new Vector4[verts.Length];
        int i = 0;
        foreach (Vector3 v in verts)
        {
            // Example: vertex (0, 2, 0) gives u1 = 2 against up and u2 = 0 against left. A
            // negative projection, such as (0, -2, 0) against up, is clamped to 0.
            float u1 = Mathf.Max(0, Vector3.Dot(v, direction1));
            float u2 = Mathf.Max(0, Vector3.Dot(v, direction2));
            float u3 = Mathf.Max(0, Vector3.Dot(v, direction3));
            float u4 = Mathf.Max(0, Vector3.Dot(v, direction4));
            tangents[i++] = new Vector4(u1, u2, u3, u4);
        }

        mesh.tangents = tangents;
        // Passing true frees the CPU-side copy of the mesh, so scripts can no longer read or edit
        // its data after this call.
        mesh.UploadMeshData(true);
        Destroy(this);
    }
}
