/*
 * Drapes the attached mesh over ground tagged Terrain. Each vertex is cast straight down in world
 * space and moved to the Terrain hit plus groundDistance, then normals are recomputed. Start
 * caches the mesh that DeformMesh works on, and GetVerticesWorldPosition reads the same mesh to
 * report its vertices in world space.
 */
using UnityEngine;

public class AdjustRedMesh : MonoBehaviour
{
    private float groundDistance = 0.5f;
    Mesh mesh;
    public bool SaveToAsset = false;
    public bool notFieldLimiter = false;

    void Start()
    {
        if (mesh == null) mesh = GetComponent<MeshFilter>().mesh;
        DeformMesh();
        if (SaveToAsset == true)
        {
        }
    }

    public Vector3[] GetVerticesWorldPosition() {
        if (mesh == null) mesh = GetComponent<MeshFilter>().mesh;
        Vector3[] meshvertives = new Vector3[mesh.vertices.Length];
        for (int i = 0; i < meshvertives.Length; i++)
        {
            meshvertives[i] = transform.TransformPoint(mesh.vertices[i]);
        }
        return meshvertives;
    }

    public void DeformMesh() {
        Vector3[] meshvertives = mesh.vertices;
        for(int i = 0; i < meshvertives.Length; i++) {
            // The ray starts 300 units above the vertex and has no length limit. RaycastAll
            // returns hits in no set order, so the Terrain hit used is the first one in the array,
            // not necessarily the highest.
            RaycastHit[] h = Physics.RaycastAll(new Ray(transform.TransformPoint(meshvertives[i]) + Vector3.up * 300, Vector3.down * 50));
            if(h != null) {
                foreach(RaycastHit hit in h) {
                            if(hit.transform.CompareTag("Terrain")) {
                                meshvertives[i] = transform.InverseTransformPoint(hit.point + new Vector3(0f, groundDistance, 0f));
                                break;
                            }
                }
            }
        }
        mesh.vertices = meshvertives;
        mesh.RecalculateNormals();
    }
}
