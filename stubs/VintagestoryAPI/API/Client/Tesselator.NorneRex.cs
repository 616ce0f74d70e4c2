// Stand-in for the Vintage Story API (not the game): shapes from JSON and the meshes the client builds
// from them (one quad of 4 vertices per element face, in block units). No renderer draws them: the host
// keeps them so their vertices can be read.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial class Shape
    {
        public ShapeElement[] Elements = Array.Empty<ShapeElement>();
    }

    public partial class ShapeElement
    {
        public string Name;
        public double[] From = new double[3];
        public double[] To = new double[3];
        public Dictionary<string, ShapeElementFace> Faces = new();
    }

    /// <summary>A face of an element: the mesh takes only which faces there are.</summary>
    public partial class ShapeElementFace
    {
    }
}

namespace Vintagestory.API.Client
{
    public partial class MeshData
    {
        /// <summary>x, y, z of each vertex.</summary>
        public List<float> xyz = new();

        public int VerticesCount => xyz.Count / 3;

        public MeshData Clone() => new MeshData { xyz = new List<float>(xyz) };

        public void AddMeshData(MeshData data) => xyz.AddRange(data.xyz);

        public MeshData Translate(float x, float y, float z)
        {
            for (int i = 0; i < xyz.Count; i += 3) { xyz[i] += x; xyz[i + 1] += y; xyz[i + 2] += z; }
            return this;
        }

        /// <summary>Rotates every vertex around origin: radX about the X axis, then radY about Y, then radZ about Z.</summary>
        public MeshData Rotate(Vec3f origin, float radX, float radY, float radZ)
        {
            for (int i = 0; i < xyz.Count; i += 3)
            {
                double x = xyz[i] - origin.X, y = xyz[i + 1] - origin.Y, z = xyz[i + 2] - origin.Z;
                (y, z) = (y * Math.Cos(radX) - z * Math.Sin(radX), y * Math.Sin(radX) + z * Math.Cos(radX));
                (x, z) = (x * Math.Cos(radY) + z * Math.Sin(radY), -x * Math.Sin(radY) + z * Math.Cos(radY));
                (x, y) = (x * Math.Cos(radZ) - y * Math.Sin(radZ), x * Math.Sin(radZ) + y * Math.Cos(radZ));
                xyz[i] = (float)x + origin.X; xyz[i + 1] = (float)y + origin.Y; xyz[i + 2] = (float)z + origin.Z;
            }
            return this;
        }
    }

    public partial interface ITesselatorAPI
    {
        void TesselateShape(CollectibleObject collObj, Shape shape, out MeshData modeldata);
        void TesselateBlock(Block block, out MeshData modeldata);
    }

    public partial interface ICoreClientAPI
    {
        ITesselatorAPI Tesselator { get; }
    }
}

namespace Vintagestory.Host
{
    using Vintagestory.API.Client;

    public partial class HostTesselator : ITesselatorAPI
    {
        private readonly ClientCoreApi capi;

        public HostTesselator(ClientCoreApi capi) { this.capi = capi; }

        public void TesselateShape(CollectibleObject collObj, Shape shape, out MeshData modeldata)
        {
            modeldata = new MeshData();
            foreach (var element in shape?.Elements ?? Array.Empty<ShapeElement>())
            {
                float x1 = (float)element.From[0] / 16, y1 = (float)element.From[1] / 16, z1 = (float)element.From[2] / 16;
                float x2 = (float)element.To[0] / 16, y2 = (float)element.To[1] / 16, z2 = (float)element.To[2] / 16;
                foreach (var face in element.Faces.Keys)
                {
                    var quad = face switch
                    {
                        "north" => new[] { x1, y1, z1, x2, y1, z1, x2, y2, z1, x1, y2, z1 },
                        "south" => new[] { x1, y1, z2, x2, y1, z2, x2, y2, z2, x1, y2, z2 },
                        "west" => new[] { x1, y1, z1, x1, y1, z2, x1, y2, z2, x1, y2, z1 },
                        "east" => new[] { x2, y1, z1, x2, y1, z2, x2, y2, z2, x2, y2, z1 },
                        "up" => new[] { x1, y2, z1, x2, y2, z1, x2, y2, z2, x1, y2, z2 },
                        _ => new[] { x1, y1, z1, x2, y1, z1, x2, y1, z2, x1, y1, z2 },
                    };
                    modeldata.xyz.AddRange(quad);
                }
            }
        }

        /// <summary>The mesh of the block's own shape file (its JSON "shape"); empty without one.</summary>
        public void TesselateBlock(Block block, out MeshData modeldata)
        {
            var asset = block.Shape?.Base == null ? null
                : capi.Assets.TryGet(new AssetLocation(block.Shape.Base.Domain, "shapes/" + block.Shape.Base.Path + ".json"));
            TesselateShape(block, asset?.ToObject<Shape>(), out modeldata);
        }

        /// <summary>The mesh of the block placed at pos, as the client's chunk tesselation builds it.</summary>
        public MeshData TesselatePlacedBlock(BlockPos pos)
        {
            var block = capi.World.GetBlock(pos);
            TesselateBlock(block, out var mesh);
            int[] light = new int[6];
            block.OnJsonTesselation(ref mesh, ref light, pos, null, 0);
            return mesh;
        }
    }

    public partial class ClientCoreApi
    {
        private HostTesselator tesselator;
        public HostTesselator Tesselator => tesselator ??= new HostTesselator(this);
        ITesselatorAPI ICoreClientAPI.Tesselator => Tesselator;
    }
}
