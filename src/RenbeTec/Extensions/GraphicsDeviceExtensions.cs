using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Extensions
{
    public static class GraphicsDeviceExtensions
    {
        private static readonly DepthStencilState _stencilWriteDss = new DepthStencilState
        {
            DepthBufferEnable = true,
            DepthBufferWriteEnable = false,
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 1
        };

        private static readonly BlendState _noColorWriteBs = new BlendState
        {
            ColorWriteChannels = ColorWriteChannels.None
        };

        /// <summary>
        /// What is drawn until EndStencilDrawing marks the stencil buffer with 1 and leaves the colour
        /// buffer alone.
        /// </summary>
        public static void BeginStencilDrawing(this GraphicsDevice graphicsDevice, RasterizerState rasterizerState)
        {
            graphicsDevice.DepthStencilState = _stencilWriteDss;
            graphicsDevice.BlendState = _noColorWriteBs;
            graphicsDevice.RasterizerState = rasterizerState;
        }

        public static void EndStencilDrawing(this GraphicsDevice graphicsDevice)
        {
            graphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
