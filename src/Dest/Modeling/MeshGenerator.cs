using UnityEngine;

namespace Dest.Modeling {
    public static class MeshGenerator {
        /// <summary>
        /// Turns a mesh inside out: the triangle winding is reversed and the normals are flipped.
        /// </summary>
        public static void Invert(Mesh mesh) {
            int[] triangles = mesh.triangles;
            for (int i = 0; i + 2 < triangles.Length; i += 3) {
                int temp = triangles[i + 1];
                triangles[i + 1] = triangles[i + 2];
                triangles[i + 2] = temp;
            }
            mesh.triangles = triangles;
            Vector3[] normals = mesh.normals;
            for (int i = 0; i < normals.Length; i++) {
                normals[i] = -normals[i];
            }
            mesh.normals = normals;
        }
    }
}
