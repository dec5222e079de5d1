using System;
using RenbeTec.GameStateScreens;

namespace SpaceInvader7
{
    public class Game1 : StateManagementGame
    {
        public void ToggleFullScreen() { throw new NotImplementedException(); }
        public void SetResolution() { throw new NotImplementedException(); }
    }
}
