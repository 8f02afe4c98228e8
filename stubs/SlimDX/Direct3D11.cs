/*
 * Stand-in for SlimDX.Direct3D11: a plain renderer stand-in. Nothing reaches a screen. Each Draw
 * reads the vertices from the bound vertex buffer through the input layout (POSITION and COLOR)
 * and keeps one line for it; sprite text is kept the same way; the swap chain's Present prints the
 * frame's lines, so a run shows what the overlay drew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX.D3DCompiler;
using SlimDX.DXGI;

namespace SlimDX.Direct3D11
{
    public enum DriverType
    {
        Unknown,
        Hardware,
        Reference,
        Null,
        Software,
        Warp
    }

    [Flags]
    public enum DeviceCreationFlags
    {
        None = 0
    }

    public enum PrimitiveTopology
    {
        Undefined = 0,
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5
    }

    public enum ResourceUsage
    {
        Default,
        Immutable,
        Dynamic,
        Staging
    }

    [Flags]
    public enum BindFlags
    {
        None = 0,
        VertexBuffer = 1,
        IndexBuffer = 2,
        ConstantBuffer = 4
    }

    [Flags]
    public enum CpuAccessFlags
    {
        None = 0,
        Write = 0x10000,
        Read = 0x20000
    }

    [Flags]
    public enum ResourceOptionFlags
    {
        None = 0
    }

    public enum MapMode
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        WriteDiscard = 4,
        WriteNoOverwrite = 5
    }

    [Flags]
    public enum MapFlags
    {
        None = 0
    }

    public enum CullMode
    {
        None = 1,
        Front = 2,
        Back = 3
    }

    public enum FillMode
    {
        Wireframe = 2,
        Solid = 3
    }

    public struct Viewport
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float MinZ { get; set; }
        public float MaxZ { get; set; }
    }

    public class Device : ComObject
    {
        /// <summary>
        /// ID3D11Device has 43 methods, IUnknown's three included; every device shares the table.
        /// </summary>
        private static readonly IntPtr VTable = CreateVTable(43, -1, null);

        public DeviceContext ImmediateContext { get; }

        private Device(Viewport viewport)
        {
            ComPointer = CreateComPointer(VTable);
            ImmediateContext = new DeviceContext(viewport);
        }

        /// <summary>
        /// The device's viewport covers the swap chain's buffer.
        /// </summary>
        public static Result CreateWithSwapChain(DriverType driverType, DeviceCreationFlags flags, SwapChainDescription swapChainDescription, out Device device, out SwapChain swapChain)
        {
            // driverType, flags and every part of the description except the mode's width and
            // height are ignored, and no Direct3D device is made, whereas SlimDX creates a real
            // device and swap chain through Direct3D.
            var mode = swapChainDescription.ModeDescription;
            device = new Device(new Viewport { Width = mode.Width, Height = mode.Height, MaxZ = 1 });
            swapChain = new SwapChain(device, swapChainDescription);
            return new Result(0);
        }
    }

    public class DeviceContext : ComObject
    {
        private readonly List<string> _frame = new List<string>();

        public InputAssemblerWrapper InputAssembler { get; } = new InputAssemblerWrapper();
        public RasterizerWrapper Rasterizer { get; }
        public OutputMergerWrapper OutputMerger { get; } = new OutputMergerWrapper();
        public VertexShaderWrapper VertexShader { get; } = new VertexShaderWrapper();
        public PixelShaderWrapper PixelShader { get; } = new PixelShaderWrapper();
        public GeometryShaderWrapper GeometryShader { get; } = new GeometryShaderWrapper();

        internal DeviceContext(Viewport viewport)
        {
            Rasterizer = new RasterizerWrapper(viewport);
        }

        /// <summary>
        /// Hands out the buffer's own memory, so what is written lands in the buffer.
        /// </summary>
        public DataBox MapSubresource(Resource resource, MapMode mode, MapFlags flags)
        {
            // The mode, flags and subresource are ignored and the buffer's old contents stay
            // readable, whereas Direct3D's WriteDiscard hands out memory whose contents are
            // undefined.
            return new DataBox(new DataStream(((Buffer)resource).Contents.Data));
        }

        public void UnmapSubresource(Resource resource, int subresource)
        {
        }

        /// <summary>
        /// Keeps one line: the topology, the first vertex's colour and every vertex's position.
        /// </summary>
        public void Draw(int vertexCount, int startVertexLocation)
        {
            var binding = InputAssembler.VertexBuffer;
            var elements = InputAssembler.InputLayout.Elements;
            // Positions are read raw, with no shader run and nothing rasterised, and a layout
            // lacking a POSITION or COLOR element makes First throw here, unlike Direct3D.
            var positionOffset = elements.First(e => e.SemanticName == "POSITION").AlignedByteOffset;
            var colorOffset = elements.First(e => e.SemanticName == "COLOR").AlignedByteOffset;

            var points = new List<string>();
            var color = new Color4();
            for (var i = 0; i < vertexCount; i++)
            {
                var vertex = binding.Offset + (startVertexLocation + i) * binding.Stride;
                var position = binding.Buffer.Contents.Read<Vector4>(vertex + positionOffset);
                if (i == 0)
                {
                    color = binding.Buffer.Contents.Read<Color4>(vertex + colorOffset);
                }
                points.Add(new Vector3(position.X, position.Y, position.Z).ToString());
            }
            _frame.Add($"draw {InputAssembler.PrimitiveTopology} {color} {string.Join(" ", points)}");
        }

        internal void AddToFrame(string line)
        {
            _frame.Add(line);
        }

        internal string[] TakeFrame()
        {
            var lines = _frame.ToArray();
            _frame.Clear();
            return lines;
        }
    }

    public class InputAssemblerWrapper
    {
        internal VertexBufferBinding VertexBuffer { get; private set; }

        public InputLayout InputLayout { get; set; }

        public PrimitiveTopology PrimitiveTopology { get; set; }

        public void SetVertexBuffers(int slot, VertexBufferBinding vertexBufferBinding)
        {
            // slot is ignored and only the last binding is kept, unlike Direct3D, which keeps one
            // binding per slot.
            VertexBuffer = vertexBufferBinding;
        }
    }

    public class RasterizerWrapper
    {
        private readonly Viewport _viewport;

        public RasterizerState State { get; set; }

        internal RasterizerWrapper(Viewport viewport)
        {
            _viewport = viewport;
        }

        public void GetViewports(Viewport[] viewports)
        {
            // This always gives the viewport fixed at creation, whereas Direct3D binds no viewport
            // until one is set.
            viewports[0] = _viewport;
        }
    }

    public class OutputMergerWrapper
    {
        public void SetTargets(RenderTargetView renderTargetView)
        {
        }
    }

    public class VertexShaderWrapper
    {
        private VertexShader _shader;
        private readonly Buffer[] _constantBuffers = new Buffer[14];

        public VertexShader Get() => _shader;

        public void Set(VertexShader shader)
        {
            _shader = shader;
        }

        public Buffer[] GetConstantBuffers(int startSlot, int count) => _constantBuffers.Skip(startSlot).Take(count).ToArray();

        public void SetConstantBuffer(Buffer constantBuffer, int slot)
        {
            _constantBuffers[slot] = constantBuffer;
        }
    }

    public class PixelShaderWrapper
    {
        private PixelShader _shader;

        public PixelShader Get() => _shader;

        public void Set(PixelShader shader)
        {
            _shader = shader;
        }
    }

    public class GeometryShaderWrapper
    {
        private GeometryShader _shader;

        public GeometryShader Get() => _shader;

        public void Set(GeometryShader shader)
        {
            _shader = shader;
        }
    }

    public class DataBox
    {
        public DataStream Data { get; }

        internal DataBox(DataStream data)
        {
            Data = data;
        }
    }

    public class Resource : ComObject
    {
        public Device Device { get; protected set; }

        /// <summary>
        /// The swap chain's back buffer, on the device the swap chain was created with.
        /// </summary>
        public static T FromSwapChain<T>(SwapChain swapChain, int index) where T : Resource
        {
            // index is ignored and each call gives a new texture rather than the swap chain's back
            // buffer.
            return (T)(Resource)new Texture2D(swapChain.Direct3DDevice);
        }
    }

    public class Texture2D : Resource
    {
        internal Texture2D(Device device)
        {
            Device = device;
        }
    }

    public class Buffer : Resource
    {
        internal DataStream Contents { get; }

        /// <summary>
        /// Copies sizeInBytes from the stream's position into the buffer's own memory.
        /// </summary>
        public Buffer(Device device, DataStream data, int sizeInBytes, ResourceUsage usage, BindFlags bindFlags, CpuAccessFlags accessFlags, ResourceOptionFlags optionFlags, int structureByteStride)
        {
            Device = device;
            var contents = new byte[sizeInBytes];
            Array.Copy(data.Data, data.Position, contents, 0, sizeInBytes);
            Contents = new DataStream(contents);
        }
    }

    public struct VertexBufferBinding
    {
        public Buffer Buffer { get; }
        public int Stride { get; }
        public int Offset { get; }

        public VertexBufferBinding(Buffer buffer, int stride, int offset)
        {
            Buffer = buffer;
            Stride = stride;
            Offset = offset;
        }
    }

    public struct InputElement
    {
        public string SemanticName { get; }
        public int AlignedByteOffset { get; }

        public InputElement(string name, int index, Format format, int offset, int slot)
        {
            SemanticName = name;
            AlignedByteOffset = offset;
        }
    }

    public class InputLayout : ComObject
    {
        internal InputElement[] Elements { get; }

        public InputLayout(Device device, ShaderSignature shaderSignature, InputElement[] elements)
        {
            Elements = elements;
        }
    }

    public class VertexShader : ComObject
    {
        public VertexShader(Device device, ShaderBytecode shaderBytecode)
        {
        }
    }

    public class PixelShader : ComObject
    {
        public PixelShader(Device device, ShaderBytecode shaderBytecode)
        {
        }
    }

    public class GeometryShader : ComObject
    {
    }

    public class RenderTargetView : ComObject
    {
        public RenderTargetView(Device device, Resource resource)
        {
        }
    }

    public struct RasterizerStateDescription
    {
        public bool IsDepthClipEnabled { get; set; }
        public CullMode CullMode { get; set; }
        public FillMode FillMode { get; set; }
    }

    public class RasterizerState : ComObject
    {
        public static RasterizerState FromDescription(Device device, RasterizerStateDescription description)
        {
            // The description is ignored, and the returned state holds nothing of it.
            return new RasterizerState();
        }
    }
}
