/*
 * Warms up one of three shader variant collections taken from the settings asset, chosen by the
 * ShaderCollection value. An unknown value or an unassigned collection does nothing, and a
 * collection already warmed up is not warmed again.
 */
using UnityEngine;
using quarefen.core;
using quarefen.services.analytics;


namespace telvivik.fluffyfall.services.shader
{
    public class ShadersService : Service<ShadersServiceData>
    {
        protected override void DoInit()
        {
            // Nothing to init
        }

        public void WarmupCollection(ShaderCollection shaderCollection)
        {
            ShaderVariantCollection collection;
            switch (shaderCollection)
            {
                case ShaderCollection.game:
                    collection = settings.gameShaders;
                    break;
                case ShaderCollection.menu:
                    collection = settings.menuShaders;
                    break;
                case ShaderCollection.gatcha:
                    collection = settings.gatchaShaders;
                    break;
                default:
                    collection = null;
                    break;
            }
            
            // Unity's object truth test fails for null and destroyed collections, so the
            // unassigned and unknown cases skip warming.
            if (collection && !collection.isWarmedUp)
            {
                collection.WarmUp();
            }
        }
    }
    
    [CreateAssetMenu(menuName = "Services/Shaders Service Data")]
    public class ShadersServiceData : ServiceSettings
    {
        public ShaderVariantCollection menuShaders;
        public ShaderVariantCollection gameShaders;
        public ShaderVariantCollection gatchaShaders;
    }
}
