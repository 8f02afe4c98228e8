/*
 * Draws overlays on each frame by standing in for the swap chain's Present. The first call takes
 * the devices, compiles shaders from shader.fx in the injector folder, builds the constant buffer
 * and layout, and subscribes to camera updates. Each frame then binds the back buffer and saves
 * the game's pipeline state. It uploads matrices from the latest camera, lets PresentCalled
 * handlers draw, flushes Drawing.Sprite, restores the saved state and calls the real Present.
 */
using System;
using ObriVia.Injected.Shared;
using static ObriVia.Injected.Shared.Communication;
using ObriVia.Injected.Utilities;
using SlimDX;
using SlimDX.Direct3D11;
using SlimDX.D3DCompiler;
using SlimDX.DXGI;
using Buffer = SlimDX.Direct3D11.Buffer;
using Device = SlimDX.Direct3D11.Device;


namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the <c>Present</c> routine in the most widely used version of DXGI. (DirectX 11)
    /// </summary>
    public static class Present
    {
        /// <summary>
        /// Overlay vertices are a float4 position at byte 0 and a float4 colour at byte 16, 32
        /// bytes each; the layout is checked against the VS input signature when created.
        /// </summary>
        private static readonly InputElement[] _elements = new[]
        {
            new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
            new InputElement("COLOR", 0, Format.R32G32B32A32_Float, 16, 0)
        };

        private static Buffer _constantBuffer;

        private static DeviceContext _context;
        private static ShaderSignature _inputSignature;
        private static InputLayout _layout;
        private static PixelShader _pixelShader;

        private static Device _d3Ddevice;
        private static SlimDX.DXGI.Device _dxgiDevice;
        private static VertexShader _vertexShader;

        private static readonly Object CameraLocker = new Object();
        private static CameraControl.CameraInfo _currentCameraInfo;

        /// <summary>
        /// Handler for the <see cref="PresentCalled"/> event.
        /// </summary>
        /// <param name="device">The current Direct3D 11 device object.</param>
        /// <param name="layout">The current Draw layout.</param>
        /// <param name="viewPort">The Viewport object that holds the current viewport, most notably the output size.</param>
        /// <param name="constantBuffer">The constant buffer object that holds the values passed to the vertex shader.</param>
        /// <param name="worldViewProjection">The combined world space, view space, and projection space matrix. This allows you to convert any point in 3d space to a 2d point on the Direct3D surface.</param>
        public delegate void PresentCalledEventHandler(Device device, InputLayout layout, Viewport viewPort, Buffer constantBuffer,
            Matrix worldViewProjection);

        /// <summary>
        /// Event for when the Present function is called.
        /// </summary>
        public static event PresentCalledEventHandler PresentCalled;

        /// <summary>
        /// Each 4x4 float matrix is 64 bytes, so the buffer holds 192 bytes: world, view and
        /// projection, starting as identities.
        /// </summary>
        private static void SetUpConstantBuffer(Device device)
        {
            const int size = 64; /*One matrix*/
            DataStream stream = new DataStream(size*3, true, true);
            stream.Write(Matrix.Identity);
            stream.Write(Matrix.Identity);
            stream.Write(Matrix.Identity);
            stream.Position = 0;
            // Dynamic usage with CPU write access is what allows the per-frame map with
            // WriteDiscard.
            _constantBuffer = new Buffer(device, stream, (size*3), ResourceUsage.Dynamic, BindFlags.ConstantBuffer, CpuAccessFlags.Write,
                                     ResourceOptionFlags.None, 0);
            stream.Close();
        }

        /// <summary>
        /// The Present function hook.
        /// </summary>
        /// <param name="swapChainPtr">The <c>this</c> pointer to the <c>SwapChain</c> object.</param>
        /// <param name="syncInterval">The number of VSync intervals to wait.</param>
        /// <param name="flags">A set of flags for how the image should be interpreted.</param>
        /// <returns>The result code of the original Present call.</returns>
        public static Int32 PresentHook(IntPtr swapChainPtr, int syncInterval, PresentFlags flags)
        {
            var swap = SwapChain.FromPointer(swapChainPtr);

            // A null _dxgiDevice marks the first frame; the whole setup block runs only once.
            if (_dxgiDevice == null)
            {
                _dxgiDevice = swap.Device;
                Interface.WriteConsole("Got the DXGI Device");
                _d3Ddevice = Resource.FromSwapChain<Texture2D>(swap, 0).Device;
                Interface.WriteConsole("Got the D3D11 Device");

               
                string shaderFile = Interface.PathToInjector+ "shader.fx";
                Interface.WriteConsole("Compiling shader from " + shaderFile);
                // VS is compiled as vs_5_0 and PS as ps_5_0 from the same file; its input
                // signature is kept for the layout below.
                using (ShaderBytecode vertBytecode = ShaderBytecode.CompileFromFile(shaderFile, "VS", "vs_5_0",
                                                                                    ShaderFlags.None,
                                                                                    EffectFlags.None))
                {
                    _inputSignature = ShaderSignature.GetInputSignature(vertBytecode);
                    _vertexShader = new VertexShader(_d3Ddevice, vertBytecode);
                }
                using(ShaderBytecode pixBytecode = ShaderBytecode.CompileFromFile(shaderFile, "PS", "ps_5_0", ShaderFlags.None,
                                                                                    EffectFlags.None))
                {
                    _pixelShader = new PixelShader(_d3Ddevice, pixBytecode);
                }
                SetUpConstantBuffer(_d3Ddevice);

                _layout = new InputLayout(_d3Ddevice, _inputSignature, _elements);
                // Until the first camera event arrives, the camera snapshot stays zero-filled.
                CameraControl.CameraControlCalled += CameraControl_CameraControlCalled;
                Interface.WriteConsole("Device is ready to draw!");

            }
            _context = _d3Ddevice.ImmediateContext;


            
            Viewport[] viewports = new Viewport[1];
            _context.Rasterizer.GetViewports(viewports);
            Viewport viewPort = viewports[0];

            // No culling and no depth clipping, so overlay triangles draw regardless of winding. The
            // game's own state is put back before the real Present.
            RasterizerStateDescription description = new RasterizerStateDescription
                                                         {
                                                             IsDepthClipEnabled = false,
                                                             CullMode = CullMode.None,
                                                             FillMode = FillMode.Solid
                                                         };

            RasterizerState rasterizerState = RasterizerState.FromDescription(_d3Ddevice, description);
            RasterizerState oldRasterizerState = _context.Rasterizer.State;
            _context.Rasterizer.State = rasterizerState;
            using (var texture = Resource.FromSwapChain<Texture2D>(swap, 0))
            using (var rt = new RenderTargetView(_d3Ddevice, texture))
                _context.OutputMerger.SetTargets(rt);
                


            // The game's pipeline state is saved so it can be restored before the real Present.
            VertexShader oldVS = _context.VertexShader.Get();
            PixelShader oldPS = _context.PixelShader.Get();
            GeometryShader oldGS = _context.GeometryShader.Get();
            PrimitiveTopology oldPT = _context.InputAssembler.PrimitiveTopology;
            InputLayout oldLayout = _context.InputAssembler.InputLayout;
            Buffer oldConstantBuffer = _context.VertexShader.GetConstantBuffers(0, 1)[0];
            _context.VertexShader.Set(_vertexShader);
            _context.PixelShader.Set(_pixelShader);
            _context.GeometryShader.Set(null);

            CameraControl.CameraInfo camera = new CameraControl.CameraInfo();
            lock (CameraLocker)
            {
                camera = _currentCameraInfo;
            }

            DataStream dataStream = _context.MapSubresource(_constantBuffer, MapMode.WriteDiscard, MapFlags.None).Data;

            Matrix world = Matrix.Identity;
            // Yaw comes from AngleX, pitch from negated AngleY and roll from negated Roll, all
            // converted from degrees; forward is rotated +Z and up is rotated +Y.
            Matrix rotateCamera = Matrix.RotationYawPitchRoll(Drawing.DegreesToRadians(camera.AngleX), Drawing.DegreesToRadians(-camera.AngleY), Drawing.DegreesToRadians(-camera.Roll));
            Vector3 lookAt = Vector3.TransformCoordinate(new Vector3(0,0,1), rotateCamera);
            Vector3 up = Vector3.TransformCoordinate(Vector3.UnitY, rotateCamera);
            Vector3 target = camera.Position + lookAt;
            Matrix view = Matrix.LookAtLH(camera.Position, target, up);
            // Zoom is taken as a horizontal field of view and turned into a vertical one. Example:
            // Zoom 90 at 1920x1080 gives tan 45° = 1, times 0.5625, atan ≈ 29.4°, doubled ≈ 58.7°.
            Matrix projection = Matrix.PerspectiveFovLH(
               (float)(2 * Math.Atan(Math.Tan(Drawing.DegreesToRadians(camera.Zoom) / 2) * (viewPort.Height / viewPort.Width))),
                 viewPort.Width / viewPort.Height, 0.1f, 100f);

            // Transposed because HLSL packs constant-buffer matrices column-major by default,
            // while SlimDX matrices are row-major.
            dataStream.Write(Matrix.Transpose(world));
            dataStream.Write(Matrix.Transpose(view));
            dataStream.Write(Matrix.Transpose(projection));
       

            _context.UnmapSubresource(_constantBuffer, 0);

            _context.VertexShader.SetConstantBuffer(_constantBuffer, 0);
            

            // The same product on the CPU in row-vector order, for handlers that project world
            // points onto the viewport.
            Matrix worldViewProjection = world * view * projection;
            
            if (PresentCalled != null)
            {
                PresentCalled(_d3Ddevice, _layout, viewPort, _constantBuffer, worldViewProjection);
            }

            if (Drawing.Sprite != null)
            {
                Drawing.Sprite.Flush();
            }

            // Restored before Present so the game's next frame starts from its own shaders, layout,
            // constant buffer and rasterizer state.
            _context.VertexShader.Set(oldVS);
            _context.PixelShader.Set(oldPS);
            _context.GeometryShader.Set(oldGS);
            _context.InputAssembler.PrimitiveTopology = oldPT;
            _context.VertexShader.SetConstantBuffer(oldConstantBuffer, 0);
            _context.InputAssembler.InputLayout = oldLayout;
            _context.Rasterizer.State = oldRasterizerState;
            var returnVal = swap.Present(syncInterval, flags);

            // The saved references are released after the frame is presented; the game may have
            // had no constant buffer or layout bound.
            oldConstantBuffer?.Dispose();
            oldLayout?.Dispose();
            oldVS?.Dispose();
            oldPS?.Dispose();
            oldGS?.Dispose();
            oldRasterizerState?.Dispose();
            rasterizerState.Dispose();

            return returnVal.Code;
        }

        /// <summary>
        /// Called when a camera is updated
        /// </summary>
        /// <param name="address">The address of the camera structure</param>
        /// <param name="currentCameraInfo">The camera info</param>
        static void CameraControl_CameraControlCalled(long address, CameraControl.CameraInfo currentCameraInfo)
        {
            lock (CameraLocker)
            {
                // Runs on the thread raising the camera event and shares CameraLocker with the
                // read in PresentHook.
                _currentCameraInfo = currentCameraInfo;
            }
        }

        /// <summary>
        /// Determines if this hook has any <see cref="PresentCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            return PresentCalled != null;
        }
    }
}
