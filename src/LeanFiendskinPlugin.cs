using BepInEx;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace LeanFiendskin
{
    [BepInPlugin("com.Zaldatec.LeanFiendskin", "LeanFiendskin", "1.0.0")]
    public class LeanFiendskinPlugin : BaseUnityPlugin
    {
        private static AssetBundle assetBundle;

        internal static LeanFiendskinPlugin Instance
        {
            get; private set;
        }
        internal static BepInEx.Logging.ManualLogSource InstanceLogger
        {
            // Null until Start has set Instance; any logging through this before then throws.
            get => Instance?.Logger;
        }
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();  // This list will contain each material we give a RoR2 shader
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }
        private void Start()
        {
            Instance = this;

            InitAssetBundle();

            // The skin can only be built once body prefabs are registered, so it waits for the
            // catalog instead of running here.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            HookEndpointManager.Add(typeof(RoR2.Language).GetMethod("LoadStrings"), new Action<Action<RoR2.Language>, RoR2.Language>(LanguageLoadStrings));  // If you need to edit language strings, do it here!

            ReplaceShaders();
        }

        private void InitAssetBundle()
        {
            using (var assetStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LeanFiendskin.watlerleanfiendskin"))
            {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }
        }
        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Resources/marleanfiendhead.mat", "Assets/Resources/marLeanfiend.mat");
        }
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the shader is loaded, so the loop below never assigns
            // a shader that is still loading.
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (var materialPath in materialPaths)
            {
                var material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = shader;
                // Materials are kept in a static list so they stay referenced for the whole
                // session.
                materialsWithRoRShader.Add(material);
            }
        }

        // Let's add a custom language token!
        // This adds a new token with "ZALDATEC_SKIN_LEANFIEND_NAME" as said token name, and "LeanFiend" as said token.
        // Make sure your skin name token is unique to avoid clashing with any other mod, this is why I append my name before the actual token name.
        // Keep in mind that localization is more complex than this (PluginDirectory/Language/en.../Tokens.txt is proper localization),
        // but if you only care about one language this should suffice.
        private static void LanguageLoadStrings(Action<RoR2.Language> orig, RoR2.Language self)
        {
            // The original runs first so the game's strings are loaded, then the skin's name token
            // is added on top; done the other way, the token could be lost when strings are
            // reloaded.
            orig(self);
            self.SetStringByToken("ZALDATEC_SKIN_LEANFIEND_NAME", "LeanFiend");

        }

        // Let's add the skin!
        private static void Nothing(Action<RoR2.SkinDef> orig, RoR2.SkinDef self)
        {

        }
        private static void BodyCatalogInit()
        {
            var awake = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            // While this hook is active, SkinDef.Awake never calls the original, so CreateInstance
            // below gets a SkinDef whose Awake work is skipped while its fields are still empty.
            HookEndpointManager.Add(awake, new Action<Action<RoR2.SkinDef>, RoR2.SkinDef>(Nothing));
            AddVoidSurvivorBodyLeanfiendSkin();
            // The same delegate type and method are passed to Remove as to Add, so the detour
            // installed before skin creation is taken off right after; SkinDef.Awake only runs as
            // a no-op while this skin is being built.
            HookEndpointManager.Remove(awake, new Action<Action<RoR2.SkinDef>, RoR2.SkinDef>(Nothing));

            // Note that skins is an array, so you could add multiple skin variations to the same body.
            // This is how vanilla (non-alt) skins work:
            // Skin 1: Default
            // Skin 2: Default Masteries

            // Skins barely have any safeguards, so make sure you're actually applying skins to the correct body!
        }
        private static void AddVoidSurvivorBodyLeanfiendSkin()
        {
            var bodyName = "VoidSurvivorBody";
            var skinName = "Leanfiend";

            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                // Each check below logs a warning and returns, so a missing body or component
                // skips the skin without throwing.
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin because \"" + bodyName + "\" doesn't exist");
                    return;
                }

                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                var rootObject = modelLocator.modelTransform.gameObject;
                var skinController = rootObject ? rootObject.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                // Inactive children are included (true). The rendererInfos and meshReplacements
                // below pick renderers by index 0 and 1, so both arrays must pair the same index
                // with the same mesh and material.
                var renderers = rootObject.GetComponentsInChildren<Renderer>(true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();  // Creates an instance of the SkinDef class, which is what we use to define a skin

                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\LeanFiendskin\Icons\LeanfiendIcon.png"));
                skin.name = skinName;
                skin.nameToken = "ZALDATEC_SKIN_LEANFIEND_NAME";  // Name token, which is also how we reference our language token!
                skin.rootObject = rootObject;
                // Base Skins are other skins that this skin will also apply. It's an array so you could have multiple base skins too.
                // Your skin will be applied after all of the base skins are applied, and if they modify the same property then your skin's modification will overwrite the base skin(s).
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    skinController.skins[3],
                    skinController.skins[2]
                });

                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);

                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());

                // The rendererInfos define the materials used by each mesh of the model.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
					new CharacterModel.RendererInfo
					{
                        // These are the same materials ReplaceShaders loaded and gave the game
                        // shader, so that shader swap has to run before they are used here.
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/marleanfiendhead.mat"),  // Material to replace
                        defaultShadowCastingMode = ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers[1]  // MeshRenderer to replace material on
                    },
					new CharacterModel.RendererInfo
					{
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/marLeanfiend.mat"),
						defaultShadowCastingMode = ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers[0]
					}
                });

                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
					new SkinDef.MeshReplacement
					{
						mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\LeanFiendskin\Meshes\mdlVoidSurvivorHead.mesh"),
						renderer = renderers[1]
					},
					new SkinDef.MeshReplacement
					{
						mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\LeanFiendskin\Meshes\mdlVoidSurvivorBody.mesh"),
						renderer = renderers[0]
					}
                });

                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());

                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

                // skins is a plain array, so it is grown by one and the new skin written into the
                // last slot; with 4 existing skins the array becomes 5 and the skin lands at index
                // 4, leaving earlier indices unchanged.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;  // Add the LeanFiend skin to ModelSkinController

                var bodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab);
                // The catalog's copy for this body is replaced with the resized array, since
                // Array.Resize made a new array and the catalog would otherwise still hold the old
                // one.
                BodyCatalog.skins[(int)bodyIndex] = skinController.skins;  // Add skin to the body prefab
            }
            catch (FieldException exception)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogWarning("Field causing issue: " + exception.Message);
                InstanceLogger.LogError(exception.InnerException);
            }
            catch (Exception exception)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogError(exception);
            }
        }

        /// <summary>
        /// Wraps one field assignment so any exception thrown while setting it is rethrown as a
        /// FieldException carrying the field's label; the caller logs that label. A null action
        /// does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                throw new FieldException(message, e);
            }
        }
    }
}
