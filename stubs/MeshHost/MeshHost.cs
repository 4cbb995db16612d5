// Stand-in for the host program that starts BrivaNo: it hands BrivaNo a mesh from an OBJ file and a
// job through the named blocks and events, and prints the answer. Under Mono a named map or event is
// seen only inside the process that made it, so BrivaNo's Main runs on a thread of this process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace MeshHost
{
    public static class MeshHost
    {
        private static readonly string[] Jobs = { "MeshFix", "DecimateMesh", "GetMeshIssuesSimple", "GetMeshIssuesAdvanced" };

        private static int lastInstance;

        static int Main(string[] args)
        {
            if ((args.Length != 2 && args.Length != 5) || !Jobs.Contains(args[0]))
            {
                Console.WriteLine("usage: MeshHost JOB MESH.obj [MaxEdgeLength MaxReductionArea TargetTriangleCount], JOB one of " + string.Join(", ", Jobs));
                return 2;
            }
            return Run(args[0], File.ReadAllText(args[1]),
                args.Length == 5 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 0,
                args.Length == 5 ? double.Parse(args[3], CultureInfo.InvariantCulture) : 0,
                args.Length == 5 ? uint.Parse(args[4], CultureInfo.InvariantCulture) : 0,
                Console.Out);
        }

        /// <summary>
        /// Runs one job on the mesh of an OBJ text (`v x y z` and `f a b c` lines, 1-based) and prints
        /// the answer: `v`/`f` lines for a mesh, else `valid 1` or `valid 0` and, for the advanced job,
        /// the `nonmanifold` and `reversed` triangle numbers. Returns 1 when BrivaNo gives no answer.
        /// </summary>
        public static int Run(string job, string obj, double maxEdgeLength, double maxReductionArea, uint targetTriangleCount, TextWriter output)
        {
            var vertices = new List<double>();
            var indices = new List<uint>();
            foreach (var line in obj.Split('\n'))
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0] == "v")
                    vertices.AddRange(words.Skip(1).Select(w => double.Parse(w, CultureInfo.InvariantCulture)));
                else if (words.Length == 4 && words[0] == "f")
                    indices.AddRange(words.Skip(1).Select(w => uint.Parse(w.Split('/')[0], CultureInfo.InvariantCulture) - 1));
            }
            uint instance = (uint)Interlocked.Increment(ref lastInstance);
            var jobBytes = new byte[24];
            BitConverter.GetBytes(Array.IndexOf(Jobs, job)).CopyTo(jobBytes, 0);
            BitConverter.GetBytes(maxEdgeLength).CopyTo(jobBytes, 4);
            BitConverter.GetBytes(maxReductionArea).CopyTo(jobBytes, 12);
            BitConverter.GetBytes(targetTriangleCount).CopyTo(jobBytes, 20);

            using (var fixedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "MeshFixedEvent" + instance))
            using (var fixedReadEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "MeshFixedReadEvent" + instance))
            {
                var blocks = new[]
                {
                    Block("MeshDataVerticesCount" + instance, BitConverter.GetBytes(vertices.Count / 3)),
                    Block("MeshDataNormalsCount" + instance, BitConverter.GetBytes(vertices.Count / 3)),
                    Block("MeshDataIndicesCount" + instance, BitConverter.GetBytes(indices.Count / 3)),
                    Block("MeshDataVertices" + instance, vertices.SelectMany(BitConverter.GetBytes).ToArray()),
                    Block("MeshDataNormals" + instance, new byte[8 * vertices.Count]),
                    Block("MeshDataIndices" + instance, indices.SelectMany(BitConverter.GetBytes).ToArray()),
                    Block("MeshDataJob" + instance, jobBytes)
                };
                Exception failure = null;
                var brivaNo = new Thread(() =>
                {
                    try
                    {
                        Assembly.Load("BrivaNo").EntryPoint.Invoke(null, new object[] { new[] { instance.ToString(CultureInfo.InvariantCulture) } });
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                });
                brivaNo.Start();
                while (!fixedEvent.WaitOne(50) && brivaNo.IsAlive) { }
                if (!fixedEvent.WaitOne(0))
                {
                    while (failure?.InnerException != null)
                        failure = failure.InnerException;
                    output.WriteLine(failure == null ? "no result" : "no result: " + failure.Message);
                    return 1;
                }
                if (job == "MeshFix" || job == "DecimateMesh")
                {
                    var positions = Read("FixedMeshDataVertices" + instance, 3 * Read("FixedMeshDataVerticesCount" + instance, 1)[0], 8, BitConverter.ToDouble);
                    var triangles = Read("FixedMeshDataIndices" + instance, 3 * Read("FixedMeshDataIndicesCount" + instance, 1)[0], 4, BitConverter.ToUInt32);
                    for (int i = 0; i < positions.Length; i += 3)
                        output.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", positions[i], positions[i + 1], positions[i + 2]));
                    for (int i = 0; i < triangles.Length; i += 3)
                        output.WriteLine("f {0} {1} {2}", triangles[i] + 1, triangles[i + 1] + 1, triangles[i + 2] + 1);
                }
                else
                {
                    uint valid = Read("ReturnMeshIsValid" + instance, 1)[0];
                    output.WriteLine("valid " + valid);
                    if (job == "GetMeshIssuesAdvanced" && valid == 0)
                    {
                        foreach (var list in new[] { "NonManifold", "ReversedNormal" })
                        {
                            var numbers = Read(list + "TrianglesIndices" + instance, Read(list + "TrianglesIndicesCount" + instance, 1)[0]);
                            output.WriteLine((list == "NonManifold" ? "nonmanifold" : "reversed") + string.Concat(numbers.Select(n => " " + n)));
                        }
                    }
                }
                fixedReadEvent.Set();
                brivaNo.Join();
                foreach (var block in blocks)
                    block.Dispose();
                return 0;
            }
        }

        private static MemoryMappedFile Block(string name, byte[] bytes)
        {
            var block = MemoryMappedFile.CreateNew(name, bytes.Length);
            using (var view = block.CreateViewStream())
                view.Write(bytes, 0, bytes.Length);
            return block;
        }

        private static uint[] Read(string name, uint count) => Read(name, count, 4, BitConverter.ToUInt32);

        private static T[] Read<T>(string name, uint count, int size, Func<byte[], int, T> convert)
        {
            var bytes = new byte[count * size];
            using (var block = MemoryMappedFile.OpenExisting(name))
            using (var view = block.CreateViewStream())
                view.Read(bytes, 0, bytes.Length);
            return Enumerable.Range(0, (int)count).Select(i => convert(bytes, i * size)).ToArray();
        }
    }
}
