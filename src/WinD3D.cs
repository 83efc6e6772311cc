/*
 * Draws building element solids with Direct3D 11 through SharpDX inside a WinForms control, and
 * turns mouse and key input into camera moves, hover picking and selection. A Load method fills
 * Solids from the project model held by EbDb. RenewSolidBuffer and its siblings pack the solids'
 * vertex arrays into GPU buffers. Render draws faces and edges with depth testing, then draws the
 * selected, hovered or box-picked edges and the selection box on top. Selection is kept both in
 * SelectedSolid and as IfBeSel flags plus EbDb.EleUserSels on the model elements, and
 * SetSolidSeletState keeps the two in step. Init must run before any Render; the constructor does
 * this, and the first Render builds the render targets because userResized starts true.
 */
using SharpDX.D3DCompiler;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using D3D11 = SharpDX.Direct3D11;
using Color = SharpDX.Color;
using SharpDX.Direct3D11;
using System.Drawing;
using SharpDX;
using EBCore;
using System;
using System.Collections.Generic;
using EB3DDB;
using GuiDB;


namespace EB3D
{
    /// <summary>
    /// A user control that owns the Direct3D device, a swap chain tied to its own window handle,
    /// and the GPU resources it draws with; the camera and selection state live in its fields.
    /// </summary>
    public class WinD3D : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Load mode chosen by BeginRender and replayed by NewRender: 0 loads every natural view's
        /// floor, 1 a single floor view, 2 the selected elements, 3 one element.
        /// </summary>
        private int RenderType = 0;

        /// <summary>
        /// Shared database object: it supplies the project model read by the Load methods, the Ctrl
        /// and Shift flags the mouse handlers test, and the EleUserSels list that selection writes
        /// into.
        /// </summary>
        private EBDB EbDb;
        /// <summary>
        /// Interleaved position and normal pairs, two Vector4 per vertex and six per triangle,
        /// matching layoutF's 32-byte stride; Render therefore draws Length / 2 vertices, and
        /// picking reads positions at indices 6m, 6m+2 and 6m+4.
        /// </summary>
        private SharpDX.Vector4[] verticesF;
        /// <summary>
        /// Edge positions for a line list, two per segment, gathered only from solids whose
        /// IfDrawLine is set.
        /// </summary>
        private SharpDX.Vector4[] verticesL;
        /// <summary>
        /// Also holds the combined edges of the solids under an open drag box, since
        /// RenewTempSolidsBuffer writes into this same array.
        /// </summary>
        private SharpDX.Vector4[] verticesLT;   //topological select solid 
        private SharpDX.Vector4[] verticesLS;   //select solid
        /// <summary>
        /// Four corner pairs already in normalized screen coordinates, so the shader that draws
        /// them receives a colour but no matrix.
        /// </summary>
        private SharpDX.Vector4[] verticesLBS;  //boxband select solid 

        /// <summary>
        /// Set on construction and by MySizeChanged; while true, the next Render runs MyResize,
        /// which rebuilds the back and depth buffers, viewport and projection and then clears the
        /// flag.
        /// </summary>
        public bool userResized = true;
        /// <summary>
        /// Solids currently loaded; they feed the vertex buffers, hover picking, the box-selection
        /// pool and viewRange.
        /// </summary>
        private List<EB3DDB.Solid> Solids = new List<EB3DDB.Solid> { };
        /// <summary>
        /// When set, a left click selects this solid and the wheel zooms about a point on its
        /// surface.
        /// </summary>
        private EB3DDB.Solid TempSolid = null;  //屏幕上某点能选中的Solid
        private List<EB3DDB.Solid> TempSolids = new List<EB3DDB.Solid> { };  //框选出的Solid
        /// <summary>
        /// Current selection, drawn as edges in colorLS; each entry should also have its model
        /// element flagged through SetSolidSeletState.
        /// </summary>
        private List<EB3DDB.Solid> SelectedSolid = new List<EB3DDB.Solid> { };  //框选出的Solid
        /// <summary>
        /// Filled on left mouse down: with Shift it is a copy of the selection, so a box can only
        /// remove; otherwise it is all solids minus the selection, so a box can only add.
        /// </summary>
        private List<EB3DDB.Solid> BoxSelSolid = new List<EB3DDB.Solid> { };  //当前框选的物体池
        /// <summary>
        /// The sentinels are reversed (minimum 1e50, maximum -1e50) so that the first real Math.Min
        /// or Math.Max replaces them.
        /// </summary>
        private double[] viewRange = new double[] { 1e50, -1e50, 1e50, -1e50, 1e50, -1e50 };  //当前可见元素整体包围盒大小,xyzMinMax
        public Color BackgroundColor = SharpDX.Color.Black;
        /// <summary>
        /// Last mouse position in client pixels: the anchor corner of the drag box, the origin of
        /// rotate and pan deltas, and the point that Tab picking tests.
        /// </summary>
        private int mouseLastX;
        private int mouseLastY;
        /// <summary>
        /// Edge and face colours are turned into 0..1 floats with alpha 1 on every Render, so a
        /// change shows on the next frame; White becomes (1, 1, 1, 1).
        /// </summary>
        public System.Drawing.Color colorL = System.Drawing.Color.White;
        public System.Drawing.Color colorF = System.Drawing.Color.LightGray;
        public System.Drawing.Color colorLT = System.Drawing.Color.DeepSkyBlue;
        public System.Drawing.Color colorLS = System.Drawing.Color.Blue;
        public System.Drawing.Color colorLBS = System.Drawing.Color.DeepSkyBlue;
        /// <summary>
        /// Set from EbDb.ActivView2D.GView the first time LoadFloor finds it null, and reused by
        /// every later LoadFloor.
        /// </summary>
        private GuiView gView = null;

        /// <summary>
        /// 关联点参照被选择元素
        /// </summary>
        public List<DbElement> SelectedEles = new List<DbElement> { };

        //core of Direct3D 11
        private SharpDX.D3DCompiler.ShaderSignature signatureF;
        private SharpDX.D3DCompiler.ShaderSignature signatureL;
        /// <summary>
        /// Each pipeline has one signature, layout, shader pair and constant buffer: F for shaded
        /// faces, L for world-space lines, L2D for the screen-space box.
        /// </summary>
        private SharpDX.D3DCompiler.ShaderSignature signatureL2D;
        //shared.
        private D3D11.InputLayout layoutF;
        private D3D11.InputLayout layoutL;
        private D3D11.InputLayout layoutL2D;

        private SharpDX.D3DCompiler.ShaderBytecode vertexShaderByteCodeF;
        private SharpDX.D3DCompiler.ShaderBytecode vertexShaderByteCodeL;
        private SharpDX.D3DCompiler.ShaderBytecode vertexShaderByteCodeL2D;
        private D3D11.VertexShader vertexShaderF;
        private D3D11.VertexShader vertexShaderL;
        private D3D11.VertexShader vertexShaderL2D;

        private SharpDX.D3DCompiler.ShaderBytecode pixelShaderByteCodeF;
        private SharpDX.D3DCompiler.ShaderBytecode pixelShaderByteCodeL;
        private SharpDX.D3DCompiler.ShaderBytecode pixelShaderByteCodeL2D;
        private D3D11.PixelShader pixelShaderF;
        private D3D11.PixelShader pixelShaderL;
        private D3D11.PixelShader pixelShaderL2D;
        private D3D11.Buffer verticesBufferF;
        private D3D11.Buffer verticesBufferL;
        private D3D11.Buffer verticesBufferLT;
        private D3D11.Buffer verticesBufferLS;
        private D3D11.Buffer verticesBufferLBS;
        /// <summary>
        /// Sized from the structs they receive: Data is 96 bytes, Data1 80 and the box colour 16,
        /// all multiples of 16 as Direct3D 11 requires for constant buffers.
        /// </summary>
        private D3D11.Buffer constantBufferF;
        private D3D11.Buffer constantBufferL;
        private D3D11.Buffer constantBufferL2D;

        private SharpDX.DXGI.Factory factory;
        private SwapChainDescription desc;
        private D3D11.Device device;
        private D3D11.DeviceContext context;
        private SwapChain swapChain;
        /// <summary>
        /// Eight samples per pixel for both the swap chain and the depth buffer; the two must match
        /// for the depth view to be bound together with the render view.
        /// </summary>
        private int sampleCount = 8;

        //camera
        private SharpDX.Matrix view;
        private SharpDX.Matrix proj;
        private SharpDX.Matrix viewProj;
        /// <summary>
        /// Every view matrix in this class is built by LookAtLH from position, target and up; the
        /// vector from target to position fixes the viewing direction that ZoomAll keeps.
        /// </summary>
        private SharpDX.Vector3 CamPostion = new SharpDX.Vector3(0.0f, 0.0f, 1.0f);
        private SharpDX.Vector3 CamTarget = new SharpDX.Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Unit vector from target towards camera, passed to the face shader as the light
        /// direction; rotation and the standard views update it, and pan and zoom move position and
        /// target together so its direction is unchanged.
        /// </summary>
        private SharpDX.Vector3 CamDir = new SharpDX.Vector3(0.0f, 0.0f, 1.0f);
        /// <summary>
        /// The default up vector is -Y, so in the starting front view world +Y points down the
        /// screen.
        /// </summary>
        private SharpDX.Vector3 CamUp = new SharpDX.Vector3(0.0f, -1.0f, 0.0f);
        private bool isRotateByMouse = false;
        private bool isMoveByMouse = false;
        private bool ifMouseLeftDown = false;
        private bool ifTabDown = false;
        /// <summary>
        /// Reciprocal of scaleFactorOut to five digits, so one notch in and one notch out return to
        /// almost the same distance: 0.90909 × 1.1 = 0.999999.
        /// </summary>
        private float scaleFactorIn = 0.90909f;
        private float scaleFactorOut = 1.1f;
        /// <summary>
        /// Starting values only; SetMoveFactor overwrites both each time a middle-button pan
        /// begins.
        /// </summary>
        private float moveFactorX = 0.025f;
        private float moveFactorY = 0.025f;
        /// <summary>
        /// π/16 radians, 11.25 degrees of vertical field of view; picking, zoom anchoring and
        /// SetMoveFactor all use the tangent of half this angle.
        /// </summary>
        private float viewAng = (float)(Math.PI * 0.0625);
        /// <summary>
        /// ZoomAll replaces zFar with a distance derived from the model size; zNear stays fixed,
        /// and an empty scene uses its own 10..1000 projection without touching either field.
        /// </summary>
        private float zNear = 1000.0f;
        private float zFar = 1000000.0f;
        /// <summary>
        /// Multiplies the framing distance in ZoomAll; 1 gives the default framing and larger
        /// values place the camera further out.
        /// </summary>
        public float zoomSc = 1.0f;

        private D3D11.Texture2D backBuffer = null;
        private D3D11.RenderTargetView renderView = null;
        private D3D11.Texture2D depthBuffer = null;
        private D3D11.DepthStencilView depthView = null;
        /// <summary>
        /// Constant-buffer layout for the line shaders; field order and size fix the bytes
        /// UpdateSubresource copies into constantBufferL.
        /// </summary>
        private struct Data1
        {
            public Matrix worldViewProjection;
            public Vector4 diffuseCol;
        }
        /// <summary>
        /// Face-shader constants, matrix then light direction then colour, 96 bytes copied as a
        /// block into constantBufferF.
        /// </summary>
        private struct Data
        {
            public Matrix worldViewProjection;
            public Vector4 lightDirection;
            public Vector4 diffuseCol;
        }

        /// <summary>
        /// Width and Height are set before Init because the swap chain mode is created from them.
        /// </summary>
        public WinD3D(EBDB theDb)
        {
            EbDb = theDb;
            this.Width = 1500; this.Height = 800;
            this.BackColor = System.Drawing.Color.Black;
            Init(this);

        }

        /// <summary>
        /// Builds the device, swap chain, shaders, input layouts and fixed pipeline states, then
        /// routes the control's events to the handlers here. The .fx files are compiled at run time
        /// from paths relative to the working directory. Render targets are not created here; the
        /// first Render creates them through MyResize.
        /// </summary>
        public void Init(System.Windows.Forms.Control control)
        {
            desc = new SharpDX.DXGI.SwapChainDescription()
            {
                BufferCount = 1,
                ModeDescription = new SharpDX.DXGI.ModeDescription(this.Width, this.Height, new SharpDX.DXGI.Rational(60, 1), Format.R8G8B8A8_UNorm),
                IsWindowed = true,
                OutputHandle = control.Handle,
                SampleDescription = new SharpDX.DXGI.SampleDescription(sampleCount, 0),
                SwapEffect = SharpDX.DXGI.SwapEffect.Discard,
                Usage = SharpDX.DXGI.Usage.RenderTargetOutput,
            };
            // Hardware driver only; with no Direct3D 11 capable adapter this call fails.
            D3D11.Device.CreateWithSwapChain(SharpDX.Direct3D.DriverType.Hardware, D3D11.DeviceCreationFlags.None, desc, out device, out swapChain);
            context = device.ImmediateContext;
            //ignore all windows events
            factory = swapChain.GetParent<SharpDX.DXGI.Factory>();
            //当前窗口和输出窗口关联
            factory.MakeWindowAssociation(control.Handle, WindowAssociationFlags.IgnoreAll);

            // Default usage with no CPU access, so Render fills these buffers with
            // UpdateSubresource rather than by mapping them.
            constantBufferF = new D3D11.Buffer(device, SharpDX.Utilities.SizeOf<Data>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);
            constantBufferL = new D3D11.Buffer(device, SharpDX.Utilities.SizeOf<Data1>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);
            constantBufferL2D = new D3D11.Buffer(device, SharpDX.Utilities.SizeOf<SharpDX.Vector4>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);

            //F平面相关
            vertexShaderByteCodeF = ShaderBytecode.CompileFromFile("HLSL_F.fx", "VS", "vs_5_0"//引用该文件
                        , ShaderFlags.None, EffectFlags.None, null, null);

            vertexShaderF = new D3D11.VertexShader(device, vertexShaderByteCodeF);

            pixelShaderByteCodeF = ShaderBytecode.CompileFromFile("HLSL_F.fx", "PS", "ps_5_0"
                        , ShaderFlags.None, EffectFlags.None, null, null);
            pixelShaderF = new D3D11.PixelShader(device, pixelShaderByteCodeF);

            signatureF = ShaderSignature.GetInputSignature(vertexShaderByteCodeF);//获得着色器的签名

            //layout,and input assembler,it will be used in run time
            layoutF = new D3D11.InputLayout(device, signatureF, new[] { new D3D11.InputElement( "POSITION", 0, Format.R32G32B32A32_Float, 0, 0), 
                new D3D11.InputElement("NORMAL", 0, Format.R32G32B32A32_Float, 16, 0) });

            //L线相关
            vertexShaderByteCodeL = ShaderBytecode.CompileFromFile("HLSL_L.fx", "VS", "vs_5_0"//引用该文件
                        , ShaderFlags.None, EffectFlags.None, null, null);

            vertexShaderL = new D3D11.VertexShader(device, vertexShaderByteCodeL);

            pixelShaderByteCodeL = ShaderBytecode.CompileFromFile("HLSL_L.fx", "PS", "ps_5_0"
                        , ShaderFlags.None, EffectFlags.None, null, null);
            pixelShaderL = new D3D11.PixelShader(device, pixelShaderByteCodeL);

            signatureL = ShaderSignature.GetInputSignature(vertexShaderByteCodeL);//获得着色器的签名

            //layout,and input assembler,it will be used in run time
            layoutL = new D3D11.InputLayout(device, signatureL, new[] {new D3D11.InputElement( "POSITION", 0, Format.R32G32B32A32_Float, 0, 0)});

            //L2D线相关
            vertexShaderByteCodeL2D = ShaderBytecode.CompileFromFile("HLSL_L2D.fx", "VS", "vs_5_0"//引用该文件
                        , ShaderFlags.None, EffectFlags.None, null, null);

            vertexShaderL2D = new D3D11.VertexShader(device, vertexShaderByteCodeL2D);

            pixelShaderByteCodeL2D = ShaderBytecode.CompileFromFile("HLSL_L2D.fx", "PS", "ps_5_0"
                        , ShaderFlags.None, EffectFlags.None, null, null);
            pixelShaderL2D = new D3D11.PixelShader(device, pixelShaderByteCodeL2D);

            signatureL2D = ShaderSignature.GetInputSignature(vertexShaderByteCodeL2D);//获得着色器的签名

            //layout,and input assembler,it will be used in run time
            layoutL2D = new D3D11.InputLayout(device, signatureL2D, new[] {new D3D11.InputElement( "POSITION", 0, Format.R32G32B32A32_Float, 0, 0)});


            //Prepare All the stages，global state
            D3D11.RasterizerStateDescription rsDesc = D3D11.RasterizerStateDescription.Default();
            // Back-face culling drops triangles seen from behind, so the winding in the solids'
            // face data decides which side is visible.
            rsDesc.CullMode = D3D11.CullMode.Back;
            rsDesc.FillMode = FillMode.Solid;
            rsDesc.IsMultisampleEnabled = true;
            D3D11.RasterizerState rasterizerState = new D3D11.RasterizerState(device, rsDesc);
            context.Rasterizer.State = rasterizerState;

            //叠加效果设置
            BlendStateDescription blendDesc = BlendStateDescription.Default();
            // Standard alpha blending, source times its alpha plus destination times one minus
            // that alpha, set once for all pipelines.
            blendDesc.RenderTarget[0].IsBlendEnabled = true;
            blendDesc.RenderTarget[0].BlendOperation = BlendOperation.Add;
            blendDesc.RenderTarget[0].SourceBlend = BlendOption.SourceAlpha;
            blendDesc.RenderTarget[0].DestinationBlend = BlendOption.InverseSourceAlpha;
            device.ImmediateContext.OutputMerger.BlendState = new D3D11.BlendState(device, blendDesc);


            //对不同输入事件作回调处理
            control.SizeChanged += new EventHandler((sender, args) => { MySizeChanged(); });
            // Paint, resize, focus and mouse-enter events each lead to a full Render.
            control.Paint += new System.Windows.Forms.PaintEventHandler((sender, args) => { MyPaint(); }); 
            control.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler((sender, args) => { MyPreviewKeyDown(args); });
            control.KeyDown += new System.Windows.Forms.KeyEventHandler((sender, args) => { MyKeyDown(args); });
            control.KeyUp += new System.Windows.Forms.KeyEventHandler((sender, args) => { MyKeyUp(args); });
            control.LostFocus += new System.EventHandler((sender, args) => { MyLostFocus(args); });
            control.GotFocus += new System.EventHandler((sender, args) => { MyGotFocus(args); });
            control.MouseDoubleClick += (sender, args) => MyMouseDoubleClick(args);
            control.MouseDown += (sender, args) => MyMouseDown(args);
            control.MouseMove += (sender, args) => MyMouseMove(args);
            control.MouseUp += (sender, args) => MyMouseUp(args);
            control.MouseWheel += (sender, args) => MyMouseWheel(args);
            control.MouseEnter += (sender, args) => MyMouseEnter(args);

        }

        /// <summary>
        /// Draws one frame in a fixed order: edges and faces with normal depth testing, then the
        /// selection, hover or box-candidate, and box-outline overlays with the depth test set to
        /// Always so they show through the model. A pipeline is skipped while its vertex array is
        /// null. The frame is presented without waiting for vertical sync.
        /// </summary>
        public void Render()
        {
            MyResize();
            // Depth clears to 1.0, the far plane, so any fragment drawn on an empty pixel passes
            // the Less test.
            context.ClearDepthStencilView(depthView, D3D11.DepthStencilClearFlags.Depth, 1.0f, 0);
            context.ClearRenderTargetView(renderView, BackgroundColor);
            // Reset to Less each frame, because the previous frame may have left the Always state
            // of the overlays bound.
            SetDepthState(0);

            // Edges are drawn before faces; with the Less test, a face at exactly an edge's depth
            // fails there and leaves the edge visible.
            if (verticesL != null)
            {//render line in last pipeline
                Data1 _Data = new Data1()
                {
                    worldViewProjection = viewProj,
                    diffuseCol = new Vector4(colorL.R / 255.0f, colorL.G / 255.0f, colorL.B / 255.0f, 1.0f),
                };

                context.UpdateSubresource(ref _Data, constantBufferL);//将变换矩阵更新进Shader

                context.InputAssembler.InputLayout = layoutL;//明确Shader的输入元素

                //给渲染管线设置相应的处理逻辑
                context.VertexShader.SetConstantBuffer(0, constantBufferL);
                context.PixelShader.SetConstantBuffer(0, constantBufferL);
                context.VertexShader.Set(vertexShaderL);
                context.PixelShader.Set(pixelShaderL);

                context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
                // Edge vertices are single Vector4 positions, a 16-byte stride, and each
                // consecutive pair forms one segment.
                context.InputAssembler.SetVertexBuffers(0, new D3D11.VertexBufferBinding(verticesBufferL, sizeof(float) * 4, 0));
                context.Draw(verticesL.Length, 0);
            }

            if (verticesF != null)
            {
                // The light comes along CamDir, so shading follows the camera as it turns.
                Data _Data = new Data()
                {
                    worldViewProjection = viewProj,//camera的视觉矩阵
                    lightDirection = new Vector4(CamDir, 1.0f),
                    diffuseCol = new Vector4(colorF.R / 255.0f, colorF.G / 255.0f, colorF.B / 255.0f, 1.0f),
                };

                context.UpdateSubresource(ref _Data, constantBufferF);//将变换矩阵更新进Shader

                context.InputAssembler.InputLayout = layoutF;//明确Shader的输入元素

                //给渲染管线设置相应的处理逻辑
                context.VertexShader.SetConstantBuffer(0, constantBufferF);
                context.PixelShader.SetConstantBuffer(0, constantBufferF);
                context.VertexShader.Set(vertexShaderF);
                context.PixelShader.Set(pixelShaderF);

                context.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;
                // 32-byte stride; one triangle is six Vector4 entries, so verticesF.Length / 2
                // gives three vertices per triangle, e.g. 12 entries draw 6 vertices, which is two
                // triangles.
                context.InputAssembler.SetVertexBuffers(0, new D3D11.VertexBufferBinding(verticesBufferF, sizeof(float) * 8, 0));
                context.Draw(verticesF.Length / 2, 0);
            }

            //第三条Pipeline，searched solid
            if (verticesLS != null)
            {
                // The Always comparison lets overlay lines pass over faces whatever their depth;
                // depth is still written.
                SetDepthState(1);
                //状态设置
                Data1 _Data = new Data1()
                {
                    worldViewProjection = viewProj,
                    diffuseCol = new Vector4(colorLS.R / 255.0f, colorLS.G / 255.0f, colorLS.B / 255.0f, 1.0f),
                };

                context.UpdateSubresource(ref _Data, constantBufferL);//将变换矩阵更新进Shader

                context.InputAssembler.InputLayout = layoutL;//明确Shader的输入元素

                //给渲染管线设置相应的处理逻辑
                context.VertexShader.SetConstantBuffer(0, constantBufferL);
                context.PixelShader.SetConstantBuffer(0, constantBufferL);
                context.VertexShader.Set(vertexShaderL);
                context.PixelShader.Set(pixelShaderL);

                context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
                context.InputAssembler.SetVertexBuffers(0, new D3D11.VertexBufferBinding(verticesBufferLS, sizeof(float) * 4, 0));
                context.Draw(verticesLS.Length, 0);
            }

            //第四条Pipeline，topological searched solid
            if (verticesLT != null)
            {
                SetDepthState(1);
                //状态设置
                Data1 _Data = new Data1()
                {
                    worldViewProjection = viewProj,
                    diffuseCol = new Vector4(colorLT.R / 255.0f, colorLT.G / 255.0f, colorLT.B / 255.0f, 1.0f),
                };

                context.UpdateSubresource(ref _Data, constantBufferL);//将变换矩阵更新进Shader

                context.InputAssembler.InputLayout = layoutL;//明确Shader的输入元素

                //给渲染管线设置相应的处理逻辑
                context.VertexShader.SetConstantBuffer(0, constantBufferL);
                context.PixelShader.SetConstantBuffer(0, constantBufferL);
                context.VertexShader.Set(vertexShaderL);
                context.PixelShader.Set(pixelShaderL);

                context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
                context.InputAssembler.SetVertexBuffers(0, new D3D11.VertexBufferBinding(verticesBufferLT, sizeof(float) * 4, 0));
                context.Draw(verticesLT.Length, 0);
            }

            //第五条Pipeline，boxband searched solid
            if (verticesLBS != null)
            {
                SetDepthState(1);
                //状态设置
                Vector4 _Data = new Vector4(colorLBS.R / 255.0f, colorLBS.G / 255.0f, colorLBS.B / 255.0f, 1.0f);

                // Only the colour goes to the box shader; the box vertices are already in
                // normalized screen space.
                context.UpdateSubresource(ref _Data, constantBufferL2D);//将颜色更新进Shader

                context.InputAssembler.InputLayout = layoutL2D;//明确Shader的输入元素

                //给渲染管线设置相应的处理逻辑
                context.VertexShader.SetConstantBuffer(0, constantBufferL2D);
                context.PixelShader.SetConstantBuffer(0, constantBufferL2D);
                context.VertexShader.Set(vertexShaderL2D);
                context.PixelShader.Set(pixelShaderL2D);

                context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
                context.InputAssembler.SetVertexBuffers(0, new D3D11.VertexBufferBinding(verticesBufferLBS, sizeof(float) * 4, 0));
                context.Draw(verticesLBS.Length, 0);
            }

            // Sync interval 0 presents immediately, so frames are not paced to the display
            // refresh.
            swapChain.Present(0, PresentFlags.None);
            // RenderState is reset after every presented frame.
            EbDb.RenderState = "";
        }

        /// <summary>
        /// Runs only while userResized is set and then clears it, so repeated Render calls do not
        /// rebuild the targets.
        /// </summary>
        private void MyResize()
        {
            if (userResized)
            {
                // Every view and texture referring to the back buffer is released first, because
                // ResizeBuffers fails while such references remain.
                if (!Object.Equals(renderView, null)) Utilities.Dispose(ref renderView);
                if (!Object.Equals(depthView, null)) Utilities.Dispose(ref depthView);
                if (!Object.Equals(backBuffer, null)) Utilities.Dispose(ref backBuffer);
                if (!Object.Equals(depthBuffer, null)) Utilities.Dispose(ref depthBuffer);
                // Format.Unknown keeps the current buffer format; a zero width or height makes
                // DXGI use the window's client size.
                swapChain.ResizeBuffers(desc.BufferCount, this.Width, this.Height, Format.Unknown, SwapChainFlags.None);
                backBuffer = D3D11.Resource.FromSwapChain<D3D11.Texture2D>(swapChain, 0);
                renderView = new D3D11.RenderTargetView(device, backBuffer);
                // Depth buffer sized like the back buffer with the same sample count; a zero
                // dimension is raised to 1 because a texture cannot be zero-sized.
                depthBuffer = new D3D11.Texture2D(device, new D3D11.Texture2DDescription
                {
                    Format = SharpDX.DXGI.Format.D32_Float_S8X24_UInt,
                    ArraySize = 1,
                    MipLevels = 1,
                    Width = this.Width == 0 ? 1 : this.Width,
                    Height = this.Height == 0 ? 1 : this.Height,
                    SampleDescription = new SampleDescription(sampleCount, 0),
                    Usage = D3D11.ResourceUsage.Default,
                    BindFlags = D3D11.BindFlags.DepthStencil,
                    CpuAccessFlags = D3D11.CpuAccessFlags.None,
                    OptionFlags = D3D11.ResourceOptionFlags.None
                });
                // Viewport and targets are rebound on the immediate context, since the old views
                // were disposed above.
                depthView = new D3D11.DepthStencilView(device, depthBuffer);//full swap chain targets.
                device.ImmediateContext.Rasterizer.SetViewport(new Viewport(0, 0, this.Width, this.Height));
                device.ImmediateContext.OutputMerger.SetTargets(depthView, renderView);

                // Aspect ratio from the control size, e.g. 1500 × 800 gives 1.875; viewProj is
                // recombined with the current view so that picking uses the new projection at
                // once.
                proj = Matrix.PerspectiveFovLH(viewAng, this.Width / (float)this.Height, zNear, zFar);
                viewProj = Matrix.Multiply(view, proj);
                userResized = false;
            }
        }


        /// <summary>
        /// Builds a new depth-stencil state on every call: 0 uses Less, 1 uses Always, and any
        /// other value keeps the comparison of DepthStencilStateDescription.Default, which is Less.
        /// </summary>
        private void SetDepthState(int iState = 0)
        {
            DepthStencilStateDescription dsDesc = DepthStencilStateDescription.Default();
            if (iState == 0)
            {
                dsDesc.DepthComparison = Comparison.Less;
            }
            else if (iState == 1)
            {
                dsDesc.DepthComparison = Comparison.Always;
            }
            dsDesc.DepthWriteMask = DepthWriteMask.All;
            dsDesc.IsDepthEnabled = true;
            using (D3D11.DepthStencilState dsState = new D3D11.DepthStencilState(device, dsDesc))
            {// the pipeline keeps its own reference to the bound state, so this one is released
                device.ImmediateContext.OutputMerger.DepthStencilState = dsState;
            }
        }

        /// <summary>
        /// Marks the targets stale and draws at once, so the new size shows without waiting for a
        /// paint.
        /// </summary>
        private void MySizeChanged()
        {
            userResized = true;
            Render();
        }
        private void MyPaint()
        {
            Render();
        }

        /// <summary>
        /// Tab switches the hover pick to another solid under the last mouse position: the nearest
        /// one that is not the current TempSolid. Candidates come from a bounding-sphere test in
        /// screen space, then each candidate's triangles go through the screen-space
        /// IfRayTriangleIntersect. Nothing happens unless something is already hovered. ifTabDown
        /// is set so MyLostFocus can take focus back after WinForms moves it on Tab.
        /// </summary>
        private void MyPreviewKeyDown(System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Tab)
            {
                ifTabDown = true;
                if (TempSolid != null)
                {
                    // Pixels to normalized screen coordinates with x to the right and y up: with
                    // Width 1500, x 750 gives 0; with Height 800, y 200 gives 0.5.
                    float mouseNormX = 2.0f * mouseLastX / this.Width - 1.0f;
                    float mouseNormY = -2.0f * mouseLastY / this.Height + 1.0f;
                    List<EB3DDB.Solid> MatchSolids = new List<EB3DDB.Solid>();
                    for (int i = 0; i < Solids.Count; i++)
                    {
                        // The transformed x and y are divided by the transformed z, and the radius
                        // is scaled by 1 / (z · tan(viewAng / 2)) into a screen half-size; a solid
                        // is a candidate when the square of that half-size around its centre
                        // contains the cursor.
                        Vector4 cPt = Vector3.Transform(Solids[i].Center, viewProj);
                        float xx1 = cPt.X / cPt.Z;
                        float yy1 = cPt.Y / cPt.Z;
                        float r1 = Solids[i].Radius / cPt.Z / (float)Math.Tan(viewAng / 2.0);
                        if (xx1 + r1 >= mouseNormX && xx1 - r1 <= mouseNormX && yy1 + r1 >= mouseNormY && yy1 - r1 <= mouseNormY)
                        {
                            MatchSolids.Add(Solids[i]);
                        }
                    }
                    if (MatchSolids.Count > 0)
                    {
                        // minT starts beyond any depth; minI and iTest index into MatchSolids.
                        double minT = 1e50;
                        int minI = 0;
                        int iTest = 0;
                        Boolean IfMatch = false;
                        foreach (EB3DDB.Solid sd in MatchSolids)
                        {
                            // iTest still advances for the skipped solid, so minI stays aligned
                            // with MatchSolids: with [current, B, C], B is index 1.
                            if (TempSolid.id == sd.id)  //跳过当前已拾取的对象
                            {
                                iTest++;
                                continue;
                            }
                            // Six Vector4 per triangle, with positions at offsets 0, 2 and 4 and
                            // normals between them.
                            for (int m = 0; m < sd.verticesF.Length / 6; m++)
                            {
                                Vector3 A = new Vector3(sd.verticesF[6 * m].X, sd.verticesF[6 * m].Y, sd.verticesF[6 * m].Z);
                                Vector3 B = new Vector3(sd.verticesF[6 * m + 2].X, sd.verticesF[6 * m + 2].Y, sd.verticesF[6 * m + 2].Z);
                                Vector3 C = new Vector3(sd.verticesF[6 * m + 4].X, sd.verticesF[6 * m + 4].Y, sd.verticesF[6 * m + 4].Z);
                                double t = 0.0;
                                // t receives the triangle's depth interpolated at the cursor; the
                                // smallest t over all candidates wins.
                                if (IfRayTriangleIntersect(mouseNormX, mouseNormY, A, B, C, ref t))
                                {
                                    IfMatch = true;
                                    if (t < minT)
                                    {
                                        minT = t;
                                        minI = iTest;
                                    }
                                }
                            }
                            iTest++;
                        }
                        if (IfMatch)
                        {
                            // verticesLT now refers to the solid's own verticesL array, and the
                            // old highlight buffer is replaced with one built from it.
                            TempSolid = MatchSolids[minI];
                            verticesLT = MatchSolids[minI].verticesL;
                            if (verticesBufferLT != null) { verticesBufferLT.Dispose(); }
                            if (verticesLT.Length != 0)
                            {
                                verticesBufferLT = D3D11.Buffer.Create(device, BindFlags.VertexBuffer, verticesLT);
                            }
                            Render();
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Ctrl and Shift state is kept on EbDb, where the mouse handlers read it; Escape clears
        /// the selection; Ctrl+1 to Ctrl+4 choose standard views. KeyData must equal the digit plus
        /// Control exactly, so Ctrl+Shift+1 matches none of them.
        /// </summary>
        private void MyKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.ControlKey) { EbDb.IfCtrlDown = true; }
            else if (e.KeyCode == System.Windows.Forms.Keys.ShiftKey) EbDb.IfShiftDown = true;
            else if (e.KeyCode == System.Windows.Forms.Keys.Escape) ClearSelectedSolid();
            else if (e.KeyData == (System.Windows.Forms.Keys.D1 | System.Windows.Forms.Keys.Control))
            {
                SetStanView(1);
            }
            else if (e.KeyData == (System.Windows.Forms.Keys.D2 | System.Windows.Forms.Keys.Control))
            {
                SetStanView(2);
            }
            else if (e.KeyData == (System.Windows.Forms.Keys.D3 | System.Windows.Forms.Keys.Control))
            {
                SetStanView(3);
            }
            else if (e.KeyData == (System.Windows.Forms.Keys.D4 | System.Windows.Forms.Keys.Control))
            {
                SetStanView(4);
            }
        }
        private void MyKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            // Only the release of a modifier clears its flag, as its press set it.
            if (e.KeyCode == System.Windows.Forms.Keys.ControlKey) { EbDb.IfCtrlDown = false; }
            else if (e.KeyCode == System.Windows.Forms.Keys.ShiftKey) EbDb.IfShiftDown = false;
        }

        /// <summary>
        /// After a Tab press the control takes focus back once and clears the flag, so Tab does not
        /// carry focus away from the 3D view.
        /// </summary>
        private void MyLostFocus(System.EventArgs e)
        {
            if (ifTabDown)
            {//按Tab触发关联拾取，失去焦点后，自动聚焦
                this.Focus();
                ifTabDown = false;
            }
        }
        private void MyGotFocus(System.EventArgs e)
        {
            Render();
        }

        private void MyMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {//中键回到全图
            if (e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                ZoomAll();
            }
        }

        /// <summary>
        /// Frames every solid: the view range is recomputed from Solids, the target moves to the
        /// box centre, and the camera is placed along the current viewing direction at a distance
        /// derived from the largest box extent. With no solids it resets to the default front
        /// camera instead. Either way it ends with a Render.
        /// </summary>
        public void ZoomAll()
        {
            //先计算边界信息
            CalViewRange();


            if (Solids.Count == 0)
            {
                CamPostion = new SharpDX.Vector3(0.0f, 0.0f, 1.0f);
                CamTarget = new SharpDX.Vector3(0.0f, 0.0f, 0.0f);
                CamUp = new SharpDX.Vector3(0.0f, -1.0f, 0.0f);
                // A fixed 10..1000 depth range is used here, and the zNear and zFar fields are
                // left as they were.
                proj = SharpDX.Matrix.PerspectiveFovLH(viewAng, this.Width / (float)this.Height, 10f, 1000f);
                view = SharpDX.Matrix.LookAtLH(CamPostion, CamTarget, CamUp);
                viewProj = SharpDX.Matrix.Multiply(view, proj);
            }
            else
            {
                //Solids有图元情况下
                float xlen = CamPostion.X - CamTarget.X;
                float ylen = CamPostion.Y - CamTarget.Y;
                float zlen = CamPostion.Z - CamTarget.Z;
                float plen = (float)Math.Sqrt(xlen * xlen + ylen * ylen + zlen * zlen);
                // Camera and target at the same point give no direction to keep, so the method
                // returns without framing or rendering.
                if (plen == 0) { return; }
                //CamPostion和CamTarget方向不变，都沿着中心点方向移动
                float xmid = (float)(viewRange[0] + viewRange[1]) / 2.0f;
                float ymid = (float)(viewRange[2] + viewRange[3]) / 2.0f;
                float zmid = (float)(viewRange[4] + viewRange[5]) / 2.0f;
                CamTarget = new SharpDX.Vector3(xmid, ymid, zmid);
                // zoomSc · π / viewAng / 5 is 3.2 at the default π/16 angle, so a model whose
                // largest extent is 10000 gives slen 32000, a camera 64000 from the centre, and
                // zFar 3,200,000.
                float slen = (float)(zoomSc * Math.PI / viewAng / 5.0) * (float)Math.Max(Math.Max(viewRange[1] - viewRange[0], viewRange[3] - viewRange[2]), viewRange[5] - viewRange[4]);
                // (xlen, ylen, zlen) / plen is the unit viewing direction, here scaled to 2 · slen
                // from the box centre.
                CamPostion = new SharpDX.Vector3(xmid + xlen * 2 * slen / plen, ymid + ylen * 2 * slen / plen, zmid + zlen * 2 * slen / plen);
                //更新zFar值
                zFar = 100.0f * slen;
                proj = SharpDX.Matrix.PerspectiveFovLH(viewAng, this.Width / (float)this.Height, zNear, zFar);
                view = SharpDX.Matrix.LookAtLH(CamPostion, CamTarget, CamUp);//将目标放在所有目标的中心
                viewProj = SharpDX.Matrix.Multiply(view, proj);
            }
            Render();

        }

        /// <summary>
        /// Sets a preset viewing direction and up vector with the target at the origin; ZoomAll
        /// then keeps that direction and moves the camera to frame the model. Values 1 to 5 are
        /// handled, and any other leaves the camera as it is and does not render.
        /// </summary>
        public void SetStanView(int vNum)
        {
            if (vNum == 1)
            {
                //前视图
                CamPostion = new Vector3(0.0f, 0.0f, 1.0f);
                CamTarget = new Vector3(0.0f, 0.0f, 0.0f);
                CamDir = new Vector3(0.0f, 0.0f, 1.0f);
                CamUp = new Vector3(0.0f, -1.0f, 0.0f);
                ZoomAll();
            }
            else if (vNum == 2)
            {
                //俯视图
                CamPostion = new Vector3(0.0f, 1.0f, 0.0f);
                CamTarget = new Vector3(0.0f, 0.0f, 0.0f);
                CamDir = new Vector3(0.0f, 1.0f, 0.0f);
                CamUp = new Vector3(0.0f, 0.0f, 1.0f);
                ZoomAll();
            }
            else if (vNum == 3)
            {
                //左视图
                CamPostion = new Vector3(-1.0f, 0.0f, 0.0f);
                CamTarget = new Vector3(0.0f, 0.0f, 0.0f);
                CamDir = new Vector3(-1.0f, 0.0f, 0.0f);
                CamUp = new Vector3(0.0f, 0.0f, 1.0f);
                ZoomAll();
            }
            else if (vNum == 4)
            {
                //轴侧图
                CamPostion = new Vector3(1.0f, 1.0f, 1.0f);
                // With the target at the origin, the normalized position doubles as CamDir; (1, 1,
                // 1) becomes about (0.577, 0.577, 0.577).
                CamPostion.Normalize();
                CamTarget = new Vector3(0.0f, 0.0f, 0.0f);
                CamDir = CamPostion;
                // The up vector need not be perpendicular to the viewing direction, since LookAtLH
                // derives orthogonal axes from it; it must only not be parallel.
                CamUp = new Vector3(-1.0f, -1.0f, 1.0f);
                CamUp.Normalize();
                ZoomAll();
            }
            else if (vNum == 5)
            {
                //地板视图
                CamPostion = new Vector3(0.4f, 1.0f, 0.5f);
                CamPostion.Normalize();
                CamTarget = new Vector3(0.0f, 0.0f, 0.0f);
                CamDir = CamPostion;
                CamUp = new Vector3(-0.4f, -1.0f, 2.32f);
                CamUp.Normalize();
                ZoomAll();
            }
        }

        /// <summary>
        /// The right button starts orbiting. The middle button starts panning, or orbiting when
        /// Ctrl or Shift is held. The left button either acts on the hovered solid or starts a drag
        /// box; on a hovered solid, Ctrl adds it, Shift removes it, and a plain click makes it the
        /// only selection.
        /// </summary>
        private void MyMouseDown(System.Windows.Forms.MouseEventArgs e)
        {

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                mouseLastX = e.X;
                mouseLastY = e.Y;
                isRotateByMouse = true;
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                mouseLastX = e.X;
                mouseLastY = e.Y;
                if (EbDb.IfCtrlDown || EbDb.IfShiftDown)
                {
                    isRotateByMouse = true;
                }
                else
                {
                    isMoveByMouse = true;
                    // Pan speed is fixed at press time from the current camera distance, so it
                    // stays constant during one drag.
                    SetMoveFactor();
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.NoMove2D;

                }

            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // A hovered solid takes priority over starting a box.
                if (TempSolid != null)
                {
                    if (EbDb.IfCtrlDown)
                    {
                        // The Contains guard keeps SetSolidSeletState from adding the same element
                        // to EleUserSels a second time.
                        if (!SelectedSolid.Contains(TempSolid))
                        {
                            SetSolidSeletState(TempSolid, true);
                            EbDb.UIReDrawAll(true);
                            SelectedSolid.Add(TempSolid);
                            RenewSelectedSolidBuffer();
                        }

                    }
                    else if (EbDb.IfShiftDown)
                    {
                        if (SelectedSolid.Contains(TempSolid))
                        {
                            SetSolidSeletState(TempSolid, false);
                            EbDb.UIReDrawAll(true);
                            SelectedSolid.Remove(TempSolid);
                            RenewSelectedSolidBuffer();
                        }
                    }
                    else
                    {
                        // A plain click replaces the selection: the old one is cleared as a plain
                        // click on empty space clears it, elements and EleUserSels included.
                        ClearSelectedSolid();

                        SetSolidSeletState(TempSolid, true);
                        EbDb.UIReDrawAll(true);
                        SelectedSolid.Add(TempSolid);
                        RenewSelectedSolidBuffer();
                    }
                }
                else
                {
                    // Without a modifier, a left press on empty space drops the selection before
                    // the box starts.
                    if (!EbDb.IfCtrlDown && !EbDb.IfShiftDown)
                    {
                        //在当前位置点击鼠标左键取消之前的框选
                        if (SelectedSolid.Count > 0)
                        {//如果有框选出的物体，那么左键应该是取消选择
                            ClearSelectedSolid();
                        }
                    }
                    //默认框选操作
                    ifMouseLeftDown = true;
                    // Box anchor; MyMouseMove keeps these values fixed while the left button is
                    // down.
                    mouseLastX = e.X;
                    mouseLastY = e.Y;

                    //决定待选的物体
                    if (EbDb.IfShiftDown)
                    {
                        // With Shift only selected solids can be boxed, and MyMouseUp removes them
                        // from the selection.
                        BoxSelSolid.Clear();
                        BoxSelSolid.AddRange(SelectedSolid);
                    }
                    else
                    {
                        // Otherwise only unselected solids can be boxed, so MyMouseUp can add them
                        // without duplicating entries.
                        BoxSelSolid.Clear();
                        BoxSelSolid.AddRange(Solids);
                        if (SelectedSolid.Count > 0)
                        {
                            foreach (EB3DDB.Solid sd in SelectedSolid)
                            {
                                BoxSelSolid.Remove(sd);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Ends whatever drag the released button began. A left release commits a box only when a
        /// box outline exists; MyMouseMove creates it on the first move with the button down, so a
        /// click without movement commits nothing.
        /// </summary>
        private void MyMouseUp(System.Windows.Forms.MouseEventArgs e)
        {

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                isRotateByMouse = false;
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                isMoveByMouse = false;
                isRotateByMouse = false;
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ifMouseLeftDown = false;
                if (verticesBufferLBS != null)
                {
                    verticesLBS = null;
                    verticesBufferLBS.Dispose();
                    verticesBufferLBS = null;
                    // Shift removes the boxed solids from the selection and otherwise they are
                    // added; BoxSelSolid, built at mouse down, makes removed ones already selected
                    // and added ones not yet selected.
                    if (EbDb.IfShiftDown)
                    {
                        foreach (EB3DDB.Solid sd in TempSolids)
                        {
                            SetSolidSeletState(sd, false);
                            SelectedSolid.Remove(sd);
                        }
                    }
                    else
                    {

                        foreach (EB3DDB.Solid sd in TempSolids)
                        {
                            SetSolidSeletState(sd, true);
                            SelectedSolid.Add(sd);
                        }
                    }
                    // Redrawn once for the whole batch, after every boxed solid has been flagged.
                    EbDb.UIReDrawAll(true);
                    TempSolids.Clear();//需要同时清理，不然会有RenewSolidBuffer和RenewTempSolidsBuffer顺序差异问题，
                    RenewTempSolidsBuffer();
                    RenewSelectedSolidBuffer();
                }

            }
        }

        /// <summary>
        /// Finds the model element behind a solid, sets its IfBeSel flag, and adds it to or removes
        /// it from EbDb.EleUserSels. idType picks the collection: 0 beams, 1 plates, 2 columns, 3
        /// walls, 4 stairs, 5 details. The element must match both floorId and id, except stairs,
        /// which are matched by id on every floor. Any other idType changes no element but still
        /// updates the connection-point switch.
        /// </summary>
        private void SetSolidSeletState(EB3DDB.Solid sd, Boolean bl)
        {
            if (sd.idType == 0)
            {
                foreach (GuiDB.GuiFloor f in EbDb.GProject.GFloors)
                {
                    if (f.UniqueId == sd.floorId)
                    {
                        foreach (GuiDB.GuiBeam be in f.GBeams)
                        {
                            if (be.UniqueId == sd.id)
                            {
                                be.IfBeSel = bl;
                                if (bl)
                                {
                                    EbDb.EleUserSels.Add(be);
                                }
                                else
                                {
                                    EbDb.EleUserSels.Remove(be);
                                }
                            }
                        }
                    }
                }
            }
            else if (sd.idType == 1)
            {
                foreach (GuiDB.GuiFloor f in EbDb.GProject.GFloors)
                {
                    if (f.UniqueId == sd.floorId)
                    {
                        foreach (GuiDB.GuiPlate pt in f.GPlates)
                        {
                            if (pt.UniqueId == sd.id)
                            {
                                pt.IfBeSel = bl;
                                if (bl)
                                {
                                    EbDb.EleUserSels.Add(pt);
                                }
                                else
                                {
                                    EbDb.EleUserSels.Remove(pt);
                                }
                            }
                        }
                    }
                }
            }
            else if (sd.idType == 2)
            {
                foreach (GuiDB.GuiFloor f in EbDb.GProject.GFloors)
                {
                    if (f.UniqueId == sd.floorId)
                    {
                        foreach (GuiDB.GuiColumn cl in f.GColumns)
                        {
                            if (cl.UniqueId == sd.id)
                            {
                                cl.IfBeSel = bl;
                                if (bl)
                                {
                                    EbDb.EleUserSels.Add(cl);
                                }
                                else
                                {
                                    EbDb.EleUserSels.Remove(cl);
                                }
                            }
                        }
                    }
                }
            }
            else if (sd.idType == 3)
            {
                foreach (GuiDB.GuiFloor f in EbDb.GProject.GFloors)
                {
                    if (f.UniqueId == sd.floorId)
                    {
                        foreach (GuiDB.GuiWall wl in f.GWalls)
                        {
                            if (wl.UniqueId == sd.id)
                            {
                                wl.IfBeSel = bl;
                                if (bl)
                                {
                                    EbDb.EleUserSels.Add(wl);
                                }
                                else
                                {
                                    EbDb.EleUserSels.Remove(wl);
                                }
                            }
                        }
                    }
                }
            }
            else if (sd.idType == 4)
            {
                foreach (GuiDB.GuiFloor f in EbDb.GProject.GFloors)
                {
                    foreach (GuiDB.GuiStair sr in f.GStairs)
                    {
                        if (sr.UniqueId == sd.id)
                        {
                            sr.IfBeSel = bl;
                            if (bl)
                            {
                                EbDb.EleUserSels.Add(sr);
                            }
                            else
                            {
                                EbDb.EleUserSels.Remove(sr);
                            }
                        }
                    }
                }
            }
            else if (sd.idType == 5)
            {
                foreach (GuiDB.GuiFloor f in EbDb.GProject.GFloors)
                {
                    if (f.UniqueId == sd.floorId)
                    {
                        foreach (GuiDB.GuiDetail dt in f.GDetails)
                        {
                            if (dt.UniqueId == sd.id)
                            {
                                dt.IfBeSel = bl;
                                if (bl)
                                {
                                    EbDb.EleUserSels.Add(dt);
                                }
                                else
                                {
                                    EbDb.EleUserSels.Remove(dt);
                                }
                            }
                        }
                    }
                }
            }
            // Connection points show only for a selection of 1 up to CPtShowLimit elements; if the
            // limit were 5, a sixth selected element hides them, and an empty selection hides them
            // too.
            if (EbDb.EleUserSels.Count > 0 && EbDb.EleUserSels.Count <= EbDb.CPtShowLimit)
            {
                DbElement.IfShowConPt = true;
            }
            else
            {
                DbElement.IfShowConPt = false;
            }
        }

        /// <summary>
        /// Handles, in priority order, box dragging, orbiting, panning and, with no button action,
        /// hover picking. Each mode ends in Render whenever the picture changes.
        /// </summary>
        private void MyMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (ifMouseLeftDown)
            {
                //计算选框像素
                float l1 = 2.0f * mouseLastX / this.Width - 1.0f;
                // Box corners from the press point and the current point, in normalized screen
                // coordinates at z 1 and w 1.
                float t1 = -2.0f * mouseLastY / this.Height + 1.0f;
                float r1 = 2.0f * e.X / this.Width - 1.0f;
                float b1 = -2.0f * e.Y / this.Height + 1.0f;
                Vector4 p1 = new Vector4(l1, t1, 1.0f, 1.0f);
                Vector4 p2 = new Vector4(r1, t1, 1.0f, 1.0f);
                Vector4 p3 = new Vector4(r1, b1, 1.0f, 1.0f);
                Vector4 p4 = new Vector4(l1, b1, 1.0f, 1.0f);
                // Eight points make four segments, p1→p2→p3→p4→p1, which the line list draws as
                // the box outline.
                verticesLBS = new Vector4[]{
                p1, p2, p2, p3, p3, p4,p4,p1
            };

                //决定框选方向
                Boolean ifLTtoRB = true;
                // Dragging rightwards gives a window box that takes only solids lying inside it,
                // and dragging leftwards a crossing box that also takes solids it touches; after
                // the swaps l1 < r1 and t1 ≤ b1, so t1 is the lower edge. The vertical drag
                // direction does not affect the mode.
                Single temp = l1;
                if (r1 < l1) { l1 = r1; r1 = temp; ifLTtoRB = false; }
                temp = t1;
                if (b1 < t1) { t1 = b1; b1 = temp; }


                TempSolids.Clear();
                if (ifLTtoRB)
                {
                    for (int i = 0; i < BoxSelSolid.Count; i++)
                    {
                        Vector4 cPt = Vector3.Transform(BoxSelSolid[i].Center, viewProj);
                        float xx1 = cPt.X / cPt.Z;
                        float yy1 = cPt.Y / cPt.Z;
                        // The same bounding-sphere pre-test as hover picking, here against the
                        // whole box.
                        float rad1 = BoxSelSolid[i].Radius / cPt.Z / (float)Math.Tan(viewAng / 2.0);
                        if (xx1 + rad1 >= l1 && xx1 - rad1 <= r1 && yy1 + rad1 >= t1 && yy1 - rad1 <= b1)
                        {//初步判断可能处于范围内
                            Boolean ifAllInVolume = true;
                            // Window mode: among solids passing the pre-test, one is taken only if
                            // the first endpoint of every edge segment projects inside the box; a
                            // single point outside rejects it.
                            for (int j = 0; j < BoxSelSolid[i].verticesL.Length / 2; j++)
                            {
                                Vector4 pPtA = Vector4.Transform(BoxSelSolid[i].verticesL[j * 2], viewProj);
                                float tpX = pPtA.X / pPtA.Z;
                                float tpY = pPtA.Y / pPtA.Z;
                                if (tpX >= l1 && tpX <= r1 && tpY >= t1 && tpY <= b1)
                                {
                                }
                                else
                                {
                                    ifAllInVolume = false;
                                    break;
                                }
                            }
                            if (ifAllInVolume)
                            {
                                TempSolids.Add(BoxSelSolid[i]);
                            }
                        }
                    }
                }
                else
                {
                    // Crossing mode: among solids passing the pre-test, one is taken as soon as an
                    // edge segment has an endpoint inside the box or crosses one of its four
                    // sides; ifInVolume becoming false marks such a hit.
                    for (int i = 0; i < BoxSelSolid.Count; i++)
                    {
                        Vector4 cPt = Vector3.Transform(BoxSelSolid[i].Center, viewProj);
                        float xx1 = cPt.X / cPt.Z;
                        float yy1 = cPt.Y / cPt.Z;
                        float rad1 = BoxSelSolid[i].Radius / cPt.Z / (float)Math.Tan(viewAng / 2.0);
                        if (xx1 + rad1 >= l1 && xx1 - rad1 <= r1 && yy1 + rad1 >= t1 && yy1 - rad1 <= b1)
                        {//初步判断可能处于范围内
                            Boolean ifInVolume = true;
                            for (int j = 0; j < BoxSelSolid[i].verticesL.Length / 2; j++)
                            {
                                Vector4 pPtA = Vector4.Transform(BoxSelSolid[i].verticesL[j * 2], viewProj);
                                float tpX = pPtA.X / pPtA.Z;
                                float tpY = pPtA.Y / pPtA.Z;
                                if (tpX >= l1 && tpX <= r1 && tpY >= t1 && tpY <= b1)
                                {
                                    ifInVolume = false;
                                    break;
                                }
                                Vector4 pPtB = Vector4.Transform(BoxSelSolid[i].verticesL[j * 2 + 1], viewProj);
                                float tpX1 = pPtB.X / pPtB.Z;
                                float tpY1 = pPtB.Y / pPtB.Z;
                                if (tpX1 >= l1 && tpX1 <= r1 && tpY1 >= t1 && tpY1 <= b1)
                                {
                                    ifInVolume = false;
                                    break;
                                }
                                // The side tests solve the segment's line at x = l1 or r1 and
                                // check y against the box, or at y = t1 or b1 and check x; the
                                // 1e-8 guard skips segments with no extent along that axis.
                                // Example: segment (-0.5, 0) to (0.5, 0) against l1 -0.1, r1 0.1,
                                // t1 -0.2, b1 0.2 meets x = -0.1 at y 0, a hit.
                                if ((l1 >= tpX && l1 <= tpX1 || l1 >= tpX1 && l1 <= tpX) && Math.Abs(tpX - tpX1) > 1e-8)
                                {
                                    double newY = (tpY1 - tpY) / (tpX1 - tpX) * (l1 - tpX) + tpY;
                                    if (newY >= t1 && newY <= b1)
                                    {
                                        ifInVolume = false;
                                        break;
                                    }
                                }
                                if ((r1 >= tpX && r1 <= tpX1 || r1 >= tpX1 && r1 <= tpX) && Math.Abs(tpX - tpX1) > 1e-8)
                                {
                                    double newY = (tpY1 - tpY) / (tpX1 - tpX) * (r1 - tpX) + tpY;
                                    if (newY >= t1 && newY <= b1)
                                    {
                                        ifInVolume = false;
                                        break;
                                    }
                                }
                                if ((t1 >= tpY && t1 <= tpY1 || t1 >= tpY1 && t1 <= tpY) && Math.Abs(tpY - tpY1) > 1e-8)
                                {
                                    double newX = (tpX1 - tpX) / (tpY1 - tpY) * (t1 - tpY) + tpX;
                                    if (newX >= l1 && newX <= r1)
                                    {
                                        ifInVolume = false;
                                        break;
                                    }
                                }
                                if ((b1 >= tpY && b1 <= tpY1 || b1 >= tpY1 && b1 <= tpY) && Math.Abs(tpY - tpY1) > 1e-8)
                                {
                                    double newX = (tpX1 - tpX) / (tpY1 - tpY) * (b1 - tpY) + tpX;
                                    if (newX >= l1 && newX <= r1)
                                    {
                                        ifInVolume = false;
                                        break;
                                    }
                                }
                            }
                            if (!ifInVolume)
                            {
                                TempSolids.Add(BoxSelSolid[i]);
                            }
                        }
                    }
                }


                // Puts the boxed candidates into the highlight array and buffer; while the box is
                // open this replaces any hover highlight.
                RenewTempSolidsBuffer();//更新当前框选的Solid列表，处理TempSolid

                if (verticesBufferLBS != null) { verticesBufferLBS.Dispose(); }
                if (verticesLBS.Length != 0)
                {
                    verticesBufferLBS = D3D11.Buffer.Create(device, BindFlags.VertexBuffer, verticesLBS);
                }
                Render();
                return;
            }
            else if (isRotateByMouse)
            {
                // The orbit centre is the target, or the mean centre of the selected solids when
                // there is a selection.
                Vector3 newRotCenter = CamTarget;
                if (SelectedSolid.Count > 0)
                {
                    newRotCenter = new Vector3(0.0f, 0.0f, 0.0f);
                    foreach (EB3DDB.Solid sd in SelectedSolid)
                    {
                        newRotCenter += sd.Center;
                    }
                    newRotCenter /= SelectedSolid.Count;
                }

                //先把摄像机移到旋转中心，然后旋转，然后还原
                CamPostion = Vector3.Subtract(CamPostion, newRotCenter);
                // A vertical drag tilts about the camera's right axis, the first column of view
                // (M11, M21, M31), by 2 · dy / Height radians; 40 pixels on an 800-pixel control
                // turn 0.1 rad.
                float flyAng = 2.0f * (e.Y - mouseLastY) / this.Height;
                CamPostion = Vector3.Transform(CamPostion, Matrix3x3.RotationAxis(new Vector3(view.M11, view.M21, view.M31), flyAng));
                CamUp = Vector3.Transform(CamUp, Matrix3x3.RotationAxis(new Vector3(view.M11, view.M21, view.M31), flyAng));
                // A horizontal drag turns about world Z by 2 · dx / Width radians, after which the
                // position is shifted back from the orbit centre.
                float angZ = 2.0f * (e.X - mouseLastX) / this.Width;
                CamPostion = Vector3.Transform(CamPostion, Matrix3x3.RotationZ(angZ)) + newRotCenter;
                CamUp = Vector3.Transform(CamUp, Matrix3x3.RotationZ(angZ));

                // Orbiting about the selection turns the target with the camera; orbiting about
                // the target itself leaves the target in place.
                if (SelectedSolid.Count > 0)
                {
                    CamTarget = Vector3.Subtract(CamTarget, newRotCenter);
                    CamTarget = Vector3.Transform(CamTarget, Matrix3x3.RotationAxis(new Vector3(view.M11, view.M21, view.M31), flyAng));
                    CamTarget = Vector3.Transform(CamTarget, Matrix3x3.RotationZ(angZ)) + newRotCenter;
                }


                view = SharpDX.Matrix.LookAtLH(CamPostion, CamTarget, CamUp);
                viewProj = SharpDX.Matrix.Multiply(view, proj);
                mouseLastX = e.X;
                mouseLastY = e.Y;

                // Kept as the unit vector from target to camera, which Render uses as the face
                // light direction.
                CamDir = Vector3.Normalize(Vector3.Subtract(CamPostion, CamTarget));
                Render();

            }
            else if (isMoveByMouse)
            {
                // Target and camera move by the same vector, dx along the camera's right axis
                // (first column of view) and dy along its up axis (second column), scaled by
                // moveFactorX and moveFactorY, so view direction and distance stay unchanged.
                CamTarget.X += -((e.X - mouseLastX) * view.M11 * moveFactorX - (e.Y - mouseLastY) * view.M12 * moveFactorY);//水平和垂直靠这两项
                CamTarget.Y += -((e.X - mouseLastX) * view.M21 * moveFactorX - (e.Y - mouseLastY) * view.M22 * moveFactorY);//水平和垂直靠这两项
                CamTarget.Z += -((e.X - mouseLastX) * view.M31 * moveFactorX - (e.Y - mouseLastY) * view.M32 * moveFactorY);//水平和垂直靠这两项

                CamPostion.X += -((e.X - mouseLastX) * view.M11 * moveFactorX - (e.Y - mouseLastY) * view.M12 * moveFactorY);//水平和垂直靠这两项
                CamPostion.Y += -((e.X - mouseLastX) * view.M21 * moveFactorX - (e.Y - mouseLastY) * view.M22 * moveFactorY);//水平和垂直靠这两项
                CamPostion.Z += -((e.X - mouseLastX) * view.M31 * moveFactorX - (e.Y - mouseLastY) * view.M32 * moveFactorY);//水平和垂直靠这两项

                view = SharpDX.Matrix.LookAtLH(CamPostion, CamTarget, CamUp);
                viewProj = SharpDX.Matrix.Multiply(view, proj);
                mouseLastX = e.X;
                mouseLastY = e.Y;
                Render();
            }
            else
            {
                //拾取

                float mouseNormX = 2.0f * e.X / this.Width - 1.0f;
                // Hover picking uses the same sphere pre-test and screen-space triangle test as
                // Tab, without skipping the current solid; the nearest hit becomes TempSolid and
                // its edges are highlighted.
                float mouseNormY = -2.0f * e.Y / this.Height + 1.0f;
                List<EB3DDB.Solid> MatchSolids = new List<EB3DDB.Solid>();
                for (int i = 0; i < Solids.Count; i++)
                {
                    Vector4 cPt = Vector3.Transform(Solids[i].Center, viewProj);
                    float xx1 = cPt.X / cPt.Z;
                    float yy1 = cPt.Y / cPt.Z;
                    float r1 = Solids[i].Radius / cPt.Z / (float)Math.Tan(viewAng / 2.0);
                    if (xx1 + r1 >= mouseNormX && xx1 - r1 <= mouseNormX && yy1 + r1 >= mouseNormY && yy1 - r1 <= mouseNormY)
                    {
                        MatchSolids.Add(Solids[i]);
                    }
                }
                if (MatchSolids.Count > 0)
                {
                    double minT = 1e50;
                    int minI = 0;
                    int iTest = 0;
                    Boolean IfMatch = false;
                    foreach (EB3DDB.Solid sd in MatchSolids)
                    {
                        for (int m = 0; m < sd.verticesF.Length / 6; m++)
                        {
                            Vector3 A = new Vector3(sd.verticesF[6 * m].X, sd.verticesF[6 * m].Y, sd.verticesF[6 * m].Z);
                            Vector3 B = new Vector3(sd.verticesF[6 * m + 2].X, sd.verticesF[6 * m + 2].Y, sd.verticesF[6 * m + 2].Z);
                            Vector3 C = new Vector3(sd.verticesF[6 * m + 4].X, sd.verticesF[6 * m + 4].Y, sd.verticesF[6 * m + 4].Z);
                            double t = 0.0;
                            if (IfRayTriangleIntersect(mouseNormX, mouseNormY, A, B, C, ref t))
                            {
                                IfMatch = true;
                                if (t < minT)
                                {
                                    minT = t;
                                    minI = iTest;
                                }
                            }
                        }
                        iTest++;
                    }
                    if (IfMatch)
                    {
                        TempSolid = MatchSolids[minI];
                        verticesLT = MatchSolids[minI].verticesL;
                        if (verticesBufferLT != null) { verticesBufferLT.Dispose(); }
                        if (verticesLT.Length != 0)
                        {
                            verticesBufferLT = D3D11.Buffer.Create(device, BindFlags.VertexBuffer, verticesLT);
                        }
                        Render();
                    }
                    else
                    {

                        // A miss clears the hover and redraws only if something was hovered, so
                        // moves over empty space do not render each time.
                        if (TempSolid != null)
                        {
                            TempSolid = null;
                            verticesLT = null;
                            Render();
                        }


                    }
                }
                else
                {

                    // No candidate at all is handled like a miss.
                    if (TempSolid != null)
                    {
                        TempSolid = null;
                        verticesLT = null;
                        Render();
                    }


                }


            }
            // Updated last on every path but the box drag, which returns above so that the box's
            // first corner stays where the button went down; the next move's delta and
            // Tab-picking use this position.
            mouseLastX = e.X;
            mouseLastY = e.Y;
        }
        /// <summary>
        /// Wheel zoom, ignored while a box is being dragged. A positive delta brings the camera
        /// closer by scaleFactorIn and a negative one moves it away by scaleFactorOut. With a
        /// hovered solid the zoom is centred on the point of it under the cursor, otherwise on the
        /// target.
        /// </summary>
        private void MyMouseWheel(System.Windows.Forms.MouseEventArgs e)
        {
            if (ifMouseLeftDown)
            {

            }
            else
            {
                //缩小时，实际是物体距离摄像机等效的远了
                float sc = 1.0f;
                if (e.Delta > 0)
                {
                    sc = scaleFactorIn;
                }
                else if (e.Delta < 0)
                {
                    sc = scaleFactorOut;
                }

                if (TempSolid != null)
                {
                    //以鼠标拾取到的图元表面点为中心缩放
                    Vector3 nearpoint;
                    // A point on the cursor's ray in view space: x widened by the aspect ratio, y
                    // unchanged, and z = 1 / tan(viewAng / 2), the depth at which the visible
                    // half-height is exactly 1.
                    nearpoint.X = (2.0f * e.X / this.Width - 1.0f) * this.Width / this.Height;
                    nearpoint.Y = -2.0f * e.Y / this.Height + 1.0f;
                    nearpoint.Z = 1.0f / (float)Math.Tan(viewAng / 2.0f);
                    Matrix view1 = view;
                    view1.Invert();
                    // The inverse view carries the point into world space; the ray runs from the
                    // camera through it.
                    Vector4 PGridTrans = Vector3.Transform(nearpoint, view1);

                    Vector3 newRotCenter = new Vector3(PGridTrans.X, PGridTrans.Y, PGridTrans.Z);
                    Vector3 dirRay = Vector3.Subtract(newRotCenter, CamPostion);
                    dirRay.Normalize();

                    double minT = 1e50;
                    Boolean IfMatchRayBox = false;
                    Vector3 matchPoint = new Vector3();
                    //打中物体的离缩放中心最近的那个面

                    for (int m = 0; m < TempSolid.verticesF.Length / 6; m++)
                    {
                        Vector3 A = new Vector3(TempSolid.verticesF[6 * m].X, TempSolid.verticesF[6 * m].Y, TempSolid.verticesF[6 * m].Z);
                        Vector3 B = new Vector3(TempSolid.verticesF[6 * m + 2].X, TempSolid.verticesF[6 * m + 2].Y, TempSolid.verticesF[6 * m + 2].Z);
                        Vector3 C = new Vector3(TempSolid.verticesF[6 * m + 4].X, TempSolid.verticesF[6 * m + 4].Y, TempSolid.verticesF[6 * m + 4].Z);
                        double t = 0.0;
                        Vector3 intersectPoint;
                        // RayIntersectTriangle casts from that point along the ray; the nearest
                        // triangle hit on the hovered solid becomes the zoom anchor.
                        if (RayIntersectTriangle(newRotCenter, dirRay, A, B, C, out intersectPoint, ref t))
                        {
                            IfMatchRayBox = true;
                            if (t < minT)
                            {
                                minT = t;
                                matchPoint = intersectPoint;
                            }
                        }
                    }
                    //射线未打中物体，那么用物体中心缩放
                    if (!IfMatchRayBox)
                    {
                        // With no triangle hit, the solid's centre serves as the anchor.
                        matchPoint = TempSolid.Center;
                    }
                    // Target and camera are both scaled about the anchor, so the anchor keeps its
                    // place on screen: a camera 1000 from it moves to 909.09 after one notch in.
                    CamTarget = Vector3.Subtract(CamTarget, matchPoint);
                    CamTarget = matchPoint + Vector3.Multiply(CamTarget, sc);
                    CamPostion = Vector3.Subtract(CamPostion, matchPoint);
                    CamPostion = matchPoint + Vector3.Multiply(CamPostion, sc);
                    view = SharpDX.Matrix.LookAtLH(CamPostion, CamTarget, CamUp);
                    viewProj = SharpDX.Matrix.Multiply(view, proj);
                }
                else
                {
                    // Without a hovered solid only the camera's distance to the target changes, by
                    // the factor sc.
                    CamPostion = Vector3.Subtract(CamPostion, CamTarget);
                    CamPostion = Vector3.Multiply(CamPostion, sc);
                    CamPostion = Vector3.Add(CamPostion, CamTarget);
                    view = SharpDX.Matrix.LookAtLH(CamPostion, CamTarget, CamUp);//不改变当前target点的情况，修改CamPostion的距离等价于缩放图面
                    viewProj = SharpDX.Matrix.Multiply(view, proj);
                }

                Render();
            }

        }

        /// <summary>
        /// Taking focus here lets wheel and key events reach the control as soon as the mouse is
        /// over it.
        /// </summary>
        private void MyMouseEnter(System.EventArgs e)
        {
            this.Focus();
            Render();
        }


        /// <summary>
        /// World units per pixel at the target distance: the visible height there is 2 · d ·
        /// tan(viewAng / 2), divided by the pixel height. With d 64000 and Height 800 this is about
        /// 15.76 units per pixel, so the dragged point follows the cursor. Both factors use Height,
        /// as pixels are square.
        /// </summary>
        public void SetMoveFactor()
        {
            SharpDX.Vector3 dirCam = SharpDX.Vector3.Subtract(CamPostion, CamTarget);
            float lenCam = dirCam.Length();
            moveFactorX = lenCam * (float)Math.Tan(viewAng / 2.0) * 2 / this.Height;
            moveFactorY = lenCam * (float)Math.Tan(viewAng / 2.0) * 2 / this.Height;
        }

        /// <summary>
        /// Rebuilds the face and edge arrays and buffers from all solids in two passes, counting
        /// sizes first and then copying. ifRender false lets the Load methods rebuild several
        /// buffers and leave drawing to their caller.
        /// </summary>
        public void RenewSolidBuffer(bool ifRender=true)
        {
            int finum = 0;
            int lnum = 0;
            foreach (EB3DDB.Solid sd in Solids)
            {
                finum += sd.verticesF.Length;
                if (sd.IfDrawLine)
                {//决定边缘是否绘制仅在此处判断
                    lnum += sd.verticesL.Length;
                }
            }
            //重新生成顶点
            verticesF = new Vector4[finum];
            int finum1 = 0;
            foreach (EB3DDB.Solid sd in Solids)
            {
                foreach (Vector4 vt in sd.verticesF)
                {
                    verticesF[finum1] = vt;
                    finum1++;
                }
            }
            verticesL = new Vector4[lnum];
            int finum2 = 0;
            foreach (EB3DDB.Solid sd in Solids)
            {
                if (sd.IfDrawLine)
                {
                    foreach (Vector4 vt in sd.verticesL)
                    {
                        verticesL[finum2] = vt;
                        finum2++;
                    }
                }
            }

            // The old buffer is released before its replacement is created, so repeated reloads do
            // not pile up GPU buffers.
            if (verticesBufferF != null) { verticesBufferF.Dispose(); }
            if (verticesF.Length != 0)
            {
                verticesBufferF = D3D11.Buffer.Create(device, BindFlags.VertexBuffer, verticesF);
            }

            if (verticesBufferL != null) { verticesBufferL.Dispose(); }
            if (verticesL.Length != 0)
            {
                verticesBufferL = D3D11.Buffer.Create(device, BindFlags.VertexBuffer, verticesL);
            }
            if (ifRender)
            {
                Render();
            }
        }

        /// <summary>
        /// Rebuilds the selection overlay from SelectedSolid's edges; an empty selection sets the
        /// array to null so Render skips that pipeline.
        /// </summary>
        public void RenewSelectedSolidBuffer(bool ifRender = true)
        {
            if (SelectedSolid.Count > 0)
            {
                int lnum = 0;
                foreach (EB3DDB.Solid sd in SelectedSolid)
                {
                    lnum += sd.verticesL.Length;
                }

                verticesLS = new Vector4[lnum];
                int finum2 = 0;
                foreach (EB3DDB.Solid sd in SelectedSolid)
                {
                    for (int i = 0; i < sd.verticesL.Length; i++)
                    {
                        verticesLS[finum2] = sd.verticesL[i];
                        finum2++;
                    }
                }

                if (verticesBufferLS != null) { verticesBufferLS.Dispose(); }
                if (verticesLS.Length != 0)
                {
                    verticesBufferLS = D3D11.Buffer.Create(device, BindFlags.VertexBuffer, verticesLS);
                }
            }
            else
            {
                verticesLS = null;
                if (verticesBufferLS != null) { verticesBufferLS.Dispose(); }
            }
            if (ifRender)
            {
                Render();
            }
        }

        /// <summary>
        /// Rebuilds the highlight array and buffer from TempSolids; unlike the other Renew methods
        /// it always renders.
        /// </summary>
        public void RenewTempSolidsBuffer()
        {//框选后刷新数据
            if (TempSolids.Count > 0)
            {
                int lnum = 0;
                foreach (EB3DDB.Solid sd in TempSolids)
                {
                    lnum += sd.verticesL.Length;
                }

                verticesLT = new Vector4[lnum];
                int finum2 = 0;
                foreach (EB3DDB.Solid sd in TempSolids)
                {
                    for (int i = 0; i < sd.verticesL.Length; i++)
                    {
                        verticesLT[finum2] = sd.verticesL[i];
                        finum2++;
                    }
                }

                if (verticesBufferLT != null) { verticesBufferLT.Dispose(); }
                if (verticesLT.Length != 0)
                {
                    verticesBufferLT = D3D11.Buffer.Create(device, BindFlags.VertexBuffer, verticesLT);
                }
            }
            else
            {
                verticesLT = null;
                if (verticesBufferLT != null) { verticesBufferLT.Dispose(); }
            }
            Render();
        }

        /// <summary>
        /// Deselects every solid in SelectedSolid and drops the selection overlay, then always
        /// unmarks EbDb.EleUserSels, so those entries are cleared even when SelectedSolid is
        /// already empty.
        /// </summary>
        private void ClearSelectedSolid()
        {
            if (SelectedSolid.Count > 0)
            {
                foreach (EB3DDB.Solid sd in SelectedSolid)
                {
                    SetSolidSeletState(sd, false);
                }
                EbDb.UIReDrawAll(true);
                SelectedSolid.Clear();
                verticesLS = null;
                if (verticesBufferLS != null) { verticesBufferLS.Dispose(); }
                Render();
            }

            EbDb.UnSignUserSel(EbDb.EleUserSels);
            EbDb.UIReDrawAll(true);
        }

        /// <summary>
        /// 插入单个Solid
        /// </summary>
        /// <param name="sd"></param>
        public void AddSolid(EB3DDB.Solid sd)
        {
            // The range is widened before the add because CalViewRange(sd) seeds from sd while
            // Solids is still empty. Buffers are not rebuilt here; RenewSolidBuffer must follow
            // for the solid to appear.
            CalViewRange(sd);
            Solids.Add(sd);
        }

        /// <summary>
        /// 批量插入绘制物体，先计算边界信息，再插入
        /// </summary>
        /// <param name="sds"></param>
        public void AddSolid(List<EB3DDB.Solid> sds)
        {
            // As with the single-solid overload, the range is updated first and no buffers are
            // rebuilt.
            CalViewRange(sds);
            Solids.AddRange(sds);
        }

        /// <summary>
        /// Clearing and then recomputing restores the viewRange sentinels; the buffers keep the old
        /// geometry until RenewSolidBuffer runs.
        /// </summary>
        public void ClearSolid()
        {
            Solids.Clear();
            CalViewRange();
        }

        /// <summary>
        /// Recomputed from scratch, because removing a solid can shrink the range.
        /// </summary>
        public void RemoveSolid(EB3DDB.Solid sd)
        {
            Solids.Remove(sd);
            CalViewRange();
        }

        //根据添加情况迭代计算边界框，将所有物体框进去
        private void CalViewRange(EB3DDB.Solid sd)
        {
            // A null solid leaves the range unchanged.
            if (Object.Equals(sd, null)) { return; }
            // The first solid replaces the range outright, so sentinel or stale values never
            // survive into it.
            if (Solids.Count == 0)
            {//唯一性
                viewRange[0] = sd.minX;
                viewRange[1] = sd.maxX;
                viewRange[2] = sd.minY;
                viewRange[3] = sd.maxY;
                viewRange[4] = sd.minZ;
                viewRange[5] = sd.maxZ;
            }
            else
            {
                viewRange[0] = Math.Min(viewRange[0], sd.minX);
                viewRange[1] = Math.Max(viewRange[1], sd.maxX);
                viewRange[2] = Math.Min(viewRange[2], sd.minY);
                viewRange[3] = Math.Max(viewRange[3], sd.maxY);
                viewRange[4] = Math.Min(viewRange[4], sd.minZ);
                viewRange[5] = Math.Max(viewRange[5], sd.maxZ);
            }
        }

        /// <summary>
        /// Public range update that AddSolid(list) calls before appending; ZoomAll does not rely on
        /// it, since it recomputes with CalViewRange().
        /// </summary>
        public void CalViewRange(List<EB3DDB.Solid> sds)
        {
            if ((Object.Equals(sds, null)) || (sds.Count == 0)) return;
            if (Solids.Count == 0)
            {
                viewRange[0] = sds[0].minX;
                viewRange[1] = sds[0].maxX;
                viewRange[2] = sds[0].minY;
                viewRange[3] = sds[0].maxY;
                viewRange[4] = sds[0].minZ;
                viewRange[5] = sds[0].maxZ;
            }
            foreach (EB3DDB.Solid sd in Solids)
            {
                viewRange[0] = Math.Min(viewRange[0], sd.minX);
                viewRange[1] = Math.Max(viewRange[1], sd.maxX);
                viewRange[2] = Math.Min(viewRange[2], sd.minY);
                viewRange[3] = Math.Max(viewRange[3], sd.maxY);
                viewRange[4] = Math.Min(viewRange[4], sd.minZ);
                viewRange[5] = Math.Max(viewRange[5], sd.maxZ);
            }
        }

        /// <summary>
        /// Full recomputation from Solids; an empty list restores the sentinels, which ZoomAll
        /// never frames because it checks for an empty scene first.
        /// </summary>
        public void CalViewRange()
        {
            if (Solids.Count == 0)
            {
                viewRange = new double[] { 1e50, -1e50, 1e50, -1e50, 1e50, -1e50 };
            }
            else if (Solids.Count > 0)
            {
                viewRange[0] = Solids[0].minX;
                viewRange[1] = Solids[0].maxX;
                viewRange[2] = Solids[0].minY;
                viewRange[3] = Solids[0].maxY;
                viewRange[4] = Solids[0].minZ;
                viewRange[5] = Solids[0].maxZ;
                foreach (EB3DDB.Solid sd in Solids)
                {
                    viewRange[0] = Math.Min(viewRange[0], sd.minX);
                    viewRange[1] = Math.Max(viewRange[1], sd.maxX);
                    viewRange[2] = Math.Min(viewRange[2], sd.minY);
                    viewRange[3] = Math.Max(viewRange[3], sd.maxY);
                    viewRange[4] = Math.Min(viewRange[4], sd.minZ);
                    viewRange[5] = Math.Max(viewRange[5], sd.maxZ);
                }
            }
        }


        //射线求交，使用的球包
        private Boolean IfRaySolidIntersect(SharpDX.Vector3 rayPos, SharpDX.Vector3 rayDir, EB3DDB.Solid sd)
        {
            // Ray–sphere test with rayDir taken as unit length, solving t² + b·t + c = 0 for the
            // distance along the ray.
            Vector3 p = rayPos - sd.Center;
            float b = 2.0f * Vector3.Dot(rayDir, p);
            float c = Vector3.Dot(p, p) - sd.Radius * sd.Radius;
            // A negative discriminant means the line misses the sphere.
            float delt = b * b - 4 * c;
            if (delt < 0)
            {
                return false;
            }
            else
            {
                delt = (float)Math.Sqrt(delt);
                float t1 = (-b + delt) / 2;
                float t2 = (-b - delt) / 2;
                // True when either root lies ahead, which includes an origin inside the sphere.
                // Example: origin 10 from the centre, radius 3, pointing at it: b -20, c 91, roots
                // 7 and 13.
                if (t1 >= 0 || t2 >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Möller–Trumbore ray–triangle test on a world-space ray; u and v stay scaled by det and
        /// are compared with it, and only t is divided by det at the end.
        /// </summary>
        private Boolean IfRayTriangleIntersect(SharpDX.Vector3 rayPos, SharpDX.Vector3 rayDir, SharpDX.Vector3 v0, SharpDX.Vector3 v1, SharpDX.Vector3 v2, ref double t)
        {
            //find vectors for two edges sharing vert0
            Vector3 edge1 = v1 - v0;
            Vector3 edge2 = v2 - v0;

            //begin culculating determinant - also used to calculate U parameter
            Vector3 pvec = Vector3.Cross(rayDir, edge2);

            float det = Vector3.Dot(edge1, pvec);
            Vector3 tvec;
            // Flipping tvec together with the sign of det makes the test two-sided, so a triangle
            // is hit from either side.
            if (det > 0)
            {
                tvec = rayPos - v0;
            }
            else
            {
                tvec = v0 - rayPos;
                det = -det;
            }

            // A near-zero det means the ray runs parallel to the triangle's plane.
            if (det < 0.0001f)
                return false;

            //calculate U parameter and test bound
            float u = Vector3.Dot(tvec, pvec);
            // u and v are barycentric weights times det, so inside needs u ≥ 0, v ≥ 0 and u + v ≤
            // det.
            if (u < 0 || u > det)
            {
                return false;
            }
            //prepare to test V parameter
            Vector3 qvec = Vector3.Cross(tvec, edge1);

            //calculate V parameter and test bound
            float v = Vector3.Dot(rayDir, qvec);

            if (v < 0 || u + v > det)
            {
                return false;
            }

            // t is the distance along rayDir in its own units; its sign is not tested here.
            t = Vector3.Dot(edge2, qvec);
            float fInvDet = 1.0f / det;
            t = t * fInvDet;

            return true;
        }
        /// <summary>
        /// The same test in double precision that also returns the hit point; vOut is the zero
        /// vector on every miss.
        /// </summary>
        private Boolean RayIntersectTriangle(SharpDX.Vector3 rayPos, SharpDX.Vector3 rayDir, SharpDX.Vector3 v0, SharpDX.Vector3 v1, SharpDX.Vector3 v2, out Vector3 vOut, ref double t)
        {
            //find vectors for two edges sharing vert0
            Vector3 edge1 = v1 - v0;
            Vector3 edge2 = v2 - v0;

            //begin culculating determinant - also used to calculate U parameter
            Vector3 pvec = Vector3.Cross(rayDir, edge2);

            double det = Vector3.Dot(edge1, pvec);
            Vector3 tvec;
            if (det > 0)
            {
                tvec = rayPos - v0;
            }
            else
            {
                tvec = v0 - rayPos;
                det = -det;
            }

            if (det < 0.0001f)
            {
                vOut = new Vector3();
                return false;
            }

            //calculate U parameter and test bound
            double u = Vector3.Dot(tvec, pvec);
            if (u < 0 || u > det)
            {
                vOut = new Vector3();
                return false;
            }
            //prepare to test V parameter
            Vector3 qvec = Vector3.Cross(tvec, edge1);

            //calculate V parameter and test bound
            double v = Vector3.Dot(rayDir, qvec);

            if (v < 0 || u + v > det)
            {
                vOut = new Vector3();
                return false;
            }

            t = Vector3.Dot(edge2, qvec);
            double fInvDet = 1.0 / det;
            t = t * fInvDet;
            u = u * fInvDet;
            v = v * fInvDet;
            // u and v are normalized above, so v0 + u·edge1 + v·edge2 lies on the triangle.
            vOut = v0 + (float)u * edge1 + (float)v * edge2;
            return true;
        }

        //在投影后的屏幕空间判断拾取点是否处于三角形内
        private Boolean IfRayTriangleIntersect(float xx, float yy, Vector3 vA, Vector3 vB, Vector3 vC, ref double t)

        {
            // Tests whether the cursor lies in the triangle's projection: the vertices go through
            // viewProj, are divided by the absolute transformed z and flattened to z 0, then a 2D
            // barycentric test runs. The returned t interpolates the transformed z at the cursor,
            // so a smaller t means nearer.
            Vector3 intersectVector = new Vector3(xx, yy, 0);
            Vector4 vtfA = Vector3.Transform(vA, viewProj);
            Vector3 fvA = new Vector3(vtfA.X / Math.Abs(vtfA.Z), vtfA.Y / Math.Abs(vtfA.Z), 0);
            Vector4 vtfB = Vector3.Transform(vB, viewProj);
            Vector3 fvB = new Vector3(vtfB.X / Math.Abs(vtfB.Z), vtfB.Y / Math.Abs(vtfB.Z), 0);
            Vector4 vtfC = Vector3.Transform(vC, viewProj);
            Vector3 fvC = new Vector3(vtfC.X / Math.Abs(vtfC.Z), vtfC.Y / Math.Abs(vtfC.Z), 0);

            Vector3 v0 = fvC - fvA;
            Vector3 v1 = fvB - fvA;
            Vector3 v2 = intersectVector - fvA;
            double dot00 = Vector3.Dot(v0, v0);
            double dot01 = Vector3.Dot(v0, v1);
            double dot02 = Vector3.Dot(v0, v2);
            double dot11 = Vector3.Dot(v1, v1);
            double dot12 = Vector3.Dot(v1, v2);
            // Barycentric solution from dot products of the two edge vectors out of A and the
            // vector to the cursor; u weights the edge towards C and v the edge towards B.
            double fInvDet = 1.0 / (dot00 * dot11 - dot01 * dot01);
            double u = (dot11 * dot02 - dot01 * dot12) * fInvDet;
            if (u < 0.0 || u > 1.0) return false;
            double v = (dot00 * dot12 - dot01 * dot02) * fInvDet;
            if (v < 0.0 || v > 1.0) return false;
            // Inside when u, v ≥ 0 and u + v ≤ 1; at vertex A both are 0 and t equals A's
            // transformed z.
            if (u + v <= 1.0)
            {
                t = u * (vtfC.Z - vtfA.Z) + v * (vtfB.Z - vtfA.Z) + vtfA.Z;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Sets the load mode, loads its solids and frames them; modes 0 to 2 use ZoomAll, and mode
        /// 3 uses standard view 5, which also ends in ZoomAll. Any other value changes nothing.
        /// </summary>
        public void BeginRender(int type = 0)
        {
            if (type == 0)
            {
                RenderType = 0;
                LoadBuilding();
                ZoomAll();
            }
            if (type == 1)
            {
                RenderType = 1;
                LoadFloor();
                ZoomAll();
            }
            if (type == 2)
            {
                RenderType = 2;
                LoadSelect();
                ZoomAll();
            }
            if (type == 3)
            {
                RenderType = 3;
                LoadElement();
                SetStanView(5);
            }

            
        }

        /// <summary>
        /// Reloads the solids of the current mode and draws them without moving the camera.
        /// </summary>
        public void NewRender()
        {
            if (RenderType == 0)
            {
                LoadBuilding();
                Render();
            }
            else if (RenderType == 1)
            {
                LoadFloor();
                Render();
            }
            else if (RenderType == 2)
            {
                LoadSelect();
                Render();
            }
            else if (RenderType == 3)
            {
                LoadElement();
                Render();
            }
        }




        /// <summary>
        /// Collects the solids of every natural view's floor. Each undeleted element with a solid
        /// is lifted through MoveZ by the view's level, and a null result skips it. Elements
        /// already flagged IfBeSel start out selected. Buffers are rebuilt without drawing.
        /// </summary>
        private void LoadBuilding()
        {
            Solids.Clear();
            SelectedSolid.Clear();
            //View range
            foreach (GuiView aView in EbDb.GProject.GNatuViews)
            {
                // gLevel shifts every solid's height; only columns and walls also take gHeight.
                float gLevel = aView.GLevel;
                float gHeight = aView.GHeight;
                foreach (GuiBeam sdEle in aView.GFloor.GBeams)
                {
                    // Deleted elements are skipped before their solid is looked at.
                    if (sdEle.ifBeDel) { continue; }
                    if (sdEle.solid != null)
                    {
                        Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                        if (movedSolid != null)
                        {
                            Solids.Add(movedSolid);
                            if (sdEle.IfBeSel)
                            {
                                SelectedSolid.Add(movedSolid);
                            }
                        }
                    }
                }
                foreach (GuiColumn sdEle in aView.GFloor.GColumns)
                {
                    if (sdEle.ifBeDel) { continue; }
                    if (sdEle.solid != null)
                    {
                        Solid movedSolid = sdEle.solid.MoveZ(gLevel, gHeight);
                        if (movedSolid != null)
                        {
                            Solids.Add(movedSolid);
                            if (sdEle.IfBeSel)
                            {
                                SelectedSolid.Add(movedSolid);
                            }
                        }
                    }
                }
                foreach (GuiWall sdEle in aView.GFloor.GWalls)
                {
                    if (sdEle.ifBeDel) { continue; }
                    if (sdEle.solid != null)
                    {
                        Solid movedSolid = sdEle.solid.MoveZ(gLevel, gHeight);
                        if (movedSolid != null)
                        {
                            Solids.Add(movedSolid);
                            if (sdEle.IfBeSel)
                            {
                                SelectedSolid.Add(movedSolid);
                            }
                        }
                    }
                }
                foreach (GuiStair sdEle in aView.GFloor.GStairs)
                {
                    if (sdEle.ifBeDel) { continue; }
                    if (sdEle.solid != null)
                    {
                        Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                        if (movedSolid != null)
                        {
                            Solids.Add(movedSolid);
                            if (sdEle.IfBeSel)
                            {
                                SelectedSolid.Add(movedSolid);
                            }
                        }
                    }
                }
                foreach (GuiDetail sdEle in aView.GFloor.GDetails)
                {
                    if (sdEle.ifBeDel) { continue; }
                    if (sdEle.solid != null)
                    {
                        Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                        if (movedSolid != null)
                        {
                            Solids.Add(movedSolid);
                            if (sdEle.IfBeSel)
                            {
                                SelectedSolid.Add(movedSolid);
                            }
                        }
                    }
                }
                foreach (GuiPlate sdEle in aView.GFloor.GPlates)
                {
                    if (sdEle.ifBeDel) { continue; }
                    if (sdEle.solid != null)
                    {
                        Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                        if (movedSolid != null)
                        {
                            Solids.Add(movedSolid);
                            if (sdEle.IfBeSel)
                            {
                                SelectedSolid.Add(movedSolid);
                            }
                        }
                    }
                }
            }
            RenewSolidBuffer(false);
            RenewSelectedSolidBuffer(false);
        }
        /// <summary>
        /// Same as LoadBuilding, but for one floor view only.
        /// </summary>
        private void LoadFloor()
        {
            Solids.Clear();
            SelectedSolid.Clear();
            if (Object.Equals(gView, null))
            {
                gView = EbDb.ActivView2D.GView;
            }
            float gLevel = gView.GLevel;
            float gHeight = gView.GHeight;
            // A level of -1 is read as 0 and a height of -1 as 3000.
            if (gLevel == -1) { gLevel = 0; }
            if (gHeight == -1) { gHeight = 3000; }
            foreach (GuiBeam sdEle in gView.GFloor.GBeams)
            {
                if (sdEle.ifBeDel) { continue; }
                if (sdEle.solid != null)
                {
                    Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                    if (movedSolid != null)
                    {
                        Solids.Add(movedSolid);
                        if (sdEle.IfBeSel)
                        {
                            SelectedSolid.Add(movedSolid);
                        }
                    }
                }
            }
            foreach (GuiColumn sdEle in gView.GFloor.GColumns)
            {
                if (sdEle.ifBeDel) { continue; }
                if (sdEle.solid != null)
                {
                    Solid movedSolid = sdEle.solid.MoveZ(gLevel, gHeight);
                    if (movedSolid != null)
                    {
                        Solids.Add(movedSolid);
                        if (sdEle.IfBeSel)
                        {
                            SelectedSolid.Add(movedSolid);
                        }
                    }
                }
            }
            foreach (GuiWall sdEle in gView.GFloor.GWalls)
            {
                if (sdEle.ifBeDel) { continue; }
                if (sdEle.solid != null)
                {
                    Solid movedSolid = sdEle.solid.MoveZ(gLevel, gHeight);
                    if (movedSolid != null)
                    {
                        Solids.Add(movedSolid);
                        if (sdEle.IfBeSel)
                        {
                            SelectedSolid.Add(movedSolid);
                        }
                    }
                }
            }
            foreach (GuiStair sdEle in gView.GFloor.GStairs)
            {
                if (sdEle.ifBeDel) { continue; }
                if (sdEle.solid != null)
                {
                    Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                    if (movedSolid != null)
                    {
                        Solids.Add(movedSolid);
                        if (sdEle.IfBeSel)
                        {
                            SelectedSolid.Add(movedSolid);
                        }
                    }
                }
            }
            foreach (GuiDetail sdEle in gView.GFloor.GDetails)
            {
                if (sdEle.ifBeDel) { continue; }
                if (sdEle.solid != null)
                {
                    Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                    if (movedSolid != null)
                    {
                        Solids.Add(movedSolid);
                        if (sdEle.IfBeSel)
                        {
                            SelectedSolid.Add(movedSolid);
                        }
                    }
                }
            }
            foreach (GuiPlate sdEle in gView.GFloor.GPlates)
            {
                if (sdEle.ifBeDel) { continue; }
                if (sdEle.solid != null)
                {
                    Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                    if (movedSolid != null)
                    {
                        Solids.Add(movedSolid);
                        if (sdEle.IfBeSel)
                        {
                            SelectedSolid.Add(movedSolid);
                        }
                    }
                }
            }
            RenewSolidBuffer(false);
            RenewSelectedSolidBuffer(false);
        }
        /// <summary>
        /// With SelectedEles empty, takes every flagged element from all floors and records it in
        /// SelectedEles, so later reloads through NewRender show that same set even after the flags
        /// change. With SelectedEles filled, shows exactly those elements and marks as selected
        /// only the ones still flagged.
        /// </summary>
        private void LoadSelect()
        {
            Solids.Clear();
            SelectedSolid.Clear();
            if (SelectedEles.Count == 0)
            {
                //new GUI, no relative 
                foreach (GuiView aView in EbDb.GProject.GNatuViews)
                {
                    float gLevel = aView.GLevel;
                    float gHeight = aView.GHeight;
                    foreach (GuiBeam sdEle in aView.GFloor.GBeams)
                    {
                        if (sdEle.ifBeDel || !sdEle.IfBeSel) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                SelectedSolid.Add(movedSolid);
                                // Recording the element here is what keeps the shown set fixed on
                                // later reloads.
                                SelectedEles.Add(sdEle);
                            }
                        }
                    }
                    foreach (GuiColumn sdEle in aView.GFloor.GColumns)
                    {
                        if (sdEle.ifBeDel || !sdEle.IfBeSel) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel, gHeight);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                SelectedSolid.Add(movedSolid);
                                SelectedEles.Add(sdEle);
                            }
                        }
                    }
                    foreach (GuiWall sdEle in aView.GFloor.GWalls)
                    {
                        if (sdEle.ifBeDel || !sdEle.IfBeSel) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel, gHeight);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                SelectedSolid.Add(movedSolid);
                                SelectedEles.Add(sdEle);
                            }
                        }
                    }
                    foreach (GuiStair sdEle in aView.GFloor.GStairs)
                    {
                        if (sdEle.ifBeDel || !sdEle.IfBeSel) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                SelectedSolid.Add(movedSolid);
                                SelectedEles.Add(sdEle);
                            }
                        }
                    }
                    foreach (GuiDetail sdEle in aView.GFloor.GDetails)
                    {
                        if (sdEle.ifBeDel || !sdEle.IfBeSel) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                SelectedSolid.Add(movedSolid);
                                SelectedEles.Add(sdEle);
                            }
                        }
                    }
                    foreach (GuiPlate sdEle in aView.GFloor.GPlates)
                    {
                        if (sdEle.ifBeDel || !sdEle.IfBeSel) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                SelectedSolid.Add(movedSolid);
                                SelectedEles.Add(sdEle);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (GuiView aView in EbDb.GProject.GNatuViews)
                {
                    float gLevel = aView.GLevel;
                    float gHeight = aView.GHeight;
                    foreach (GuiBeam sdEle in aView.GFloor.GBeams)
                    {
                        // Membership in SelectedEles, not the IfBeSel flag, decides what is shown
                        // in this branch.
                        if (sdEle.ifBeDel || !SelectedEles.Contains(sdEle)) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                if (sdEle.IfBeSel)
                                {
                                    SelectedSolid.Add(movedSolid);
                                }
                            }
                        }
                    }
                    foreach (GuiColumn sdEle in aView.GFloor.GColumns)
                    {
                        if (sdEle.ifBeDel || !SelectedEles.Contains(sdEle)) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel, gHeight);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                if (sdEle.IfBeSel)
                                {
                                    SelectedSolid.Add(movedSolid);
                                }
                            }
                        }
                    }
                    foreach (GuiWall sdEle in aView.GFloor.GWalls)
                    {
                        if (sdEle.ifBeDel || !SelectedEles.Contains(sdEle)) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel, gHeight);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                if (sdEle.IfBeSel)
                                {
                                    SelectedSolid.Add(movedSolid);
                                }
                            }
                        }
                    }
                    foreach (GuiStair sdEle in aView.GFloor.GStairs)
                    {
                        if (sdEle.ifBeDel || !SelectedEles.Contains(sdEle)) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                if (sdEle.IfBeSel)
                                {
                                    SelectedSolid.Add(movedSolid);
                                }
                            }
                        }
                    }
                    foreach (GuiDetail sdEle in aView.GFloor.GDetails)
                    {
                        if (sdEle.ifBeDel || !SelectedEles.Contains(sdEle)) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                if (sdEle.IfBeSel)
                                {
                                    SelectedSolid.Add(movedSolid);
                                }
                            }
                        }
                    }
                    foreach (GuiPlate sdEle in aView.GFloor.GPlates)
                    {
                        if (sdEle.ifBeDel || !SelectedEles.Contains(sdEle)) { continue; }
                        if (sdEle.solid != null)
                        {
                            Solid movedSolid = sdEle.solid.MoveZ(gLevel);
                            if (movedSolid != null)
                            {
                                Solids.Add(movedSolid);
                                if (sdEle.IfBeSel)
                                {
                                    SelectedSolid.Add(movedSolid);
                                }
                            }
                        }
                    }
                }
            }
            RenewSolidBuffer(false);
            RenewSelectedSolidBuffer(false);
        }
        /// <summary>
        /// Shows only the first entry of SelectedEles, with nothing selected; an empty SelectedEles
        /// returns with Solids cleared and the buffers not rebuilt.
        /// </summary>
        private void LoadElement()
        {
            Solids.Clear();
            SelectedSolid.Clear();
            if (SelectedEles.Count == 0)
            {
                return;
            }
            else
            {
                // The solid is added as stored, without the MoveZ lift the other loaders apply.
                Solids.Add(SelectedEles[0].solid);
                RenewSolidBuffer(false);
                RenewSelectedSolidBuffer(false);
            }
        }


        /// <summary>
        /// Disposes, where non-null, the face pipeline's signature, shaders and layout, the face
        /// and edge vertex buffers, the render and depth targets, the device, context, swap chain
        /// and factory, then disposes the control through base.Dispose.
        /// </summary>
        public void Release()
        {
            if (!Object.Equals(signatureF, null))
            {
                signatureF.Dispose();
            }
            if (!Object.Equals(vertexShaderByteCodeF, null))
            {
                vertexShaderByteCodeF.Dispose();
            }
            if (!Object.Equals(vertexShaderF, null))
            {
                vertexShaderF.Dispose();
            }
            if (!Object.Equals(pixelShaderByteCodeF, null))
            {
                pixelShaderByteCodeF.Dispose();
            }
            if (!Object.Equals(pixelShaderF, null))
            {
                pixelShaderF.Dispose();
            }
            if (!Object.Equals(verticesBufferF, null))
            {
                verticesBufferF.Dispose();
            }
            if (!Object.Equals(verticesBufferL, null))
            {
                verticesBufferL.Dispose();
            }
            if (!Object.Equals(layoutF, null))
            {
                layoutF.Dispose();
            }
            if (!Object.Equals(depthBuffer, null))
            {
                depthBuffer.Dispose();
            }
            if (!Object.Equals(depthView, null))
            {
                depthView.Dispose();
            }
            if (!Object.Equals(renderView, null))
            {
                renderView.Dispose();
            }
            if (!Object.Equals(backBuffer, null))
            {
                backBuffer.Dispose();
            }
            if (!Object.Equals(device, null))
            {
                device.Dispose();
            }
            if (!Object.Equals(context, null))
            {
                context.Dispose();
            }
            if (!Object.Equals(swapChain, null))
            {
                swapChain.Dispose();
            }
            if (!Object.Equals(factory, null))
            {
                factory.Dispose();
            }
            base.Dispose();
        }

    }

}
