/*
 * Runs RenbeTec 3D components against a real offscreen graphics device and checks either the
 * pixels they draw or the geometry they generate. Each device test calls Start first: it makes a
 * GraphicsTestGame and registers the stub camera and an in-memory ContentManager as services.
 * Models built from triangle lists are then put into Assets.Items under the names the components
 * load. Init keeps each component in a static list and initializes it; since
 * DrawableGameComponent.Initialize runs LoadContent, assets must be in Items before Init. Draw
 * renders components into a cleared 64x64 target, and At reads back the pixel under a world point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using RenbeTec.Collisions;
using RenbeTec.Components;
using RenbeTec.Components.Cameras;
using RenbeTec.Components.VolumeShadows;
using RenbeTec.ParticleSystems.ParticlesGpu3D;
using RenbeTec.Physics.Flags;
using RenbeTec.Physics.Vehicles;
using RenbeTec.Rendering.VolumeShadows;
using RenbeTec.VertexTypes;
using Xunit;

namespace SpaceInvader7.Tests
{
    /// <summary>
    /// xUnit runs tests sharing a collection one after another, so the device tests here and in
    /// LibraryCollisionTests never overlap.
    /// </summary>
    [Collection("Graphics")]
    public class Graphics3DTests
    {
        /// <summary>
        /// Looks straight down from (0, 20, 0) with -Z as screen up, so world +X points right in
        /// the image and +Z points down.
        /// </summary>
        class Camera : ICamera
        {
            public Matrix View { get; set; } = Matrix.CreateLookAt(new Vector3(0, 20, 0), Vector3.Zero, -Vector3.UnitZ);
            /// <summary>
            /// Aspect 1 matches the 64x64 target; at the ground, 20 units away, tan(22.5°) × 20 ≈
            /// 8.3, so about -8.3..8.3 in x and z is visible.
            /// </summary>
            public Matrix Projection { get; set; } = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 100);
            public Vector3 Position { get; set; }
            /// <summary>
            /// Rebuilt from View and Projection on every access, so tests that reassign View get a
            /// matching frustum.
            /// </summary>
            public BoundingFrustum Frustum => new BoundingFrustum(View * Projection);
            public bool BoundingVolumeIsInView(BoundingSphere sphere) => Frustum.Intersects(sphere);
            public bool BoundingVolumeIsInView(BoundingBox box) => Frustum.Intersects(box);
            public AudioListener AudioListener => null;
            public void Initialize() { }
        }

        // The caller's content, made in code
        class Assets : ContentManager
        {
            /// <summary>
            /// Maps asset names to objects already built in code.
            /// </summary>
            public readonly Dictionary<string, object> Items = new Dictionary<string, object>();
            public Assets(IServiceProvider services) : base(services) { }
            /// <summary>
            /// Only a cast: a name never stored throws KeyNotFoundException, and a stored object of
            /// another type throws InvalidCastException.
            /// </summary>
            public override T Load<T>(string assetName) => (T)Items[assetName];
        }

        /// <summary>
        /// A flat collision surface at y = 1 over -100..100 in x and z, with identity world, given
        /// to both car classes to drive on.
        /// </summary>
        class Track : ICollidable
        {
            public Matrix World => Matrix.Identity;
            public CollisionMesh CollisionMesh { get; } = new CollisionMesh(Tag(Quad(-100, 1, -100, 100, 1, 100)), Vector3.One);
        }

        /// <summary>
        /// Car3D bound to the "car" asset and the Track; CarWheels exposes the protected Wheels
        /// array for assertions.
        /// </summary>
        class Car : Car3D
        {
            public Car(Game game, Car2D car2D) : base(game, "car", car2D, 1, new Track()) { }
            public CarWheel[] CarWheels => Wheels;

            protected override void LoadContent()
            {
                base.LoadContent();
                // Array Clone copies the Matrix structs, so AbsoluteTransforms is a separate array
                // with the same values as ModelTransforms.
                AbsoluteTransforms = (Matrix[])ModelTransforms.Clone();
                // Replaces all four wheels after base loading; the car test expects their centres
                // 0.5 above the track.
                for (int i = 0; i < 4; i++)
                    Wheels[i] = new CarWheel(i + 1, Vector3.Zero, 0.5f);
            }
        }

        /// <summary>
        /// The same car built on RenbeTec.Physics.Car3D, which is given the Model directly and so
        /// fills AbsoluteTransforms in its constructor instead of in LoadContent.
        /// </summary>
        class OldCar : RenbeTec.Physics.Car3D
        {
            public OldCar(Game game, Car2D car2D, Model model) : base(game, car2D, 1, new Track())
            {
                Model = model;
                AbsoluteTransforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(AbsoluteTransforms);
                for (int i = 0; i < 4; i++)
                    Wheels[i] = new RenbeTec.Physics.CarWheel(i + 1, Vector3.Zero, 0.5f);
            }
            public Vector3 Wheel(int i) => Wheels[i].Sphere.Center;
        }

        /// <summary>
        /// xUnit makes a new class instance per test, so a test that changes View leaves the next
        /// test's camera untouched.
        /// </summary>
        readonly Camera _camera = new Camera();
        /// <summary>
        /// Total time zero and elapsed 1/60 s, shared by every Update and Draw call that does not
        /// build its own GameTime.
        /// </summary>
        readonly GameTime _frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
        GraphicsTestGame _game;
        Assets _assets;

        /// <summary>
        /// Must run before any helper that touches _game or _assets; the game's constructor already
        /// runs one frame, so the returned device exists.
        /// </summary>
        GraphicsDevice Start()
        {
            _game = new GraphicsTestGame();
            _assets = new Assets(_game.Services);
            _game.Services.AddService(typeof(ICamera), _camera);
            _game.Services.AddService(typeof(ContentManager), _assets);
            return _game.GraphicsDevice;
        }

        // Kept, like the games: a component finalized off the game's thread blocks waiting for it.
        static readonly List<IGameComponent> _components = new List<IGameComponent>();

        /// <summary>
        /// Object initializers on the argument run before Initialize, so properties such as World
        /// are set when loading happens; returns the same instance for chaining.
        /// </summary>
        static T Init<T>(T component) where T : IGameComponent
        {
            _components.Add(component);
            component.Initialize();
            return component;
        }

        /// <summary>
        /// Components draw in argument order into one cleared target, so later components see what
        /// earlier ones drew in colour, depth and stencil.
        /// </summary>
        Color[] Draw(params DrawableGameComponent[] components) =>
            _game.Render(() => Array.ForEach(components, c => c.Draw(_frame)));

        /// <summary>
        /// A 20x20 quad at y = 0 covering the whole view; each call replaces the "ground" asset.
        /// </summary>
        Object3D Ground()
        {
            _assets.Items["ground"] = MakeModel(Quad(-10, 0, -10, 10, 0, 10));
            return Init(new Object3D(_game, "ground"));
        }

        // Four corners clockwise seen from the front, as two triangles
        static Vector3[] Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d) => new[] { a, b, c, a, c, d };

        // A horizontal quad facing up
        static Vector3[] Quad(float x0, float y, float z0, float x1, float _, float z1) =>
            Quad(new Vector3(x0, y, z0), new Vector3(x1, y, z0), new Vector3(x1, y, z1), new Vector3(x0, y, z1));

        /// <summary>
        /// For each axis normal n, u is a unit axis perpendicular to it and v = n × u; the corners
        /// n ± u ± v lie on the face at distance 1. For n = +X: u = +Y, v = +Z, giving (1,-1,-1),
        /// (1,-1,1), (1,1,1), (1,1,-1). The result is 6 faces × 6 vertices = 36 points, scaled by
        /// half and moved to center.
        /// </summary>
        static Vector3[] Cube(Vector3 center, float half) =>
            new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ }.SelectMany(n =>
            {
                Vector3 u = n.X != 0 ? Vector3.UnitY : Vector3.UnitX, v = Vector3.Cross(n, u);
                return Quad(n - u - v, n - u + v, n + u + v, n + u - v).Select(p => center + p * half);
            }).ToArray();

        // A vertical sheet facing +Z over x -2..2 and y 1..3, in 8 columns
        static Vector3[] Flag() => Enumerable.Range(0, 8).SelectMany(i => Quad(new Vector3(i / 2f - 2, 3, 0),
            new Vector3(i / 2f - 1.5f, 3, 0), new Vector3(i / 2f - 1.5f, 1, 0), new Vector3(i / 2f - 2, 1, 0))).ToArray();

        /// <summary>
        /// Puts the triangle list under a single part name, the dictionary form CollisionMesh takes
        /// and MakeModel stores as Model.Tag.
        /// </summary>
        static Dictionary<string, List<Vector3>> Tag(Vector3[] triangles) =>
            new Dictionary<string, List<Vector3>> { { "part", triangles.ToList() } };

        // One mesh on the root bone (white under its own BasicEffect unless given an effect), child bones at the offsets
        Model MakeModel(Vector3[] triangles, Effect effect = null, params Vector3[] childBones)
        {
            var device = _game.GraphicsDevice;
            // Every normal is set to Up whatever the face's direction, and both texture
            // coordinates stay zero.
            var vertices = triangles.Select(p => new VertexPositionNormalTextureTexture { Position = p, Normal = Vector3.Up }).ToArray();
            var part = new ModelMeshPart
            {
                VertexBuffer = new VertexBuffer(device, VertexPositionNormalTextureTexture.VertexDeclaration, vertices.Length, BufferUsage.None),
                IndexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, vertices.Length, BufferUsage.None),
                NumVertices = vertices.Length,
                PrimitiveCount = vertices.Length / 3
            };
            part.VertexBuffer.SetData(vertices);
            // Indices are simply 0..n-1 cast to short, so at most 32767 vertices fit; the list
            // must hold whole triangles for PrimitiveCount n / 3 to cover it.
            part.IndexBuffer.SetData(Enumerable.Range(0, vertices.Length).Select(i => (short)i).ToArray());
            var bones = new List<ModelBone> { new ModelBone { Transform = Matrix.Identity } };
            foreach (Vector3 offset in childBones)
                bones.Add(new ModelBone { Index = bones.Count, Parent = bones[0], Transform = Matrix.CreateTranslation(offset) });
            var mesh = new ModelMesh(device, new List<ModelMeshPart> { part }) { ParentBone = bones[0] };
            // With no effect given, each model gets its own new BasicEffect.
            part.Effect = effect ?? new BasicEffect(device);
            // Tag carries the same triangles in the Tag dictionary form.
            return new Model(device, bones, new List<ModelMesh> { mesh }) { Root = bones[0], Tag = Tag(triangles) };
        }

        Color At(Color[] pixels, Vector3 world)
        {
            // Uses the camera's current matrices, so At must follow any View change. The origin
            // projects to the centre, (32, 32), which is index 32 × 64 + 32 = 2080. A point
            // outside the view gives an index outside the array.
            Vector3 p = new Viewport(0, 0, 64, 64).Project(world, _camera.Projection, _camera.View, Matrix.Identity);
            return pixels[(int)p.Y * 64 + (int)p.X];
        }

        Texture2D MakeTexture(int width, Func<int, Color> pixel)
        {
            // A width × 1 strip whose pixel i is pixel(i).
            var texture = new Texture2D(_game.GraphicsDevice, width, 1);
            texture.SetData(Enumerable.Range(0, width).Select(pixel).ToArray());
            return texture;
        }

        [Fact]
        public void CubeSilhouetteGivesAClosedShadowVolume()
        {
            // A cube of half size 1 at the origin: 12 triangles, corners at ±1.
            var mesh = new CollisionMesh(Tag(Cube(Vector3.Zero, 1)), Vector3.One);
            // All three components are non-zero, so three faces face the light and three face
            // away.
            var light = Vector3.Normalize(new Vector3(-1, -2, -3));
            var generator = new VolumeShadowGenerator();
            Silhouette silhouette = new SilhouetteGenerator(mesh.MeshParts[0]).GenerateSilhouette(light, false);
            Assert.Equal(6 * 2, silhouette.Edges.Count);
            // With the offsets light × 0.1 and light × 10 the volume runs 9.9 along the light, the
            // length used in the volume check below. The 36 vertices are 6 side quads of two
            // triangles each.
            generator.Generate(silhouette, light * 0.1f, light * 10);
            Assert.Equal(6 * 6, generator.GeneratedVertices.Count);

            generator.ClearGeneratedData();
            // With caps, 36 more vertices: two caps of three faces each, at two triangles of three
            // vertices per face.
            generator.Generate(new SilhouetteGenerator(mesh.MeshParts[0]).GenerateSilhouette(light, true), light * 0.1f, light * 10);
            Assert.Equal(6 * 6 + 6 * 3 * 2, generator.GeneratedVertices.Count);
            Assert.Equal(generator.GeneratedVertices.Select(v => v.Position), generator.GeneratedPoints);
            // Clockwise from outside: the signed volume is minus the cube's shadow area times the length
            var p = generator.GeneratedPoints;
            // The sum of a · (b × c) / 6 over all triangles is the divergence-theorem volume of a
            // closed mesh; its sign follows the winding.
            float volume = Enumerable.Range(0, p.Count / 3).Sum(i => Vector3.Dot(p[3 * i], Vector3.Cross(p[3 * i + 1], p[3 * i + 2])) / 6);
            // A 2x2x2 cube seen along unit d covers 4(|dx|+|dy|+|dz|) = 4 × 6 / √14 = 24 / √14;
            // times the length 9.9, negated for clockwise winding.
            Assert.Equal(-24 / Math.Sqrt(14) * 9.9, volume, 3);
            var box = BoundingBox.CreateFromPoints(p);
            // Every light component is negative, so the far end pushes the minimum corner and the
            // near offset sets the maximum corner.
            Assert.True(Vector3.Distance(-Vector3.One + light * 10, box.Min) < 1e-4f);
            Assert.True(Vector3.Distance(Vector3.One + light * 0.1f, box.Max) < 1e-4f);
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 0)]
        [InlineData(false, 500)]
        public void VolumeShadowComponentShadesTheGroundBehindAStaticOccluder(bool zFail, float modelX)
        {
            Start();
            // Modelled away from the origin and moved back by its world matrix
            _assets.Items["cube"] = MakeModel(Cube(new Vector3(modelX, 3, 0), 1));
            var ground = Ground();
            var occluder = Init(new Object3DWithStaticShadow(_game, zFail, "cube", "cube") { World = Matrix.CreateTranslation(-modelX, 0, 0) });
            var shadows = Init(new VolumeShadowRenderComponent(_game, Color.Red, zFail));
            shadows.VolumeShadowComponents.Add(occluder);

            // Ground, then occluder, then shadows: the shadow pass works on what is already drawn.
            Color[] pixels = Draw(ground, occluder, shadows);
            // The default key light falls down, left and away: the cube's shadow lies around (-2.8, 0, -3.3)
            Assert.Equal(Color.Red, At(pixels, new Vector3(-2.8f, 0, -3.3f)));
            // A ground point to the lit side stays unshaded.
            Assert.Equal(Color.White, At(pixels, new Vector3(3, 0, 3)));
            // The cube spans y 2..4, so this is its top face, which must not be shaded.
            Assert.Equal(Color.White, At(pixels, new Vector3(0, 4, 0)));
        }

        [Fact]
        public void FlagWaveBendsItsShadowVolumeOnEachUpdate()
        {
            var device = Start();
            var white = MakeTexture(1, i => Color.White);
            // Both textures white keep the flag plain white, so shadow red stands out.
            _assets.Items["flag"] = MakeModel(Flag(), new DualTextureEffect(device) { Texture = white, Texture2 = white });
            var ground = Ground();
            var flag = Init(new AnimatedFlag(_game, "flag") { Speed = 3, Stiffness = 1, Magnitude = 0.5f });
            var shadows = Init(new VolumeShadowRenderComponent(_game, Color.Red, false));
            shadows.VolumeShadowComponents.Add(flag);

            // Updated at t = 0 and t = π/6 s with zero elapsed time; each pass records the indices
            // of red pixels.
            var shadowed = new[] { 0, Math.PI / 6 }.Select(time =>
            {
                flag.Update(new GameTime(TimeSpan.FromSeconds(time), TimeSpan.Zero));
                Color[] pixels = Draw(ground, flag, shadows);
                return Enumerable.Range(0, pixels.Length).Where(i => pixels[i] == Color.Red).ToArray();
            }).ToArray();
            // Both frames must cast a real shadow, and the shadowed pixels must differ between
            // them.
            Assert.True(shadowed[0].Length > 50 && shadowed[1].Length > 50);
            Assert.NotEqual(shadowed[0], shadowed[1]);
        }

        [Fact]
        public void FlagTurnedFromItsLightStillShadesTheGround()
        {
            var device = Start();
            var white = MakeTexture(1, i => Color.White);
            _assets.Items["flag"] = MakeModel(Flag(), new DualTextureEffect(device) { Texture = white, Texture2 = white });
            var ground = Ground();
            // A rotation by π about Y turns the sheet's front away from the light.
            var flag = Init(new AnimatedFlag(_game, "flag") { World = Matrix.CreateRotationY(MathHelper.Pi), Magnitude = 0.5f });
            var shadows = Init(new VolumeShadowRenderComponent(_game, Color.Red, false));
            shadows.VolumeShadowComponents.Add(flag);

            flag.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.Zero));
            Assert.True(Draw(ground, flag, shadows).Count(c => c == Color.Red) > 50);
        }

        [Fact]
        public void GpuFlagDrawsTheSameWaveAsTheCpuFlag()
        {
            var device = Start();
            // Each test makes its own game, so this clears the static instance left by an earlier
            // one before AnimatedFlagGpu is initialized.
            typeof(LibraryContentManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Faces the flag, which spans y 1..3, head-on from z = 10.
            _camera.View = Matrix.CreateLookAt(new Vector3(0, 2, 10), new Vector3(0, 2, 0), Vector3.Up);
            var white = MakeTexture(1, i => Color.White);
            // The highlight is read by wave height; up to half bright, as DualTextureEffect doubles it
            var highlight = MakeTexture(256, i => new Color(i / 2, i / 2, i / 2));
            _assets.Items["cpu"] = MakeModel(Flag(), new DualTextureEffect(device) { Texture = white, Texture2 = highlight });
            _assets.Items["gpu"] = MakeModel(Flag(), new DualTextureEffect(device) { Texture = white, Texture2 = highlight });
            var cpu = Init(new AnimatedFlag(_game, "cpu") { Speed = 3, Stiffness = 1, Magnitude = 0.5f });
            var gpu = Init(new AnimatedFlagGpu(_game, "gpu") { Speed = 3, Stiffness = 1, Magnitude = 0.5f });

            var drawn = new[] { 0.2, 1.0 }.Select(time =>
            {
                var gameTime = new GameTime(TimeSpan.FromSeconds(time), TimeSpan.Zero);
                cpu.Update(gameTime);
                gpu.Update(gameTime);
                Color[] cpuPixels = Draw(cpu), gpuPixels = Draw(gpu);
                // At least 200 lit pixels, so the comparison below is not trivially black against
                // black.
                Assert.True(cpuPixels.Count(c => c.R > 10) > 200);
                // The CPU flag's DualTextureEffect doubles the highlight, so its red should be
                // twice the GPU flag's within 6 levels; up to 4 pixels may differ, allowing for
                // edge rasterization.
                Assert.InRange(Enumerable.Range(0, cpuPixels.Length).Count(i => Math.Abs(cpuPixels[i].R - 2 * gpuPixels[i].R) > 6), 0, 4);
                return gpuPixels;
            }).ToArray();
            // The GPU images at 0.2 s and 1.0 s differ, so the wave moves over time.
            Assert.NotEqual(drawn[0], drawn[1]);
        }

        [Fact]
        public void ShadowComponentMarksItsCastersInTheStencil()
        {
            Start();
            _assets.Items["plate"] = MakeModel(Quad(-1, 1, -1, 1, 1, 1));
            var ground = Ground();
            // A 2x2 plate at y = 1 lit along (1, -1, 0) casts its shadow one unit toward +X on the
            // ground: x 0..2, z -1..1.
            var plate = Init(new Object3D(_game, "plate") { LightDirection = Vector3.Normalize(new Vector3(1, -1, 0)) });
            var shadows = Init(new ShadowRenderComponent(_game, Color.Red));
            shadows.ShadowComponents.Add(plate);

            Color[] pixels = Draw(ground, plate, shadows);
            Assert.Equal(1, shadows.ShadowsRendered);
            // Inside the shifted shadow; -1.6 lies on the unshadowed side, and (-0.5, 1, 0) is on
            // the plate itself.
            Assert.Equal(Color.Red, At(pixels, new Vector3(1.6f, 0, 0)));
            Assert.Equal(Color.White, At(pixels, new Vector3(-1.6f, 0, 0)));
            Assert.Equal(Color.White, At(pixels, new Vector3(-0.5f, 1, 0)));
        }

        [Fact]
        public void SkyComponentsDrawAroundTheCamera()
        {
            var device = Start();
            // Only the camera's turn counts, not where it stands
            _camera.View = Matrix.CreateLookAt(new Vector3(5, 5, 5), new Vector3(5, 5, 4), Vector3.Up);
            var faces = new TextureCube(device, 2, false, SurfaceFormat.Color);
            foreach (CubeMapFace face in Enum.GetValues(typeof(CubeMapFace)))
                faces.SetData(face, Enumerable.Repeat(new Color(40 * (int)face, 255, 0), 4).ToArray());
            Color back = new Color(40 * (int)CubeMapFace.NegativeZ, 255, 0);
            _assets.Items["faces"] = faces;
            // Reversed winding makes the cube's faces visible from inside.
            _assets.Items["sky"] = MakeModel(Cube(Vector3.Zero, 1).Reverse().ToArray());

            Color[] pixels = Draw(Init(new SkyComponent(_game, "sky")));
            // Rows 16 and 48 of the centre column are above and below the view's centre.
            Assert.Equal(Color.White, pixels[16 * 64 + 32]);
            Assert.Equal(Color.White, pixels[48 * 64 + 32]);
            pixels = Draw(Init(new SkyCube(_game, "faces")));
            Assert.Equal(back, pixels[16 * 64 + 32]);
            Assert.Equal(back, pixels[48 * 64 + 32]);
            var halfCube = Init(new SkyHalfCube(_game, "faces"));
            DepthStencilState after = null;
            pixels = _game.Render(() =>
            {
                device.DepthStencilState = DepthStencilState.None;
                halfCube.Draw(_frame);
                after = device.DepthStencilState;
            });
            Assert.Equal(back, pixels[16 * 64 + 32]);
            // The half cube leaves the lower half at the black clear colour.
            Assert.Equal(Color.Black, pixels[48 * 64 + 32]);
            // The half cube must put back the depth-stencil state it found.
            Assert.Same(DepthStencilState.None, after);
        }

        [Fact]
        public void CarsFollowTheirCar2DWithWheelsOnTheTrack()
        {
            Start();
            // Wheel bone offsets at ±1 in x and ±2 in z.
            var wheels = new[] { new Vector3(1, 0, 2), new Vector3(-1, 0, 2), new Vector3(1, 0, -2), new Vector3(-1, 0, -2) };
            _assets.Items["car"] = MakeModel(Cube(Vector3.Zero, 1), null, wheels);
            var car2D = new Formula1Car2D { Throttle = 1 };
            var oldCar2D = new Formula1Car2D { Throttle = 1 };
            var car = Init(new Car(_game, car2D));
            var oldCar = Init(new OldCar(_game, oldCar2D, MakeModel(Cube(Vector3.Zero, 1), null, wheels)));
            // Sixty steps of 1/60 s is one simulated second at full throttle.
            for (int i = 0; i < 60; i++)
            {
                car.Update(_frame);
                oldCar.Update(_frame);
            }
            // Drawn once only to run both cars' drawing; the pixels are not checked.
            Draw(car, oldCar);

            Assert.True(car2D.Position.Y > 1);
            // The 2D position (X, Y) maps to world (X, Z).
            Assert.Equal(car2D.Position, new Vector2(car.World.Translation.X, car.World.Translation.Z));
            Assert.Equal(oldCar2D.Position, new Vector2(oldCar.World.Translation.X, oldCar.World.Translation.Z));
            // Wheels rest on the track (y = 1) at their radius, and the chassis stands its height below them
            Assert.Equal(0.5f, car.World.Translation.Y, 4);
            Assert.Equal(0.5f, oldCar.World.Translation.Y, 4);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(1.5f, car.CarWheels[i].Sphere.Center.Y, 4);
                Assert.Equal(1.5f, oldCar.Wheel(i).Y, 4);
            }
        }

        [Fact]
        public void SkidmarksAreLaidWhileTheWheelSlides()
        {
            Start();
            var ground = Ground();
            var skidmarks = Init(new SkidmarkGroupComponent(_game, 0.1f, 1, 60, 1));
            skidmarks[0].CurrentTangent = Vector3.UnitZ;
            Color[] pixels = null;
            // Moves the wheel one unit per step along x from -3 to 6, sliding only up to x = 3,
            // and draws after each 0.1 s update.
            for (int x = -3; x <= 6; x++)
            {
                skidmarks[0].Skidding = x <= 3;
                skidmarks[0].CurrentPosition = new Vector3(x, 0, 0);
                skidmarks.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)));
                pixels = Draw(ground, skidmarks);
            }
            // The origin, on the slid stretch, is darkened; (0, 0, 2) is off the line, and (5, 0,
            // 0) was passed without sliding.
            Assert.True(At(pixels, new Vector3(0, 0, 0)).R < 200);
            Assert.Equal(Color.White, At(pixels, new Vector3(0, 0, 2)));
            Assert.Equal(Color.White, At(pixels, new Vector3(5, 0, 0)));
            // A group built with only its first argument must also draw with no marks laid.
            Draw(Init(new SkidmarkGroupComponent(_game, 0.1f)));
        }

        [Theory]
        [InlineData(StereoType.None, "RRRR")]
        [InlineData(StereoType.SideBySide, "RBRB")]
        [InlineData(StereoType.CrossBySide, "BRBR")]
        [InlineData(StereoType.TopBottom, "RRBB")]
        [InlineData(StereoType.Anaglyph, "MMMM")]
        public void StereoExtenderDrawsEachEyeWhereItsModeSays(StereoType type, string corners)
        {
            var device = Start();
            var white = MakeTexture(1, i => Color.White);
            var spriteBatch = new SpriteBatch(device);
            var stereo = Init(new StereoCameraExtender(_game, _camera, 0.5f, 1));
            var target = new RenderTarget2D(device, 64, 64);
            stereo.RenderToTexture = target;
            stereo.StereoType = type;
            stereo.Update(_frame);
            stereo.Draw3D(gameTime =>
            {
                spriteBatch.Begin();
                // SpriteBatch coordinates are relative to the current viewport, so its X and Y are
                // zeroed to fill just that eye's viewport.
                spriteBatch.Draw(white, device.Viewport.Bounds with { X = 0, Y = 0 },
                    stereo.StereoViewMode == StereoViewMode.Left ? Color.Red : Color.Blue);
                spriteBatch.End();
            }, _frame, Color.Black);

            var pixels = new Color[64 * 64];
            target.GetData(pixels);
            // Left eye red, right eye blue; the anaglyph keeps the left's red and the right's blue
            var colors = new Dictionary<char, Color> { { 'R', Color.Red }, { 'B', Color.Blue }, { 'M', Color.Magenta } };
            // Pixels (16, 8), (48, 8), (16, 56) and (48, 56): top-left, top-right, bottom-left,
            // bottom-right, the order of the letters in corners.
            int[] points = { 8 * 64 + 16, 8 * 64 + 48, 56 * 64 + 16, 56 * 64 + 48 };
            for (int i = 0; i < 4; i++)
                Assert.Equal(colors[corners[i]], pixels[points[i]]);
            // Back to the back buffer, of the same size here
            Point size = stereo.GetCurrentRenderSize();
            stereo.RenderToTexture = null;
            // The back buffer is also 64x64, so the render size must not change.
            Assert.Equal(size, stereo.GetCurrentRenderSize());
        }

        [Fact]
        public void EmitterSpreadsParticlesEvenlyAlongItsPath()
        {
            var system = new ParticleSystem();
            // The test expects one particle per 0.1 s of emission.
            var emitter = new ParticleEmitter(system, 10, Vector3.Zero);
            // 0.45 s over 4.5 units gives particles at x = 1, 2, 3, 4, with 0.05 s carried over;
            // velocity 4.5 / 0.45 = 10.
            emitter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.45)), new Vector3(4.5f, 0, 0));
            // The carried 0.05 s is half of this 0.1 s step, so the fifth particle lies halfway
            // along the move, at (4.5, 0.5).
            emitter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)), new Vector3(4.5f, 1, 0));

            Assert.Equal(new[] { 1f, 2, 3, 4, 4.5f }, system.Particles.Select(p => (float)Math.Round(p.Position.X, 4)));
            Assert.Equal(new Vector3(10, 0, 0), system.Particles[0].Velocity);
            Assert.Equal(0.5f, system.Particles[4].Position.Y, 4);
        }
    }
}
