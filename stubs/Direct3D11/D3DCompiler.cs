// Stand-in for Direct3D 11 (SharpDX.D3DCompiler), which these machines lack: it reads the shader file and compiles nothing.
using System.IO;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public enum ShaderFlags { None }
    public enum EffectFlags { None }

    public class ShaderBytecode : DisposeBase
    {
        /// <summary>
        /// Reads the named file, so that a missing shader fails as with the real compiler.
        /// </summary>
        public static ShaderBytecode CompileFromFile(string fileName, string entryPoint, string profile, ShaderFlags shaderFlags = ShaderFlags.None, EffectFlags effectFlags = EffectFlags.None, ShaderMacro[] defines = null, object include = null)
        {
            File.ReadAllBytes(fileName);
            return new ShaderBytecode();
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
