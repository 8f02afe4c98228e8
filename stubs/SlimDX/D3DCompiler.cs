/*
 * Stand-in for SlimDX.D3DCompiler. Nothing is compiled to machine code: CompileFromFile reads the
 * file and fails, as the compiler would, when the file or the entry point is missing.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SlimDX.D3DCompiler
{
    [Flags]
    public enum ShaderFlags
    {
        None = 0
    }

    [Flags]
    public enum EffectFlags
    {
        None = 0
    }

    public class ShaderBytecode : ComObject
    {
        public static ShaderBytecode CompileFromFile(string fileName, string entryPoint, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags)
        {
            var source = File.ReadAllText(fileName);
            if (!Regex.IsMatch(source, @"\b" + Regex.Escape(entryPoint) + @"\s*\("))
            {
                throw new CompilationException($"{fileName}: entry point '{entryPoint}' not found");
            }
            return new ShaderBytecode();
        }
    }

    public class ShaderSignature : ComObject
    {
        public static ShaderSignature GetInputSignature(ShaderBytecode shaderBytecode)
        {
            return new ShaderSignature();
        }
    }
}
