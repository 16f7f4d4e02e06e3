// Stand-in for the renderer's texture store: it keeps the names asked for, and loads nothing.
using System.Collections.Generic;

namespace Peldevio.Gui.Resources
{
    public class TextureManager
    {
        public static TextureManager Instance
        {
            get { return kInstance; }
        }

        /// <summary>
        /// The texture of that name, made the first time it is asked for.
        /// </summary>
        public object TextureByNameOrLoad(string aName)
        {
            lock (iTextures)
            {
                object texture;
                if (!iTextures.TryGetValue(aName, out texture))
                {
                    texture = aName;
                    iTextures[aName] = texture;
                }
                return (texture);
            }
        }

        private static readonly TextureManager kInstance = new TextureManager();
        private Dictionary<string, object> iTextures = new Dictionary<string, object>();
    }
}
