/*
 * Keeps ready-made avatar models in pools and their skin textures in lookup tables, both keyed by
 * model name. Awake loads the Female and Male prefabs, creates sixteen copies of each and releases
 * them into that model's pool, then loads four skin textures per model. TakeModel and GiveModel
 * hand models out and back by the same name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Provides avatars from a finite, cached pool.</summary>
public class AvatarProvider : MonoBehaviour
{
    private Transform unusedAvatarParent;
    /// <summary>
    /// Keyed by the model name passed to InstantiateModelsIntoPool; a name never loaded has no
    /// pool.
    /// </summary>
    private Dictionary<string, Pool<AvatarModel>> modelPoolsByName = new Dictionary<string, Pool<AvatarModel>>();
    /// <summary>
    /// Outer key is the model name, inner key the skin name.
    /// </summary>
    private Dictionary<string, Dictionary<string, Texture2D>> skinTexturesByNameByModelName = new Dictionary<string, Dictionary<string, Texture2D>>();

    private void Awake()
    {
        unusedAvatarParent = new GameObject("Unused Avatars").transform;

        InstantiateModelsIntoPool("Female", 16);
        InstantiateModelsIntoPool("Male", 16);

        InstantiateSkinTexture("Female", "Classic");
        InstantiateSkinTexture("Female", "Fancy");
        InstantiateSkinTexture("Female", "Sporty");
        InstantiateSkinTexture("Female", "Trendy");

        InstantiateSkinTexture("Male", "Classic");
        InstantiateSkinTexture("Male", "Sporty");
        InstantiateSkinTexture("Male", "Sporty 2");
        InstantiateSkinTexture("Male", "Trendy");
    }

    public AvatarModel TakeModel(string modelName)
    {
        Pool<AvatarModel> modelPool;
        // An unknown model name yields null rather than an exception.
        return modelPoolsByName.TryGetValue(modelName, out modelPool) ? modelPool.Fetch() : null;
    }

    public void GiveModel(string modelName, AvatarModel model)
    {
        Pool<AvatarModel> modelPool;
        // A model given back under an unknown name is ignored and nothing is done to it.
        if (modelPoolsByName.TryGetValue(modelName, out modelPool))
        {
            modelPool.Release(model);
        }
    }

    /// <summary>
    /// A count of zero or less does nothing, not even create the pool. A missing prefab throws
    /// InvalidOperationException, which ends Awake before the loads after it.
    /// </summary>
    private void InstantiateModelsIntoPool(string name, int count)
    {
        if (count > 0)
        {
            var prefab = ResourceProvider.Load<GameObject>("Avatars/{0}/Avatar", name);

            if (prefab == null)
            {
                throw new InvalidOperationException("Model prefab does not exist.");
            }

            if (!modelPoolsByName.ContainsKey(name))
            {
                // The first delegate only throws, and the second parks a model by renaming it,
                // moving it under the Unused Avatars object and deactivating it.
                modelPoolsByName.Add(name, new Pool<AvatarModel>(
                    () => { throw new InvalidOperationException("No unused avatar models remain."); },
                    model =>
                    {
                        model.name = string.Format("Unused Avatar ({0})", name);
                        model.transform.parent = unusedAvatarParent;
                        model.gameObject.SetActive(false);
                    },
                    model => { },
                    capacity: 64
                ));
            }

            for (int i = 0; i < count; i++)
            {
                modelPoolsByName[name].Release(Instantiate<GameObject>(prefab).GetComponent<AvatarModel>());
            }
        }
    }

    private void InstantiateSkinTexture(string modelName, string skinName)
    {
        var skinTexture = ResourceProvider.Load<Texture2D>("Avatars/{0}/{1}", modelName, skinName); 

        if (skinTexture == null)
        {
            throw new InvalidOperationException("Skin texture does not exist.");
        }

        if (!skinTexturesByNameByModelName.ContainsKey(modelName))
        {
            skinTexturesByNameByModelName.Add(modelName, new Dictionary<string, Texture2D>());
        }

        // Dictionary.Add throws if the same skin name is loaded twice for one model.
        skinTexturesByNameByModelName[modelName].Add(skinName, skinTexture);
    }
}
