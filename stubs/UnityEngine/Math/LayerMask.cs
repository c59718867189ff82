// Stand-in for UnityEngine.LayerMask (engine stand-in): layer bit mask and the project's named layers (Default 0, game layers 8..14).
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            string[] game = { "Terrain", "Platform", "Lander", "LanderTest", "LanderTest2", "ExplodedCharacter", "Coin" };
            for (int i = 0; i < game.Length; i++) names[8 + i] = game[i];
        }

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(names, layerName);
    }
}
