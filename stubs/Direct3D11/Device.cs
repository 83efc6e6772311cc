// Stand-in for Direct3D 11 (SharpDX.Direct3D11), which these machines lack: it draws nothing, and the
// device context keeps the draws of the current frame.
using System.Collections.Generic;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D11
{
    public class Device : DeviceChild
    {
        public DeviceContext ImmediateContext = new DeviceContext();

        /// <summary>
        /// Ignores the driver type, flags and description and makes empty objects, where Direct3D
        /// creates a real device and a swap chain for the window.
        /// </summary>
        public static void CreateWithSwapChain(DriverType driverType, DeviceCreationFlags flags, SwapChainDescription swapChainDescription, out Device device, out SwapChain swapChain)
        {
            device = new Device();
            swapChain = new SwapChain();
        }
    }

    /// <summary>
    /// One Draw as the stand-in kept it: the topology, the vertex count, the bound vertex buffer's
    /// data and the value of the vertex shader's constant buffer.
    /// </summary>
    public class DrawCall
    {
        public PrimitiveTopology Topology;
        public int VertexCount;
        public System.Array Vertices;
        public object Constants;
    }

    public class DeviceContext : DeviceChild
    {
        /// <summary>
        /// The draws since the last ClearRenderTargetView.
        /// </summary>
        public List<DrawCall> Draws = new List<DrawCall>();
        public InputAssemblerStage InputAssembler = new InputAssemblerStage();
        public RasterizerStage Rasterizer = new RasterizerStage();
        public OutputMergerStage OutputMerger = new OutputMergerStage();
        public CommonShaderStage<VertexShader> VertexShader = new CommonShaderStage<VertexShader>();
        public CommonShaderStage<PixelShader> PixelShader = new CommonShaderStage<PixelShader>();

        public void ClearDepthStencilView(DepthStencilView depthStencilView, DepthStencilClearFlags clearFlags, float depth, byte stencil) { }

        /// <summary>
        /// Only starts a new Draws list. No colour is written, unlike Direct3D, which fills the
        /// target.
        /// </summary>
        public void ClearRenderTargetView(RenderTargetView renderTargetView, RawColor4 color)
        {
            Draws = new List<DrawCall>();
        }

        /// <summary>
        /// Keeps the value on the Buffer instead of copying bytes into GPU memory.
        /// </summary>
        public void UpdateSubresource<T>(ref T data, Resource resource) where T : struct
        {
            ((Buffer)resource).Value = data;
        }

        /// <summary>
        /// Records the call instead of rasterising, and startVertexLocation is dropped.
        /// </summary>
        public void Draw(int vertexCount, int startVertexLocation)
        {
            Buffer vertices = InputAssembler.VertexBuffer;
            if (vertices == null || vertices.IsDisposed) { return; }
            Draws.Add(new DrawCall()
            {
                Topology = InputAssembler.PrimitiveTopology,
                VertexCount = vertexCount,
                Vertices = vertices.Data,
                Constants = VertexShader.ConstantBuffer?.Value,
            });
        }
    }

    public class InputAssemblerStage
    {
        public InputLayout InputLayout;
        public PrimitiveTopology PrimitiveTopology;
        public Buffer VertexBuffer;

        public void SetVertexBuffers(int slot, VertexBufferBinding vertexBufferBinding)
        {
            VertexBuffer = vertexBufferBinding.Buffer;
        }
    }

    public class RasterizerStage
    {
        public RasterizerState State;

        public void SetViewport(RawViewportF viewport) { }
    }

    public class OutputMergerStage
    {
        public BlendState BlendState;
        public DepthStencilState DepthStencilState;

        public void SetTargets(DepthStencilView depthStencilView, RenderTargetView renderTargetView) { }
    }

    public class CommonShaderStage<T>
    {
        public Buffer ConstantBuffer;
        public T Shader;

        public void SetConstantBuffer(int slot, Buffer constantBuffer)
        {
            ConstantBuffer = constantBuffer;
        }

        public void Set(T shader)
        {
            Shader = shader;
        }
    }
}
