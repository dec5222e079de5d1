using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Extensions
{
    public static class GraphicsDeviceExtensions
    {
        // State objects bind to the first device that uses them, so each device gets its own.
        private static DepthStencilState _stencilWriteDss;
        private static BlendState _noColorWriteBs;

        /// <summary>
        /// What is drawn until EndStencilDrawing marks the stencil buffer with 1 and leaves the colour
        /// buffer alone.
        /// </summary>
        public static void BeginStencilDrawing(this GraphicsDevice graphicsDevice, RasterizerState rasterizerState)
        {
            if (_stencilWriteDss == null || _stencilWriteDss.GraphicsDevice != graphicsDevice)
            {
                _stencilWriteDss = new DepthStencilState
                {
                    DepthBufferEnable = true,
                    DepthBufferWriteEnable = false,
                    StencilEnable = true,
                    StencilFunction = CompareFunction.Always,
                    StencilPass = StencilOperation.Replace,
                    ReferenceStencil = 1
                };
                _noColorWriteBs = new BlendState { ColorWriteChannels = ColorWriteChannels.None };
            }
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
