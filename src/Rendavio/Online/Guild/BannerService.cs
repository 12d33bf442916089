/*
 * Loads a texture named by the banner string from Resources under guild_icon/. GetImage returns
 * null when nothing matches, and Init and Release do nothing.
 */
namespace Rendavio.Online.Guild
{
    using UnityEngine;
    
    public sealed class BannerService
    {
        public BannerService()
        {
        }
        
        public void Init()
        {
        }
        
        public void Release()
        {
        }
        
        public UnityEngine.Texture GetImage(string banner)
        {
            return UnityEngine.Resources.Load<UnityEngine.Texture>("guild_icon/" + banner);
        }
    }
}
