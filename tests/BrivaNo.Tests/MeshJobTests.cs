// BrivaNo's four jobs, run through the host stand-in as a host starts them, and its refusal of a
// count too large for its block. One class, since Program keeps its blocks in static fields.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BrivaNo.Tests
{
    public class MeshJobTests
    {
        // A closed unit cube, every triangle wound outward.
        private const string Vertices = "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\nv 0 1 1\n";
        private static readonly string[] Faces =
        {
            "f 1 3 2", "f 1 4 3", "f 5 6 7", "f 5 7 8", "f 1 2 6", "f 1 6 5",
            "f 4 8 7", "f 4 7 3", "f 1 5 8", "f 1 8 4", "f 2 3 7", "f 2 7 6"
        };
        private static readonly string Cube = Vertices + string.Join("\n", Faces);
        // Triangle 5 turned round.
        private static readonly string TurnedCube = Cube.Replace("f 1 6 5", "f 5 6 1");
        // Less triangle 11, whose neighbours are triangles 2, 4 and 10.
        private static readonly string HoledCube = Vertices + string.Join("\n", Faces.Take(11));

        private static string[] Run(string job, string obj, double maxEdgeLength = 0, uint targetTriangleCount = 0)
        {
            var output = new StringWriter();
            Assert.Equal(0, MeshHost.MeshHost.Run(job, obj, maxEdgeLength, 0, targetTriangleCount, output));
            return output.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void MeshFixTurnsAReversedTriangleBack()
        {
            Assert.Equal(Faces, Run("MeshFix", TurnedCube).Where(line => line.StartsWith("f ")));
        }

        [Fact]
        public void DecimateMeshStopsAtTheTargetOrAtTheEdgeLimit()
        {
            Assert.Equal(10, Run("DecimateMesh", Cube, 0, 10).Count(line => line.StartsWith("f ")));
            Assert.Equal(12, Run("DecimateMesh", Cube, 0.5, 10).Count(line => line.StartsWith("f ")));
            // With no limit and no target every triangle goes, and the empty mesh still comes back.
            Assert.Equal(8, Run("DecimateMesh", Cube).Count(line => line.StartsWith("v ")));
        }

        [Fact]
        public void GetMeshIssuesSimpleTellsAClosedMeshFromAHoledOne()
        {
            Assert.Equal(new[] { "valid 1" }, Run("GetMeshIssuesSimple", Cube));
            Assert.Equal(new[] { "valid 0" }, Run("GetMeshIssuesSimple", HoledCube));
        }

        [Fact]
        public void GetMeshIssuesAdvancedListsAMeshWithOneKindOfError()
        {
            Assert.Equal(new[] { "valid 0", "nonmanifold 2 4 10", "reversed" }, Run("GetMeshIssuesAdvanced", HoledCube));
            Assert.Equal(new[] { "valid 0", "nonmanifold", "reversed 5" }, Run("GetMeshIssuesAdvanced", TurnedCube));
        }

        [Fact]
        public void MainRefusesACountTooLargeForItsBlock()
        {
            const uint instance = 1000000;
            var blocks = new[] { "VerticesCount", "NormalsCount", "IndicesCount", "Vertices", "Normals", "Indices", "Job" }
                .Select(name => MemoryMappedFile.CreateNew("MeshData" + name + instance, 24)).ToArray();
            using (var view = blocks[0].CreateViewStream())
                view.Write(BitConverter.GetBytes(1000), 0, 4);

            var main = Assembly.Load("BrivaNo").EntryPoint;
            var e = Assert.Throws<TargetInvocationException>(() => main.Invoke(null, new object[] { new[] { instance.ToString() } }));

            Assert.IsType<InvalidDataException>(e.InnerException.InnerException);
            foreach (var block in blocks)
                block.Dispose();
        }
    }
}
