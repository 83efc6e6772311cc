// Stand-in for Direct3D 11 (SharpDX.Direct3D11), which these machines lack: the flags and descriptions WinD3D sets.
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    public enum DeviceCreationFlags { None }
    public enum ResourceUsage { Default }
    public enum BindFlags { VertexBuffer, ConstantBuffer, DepthStencil }
    public enum CpuAccessFlags { None }
    public enum ResourceOptionFlags { None }
    public enum CullMode { Back }
    public enum FillMode { Solid }
    public enum BlendOperation { Add }
    public enum BlendOption { SourceAlpha, InverseSourceAlpha }
    public enum Comparison { Less, Always }
    public enum DepthWriteMask { All }
    public enum DepthStencilClearFlags { Depth }

    public struct InputElement
    {
        public InputElement(string name, int index, Format format, int alignedByteOffset, int slot) { }
    }

    public struct VertexBufferBinding
    {
        public Buffer Buffer;

        /// <summary>
        /// Stride and offset are dropped here; SharpDX's binding keeps them for the input
        /// assembler.
        /// </summary>
        public VertexBufferBinding(Buffer buffer, int stride, int offset)
        {
            Buffer = buffer;
        }
    }

    public struct RasterizerStateDescription
    {
        public CullMode CullMode;
        public FillMode FillMode;
        public bool IsMultisampleEnabled;

        public static RasterizerStateDescription Default() { return new RasterizerStateDescription(); }
    }

    public struct RenderTargetBlendDescription
    {
        public bool IsBlendEnabled;
        public BlendOperation BlendOperation;
        public BlendOption SourceBlend;
        public BlendOption DestinationBlend;
    }

    public class BlendStateDescription
    {
        public RenderTargetBlendDescription[] RenderTarget = new RenderTargetBlendDescription[8];

        public static BlendStateDescription Default() { return new BlendStateDescription(); }
    }

    public struct DepthStencilStateDescription
    {
        public Comparison DepthComparison;
        public DepthWriteMask DepthWriteMask;
        public bool IsDepthEnabled;

        /// <summary>
        /// Returns a zeroed description, so IsDepthEnabled is false, whereas SharpDX's Default
        /// turns depth testing on with Less and write mask All.
        /// </summary>
        public static DepthStencilStateDescription Default() { return new DepthStencilStateDescription(); }
    }

    public struct Texture2DDescription
    {
        public Format Format;
        public int ArraySize;
        public int MipLevels;
        public int Width;
        public int Height;
        public SampleDescription SampleDescription;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;
    }
}
