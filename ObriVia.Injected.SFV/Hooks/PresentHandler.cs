/*
 * Hooks the swap chain's Present to draw overlay geometry on top of each finished game frame. The
 * first call captures the DXGI and D3D11 devices, compiles the VS and PS entry points of shader.fx
 * and builds a three-matrix constant buffer and an input layout. It also subscribes to camera
 * updates. On every call the hook binds the back buffer and saves the game's shaders, topology,
 * layout and first vertex constant buffer. It then writes world, view and projection matrices
 * built from the latest camera info. Next it raises PresentCalled for the features to draw and
 * flushes batched sprite text. Finally it restores the saved state and calls the real Present.
 */
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Shared;
using SlimDX;
using SlimDX.D3DCompiler;
using SlimDX.Direct3D11;
using SlimDX.DXGI;
using System;
using System.Runtime.InteropServices;
using Buffer = SlimDX.Direct3D11.Buffer;
using Device = SlimDX.Direct3D11.Device;
using MapFlags = SlimDX.Direct3D11.MapFlags;
using Resource = SlimDX.Direct3D11.Resource;

namespace ObriVia.Injected.SFV.Hooks
{
    public class PresentHandler : BaseHook<PresentHandler>
    {
        /// <summary>
        /// Static so they persist across Present calls; they are created once, on the first call,
        /// when _dxgiDevice is still null.
        /// </summary>
        private static Buffer _constantBuffer;
        private static DeviceContext _context;
        private static ShaderSignature _inputSignature;
        private static InputLayout _layout;
        private static PixelShader _pixelShader;

        private static Device _d3Ddevice;
        private static SlimDX.DXGI.Device _dxgiDevice;
        private static VertexShader _vertexShader;

        /// <summary>
        /// Matches the swap chain Present signature: the swap chain pointer, sync interval and
        /// flags, with the HRESULT returned as an int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private delegate int DSwapChainPresent(IntPtr swapChainPtr, int syncInterval, PresentFlags flags);
        /// <summary>
        /// Raised once per frame while the overlay's shaders and constant buffer are bound.
        /// worldViewProjection lets subscribers project game-space points to the screen on the CPU.
        /// </summary>
        public delegate void PresentCalledEventHandler(Device device, InputLayout layout, Viewport viewPort, Buffer constantBuffer, Matrix worldViewProjection);
        public static event PresentCalledEventHandler PresentCalled;

        private static void SetUpConstantBuffer(Device device)
        {
            // A Matrix is 16 floats, or 64 bytes, so the buffer is 192 bytes. It holds three slots
            // in the order world, view, projection, which PresentHook writes in that same order.
            int bufferSize = Marshal.SizeOf(typeof(Matrix));
            DataStream buffer = new DataStream(bufferSize * 3, true, true);
            for (int i = 0; i < 3; ++i)
            {
                buffer.Write(Matrix.Identity);
            }
            // Rewinds the stream so the Buffer constructor reads the identity matrices from the
            // start.
            buffer.Position = 0;

            // Dynamic usage with CPU write access is what allows MapSubresource with WriteDiscard
            // on every frame.
            _constantBuffer = new Buffer(device,
                                            buffer,
                                            bufferSize * 3,
                                            ResourceUsage.Dynamic,
                                            BindFlags.ConstantBuffer,
                                            CpuAccessFlags.Write,
                                            ResourceOptionFlags.None, 0);
            buffer.Close();
        }

        /// <summary>
        /// Each vertex is two float4 values in slot 0: position at byte 0 and color at byte 16. The
        /// InputLayout built from these must match the vertex shader's input signature.
        /// </summary>
        private static readonly InputElement[] _elements = new[]
        {
            new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
            new InputElement("COLOR", 0, Format.R32G32B32A32_Float, 16, 0)
        };

        /// <summary>
        /// The camera callback writes this and PresentHook reads it, both under Locks.CameraLocker,
        /// so a read never interleaves with a write.
        /// </summary>
        private static CameraControlHandler.CameraInfo _currentCameraInfo;

        /// <summary>
        /// Passes the Present address and the static PresentHook to BaseHook, which installs the
        /// hook.
        /// </summary>
        public PresentHandler(object context)
            : base(context, BytesAndAddresses.PresentAddress,
                   new DSwapChainPresent(PresentHook), "Present")
        {

        }

        /// <summary>
        /// Stores the newest camera info for the next frame to use.
        /// </summary>
        private static void CameraControl_CameraControlCalled(long address, CameraControlHandler.CameraInfo currentCameraInfo)
        {
            lock (Locks.CameraLocker)
            {
                _currentCameraInfo = currentCameraInfo;
            }
        }

        /// <summary>
        /// Returns the real Present's HRESULT code. If anything throws, the exception is logged and
        /// the frame is still presented, unless the real Present itself was reached; then 1 is
        /// returned.
        /// </summary>
        private static int PresentHook(IntPtr swapChainPtr, int syncInterval, PresentFlags flags)
        {
            SwapChain swapChain = null;
            var presented = false;
            try
            {
                swapChain = SwapChain.FromPointer(swapChainPtr);

                // Runs only on the first frame, because _dxgiDevice stays set after it.
                if (_dxgiDevice == null)
                {
                    _dxgiDevice = swapChain.Device;
                    Communication.WriteLine("Got the DXGI Device");

                    // The D3D11 device is taken from back buffer 0 of the swap chain being
                    // presented.
                    _d3Ddevice = Resource.FromSwapChain<Texture2D>(swapChain, 0).Device;
                    Communication.WriteLine("Got the D3D11 Device");

                    //we compile the shader
                    string shaderPath = Communication.Interface.PathToInjector + @"shader.fx";
                    Communication.WriteLine("Compiling shader from " + shaderPath);

                    using (var bytecode = ShaderBytecode.CompileFromFile(shaderPath, "VS", "vs_5_0", ShaderFlags.None, EffectFlags.None))
                    {
                        //we create the input signature from our VS bytecode
                        _inputSignature = ShaderSignature.GetInputSignature(bytecode);
                        // The input signature comes from the vertex shader bytecode, and the
                        // InputLayout below depends on it.
                        _vertexShader = new VertexShader(_d3Ddevice, bytecode);
                    }
                    using (var bytecode = ShaderBytecode.CompileFromFile(shaderPath, "PS", "ps_5_0",
                        ShaderFlags.None, EffectFlags.None))
                    {
                        _pixelShader = new PixelShader(_d3Ddevice, bytecode);
                    }
                    // Must follow the device and shader setup above, because the buffer needs
                    // _d3Ddevice and the layout needs _inputSignature.
                    SetUpConstantBuffer(_d3Ddevice);
                    _layout = new InputLayout(_d3Ddevice, _inputSignature, _elements);

                    // Placed inside the one-time block so the camera handler is subscribed only
                    // once.
                    CameraControlHandler.CameraControlCalled += CameraControl_CameraControlCalled;

                    Communication.WriteLine("Device is ready to draw!");
                }

                // When the first frame's set-up failed, the frames are presented without the
                // overlay.
                if (_layout == null)
                {
                    presented = true;
                    return swapChain.Present(syncInterval, flags).Code;
                }

                // Read fresh from the device on every frame.
                _context = _d3Ddevice.ImmediateContext;

                // Only the first viewport is used. Its size drives the aspect ratio, the field of
                // view and the subscribers' text placement.
                Viewport[] viewports = new Viewport[1];
                _context.Rasterizer.GetViewports(viewports);
                Viewport viewport = viewports[0];

                RasterizerStateDescription rasterizerStateDescription = new RasterizerStateDescription
                {
                    IsDepthClipEnabled = false,
                    CullMode = CullMode.None,
                    FillMode = FillMode.Solid,
                };

                // Culling is off so boxes draw whatever their winding, and depth clipping is
                // disabled. The game's state is put back before the frame is presented.
                RasterizerState rasterizerState = RasterizerState.FromDescription(_d3Ddevice, rasterizerStateDescription);
                RasterizerState originalRasterizerState = _context.Rasterizer.State;
                _context.Rasterizer.State = rasterizerState;

                //We need to setup a RenderTargetView in order to draw our shader stuff.
                using (Texture2D textureResource = Resource.FromSwapChain<Texture2D>(swapChain, 0))
                {
                    // Binds back buffer 0 as the target so the overlay draws over the game's
                    // finished image.
                    using (var renderTargetView = new RenderTargetView(_d3Ddevice, textureResource))
                    {
                        _context.OutputMerger.SetTargets(renderTargetView);
                    }
                }

                // The game's pipeline state is saved here so it can be put back before the frame
                // is presented.
                VertexShader originalVertexShader = _context.VertexShader.Get();
                PixelShader originalPixelShader = _context.PixelShader.Get();
                GeometryShader originalGeometryShader = _context.GeometryShader.Get();
                PrimitiveTopology originalTopology = _context.InputAssembler.PrimitiveTopology;
                InputLayout originalLayout = _context.InputAssembler.InputLayout;
                //We need to create a shader with the 3 methods [ InputLayout(), VertexShader, PixelShader ].
                //This way, we can put our boundary box values into this Shader :D
                //We dont really care about GeometryShader, so we skip it
                Buffer prevFirstVertexShaderConstantBuffer = _context.VertexShader.GetConstantBuffers(0, 1)[0];

                // Only vertex constant buffer slot 0 was saved, because only slot 0 is replaced.
                // The overlay's own shaders now take over.
                _context.VertexShader.Set(_vertexShader);
                _context.PixelShader.Set(_pixelShader);
                // Clears the geometry shader so the game's shader cannot alter the overlay's
                // vertices.
                _context.GeometryShader.Set(null);

                CameraControlHandler.CameraInfo currentCameraInfo;
                // Takes a copy under the lock, so the rest of the frame uses consistent camera
                // values.
                lock (Locks.CameraLocker)
                {
                    currentCameraInfo = _currentCameraInfo;
                }

                //we edit the shader's value part by part
                DataStream bufferData = _context.MapSubresource(_constantBuffer, MapMode.WriteDiscard, MapFlags.None).Data;
                // WriteDiscard supplies fresh memory on each map. The writes must follow the slot
                // order: world as identity, then view, then projection.
                bufferData.Write(Matrix.Identity);
                // Builds a rotation from the camera angles given in degrees, with pitch and roll
                // negated. It is used only to turn the look and up vectors.
                Matrix cameraRotation = Matrix.RotationYawPitchRoll(Drawing.DegreesToRadians(currentCameraInfo.Yaw), Drawing.DegreesToRadians(-currentCameraInfo.Pitch), Drawing.DegreesToRadians(-currentCameraInfo.Roll));

                // Rotates +Z to get the look direction and +Y to get the up direction.
                Vector3 lookVector = Vector3.TransformCoordinate(new Vector3(0, 0, 1), cameraRotation);
                Vector3 upVector = Vector3.TransformCoordinate(Vector3.UnitY, cameraRotation);
                // The view target is one unit past the camera's Target, along the look direction.
                Vector3 target = currentCameraInfo.Target + lookVector;

                var viewMatrix = Matrix.LookAtLH(
                    currentCameraInfo.Position,
                    target,
                    upVector);

                // Treats Zoom as a horizontal field of view in degrees and converts it to
                // vertical: 2·atan(tan(h/2)·H/W). At zoom 90 on 1920x1080 this gives about 58.7°.
                // The near plane is 0.1 and the far plane 100.
                var projectionMatrix = Matrix.PerspectiveFovLH(
                    (float)(2 * Math.Atan(Math.Tan(Drawing.DegreesToRadians(currentCameraInfo.Zoom) / 2) * (viewport.Height / viewport.Width))),
                    viewport.Width / viewport.Height, 0.1f, 100f);
                // Both matrices are transposed because HLSL packs constant-buffer matrices
                // column-major by default, while SlimDX matrices are row-major.
                bufferData.Write(Matrix.Transpose(viewMatrix));  // this write is for view matrix
                bufferData.Write(Matrix.Transpose(projectionMatrix));  // this write is for projection matrix
                _context.UnmapSubresource(_constantBuffer, 0);
                _context.VertexShader.SetConstantBuffer(_constantBuffer, 0);

                // The same view times projection, untransposed, is passed to subscribers for
                // projecting points on the CPU.
                Matrix worldViewProjection = Matrix.Identity * viewMatrix * projectionMatrix;

                //we start outputting our boundary box onto the render target.
                PresentCalled?.Invoke(_d3Ddevice, _layout, viewport, _constantBuffer, worldViewProjection);

                // Flushes text queued by subscribers while the overlay's render target is still
                // bound.
                if (Drawing.Sprite != null)
                    Drawing.Sprite.Flush();

                //we also have to reset the context to its original state.
                _context.VertexShader.Set(originalVertexShader);
                // Restores each saved piece of state before the game's frame is presented.
                _context.PixelShader.Set(originalPixelShader);
                _context.GeometryShader.Set(originalGeometryShader);
                _context.InputAssembler.PrimitiveTopology = originalTopology;
                _context.VertexShader.SetConstantBuffer(prevFirstVertexShaderConstantBuffer, 0);
                _context.InputAssembler.InputLayout = originalLayout;
                _context.Rasterizer.State = originalRasterizerState;

                // The real Present runs only after the game's state has been restored.
                presented = true;
                int result = swapChain.Present(syncInterval, flags).Code;
                // These saved references are released only after they have been bound again and
                // the frame has been presented, and the overlay's own rasterizer state with them.
                prevFirstVertexShaderConstantBuffer?.Dispose();
                originalLayout?.Dispose();
                originalVertexShader?.Dispose();
                originalPixelShader?.Dispose();
                originalGeometryShader?.Dispose();
                originalRasterizerState?.Dispose();
                rasterizerState.Dispose();
                return result;
            }
            catch (Exception e)
            {
                // Writes the exception to a fixed log file, making its folder if it is missing, and
                // also sends it to the host.
                System.IO.Directory.CreateDirectory(@"C:\Temp");
                System.IO.File.WriteAllText(@"C:\Temp\thelog.log", e.ToString());
                Communication.WriteLine(e);
            }

            // Reached only after an exception: the frame is presented here unless the real
            // Present was already called for it.
            return presented || swapChain == null ? 1 : swapChain.Present(syncInterval, flags).Code;
        }
    }
}
