// The drawing half of LinesDrawer: uploads the meshes in use and adds particle trails.
using UnityEngine;

public partial class LinesDrawer
{
    // upload the quads of every mesh in use
    public void Draw()
    {
        for(int i = 0; i < nGOsInUse; ++i) {
            Mesh theMesh = mesh[i];
            int nVertices = vertices[i].Count;
            theMesh.Clear();
            theMesh.SetVertices(vertices[i]);
            theMesh.SetNormals(normals[i]);
            theMesh.SetColors(colors[i]);
            theMesh.SetUVs(0, defaultUVs, 0, nVertices);
            theMesh.SetTriangles(defaultTriangleIndices, 0, nVertices/4*6, 0);
            theMesh.bounds = defaultBounds;
        }
        return;
    }

    // add a particle's trail: trailSize quads of its ring buffer from its head on, with the colors of the same slots
    public void AddLines(ParticleTrail trail, Color32[] trailColors, int trailSize)
    {
        Vector3[] trailVertices = trail.vertices;
        Vector3[] trailNormals = trail.normals;
        int slot = trail.head;
        for(int i = 0; i < trailSize; ++i) {
            // assumes GetNextGO MUST be called before the vertices rise above "threshold"
            if(theVertices.Count + 4 > theVertices.Capacity) {
                GetNextGO();
            }
            for(int v = slot*4; v < slot*4 + 4; ++v) {
                theVertices.Add(trailVertices[v]);
                theNormals.Add(trailNormals[v]);
                theColors.Add(trailColors[v]);
            }
            if(++slot == ParticleTrail.trailLength) {
                slot = 0;
            }
        }
        return;
    }
}
