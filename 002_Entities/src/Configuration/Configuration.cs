using UnityEngine;

namespace Configuration
{
    /// <summary>
    /// Base for assets that compose a GameObject at runtime. Subclasses add components in OnCreate
    /// and finish the object in PostCreate.
    /// </summary>
    public abstract class Configuration : ScriptableObject
    {
        /// <summary>
        /// Override this LayerMask to put composed GameObject directly to correct layer.
        /// (We should do this because when composing of physical entities should be in
        /// some layer, but 3D GUI entities should be in another one, and when using Children
        /// method, the layers of children will inherit layer from parent.)
        /// </summary>
        protected virtual LayerMask LayerMask { get { return LayerMask.NameToLayer("Object"); } }
        /// <summary>
        /// The new object is named after this asset. OnCreate always runs before PostCreate.
        /// </summary>
        public GameObject Create(Configuration defaultConfiguration, AssetData assetData)
        {
            // The layer is set before OnCreate, so everything composed there already sees the
            // final layer.
            var gameObject = new GameObject(name) {layer = LayerMask};
            OnCreate(gameObject, defaultConfiguration, assetData);
            PostCreate(gameObject, defaultConfiguration, assetData);
            return gameObject;
        }
        protected abstract void OnCreate(GameObject gameObject, Configuration defaultConfiguration, AssetData assetData);
        protected abstract void PostCreate(GameObject gameObject, Configuration defaultConfiguration, AssetData assetData);
    }
}
