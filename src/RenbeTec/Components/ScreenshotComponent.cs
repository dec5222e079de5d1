/*
 * Watches for a new press of one configured key and, on each press, copies the back buffer into a
 * texture and saves it as a PNG in a folder of the store from GameStorage.GetStore. A file is
 * named by the shot name plus the number of files already in the folder, so with the defaults an
 * empty folder gets Shot0.png, then Shot1.png, and so on.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RenbeTec.GameState;

namespace RenbeTec.Components
{
    public class ScreenshotComponent : GameComponent
    {
		private InputState _inputState;
		private string _folderName;
		private string _shotName;
		private Keys _key;

        public ScreenshotComponent(Game game,
			InputState inputState,
			string folderName="Screenshots",
			string shotName = "Shot",
			Keys key = Keys.F12)
            : base(game)
        {
			_inputState = inputState;
			_folderName = folderName;
			_shotName = shotName;
			_key = key;
        }
        public override void Update(GameTime gameTime)
        {
            PlayerIndex playerIndex;
            if (_inputState.IsNewKeyPress(_key, null, out playerIndex))
            {
                CreateScreenshot();
            }

            base.Update(gameTime);
        }

        private void CreateScreenshot()
        {
            var presParameters = Game.GraphicsDevice.PresentationParameters;
            var bounds = presParameters.Bounds;
            // These are the back buffer's size, so data holds one int per pixel; for example, 1280
            // x 720 gives 921,600 entries.
            var w = bounds.Width; var h = bounds.Height;
            var data = new int[w * h];

            //Copy the back buffer into a temp array
            Game.GraphicsDevice.GetBackBufferData(data);

            //Copy from the data array into a texture
            using (var temp = new Texture2D(Game.GraphicsDevice, w, h, false, presParameters.BackBufferFormat))
            {
                temp.SetData(data);
                using (var isoStore = GameStorage.GetStore())
                {
                    //create the folder location
                    if (!isoStore.DirectoryExists(_folderName))
                    {
                        isoStore.CreateDirectory(_folderName);
                    }

                    // Every file in the folder counts, whatever its name. For example, a folder
                    // holding Shot0.png and Shot1.png gives a count of 2 and the name
                    // Screenshots/Shot2.png.
                    var fileCount = isoStore.GetFileNames(string.Format(@"{0}/*", _folderName)).Length;
                    var filename = string.Format(@"{0}/{1}{2}.png", _folderName, _shotName, fileCount);

                    //Write the file to isolated storage
                    using (var stream = isoStore.CreateFile(filename))
                    {
                        // The PNG is written at full back buffer size, and the stream closes when
                        // the using block ends.
                        temp.SaveAsPng(stream, w, h);

                        try
                        {
                            var actualFile = stream
                                .GetType()
                                .GetField("m_FullPath", BindingFlags.NonPublic | BindingFlags.Instance)
                                .GetValue(stream)
                                .ToString();
                        }
                        catch (Exception)
                        {
                            //swallow
                        }
                    }
                }
            }



        }


    }
}
