// Stand-in for the Windows Runtime model of Windows.Graphics.Printing3D: meshes, materials, and the
// repair and face reduction that run on each mesh.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI;

namespace Windows.Graphics.Printing3D
{
    /// <summary>
    /// Windows also has other units, such as Meter, Centimeter and Inch; this stub has only
    /// Millimeter.
    /// </summary>
    public enum Printing3DModelUnit
    {
        Millimeter
    }

    public sealed class Printing3DColorMaterial
    {
        public Color Color { get; set; }
    }

    public sealed class Printing3DBaseMaterial
    {
        public static string Pla => "Pla";

        public static string Abs => "Abs";

        public string Name { get; set; }

        public Printing3DColorMaterial Color { get; set; }
    }

    public sealed class Printing3DBaseMaterialGroup
    {
        /// <summary>
        /// The id is dropped here, while the Windows class keeps it as its MaterialGroupId.
        /// </summary>
        public Printing3DBaseMaterialGroup(uint materialGroupId) { }

        public IList<Printing3DBaseMaterial> Bases { get; } = new List<Printing3DBaseMaterial>();
    }

    public sealed class Printing3DMaterial
    {
        public IList<Printing3DBaseMaterialGroup> BaseGroups { get; } = new List<Printing3DBaseMaterialGroup>();
    }

    public sealed class Printing3DFaceReductionOptions
    {
        public double MaxEdgeLength { get; set; }

        public double MaxReductionArea { get; set; }

        public uint TargetTriangleCount { get; set; }
    }

    public sealed class Printing3DModel
    {
        public IList<Printing3DMesh> Meshes { get; } = new List<Printing3DMesh>();

        public Printing3DModelUnit Unit { get; set; }

        public IDictionary<string, string> Metadata { get; } = new Dictionary<string, string>();

        public Printing3DMaterial Material { get; set; } = new Printing3DMaterial();

        /// <summary>Drops triangles with a repeated corner and turns round each reversed triangle.</summary>
        public Task RepairAsync()
        {
            foreach (var mesh in Meshes)
            {
                mesh.SetTriangles(mesh.Triangles().Where(t => !Printing3DMesh.RepeatsCorner(t)).ToList());
                var triangles = mesh.Triangles();
                foreach (uint i in mesh.Verify().ReversedNormalTriangles)
                    Array.Reverse(triangles[i]);
                mesh.SetTriangles(triangles);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Collapses the shortest edge, its first vertex moved to the midpoint and put in place of the
        /// second, until no more than TargetTriangleCount triangles are left or a limit is reached.
        /// True when a triangle was dropped.
        /// </summary>
        public Task<bool> TryReduceFacesAsync(Printing3DFaceReductionOptions options)
        {
            bool dropped = false;
            foreach (var mesh in Meshes)
            {
                var positions = mesh.Positions();
                var triangles = mesh.Triangles().ToList();
                double droppedArea = 0;
                while (triangles.Count > options.TargetTriangleCount)
                {
                    uint first = 0, second = 0;
                    double shortest = double.MaxValue;
                    foreach (var t in triangles)
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            double length = Math.Sqrt(Enumerable.Range(0, 3).Sum(c => Math.Pow(positions[3 * t[k] + c] - positions[3 * t[(k + 1) % 3] + c], 2)));
                            if (length < shortest)
                            {
                                shortest = length;
                                first = t[k];
                                second = t[(k + 1) % 3];
                            }
                        }
                    }
                    if (options.MaxEdgeLength > 0 && shortest > options.MaxEdgeLength)
                        break;
                    double area = triangles.Where(t => t.Contains(first) && t.Contains(second)).Sum(t => Area(positions, t));
                    if (options.MaxReductionArea > 0 && droppedArea + area > options.MaxReductionArea)
                        break;
                    droppedArea += area;
                    for (int c = 0; c < 3; c++)
                        positions[3 * first + c] = (positions[3 * first + c] + positions[3 * second + c]) / 2;
                    foreach (var t in triangles)
                        for (int k = 0; k < 3; k++)
                            if (t[k] == second)
                                t[k] = first;
                    dropped |= triangles.RemoveAll(Printing3DMesh.RepeatsCorner) > 0;
                }
                mesh.SetPositions(positions);
                mesh.SetTriangles(triangles);
            }
            return Task.FromResult(dropped);
        }

        private static double Area(double[] positions, uint[] t)
        {
            var u = Enumerable.Range(0, 3).Select(c => positions[3 * t[1] + c] - positions[3 * t[0] + c]).ToArray();
            var v = Enumerable.Range(0, 3).Select(c => positions[3 * t[2] + c] - positions[3 * t[0] + c]).ToArray();
            double x = u[1] * v[2] - u[2] * v[1], y = u[2] * v[0] - u[0] * v[2], z = u[0] * v[1] - u[1] * v[0];
            return Math.Sqrt(x * x + y * y + z * z) / 2;
        }
    }
}
