// Stand-in for Direct3D 11 (SharpDX.DXGI), which these machines lack: it presents nothing.
using System;

namespace SharpDX.DXGI
{
    public enum Format { Unknown, R8G8B8A8_UNorm, R32G32B32A32_Float, D32_Float_S8X24_UInt }
    public enum SwapEffect { Discard }
    public enum Usage { RenderTargetOutput }
    public enum SwapChainFlags { None }
    public enum PresentFlags { None }
    public enum WindowAssociationFlags { IgnoreAll }

    public struct Rational
    {
        public Rational(int numerator, int denominator) { }
    }

    public struct ModeDescription
    {
        public ModeDescription(int width, int height, Rational refreshRate, Format format) { }
    }

    public struct SampleDescription
    {
        public SampleDescription(int count, int quality) { }
    }

    public struct SwapChainDescription
    {
        public int BufferCount;
        public ModeDescription ModeDescription;
        public bool IsWindowed;
        public IntPtr OutputHandle;
        public SampleDescription SampleDescription;
        public SwapEffect SwapEffect;
        public Usage Usage;
    }

    public class Factory : DisposeBase
    {
        public void MakeWindowAssociation(IntPtr windowHandle, WindowAssociationFlags flags) { }

        protected override void Dispose(bool disposing) { }
    }

    public class SwapChain : DisposeBase
    {
        /// <summary>
        /// Any T gets a new Factory, or null when T is no Factory, rather than the swap chain's
        /// actual parent as in DXGI.
        /// </summary>
        public T GetParent<T>() where T : class
        {
            return new Factory() as T;
        }

        public void ResizeBuffers(int bufferCount, int width, int height, Format newFormat, SwapChainFlags swapChainFlags) { }

        /// <summary>
        /// Shows nothing; DXGI's Present puts the back buffer on screen.
        /// </summary>
        public void Present(int syncInterval, PresentFlags flags) { }

        protected override void Dispose(bool disposing) { }
    }
}
