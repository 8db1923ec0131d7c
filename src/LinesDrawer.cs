using UnityEngine;
using System.Collections.Generic;

public partial class LinesDrawer : MonoBehaviour
{
    // set in the editor
    public Material lineMaterial;

    // player transform component
    private Transform cameraTransform;
    private Vector3 cameraForward;
    private Vector3 cameraRight;

    private GameObject meshRendererGO;
    private int nGOsInUse;
    private List<GameObject> GO = new List<GameObject>(capacity);
    private List<Mesh> mesh = new List<Mesh>(capacity);

    // mesh data
    // the maximum values for unity meshes
    private const int maxVertices = 65532;
    private const int maxTriangleIndices = maxVertices/2*3; // 98298, enough for 49,149 quadrilaterals
    private const int capacity = 12;
    private List<List<Vector3>> vertices = new List<List<Vector3>>(capacity);
    private List<List<Vector3>> normals = new List<List<Vector3>>(capacity);
    private List<List<Color32>> colors = new List<List<Color32>>(capacity);
    // since the pairs of lists are of variable length we need to remember the active ones
    private List<Vector3> theVertices;
    private List<Vector3> theNormals;
    private List<Color32> theColors;

    // when we change any vertices we need to make sure the bounds are OK
    // a small bounding box is enough to ensure we do not appear to be culled when we are not
    // we use a cube centered at the BelleII origin
    private Bounds defaultBounds = new Bounds(Vector3.zero, Vector3.one*8);

    // const data
    // uv (not used in the visualization yet)
    // https://catlikecoding.com/unity/tutorials/rendering/part-4/
    public static readonly Vector2[] defaultUVs = new Vector2[maxVertices];

    // triangle indexing
    // index the quadrilaterals symmetrically to avoid cancellation when they are thin
    // https://forum.unity.com/threads/drawing-a-thick-line.536068/#post-3530204
    public static readonly int[] defaultTriangleIndices = new int[maxTriangleIndices];
    static LinesDrawer() {
        int index = 0;
        for(int vertex = 0; vertex < maxVertices; vertex += 4) {
            defaultUVs[vertex] = Vector2.zero;
            defaultUVs[vertex+1] = Vector2.up;
            defaultUVs[vertex+2] = Vector2.right;
            defaultUVs[vertex+3] = Vector2.one;
            defaultTriangleIndices[index++] = vertex;
            defaultTriangleIndices[index++] = vertex+1;
            defaultTriangleIndices[index++] = vertex+2;
            defaultTriangleIndices[index++] = vertex+3;
            defaultTriangleIndices[index++] = vertex+2;
            defaultTriangleIndices[index++] = vertex+1;
        }
        return;
    }
    void Awake()
    {
        if(meshRendererGO == null) {
            meshRendererGO = new GameObject("LinesDrawerMeshRenderer");
            meshRendererGO.transform.parent = gameObject.transform;
            meshRendererGO.layer = gameObject.layer;
            // these comp. have no direct dependency on the above ones
            meshRendererGO.AddComponent<MeshFilter>();
            var meshRenderer = meshRendererGO.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            meshRenderer.sharedMaterial = lineMaterial;
            meshRenderer.enabled = true;
        }
        return;
    }

    public void Initialize(int nSegments) {
        vertices.Clear();
        normals.Clear();
        colors.Clear();
        // how many meshes do we need to draw the segments?
        int nGameObjects = Mathf.Max(1, (nSegments*4 + maxVertices-1) / maxVertices);
        for(int i = 0; i < nGameObjects; ++i) {
            GetNextGO();
        }
        Reset();
        cameraTransform = Camera.main.transform;
        cameraForward = cameraTransform.forward;
        cameraRight = cameraTransform.right;
        return;
    }

    // reset all meshes and start using the first available one
    public void Reset() {
        nGOsInUse = 1;
        theVertices = vertices[0];
        theNormals = normals[0];
        theColors = colors[0];
        theColorIndex = 0;
        return;
    }

    public void ClearAndReset() {
        for(int i = 0; i < nGOsInUse; ++i) {
            mesh[i].Clear();
            vertices[i].Clear();
            normals[i].Clear();
            colors[i].Clear();
        }
        Reset();
        return;
    }

    // add a new mesh to the pool of available meshes and switch to it
    // this often results in an additional drawcall, unavoidably
    private void GetNextGO()
    {
        if(nGOsInUse == GO.Count) {
            GO.Add(Instantiate(meshRendererGO, Vector3.zero, Quaternion.identity, transform));
            GO[nGOsInUse].transform.localPosition = Vector3.zero;
            mesh.Add(new Mesh());
            mesh[nGOsInUse].MarkDynamic();
            mesh[nGOsInUse].bounds = defaultBounds;
            MeshFilter meshFilter = GO[nGOsInUse].GetComponent<MeshFilter>();
            meshFilter.sharedMesh = mesh[nGOsInUse];
            vertices.Add(new List<Vector3>(maxVertices));
            normals.Add(new List<Vector3>(maxVertices));
            colors.Add(new List<Color32>(maxVertices));
        }
        theVertices = vertices[nGOsInUse];
        theNormals = normals[nGOsInUse];
        theColors = colors[nGOsInUse];
        theColorIndex = 0;
        nGOsInUse++;
        return;
    }

    public void GetVerticesAndNormals(ref ParticleTrail theTrail, Vector3 endPoint, float radius, int k) {
        int v = k*4;
        Vector3 startPoint = theTrail.lastPosition;
        Vector3 direction = endPoint - startPoint;
        Vector3[] theVertices = theTrail.vertices;
        Vector3[] theNormals = theTrail.normals;
        Vector3 left = Vector3.Cross(cameraForward, direction);
        if(left.sqrMagnitude < 1e-06f) {
            left = cameraRight;
        }
        left = left.normalized*radius;
        Vector3 normal = Vector3.Cross(left, cameraForward).normalized;
        theNormals[v] = theNormals[v+1] = theNormals[v+2] = theNormals[v+3] = normal;
        theVertices[v] = startPoint+left;
        theVertices[v+1] = endPoint+left;
        theVertices[v+2] = startPoint-left;
        theVertices[v+3] = endPoint-left;
        return;
    }

    // add a single line segment to the collection
    public void AddLine(Vector3 startPoint, Vector3 endPoint, float radius, Color32 color)
    {
        // assumes GetNextGO MUST be called before the vertices rise above "threshold"
        if(theVertices.Count + 4 > theVertices.Capacity) {
            GetNextGO();
        }
        Vector3 direction = endPoint - startPoint;
        Vector3 left = Vector3.Cross(cameraForward, direction);
        // stupid looking directions in the camera view plane cause trouble, choose arbitrarily instead
        if(left.sqrMagnitude < 1e-06f) {
            left = cameraRight;
        }
        // we include the normal to avoid the slight performance hit of recomputing it for every vertex
        Vector3 normal = Vector3.Cross(left, cameraForward).normalized;
        left = left.normalized*radius;
        // Here, we add the vertices of the quadrilateral to reduce the need for resizing the vertex arrays
        theVertices.Add(startPoint+left);
        theNormals.Add(normal);
        theColors.Add(color);
        theVertices.Add(endPoint+left);
        theNormals.Add(normal);
        theColors.Add(color);
        theVertices.Add(startPoint-left);
        theNormals.Add(normal);
        theColors.Add(color);
        theVertices.Add(endPoint-left);
        theNormals.Add(normal);
        theColors.Add(color);
        return;
    }

    public void RescaleAllLines(float scale) {
        for(int i=0; i < nGOsInUse; ++i) {
            var theVertices = vertices[i];
            int nVertices = theVertices.Count;
            for(int v = 0; v < nVertices; v += 4) {
                Vector3 pa = 0.5f*(theVertices[v] + theVertices[v+2]);
                Vector3 pb = 0.5f*(theVertices[v+1] + theVertices[v+3]);
                Vector3 d = 0.5f*(theVertices[v] - theVertices[v+2]) * scale;
                theVertices[v] = pa + d;
                theVertices[v+1] = pb + d;
                theVertices[v+2] = pa - d;
                theVertices[v+3] = pb - d;
            }
        }
        Draw();
        return;
    }

    // update the player transform forward and right
    void Update() {
        cameraForward = cameraTransform.forward;
        cameraRight = cameraTransform.right;
        return;
    }

    public void SetActive(bool bStateOnOff) {
        for(int i = 0; i < nGOsInUse; ++i) {
            GO[i].SetActive(bStateOnOff);
        }
        return;
    }

    private int theColorIndex;

    public void SetNextLineAlpha(byte alpha)
    {
        // this should never happen since we add enough up front
        // but anyway...
        if((theColorIndex + 4) > theColors.Count) {
            GetNextGO();
        }
        Color32 theColor = theColors[theColorIndex];
        theColor.a = alpha;
        theColors[theColorIndex++] = theColor;
        theColors[theColorIndex++] = theColor;
        theColors[theColorIndex++] = theColor;
        theColors[theColorIndex++] = theColor;
        return;
    }
}
