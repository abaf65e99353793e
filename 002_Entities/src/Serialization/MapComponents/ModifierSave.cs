/*
 * Stores a modifier by identifier, together with an expiry time, and re-adds it to a Modifiable on
 * load. The identifier is first looked up as a ModifierConfig. If that fails, it is tried as a
 * type name through Type.GetType. If both lookups fail, an error is logged and nothing is added.
 */
using Entities.Components;
using Modifiers;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class ModifierSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public string Identifier;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public float Expires;

        public ModifierSave() { }

        public ModifierSave(string identifier, float expires)
        {
            Identifier = identifier;
            Expires = expires;
        }

        public void OnAwakeRestoreModifier(Modifiable modifiable)
        {
            ModifierConfig config = Services.ZallaraGameAssetProvider.Default.GetModifierConfigWithIdentifier(Identifier);
            if (config != null)
            {
                modifiable.AddModifier(config);

                // An expiry of 0 or less leaves the expiration that AddModifier set.
                if (Expires > 0)
                {
                    modifiable.SetModifierExpiration(config, Expires);
                }
                return;
            }

            // Type.GetType resolves a name without an assembly qualifier only in the calling
            // assembly and the core library, so other type names come back null.
            System.Type configImplementationType = System.Type.GetType(Identifier);
            if (configImplementationType != null)
            {
                // Type-based modifiers are added with float.MaxValue, and that value is then
                // replaced by the saved expiry whenever the expiry is positive.
                modifiable.AddModifier(configImplementationType, float.MaxValue);

                if (Expires > 0)
                {
                    modifiable.SetModifierExpiration(configImplementationType, Expires);
                }
                return;
            }
            
            Debug.LogErrorFormat("ModifierSave - modifier with ID '{0}' not found, will not restore this modifier.", Identifier);
        }

        public void OnDeserialized() { }
    }
}
