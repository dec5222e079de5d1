/*
 * Writes MonoGame (3.8.6) OpenGL effects as .xnb files from the GLSL shaders beside this file,
 * since the effect compiler of the content pipeline cannot run on these machines. The content
 * build copies the files written here (see src/SpaceInvader7/Content/Content.mgcb).
 * Run: dotnet run --project tools/EffectGen [content folder]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace EffectGen
{
    /// <summary>
    /// Builds two effect descriptions in memory, turns each into an MGFX body and wraps that body
    /// in an XNB file. Main is the only entry point, and Source only works after Main has set
    /// _sourceDir.
    /// </summary>
    public static class Program
    {
        // EffectParameterClass, EffectParameterType and VertexElementUsage values of MonoGame
        const byte Scalar = 0, Vector = 1, Matrix = 2, ObjectClass = 3;
        const byte Single = 3, Texture2D = 7;
        const byte Position = 0, TextureCoordinate = 2;

        /// <summary>
        /// Directory that holds the GLSL files. Main sets it before any effect builder runs,
        /// because Source joins every shader name to it.
        /// </summary>
        static string _sourceDir;

        public static void Main(string[] args)
        {
            _sourceDir = SourceDir();
            // With no argument, output goes to the game's Content folder, reached by climbing two
            // levels from this source directory. An argument replaces the whole content root, and
            // the Effects and RenbeTecFX subfolders are still added under it.
            string content = args.Length > 0 ? args[0] : Path.Combine(_sourceDir, "..", "..", "src", "SpaceInvader7", "Content");

            Write(Path.Combine(content, "Effects", "Scanlines2.xnb"), Scanlines2());
            Write(Path.Combine(content, "RenbeTecFX", "AnimatedFlagGpu.xnb"), AnimatedFlagGpu());
        }

        /// <summary>
        /// CallerFilePath makes the compiler supply the path of this source file. The GLSL files
        /// are therefore found beside it, not beside the built binary or in the working directory.
        /// </summary>
        static string SourceDir([CallerFilePath] string path = null)
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// SpriteBatch keeps its own vertex shader; each technique darkens every other pixel row
        /// (ROWS) and/or column (COLS) by _opacity.
        /// </summary>
        static EffectData Scanlines2()
        {
            var e = new EffectData();
            e.Parameters.Add(new Parameter("_opacity", Scalar, Single, 1, 1));
            // One 16-byte vec4 slot. The entry places parameter 0, which is _opacity, at byte 0,
            // so the index has to follow the order of Parameters.
            e.Buffers.Add(new ConstantBuffer("ps_uniforms_vec4", 16) { Entries = { (0, 0) } });
            var techniques = new[] { "DotMatrix", "LinesHoriz", "LinesVert", "NoScanlines" };
            // rows and cols pair with techniques by index: DotMatrix gets ROWS 1.0 and COLS 1.0,
            // LinesHoriz 1.0 and 0.0, LinesVert 0.0 and 1.0, and NoScanlines 0.0 for both.
            var rows = new[] { 1, 1, 0, 0 };
            var cols = new[] { 1, 0, 1, 0 };
            for (int i = 0; i < techniques.Length; i++)
            {
                // The defines are prepended as text, so each technique gets its own copy of the
                // same source that differs only in these two values.
                string code = "#define ROWS " + rows[i] + ".0\n#define COLS " + cols[i] + ".0\n" + Source("Scanlines2.ps.glsl");
                e.Shaders.Add(new Shader(false, "Scanlines2.ps.glsl", techniques[i], code) { Buffers = { 0 } });
                // Shader i is the i-th one added, so pixel shader index i lines up with technique
                // i.
                e.Techniques.Add((techniques[i], -1, i));
            }
            return e;
        }

        static EffectData AnimatedFlagGpu()
        {
            var e = new EffectData();
            e.Parameters.Add(new Parameter("World", Matrix, Single, 4, 4));
            e.Parameters.Add(new Parameter("View", Matrix, Single, 4, 4));
            e.Parameters.Add(new Parameter("Projection", Matrix, Single, 4, 4));
            e.Parameters.Add(new Parameter("TotalTime", Scalar, Single, 1, 1));
            e.Parameters.Add(new Parameter("Speed", Scalar, Single, 1, 1));
            e.Parameters.Add(new Parameter("Magnitude", Scalar, Single, 1, 1));
            e.Parameters.Add(new Parameter("Stiffness", Scalar, Single, 1, 1));
            e.Parameters.Add(new Parameter("FlutterRegion", Vector, Single, 1, 4));
            e.Parameters.Add(new Parameter("Texture", ObjectClass, Texture2D, 0, 0));
            e.Parameters.Add(new Parameter("HighlightTexture", ObjectClass, Texture2D, 0, 0));
            // 224 bytes in all. World, View and Projection take 64 bytes each, at 0, 64 and 128.
            // The four scalars share one vec4 at 192, 196, 200 and 204, and FlutterRegion fills
            // the last vec4 from 208 to 223. Entry numbers are indices into Parameters above.
            e.Buffers.Add(new ConstantBuffer("vs_uniforms_vec4", 14 * 16)
            {
                Entries = { (0, 0), (1, 64), (2, 128), (3, 192), (4, 196), (5, 200), (6, 204), (7, 208) }
            });
            var vs = new Shader(true, "AnimatedFlagGpu.vs.glsl", "main", Source("AnimatedFlagGpu.vs.glsl")) { Buffers = { 0 } };
            // Names, usages and usage indices must match the vertex shader's inputs. Both texture
            // coordinates use usage TextureCoordinate and are told apart by index 0 and 1.
            vs.Attributes.Add(("vs_v0", Position, 0));
            vs.Attributes.Add(("vs_v1", TextureCoordinate, 0));
            vs.Attributes.Add(("vs_v2", TextureCoordinate, 1));
            var ps = new Shader(false, "AnimatedFlagGpu.ps.glsl", "main", Source("AnimatedFlagGpu.ps.glsl"));
            // The third argument is a parameter index: 8 is Texture and 9 is HighlightTexture, by
            // their order in Parameters.
            ps.Samplers.Add(new Sampler("ps_s0", 0, 8, false));
            // The highlight is looked up by wave height along U, so U is clamped.
            ps.Samplers.Add(new Sampler("ps_s1", 1, 9, true));
            e.Shaders.Add(vs);
            e.Shaders.Add(ps);
            e.Techniques.Add(("AnimatedFlag", 0, 1));
            return e;
        }

        static string Source(string name)
        {
            // Line endings are normalised so the shader bytes, and with them the effect key hashed
            // in ToMgfx, stay the same whichever line endings the checkout uses.
            return File.ReadAllText(Path.Combine(_sourceDir, name)).Replace("\r\n", "\n");
        }

        static void Write(string path, EffectData effect)
        {
            byte[] mgfx = effect.ToMgfx();
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // XNB header: magic bytes, platform letter, format version 5 and flags 0, where 0
            // means the content is stored uncompressed.
            w.Write(Encoding.ASCII.GetBytes("XNB"));
            w.Write((byte)'d');
            w.Write((byte)5);
            w.Write((byte)0);
            w.Write(0); // file size, filled in below
            // One type reader follows, given by its assembly-qualified type name and version 0,
            // and after it a count of zero shared resources.
            w.Write7BitEncodedInt(1);
            w.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
            w.Write(0);
            w.Write7BitEncodedInt(0);
            // The object's reader index is 1-based, so 1 selects the EffectReader listed above,
            // while 0 would mean a null object.
            w.Write7BitEncodedInt(1);
            w.Write(mgfx.Length);
            w.Write(mgfx);
            // Offset 6 comes after the three magic bytes and the platform, version and flag bytes.
            // The size written there covers the whole file, header included.
            w.Seek(6, SeekOrigin.Begin);
            w.Write((int)ms.Length);
            // Missing folders are created, and an existing file at the path is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ms.ToArray());
            Console.WriteLine(path);
        }
    }

    /// <summary>
    /// Class, Type, Rows and Columns are written as given. Rows times Columns also sets how many
    /// zero floats are written as the initial value: 16 for a 4x4 matrix, 1 for a scalar and none
    /// for a texture.
    /// </summary>
    class Parameter
    {
        public string Name;
        public byte Class, Type, Rows, Columns;

        public Parameter(string name, byte parameterClass, byte type, byte rows, byte columns)
        {
            Name = name;
            Class = parameterClass;
            Type = type;
            Rows = rows;
            Columns = columns;
        }
    }

    /// <summary>
    /// Size is in bytes. Each entry pairs an index into EffectData.Parameters with that parameter's
    /// byte offset inside the buffer.
    /// </summary>
    class ConstantBuffer
    {
        public string Name;
        public short Size;
        public List<(int Parameter, ushort Offset)> Entries = new List<(int, ushort)>();

        public ConstantBuffer(string name, short size)
        {
            Name = name;
            Size = size;
        }
    }

    /// <summary>
    /// Slot is written twice, once as the texture slot and once as the sampler slot. Parameter is
    /// an index into EffectData.Parameters, and ClampU decides whether a sampler state block is
    /// written at all.
    /// </summary>
    class Sampler
    {
        public string Name;
        public byte Slot, Parameter;
        public bool ClampU;

        public Sampler(string name, byte slot, byte parameter, bool clampU)
        {
            Name = name;
            Slot = slot;
            Parameter = parameter;
            ClampU = clampU;
        }
    }

    /// <summary>
    /// Buffers holds indices into EffectData.Buffers, and only the vertex shader built here fills
    /// Attributes.
    /// </summary>
    class Shader
    {
        public bool IsVertexShader;
        public string SourceFile, EntryPoint, Code;
        public List<Sampler> Samplers = new List<Sampler>();
        public List<byte> Buffers = new List<byte>();
        public List<(string Name, byte Usage, byte Index)> Attributes = new List<(string, byte, byte)>();

        public Shader(bool isVertexShader, string sourceFile, string entryPoint, string code)
        {
            IsVertexShader = isVertexShader;
            SourceFile = sourceFile;
            EntryPoint = entryPoint;
            Code = code;
        }
    }

    /// <summary>
    /// The order of every list matters, because buffers, samplers and techniques refer to
    /// parameters, buffers and shaders by position.
    /// </summary>
    class EffectData
    {
        public List<Parameter> Parameters = new List<Parameter>();
        public List<ConstantBuffer> Buffers = new List<ConstantBuffer>();
        public List<Shader> Shaders = new List<Shader>();
        // One pass per technique; -1 as vertex shader keeps the one already set (SpriteBatch's).
        public List<(string Name, int VertexShader, int PixelShader)> Techniques = new List<(string, int, int)>();

        /// <summary>
        /// The MGFX body (version 11, OpenGL profile), as MonoGame's Effect reads it.
        /// </summary>
        public byte[] ToMgfx()
        {
            // Sections are written in this order: constant buffers, shaders, parameters,
            // techniques, then a closing MGFX marker. Top-level counts are Int32, while the
            // per-shader sampler, buffer and attribute counts are single bytes.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Buffers.Count);
            foreach (var buffer in Buffers)
            {
                w.Write(buffer.Name);
                w.Write(buffer.Size);
                w.Write(buffer.Entries.Count);
                foreach (var entry in buffer.Entries)
                {
                    w.Write(entry.Parameter);
                    w.Write(entry.Offset);
                }
            }
            w.Write(Shaders.Count);
            foreach (var shader in Shaders)
            {
                w.Write(shader.IsVertexShader);
                w.Write(shader.SourceFile);
                w.Write(shader.EntryPoint);
                // ASCII encoding turns any non-ASCII character in the GLSL into '?'.
                byte[] code = Encoding.ASCII.GetBytes(shader.Code);
                w.Write(code.Length);
                w.Write(code);
                w.Write((byte)shader.Samplers.Count);
                foreach (var sampler in shader.Samplers)
                {
                    w.Write((byte)0); // 2D
                    w.Write(sampler.Slot);
                    w.Write(sampler.Slot);
                    // This flag tells the reader whether a sampler state block follows. When it is
                    // false, the name and parameter index come straight after.
                    w.Write(sampler.ClampU);
                    if (sampler.ClampU)
                    {
                        w.Write(new byte[] { 1, 0, 0 }); // AddressU Clamp, AddressV and AddressW Wrap
                        w.Write(new byte[] { 0, 0, 0, 0 }); // border colour
                        w.Write((byte)0); // linear filter
                        w.Write(4); // max anisotropy
                        w.Write(0); // max mip level
                        w.Write(0f); // mip map level of detail bias
                    }
                    w.Write(sampler.Name);
                    w.Write(sampler.Parameter);
                }
                w.Write((byte)shader.Buffers.Count);
                foreach (byte buffer in shader.Buffers)
                {
                    w.Write(buffer);
                }
                w.Write((byte)shader.Attributes.Count);
                foreach (var attribute in shader.Attributes)
                {
                    w.Write(attribute.Name);
                    w.Write(attribute.Usage);
                    w.Write(attribute.Index);
                    w.Write((short)0);
                }
            }
            w.Write(Parameters.Count);
            foreach (var parameter in Parameters)
            {
                w.Write(parameter.Class);
                w.Write(parameter.Type);
                w.Write(parameter.Name);
                w.Write(string.Empty); // semantic
                w.Write(0); // annotations
                w.Write(parameter.Rows);
                w.Write(parameter.Columns);
                w.Write(0); // elements
                w.Write(0); // struct members
                // Initial values are all zeros, one float for each cell of the rows-by-columns
                // shape.
                for (int i = 0; i < parameter.Rows * parameter.Columns; i++)
                {
                    w.Write(0f);
                }
            }
            w.Write(Techniques.Count);
            foreach (var technique in Techniques)
            {
                w.Write(technique.Name);
                w.Write(0); // annotations
                w.Write(1); // passes
                // Each technique gets exactly one pass, named P0.
                w.Write("P0");
                w.Write(0); // annotations
                w.Write(technique.VertexShader);
                w.Write(technique.PixelShader);
                w.Write(false); // no blend, depth-stencil or rasterizer state
                w.Write(false);
                w.Write(false);
            }
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            byte[] body = ms.ToArray();

            // The key names the effect in the device's effect cache, so it is taken from the content.
            int key = 17;
            // The hash covers the whole body, closing marker included, and the multiply wraps on
            // overflow in C#'s default unchecked context. For example, a body starting with byte 1
            // gives 17 * 31 + 1 = 528 after the first step.
            foreach (byte b in body)
            {
                key = key * 31 + b;
            }
            var result = new MemoryStream();
            var header = new BinaryWriter(result);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            // Version 11, then profile byte 0, followed by the key and the body.
            header.Write((byte)11);
            header.Write((byte)0);
            header.Write(key);
            header.Write(body);
            return result.ToArray();
        }
    }
}
