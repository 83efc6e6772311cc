// Stand-in for Direct3D 11 (SharpDX.Direct3D11), which these machines lack: objects that hold no GPU memory.
using SharpDX.D3DCompiler;
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    /// <summary>
    /// Base of the stand-in's objects: Dispose only marks it disposed (IsDisposed), and a second call does nothing.
    /// </summary>
    public abstract class DeviceChild : DisposeBase
    {
        protected override void Dispose(bool disposing) { }
    }

    public class Resource : DeviceChild
    {
        public static T FromSwapChain<T>(SwapChain swapChain, int index) where T : Resource
        {
            return (T)(Resource)new Texture2D(null, new Texture2DDescription());
        }
    }

    /// <summary>
    /// Keeps the array it was created with (Data) and the value last put into it (Value).
    /// </summary>
    public class Buffer : Resource
    {
        public System.Array Data;
        public object Value;

        public Buffer(Device device, int sizeInBytes, ResourceUsage usage, BindFlags bindFlags, CpuAccessFlags accessFlags, ResourceOptionFlags optionFlags, int structureByteStride) { }

        private Buffer() { }

        public static Buffer Create<T>(Device device, BindFlags bindFlags, T[] data) where T : struct
        {
            return new Buffer() { Data = data };
        }
    }

    public class Texture2D : Resource
    {
        public Texture2D(Device device, Texture2DDescription description) { }
    }

    public class RenderTargetView : DeviceChild
    {
        public RenderTargetView(Device device, Resource resource) { }
    }

    public class DepthStencilView : DeviceChild
    {
        public DepthStencilView(Device device, Resource resource) { }
    }

    public class VertexShader : DeviceChild
    {
        public VertexShader(Device device, ShaderBytecode shaderBytecode) { }
    }

    public class PixelShader : DeviceChild
    {
        public PixelShader(Device device, ShaderBytecode shaderBytecode) { }
    }

    public class InputLayout : DeviceChild
    {
        public InputLayout(Device device, ShaderSignature signature, InputElement[] elements) { }
    }

    public class RasterizerState : DeviceChild
    {
        public RasterizerState(Device device, RasterizerStateDescription description) { }
    }

    public class BlendState : DeviceChild
    {
        public BlendState(Device device, BlendStateDescription description) { }
    }

    public class DepthStencilState : DeviceChild
    {
        public DepthStencilState(Device device, DepthStencilStateDescription description) { }
    }
}
