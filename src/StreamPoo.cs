/*
 * Draggable labelled object whose look is chosen by one index into parallel lists: mesh, material,
 * rotation, scale and collider box all come from the same position, so every list needs at least
 * as many entries as meshes.
 */
using System.Collections.Generic;
using UnityEngine;

public class StreamPoo : StreamOverlayDragableWithText
{
    [SerializeField]
    GameObject model = null;
    [SerializeField]
    BoxCollider boxCollider = null;

    MeshFilter meshFilter = null;
    MeshRenderer meshRenderer = null;
    [SerializeField]
    List<Mesh> meshes = null;
    [SerializeField]
    List<Material> materials = null;
    [SerializeField]
    List<Vector3> rotation = null;
    [SerializeField]
    List<float> scale = null;
    [SerializeField]
    List<Vector3> colliderCenter = null;
    [SerializeField]
    List<Vector3> colliderSize = null;

    void Awake()
    {
        meshFilter = model.GetComponent<MeshFilter>();
        meshRenderer = model.GetComponent<MeshRenderer>();
    }

    public override void Init(string viewerName, string displayName)
    {
        Init(viewerName, displayName, 0);
    }

    public void Init(string viewerName, string displayName, int pooType)
    {
        base.Init(viewerName, displayName);
        // The type wraps around the mesh count, so type 7 with 3 meshes picks entry 1; the
        // two-argument Init always uses type 0.
        SetModel(pooType % meshes.Count);
    }

    void SetModel( int pooType )
    {
        meshFilter.mesh = meshes[pooType];
        meshRenderer.material = materials[pooType];
        model.transform.localEulerAngles = rotation[pooType];
        model.transform.localScale = Vector3.one * scale[pooType];
        boxCollider.center = colliderCenter[pooType];
        boxCollider.size = colliderSize[pooType];
    }
}
