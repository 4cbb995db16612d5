// Stand-in for the Windows Runtime 3MF package of Windows.Graphics.Printing3D: the plainest 3MF,
// a zip holding the content types, the package relationship and the first mesh as 3D/3dmodel.model.
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Storage.Streams;

namespace Windows.Graphics.Printing3D
{
    public sealed class Printing3D3MFPackage
    {
        private static readonly XNamespace Core = "http://schemas.microsoft.com/3dmanufacturing/core/2015/02";
        private static readonly XNamespace ContentTypes = "http://schemas.openxmlformats.org/package/2006/content-types";
        private static readonly XNamespace Relationships = "http://schemas.openxmlformats.org/package/2006/relationships";

        private Printing3DModel model;

        /// <summary>
        /// Only keeps the model and writes nothing until SaveAsync, unlike Windows, which puts the
        /// model into the package on this call.
        /// </summary>
        public Task SaveModelToPackageAsync(Printing3DModel value)
        {
            model = value;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes only the first mesh's positions and triangles, always with the millimetre unit,
        /// and leaves out the model's own unit, metadata and materials, which the Windows package
        /// saves as well.
        /// </summary>
        public Task<IRandomAccessStream> SaveAsync()
        {
            var mesh = model.Meshes[0];
            var positions = mesh.Positions();
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                Write(zip, "[Content_Types].xml", new XElement(ContentTypes + "Types",
                    new XElement(ContentTypes + "Default", new XAttribute("Extension", "rels"),
                        new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                    new XElement(ContentTypes + "Default", new XAttribute("Extension", "model"),
                        new XAttribute("ContentType", "application/vnd.ms-package.3dmanufacturing-3dmodel+xml"))));
                Write(zip, "_rels/.rels", new XElement(Relationships + "Relationships",
                    new XElement(Relationships + "Relationship", new XAttribute("Target", "/3D/3dmodel.model"), new XAttribute("Id", "rel0"),
                        new XAttribute("Type", "http://schemas.microsoft.com/3dmanufacturing/2013/01/3dmodel"))));
                Write(zip, "3D/3dmodel.model", new XElement(Core + "model", new XAttribute("unit", "millimeter"),
                    new XElement(Core + "resources", new XElement(Core + "object", new XAttribute("id", 1), new XAttribute("type", "model"),
                        new XElement(Core + "mesh",
                            new XElement(Core + "vertices", Enumerable.Range(0, (int)mesh.VertexCount).Select(i => new XElement(Core + "vertex",
                                new XAttribute("x", positions[3 * i]), new XAttribute("y", positions[3 * i + 1]), new XAttribute("z", positions[3 * i + 2])))),
                            new XElement(Core + "triangles", mesh.Triangles().Select(t => new XElement(Core + "triangle",
                                new XAttribute("v1", t[0]), new XAttribute("v2", t[1]), new XAttribute("v3", t[2]))))))),
                    new XElement(Core + "build", new XElement(Core + "item", new XAttribute("objectid", 1)))));
            }
            stream.Position = 0;
            return Task.FromResult<IRandomAccessStream>(new RandomAccessStream(stream));
        }

        /// <summary>
        /// Loads only the first mesh's vertices and triangles, with no unit, metadata or materials
        /// as Windows reads them, and the cast accepts only a stream that this stub made.
        /// </summary>
        public Task<Printing3DModel> LoadModelFromPackageAsync(IRandomAccessStream value)
        {
            XElement meshElement;
            using (var zip = new ZipArchive(((RandomAccessStream)value).Stream, ZipArchiveMode.Read, true))
            using (var part = zip.GetEntry("3D/3dmodel.model").Open())
                meshElement = XDocument.Load(part).Descendants(Core + "mesh").First();
            var mesh = new Printing3DMesh();
            var positions = meshElement.Descendants(Core + "vertex")
                .SelectMany(v => new[] { (double)v.Attribute("x"), (double)v.Attribute("y"), (double)v.Attribute("z") }).ToArray();
            mesh.VertexCount = (uint)positions.Length / 3;
            mesh.SetPositions(positions);
            mesh.SetTriangles(meshElement.Descendants(Core + "triangle")
                .Select(t => new[] { (uint)t.Attribute("v1"), (uint)t.Attribute("v2"), (uint)t.Attribute("v3") }).ToList());
            var loaded = new Printing3DModel();
            loaded.Meshes.Add(mesh);
            return Task.FromResult(loaded);
        }

        private static void Write(ZipArchive zip, string name, XElement root)
        {
            using (var part = zip.CreateEntry(name).Open())
                new XDocument(root).Save(part);
        }
    }
}
