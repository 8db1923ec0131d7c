using UnityEngine;

public class GazePointerManager : MonoBehaviour
{
    public static GazePointerManager instance { get; private set; }

    public Material meshRendererMaterial;

    Color defaultColor;

    void Awake()
    {
        instance = this;
        meshRendererMaterial = GetComponentInChildren<MeshRenderer>().material;
        defaultColor = meshRendererMaterial.color;
    }

    // Places the cursor at position facing along direction; restoreColor undoes a tint (a particle highlight's)
    public void SetPosition(Vector3 position, Vector3 direction, bool restoreColor)
    {
        transform.position = position;
        transform.rotation = Quaternion.LookRotation(direction);

        if (restoreColor)
        {
            meshRendererMaterial.color = defaultColor;
        }
    }
}
