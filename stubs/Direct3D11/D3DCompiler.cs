// Stand-in for Direct3D 11 (SharpDX.D3DCompiler), which these machines lack: it reads the shader file and compiles nothing.
using System.IO;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public enum ShaderFlags { None }
    public enum EffectFlags { None }

    public class ShaderBytecode : DisposeBase
    {
        public byte[] Data;

        public ShaderBytecode(byte[] buffer)
        {
            Data = buffer;
        }

        /// <summary>
        /// Reads the named file, so that a missing shader fails as with the real compiler.
        /// </summary>
        public static ShaderBytecode CompileFromFile(string fileName, string entryPoint, string profile, ShaderFlags shaderFlags = ShaderFlags.None, EffectFlags effectFlags = EffectFlags.None, ShaderMacro[] defines = null, object include = null)
        {
            return new ShaderBytecode(File.ReadAllBytes(fileName));
        }

        protected override void Dispose(bool disposing) { }
    }

    public class ShaderSignature : DisposeBase
    {
        public static ShaderSignature GetInputSignature(ShaderBytecode shaderBytecode)
        {
            return new ShaderSignature();
        }

        protected override void Dispose(bool disposing) { }
    }
}
