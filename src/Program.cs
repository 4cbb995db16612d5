/*
 * Runs as a helper process that fixes, decimates or checks a triangle mesh for a host that
 * exchanges data through named memory blocks and named events. Main takes an instance number from
 * the first argument, and every block and event name gets that number appended. MainAsync polls
 * until the host's input blocks exist, reads the vertex, normal and index arrays into a
 * Printing3DModel through CreateData, then reads a job code and runs the matching Printing3D
 * operation. Results go into new blocks made by MemOpenForWrite or by the check branches, after
 * which the helper signals MeshFixedEvent and waits on MeshFixedReadEvent before it exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Graphics.Printing3D;
using System.IO;
using Windows.UI;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace BrivaNo
{
    /// <summary>
    /// All state is static: the input views and output blocks live in fields, so they stay open
    /// until MainAsync returns after the host's read event.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Job codes as read from the first four bytes of the job block; the values run from 0 to 3
        /// in declaration order, so a stored 1 selects DecimateMesh. A code outside this range
        /// matches no case in MainAsync, so no job runs and no result block is made, but the events
        /// are still handled.
        /// </summary>
        enum TodoJob {
            MeshFix,
            DecimateMesh,
            GetMeshIssuesSimple,
            GetMeshIssuesAdvanced
        }

        /// <summary>
        /// Created when the class is first used; FileMode.Create truncates any existing Log.txt in
        /// the application folder, and FileShare.ReadWrite lets other processes open the file while
        /// it is held.
        /// </summary>
        public static StreamWriter log = 
            new StreamWriter(new FileStream(AppDomain.CurrentDomain.BaseDirectory + @"\Log.txt", FileMode.Create, FileAccess.Write, FileShare.ReadWrite));

        /// <summary>
        /// Input blocks created by the host: three 4-byte counts, the vertex, normal and index
        /// arrays, and the job block.
        /// </summary>
        public static MemoryMappedFile meshDataVerticesCount;
        public static MemoryMappedFile meshDataNormalsCount;
        public static MemoryMappedFile meshDataIndicesCount;
        public static MemoryMappedFile meshDataVertices;
        public static MemoryMappedFile meshDataNormals;
        public static MemoryMappedFile meshDataIndices;
        public static MemoryMappedFile meshDataJob;

        /// <summary>
        /// Views over the input blocks, made by MemOpenForRead and read in sequence by MainAsync,
        /// so each read continues where the previous read on the same stream stopped.
        /// </summary>
        public static MemoryMappedViewStream meshDataVerticesCountStream;
        public static MemoryMappedViewStream meshDataNormalsCountStream;
        public static MemoryMappedViewStream meshDataIndicesCountStream;
        public static MemoryMappedViewStream meshDataVerticesStream;
        public static MemoryMappedViewStream meshDataNormalsStream;
        public static MemoryMappedViewStream meshDataIndicesStream;
        public static MemoryMappedViewStream meshDataJobStream;

        /// <summary>
        /// Output blocks this process creates; holding them in static fields keeps the named
        /// mappings open while MainAsync waits for the host to read them.
        /// </summary>
        public static MemoryMappedFile fixedMeshDataVerticesCount;
        public static MemoryMappedFile fixedMeshDataNormalsCount;
        public static MemoryMappedFile fixedMeshDataIndicesCount;
        public static MemoryMappedFile fixedMeshDataVertices;
        public static MemoryMappedFile fixedMeshDataNormals;
        public static MemoryMappedFile fixedMeshDataIndices;
        public static MemoryMappedFile returnMeshIsValid;

        /// <summary>
        /// Output blocks of the advanced check, created only when some mesh fails verification.
        /// </summary>
        public static MemoryMappedFile nonManifoldTrianglesIndicesCount;
        public static MemoryMappedFile reversedNormalTrianglesIndicesCount;
        public static MemoryMappedFile nonManifoldTrianglesIndices;
        public static MemoryMappedFile reversedNormalTrianglesIndices;


        /// <summary>
        /// Suffix appended to every shared name; with instance 3 the vertex block is opened as
        /// MeshDataVertices3. It stays 0 when no argument is given.
        /// </summary>
        public static uint mInstance;

        /// <summary>
        /// Tries once to open all seven input blocks and their views, and returns false instead of
        /// throwing when any is missing, so the caller can poll until the host has created them.
        /// </summary>
        public static bool MemOpenForRead()
        {
            try
            {
                meshDataVerticesCount = MemoryMappedFile.OpenExisting("MeshDataVerticesCount" + mInstance);
                meshDataNormalsCount = MemoryMappedFile.OpenExisting("MeshDataNormalsCount" + mInstance);
                meshDataIndicesCount = MemoryMappedFile.OpenExisting("MeshDataIndicesCount" + mInstance);

                meshDataVertices = MemoryMappedFile.OpenExisting("MeshDataVertices" + mInstance);
                meshDataNormals = MemoryMappedFile.OpenExisting("MeshDataNormals" + mInstance);
                meshDataIndices = MemoryMappedFile.OpenExisting("MeshDataIndices" + mInstance);

                meshDataJob = MemoryMappedFile.OpenExisting("MeshDataJob" + mInstance);


                // Views are created only after all seven opens succeed; a failure while creating a
                // view also lands in the catch below.
                meshDataVerticesCountStream = meshDataVerticesCount.CreateViewStream();
                meshDataNormalsCountStream = meshDataNormalsCount.CreateViewStream();
                meshDataIndicesCountStream = meshDataIndicesCount.CreateViewStream();

                meshDataVerticesStream = meshDataVertices.CreateViewStream();
                meshDataNormalsStream = meshDataNormals.CreateViewStream();
                meshDataIndicesStream = meshDataIndices.CreateViewStream();

                meshDataJobStream = meshDataJob.CreateViewStream();

                return true;
            }
            catch (Exception)
            {
                // Blocks opened before the failing one are released, as the next try opens them anew.
                foreach (var block in new[] { meshDataVerticesCount, meshDataNormalsCount, meshDataIndicesCount, meshDataVertices, meshDataNormals, meshDataIndices, meshDataJob })
                    block?.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Publishes the first mesh after a repair or decimation: the count blocks hold the vertex
        /// count and the triangle count as 4-byte values, and the data blocks hold the raw bytes of
        /// the mesh's position and index buffers. CreateNew throws if a block of the same name
        /// already exists.
        /// </summary>
        public static void MemOpenForWrite(Printing3DModel model)
        {
            fixedMeshDataVerticesCount = MemoryMappedFile.CreateNew("FixedMeshDataVerticesCount" + mInstance, 4);
            fixedMeshDataNormalsCount = MemoryMappedFile.CreateNew("FixedMeshDataNormalsCount" + mInstance, 4);
            fixedMeshDataIndicesCount = MemoryMappedFile.CreateNew("FixedMeshDataIndicesCount" + mInstance, 4);

            // The block sizes follow the mesh after the job: 24 bytes per vertex and 12 bytes per
            // triangle. For example, a mesh with 8 vertices and 12 triangles gets 192-byte vertex
            // blocks and a 144-byte index block. A mesh with no triangles left still gets a one-entry
            // index block, since CreateNew rejects a zero-size mapping; its count block says 0.
            fixedMeshDataVertices = MemoryMappedFile.CreateNew("FixedMeshDataVertices" + mInstance, 8 * model.Meshes[0].VertexCount * 3);
            fixedMeshDataNormals = MemoryMappedFile.CreateNew("FixedMeshDataNormals" + mInstance, 8 * model.Meshes[0].VertexCount * 3);
            fixedMeshDataIndices = MemoryMappedFile.CreateNew("FixedMeshDataIndices" + mInstance, 4 * Math.Max(model.Meshes[0].IndexCount * 3, 1));


            // Each view is disposed right after its write, while the mapping itself stays open
            // through its static field.
            using (var countCouriter = fixedMeshDataVerticesCount.CreateViewStream())
            {
                // VertexCount is a uint, so GetBytes yields exactly the 4 bytes that the count
                // block holds.
                Byte[] bytes = BitConverter.GetBytes(model.Meshes[0].VertexCount);
                var writer = new BinaryWriter(countCouriter);
                writer.Write(bytes, 0, bytes.Count());
            }

            using (var countCouriter = fixedMeshDataIndicesCount.CreateViewStream())
            {
                // IndexCount counts triangles, not single indices, which matches the 12 bytes per
                // entry of the index block.
                Byte[] bytes = BitConverter.GetBytes(model.Meshes[0].IndexCount);
                var writer = new BinaryWriter(countCouriter);
                writer.Write(bytes, 0, bytes.Count());
            }

            using (var writeCouriter = fixedMeshDataVertices.CreateViewStream())
            {
                // Copies the position buffer as it stands; the block size above assumes the
                // three-doubles-per-vertex layout that SetVerticesAsync sets up.
                Byte[] bytes = model.Meshes[0].GetVertexPositions().ToArray();
                var writer = new BinaryWriter(writeCouriter);
                writer.Write(bytes, 0, bytes.Count());
            }
            using (var writeCouriter = fixedMeshDataIndices.CreateViewStream())
            {
                Byte[] bytes = model.Meshes[0].GetTriangleIndices().ToArray();
                var writer = new BinaryWriter(writeCouriter);
                writer.Write(bytes, 0, bytes.Count());
            }
        }

        /// <summary>
        /// Entry point: parses the optional instance number and blocks on MainAsync until the whole
        /// exchange with the host is done.
        /// </summary>
        static void Main(string[] args)
        {
            if (args == null)
            {
                Console.WriteLine("args is null"); // Check for null array
            }
            else if (args.Length != 0)
            {
                // uint.Parse throws on a non-numeric or negative argument, which ends the process
                // before any block is opened.
                mInstance = uint.Parse(args[0]);
            }

            // Wait keeps the console process alive for the async work; an exception inside
            // MainAsync surfaces here wrapped in an AggregateException.
            MainAsync().Wait();
        }


        /// <summary>
        /// Runs one job end to end. The host must create and fill all input blocks before they are
        /// opened here, and must create both named events before the job finishes, since
        /// OpenExisting on them throws otherwise.
        /// </summary>
        static async Task MainAsync()
        {
            // The model starts empty; the loop after it calls MemOpenForRead without pause until
            // every input block exists.
            var model = new Printing3DModel();
            while (!MemOpenForRead()) ;

            // Each count block holds one 4-byte unsigned value: vertices, normals and triangles,
            // where the last counts index triples rather than single indices.
            var countBytes = new Byte[4];
            meshDataVerticesCountStream.Read(countBytes, 0, 4);
            var verticesCount = BitConverter.ToUInt32(countBytes, 0);
            countBytes = new Byte[4];
            meshDataNormalsCountStream.Read(countBytes, 0, 4);
            var normalsCount = BitConverter.ToUInt32(countBytes, 0);
            countBytes = new Byte[4];
            meshDataIndicesCountStream.Read(countBytes, 0, 4);
            var indicesCount = BitConverter.ToUInt32(countBytes, 0);

            // Guards the casts to int below: after these checks every byte size fits both its
            // block and an int. For example, 8 vertices need 8 * 24 = 192 bytes of vertex block.
            CheckCount(verticesCount, 8 * 3, meshDataVerticesStream);
            CheckCount(normalsCount, 8 * 3, meshDataNormalsStream);
            CheckCount(indicesCount, 4 * 3, meshDataIndicesStream);

            // Bytes are read first and then copied into a typed array with Buffer.BlockCopy, so
            // the doubles are taken in the machine's byte order; 8 vertices yield 24 doubles, x, y
            // and z per vertex.
            var allBytes = new Byte[8 * verticesCount * 3];
            var vertices = new Double[verticesCount * 3];
            meshDataVerticesStream.Read(allBytes, 0, 8 * (int)verticesCount * 3);
            Buffer.BlockCopy(allBytes, 0, vertices, 0, 8 * (int)verticesCount * 3);

            allBytes = new Byte[8 * normalsCount * 3];
            var normals = new Double[normalsCount * 3];
            meshDataNormalsStream.Read(allBytes, 0, 8 * (int)normalsCount * 3);
            Buffer.BlockCopy(allBytes, 0, normals, 0, 8 * (int)normalsCount * 3);

            // Index data works the same way with 4-byte unsigned values, three per triangle; 12
            // triangles give 36 indices from 144 bytes.
            allBytes = new Byte[4 * indicesCount * 3];
            var indices = new UInt32[indicesCount * 3];
            meshDataIndicesStream.Read(allBytes, 0, 4 * (int)indicesCount * 3);
            Buffer.BlockCopy(allBytes, 0, indices, 0, 4 * (int)indicesCount * 3);

            // The mesh is built before the job code is read, so every job works on the same model.
            await CreateData(model, vertices, normals, indices);

            // The job block starts with a 4-byte signed job code; the job stream's position then
            // sits at byte 4, where any job parameters begin.
            allBytes = new Byte[4];
            meshDataJobStream.Read(allBytes, 0, 4);
            TodoJob mode = (TodoJob)BitConverter.ToInt32(allBytes, 0);

            double decimateMaxEdgeLength = 0;
            double decimateMaxReductionArea = 0;
            uint decimateTargetTriangleCount = 0;

            switch (mode)
            {
                case TodoJob.DecimateMesh:
                    {
                        // The decimation parameters take 20 bytes after the code: the max edge
                        // length at offset 0, the max reduction area at 8 and the target triangle
                        // count at 16, all counted from byte 4 of the block.
                        allBytes = new Byte[24];
                        meshDataJobStream.Read(allBytes, 0, 20);
                        decimateMaxEdgeLength = BitConverter.ToDouble(allBytes, 0);
                        decimateMaxReductionArea = BitConverter.ToDouble(allBytes, 8);
                        decimateTargetTriangleCount = BitConverter.ToUInt32(allBytes, 16);
                        break;
                    }
                // The other jobs take no parameters from the job block.
                case TodoJob.MeshFix:
                    {
                        break;
                    }
                case TodoJob.GetMeshIssuesSimple:
                    {
                        break;
                    }
                case TodoJob.GetMeshIssuesAdvanced:
                    {
                        break;
                    }
            }

            // Any failure in a job or in opening the events ends the process with the error, and
            // the host is not signalled.
            switch (mode)
            {
                case TodoJob.DecimateMesh:
                    {
                        // The host's limits go to the reduction unchanged; the model is reduced in
                        // place and then published through MemOpenForWrite.
                        var options = new Printing3DFaceReductionOptions();
                        options.MaxEdgeLength = decimateMaxEdgeLength;
                        options.MaxReductionArea = decimateMaxReductionArea;
                        options.TargetTriangleCount = decimateTargetTriangleCount;
                        await model.TryReduceFacesAsync(options);
                        MemOpenForWrite(model);
                        break;
                    }
                case TodoJob.MeshFix:
                    {
                        // Repairs the model in place, then publishes its first mesh.
                        await model.RepairAsync();
                        MemOpenForWrite(model);
                        break;
                    }
                case TodoJob.GetMeshIssuesSimple:
                    {
                        // 1 means valid; the first mesh with an error sets 0 and stops the loop,
                        // and FindOneError lets verification stop at that error as well.
                        UInt32 result = 1;
                        foreach (Printing3DMesh modelMesh in model.Meshes)
                        {
                            var verificationResult = await modelMesh.VerifyAsync(Printing3DMeshVerificationMode.FindOneError);
                            if (!verificationResult.IsValid)
                            {
                                result = 0;
                                break;
                            }
                        }
                        // The simple check publishes only this 4-byte flag.
                        returnMeshIsValid =
                             MemoryMappedFile.CreateNew("ReturnMeshIsValid" + mInstance, 4);
                        using (var writeCouriter = returnMeshIsValid.CreateViewStream())
                        {
                            var bytes = BitConverter.GetBytes(result);
                            var writer = new BinaryWriter(writeCouriter);
                            writer.Write(bytes, 0, bytes.Count());
                        }
                        break;
                    }
                case TodoJob.GetMeshIssuesAdvanced:
                    {
                        // Same flag as the simple check, but every mesh is verified with
                        // FindAllErrors, and the triangle numbers of both error kinds are gathered
                        // across meshes.
                        UInt32 result = 1;

                        List<UInt32> nonManifold = new List<UInt32>();
                        List<UInt32> reversedTriangles = new List<UInt32>();
                        foreach (Printing3DMesh modelMesh in model.Meshes)
                        {
                            var verificationResult = await modelMesh.VerifyAsync(Printing3DMeshVerificationMode.FindAllErrors);
                            if (!verificationResult.IsValid)
                            {
                                result = 0;
                                nonManifold.AddRange(verificationResult.NonmanifoldTriangles);
                                reversedTriangles.AddRange(verificationResult.ReversedNormalTriangles);
                            }
                        }
                        returnMeshIsValid =
                             MemoryMappedFile.CreateNew("ReturnMeshIsValid" + mInstance, 4);
                        using (var writeCouriter = returnMeshIsValid.CreateViewStream())
                        {
                            var bytes = BitConverter.GetBytes(result);
                            var writer = new BinaryWriter(writeCouriter);
                            writer.Write(bytes, 0, bytes.Count());
                        }
                        // The lists and their counts are published only for an invalid result, so
                        // the host finds these blocks only when the flag reads 0.
                        if (result == 0)
                        {
                            nonManifoldTrianglesIndicesCount =
                                MemoryMappedFile.CreateNew("NonManifoldTrianglesIndicesCount" + mInstance, 4);
                            using (var writeCouriter = nonManifoldTrianglesIndicesCount.CreateViewStream())
                            {
                                // List.Count is an int, which gives a 4-byte signed count.
                                var bytes = BitConverter.GetBytes(nonManifold.Count);
                                var writer = new BinaryWriter(writeCouriter);
                                writer.Write(bytes, 0, bytes.Count());
                            }
                            reversedNormalTrianglesIndicesCount =
                                MemoryMappedFile.CreateNew("ReversedNormalTrianglesIndicesCount" + mInstance, 4);
                            using (var writeCouriter = reversedNormalTrianglesIndicesCount.CreateViewStream())
                            {
                                var bytes = BitConverter.GetBytes(reversedTriangles.Count);
                                var writer = new BinaryWriter(writeCouriter);
                                writer.Write(bytes, 0, bytes.Count());
                            }

                            // For example, 5 non-manifold triangles give a 20-byte block. An
                            // empty list still gets room for one entry, since CreateNew rejects
                            // a zero-size mapping; its count block says 0.
                            nonManifoldTrianglesIndices =
                                MemoryMappedFile.CreateNew("NonManifoldTrianglesIndices" + mInstance, 4 * Math.Max(nonManifold.Count, 1));
                            using (var writeCouriter = nonManifoldTrianglesIndices.CreateViewStream())
                            {
                                // Each triangle number becomes 4 bytes in the machine's byte
                                // order, so the block is a packed array of 32-bit unsigned values.
                                var bytes = nonManifold.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
                                var writer = new BinaryWriter(writeCouriter);
                                writer.Write(bytes, 0, bytes.Count());
                            }
                            reversedNormalTrianglesIndices =
                                MemoryMappedFile.CreateNew("ReversedNormalTrianglesIndices" + mInstance, 4 * Math.Max(reversedTriangles.Count, 1));
                            using (var writeCouriter = reversedNormalTrianglesIndices.CreateViewStream())
                            {

                                var bytes = reversedTriangles.SelectMany(x => BitConverter.GetBytes(x)).ToArray();

                                var writer = new BinaryWriter(writeCouriter);
                                writer.Write(bytes, 0, bytes.Count());
                            }
                        }
                        break;
                    }
            }

            // Signals the host that results are ready, then waits for its acknowledgement; the
            // output mappings held in static fields stay open until this wait ends and the process
            // exits.
            EventWaitHandle fixedEvent = EventWaitHandle.OpenExisting(
                 "MeshFixedEvent" + mInstance);
            fixedEvent.Set();
            EventWaitHandle fixedReadEvent = EventWaitHandle.OpenExisting(
                     "MeshFixedReadEvent" + mInstance);
            fixedReadEvent.WaitOne();
        }

        /// <summary>
        /// Throws when count elements of elementSize bytes would not fit in the stream or in an
        /// int. Multiplying in long keeps the product from overflowing: 200 million vertices at 24
        /// bytes make 4.8 billion, which is above int.MaxValue and is rejected rather than wrapped.
        /// </summary>
        private static void CheckCount(uint count, int elementSize, Stream stream)
        {
            long size = (long)count * elementSize;
            if (size > stream.Length || size > int.MaxValue)
            {
                throw new InvalidDataException("Element count exceeds the size of the shared memory block.");
            }
        }

        /// <summary>
        /// Loads a model from a fixed 3MF file path.
        /// </summary>
        private static async Task<Printing3DModel> LoadModelFrom3MF()
        {
            // Reads a 3MF package from a fixed folder and file name and returns the model that the
            // package loader builds from it.
            var path = Path.Combine(@"C:\DUMP", "test.3mf");

            StorageFile file = await StorageFile.GetFileFromPathAsync(path);

            Printing3D3MFPackage package = new Printing3D3MFPackage();

            var str = await file.OpenReadAsync();
            Printing3DModel model = await package.LoadModelFromPackageAsync(str);
            return model;
        }
        /// <summary>
        /// Writes the model to a new file of the given name in the application folder: the model is
        /// stored into a 3MF package, the package is serialized to a stream, and the whole stream
        /// is copied through a DataReader buffer into the file. CreateFileAsync with only a name
        /// fails if the file already exists.
        /// </summary>
        static async Task Save3MF(Printing3DModel model, string fileName)
        {
            var folder = await StorageFolder.GetFolderFromPathAsync(AppDomain.CurrentDomain.BaseDirectory);

            var file = await folder.CreateFileAsync(fileName);

            Printing3D3MFPackage package = new Printing3D3MFPackage();

            await package.SaveModelToPackageAsync(model);

            IRandomAccessStream stream1 = await package.SaveAsync();
            using (stream1)
            {
                // Rewinds before reading, so LoadAsync sees the whole package from its first byte.
                stream1.Seek(0);
                using (var dataReader = new DataReader(stream1))
                {
                    await dataReader.LoadAsync((uint)stream1.Size);
                    var buffer = dataReader.ReadBuffer((uint)stream1.Size);
                    await FileIO.WriteBufferAsync(file, buffer);
                }
            }
        }

        /// <summary>
        /// Wraps the arrays in one mesh and adds it as the model's only mesh, which is the mesh
        /// that later code reaches through Meshes[0]. The order of the three setters matters:
        /// SetVerticesAsync sets VertexCount, which SetNormalsAsync uses to size the normal buffer.
        /// Millimetres, fixed metadata and a base material group are added afterwards.
        /// </summary>
        static async Task CreateData(Printing3DModel model, double[] vertices, double[] normals, uint[] indices)
        {
            Printing3DMesh mesh = new Printing3DMesh();
            await SetVerticesAsync(mesh, vertices);
            await SetNormalsAsync(mesh, normals);
            await SetTriangleIndicesAsync(mesh, indices);
            model.Meshes.Add(mesh);

            model.Unit = Printing3DModelUnit.Millimeter;
            model.Metadata.Add("Title", "Cube");
            model.Metadata.Add("Designer", "John Smith");
            model.Metadata.Add("CreationDate", "1/1/2016");

            // The group id is 1; the two base materials are added to it, and the group is added to
            // the model's material set.
            Printing3DBaseMaterialGroup materialGroup = new Printing3DBaseMaterialGroup(1);

            Color color1 = Color.FromArgb(0xFF, 0x14, 0x14, 0x5A);
            Color color2 = Color.FromArgb(0xFF, 0xFA, 0x78, 0x2D);
            Color color3 = Color.FromArgb(0xFF, 0x01, 0xFA, 0xC8);

            Printing3DColorMaterial cubeBlue = new Printing3DColorMaterial { Color = color1 };
            Printing3DColorMaterial cubeOrange = new Printing3DColorMaterial { Color = color2 };
            Printing3DColorMaterial cubeTeal = new Printing3DColorMaterial { Color = color3 };

            Printing3DBaseMaterial plaMaterial = new Printing3DBaseMaterial { Name = Printing3DBaseMaterial.Pla, Color = cubeBlue };
            Printing3DBaseMaterial absMaterial = new Printing3DBaseMaterial { Name = Printing3DBaseMaterial.Abs, Color = cubeOrange };

            materialGroup.Bases.Add(plaMaterial);
            materialGroup.Bases.Add(absMaterial);

            model.Material.BaseGroups.Add(materialGroup);

        }

        /// <summary>
        /// Fills the position buffer from a flat x, y, z array. VertexCount is the array length
        /// divided by 3 in integer division, and the buffer gets 24 bytes per vertex, so 8 vertices
        /// give a 192-byte buffer filled by 24 eight-byte writes.
        /// </summary>
        static async Task SetVerticesAsync(Printing3DMesh mesh, Double[] vertices)
        {
            // Set the positions buffer description.
            Printing3DBufferDescription positionsDescription;

            // Each position holds three 64-bit floating point values.
            positionsDescription.Format = Printing3DBufferFormat.Printing3DDouble;
            positionsDescription.Stride = 3;
            mesh.VertexPositionsDescription = positionsDescription;

            // Allocate the position buffer.
            mesh.VertexCount = (uint)vertices.Count() / 3;
            mesh.CreateVertexPositions(24 * mesh.VertexCount);

            using (Stream positionsStream = mesh.GetVertexPositions().AsStream())
            {
                foreach (Double i in vertices)
                {
                    Byte[] a = BitConverter.GetBytes(i);
                    await positionsStream.WriteAsync(a, 0, a.Length);
                }
            }
        }
        /// <summary>
        /// Sizes the normal buffer from the VertexCount set earlier rather than from the normals
        /// array, so it holds one normal per vertex, and SetVerticesAsync must run first.
        /// </summary>
        static async Task SetNormalsAsync(Printing3DMesh mesh, Double[] normals)
        {
            // Set the normals buffer description.
            Printing3DBufferDescription normalsDescription;

            // Each normal holds three 64-bit floating point values.
            normalsDescription.Format = Printing3DBufferFormat.Printing3DDouble;
            normalsDescription.Stride = 3;
            mesh.VertexNormalsDescription = normalsDescription;

            // Allocate the normals buffer.
            mesh.CreateVertexNormals(24 * mesh.VertexCount);

            // Writes the normals values.
            using (Stream normalsStream = mesh.GetVertexNormals().AsStream())
            {
                foreach (Double i in normals)
                {
                    Byte[] a = BitConverter.GetBytes(i);
                    await normalsStream.WriteAsync(a, 0, a.Length);
                }
            }
        }
        /// <summary>
        /// Fills the index buffer with three 32-bit indices per triangle; IndexCount becomes the
        /// triangle count, so 36 indices give 12 triangles and a 144-byte buffer.
        /// </summary>
        static async Task SetTriangleIndicesAsync(Printing3DMesh mesh, UInt32[] indices)
        {
            // Set the triangle indices description.
            Printing3DBufferDescription indicesDescription;

            // Each face index is three 32-bit unsigned-integer values.
            indicesDescription.Format = Printing3DBufferFormat.Printing3DUInt;
            indicesDescription.Stride = 3;
            mesh.TriangleIndicesDescription = indicesDescription;

            // Allocate the face index buffer.
            mesh.IndexCount = (uint)indices.Count() / 3;
            mesh.CreateTriangleIndices(12 * mesh.IndexCount);

            // Write the face index values.
            using (Stream indicesStream = mesh.GetTriangleIndices().AsStream())
            {
                // Values are written one at a time, each as 4 bytes in the machine's byte order.
                foreach (UInt32 i in indices)
                {
                    Byte[] a = BitConverter.GetBytes(i);
                    await indicesStream.WriteAsync(a, 0, a.Length);
                }
            }
        }
    }
}
