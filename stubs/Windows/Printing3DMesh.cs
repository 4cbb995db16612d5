// Stand-in for the Windows Runtime mesh of Windows.Graphics.Printing3D: three doubles a vertex and
// three uints a triangle in plain byte buffers, and the mesh check that VerifyAsync runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Graphics.Printing3D
{
    public enum Printing3DBufferFormat
    {
        Printing3DDouble,
        Printing3DUInt
    }

    public struct Printing3DBufferDescription
    {
        public Printing3DBufferFormat Format;
        public uint Stride;
    }

    public enum Printing3DMeshVerificationMode
    {
        FindOneError,
        FindAllErrors
    }

    public sealed class Printing3DMeshVerificationResult
    {
        public bool IsValid => NonmanifoldTriangles.Count == 0 && ReversedNormalTriangles.Count == 0;

        public IReadOnlyList<uint> NonmanifoldTriangles { get; internal set; }

        public IReadOnlyList<uint> ReversedNormalTriangles { get; internal set; }
    }

    public sealed class Printing3DMesh
    {
        private IBuffer positions, normals, indices;

        /// <summary>The number of vertices.</summary>
        public uint VertexCount { get; set; }

        /// <summary>The number of triangles.</summary>
        public uint IndexCount { get; set; }

        /// <summary>
        /// The three descriptions are only stored here: positions are always read as three packed
        /// doubles a vertex and indices as three packed uints a triangle, whatever Format and
        /// Stride say, whereas the Windows mesh lays out its buffers by them.
        /// </summary>
        public Printing3DBufferDescription VertexPositionsDescription { get; set; }

        public Printing3DBufferDescription VertexNormalsDescription { get; set; }

        public Printing3DBufferDescription TriangleIndicesDescription { get; set; }

        public void CreateVertexPositions(uint size) { positions = new ByteBuffer(new byte[size]); }

        public void CreateVertexNormals(uint size) { normals = new ByteBuffer(new byte[size]); }

        public void CreateTriangleIndices(uint size) { indices = new ByteBuffer(new byte[size]); }

        public IBuffer GetVertexPositions() => positions;

        public IBuffer GetVertexNormals() => normals;

        public IBuffer GetTriangleIndices() => indices;

        /// <summary>
        /// The mode is ignored and every error is gathered, unlike Windows, where FindOneError
        /// returns after the first error.
        /// </summary>
        public Task<Printing3DMeshVerificationResult> VerifyAsync(Printing3DMeshVerificationMode value) =>
            Task.FromResult(Verify());

        internal double[] Positions()
        {
            var values = new double[VertexCount * 3];
            Buffer.BlockCopy(positions.Bytes, 0, values, 0, values.Length * 8);
            return values;
        }

        internal void SetPositions(double[] values)
        {
            positions = new ByteBuffer(new byte[values.Length * 8]);
            Buffer.BlockCopy(values, 0, positions.Bytes, 0, values.Length * 8);
        }

        internal uint[][] Triangles()
        {
            var values = new uint[IndexCount * 3];
            Buffer.BlockCopy(indices.Bytes, 0, values, 0, values.Length * 4);
            return Enumerable.Range(0, (int)IndexCount).Select(i => new[] { values[3 * i], values[3 * i + 1], values[3 * i + 2] }).ToArray();
        }

        internal void SetTriangles(ICollection<uint[]> triangles)
        {
            var values = triangles.SelectMany(t => t).ToArray();
            IndexCount = (uint)triangles.Count;
            indices = new ByteBuffer(new byte[values.Length * 4]);
            Buffer.BlockCopy(values, 0, indices.Bytes, 0, values.Length * 4);
        }

        internal static bool RepeatsCorner(uint[] t) => t[0] == t[1] || t[1] == t[2] || t[0] == t[2];

        /// <summary>
        /// An edge used by a number of triangles other than two makes its triangles non-manifold.
        /// Orientation spreads from the lowest-numbered triangle of each connected piece across edges
        /// shared by exactly two triangles; a triangle whose winding disagrees with what reaches it is reversed.
        /// </summary>
        internal Printing3DMeshVerificationResult Verify()
        {
            (uint, uint) Edge(uint a, uint b) => (Math.Min(a, b), Math.Max(a, b));
            var triangles = Triangles();
            var edges = new Dictionary<(uint, uint), List<int>>();
            for (int i = 0; i < triangles.Length; i++)
            {
                for (int k = 0; k < 3; k++)
                {
                    var key = Edge(triangles[i][k], triangles[i][(k + 1) % 3]);
                    if (!edges.TryGetValue(key, out var users))
                        edges[key] = users = new List<int>();
                    users.Add(i);
                }
            }
            var nonManifold = new SortedSet<uint>(edges.Values.Where(u => u.Count != 2).SelectMany(u => u).Select(i => (uint)i));

            // flipped[i]: whether triangle i is turned against the winding that reached it.
            var flipped = new bool?[triangles.Length];
            for (int start = 0; start < triangles.Length; start++)
            {
                if (flipped[start] != null)
                    continue;
                flipped[start] = false;
                var queue = new Queue<int>(new[] { start });
                while (queue.Count > 0)
                {
                    int i = queue.Dequeue();
                    for (int k = 0; k < 3; k++)
                    {
                        uint a = triangles[i][k], b = triangles[i][(k + 1) % 3];
                        var users = edges[Edge(a, b)];
                        if (users.Count != 2)
                            continue;
                        int j = users[0] == i ? users[1] : users[0];
                        if (flipped[j] != null)
                            continue;
                        // Two triangles agree when they run along their shared edge in opposite directions.
                        bool sameDirection = Enumerable.Range(0, 3).Any(m => triangles[j][m] == a && triangles[j][(m + 1) % 3] == b);
                        flipped[j] = sameDirection != flipped[i];
                        queue.Enqueue(j);
                    }
                }
            }
            return new Printing3DMeshVerificationResult
            {
                NonmanifoldTriangles = nonManifold.ToList(),
                ReversedNormalTriangles = Enumerable.Range(0, triangles.Length).Where(i => flipped[i] == true).Select(i => (uint)i).ToList()
            };
        }
    }
}
