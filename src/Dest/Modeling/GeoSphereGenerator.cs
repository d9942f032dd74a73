/*
 * Builds a sphere mesh by repeatedly splitting the faces of an octahedron and then pushing every
 * vertex onto the sphere. Create first subdivides the index triangles, sharing midpoints through
 * an edge dictionary so neighbouring triangles reuse one vertex. It then normalizes positions into
 * vertices, normals and equirectangular UVs. Two repair passes follow: seam vertices with u = 1
 * get a u = 0 copy for triangles that wrap across the seam, and FixPole gives each triangle at a
 * pole its own pole vertex with a fitting u. All working lists are instance fields, so each build
 * uses a fresh generator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dest.Modeling {
    public class GeoSphereGenerator {
        /// <summary>
        /// Six unit axis points. Index 0 is the north pole (+Y) and index 5 the south pole (-Y),
        /// and Create relies on these two positions.
        /// </summary>
        private static readonly Vector3[] OctahedronVertices = new Vector3[]
        {
            new Vector3(0f, 1f, 0f),
            new Vector3(0f, 0f, -1f),
            new Vector3(1f, 0f, 0f),
            new Vector3(0f,0f, 1f),
            new Vector3(-1f, 0f, 0f),
            new Vector3(0f, -1f, 0f),
        };
        /// <summary>
        /// Eight triangles: the first four share vertex 0 and the last four share vertex 5.
        /// </summary>
        private static readonly int[] OctahedronIndices = new int[]
        {

            0, 2, 1,
            0, 3, 2,
            0, 4, 3,
            0, 1, 4,

            5, 4, 1,
            5, 3, 4,
            5, 2, 3,
            5, 1, 2,

        };


        /// <summary>
        /// Unnormalized positions that grow during subdivision. Midpoints are only appended, so
        /// earlier indices stay valid.
        /// </summary>
        private List<Vector3> vertexPositions;
        private List<int> indexList;
        /// <summary>
        /// Final per-vertex data kept in step by index. The seam and pole passes append to all
        /// three lists together.
        /// </summary>
        private List<Vector3> vertices;
        private List<Vector3> normals;
        private List<Vector2> uvs;

        /// <summary>
        /// Array copy of indexList that the seam and pole passes rewrite in place. After the copy
        /// is made, indexList is used only for its Count.
        /// </summary>
        private int[] indices;
        /// <summary>
        /// Maps an edge to its midpoint index. It is cleared on every iteration because each pass
        /// splits a new set of edges.
        /// </summary>
        private Dictionary<UndirectedEdge, int> subdividedEdges;

        /// <summary>
        /// Private, so every build goes through CreateGeoSphere and gets its own state.
        /// </summary>
        private GeoSphereGenerator() { }

        /// <summary>
        /// Tessellation n gives 8 * 4^n triangles, so n = 2 gives 128. Negative values are treated
        /// as 0. Radius only scales the normalized positions.
        /// </summary>
        public static Mesh CreateGeoSphere(float radius, int tessellation, bool generateNormals, bool generateUVs, bool invert) {
            GeoSphereGenerator generator = new GeoSphereGenerator();
            return generator.Create(radius, tessellation, generateNormals, generateUVs, invert);
        }

        private Mesh Create(float radius, int tessellation, bool generateNormals, bool generateUVs, bool invert) {
            if (tessellation < 0) {
                tessellation = 0;
            }
            subdividedEdges = new Dictionary<UndirectedEdge, int>();
            vertexPositions = new List<Vector3>(OctahedronVertices);
            indexList = new List<int>(OctahedronIndices);
            int northPoleIndex = 0;
            int southPoleIndex = 5;
            for (int iteration = 0; iteration < tessellation; iteration++) {
                List<int> subdividedIndices = new List<int>();
                subdividedEdges.Clear();
                // Each triangle becomes four: three corner triangles plus a middle one made from
                // the three midpoints.
                int triangleCount = indexList.Count / 3;
                for (int triangle = 0; triangle < triangleCount; triangle++) {
                    int a = indexList[triangle * 3];
                    int b = indexList[triangle * 3 + 1];
                    int c = indexList[triangle * 3 + 2];

                    Vector3 abPos;
                    int abIndex;
                    DivideEdge(a, b, out abPos, out abIndex);

                    Vector3 bcPos;
                    int bcIndex;
                    DivideEdge(b, c, out bcPos, out bcIndex);

                    Vector3 caPos;
                    int caIndex;
                    DivideEdge(c, a, out caPos, out caIndex);

                    // Adds the corner-a, corner-c, middle and corner-b triangles in that order.
                    // Each child keeps the a-b-c winding of its parent.
                    subdividedIndices.Add(a); subdividedIndices.Add(abIndex); subdividedIndices.Add(caIndex);
                    subdividedIndices.Add(caIndex); subdividedIndices.Add(bcIndex); subdividedIndices.Add(c);
                    subdividedIndices.Add(caIndex); subdividedIndices.Add(abIndex); subdividedIndices.Add(bcIndex);
                    subdividedIndices.Add(abIndex); subdividedIndices.Add(b); subdividedIndices.Add(bcIndex);
                }
                indexList.Clear();
                indexList.AddRange(subdividedIndices);
            }
            // Normalizing projects each midpoint out to the unit sphere, and the same unit vector
            // serves as the normal.
            int vertexCount = vertexPositions.Count;
            vertices = new List<Vector3>(vertexCount);
            normals = new List<Vector3>(vertexCount);
            uvs = new List<Vector2>(vertexCount);
            for (int i = 0; i < vertexPositions.Count; i++) {
                Vector3 pos = vertexPositions[i];
                pos.Normalize();
                Vector3 vertex = pos * radius;
                // latitude holds the angle around the Y axis, in [-π, π] and measured from -Z.
                // longitude holds the angle from +Y, running from 0 at the north pole to π at the
                // south pole.
                float latitude = Mathf.Atan2(pos.x, -pos.z);
                float longitude = Mathf.Acos(pos.y);

                // u maps that angle into [0, 1]: a point at -Z gives 0.5, and a point at +X gives
                // π/2 / 2π + 0.5 = 0.75. v is 1 at the north pole and 0 at the south pole.
                float u = (float)(latitude / (Mathf.PI * 2.0) + 0.5);
                float v = 1.0f - longitude / Mathf.PI;
                var uv = new Vector2(u, v);
                vertices.Add(vertex);
                normals.Add(pos);
                uvs.Add(uv);
            }
            // The seam pass looks for vertices on the x = 0 plane whose angle came out at the
            // wrapped end, giving u = 1.
            float EPSILON = 0.0000001f;
            int initialVertexCount = vertices.Count;

            indices = indexList.ToArray();
            // Only vertices that existed before this loop are examined, so copies appended inside
            // it are never revisited.
            for (int i = 0; i < initialVertexCount; i++) {
                if (Mathf.Abs(vertices[i].x) < EPSILON &&
                    Mathf.Abs(1f - uvs[i].x) < EPSILON) {
                    // The duplicate gets u = 0, so triangles on the far side of the seam
                    // interpolate from 0 and not back from 1.
                    int newVertexIndex = vertices.Count;

                    vertices.Add(vertices[i]);
                    normals.Add(normals[i]);
                    uvs.Add(new Vector2(0f, uvs[i].y));

                    // Scans every triangle. If the seam vertex is found, it is swapped into slot a
                    // so the u test below compares it with the other two corners.
                    for (int t = 0; t < indexList.Count; t += 3) {
                        int a = indices[t];
                        int b = indices[t + 1];
                        int c = indices[t + 2];
                        int foundEdge = t;
                        // Determine if index for pole is contained in this triangle (assume only one instance)
                        if (i != a) {
                            if (i == b) {
                                int temp = a;
                                a = b;
                                b = temp;
                                foundEdge = t + 1;
                            } else if (i == c) {
                                int temp = a;
                                a = c;
                                c = temp;
                                foundEdge = t + 2;
                            } else {
                                continue;
                            }
                        }
                        // A u gap over 0.5 to either other corner means the triangle straddles the
                        // seam. Only that triangle's reference to the seam vertex is redirected to
                        // the u = 0 copy.
                        if ((Mathf.Abs(uvs[a].x - uvs[b].x) > 0.5f) || (Mathf.Abs(uvs[a].x - uvs[c].x) > 0.5f)) {
                            indices[foundEdge] = newVertexIndex;
                        }
                    }
                }
            }
            // Runs after the seam pass, so it works on indices that were already redirected.
            // Subdivision never renumbers the original pole vertices 0 and 5.
            FixPole(northPoleIndex);
            FixPole(southPoleIndex);

            Mesh mesh = new Mesh();
            mesh.name = "GeoSphere";
            mesh.vertices = vertices.ToArray();
            mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            if (generateNormals) {
                mesh.normals = normals.ToArray();
            }
            if (generateUVs) {
                mesh.uv = uvs.ToArray();
            }
            if (invert) {
                MeshGenerator.Invert(mesh);
            }
            return mesh;
        } // Create

        /// <summary>
        /// All pole triangles meet at one point, and a single u value there cannot fit all of them.
        /// Each triangle gets a pole u midway between its other two corners. The first triangle
        /// found reuses the original pole slot, and each later one gets a new copy with the same
        /// position and normal. For example, neighbours at u 0.25 and 0.375 give a pole u of
        /// 0.3125.
        /// </summary>
        private void FixPole(int poleIndex) {
            Vector3 poleVertex = vertices[poleIndex];
            Vector3 poleNormal = normals[poleIndex];
            Vector2 poleUV = uvs[poleIndex];
            bool poleVertexModified = false;
            for (int indexIndex = 0; indexIndex < indexList.Count; indexIndex += 3) {
                int triangleIndex;
                int otherIndex1;
                int otherIndex2;

                if (indices[indexIndex] == poleIndex) {
                    triangleIndex = indexIndex;
                    otherIndex1 = indices[indexIndex + 1];
                    otherIndex2 = indices[indexIndex + 2];
                } else if (indices[indexIndex + 1] == poleIndex) {
                    triangleIndex = indexIndex + 1;
                    otherIndex1 = indices[indexIndex + 2];
                    otherIndex2 = indices[indexIndex];
                } else if (indices[indexIndex + 2] == poleIndex) {
                    triangleIndex = indexIndex + 2;
                    otherIndex1 = indices[indexIndex];
                    otherIndex2 = indices[indexIndex + 1];
                } else {
                    continue;
                }
                Vector2 newPoleUV = new Vector2((uvs[otherIndex1].x + uvs[otherIndex2].x) * 0.5f,
                    poleUV.y);
                if (poleVertexModified) {
                    indices[triangleIndex] = vertices.Count;
                    vertices.Add(poleVertex);
                    normals.Add(poleNormal);
                    uvs.Add(newPoleUV);
                } else {
                    vertices[poleIndex] = poleVertex;
                    normals[poleIndex] = poleNormal;
                    uvs[poleIndex] = newPoleUV;
                    poleVertexModified = true;
                }
            }
        }

        /// <summary>
        /// Returns the midpoint of edge i0–i1 and creates it only once per iteration. The second
        /// triangle sharing the edge gets the cached index, so no duplicate vertex appears along a
        /// shared edge. Midpoints are normalized only after all iterations.
        /// </summary>
        private void DivideEdge(int i0, int i1, out Vector3 outVertex, out int outIndex) {
            UndirectedEdge edge = new UndirectedEdge(i0, i1);
            if (subdividedEdges.TryGetValue(edge, out outIndex)) {
                outVertex = vertexPositions[outIndex];
                return;
            }
            outVertex = (vertexPositions[i0] + vertexPositions[i1]) * 0.5f; 
            outIndex = vertexPositions.Count;
            vertexPositions.Add(outVertex);
            subdividedEdges[edge] = outIndex;
        }

        /// <summary>
        /// Edge key that ignores direction. The constructor stores the larger index in Item1, so
        /// (3,7) and (7,3) compare equal and hash equal.
        /// </summary>
        private struct UndirectedEdge : IEquatable<UndirectedEdge> {
            public readonly int Item1;
            public readonly int Item2;

            public UndirectedEdge(int item1, int item2) {
                if (item1 > item2) {
                    Item1 = item1;
                    Item2 = item2;
                } else {
                    Item1 = item2;
                    Item2 = item1;
                }
            }

            public bool Equals(UndirectedEdge other) {
                return Item1 == other.Item1 && Item2 == other.Item2;
            }
            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                return obj is UndirectedEdge && Equals((UndirectedEdge)obj);
            }
            public override int GetHashCode() {
                // Combines both fields with a multiplier. unchecked lets the product wrap around
                // instead of throwing on overflow.
                unchecked {
                    return (Item1.GetHashCode() * 397) ^ Item2.GetHashCode();
                }
            }
            public static bool operator ==(UndirectedEdge left, UndirectedEdge right) {
                return left.Equals(right);
            }
            public static bool operator !=(UndirectedEdge left, UndirectedEdge right) {
                return !left.Equals(right);
            }
        } // struct UndirectedEdge
    } // class GeoSphereGenerator
} // namespace Dest.Modeling
